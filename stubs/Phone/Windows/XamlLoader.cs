/*
 * Stand-in for Silverlight's XAML parser (behind Application.LoadComponent): reads the XAML
 * embedded in the app assembly and builds the tree on the component. The default namespace maps
 * to System.Windows[.Controls|.Shapes|.Media|.Media.Animation|.Media.Imaging], clr-namespace to
 * its namespace; values are converted to the property's type; events are wired to the
 * component's methods; {StaticResource} and {Binding} are evaluated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging"
        };

        /// <summary>What one load shares: the object whose methods handle events, its namescope, the objects being built.</summary>
        private sealed class Context
        {
            public object Root;
            public Dictionary<string, object> Scope = new Dictionary<string, object>();
            public List<object> Ancestors = new List<object>();
            public List<Binding> Bindings = new List<Binding>();
        }

        internal static void Load(object component, Uri uri)
        {
            XElement root = Read(uri).Root;
            var context = new Context { Root = component };
            var element = component as FrameworkElement;
            if (element != null)
            {
                element.OwnScope = context.Scope;
            }
            Fill(component, root, context);
            AttachBindings(context);
        }

        /// <summary>A new instance of the page class whose XAML the URI names.</summary>
        internal static object CreatePage(Uri uri)
        {
            Tuple<Assembly, string> content = Application.ResolveContent(uri);
            XElement root = Read(uri).Root;
            string className = (string)root.Attribute(XName.Get("Class", Xaml));
            return Activator.CreateInstance(content.Item1.GetType(className, true));
        }

        private static XDocument Read(Uri uri)
        {
            Tuple<Assembly, string> content = Application.ResolveContent(uri);
            using (Stream stream = content.Item1.GetManifestResourceStream(content.Item2))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("No XAML at " + uri.OriginalString);
                }
                return XDocument.Load(stream);
            }
        }

        private static void AttachBindings(Context context)
        {
            foreach (Binding binding in context.Bindings)
            {
                binding.Attach();
            }
        }

        private static object Create(XElement element, Context context)
        {
            if (element.Name == XName.Get("DataTemplate", Presentation))
            {
                XElement content = element.Elements().First();
                object root = context.Root;
                List<object> ancestors = context.Ancestors.ToList();
                return new DataTemplate
                {
                    Build = () =>
                    {
                        var inner = new Context { Root = root, Ancestors = ancestors.ToList() };
                        var built = (DependencyObject)Create(content, inner);
                        AttachBindings(inner);
                        return built;
                    }
                };
            }
            object instance = Activator.CreateInstance(ResolveType(element.Name));
            Fill(instance, element, context);
            return instance;
        }

        private static void Fill(object instance, XElement element, Context context)
        {
            var dependencyObject = instance as DependencyObject;
            if (dependencyObject != null && dependencyObject.Scope == null)
            {
                dependencyObject.Scope = context.Scope;
            }
            context.Ancestors.Add(instance);
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string ns = attribute.Name.NamespaceName;
                string local = attribute.Name.LocalName;
                if (ns == Xaml)
                {
                    if (local == "Name")
                    {
                        SetName(instance, attribute.Value, context);
                    }
                }
                else if (ns != "" && ns != Presentation && !ns.StartsWith("clr-namespace:"))
                {
                    // Attributes in any other namespace are dropped without reading mc:Ignorable,
                    // so a prefix that Silverlight would reject as unknown loads here without
                    // error.
                    continue;
                }
                else if (local.Contains('.'))
                {
                    string owner = local.Substring(0, local.IndexOf('.'));
                    Type ownerType = ResolveType(XName.Get(owner, ns == "" ? Presentation : ns));
                    SetAttached(ownerType, local.Substring(owner.Length + 1), instance, attribute.Value, context);
                }
                else if (local == "Name")
                {
                    SetName(instance, attribute.Value, context);
                }
                else
                {
                    SetMember(instance, local, attribute.Value, context);
                }
            }
            foreach (XElement child in element.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    string name = child.Name.LocalName.Substring(child.Name.LocalName.IndexOf('.') + 1);
                    AddTo(instance, GetProperty(instance.GetType(), name), child.Elements(), context);
                }
                else
                {
                    AddContent(instance, child, context);
                }
            }
            string text = string.Concat(element.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            if (text.Length > 0)
            {
                ContentProperty(instance).SetValue(instance, text);
            }
            context.Ancestors.RemoveAt(context.Ancestors.Count - 1);
        }

        private static void SetName(object instance, string name, Context context)
        {
            var element = instance as FrameworkElement;
            if (element != null)
            {
                element.Name = name;
            }
            // A repeated name replaces the earlier entry, whereas Silverlight rejects duplicate
            // names in one namescope with a parse error.
            context.Scope[name] = instance;
        }

        private static void AddContent(object instance, XElement child, Context context)
        {
            PropertyInfo property = ContentProperty(instance);
            if (property == null)
            {
                throw new InvalidOperationException(instance.GetType().Name + " takes no content.");
            }
            AddTo(instance, property, new[] { child }, context);
        }

        /// <summary>Builds the elements and adds them to the property (a collection, a dictionary or a single value).</summary>
        private static void AddTo(object instance, PropertyInfo property, IEnumerable<XElement> children, Context context)
        {
            object current = property.CanRead ? property.GetValue(instance) : null;
            foreach (XElement child in children)
            {
                object value = Create(child, context);
                var dictionary = current as ResourceDictionary;
                if (dictionary != null)
                {
                    string key = (string)child.Attribute(XName.Get("Key", Xaml)) ?? (string)child.Attribute(XName.Get("Name", Xaml));
                    dictionary[key] = value;
                }
                else if (current is IList && !(value is IList))
                {
                    ((IList)current).Add(value);
                }
                else
                {
                    property.SetValue(instance, value);
                }
            }
        }

        private static PropertyInfo ContentProperty(object instance)
        {
            var attribute = instance.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
            return attribute == null ? null : GetProperty(instance.GetType(), attribute.Name);
        }

        private static PropertyInfo GetProperty(Type type, string name)
        {
            PropertyInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            }
            return found;
        }

        private static void SetMember(object instance, string name, string value, Context context)
        {
            EventInfo eventInfo = instance.GetType().GetEvent(name);
            if (eventInfo != null)
            {
                MethodInfo method = null;
                for (Type t = context.Root.GetType(); t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(value, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                }
                if (method == null)
                {
                    throw new InvalidOperationException("No handler " + value + " on " + context.Root.GetType().Name);
                }
                eventInfo.AddEventHandler(instance, Delegate.CreateDelegate(eventInfo.EventHandlerType, context.Root, method));
                return;
            }
            PropertyInfo property = GetProperty(instance.GetType(), name);
            if (property == null)
            {
                throw new InvalidOperationException(instance.GetType().Name + " has no property " + name);
            }
            object converted = Markup(value, property.PropertyType, context, binding =>
            {
                binding.Target = (DependencyObject)instance;
                binding.Property = property;
            });
            if (converted != Binding.Pending)
            {
                property.SetValue(instance, converted);
            }
        }

        private static void SetAttached(Type owner, string name, object instance, string value, Context context)
        {
            MethodInfo setter = owner.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
            if (setter == null)
            {
                throw new InvalidOperationException(owner.Name + " has no attached property " + name);
            }
            setter.Invoke(null, new[] { instance, Markup(value, setter.GetParameters()[1].ParameterType, context, null) });
        }

        /// <summary>The value an attribute gives: a markup extension's result, or the text converted to the type.</summary>
        private static object Markup(string text, Type type, Context context, Action<Binding> bind)
        {
            if (!text.StartsWith("{") || text.StartsWith("{}"))
            {
                return Convert(text.StartsWith("{}") ? text.Substring(2) : text, type);
            }
            string body = text.Substring(1, text.Length - 2).Trim();
            int space = body.IndexOf(' ');
            string extension = space < 0 ? body : body.Substring(0, space);
            List<string> arguments = SplitArguments(space < 0 ? "" : body.Substring(space + 1));
            switch (extension)
            {
                case "StaticResource":
                    // The first argument is used verbatim as the key, so the named form
                    // ResourceKey=... is looked up as that whole text rather than as a key.
                    return Convert(FindResource(arguments[0], context), type);
                // Only the literal prefix x: is matched, so {x:Null} written with another prefix
                // for the XAML namespace is rejected, unlike Silverlight, which resolves the
                // prefix.
                case "x:Null":
                    return null;
                case "Binding":
                    var binding = new Binding();
                    // Only Path, ElementName and Source are read; Mode, Converter and every other
                    // key are dropped, so values flow one way, source to target, even where
                    // Silverlight would honor Mode=TwoWay or a converter.
                    foreach (string argument in arguments)
                    {
                        int equals = argument.IndexOf('=');
                        string key = equals < 0 ? "Path" : argument.Substring(0, equals).Trim();
                        string value = equals < 0 ? argument : argument.Substring(equals + 1).Trim();
                        if (key == "Path")
                        {
                            binding.Path = value;
                        }
                        else if (key == "ElementName")
                        {
                            binding.ElementName = value;
                        }
                        else if (key == "Source")
                        {
                            binding.Source = Markup(value, typeof(object), context, null);
                        }
                    }
                    bind(binding);
                    context.Bindings.Add(binding);
                    return Binding.Pending;
                // TemplateBinding, RelativeSource and any other extension that Silverlight
                // supports throw here.
                default:
                    throw new NotSupportedException("Markup extension " + extension);
            }
        }

        private static List<string> SplitArguments(string text)
        {
            var arguments = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0))
                {
                    if (text.Substring(start, i - start).Trim().Length > 0)
                    {
                        arguments.Add(text.Substring(start, i - start).Trim());
                    }
                    start = i + 1;
                }
                else if (text[i] == '{')
                {
                    depth++;
                }
                else if (text[i] == '}')
                {
                    depth--;
                }
            }
            return arguments;
        }

        /// <summary>Resources of the objects being built (innermost first), then the app's, then the theme's.</summary>
        private static object FindResource(string key, Context context)
        {
            for (int i = context.Ancestors.Count - 1; i >= 0; i--)
            {
                var element = context.Ancestors[i] as FrameworkElement;
                if (element != null && element.HasLocal("Resources") && element.Resources.ContainsKey(key))
                {
                    return element.Resources[key];
                }
            }
            if (Application.Current != null && Application.Current.Resources.Contains(key))
            {
                return Application.Current.Resources[key];
            }
            throw new InvalidOperationException("Cannot find resource " + key);
        }

        private static Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            // The ;assembly= part of a clr-namespace is dropped and only assemblies already loaded
            // are searched, whereas Silverlight loads the named assembly.
            IEnumerable<string> candidates = ns.StartsWith("clr-namespace:")
                ? new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] }
                : DefaultNamespaces;
            foreach (string candidate in candidates)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(candidate + "." + name.LocalName);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            throw new InvalidOperationException("Unknown XAML type " + name);
        }

        /// <summary>Converts XAML text (or a value of another type) to the property's type.</summary>
        internal static object Convert(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            var text = value as string;
            if (value == null || target.IsInstanceOfType(value))
            {
                return value;
            }
            if (text == null)
            {
                return target == typeof(string) ? value.ToString() : System.Convert.ChangeType(value, target);
            }
            if (target.IsEnum)
            {
                return Enum.Parse(target, text, true);
            }
            if (target == typeof(double))
            {
                return text == "Auto" ? double.NaN : Invariant.Number(text);
            }
            if (target == typeof(int) || target == typeof(bool))
            {
                return System.Convert.ChangeType(text, target, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (target == typeof(Thickness))
            {
                double[] numbers = Numbers(text);
                return numbers.Length == 1 ? new Thickness(numbers[0])
                    : numbers.Length == 2 ? new Thickness(numbers[0], numbers[1], numbers[0], numbers[1])
                    : new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]);
            }
            if (target == typeof(Point))
            {
                return new Point(Numbers(text)[0], Numbers(text)[1]);
            }
            if (target == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (target == typeof(Duration))
            {
                return text == "Automatic" ? Duration.Automatic : new Duration(TimeSpan.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
            }
            if (target == typeof(GridLength))
            {
                if (text == "Auto")
                {
                    return GridLength.Auto;
                }
                return text.EndsWith("*") ? new GridLength(text == "*" ? 1 : Invariant.Number(text.TrimEnd('*')), GridUnitType.Star) : new GridLength(Invariant.Number(text));
            }
            if (target.IsAssignableFrom(typeof(SolidColorBrush)))
            {
                return new SolidColorBrush(Color.Parse(text));
            }
            if (target.IsAssignableFrom(typeof(BitmapImage)))
            {
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            if (target == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (target == typeof(PropertyPath))
            {
                return new PropertyPath(text);
            }
            if (target == typeof(FontFamily))
            {
                return new FontFamily(text);
            }
            // Types not listed above fail here; any TypeConverter attribute on the target type,
            // which Silverlight would use, is not consulted.
            throw new NotSupportedException("Cannot convert \"" + text + "\" to " + target.Name);
        }

        private static double[] Numbers(string text)
        {
            return text.Split(',', ' ').Where(p => p.Length > 0).Select(Invariant.Number).ToArray();
        }
    }

    /// <summary>A {Binding}: the target property follows the path on its source (ElementName, Source or DataContext).</summary>
    internal sealed class Binding
    {
        internal static readonly object Pending = new object();

        public string Path = "";
        public string ElementName;
        public object Source;
        public DependencyObject Target;
        public PropertyInfo Property;

        internal void Attach()
        {
            // A binding with a Source is evaluated once, by the Update call below, and never
            // again, even if that source raises PropertyChanged, which Silverlight bindings
            // follow.
            if (ElementName != null)
            {
                // A missing element name throws KeyNotFoundException here, whereas a Silverlight
                // binding that cannot find its source fails without an exception.
                var source = (DependencyObject)Target.Scope[ElementName];
                string first = Path.Split('.')[0];
                source.Changed += name =>
                {
                    if (name == first)
                    {
                        Update();
                    }
                };
            }
            else if (Source == null)
            {
                ((FrameworkElement)Target).AddDataBinding(this);
            }
            Update();
        }

        internal void Update()
        {
            object source = ElementName != null ? Target.Scope[ElementName] : Source ?? ((FrameworkElement)Target).DataContext;
            if (source == null)
            {
                return;
            }
            foreach (string part in Path.Split('.').Where(p => p.Length > 0))
            {
                PropertyInfo property = source.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                source = property == null ? null : property.GetValue(property.GetMethod.IsStatic ? null : source);
                if (source == null)
                {
                    break;
                }
            }
            Property.SetValue(Target, XamlLoader.Convert(source, Property.PropertyType));
        }
    }
}

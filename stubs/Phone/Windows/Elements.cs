/*
 * Stand-in for Silverlight's element tree (System.Windows): UIElement and FrameworkElement with
 * the properties the app reads and writes, routed input events that bubble to the parents, sizes
 * taken from Width/Height or the parent's less the margins, names, resources and bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        private readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>();

        internal static UIElement Captured { get; private set; }

        internal UIElement VisualParent { get; set; }

        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { return Enumerable.Empty<UIElement>(); }
        }

        public Visibility Visibility { get { return Get<Visibility>(); } set { Set(value); } }
        public double Opacity { get { return Get(1.0); } set { Set(value); } }
        public bool IsHitTestVisible { get { return Get(true); } set { Set(value); } }
        public Transform RenderTransform { get { return Get<Transform>(); } set { Set(value); } }
        public Point RenderTransformOrigin { get { return Get<Point>(); } set { Set(value); } }

        public event EventHandler<GestureEventArgs> Tap { add { AddHandler("Tap", value); } remove { RemoveHandler("Tap", value); } }
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted { add { AddHandler("ManipulationStarted", value); } remove { RemoveHandler("ManipulationStarted", value); } }
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted { add { AddHandler("ManipulationCompleted", value); } remove { RemoveHandler("ManipulationCompleted", value); } }
        public event MouseButtonEventHandler MouseLeftButtonDown { add { AddHandler("MouseLeftButtonDown", value); } remove { RemoveHandler("MouseLeftButtonDown", value); } }
        public event MouseButtonEventHandler MouseLeftButtonUp { add { AddHandler("MouseLeftButtonUp", value); } remove { RemoveHandler("MouseLeftButtonUp", value); } }
        public event MouseEventHandler MouseMove { add { AddHandler("MouseMove", value); } remove { RemoveHandler("MouseMove", value); } }
        public event MouseEventHandler MouseLeave { add { AddHandler("MouseLeave", value); } remove { RemoveHandler("MouseLeave", value); } }
        public event MouseEventHandler LostMouseCapture { add { AddHandler("LostMouseCapture", value); } remove { RemoveHandler("LostMouseCapture", value); } }

        /// <summary>
        /// Capture always succeeds and returns true here, even while another element holds it, and
        /// that element gets no LostMouseCapture; Silverlight's CaptureMouse can return false when
        /// capture is not granted.
        /// </summary>
        public bool CaptureMouse()
        {
            Captured = this;
            return true;
        }

        public void ReleaseMouseCapture()
        {
            if (Captured == this)
            {
                Captured = null;
                // In this stub the LostMouseCapture event always carries the point (0,0), whereas
                // Silverlight's GetPosition reports where the pointer is.
                Raise("LostMouseCapture", new MouseEventArgs(new Point()));
            }
        }

        internal void AddHandler(string name, Delegate handler)
        {
            Delegate existing;
            _handlers.TryGetValue(name, out existing);
            _handlers[name] = Delegate.Combine(existing, handler);
        }

        internal void RemoveHandler(string name, Delegate handler)
        {
            Delegate existing;
            if (_handlers.TryGetValue(name, out existing))
            {
                _handlers[name] = Delegate.Remove(existing, handler);
            }
        }

        /// <summary>Raises the event on this element only.</summary>
        internal void Raise(string name, EventArgs e)
        {
            Delegate handler;
            if (_handlers.TryGetValue(name, out handler) && handler != null)
            {
                handler.DynamicInvoke(this, e);
            }
        }

        /// <summary>Raises a routed event here and on each parent until one handles it.</summary>
        internal void RaiseBubbling(string name, RoutedEventArgs e)
        {
            e.OriginalSource = this;
            for (UIElement element = this; element != null && !e.IsHandled; element = element.VisualParent)
            {
                element.Raise(name, e);
            }
        }

        /// <summary>Visible, with every parent visible.</summary>
        internal bool IsShown
        {
            get
            {
                for (UIElement element = this; element != null; element = element.VisualParent)
                {
                    if (element.Visibility != Visibility.Visible || element.Opacity <= 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal IEnumerable<UIElement> Descendants()
        {
            foreach (UIElement child in VisualChildren)
            {
                yield return child;
                foreach (UIElement nested in child.Descendants())
                {
                    yield return nested;
                }
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        private readonly List<Binding> _dataBindings = new List<Binding>();

        public string Name { get { return Get<string>(); } set { Set(value); } }
        public double Width { get { return Get(double.NaN); } set { Set(value); } }
        public double Height { get { return Get(double.NaN); } set { Set(value); } }
        public double MinWidth { get { return Get(0.0); } set { Set(value); } }
        public double MinHeight { get { return Get(0.0); } set { Set(value); } }
        public double MaxWidth { get { return Get(double.PositiveInfinity); } set { Set(value); } }
        public double MaxHeight { get { return Get(double.PositiveInfinity); } set { Set(value); } }
        public Thickness Margin { get { return Get<Thickness>(); } set { Set(value); } }
        public HorizontalAlignment HorizontalAlignment { get { return Get(HorizontalAlignment.Stretch); } set { Set(value); } }
        public VerticalAlignment VerticalAlignment { get { return Get(VerticalAlignment.Stretch); } set { Set(value); } }
        public FlowDirection FlowDirection { get { return Get<FlowDirection>(); } set { Set(value); } }
        public XmlLanguage Language { get { return Get<XmlLanguage>(); } set { Set(value); } }
        public object Tag { get { return Get<object>(); } set { Set(value); } }

        public ResourceDictionary Resources
        {
            get
            {
                if (!HasLocal())
                {
                    Set(new ResourceDictionary());
                }
                return Get<ResourceDictionary>();
            }
            set { Set(value); }
        }

        /// <summary>Inherited from the parent unless set here.</summary>
        public object DataContext
        {
            get
            {
                if (HasLocal())
                {
                    return Get<object>();
                }
                FrameworkElement parent = VisualParent as FrameworkElement;
                return parent == null ? null : parent.DataContext;
            }
            set
            {
                Set(value);
                RefreshBindings();
            }
        }

        public DependencyObject Parent
        {
            get { return VisualParent; }
        }

        public double ActualWidth
        {
            // In this stub the size is worked out on each read, with no layout pass. It is Width
            // if set, else the page's screen width, else the parent's ActualWidth less this
            // element's left and right margins whatever its alignment or content. The result is
            // clamped to MinWidth..MaxWidth and to at least 0: for example, a parent 480 wide with
            // margins 12 and 12 gives 456. Silverlight instead reports the size from the last
            // layout pass, which is 0 before the first one.
            get { return Actual(Width, MinWidth, MaxWidth, p => p.ActualWidth - Margin.Left - Margin.Right, s => s.Width); }
        }

        public double ActualHeight
        {
            // Height follows the same rule with the top and bottom margins, so an element with no
            // parent and no screen size gets 0.
            get { return Actual(Height, MinHeight, MaxHeight, p => p.ActualHeight - Margin.Top - Margin.Bottom, s => s.Height); }
        }

        /// <summary>The screen's size, for an element that fills it (a page).</summary>
        internal virtual Size? ScreenSize
        {
            get { return null; }
        }

        /// <summary>The namescope this element's own XAML built (pages and user controls).</summary>
        internal Dictionary<string, object> OwnScope { get; set; }

        public event RoutedEventHandler Loaded { add { AddHandler("Loaded", value); } remove { RemoveHandler("Loaded", value); } }

        public object FindName(string name)
        {
            for (UIElement element = this; element != null; element = element.VisualParent)
            {
                FrameworkElement framework = element as FrameworkElement;
                Dictionary<string, object> scope = framework == null ? null : (framework.OwnScope ?? framework.Scope);
                object found;
                if (scope != null && scope.TryGetValue(name, out found))
                {
                    return found;
                }
            }
            return null;
        }

        internal void AddDataBinding(Binding binding)
        {
            _dataBindings.Add(binding);
        }

        /// <summary>Evaluates the DataContext bindings here and below, where DataContext is inherited.</summary>
        internal void RefreshBindings()
        {
            foreach (Binding binding in _dataBindings)
            {
                binding.Update();
            }
            foreach (FrameworkElement child in VisualChildren.OfType<FrameworkElement>())
            {
                if (!child.HasLocal("DataContext"))
                {
                    child.RefreshBindings();
                }
            }
        }

        /// <summary>Raises Loaded here and on every element below.</summary>
        internal void RaiseLoaded()
        {
            Raise("Loaded", new RoutedEventArgs { OriginalSource = this });
            foreach (FrameworkElement child in VisualChildren.OfType<FrameworkElement>().ToList())
            {
                child.RaiseLoaded();
            }
        }

        private double Actual(double own, double min, double max, Func<FrameworkElement, double> fromParent, Func<Size, double> fromScreen)
        {
            double size = own;
            if (double.IsNaN(size))
            {
                FrameworkElement parent = VisualParent as FrameworkElement;
                size = ScreenSize.HasValue ? fromScreen(ScreenSize.Value) : parent == null ? 0 : fromParent(parent);
            }
            return Math.Max(0, Math.Min(Math.Max(size, min), max));
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        /// <summary>Where a key not found here is looked up next (the theme, for the app's resources).</summary>
        internal ResourceDictionary Fallback { get; set; }

        public new object this[object key]
        {
            get
            {
                object value;
                if (TryGetValue(key, out value))
                {
                    return value;
                }
                return Fallback == null ? null : Fallback[key];
            }
            set { base[key] = value; }
        }

        public bool Contains(object key)
        {
            return ContainsKey(key) || (Fallback != null && Fallback.Contains(key));
        }
    }

    /// <summary>A template kept as XAML and built anew for each item.</summary>
    public class DataTemplate : DependencyObject
    {
        internal Func<DependencyObject> Build { get; set; }

        public DependencyObject LoadContent()
        {
            return Build();
        }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class XmlLanguage
    {
        /// <summary>Throws for a tag that names no culture.</summary>
        public static XmlLanguage GetLanguage(string ietfLanguageTag)
        {
            // The tag is only checked against the cultures the runtime knows; unlike Silverlight's
            // XmlLanguage, the returned object keeps nothing of the tag.
            System.Globalization.CultureInfo.GetCultureInfo(ietfLanguageTag);
            return new XmlLanguage();
        }
    }
}

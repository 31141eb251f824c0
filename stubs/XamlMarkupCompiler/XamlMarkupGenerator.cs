/*
 * Stands in for the phone SDK's XAML markup compile. For each XAML file given as an AdditionalFile
 * whose root has x:Class, it emits the rest of that partial class: one internal field per x:Name
 * (typed from the element's XML namespace and name) and InitializeComponent(), which loads the XAML
 * with Application.LoadComponent and then sets each field with FindName.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Text;

namespace XamlMarkupCompiler
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlMarkupGenerator : IIncrementalGenerator
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string ClientNamespace = "http://schemas.microsoft.com/client/2007";
        private const string ClrNamespacePrefix = "clr-namespace:";

        // Where the default XML namespace's elements are looked for, in this order.
        private static readonly string[] PresentationClrNamespaces =
        {
            "System.Windows",
            "System.Windows.Controls",
            "System.Windows.Shapes",
            "System.Windows.Media",
            "System.Windows.Media.Animation",
        };

        // Elements whose contents are built later, per use: their names get no fields.
        private static readonly string[] TemplateElements =
        {
            "DataTemplate",
            "ControlTemplate",
            "ItemsPanelTemplate",
        };

        private static readonly DiagnosticDescriptor UnresolvedType = new DiagnosticDescriptor(
            "XAMLC001",
            "Type of a named XAML element not found",
            "The type '{0}' of the element named '{1}' was not found; its field is typed object",
            "XamlMarkupCompiler",
            DiagnosticSeverity.Warning,
            true);

        private static readonly DiagnosticDescriptor UnreadableXaml = new DiagnosticDescriptor(
            "XAMLC002",
            "XAML file could not be read",
            "The XAML file could not be read: {0}",
            "XamlMarkupCompiler",
            DiagnosticSeverity.Warning,
            true);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            IncrementalValuesProvider<XamlFile> files = context.AdditionalTextsProvider
                .Where(text => text.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Combine(context.AnalyzerConfigOptionsProvider)
                .Select((pair, cancellationToken) => XamlFile.Read(pair.Left, pair.Right, cancellationToken));

            context.RegisterSourceOutput(
                files.Combine(context.CompilationProvider),
                (production, pair) => Emit(production, pair.Left, pair.Right));
        }

        private static void Emit(SourceProductionContext production, XamlFile file, Compilation compilation)
        {
            if (file.Error != null)
            {
                production.ReportDiagnostic(Diagnostic.Create(UnreadableXaml, file.LocationOf(1, 1), file.Error));
                return;
            }
            if (file.ClassName == null)
            {
                return;
            }

            bool isApplication = DerivesFromApplication(Resolve(compilation, file.RootNamespace, file.RootLocalName))
                || DerivesFromApplication(compilation.GetTypeByMetadataName(file.ClassName));

            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
            foreach (NamedElement element in file.NamedElements)
            {
                INamedTypeSymbol type = Resolve(compilation, element.NamespaceName, element.LocalName);
                string typeName;
                if (type == null)
                {
                    production.ReportDiagnostic(Diagnostic.Create(
                        UnresolvedType,
                        file.LocationOf(element.Line, element.Column),
                        "{" + element.NamespaceName + "}" + element.LocalName,
                        element.Name));
                    typeName = "object";
                }
                else
                {
                    typeName = type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                }
                fields.Add(new KeyValuePair<string, string>(element.Name, typeName));
            }

            string classNamespace = null;
            string className = file.ClassName;
            int lastDot = className.LastIndexOf('.');
            if (lastDot >= 0)
            {
                classNamespace = className.Substring(0, lastDot);
                className = className.Substring(lastDot + 1);
            }
            string indent = classNamespace == null ? "" : "    ";
            string uri = "/" + compilation.AssemblyName + ";component/" + file.RelativePath;

            StringBuilder source = new StringBuilder();
            source.AppendLine("// <auto-generated />");
            source.AppendLine("// Made by the stand-in for the phone SDK's XAML markup compile from " + file.RelativePath + ".");
            source.AppendLine("#pragma warning disable 0649");
            if (classNamespace != null)
            {
                source.AppendLine("namespace " + classNamespace);
                source.AppendLine("{");
            }
            source.AppendLine(indent + "partial class " + className);
            source.AppendLine(indent + "{");
            foreach (KeyValuePair<string, string> field in fields)
            {
                source.AppendLine(indent + "    internal " + field.Value + " " + Identifier(field.Key) + ";");
            }
            source.AppendLine(indent + "    private bool _contentLoaded;");
            source.AppendLine();
            source.AppendLine(indent + "    public void InitializeComponent()");
            source.AppendLine(indent + "    {");
            source.AppendLine(indent + "        if (_contentLoaded) return;");
            source.AppendLine(indent + "        _contentLoaded = true;");
            source.AppendLine(indent + "        global::System.Windows.Application.LoadComponent(this, new global::System.Uri("
                + Literal(uri) + ", global::System.UriKind.Relative));");
            if (!isApplication)
            {
                foreach (KeyValuePair<string, string> field in fields)
                {
                    string cast = field.Value == "object" ? "" : "(" + field.Value + ")";
                    source.AppendLine(indent + "        this." + Identifier(field.Key) + " = " + cast + "this.FindName(" + Literal(field.Key) + ");");
                }
            }
            source.AppendLine(indent + "    }");
            source.AppendLine(indent + "}");
            if (classNamespace != null)
            {
                source.AppendLine("}");
            }

            production.AddSource(HintName(file.RelativePath), SourceText.From(source.ToString(), Encoding.UTF8));
        }

        private static INamedTypeSymbol Resolve(Compilation compilation, string xmlNamespace, string localName)
        {
            if (localName.IndexOf('.') >= 0)
            {
                return null;
            }
            if (xmlNamespace == PresentationNamespace || xmlNamespace == ClientNamespace)
            {
                foreach (string clrNamespace in PresentationClrNamespaces)
                {
                    INamedTypeSymbol type = Find(compilation, clrNamespace + "." + localName);
                    if (type != null)
                    {
                        return type;
                    }
                }
                return null;
            }
            if (xmlNamespace.StartsWith(ClrNamespacePrefix, StringComparison.Ordinal))
            {
                string clrNamespace = xmlNamespace.Substring(ClrNamespacePrefix.Length);
                int semicolon = clrNamespace.IndexOf(';');
                if (semicolon >= 0)
                {
                    clrNamespace = clrNamespace.Substring(0, semicolon);
                }
                clrNamespace = clrNamespace.Trim();
                return Find(compilation, clrNamespace.Length == 0 ? localName : clrNamespace + "." + localName);
            }
            return null;
        }

        private static INamedTypeSymbol Find(Compilation compilation, string metadataName)
        {
            INamedTypeSymbol type = compilation.GetTypeByMetadataName(metadataName);
            if (type != null)
            {
                return type;
            }
            // The same name in more than one assembly: prefer the app's own, else the first.
            foreach (INamedTypeSymbol candidate in compilation.GetTypesByMetadataName(metadataName))
            {
                if (SymbolEqualityComparer.Default.Equals(candidate.ContainingAssembly, compilation.Assembly))
                {
                    return candidate;
                }
                if (type == null)
                {
                    type = candidate;
                }
            }
            return type;
        }

        private static bool DerivesFromApplication(INamedTypeSymbol type)
        {
            for (INamedTypeSymbol current = type; current != null; current = current.BaseType)
            {
                if (current.ToDisplayString() == "System.Windows.Application")
                {
                    return true;
                }
            }
            return false;
        }

        private static string Identifier(string name)
        {
            if (SyntaxFacts.GetKeywordKind(name) != SyntaxKind.None)
            {
                return "@" + name;
            }
            return name;
        }

        private static string Literal(string value)
        {
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static string HintName(string relativePath)
        {
            StringBuilder hint = new StringBuilder();
            foreach (char c in relativePath)
            {
                hint.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_');
            }
            return hint.Append(".g.cs").ToString();
        }

        private static bool IsTemplate(XElement element)
        {
            string ns = element.Name.NamespaceName;
            if (ns != PresentationNamespace && ns != ClientNamespace)
            {
                return false;
            }
            return Array.IndexOf(TemplateElements, element.Name.LocalName) >= 0;
        }

        // A named element met in the XAML: its x:Name and where its type is to be found.
        private sealed class NamedElement
        {
            public string Name;
            public string NamespaceName;
            public string LocalName;
            public int Line;
            public int Column;
        }

        // What one XAML file says that the generated class needs.
        private sealed class XamlFile
        {
            public string Path;
            public string RelativePath;
            public SourceText Text;
            public string Error;
            public string ClassName;
            public string RootNamespace;
            public string RootLocalName;
            public List<NamedElement> NamedElements = new List<NamedElement>();

            public static XamlFile Read(AdditionalText text, AnalyzerConfigOptionsProvider options, CancellationToken cancellationToken)
            {
                XamlFile file = new XamlFile();
                file.Path = text.Path;
                file.RelativePath = RelativeToProject(text.Path, options.GlobalOptions);
                file.Text = text.GetText(cancellationToken);
                if (file.Text == null)
                {
                    file.Error = "its text could not be had";
                    return file;
                }

                XDocument document;
                try
                {
                    document = XDocument.Parse(file.Text.ToString(), LoadOptions.SetLineInfo);
                }
                catch (XmlException exception)
                {
                    file.Error = exception.Message;
                    return file;
                }

                XElement root = document.Root;
                XAttribute classAttribute = root.Attribute(XName.Get("Class", XamlNamespace));
                if (classAttribute == null || classAttribute.Value.Trim().Length == 0)
                {
                    return file;
                }
                file.ClassName = classAttribute.Value.Trim();
                file.RootNamespace = root.Name.NamespaceName;
                file.RootLocalName = root.Name.LocalName;

                HashSet<string> seen = new HashSet<string>();
                file.Collect(root, seen);
                file.Walk(root, seen);
                return file;
            }

            public Location LocationOf(int line, int column)
            {
                if (Text == null || line < 1 || line > Text.Lines.Count)
                {
                    return Location.Create(Path, new TextSpan(0, 0), new LinePositionSpan(LinePosition.Zero, LinePosition.Zero));
                }
                TextLine textLine = Text.Lines[line - 1];
                int offset = Math.Min(textLine.Start + Math.Max(column - 1, 0), textLine.End);
                LinePosition position = new LinePosition(line - 1, offset - textLine.Start);
                return Location.Create(Path, new TextSpan(offset, 0), new LinePositionSpan(position, position));
            }

            private void Walk(XElement parent, HashSet<string> seen)
            {
                foreach (XElement child in parent.Elements())
                {
                    if (child.Name.LocalName.IndexOf('.') >= 0)
                    {
                        // A property element is no object of its own; its children are.
                        Walk(child, seen);
                        continue;
                    }
                    if (IsTemplate(child))
                    {
                        continue;
                    }
                    Collect(child, seen);
                    Walk(child, seen);
                }
            }

            private void Collect(XElement element, HashSet<string> seen)
            {
                XAttribute nameAttribute = element.Attribute(XName.Get("Name", XamlNamespace)) ?? element.Attribute("Name");
                if (nameAttribute == null)
                {
                    return;
                }
                string name = nameAttribute.Value.Trim();
                if (name.Length == 0 || !seen.Add(name))
                {
                    return;
                }
                IXmlLineInfo lineInfo = element;
                NamedElements.Add(new NamedElement
                {
                    Name = name,
                    NamespaceName = element.Name.NamespaceName,
                    LocalName = element.Name.LocalName,
                    Line = lineInfo.HasLineInfo() ? lineInfo.LineNumber : 1,
                    Column = lineInfo.HasLineInfo() ? lineInfo.LinePosition : 1,
                });
            }

            private static string RelativeToProject(string path, AnalyzerConfigOptions globalOptions)
            {
                string file = path.Replace('\\', '/');
                string projectDirectory;
                if (!globalOptions.TryGetValue("build_property.projectdir", out projectDirectory)
                    || string.IsNullOrEmpty(projectDirectory))
                {
                    globalOptions.TryGetValue("build_property.msbuildprojectdirectory", out projectDirectory);
                }
                if (!string.IsNullOrEmpty(projectDirectory))
                {
                    string directory = projectDirectory.Replace('\\', '/');
                    if (!directory.EndsWith("/", StringComparison.Ordinal))
                    {
                        directory += "/";
                    }
                    if (file.StartsWith(directory, StringComparison.OrdinalIgnoreCase))
                    {
                        return file.Substring(directory.Length);
                    }
                }
                int slash = file.LastIndexOf('/');
                return slash >= 0 ? file.Substring(slash + 1) : file;
            }
        }
    }
}

// Stand-in for Xamarin.Forms' XAML build task (XamlG): for each .xaml AdditionalFile with x:Class, a partial class
// with one field per x:Name (outside templates) and InitializeComponent() that loads the XAML at run time.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace XamlG
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";

        static readonly DiagnosticDescriptor Unresolved = new DiagnosticDescriptor("XAMLG01", "XAML type not found",
            "{0}({1}): type '{2}' of x:Name '{3}' not found; no field generated", "XamlG", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor Duplicate = new DiagnosticDescriptor("XAMLG02", "Duplicate x:Class",
            "{0}: x:Class '{1}' already generated from {2}; file ignored", "XamlG", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor NoRoot = new DiagnosticDescriptor("XAMLG04", "XAML root not an Element",
            "{0}: root type '{1}' not found or not a Xamarin.Forms.Element; no x:Name field generated", "XamlG", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor Invalid = new DiagnosticDescriptor("XAMLG03", "Invalid XAML",
            "{0}: {1}", "XamlG", DiagnosticSeverity.Warning, true);

        sealed class NamedElement
        {
            public string Name; public XElement Element; public int Line;
        }

        sealed class XamlFile
        {
            public string Path; public string Class; public XElement Root; public string Error;
            public List<NamedElement> Names = new List<NamedElement>();
        }

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(f => f.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((f, ct) => Parse(f.Path, f.GetText(ct)?.ToString()))
                .Where(f => f != null);
            context.RegisterSourceOutput(files.Collect().Combine(context.CompilationProvider), (spc, pair) => Emit(spc, pair.Left, pair.Right));
        }

        static XamlFile Parse(string path, string text)
        {
            if (text == null) return null;
            var file = new XamlFile { Path = path };
            try
            {
                var doc = XDocument.Parse(text, LoadOptions.SetLineInfo);
                file.Root = doc.Root;
                file.Class = (string)doc.Root.Attribute(XName.Get("Class", XNs));
                if (file.Class == null) return null;
                Collect(doc.Root, file.Names);
            }
            catch (XmlException e)
            {
                file.Error = e.Message;
            }
            return file;
        }

        static void Collect(XElement e, List<NamedElement> names)
        {
            var name = (string)e.Attribute(XName.Get("Name", XNs));
            if (name != null && !e.Name.LocalName.Contains("."))
                names.Add(new NamedElement { Name = name, Element = e, Line = ((IXmlLineInfo)e).LineNumber });
            foreach (var child in e.Elements())
            {
                var local = child.Name.LocalName;
                if (local == "DataTemplate" || local == "ControlTemplate") continue; // names inside templates have their own scope
                Collect(child, names);
            }
        }

        static void Emit(SourceProductionContext spc, ImmutableArray<XamlFile> files, Compilation compilation)
        {
            var done = new Dictionary<string, string>();
            foreach (var file in files.OrderBy(f => f.Path, StringComparer.Ordinal))
            {
                if (file.Error != null)
                {
                    spc.ReportDiagnostic(Diagnostic.Create(Invalid, Location.None, file.Path, file.Error));
                    continue;
                }
                if (done.TryGetValue(file.Class, out var first))
                {
                    spc.ReportDiagnostic(Diagnostic.Create(Duplicate, Location.None, file.Path, file.Class, first));
                    continue;
                }
                done[file.Class] = file.Path;
                var source = Generate(spc, file, compilation);
                spc.AddSource(file.Class.Replace('.', '_') + ".xaml.g.cs", SourceText.From(source, Encoding.UTF8));
            }
        }

        static string Generate(SourceProductionContext spc, XamlFile file, Compilation compilation)
        {
            int dot = file.Class.LastIndexOf('.');
            string ns = dot < 0 ? null : file.Class.Substring(0, dot);
            string cls = file.Class.Substring(dot + 1);
            var existing = compilation.GetTypeByMetadataName(file.Class);
            var members = new HashSet<string>(existing?.GetMembers().Select(m => m.Name) ?? Enumerable.Empty<string>());
            bool hasInit = existing != null && existing.GetMembers("InitializeComponent").OfType<IMethodSymbol>().Any(m => m.Parameters.Length == 0);

            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated> by XamlG from " + System.IO.Path.GetFileName(file.Path) + " </auto-generated>");
            if (ns != null) sb.Append("namespace ").Append(ns).AppendLine(" {");
            sb.Append("public partial class ").Append(Id(cls));
            var baseType = existing?.BaseType;
            if (baseType == null || baseType.SpecialType == SpecialType.System_Object)
            {
                baseType = Resolve(file.Root, compilation) as INamedTypeSymbol;
                if (baseType != null) sb.Append(" : ").Append(baseType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat));
            }
            sb.AppendLine(" {");
            bool isElement = false; // FindByName needs an Element root
            for (var t = baseType; t != null && !isElement; t = t.BaseType) isElement = t.ToDisplayString() == "Xamarin.Forms.Element";
            if (!isElement)
                spc.ReportDiagnostic(Diagnostic.Create(NoRoot, Location.None, file.Path, file.Root.Name.LocalName));

            var assigned = new List<KeyValuePair<string, string>>();
            var seen = new HashSet<string>();
            foreach (var n in file.Names)
            {
                if (!isElement || !seen.Add(n.Name) || members.Contains(n.Name)) continue;
                var type = Resolve(n.Element, compilation);
                if (type == null)
                {
                    spc.ReportDiagnostic(Diagnostic.Create(Unresolved, Location.None, file.Path, n.Line, n.Element.Name.LocalName, n.Name));
                    continue;
                }
                var typeName = type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                sb.Append("    [global::System.CodeDom.Compiler.GeneratedCode(\"XamlG\", \"1.0\")] private ").Append(typeName).Append(' ').Append(Id(n.Name)).AppendLine(";");
                assigned.Add(new KeyValuePair<string, string>(n.Name, typeName));
            }
            if (!hasInit)
            {
                sb.AppendLine("    [global::System.CodeDom.Compiler.GeneratedCode(\"XamlG\", \"1.0\")]");
                sb.AppendLine("    private void InitializeComponent() {");
                sb.Append("        global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(").Append(Id(cls)).AppendLine("));");
                foreach (var a in assigned)
                    sb.Append("        ").Append(Id(a.Key)).Append(" = global::Xamarin.Forms.NameScopeExtensions.FindByName<").Append(a.Value)
                      .Append(">(this, ").Append(Literal(a.Key)).AppendLine(");");
                sb.AppendLine("    }");
            }
            sb.AppendLine("}");
            if (ns != null) sb.AppendLine("}");
            return sb.ToString();
        }

        static string Literal(string s) => SymbolDisplay.FormatLiteral(s, true);

        static string Id(string name) =>
            SyntaxFacts.GetKeywordKind(name) != SyntaxKind.None ? "@" + name : name;

        static ITypeSymbol Resolve(XElement e, Compilation compilation)
        {
            var typeArgs = (string)e.Attribute(XName.Get("TypeArguments", XNs));
            var args = new List<ITypeSymbol>();
            if (typeArgs != null)
            {
                foreach (var part in typeArgs.Split(','))
                {
                    var p = part.Trim();
                    int colon = p.IndexOf(':');
                    var xns = colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(p.Substring(0, colon));
                    var arg = ResolveName(xns?.NamespaceName ?? "", colon < 0 ? p : p.Substring(colon + 1), 0, compilation);
                    if (arg == null) return null;
                    args.Add(arg);
                }
            }
            var type = ResolveName(e.Name.NamespaceName, e.Name.LocalName, args.Count, compilation);
            if (type is INamedTypeSymbol named && args.Count > 0) return named.Construct(args.ToArray());
            return type;
        }

        static readonly Dictionary<string, SpecialType> XTypes = new Dictionary<string, SpecialType>
        {
            ["String"] = SpecialType.System_String, ["Int32"] = SpecialType.System_Int32, ["Double"] = SpecialType.System_Double,
            ["Boolean"] = SpecialType.System_Boolean, ["Object"] = SpecialType.System_Object, ["Decimal"] = SpecialType.System_Decimal,
            ["Int64"] = SpecialType.System_Int64, ["Single"] = SpecialType.System_Single, ["Char"] = SpecialType.System_Char,
        };

        static ITypeSymbol ResolveName(string xmlns, string local, int arity, Compilation compilation)
        {
            if (xmlns == XNs && XTypes.TryGetValue(local, out var special)) return compilation.GetSpecialType(special);
            var suffix = arity > 0 ? "`" + arity : "";
            foreach (var clrNs in ClrNamespaces(xmlns, compilation))
            {
                var t = compilation.GetTypeByMetadataName(clrNs + "." + local + suffix);
                if (t != null) return t;
            }
            return null;
        }

        static IEnumerable<string> ClrNamespaces(string xmlns, Compilation compilation)
        {
            if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                var rest = xmlns.Substring("clr-namespace:".Length);
                int semi = rest.IndexOf(';');
                yield return (semi < 0 ? rest : rest.Substring(0, semi)).Trim();
                yield break;
            }
            if (xmlns.StartsWith("using:", StringComparison.Ordinal))
            {
                yield return xmlns.Substring("using:".Length).Trim();
                yield break;
            }
            bool any = false;
            foreach (var asm in new[] { compilation.Assembly }.Concat(compilation.SourceModule.ReferencedAssemblySymbols))
                foreach (var attr in asm.GetAttributes())
                    if (attr.AttributeClass?.Name == "XmlnsDefinitionAttribute" && attr.ConstructorArguments.Length >= 2
                        && (string)attr.ConstructorArguments[0].Value == xmlns && attr.ConstructorArguments[1].Value is string clr)
                    {
                        any = true;
                        yield return clr;
                    }
            if (!any && xmlns == FormsNs) yield return "Xamarin.Forms";
        }
    }
}

// Stand-in for Xamarin.Forms.Xaml (not served here): XML namespaces to CLR types, content properties, and the
// conversion of attribute text to property values (numbers, enums, Thickness, Color, GridLength, LayoutOptions, …).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    internal sealed partial class XamlBuilder
    {
        static readonly Dictionary<string, Type> s_xTypes = new Dictionary<string, Type>
        {
            ["String"] = typeof(string), ["Object"] = typeof(object), ["Boolean"] = typeof(bool), ["Byte"] = typeof(byte),
            ["Int16"] = typeof(short), ["Int32"] = typeof(int), ["Int64"] = typeof(long), ["Single"] = typeof(float),
            ["Double"] = typeof(double), ["Decimal"] = typeof(decimal), ["Char"] = typeof(char), ["TimeSpan"] = typeof(TimeSpan),
            ["Uri"] = typeof(Uri), ["DateTime"] = typeof(DateTime),
        };
        static readonly ConcurrentDictionary<string, Type> s_types = new ConcurrentDictionary<string, Type>();
        static readonly ConcurrentDictionary<string, string[]> s_xmlns = new ConcurrentDictionary<string, string[]>();
        static readonly ConcurrentDictionary<Type, string> s_contentProperty = new ConcurrentDictionary<Type, string>();
        static readonly HashSet<Assembly> s_referencesLoaded = new HashSet<Assembly>();

        static IEnumerable<Assembly> Assemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic);

        void LoadReferences()
        {
            var asm = _root.GetType().Assembly;
            lock (s_referencesLoaded)
            {
                if (!s_referencesLoaded.Add(asm)) return;
                foreach (var name in asm.GetReferencedAssemblies())
                    try { Assembly.Load(name); } catch (Exception) { }
            }
        }

        IEnumerable<string> ClrNamespaces(string xmlns)
        {
            if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal) || xmlns.StartsWith("using:", StringComparison.Ordinal))
                return new[] { xmlns.Substring(xmlns.IndexOf(':') + 1).Split(';')[0].Trim() };
            return s_xmlns.GetOrAdd(xmlns, ns => Assemblies()
                .SelectMany(a => { try { return a.GetCustomAttributes<XmlnsDefinitionAttribute>(); } catch (Exception) { return Enumerable.Empty<XmlnsDefinitionAttribute>(); } })
                .Where(d => d.XmlNamespace == ns).Select(d => d.ClrNamespace).Distinct().ToArray());
        }

        // Element names also match "NameExtension"; markup names try "NameExtension" first.
        Type ResolveType(string xmlns, string name, XElement e, int arity, bool markup)
        {
            if (xmlns == X && arity == 0 && s_xTypes.TryGetValue(name, out Type primitive)) return primitive;
            LoadReferences();
            var key = xmlns + "|" + name + "|" + arity + "|" + markup;
            if (s_types.TryGetValue(key, out Type cached)) return cached;
            var suffix = arity > 0 ? "`" + arity : "";
            var names = markup ? new[] { name + "Extension", name } : new[] { name, name + "Extension" };
            var rootAsm = _root.GetType().Assembly;
            foreach (var n in names)
                foreach (var ns in ClrNamespaces(xmlns))
                {
                    var full = ns + "." + n + suffix;
                    var t = rootAsm.GetType(full) ?? Assemblies().Select(a => a.GetType(full)).FirstOrDefault(x => x != null);
                    if (t != null) return s_types[key] = t;
                }
            return null;
        }

        // "prefix:Type" or "Type" (default namespace), as in TargetType, x:Type, x:Static and markup names.
        internal Type ResolveTypeName(string qualified, XElement e, bool markup = false)
        {
            qualified = qualified.Trim();
            int colon = qualified.IndexOf(':');
            var ns = colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            if (ns == null) return null;
            return ResolveType(ns.NamespaceName, qualified.Substring(colon + 1), e, 0, markup);
        }

        Type[] TypeArguments(XElement e)
        {
            var attr = (string)e.Attribute(XName.Get("TypeArguments", X));
            if (attr == null) return null;
            return attr.Split(',').Select(s => ResolveTypeName(s, e) ?? throw Fail(e, $"Type {s.Trim()} not found")).ToArray();
        }

        static bool IsNamed(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if ((t.IsGenericType ? t.GetGenericTypeDefinition().Name : t.Name) == name && t.Namespace == "Xamarin.Forms") return true;
            return false;
        }

        static readonly Dictionary<string, string> s_defaultContent = new Dictionary<string, string>
        {
            ["ContentPage"] = "Content", ["ContentView"] = "Content", ["ScrollView"] = "Content", ["Frame"] = "Content",
            ["ContentPresenter"] = "Content", ["ViewCell"] = "View", ["Layout`1"] = "Children", ["StackLayout"] = "Children",
            ["Grid"] = "Children", ["AbsoluteLayout"] = "Children", ["FlexLayout"] = "Children", ["RelativeLayout"] = "Children",
            ["Style"] = "Setters", ["TriggerBase"] = "Setters", ["VisualState"] = "Setters", ["EventTrigger"] = "Actions",
            ["Setter"] = "Value", ["Label"] = "Text", ["Span"] = "Text", ["FormattedString"] = "Spans",
            ["VisualStateGroup"] = "States", ["On"] = "Value",
        };

        // [ContentProperty("…")] on the type or a base type, else the usual Xamarin.Forms default.
        static string ContentPropertyName(Type type) => s_contentProperty.GetOrAdd(type, t =>
        {
            for (var b = t; b != null; b = b.BaseType)
            {
                var attr = b.GetCustomAttributes(false).FirstOrDefault(a => a.GetType().Name == "ContentPropertyAttribute");
                if (attr != null) return (string)attr.GetType().GetProperty("Name")?.GetValue(attr);
            }
            for (var b = t; b != null; b = b.BaseType)
                if (b.Namespace == "Xamarin.Forms" && s_defaultContent.TryGetValue(b.Name, out string name)) return name;
            return null;
        });

        // ---- conversion ----

        object ConvertTo(object value, Type type, XElement e, string propertyName = null)
        {
            if (type == null || value == null || type.IsInstanceOfType(value)) return value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (value is string s0 && s0.Trim().Length == 0) return null;
                type = underlying;
            }
            if (value is string s) return FromString(s, type, e, propertyName);
            var op = Implicit(value.GetType(), value.GetType(), type) ?? Implicit(type, value.GetType(), type);
            if (op != null) return op.Invoke(null, new[] { value });
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return type.IsEnum ? Enum.ToObject(type, value) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return value;
        }

        static MethodInfo Implicit(Type on, Type from, Type to) =>
            on.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit")
                && m.ReturnType == to && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

        object FromString(string s, Type type, XElement e, string propertyName)
        {
            var inv = CultureInfo.InvariantCulture;
            var t = s.Trim();
            if (type == typeof(string) || type == typeof(object)) return s;
            if (type.IsEnum) return Enum.Parse(type, t, true);
            if (type == typeof(bool)) return bool.Parse(t);
            // Named sizes such as "Large" are accepted for every double property here, while
            // Xamarin.Forms XAML accepts them only where the property carries its
            // FontSizeConverter.
            if (type == typeof(double) && !double.TryParse(t, NumberStyles.Float, inv, out _) && Enum.TryParse(t, true, out NamedSize named))
                return Device.GetNamedSize(named, ContextTargetType());
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(t, type, inv);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(t, inv);
            if (type == typeof(DateTime)) return DateTime.Parse(t, inv);
            if (type == typeof(Type)) return ResolveTypeName(t, e) ?? throw Fail(e, $"Type {t} not found");
            if (type == typeof(Uri)) return new Uri(t, UriKind.RelativeOrAbsolute);
            if (type == typeof(BindableProperty)) return ResolveBindableProperty(t, e);
            switch (type.Name)
            {
                case "Color":
                    if (t.StartsWith("#", StringComparison.Ordinal)) return type.GetMethod("FromHex").Invoke(null, new object[] { t });
                    break;
                case "GridLength":
                    return GridLengthFrom(t, type);
                case "RowDefinitionCollection":
                case "ColumnDefinitionCollection":
                    return DefinitionsFrom(t, type);
                case "ImageSource":
                    // Only absolute URIs whose scheme starts with "http" become FromUri here, so
                    // another absolute scheme such as ftp goes to FromFile. Xamarin.Forms' image
                    // source converter gives FromUri for any absolute URI whose scheme is not
                    // file.
                    return Uri.TryCreate(t, UriKind.Absolute, out Uri uri) && uri.Scheme.StartsWith("http", StringComparison.Ordinal)
                        ? ImageSource.FromUri(uri) : ImageSource.FromFile(t);
            }
            var member = (MemberInfo)type.GetField(t, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)
                ?? type.GetProperty(t, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (member is FieldInfo f && type.IsAssignableFrom(f.FieldType)) return f.GetValue(null);
            if (member is PropertyInfo p && type.IsAssignableFrom(p.PropertyType)) return p.GetValue(null);
            var fromString = Implicit(type, typeof(string), type);
            if (fromString != null) return fromString.Invoke(null, new object[] { s });
            // "l, t, r, b" and the like: a constructor taking that many doubles (Thickness, Rectangle, Point, CornerRadius…)
            var parts = t.Split(',');
            var numbers = new double[parts.Length];
            bool numeric = true;
            for (int i = 0; i < parts.Length; i++) numeric &= double.TryParse(parts[i].Trim(), NumberStyles.Float, inv, out numbers[i]);
            if (numeric)
            {
                var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == parts.Length
                    && c.GetParameters().All(pi => pi.ParameterType == typeof(double)));
                if (ctor != null) return ctor.Invoke(numbers.Cast<object>().ToArray());
            }
            var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null && parse.ReturnType == type) return parse.Invoke(null, new object[] { t });
            var converter = type.GetCustomAttributes(true).FirstOrDefault(a => a.GetType().Name == "TypeConverterAttribute");
            var converterType = converter == null ? null : Type.GetType((string)converter.GetType().GetProperty("ConverterTypeName").GetValue(converter));
            var convert = converterType?.GetMethod("ConvertFromInvariantString", new[] { typeof(string) });
            if (convert != null) return convert.Invoke(Activator.CreateInstance(converterType), new object[] { s });
            throw Fail(e, $"Cannot convert \"{s}\" into {type.FullName}{(propertyName == null ? "" : " for " + propertyName)}");
        }

        static object GridLengthFrom(string t, Type type)
        {
            if (string.Equals(t, "Auto", StringComparison.OrdinalIgnoreCase)) return new GridLength(1, GridUnitType.Auto);
            if (t.EndsWith("*", StringComparison.Ordinal))
            {
                var n = t.Substring(0, t.Length - 1).Trim();
                return new GridLength(n.Length == 0 ? 1 : double.Parse(n, CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            return new GridLength(double.Parse(t, CultureInfo.InvariantCulture), GridUnitType.Absolute);
        }

        static object DefinitionsFrom(string t, Type type)
        {
            var collection = Activator.CreateInstance(type);
            var add = type.GetMethods().First(m => m.Name == "Add" && m.GetParameters().Length == 1);
            var itemType = add.GetParameters()[0].ParameterType;
            var lengthProperty = itemType.GetProperty(type.Name.StartsWith("Row", StringComparison.Ordinal) ? "Height" : "Width");
            foreach (var part in t.Split(','))
            {
                var item = Activator.CreateInstance(itemType);
                lengthProperty.SetValue(item, GridLengthFrom(part.Trim(), typeof(GridLength)));
                add.Invoke(collection, new[] { item });
            }
            return collection;
        }

        // "Prop" on the nearest Style/Trigger TargetType (or element), or "Type.Prop" (attached or qualified).
        BindableProperty ResolveBindableProperty(string t, XElement e)
        {
            int dot = t.LastIndexOf('.');
            var owner = dot < 0 ? ContextTargetType() : ResolveTypeName(t.Substring(0, dot), e) ?? throw Fail(e, $"Type {t.Substring(0, dot)} not found");
            var name = t.Substring(dot + 1);
            return FindBindableProperty(owner, name) ?? throw Fail(e, $"No BindableProperty {name} found on {owner.Name}");
        }
    }
}

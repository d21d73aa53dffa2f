// Stand-in for Xamarin.Forms.Xaml (not served here): builds a XAML tree by reflection (objects, attributes, property
// elements, content properties, collections, resources, templates, markup extensions, x: directives, event handlers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml.Internals;

namespace Xamarin.Forms.Xaml
{
    internal sealed partial class XamlBuilder
    {
        internal const string X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string Mc = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        const string Design = "http://xamarin.com/schemas/2014/forms/design";

        readonly object _root;
        readonly string _file;
        readonly INameScope _scope;
        readonly object[] _outer;                   // parents outside a template, nearest first
        List<object> _parents = new List<object>(); // objects being built, nearest last
        readonly List<Action> _deferred = new List<Action>();

        XamlBuilder(object root, string file, INameScope scope, object[] outer)
        {
            _root = root;
            _file = file;
            _scope = scope;
            _outer = outer;
        }

        internal static void LoadRoot(object root, string xaml, string file)
        {
            XDocument doc;
            try { doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo); }
            catch (XmlException e) { throw new XamlParseException($"{file}({e.LineNumber},{e.LinePosition}): {e.Message}", e); }
            INameScope scope = new NameScope();
            if (root is BindableObject bo)
            {
                NameScope.SetNameScope(bo, scope);
                scope = NameScope.GetNameScope(bo);
            }
            var b = new XamlBuilder(root, file, scope, Array.Empty<object>());
            b.Run(() =>
            {
                b.Register(doc.Root, root);
                b.Populate(root, doc.Root, null);
            });
        }

        void Run(Action build)
        {
            build();
            for (int i = 0; i < _deferred.Count; i++) _deferred[i]();
            _deferred.Clear();
        }

        // ---- errors ----

        Exception Fail(XObject at, string message, Exception inner = null)
        {
            var li = (IXmlLineInfo)at;
            var ex = new XamlParseException($"{_file}({li.LineNumber},{li.LinePosition}): {message}", inner);
            ex.Data["xaml"] = true;
            return ex;
        }

        void Guard(XObject at, Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) when (e.InnerException != null) { throw Located(at, e.InnerException); }
            catch (Exception e) when (!e.Data.Contains("xaml")) { throw Located(at, e); }
        }

        Exception Located(XObject at, Exception e) => e.Data.Contains("xaml") ? e : Fail(at, e.Message, e);

        // ---- objects ----

        object Build(XElement e)
        {
            object result = null;
            Guard(e, () => result = BuildCore(e));
            return result;
        }

        object BuildCore(XElement e)
        {
            var typeArgs = TypeArguments(e);
            var type = ResolveType(e.Name.NamespaceName, e.Name.LocalName, e, typeArgs?.Length ?? 0, false)
                ?? throw Fail(e, $"Type {e.Name.LocalName} not found in xmlns {e.Name.NamespaceName}");
            if (typeArgs != null && type.IsGenericTypeDefinition) type = type.MakeGenericType(typeArgs);
            if (IsNamed(type, "OnPlatform`1") || IsNamed(type, "OnIdiom`1")) return OnPlatformElement(e, type.GetGenericArguments()[0]);
            if (IsNamed(type, "DataTemplate") || IsNamed(type, "ControlTemplate")) return Template(e, type);

            var text = string.Concat(e.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            if (!e.HasElements && text.Length > 0 && ContentPropertyName(type) == null)
                return ConvertTo(text, type, e);

            var consumed = new HashSet<string>();
            object obj = Create(e, type, consumed);
            Register(e, obj);
            Populate(obj, e, consumed);
            ConvertConditionValue(obj, e);
            if (obj is IMarkupExtension me)
                obj = me.ProvideValue(ServiceProvider(e, Chain(obj), null));
            return obj;
        }

        object Create(XElement e, Type type, HashSet<string> consumed)
        {
            var factory = (string)e.Attribute(XName.Get("FactoryMethod", X));
            var argsElement = e.Element(XName.Get("Arguments", X));
            if (factory != null || argsElement != null)
            {
                var args = argsElement?.Elements().Where(c => !Ignorable(c)).Select(Build).ToArray() ?? Array.Empty<object>();
                IEnumerable<MethodBase> candidates = factory != null
                    ? type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == factory)
                    : (IEnumerable<MethodBase>)type.GetConstructors();
                foreach (var m in candidates)
                {
                    var ps = m.GetParameters();
                    if (ps.Length != args.Length) continue;
                    object[] converted;
                    try { converted = ps.Select((p, i) => ConvertTo(args[i], p.ParameterType, e)).ToArray(); }
                    catch (Exception) { continue; }
                    return m is ConstructorInfo c ? c.Invoke(converted) : m.Invoke(null, converted);
                }
                throw Fail(e, $"No {(factory != null ? "method " + factory : "constructor")} found for {type.Name} taking {args.Length} argument(s)");
            }
            // constructors whose parameters are given as attributes, e.g. Style(Type targetType) with TargetType="Label",
            // ListView(ListViewCachingStrategy) with CachingStrategy="…": used when a parameter has no public setter.
            foreach (var c in type.GetConstructors().Where(c => c.GetParameters().Length > 0).OrderByDescending(c => c.GetParameters().Length))
            {
                var ps = c.GetParameters();
                var attrs = ps.Select(p => e.Attributes().FirstOrDefault(a => a.Name.Namespace == XNamespace.None
                    && (string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase)
                        || FindProperty(type, a.Name.LocalName) is PropertyInfo pi && pi.GetSetMethod() == null && pi.PropertyType == p.ParameterType))).ToArray();
                if (attrs.Any(a => a == null) || attrs.All(a => FindProperty(type, a.Name.LocalName)?.GetSetMethod() != null)) continue;
                var args = ps.Select((p, i) => ConvertTo(Value(attrs[i].Value, e, null, null, null), p.ParameterType, e)).ToArray();
                foreach (var a in attrs) consumed.Add(a.Name.LocalName);
                return c.Invoke(args);
            }
            if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(type);
            throw Fail(e, $"{type.Name} has no parameterless constructor");
        }

        void Register(XElement e, object obj)
        {
            var name = (string)e.Attribute(XName.Get("Name", X));
            if (name == null) return;
            _scope.RegisterName(name, obj);
            if (obj is Element el && el.StyleId == null) el.StyleId = name;
            var t = obj?.GetType();
            if (t != null && (t.Name == "VisualState" || t.Name == "VisualStateGroup"))
                t.GetProperty("Name")?.SetValue(obj, name);
        }

        void Populate(object obj, XElement e, HashSet<string> consumed)
        {
            _parents.Add(obj);
            try
            {
                var kids = e.Elements().Where(c => !Ignorable(c) && c.Name != XName.Get("Arguments", X)).ToList();
                foreach (var c in kids.Where(c => IsPropertyElement(c) && IsResources(c))) PropertyElement(obj, c);
                foreach (var a in e.Attributes())
                    if (consumed == null || !consumed.Contains(a.Name.LocalName)) Attribute(obj, e, a);
                var content = new List<XElement>();
                foreach (var c in kids)
                {
                    if (!IsPropertyElement(c)) content.Add(c);
                    else if (!IsResources(c)) PropertyElement(obj, c);
                }
                var cp = ContentPropertyName(obj.GetType());
                if (content.Count > 0)
                {
                    if (cp != null) AssignChildren(obj, null, cp, content);
                    else foreach (var c in content) { var v = Build(c); Guard(c, () => Add(obj, v, c)); }
                }
                else if (cp != null && !e.HasElements)
                {
                    var text = string.Concat(e.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
                    if (text.Length > 0) Guard(e, () => SetProperty(obj, null, cp, text, e));
                }
            }
            finally { _parents.RemoveAt(_parents.Count - 1); }
        }

        static bool IsPropertyElement(XElement e) => e.Name.LocalName.Contains(".");
        static bool IsResources(XElement e) => e.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal);

        bool Ignorable(XElement e) => IgnorableNamespace(e.Name.NamespaceName, e);

        bool IgnorableNamespace(string ns, XElement e)
        {
            if (ns == Mc || ns == Design) return true;
            var ignorable = (string)e.Document?.Root?.Attribute(XName.Get("Ignorable", Mc));
            if (ignorable == null || ns.Length == 0) return false;
            return ignorable.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Any(p => e.GetNamespaceOfPrefix(p)?.NamespaceName == ns);
        }

        void Attribute(object obj, XElement e, XAttribute a)
        {
            if (a.IsNamespaceDeclaration) return;
            var ns = a.Name.NamespaceName;
            var local = a.Name.LocalName;
            if (ns == X || (ns.Length > 0 && IgnorableNamespace(ns, e))) return;
            Type owner = null;
            var prop = local;
            int dot = local.LastIndexOf('.');
            if (dot > 0)
            {
                owner = ResolveType(ns.Length == 0 ? e.GetDefaultNamespace().NamespaceName : ns, local.Substring(0, dot), e, 0, false)
                    ?? throw Fail(a, $"Type {local.Substring(0, dot)} not found");
                prop = local.Substring(dot + 1);
            }
            else if (ns.Length > 0) return;
            var parents = _parents.ToList();
            void Apply(bool last)
            {
                try
                {
                    var value = Value(a.Value, e, obj, owner, prop);
                    SetProperty(obj, owner, prop, value, e);
                }
                catch (UnresolvedReferenceException) when (!last)
                {
                    _deferred.Add(() =>
                    {
                        var saved = _parents;
                        _parents = parents;
                        try { Guard(a, () => Apply(true)); }
                        finally { _parents = saved; }
                    });
                }
            }
            Guard(a, () => Apply(false));
        }

        void PropertyElement(object obj, XElement pe)
        {
            var local = pe.Name.LocalName;
            int dot = local.LastIndexOf('.');
            var owner = ResolveType(pe.Name.NamespaceName, local.Substring(0, dot), pe, 0, false)
                ?? throw Fail(pe, $"Type {local.Substring(0, dot)} not found in xmlns {pe.Name.NamespaceName}");
            var prop = local.Substring(dot + 1);
            var kids = pe.Elements().Where(c => !Ignorable(c)).ToList();
            if (kids.Count == 0)
            {
                var text = pe.Value.Trim();
                if (text.Length > 0) Guard(pe, () => SetProperty(obj, owner, prop, text, pe));
                return;
            }
            AssignChildren(obj, owner, prop, kids);
        }

        // Sets a property from child elements: a single value that fits is assigned, anything else is added to the
        // collection the property holds (created if it is still null).
        void AssignChildren(object obj, Type owner, string prop, List<XElement> kids)
        {
            var propType = PropertyType(obj, owner, prop);
            foreach (var child in kids)
            {
                var value = Build(child);
                Guard(child, () =>
                {
                    if (kids.Count == 1 && (propType == null || value == null || propType.IsInstanceOfType(value) || value is string || value is BindingBase))
                    {
                        SetProperty(obj, owner, prop, value, child);
                        return;
                    }
                    var collection = GetPropertyValue(obj, owner, prop);
                    if (collection == null)
                    {
                        if (propType == null || propType.IsInstanceOfType(value) || propType.GetConstructor(Type.EmptyTypes) == null)
                        {
                            SetProperty(obj, owner, prop, value, child);
                            return;
                        }
                        collection = Activator.CreateInstance(propType);
                        SetProperty(obj, owner, prop, collection, child);
                    }
                    Add(collection, value, child);
                });
            }
        }

        void Add(object collection, object value, XElement child)
        {
            var key = (string)child.Attribute(XName.Get("Key", X));
            if (collection is ResourceDictionary rd)
            {
                if (key != null) rd.Add(key, value);
                else if (value is Style style) rd.Add(style);
                else if (value is ResourceDictionary merged) rd.MergedDictionaries.Add(merged);
                else throw Fail(child, "Resources in a ResourceDictionary require a x:Key attribute");
                return;
            }
            if (collection is IDictionary d)
            {
                d.Add(key ?? throw Fail(child, "x:Key required"), value);
                return;
            }
            foreach (var m in collection.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == "Add"))
            {
                var ps = m.GetParameters();
                if (ps.Length != 1) continue;
                if (value == null || ps[0].ParameterType.IsInstanceOfType(value)) { m.Invoke(collection, new[] { value }); return; }
            }
            if (collection is IList list) { list.Add(value); return; }
            throw Fail(child, $"Can not add {value?.GetType().Name ?? "null"} to {collection.GetType().Name}");
        }

        // <DataTemplate>/<ControlTemplate>: the content is built anew, in its own name scope, each time it is loaded.
        object Template(XElement e, Type type)
        {
            var kids = e.Elements().Where(c => !Ignorable(c) && !IsPropertyElement(c)).ToList();
            if (kids.Count > 1) throw Fail(e, "A template can only have one root element");
            var outer = Chain(null).Skip(1).ToArray();
            var content = kids.FirstOrDefault();
            Func<object> load = () =>
            {
                var scope = new NameScope();
                var b = new XamlBuilder(_root, _file, scope, outer);
                object result = null;
                b.Run(() => result = b.Build(content));
                if (result is BindableObject bo) NameScope.SetNameScope(bo, scope);
                return result;
            };
            object template;
            var withLoader = type.GetConstructor(new[] { typeof(Func<object>) });
            if (content != null && withLoader != null) template = withLoader.Invoke(new object[] { load });
            else
            {
                template = Activator.CreateInstance(type);
                if (content != null)
                {
                    var p = type.GetProperty("LoadTemplate") ?? type.GetInterfaces().Select(i => i.GetProperty("LoadTemplate")).FirstOrDefault(x => x != null)
                        ?? throw Fail(e, $"{type.Name} can not be given a template loader");
                    p.SetValue(template, load);
                }
            }
            Register(e, template);
            return template;
        }

        // <OnPlatform x:TypeArguments="T"> / <OnIdiom>: the Android (phone) value, else Default.
        object OnPlatformElement(XElement e, Type valueType)
        {
            object Pick(string attrOrProperty, XElement owner)
            {
                var attr = owner.Attribute(attrOrProperty);
                if (attr != null) return ConvertTo(Value(attr.Value, owner, null, null, null), valueType, owner);
                var pe = owner.Elements().FirstOrDefault(c => c.Name.LocalName.EndsWith("." + attrOrProperty, StringComparison.Ordinal));
                var child = pe?.Elements().FirstOrDefault(c => !Ignorable(c));
                if (child != null) return ConvertTo(Build(child), valueType, child);
                if (pe != null) return ConvertTo(pe.Value.Trim(), valueType, pe);
                return BindableProperty.UnsetValue;
            }
            // This builder always takes the On entry that lists Android, or the Phone value for
            // OnIdiom. It then falls back to Default and then to the value type's default.
            // Xamarin.Forms instead chooses by the running device's Device.RuntimePlatform and
            // Device.Idiom.
            bool idiom = e.Name.LocalName == "OnIdiom";
            if (!idiom)
            {
                foreach (var on in e.Descendants().Where(c => c.Name.LocalName == "On"))
                {
                    var platforms = ((string)on.Attribute("Platform") ?? "").Split(',').Select(p => p.Trim());
                    if (!platforms.Contains("Android")) continue;
                    var v = Pick("Value", on);
                    if (v != BindableProperty.UnsetValue) return v;
                }
            }
            else
            {
                var v = Pick("Phone", e);
                if (v != BindableProperty.UnsetValue) return v;
            }
            var d = Pick("Default", e);
            if (d != BindableProperty.UnsetValue) return d;
            return valueType.IsValueType ? Activator.CreateInstance(valueType) : null;
        }

        // The values of Setter, Trigger and PropertyCondition are converted for the property they name.
        void ConvertConditionValue(object obj, XElement e)
        {
            var t = obj.GetType();
            var propProp = t.GetProperty("Property");
            var valueProp = t.GetProperty("Value");
            if (propProp?.PropertyType != typeof(BindableProperty) || valueProp == null || !valueProp.CanWrite) return;
            var bp = (BindableProperty)propProp.GetValue(obj);
            var v = valueProp.GetValue(obj);
            if (bp != null && v != null && !bp.ReturnType.IsInstanceOfType(v) && !(v is BindingBase) && !(v is DynamicResource))
                valueProp.SetValue(obj, ConvertTo(v, bp.ReturnType, e, bp.PropertyName));
        }

        // ---- markup ----

        object Value(string s, XElement e, object target, Type owner, string prop)
        {
            if (s.StartsWith("{}", StringComparison.Ordinal)) return s.Substring(2);
            if (s.StartsWith("{", StringComparison.Ordinal))
                return ProvideMarkup(s.Trim(), e, target, target == null ? null : TargetProperty(target, owner, prop));
            return s;
        }

        object[] Chain(object target)
        {
            var list = new List<object> { target };
            for (int i = _parents.Count - 1; i >= 0; i--) if (!ReferenceEquals(_parents[i], target)) list.Add(_parents[i]);
            list.AddRange(_outer);
            return list.ToArray();
        }

        IServiceProvider ServiceProvider(XElement e, object[] chain, object targetProperty)
        {
            var sp = new XamlServiceProvider();
            var target = new SimpleValueTargetProvider(chain, targetProperty, _scope);
            sp.Add(typeof(IProvideValueTarget), target);
            sp.Add(typeof(IReferenceProvider), target);
            sp.Add(typeof(IXamlTypeResolver), new TypeResolver(this, e));
            return sp;
        }

        sealed class TypeResolver : IXamlTypeResolver
        {
            readonly XamlBuilder _b;
            readonly XElement _e;
            public TypeResolver(XamlBuilder b, XElement e) { _b = b; _e = e; }
            public Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null) =>
                _b.ResolveTypeName(qualifiedTypeName, _e) ?? throw new XamlParseException($"Type {qualifiedTypeName} not found");
        }

        // {Name positional, Key=Value, Key={Nested …}, Key='quoted, text'}
        object ProvideMarkup(string s, XElement e, object target, object targetProperty)
        {
            if (!s.EndsWith("}", StringComparison.Ordinal)) throw Fail(e, $"Markup extension not closed: {s}");
            int i = 1;
            while (i < s.Length - 1 && !char.IsWhiteSpace(s[i]) && s[i] != '}') i++;
            var name = s.Substring(1, i - 1);
            var type = ResolveTypeName(name, e, true) ?? throw Fail(e, $"Markup extension {name} not found");
            if (!typeof(IMarkupExtension).IsAssignableFrom(type)) throw Fail(e, $"{name} is not a markup extension");
            var positional = new List<string>();
            var named = new List<KeyValuePair<string, string>>();
            foreach (var piece in SplitTopLevel(s.Substring(i, s.Length - 1 - i)))
            {
                int eq = TopLevelIndexOf(piece, '=');
                if (eq > 0) named.Add(new KeyValuePair<string, string>(piece.Substring(0, eq).Trim(), piece.Substring(eq + 1)));
                else if (named.Count > 0) named[named.Count - 1] = new KeyValuePair<string, string>(named[named.Count - 1].Key, named[named.Count - 1].Value + "," + piece);
                else positional.Add(piece);
            }
            var ext = Activator.CreateInstance(type);
            if (positional.Count > 0)
            {
                var cp = ContentPropertyName(type) ?? throw Fail(e, $"{name} takes no positional argument");
                named.Insert(0, new KeyValuePair<string, string>(cp, string.Join(",", positional)));
            }
            foreach (var kv in named)
            {
                var p = type.GetProperty(kv.Key) ?? throw Fail(e, $"{name} has no property {kv.Key}");
                var raw = kv.Value.Trim();
                object v;
                if (raw.StartsWith("{}", StringComparison.Ordinal)) v = raw.Substring(2);
                else if (raw.StartsWith("{", StringComparison.Ordinal)) v = ProvideMarkup(raw, e, ext, p);
                else if (raw.Length >= 2 && raw[0] == '\'' && raw[raw.Length - 1] == '\'') v = raw.Substring(1, raw.Length - 2).Replace("\\'", "'");
                else v = raw;
                p.SetValue(ext, ConvertTo(v, p.PropertyType, e, p.Name));
            }
            var chain = target == null ? Chain(null).Skip(1).ToArray() : Chain(target);
            if (chain.Length == 0) chain = new object[] { _root };
            return ((IMarkupExtension)ext).ProvideValue(ServiceProvider(e, chain, targetProperty));
        }

        static IEnumerable<string> SplitTopLevel(string body)
        {
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < body.Length; i++)
            {
                char c = body[i];
                if (c == '\\' && quoted) { i++; continue; }
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '{') depth++;
                else if (!quoted && c == '}') depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    yield return body.Substring(start, i - start);
                    start = i + 1;
                }
            }
            var last = body.Substring(start);
            if (last.Trim().Length > 0) yield return last;
        }

        static int TopLevelIndexOf(string piece, char ch)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = 0; i < piece.Length; i++)
            {
                char c = piece[i];
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '{') depth++;
                else if (!quoted && c == '}') depth--;
                else if (!quoted && depth == 0 && c == ch) return i;
            }
            return -1;
        }

        // ---- properties ----

        static BindableProperty FindBindableProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.FieldType == typeof(BindableProperty)) return (BindableProperty)f.GetValue(null);
            }
            return null;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            return null;
        }

        static MethodInfo StaticAccessor(Type owner, string prefix, string name, int arity) =>
            owner.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == prefix + name && m.GetParameters().Length == arity);

        object TargetProperty(object obj, Type owner, string name) =>
            (object)FindBindableProperty(owner ?? obj.GetType(), name) ?? FindProperty(owner ?? obj.GetType(), name);

        Type PropertyType(object obj, Type owner, string name)
        {
            var bp = FindBindableProperty(owner ?? obj.GetType(), name);
            if (bp != null) return bp.ReturnType;
            if (owner == null || owner.IsInstanceOfType(obj))
            {
                var p = FindProperty(obj.GetType(), name);
                if (p != null) return p.PropertyType;
            }
            return owner == null ? null : StaticAccessor(owner, "Get", name, 1)?.ReturnType;
        }

        object GetPropertyValue(object obj, Type owner, string name)
        {
            var bp = FindBindableProperty(owner ?? obj.GetType(), name);
            if (bp != null && obj is BindableObject bo) return bo.GetValue(bp);
            if (owner == null || owner.IsInstanceOfType(obj))
            {
                var p = FindProperty(obj.GetType(), name);
                if (p != null && p.CanRead) return p.GetValue(obj);
            }
            return owner == null ? null : StaticAccessor(owner, "Get", name, 1)?.Invoke(null, new[] { obj });
        }

        void SetProperty(object obj, Type owner, string name, object value, XElement e)
        {
            var type = obj.GetType();
            bool own = owner == null || owner.IsAssignableFrom(type);
            if (own && value is string handler)
            {
                var ev = type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
                if (ev != null) { AddHandler(obj, ev, handler, e); return; }
            }
            var bp = FindBindableProperty(owner ?? type, name);
            if (bp != null && obj is BindableObject bo)
            {
                if (value is BindingBase binding) bo.SetBinding(bp, binding);
                else if (value is DynamicResource dr)
                {
                    if (bo is Element el) el.SetDynamicResource(bp, dr.Key);
                    else bo.SetValue(bp, ConvertTo(LookupResource(dr.Key, e), bp.ReturnType, e, name));
                }
                else bo.SetValue(bp, ConvertTo(value, bp.ReturnType, e, name));
                return;
            }
            if (value is DynamicResource unbound) value = LookupResource(unbound.Key, e);
            if (own)
            {
                var p = FindProperty(type, name);
                if (p != null)
                {
                    if (p.CanWrite && p.GetSetMethod() != null)
                    {
                        if (value is BindingBase && !p.PropertyType.IsInstanceOfType(value))
                            throw Fail(e, $"Can not bind {name}: it is not a bindable property");
                        p.SetValue(obj, ConvertTo(value, p.PropertyType, e, name));
                        return;
                    }
                    var current = p.GetValue(obj);
                    if (current != null && !(current is string) && !current.GetType().IsValueType && value != null && !p.PropertyType.IsInstanceOfType(value))
                    {
                        Add(current, value, e);
                        return;
                    }
                }
            }
            if (owner != null)
            {
                var setter = StaticAccessor(owner, "Set", name, 2);
                if (setter != null && setter.GetParameters()[0].ParameterType.IsInstanceOfType(obj))
                {
                    setter.Invoke(null, new[] { obj, ConvertTo(value, setter.GetParameters()[1].ParameterType, e, name) });
                    return;
                }
            }
            throw Fail(e, $"No property, BindableProperty, or event found for \"{name}\" on {(owner ?? type).Name}");
        }

        object LookupResource(string key, XElement e)
        {
            var sp = ServiceProvider(e, Chain(null).Skip(1).ToArray(), null);
            return StaticResourceExtension.TryFind(sp, key, out object v) ? v : throw Fail(e, $"DynamicResource not found for key {key}");
        }

        void AddHandler(object obj, EventInfo ev, string handler, XElement e)
        {
            for (var t = _root.GetType(); t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == handler))
                {
                    var d = m.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, m, false) : Delegate.CreateDelegate(ev.EventHandlerType, _root, m, false);
                    if (d != null) { ev.AddEventHandler(obj, d); return; }
                }
            }
            throw Fail(e, $"No method {handler} with correct signature found on type {_root.GetType().FullName}");
        }

        // The type a Setter's or Trigger's Property is looked up on: the nearest TargetType, else the nearest element.
        Type ContextTargetType()
        {
            for (int i = _parents.Count - 1; i >= 0; i--)
            {
                var o = _parents[i];
                var tt = o.GetType().GetProperty("TargetType");
                if (tt != null && tt.PropertyType == typeof(Type) && tt.GetValue(o) is Type t) return t;
                if (o is VisualElement) return o.GetType();
            }
            return _root.GetType();
        }
    }
}

// Stand-in for Xamarin.Forms (not served here): bindable objects and properties, value layers (manual, style,
// trigger/visual-state overrides), bindings with paths, converters, string formats, modes and fallback values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed partial class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal bool IsAttached;
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal BindingPropertyChangingDelegate PropertyChanging;
        internal CoerceValueDelegate CoerceValue;
        internal ValidateValueDelegate ValidateValue;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator)
        {
            // A null propertyName, returnType or declaringType is not rejected here, while
            // Xamarin.Forms throws ArgumentNullException for each of them.
            PropertyName = propertyName; ReturnType = returnType; DeclaringType = declaringType;
            // A non-null default value of the wrong type is converted through ValueConv.To here,
            // and a failed conversion is stored as it is, while Xamarin.Forms throws
            // ArgumentException when the default value does not match the return type.
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue))
                defaultValue = ValueConv.To(defaultValue, returnType, out _);
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue; PropertyChanged = propertyChanged; PropertyChanging = propertyChanging;
            CoerceValue = coerceValue; DefaultValueCreator = defaultValueCreator;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator) { IsAttached = true };

        public override string ToString() => DeclaringType.Name + "." + PropertyName;
    }

    // One property's value layers on one object.
    internal sealed class PropSlot
    {
        public object Effective;
        public bool HasEffective;
        public object Value; public bool IsSet;          // manual or from binding
        public object StyleValue; public bool HasStyle;  // from a Style setter
        public object Created; public bool HasCreated;   // default made by the property's defaultValueCreator
        public readonly List<KeyValuePair<object, object>> Overrides = new List<KeyValuePair<object, object>>(); // triggers, visual states
        public BindingBase Binding;
    }

    public abstract partial class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.BindingContextChangedCore());

        readonly Dictionary<BindableProperty, PropSlot> _slots = new Dictionary<BindableProperty, PropSlot>();
        internal bool BindingContextSetExplicitly;
        internal object InheritedContext;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        internal PropSlot Slot(BindableProperty p, bool create)
        {
            if (p == null) throw new ArgumentNullException("property");
            if (!_slots.TryGetValue(p, out var s) && create) _slots[p] = s = new PropSlot();
            return s;
        }


        object DefaultOf(BindableProperty p, PropSlot s)
        {
            if (p.DefaultValueCreator != null)
            {
                s.Created = p.DefaultValueCreator(this);
                s.HasCreated = true; s.HasEffective = true; s.Effective = s.Created;
                return s.Created;
            }
            return p.DefaultValue;
        }

        public object GetValue(BindableProperty property)
        {
            var s = Slot(property, property.DefaultValueCreator != null);
            if (s == null) return property.DefaultValue;
            if (!s.HasEffective) return DefaultOf(property, s);
            return s.Effective;
        }

        public bool IsSet(BindableProperty property) { var s = Slot(property, false); return s != null && (s.IsSet || s.HasStyle); }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty) BindingContextSetExplicitly = true;
            // As in Forms, a value set in code replaces a one-way binding on that property.
            if (Slot(property, false)?.Binding?.RealMode(property) == BindingMode.OneWay) RemoveBinding(property);
            SetLayer(property, value, 0, null);
        }


        public void ClearValue(BindableProperty property)
        {
            var s = Slot(property, false);
            if (s == null) return;
            if (property == BindingContextProperty) { BindingContextSetExplicitly = false; SetLayerInherited(InheritedContext); return; }
            s.IsSet = false; s.Value = null;
            Recompute(property, s);
        }


        // layer 0 = manual/binding, 1 = style, 2 = override (owner given), 3 = remove override
        internal void SetLayer(BindableProperty p, object value, int layer, object owner, bool fromBinding = false)
        {
            if (value == BindableProperty.UnsetValue) { if (layer == 0) { ClearValue(p); return; } if (layer == 1) { var s0 = Slot(p, false); if (s0 != null) { s0.HasStyle = false; Recompute(p, s0); } return; } }
            if (layer != 3)
            {
                value = ValueConv.To(value, p.ReturnType, out bool ok);
                if (!ok) throw new ArgumentException($"Value of type {value?.GetType()} is not assignable to {p.PropertyName} ({p.ReturnType}).");
                if (p.ValidateValue != null && !p.ValidateValue(this, value)) throw new ArgumentException($"Value is an invalid value for {p.PropertyName}", nameof(value));
                if (p.CoerceValue != null) value = p.CoerceValue(this, value);
            }
            var s = Slot(p, true);
            switch (layer)
            {
                case 0: s.Value = value; s.IsSet = true; break;
                case 1: s.StyleValue = value; s.HasStyle = true; break;
                case 2: s.Overrides.RemoveAll(kv => kv.Key == owner); s.Overrides.Add(new KeyValuePair<object, object>(owner, value)); break;
                case 3: s.Overrides.RemoveAll(kv => kv.Key == owner); break;
            }
            Recompute(p, s, fromBinding);
        }

        void Recompute(BindableProperty p, PropSlot s, bool fromBinding = false)
        {
            object def = s.HasCreated ? s.Created : p.DefaultValue;
            object nv = s.Overrides.Count > 0 ? s.Overrides[s.Overrides.Count - 1].Value : s.IsSet ? s.Value : s.HasStyle ? s.StyleValue : def;
            object old = s.HasEffective ? s.Effective : def;
            bool same = Equals(old, nv);
            if (same && s.HasEffective) return;
            if (same) { s.Effective = nv; s.HasEffective = true; return; }
            p.PropertyChanging?.Invoke(this, old, nv);
            OnPropertyChanging(p.PropertyName);
            s.Effective = nv; s.HasEffective = true;
            // As in Forms, a two-way binding updates its source before the change callbacks and events run, and the
            // PropertyChanged event (bindings to this property) comes before the property's own change callback.
            if (!fromBinding && s.Binding != null) s.Binding.TargetChanged(this, p);
            OnPropertyChanged(p.PropertyName);
            p.PropertyChanged?.Invoke(this, old, nv);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null) return;
            bindable.InheritedContext = value;
            var s = bindable.Slot(BindingContextProperty, false);
            if (s?.Binding != null) { s.Binding.ContextChanged(bindable, BindingContextProperty, value); return; } // a bound BindingContext follows the parent's context
            if (bindable.BindingContextSetExplicitly) return;
            bindable.SetLayerInherited(value);
        }

        void SetLayerInherited(object value)
        {
            var s = Slot(BindingContextProperty, true);
            var old = GetValue(BindingContextProperty);
            s.Value = value; s.IsSet = true;
            if (ReferenceEquals(old, value)) return;
            OnPropertyChanging(nameof(BindingContext));
            s.Effective = value; s.HasEffective = true;
            BindingContextChangedCore();
            OnPropertyChanged(nameof(BindingContext));
        }

        internal virtual void BindingContextChangedCore()
        {
            var ctx = BindingContext;
            foreach (var kv in _slots.ToList())
                if (kv.Value.Binding != null && kv.Key != BindingContextProperty) kv.Value.Binding.ContextChanged(this, kv.Key, ctx);
            ContextChanged?.Invoke();
            OnBindingContextChanged();
        }

        internal event Action ContextChanged; // also when a subclass's OnBindingContextChanged does not call base

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            var s = Slot(targetProperty, true);
            s.Binding?.Unapply(this, targetProperty);
            if (binding.IsApplied) binding = binding.Clone();
            s.Binding = binding;
            if (targetProperty == BindingContextProperty) BindingContextSetExplicitly = true;
            binding.Apply(this, targetProperty, targetProperty == BindingContextProperty ? InheritedContext : BindingContext);
        }

        // Forms has this as an extension method; as a member it also serves the app's unqualified calls inside pages.
        public void SetBinding(BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));

        public void RemoveBinding(BindableProperty property)
        {
            var s = Slot(property, false);
            if (s?.Binding == null) return;
            s.Binding.Unapply(this, property);
            s.Binding = null;
        }


        public void UnapplyBindings() { foreach (var kv in _slots.ToList()) kv.Value.Binding?.Unapply(this, kv.Key); }
    }

    public abstract partial class BindingBase
    {
        BindingMode _mode = BindingMode.Default;
        /// <summary>
        /// The setter accepts a change while the binding is applied, while Xamarin.Forms throws
        /// InvalidOperationException from this setter and the other setters of BindingBase and
        /// Binding once the binding is applied.
        /// </summary>
        public BindingMode Mode { get => _mode; set => _mode = value; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; } = BindableProperty.UnsetValue;
        public object TargetNullValue { get; set; } = BindableProperty.UnsetValue;
        internal bool IsApplied;
        internal abstract void Apply(BindableObject target, BindableProperty property, object context);
        internal abstract void ContextChanged(BindableObject target, BindableProperty property, object context);
        internal abstract void TargetChanged(BindableObject target, BindableProperty property);
        internal abstract void Unapply(BindableObject target, BindableProperty property);
        internal abstract BindingBase Clone();
        internal BindingMode RealMode(BindableProperty p) => Mode == BindingMode.Default ? p.DefaultBindingMode : Mode;
    }

    public sealed partial class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        BindableObject _target; BindableProperty _prop; object _context; bool _updatingSource;
        readonly List<(INotifyPropertyChanged obj, PropertyChangedEventHandler h)> _subs = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();

        internal override BindingBase Clone() => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source) { FallbackValue = FallbackValue, TargetNullValue = TargetNullValue };

        object Root => Source ?? _context;

        internal override void Apply(BindableObject target, BindableProperty property, object context)
        {
            IsApplied = true; _target = target; _prop = property; _context = context;
            Refresh(true);
        }

        internal override void ContextChanged(BindableObject target, BindableProperty property, object context)
        {
            if (Source != null) { if (!_initialDone) Refresh(true); return; }
            _context = context;
            Refresh(true);
        }

        bool _initialDone;

        internal override void Unapply(BindableObject target, BindableProperty property)
        {
            Unsubscribe(); IsApplied = false; _target = null; _context = null;
        }

        void Unsubscribe() { foreach (var (o, h) in _subs) o.PropertyChanged -= h; _subs.Clear(); }

        internal static List<string> Parts(string path)
        {
            var parts = new List<string>();
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == ".") return parts;
            foreach (var raw in path.Trim().Split('.'))
            {
                var p = raw.Trim();
                while (p.Length > 0)
                {
                    int b = p.IndexOf('[');
                    if (b < 0) { parts.Add(p); break; }
                    if (b > 0) parts.Add(p.Substring(0, b));
                    int e = p.IndexOf(']', b);
                    parts.Add(p.Substring(b, e - b + 1));
                    p = p.Substring(e + 1);
                }
            }
            return parts;
        }

        // The value at the end of the path, before the converter (null when the path does not resolve).
        internal object SourceValue() => Walk(Root, false, out var value) ? value : null;

        // Walks the path; returns false when some part cannot be resolved.
        bool Walk(object root, bool subscribe, out object value)
        {
            var parts = Parts(Path);
            value = root;
            for (int i = 0; i < parts.Count; i++)
            {
                if (value == null) return false;
                if (subscribe && value is INotifyPropertyChanged npc)
                {
                    string name = parts[i].StartsWith("[") ? null : parts[i];
                    PropertyChangedEventHandler h = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || name == null && (e.PropertyName == "Item[]" || e.PropertyName == "Item" || e.PropertyName.StartsWith("Item[")) || e.PropertyName == name)
                            Device.RunOnMain(() => { if (_target != null) Refresh(false); });
                    };
                    npc.PropertyChanged += h; _subs.Add((npc, h));
                }
                if (!PathValue.Get(value, parts[i], out value)) return false;
            }
            return true;
        }

        void Refresh(bool contextChange)
        {
            if (_target == null) return;
            var mode = RealMode(_prop);
            if (mode == BindingMode.OneTime && !contextChange) return;
            _initialDone = true;
            Unsubscribe();
            object root = Root;
            bool ok = Walk(root, mode != BindingMode.OneTime, out object value);
            if (mode == BindingMode.OneWayToSource) { if (contextChange && root != null) TargetChanged(_target, _prop); return; }
            if (_updatingSource) return;
            object result;
            if (!ok || root == null)
                result = FallbackValue != BindableProperty.UnsetValue ? FallbackValue : _prop.DefaultValue;
            else
            {
                if (Converter != null) value = Converter.Convert(value, _prop.ReturnType, ConverterParameter, CultureInfo.CurrentUICulture);
                if (value == BindableProperty.UnsetValue) value = FallbackValue != BindableProperty.UnsetValue ? FallbackValue : _prop.DefaultValue;
                if (value == null && TargetNullValue != BindableProperty.UnsetValue) value = TargetNullValue;
                else if (StringFormat != null && value != null) value = string.Format(StringFormat, value);
                result = value;
            }
            result = ValueConv.To(result, _prop.ReturnType, out bool convOk);
            if (!convOk) return;
            _target.SetLayer(_prop, result, 0, null, true);
        }

        internal override void TargetChanged(BindableObject target, BindableProperty property)
        {
            var mode = RealMode(property);
            if (_target == null || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)) return;
            var parts = Parts(Path);
            object obj = Root;
            if (parts.Count == 0 || obj == null) return;
            for (int i = 0; i < parts.Count - 1; i++)
                if (!PathValue.Get(obj, parts[i], out obj) || obj == null) return;
            string last = parts[parts.Count - 1];
            object v = target.GetValue(property);
            Type destType = PathValue.TypeOf(obj, last);
            if (destType == null) return;
            if (Converter != null) v = Converter.ConvertBack(v, destType, ConverterParameter, CultureInfo.CurrentUICulture);
            v = ValueConv.To(v, destType, out bool ok);
            if (!ok) return;
            _updatingSource = true;
            try { PathValue.Set(obj, last, v); }
            finally { _updatingSource = false; }
        }
    }

    internal static class PathValue
    {
        static PropertyInfo Prop(Type t, string name)
        {
            try { return t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy); }
            catch (AmbiguousMatchException) { return t.GetProperties().First(p => p.Name == name && p.DeclaringType == t || p.Name == name); }
        }

        static PropertyInfo Indexer(Type t, out Type keyType)
        {
            foreach (var p in t.GetProperties())
            {
                var ps = p.GetIndexParameters();
                if (ps.Length == 1) { keyType = ps[0].ParameterType; if (keyType == typeof(int) || keyType == typeof(string)) return p; }
            }
            keyType = null; return null;
        }

        public static bool Get(object obj, string part, out object value)
        {
            value = null;
            if (part.StartsWith("["))
            {
                string key = part.Substring(1, part.Length - 2).Trim();
                if (obj is Array arr) { int i = int.Parse(key, CultureInfo.InvariantCulture); if (i >= arr.Length) return false; value = arr.GetValue(i); return true; }
                var ix = Indexer(obj.GetType(), out Type kt);
                if (ix == null) return false;
                try
                {
                    object k = kt == typeof(int) ? (object)int.Parse(key, CultureInfo.InvariantCulture) : key;
                    if (kt == typeof(int) && obj is IList l && (int)k >= l.Count) return false;
                    if (obj is IDictionary d && !d.Contains(k)) return false;
                    value = ix.GetValue(obj, new[] { k }); return true;
                }
                catch (Exception) { return false; }
            }
            if (obj is BindableObject bo && part == "BindingContext") { value = bo.BindingContext; return true; }
            var pi = Prop(obj.GetType(), part);
            if (pi == null || pi.GetIndexParameters().Length > 0)
            {
                var f = obj.GetType().GetField(part, BindingFlags.Public | BindingFlags.Instance);
                if (f == null) return false;
                value = f.GetValue(obj); return true;
            }
            value = pi.GetValue(obj); return true;
        }

        public static Type TypeOf(object obj, string part)
        {
            if (part.StartsWith("[")) { var ix = Indexer(obj.GetType(), out _); return ix?.PropertyType ?? (obj is Array a ? a.GetType().GetElementType() : null); }
            return Prop(obj.GetType(), part)?.PropertyType ?? obj.GetType().GetField(part)?.FieldType;
        }

        public static void Set(object obj, string part, object value)
        {
            if (part.StartsWith("["))
            {
                string key = part.Substring(1, part.Length - 2).Trim();
                var ix = Indexer(obj.GetType(), out Type kt);
                ix?.SetValue(obj, value, new[] { kt == typeof(int) ? (object)int.Parse(key, CultureInfo.InvariantCulture) : key });
                return;
            }
            var pi = Prop(obj.GetType(), part);
            if (pi != null) { if (pi.CanWrite && pi.GetSetMethod() != null) pi.SetValue(obj, value); return; }
            obj.GetType().GetField(part)?.SetValue(obj, value);
        }
    }

    // Converts a value to a property's type the way XAML/bindings need (numbers, strings, enums, type converters).
    internal static class ValueConv
    {
        public static object To(object value, Type type, out bool ok)
        {
            ok = true;
            if (type == null || type == typeof(object)) return value;
            var under = Nullable.GetUnderlyingType(type);
            if (value == null) { ok = !type.IsValueType || under != null; return ok ? null : Activator.CreateInstance(type); }
            if (type.IsInstanceOfType(value)) return value;
            var t = under ?? type;
            try
            {
                if (t == typeof(string)) return value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
                if (value is string s)
                {
                    var conv = TypeConvs.For(t);
                    if (conv != null) return conv(s);
                    if (t.IsEnum) return Enum.Parse(t, s.Trim(), true);
                    if (t == typeof(bool)) return bool.Parse(s.Trim());
                    if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
                    if (t == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture);
                    if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
                    if (typeof(IConvertible).IsAssignableFrom(t)) return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
                }
                var implicitOp = t.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == t && m.GetParameters()[0].ParameterType.IsInstanceOfType(value))
                    ?? value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == t);
                if (implicitOp != null) return implicitOp.Invoke(null, new[] { value });
                if (t.IsEnum && value is IConvertible) return Enum.ToObject(t, value);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t)) return System.Convert.ChangeType(value, t, CultureInfo.CurrentCulture);
            }
            catch (Exception) { }
            ok = false;
            return value;
        }
    }
}

namespace Xamarin.Forms
{
    // Shorthand for the many plain bindable properties of the controls.
    internal static class BP
    {
        public static BindableProperty Of<TDecl, TRet>(string name, TRet defaultValue = default, BindingMode mode = BindingMode.OneWay,
            BindableProperty.BindingPropertyChangedDelegate changed = null)
            => BindableProperty.Create(name, typeof(TRet), typeof(TDecl), defaultValue, mode, propertyChanged: changed);
    }
}

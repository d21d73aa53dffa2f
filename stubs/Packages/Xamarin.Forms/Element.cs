// Stand-in for Xamarin.Forms (not served here): element tree, binding-context inheritance, name scopes,
// resource lookup (element -> parents -> Application.Current.Resources), dynamic resources and implicit/explicit styles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface IResourcesProvider
    {
        bool IsResourcesCreated { get; }
        ResourceDictionary Resources { get; set; }
    }

    public abstract partial class Element : BindableObject
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);

        Element _parent;
        internal readonly List<Element> InternalChildren = new List<Element>();
        internal Dictionary<BindableProperty, string> DynamicResources;

        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
        public string StyleId { get; set; }
        public Guid Id { get; } = Guid.NewGuid();

        public ReadOnlyCollection<Element> LogicalChildren => InternalChildren.AsReadOnly();


        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                OnPropertyChanging();
                _parent = value;
                if (value != null) SetInheritedBindingContext(this, value.BindingContext);
                RefreshResources();
                OnParentSet();
                OnPropertyChanged();
            }
        }

        protected virtual void OnParentSet() { }

        internal void AddChild(Element child)
        {
            if (child == null || InternalChildren.Contains(child)) return;
            if (child.Parent != null && child.Parent != this) child.Parent.InternalChildren.Remove(child);
            InternalChildren.Add(child);
            child.Parent = this;
        }

        internal void RemoveChild(Element child, bool keepParent = false)
        {
            if (child == null) return;
            int i = InternalChildren.IndexOf(child);
            if (i < 0) return;
            InternalChildren.RemoveAt(i);
            if (child.Parent == this && !keepParent) child.Parent = null;
        }

        internal IEnumerable<Element> Descendants()
        {
            foreach (var c in InternalChildren.ToList())
            {
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        internal override void BindingContextChangedCore()
        {
            base.BindingContextChangedCore();
            var ctx = BindingContext;
            foreach (var c in InternalChildren.ToList()) SetInheritedBindingContext(c, ctx);
        }

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var ns = NameScope.GetNameScope(e);
                if (ns != null) return ns.FindByName(name);
            }
            return null;
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            (DynamicResources ??= new Dictionary<BindableProperty, string>())[property] = key;
            ApplyDynamic(property, key);
        }


        void ApplyDynamic(BindableProperty p, string key)
        {
            if (TryGetResource(key, out object v)) SetLayer(p, v, 0, null);
        }

        internal bool TryGetResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e is IResourcesProvider rp && rp.IsResourcesCreated && rp.Resources.TryGetValue(key, out value)) return true;
            var app = Application.Current;
            if (app != null && app != this && app.IsResourcesCreated && app.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        // Re-resolves dynamic resources and implicit styles here and below (after a parent or a resource change).
        internal void RefreshResources()
        {
            RefreshOwnResources();
            foreach (var d in Descendants()) d.RefreshOwnResources();
        }

        internal virtual void RefreshOwnResources()
        {
            if (DynamicResources != null) foreach (var kv in DynamicResources.ToList()) ApplyDynamic(kv.Key, kv.Value);
        }
    }

    // A collection whose items become logical children of the owner.
    internal class ChildList<T> : ObservableCollection<T>
    {
        readonly Element _owner; readonly bool _keepParent;
        // keepParent: removed items keep their Parent (as Xamarin.Forms does for a page's toolbar items).
        internal ChildList(Element owner, bool keepParent = false) { _owner = owner; _keepParent = keepParent; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _owner.AddChild(item as Element); }
        protected override void RemoveItem(int index) { var item = this[index]; base.RemoveItem(index); _owner.RemoveChild(item as Element, _keepParent); }
        protected override void SetItem(int index, T item) { var old = this[index]; base.SetItem(index, item); _owner.RemoveChild(old as Element, _keepParent); _owner.AddChild(item as Element); }
        protected override void ClearItems() { var items = this.ToList(); base.ClearItems(); foreach (var i in items) _owner.RemoveChild(i as Element, _keepParent); }
    }

    public abstract partial class NavigableElement : Element
    {
        public INavigation Navigation => NavigationProxy.For(this);
    }

    public partial class VisualElement : NavigableElement, IResourcesProvider
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true,
            propertyChanged: (b, o, n) => VisualStateManager.UpdateState((VisualElement)b));
        /// <summary>
        /// Opacity has no coercion in this stub, so values outside 0 to 1 are stored as given,
        /// unlike Xamarin.Forms, which clamps Opacity into that range.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty RotationXProperty = BindableProperty.Create(nameof(RotationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).ApplyStyles());
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false,
            propertyChanged: (b, o, n) => VisualStateManager.UpdateState((VisualElement)b));

        ResourceDictionary _resources;
        Style _appliedImplicit;
        readonly List<Style> _appliedStyles = new List<Style>();

        public VisualElement()
        {
            Triggers = new AttachedCollection<TriggerBase>(this);
            Behaviors = new AttachedCollection<Behavior>(this);
        }

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double RotationX { get => (double)GetValue(RotationXProperty); set => SetValue(RotationXProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public IList<TriggerBase> Triggers { get; }
        public IList<Behavior> Behaviors { get; }
        /// <summary>
        /// X and Y are fixed at 0 in this stub, unlike Xamarin.Forms, where the layout pass sets
        /// them to the element's position.
        /// </summary>
        public double X => 0;
        public double Y => 0;
        /// <summary>
        /// Width and Height just echo WidthRequest and HeightRequest here (so -1 until a request is
        /// set), unlike Xamarin.Forms, where they are read-only values that layout assigns.
        /// </summary>
        public double Width => WidthRequest;
        public double Height => HeightRequest;

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// This stub sets IsFocused itself and raises Focused, even when the element already has
        /// focus. Xamarin.Forms instead asks the platform renderer through FocusChangeRequested and
        /// returns its answer, so with no renderer attached it returns false. Unfocus below
        /// likewise clears the flag directly rather than going through the platform.
        /// </summary>
        public bool Focus()
        {
            if (!IsEnabled) return false;
            SetLayer(IsFocusedProperty, true, 0, null);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            SetLayer(IsFocusedProperty, false, 0, null);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        public bool IsResourcesCreated => _resources != null;
        public ResourceDictionary Resources
        {
            get
            {
                if (_resources == null) { _resources = new ResourceDictionary(); _resources.ValuesChanged += OnResourcesChanged; }
                return _resources;
            }
            set
            {
                if (_resources != null) _resources.ValuesChanged -= OnResourcesChanged;
                _resources = value;
                if (value != null) value.ValuesChanged += OnResourcesChanged;
                RefreshResources();
            }
        }

        void OnResourcesChanged(object sender, EventArgs e) => RefreshResources();

        internal override void RefreshOwnResources()
        {
            base.RefreshOwnResources();
            if (Style == null) ApplyStyles();
            VisualStateManager.Reapply(this);
        }

        Style FindImplicitStyle()
        {
            for (var t = GetType(); t != null && t != typeof(BindableObject); t = t.BaseType)
                if (TryGetResource(t.FullName, out object o) && o is Style st && (t == GetType() || st.ApplyToDerivedTypes)) return st;
            return null;
        }

        // Explicit style wins over the implicit one; BasedOn chains are applied base first.
        internal void ApplyStyles()
        {
            var style = Style;
            var implicitStyle = style == null ? FindImplicitStyle() : null;
            var chosen = style ?? implicitStyle;
            var chain = new List<Style>();
            for (var s = chosen; s != null; s = s.BasedOn) chain.Insert(0, s);
            if (chain.SequenceEqual(_appliedStyles)) return;
            foreach (var s in _appliedStyles) s.UnApply(this);
            _appliedStyles.Clear();
            _appliedImplicit = implicitStyle;
            foreach (var s in chain) { s.Apply(this); _appliedStyles.Add(s); }
        }

        /// <summary>
        /// Both methods are empty in this stub, whereas Xamarin.Forms counts nested batches and
        /// raises BatchCommitted to defer layout updates until the outermost commit.
        /// </summary>
        public void BatchBegin() { }
        public void BatchCommit() { }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public interface IAttachedObject
    {
        void AttachTo(BindableObject bindable);
        void DetachFrom(BindableObject bindable);
    }

    public class AttachedCollection<T> : ObservableCollection<T> where T : BindableObject, IAttachedObject
    {
        readonly BindableObject _owner;
        public AttachedCollection() { }
        internal AttachedCollection(BindableObject owner) { _owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); if (_owner != null) item.AttachTo(_owner); }
        protected override void RemoveItem(int index) { var item = this[index]; base.RemoveItem(index); item.DetachFrom(_owner); }
        protected override void ClearItems() { foreach (var i in this.ToList()) i.DetachFrom(_owner); base.ClearItems(); }
    }

    public partial class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        public View() { GestureRecognizers = new ChildList<IGestureRecognizer>(this); }

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    public partial class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        readonly ObservableCollection<ResourceDictionary> _merged = new ObservableCollection<ResourceDictionary>();

        public ResourceDictionary()
        {
            _merged.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (ResourceDictionary d in e.NewItems) d.ValuesChanged += Changed;
                if (e.OldItems != null) foreach (ResourceDictionary d in e.OldItems) d.ValuesChanged -= Changed;
                Changed(this, EventArgs.Empty);
            };
        }

        internal event EventHandler ValuesChanged;
        void Changed(object s, EventArgs e) => ValuesChanged?.Invoke(this, EventArgs.Empty);

        public ICollection<ResourceDictionary> MergedDictionaries => _merged;
        /// <summary>
        /// Source is only stored here and nothing is loaded from the Uri, unlike Xamarin.Forms,
        /// where setting the source from XAML loads and merges that dictionary.
        /// </summary>
        public Uri Source { get; set; }
        public int Count => _inner.Count;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;

        public object this[string index]
        {
            get
            {
                if (TryGetValue(index, out object v)) return v;
                throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            }
            set { _inner[index] = value; Changed(this, EventArgs.Empty); }
        }

        public void Add(string key, object value)
        {
            if (_inner.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _inner.Add(key, value);
            Changed(this, EventArgs.Empty);
        }

        public void Add(Style style) => Add(style.Class ?? style.TargetType.FullName, style);
        public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);
        public bool ContainsKey(string key) => _inner.ContainsKey(key);
        public bool Remove(string key) { bool r = _inner.Remove(key); if (r) Changed(this, EventArgs.Empty); return r; }
        public void Clear() { _inner.Clear(); Changed(this, EventArgs.Empty); }

        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out value)) return true;
            foreach (var d in _merged.Reverse()) if (d.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static partial class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public partial class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public object FindByName(string name) => _names.TryGetValue(name, out object o) ? o : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            _names[name] = scopedElement;
        }

        public void UnregisterName(string name) => _names.Remove(name);
        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) { if (bindable.GetValue(NameScopeProperty) == null) bindable.SetValue(NameScopeProperty, value); }
    }
}

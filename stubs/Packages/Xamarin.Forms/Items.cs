// Stand-in for Xamarin.Forms (not served here): data templates and selectors, and the item-bearing controls
// (ListView with cells, CollectionView, BindableLayout) that really create one view per item from the template,
// with the item as BindingContext. The screen reads ListView.TemplatedItems / ItemsView.ItemViews / the layout's
// children and taps items with ListView.NotifyRowTapped / ItemsView.SendItemTapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public abstract partial class ElementTemplate : IDataTemplate
    {
        Func<object> _loadTemplate;
        internal ElementTemplate() { }
        internal ElementTemplate(Type type) { if (type == null) throw new ArgumentNullException(nameof(type)); _loadTemplate = () => Activator.CreateInstance(type); }
        internal ElementTemplate(Func<object> loadTemplate) { _loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }
        Func<object> IDataTemplate.LoadTemplate { get => _loadTemplate; set => _loadTemplate = value; }

        public object CreateContent()
        {
            if (_loadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            if (this is DataTemplateSelector) throw new InvalidOperationException("Cannot call CreateContent directly on a DataTemplateSelector");
            var o = _loadTemplate();
            if (this is DataTemplate dt && o is BindableObject b)
            {
                foreach (var kv in dt.Values) b.SetValue(kv.Key, kv.Value);
                foreach (var kv in dt.Bindings) b.SetBinding(kv.Key, kv.Value);
            }
            return o;
        }
    }

    public partial class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();
        public void SetBinding(BindableProperty property, BindingBase binding) { Values.Remove(property); Bindings[property] = binding; }
        public void SetValue(BindableProperty property, object value) { Bindings.Remove(property); Values[property] = value; }
    }

    public abstract partial class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var t = OnSelectTemplate(item, container);
            if (t is DataTemplateSelector) throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return t;
        }
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    internal static class Templates
    {
        // The content of the template for this item, with the item as its BindingContext.
        public static object Create(DataTemplate template, object item, BindableObject container)
        {
            if (template is DataTemplateSelector sel) template = sel.SelectTemplate(item, container);
            object content = template != null ? template.CreateContent() : new Label { Text = item?.ToString() };
            if (content is BindableObject b) b.BindingContext = item;
            return content;
        }

        // Follows the source collection: adds and removes with an index update the views in place (insert/removeAt),
        // anything else calls rebuild. Returns the action that stops listening.
        public static Action Watch(IEnumerable source, Action rebuild, Action<int, object> insert, Action<int> removeAt)
        {
            if (!(source is INotifyCollectionChanged ncc)) return () => { };
            NotifyCollectionChangedEventHandler h = (s, e) => Device.RunOnMain(() =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0)
                { int i = e.NewStartingIndex; foreach (var item in e.NewItems) insert(i++, item); }
                else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0)
                { for (int k = 0; k < e.OldItems.Count; k++) removeAt(e.OldStartingIndex); }
                else rebuild();
            });
            ncc.CollectionChanged += h;
            return () => ncc.CollectionChanged -= h;
        }
    }

    // ---------------- cells and ListView ----------------

    public abstract partial class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BP.Of<Cell, bool>(nameof(IsEnabled), true);
        public double Height { get; set; } = -1;
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public event EventHandler Tapped;
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        internal void SendTapped() => OnTapped();
    }

    [ContentProperty("View")]
    public partial class ViewCell : Cell
    {
        View _view;
        public View View
        {
            get => _view;
            set { if (_view == value) return; OnPropertyChanging(); RemoveChild(_view); _view = value; AddChild(value); OnPropertyChanged(); }
        }
    }

    public partial class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BP.Of<TextCell, string>(nameof(Text));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    public abstract partial class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).SourceChanged());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Rebuild());

        Action _unwatch;
        internal readonly TemplatedItemsList<ItemsView<TVisual>, TVisual> Items = new TemplatedItemsList<ItemsView<TVisual>, TVisual>();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        void SourceChanged()
        {
            _unwatch?.Invoke();
            _unwatch = ItemsSource == null ? null : Templates.Watch(ItemsSource, Rebuild, Insert, RemoveAt);
            Rebuild();
        }

        protected abstract TVisual CreateDefault(object item);

        TVisual Make(object item)
        {
            var v = ItemTemplate == null ? CreateDefault(item) : Templates.Create(ItemTemplate, item, this) as TVisual ?? CreateDefault(item);
            v.BindingContext = item;
            return v;
        }

        void Insert(int i, object item) { var v = Make(item); Items.Insert(i, v); AddChild(v as Element); }
        void RemoveAt(int i) { var v = Items[i]; Items.RemoveAt(i); RemoveChild(v as Element); }

        void Rebuild()
        {
            foreach (var old in Items.ToList()) { RemoveChild(old as Element); }
            Items.Clear();
            if (ItemsSource == null) return;
            foreach (var item in ItemsSource.Cast<object>().ToList()) Insert(Items.Count, item);
        }
    }

    public partial class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ((ListView)b).IndexOf(n))));
        public static readonly BindableProperty SelectionModeProperty = BP.Of<ListView, ListViewSelectionMode>(nameof(SelectionMode), ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = BP.Of<ListView, bool>(nameof(HasUnevenRows));
        public static readonly BindableProperty RowHeightProperty = BP.Of<ListView, int>(nameof(RowHeight), -1);
        public static readonly BindableProperty SeparatorColorProperty = BP.Of<ListView, Color>(nameof(SeparatorColor), Color.Default);
        public static readonly BindableProperty SeparatorVisibilityProperty = BP.Of<ListView, SeparatorVisibility>(nameof(SeparatorVisibility));
        public static readonly BindableProperty HeaderProperty = BP.Of<ListView, object>(nameof(Header), null, changed: (b, o, n) => ((ListView)b).HeaderFooterChanged(o, n));
        public static readonly BindableProperty FooterProperty = BP.Of<ListView, object>(nameof(Footer), null, changed: (b, o, n) => ((ListView)b).HeaderFooterChanged(o, n));
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BP.Of<ListView, ScrollBarVisibility>(nameof(HorizontalScrollBarVisibility));
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BP.Of<ListView, ScrollBarVisibility>(nameof(VerticalScrollBarVisibility));

        public ListView() { }
        public ListView([Parameter("CachingStrategy")] ListViewCachingStrategy cachingStrategy) { CachingStrategy = cachingStrategy; }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ListViewCachingStrategy CachingStrategy { get; private set; }

        // The cells made from ItemTemplate, one per item, in order.
        public TemplatedItemsList<ItemsView<Cell>, Cell> TemplatedItems => Items;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;

        void HeaderFooterChanged(object o, object n) { RemoveChild(o as Element); AddChild(n as Element); }

        int IndexOf(object item) => ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;

        protected override Cell CreateDefault(object item) => new TextCell { Text = item?.ToString() };

        // A tap on the row at `index` of TemplatedItems: selects the item (ItemSelected), then ItemTapped, then the cell's Tapped.
        public void NotifyRowTapped(int index)
        {
            var cell = Items[index];
            if (!IsEnabled || !cell.IsEnabled) return;
            var item = cell.BindingContext;
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
            cell.SendTapped();
        }

        // A row coming into / going out of view (the screen calls these for the rows it shows, as scrolling does on a phone).
        public void SendCellAppearing(Cell cell) { ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(cell.BindingContext, Items.IndexOf(cell))); }
        public void SendCellDisappearing(Cell cell) { ItemDisappearing?.Invoke(this, new ItemVisibilityEventArgs(cell.BindingContext, Items.IndexOf(cell))); }

        /// <summary>
        /// This stub's ScrollTo does nothing, so no scrolling or scroll request happens. In
        /// Xamarin.Forms, ListView.ScrollTo raises a scroll request that the platform renderer acts
        /// on to bring the item into view.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public sealed class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item, int itemIndex) { Item = item; ItemIndex = itemIndex; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    // ---------------- CollectionView family ----------------

    public abstract partial class ItemsLayout : BindableObject, IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; }
    }

    public interface IItemsLayout { }

    public partial class GridItemsLayout : ItemsLayout
    {
        public GridItemsLayout([Parameter("Orientation")] ItemsLayoutOrientation orientation) : base(orientation) { }
        public GridItemsLayout([Parameter("Span")] int span, [Parameter("Orientation")] ItemsLayoutOrientation orientation) : base(orientation) { Span = span; }
        public int Span { get; set; } = 1;
    }

    public abstract partial class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BP.Of<ItemsView, IEnumerable>(nameof(ItemsSource), null, changed: (b, o, n) => ((ItemsView)b).SourceChanged());
        public static readonly BindableProperty ItemTemplateProperty = BP.Of<ItemsView, DataTemplate>(nameof(ItemTemplate), null, changed: (b, o, n) => ((ItemsView)b).Rebuild());
        public static readonly BindableProperty RemainingItemsThresholdProperty = BP.Of<ItemsView, int>(nameof(RemainingItemsThreshold), -1);
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty = BP.Of<ItemsView, ICommand>(nameof(RemainingItemsThresholdReachedCommand));
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandParameterProperty = BP.Of<ItemsView, object>(nameof(RemainingItemsThresholdReachedCommandParameter));
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BP.Of<ItemsView, ScrollBarVisibility>(nameof(HorizontalScrollBarVisibility));
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BP.Of<ItemsView, ScrollBarVisibility>(nameof(VerticalScrollBarVisibility));

        Action _unwatch;
        readonly List<View> _itemViews = new List<View>();
        bool _stale;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int RemainingItemsThreshold { get => (int)GetValue(RemainingItemsThresholdProperty); set => SetValue(RemainingItemsThresholdProperty, value); }
        public ICommand RemainingItemsThresholdReachedCommand { get => (ICommand)GetValue(RemainingItemsThresholdReachedCommandProperty); set => SetValue(RemainingItemsThresholdReachedCommandProperty, value); }
        public object RemainingItemsThresholdReachedCommandParameter { get => GetValue(RemainingItemsThresholdReachedCommandParameterProperty); set => SetValue(RemainingItemsThresholdReachedCommandParameterProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        // One view per item, made from ItemTemplate with the item as BindingContext (in source order). As on a phone,
        // they are made when the list is drawn (the screen reads them), not while a page not yet shown fills its source.
        public IReadOnlyList<View> ItemViews { get { if (_stale) Realize(); return _itemViews.AsReadOnly(); } }

        public event EventHandler RemainingItemsThresholdReached;

        void SourceChanged()
        {
            _unwatch?.Invoke();
            _unwatch = ItemsSource == null ? null : Templates.Watch(ItemsSource, Rebuild, Insert, RemoveAt);
            Rebuild();
        }

        View Make(object item)
        {
            var v = ItemTemplate == null ? new Label { Text = item?.ToString() } : Templates.Create(ItemTemplate, item, this) as View;
            if (v == null) throw new InvalidOperationException("The ItemTemplate of a CollectionView must create a View");
            v.BindingContext = item;
            return v;
        }

        void Insert(int i, object item) { if (_stale) return; var v = Make(item); _itemViews.Insert(i, v); AddChild(v); AfterRebuild(); }
        void RemoveAt(int i) { if (_stale) return; var v = _itemViews[i]; _itemViews.RemoveAt(i); RemoveChild(v); }

        internal void Rebuild()
        {
            foreach (var v in _itemViews) RemoveChild(v);
            _itemViews.Clear();
            _stale = true;
        }

        void Realize()
        {
            _stale = false;
            foreach (var item in ItemsSource?.Cast<object>().ToList() ?? new List<object>()) { var v = Make(item); _itemViews.Add(v); AddChild(v); }
            AfterRebuild();
        }

        internal virtual void AfterRebuild() { }

        // What scrolling near the end does on a phone: the threshold event and command.
        public void SendRemainingItemsThresholdReached()
        {
            RemainingItemsThresholdReached?.Invoke(this, EventArgs.Empty);
            var cmd = RemainingItemsThresholdReachedCommand;
            if (cmd != null && cmd.CanExecute(RemainingItemsThresholdReachedCommandParameter)) cmd.Execute(RemainingItemsThresholdReachedCommandParameter);
        }

        /// <summary>
        /// This stub's ScrollTo does nothing. In Xamarin.Forms, ItemsView.ScrollTo raises its
        /// ScrollToRequested event, which the platform handler uses to scroll the item, or the item
        /// in the given group, into view.
        /// </summary>
        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }

        // A tap on item view `index` (selection in a SelectableItemsView; plain ItemsView does nothing more).
        public virtual void SendItemTapped(int index) { }
    }

    public partial class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty HeaderProperty = BP.Of<StructuredItemsView, object>(nameof(Header), null, changed: (b, o, n) => ((StructuredItemsView)b).Swap(o, n));
        public static readonly BindableProperty FooterProperty = BP.Of<StructuredItemsView, object>(nameof(Footer), null, changed: (b, o, n) => ((StructuredItemsView)b).Swap(o, n));
        // A new layout lays the items out again: a template selector chooses anew.
        public static readonly BindableProperty ItemsLayoutProperty = BP.Of<StructuredItemsView, IItemsLayout>(nameof(ItemsLayout), null, changed: (b, o, n) => ((ItemsView)b).Rebuild());

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }

        void Swap(object o, object n) { RemoveChild(o as Element); AddChild(n as Element); }
    }

    public partial class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BP.Of<SelectableItemsView, SelectionMode>(nameof(SelectionMode), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).SingleChanged(o, n));
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(IList<object>), typeof(SelectableItemsView), null, BindingMode.OneWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).ListReplaced((IList<object>)o, (IList<object>)n),
            coerceValue: (b, v) => v ?? ((SelectableItemsView)b).NewList(), defaultValueCreator: b => ((SelectableItemsView)b).NewList());
        public static readonly BindableProperty SelectionChangedCommandProperty = BP.Of<SelectableItemsView, ICommand>(nameof(SelectionChangedCommand));
        public static readonly BindableProperty SelectionChangedCommandParameterProperty = BP.Of<SelectableItemsView, object>(nameof(SelectionChangedCommandParameter));

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList<object> SelectedItems { get => (IList<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        ObservableCollection<object> NewList()
        {
            var l = new ObservableCollection<object>();
            l.CollectionChanged += ListItemsChanged;
            return l;
        }

        List<object> _lastMulti = new List<object>();

        void ListReplaced(IList<object> o, IList<object> n)
        {
            if (o is INotifyCollectionChanged on) on.CollectionChanged -= ListItemsChanged;
            if (n is INotifyCollectionChanged nn) nn.CollectionChanged += ListItemsChanged;
            ListItemsChanged(null, null);
        }

        void ListItemsChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            var now = SelectedItems?.ToList() ?? new List<object>();
            var prev = _lastMulti; _lastMulti = now;
            if (SelectionMode == SelectionMode.Multiple) Raise(prev, now);
        }

        void SingleChanged(object o, object n)
        {
            if (SelectionMode == SelectionMode.Multiple) return;
            Raise(o == null ? new List<object>() : new List<object> { o }, n == null ? new List<object>() : new List<object> { n });
        }

        void Raise(IReadOnlyList<object> previous, IReadOnlyList<object> current)
        {
            UpdateSelectedStates();
            var args = new SelectionChangedEventArgs(previous, current);
            OnSelectionChanged(args);
            SelectionChanged?.Invoke(this, args);
            var cmd = SelectionChangedCommand;
            if (cmd != null && cmd.CanExecute(SelectionChangedCommandParameter)) cmd.Execute(SelectionChangedCommandParameter);
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs args) { }

        internal override void AfterRebuild() => UpdateSelectedStates();

        void UpdateSelectedStates()
        {
            var sel = SelectionMode == SelectionMode.Multiple ? (IEnumerable<object>)(SelectedItems ?? new List<object>()) : new[] { SelectedItem };
            foreach (var v in ItemViews) VisualStateManager.SetSelected(v, sel.Contains(v.BindingContext) && v.BindingContext != null);
        }

        // A tap on item view `index`: Single selects it, Multiple toggles it in SelectedItems, None does nothing.
        public override void SendItemTapped(int index)
        {
            var item = ItemViews[index].BindingContext;
            if (!IsEnabled) return;
            if (SelectionMode == SelectionMode.Single) SelectedItem = item;
            else if (SelectionMode == SelectionMode.Multiple)
            {
                var l = SelectedItems;
                if (l.Contains(item)) l.Remove(item); else l.Add(item);
            }
        }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection) { PreviousSelection = previousSelection; CurrentSelection = currentSelection; }
        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public partial class CollectionView : SelectableItemsView { }

    // ---------------- BindableLayout ----------------

    public static partial class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => Controller(b).SourceChanged());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => Controller(b).Rebuild());

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<BindableObject, LayoutController> Controllers = new System.Runtime.CompilerServices.ConditionalWeakTable<BindableObject, LayoutController>();
        static LayoutController Controller(BindableObject b) => Controllers.GetValue(b, x => new LayoutController((Layout<View>)x));

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);

        // The layout's children become one view per item (made from the template, with the item as BindingContext).
        sealed class LayoutController
        {
            readonly Layout<View> _layout; Action _unwatch;
            public LayoutController(Layout<View> layout) { _layout = layout; }

            View Make(object item)
            {
                var template = GetItemTemplate(_layout);
                var v = template == null ? new Label { Text = item?.ToString() } : Templates.Create(template, item, _layout) as View;
                if (v != null) v.BindingContext = item;
                return v;
            }

            public void SourceChanged()
            {
                _unwatch?.Invoke();
                var src = GetItemsSource(_layout);
                _unwatch = src == null ? null : Templates.Watch(src, Rebuild,
                    (i, item) => { var v = Make(item); if (v != null) _layout.Children.Insert(i, v); }, i => _layout.Children.RemoveAt(i));
                Rebuild();
            }

            public void Rebuild()
            {
                var src = GetItemsSource(_layout);
                _layout.Children.Clear();
                if (src == null) return;
                foreach (var item in src.Cast<object>().ToList()) { var v = Make(item); if (v != null) _layout.Children.Add(v); }
            }
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface IDataTemplate
    {
        Func<object> LoadTemplate { get; set; }
    }

    /// <summary>
    /// In this stub the class is an empty, unsealed ObservableCollection that holds the cells
    /// ItemsView&lt;TVisual&gt; has already made. The Xamarin.Forms TemplatedItemsList is a sealed
    /// BindableObject that creates its cells from the template itself and adds its own members,
    /// such as grouping and global-index lookup, none of which exist here.
    /// </summary>
    public class TemplatedItemsList<TView, TItem> : ObservableCollection<TItem> where TView : BindableObject where TItem : BindableObject { }
}

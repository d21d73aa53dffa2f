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

        // Follows the source collection: single adds/removes update `views` in place (through make/insert/remove),
        // anything else calls rebuild. Returns the action that stops listening.
        public static Action Watch(IEnumerable source, Action rebuild, Func<int, bool> canPatch = null,
            Action<int, object> insert = null, Action<int> removeAt = null)
        {
            if (!(source is INotifyCollectionChanged ncc)) return () => { };
            NotifyCollectionChangedEventHandler h = (s, e) => Device.RunOnMain(() =>
            {
                if (insert != null && e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && canPatch(e.NewItems.Count))
                { int i = e.NewStartingIndex; foreach (var item in e.NewItems) insert(i++, item); }
                else if (removeAt != null && e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0 && canPatch(-e.OldItems.Count))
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
        public const int DefaultCellHeight = 40;
        public static readonly BindableProperty IsEnabledProperty = BP.Of<Cell, bool>(nameof(IsEnabled), true);
        public double Height { get; set; } = -1;
        public double RenderHeight => Height > 0 ? Height : DefaultCellHeight;
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public IList<MenuItem> ContextActions { get; } = new List<MenuItem>();
        public event EventHandler Tapped;
        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
        internal void SendTapped() => OnTapped();
        internal void SendAppearing() => OnAppearing();
        internal void SendDisappearing() => OnDisappearing();
        public void ForceUpdateSize() { }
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
        public static readonly BindableProperty DetailProperty = BP.Of<TextCell, string>(nameof(Detail));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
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
            _unwatch = ItemsSource == null ? null : Templates.Watch(ItemsSource, Rebuild, d => !Grouped && Items.Count + d > 0, Insert, RemoveAt);
            Rebuild();
        }

        internal virtual bool Grouped => false;
        protected abstract TVisual CreateDefault(object item);

        TVisual Make(object item)
        {
            var v = ItemTemplate == null ? CreateDefault(item) : Templates.Create(ItemTemplate, item, this) as TVisual ?? CreateDefault(item);
            v.BindingContext = item;
            return v;
        }

        void Insert(int i, object item) { var v = Make(item); Items.Insert(i, v); AddChild(v as Element); }
        void RemoveAt(int i) { var v = Items[i]; Items.RemoveAt(i); RemoveChild(v as Element); }

        internal virtual void Rebuild()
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
        public static readonly BindableProperty IsGroupingEnabledProperty = BP.Of<ListView, bool>(nameof(IsGroupingEnabled), false, changed: (b, o, n) => ((ListView)b).Rebuild());
        public static readonly BindableProperty GroupHeaderTemplateProperty = BP.Of<ListView, DataTemplate>(nameof(GroupHeaderTemplate), null, changed: (b, o, n) => ((ListView)b).Rebuild());
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BP.Of<ListView, bool>(nameof(IsPullToRefreshEnabled));
        public static readonly BindableProperty IsRefreshingProperty = BP.Of<ListView, bool>(nameof(IsRefreshing), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BP.Of<ListView, ICommand>(nameof(RefreshCommand));
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BP.Of<ListView, ScrollBarVisibility>(nameof(HorizontalScrollBarVisibility));
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BP.Of<ListView, ScrollBarVisibility>(nameof(VerticalScrollBarVisibility));

        public ListView() { }
        public ListView(ListViewCachingStrategy strategy) { CachingStrategy = strategy; }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ListViewCachingStrategy CachingStrategy { get; private set; }

        // The cells made from ItemTemplate, in order (with grouping: each group's header cell, then its items).
        public TemplatedItemsList<ItemsView<Cell>, Cell> TemplatedItems => Items;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;
        public event EventHandler Refreshing;
        public event EventHandler<ScrolledEventArgs> Scrolled;
        public event EventHandler<ScrollToRequestedEventArgs> ScrollToRequested;

        internal override bool Grouped => IsGroupingEnabled;

        void HeaderFooterChanged(object o, object n) { RemoveChild(o as Element); AddChild(n as Element); }

        int IndexOf(object item) => ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;

        protected override Cell CreateDefault(object item) => new TextCell { Text = item?.ToString() };

        internal override void Rebuild()
        {
            if (!IsGroupingEnabled) { base.Rebuild(); return; }
            foreach (var old in Items.ToList()) RemoveChild(old);
            Items.Clear();
            if (ItemsSource == null) return;
            foreach (var group in ItemsSource.Cast<object>().ToList())
            {
                var header = GroupHeaderTemplate != null ? Templates.Create(GroupHeaderTemplate, group, this) as Cell : new TextCell { Text = group?.ToString() };
                if (header != null) { header.BindingContext = group; Items.Add(header); Items.IsGroupHeader.Add(header); AddChild(header); }
                if (group is IEnumerable items && !(group is string))
                    foreach (var item in items.Cast<object>().ToList())
                    {
                        var c = ItemTemplate == null ? CreateDefault(item) : Templates.Create(ItemTemplate, item, this) as Cell ?? CreateDefault(item);
                        c.BindingContext = item; Items.Add(c); AddChild(c);
                    }
            }
        }

        // A tap on the row at `index` of TemplatedItems: selects the item (ItemSelected), then ItemTapped, then the cell's Tapped.
        public void NotifyRowTapped(int index)
        {
            var cell = Items[index];
            if (!IsEnabled || !cell.IsEnabled || Items.IsGroupHeader.Contains(cell)) return;
            var item = cell.BindingContext;
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(GroupOf(index), item, index));
            cell.SendTapped();
        }

        object GroupOf(int index)
        {
            for (int i = index; i >= 0; i--) if (Items.IsGroupHeader.Contains(Items[i])) return Items[i].BindingContext;
            return null;
        }

        // Pull-to-refresh.
        public void BeginRefresh()
        {
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
            if (RefreshCommand != null && RefreshCommand.CanExecute(null)) RefreshCommand.Execute(null);
        }

        public void EndRefresh() => IsRefreshing = false;

        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
            ScrollToRequested?.Invoke(this, new ScrollToRequestedEventArgs(item, position, animated));
            Scrolled?.Invoke(this, new ScrolledEventArgs(0, Math.Max(0, IndexOf(item))));
        }

        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated) => ScrollTo(item, position, animated);

        internal void SendItemAppearing(object item, int index) => ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(item, index));
        internal void SendItemDisappearing(object item, int index) => ItemDisappearing?.Invoke(this, new ItemVisibilityEventArgs(item, index));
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

    public class ScrollToRequestedEventArgs : EventArgs
    {
        public ScrollToRequestedEventArgs(object item, ScrollToPosition position, bool shouldAnimate) { Item = item; Position = position; ShouldAnimate = shouldAnimate; }
        public object Item { get; }
        public ScrollToPosition Position { get; }
        public bool ShouldAnimate { get; }
    }

    // ---------------- CollectionView family ----------------

    public abstract partial class ItemsLayout : BindableObject, IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; }
    }

    public partial class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout([Parameter("Orientation")] ItemsLayoutOrientation orientation) : base(orientation) { }
        public double ItemSpacing { get; set; }
    }

    public interface IItemsLayout { }

    public partial class GridItemsLayout : ItemsLayout
    {
        public GridItemsLayout([Parameter("Orientation")] ItemsLayoutOrientation orientation) : base(orientation) { }
        public GridItemsLayout([Parameter("Span")] int span, [Parameter("Orientation")] ItemsLayoutOrientation orientation) : base(orientation) { Span = span; }
        public int Span { get; set; } = 1;
        public double VerticalItemSpacing { get; set; }
        public double HorizontalItemSpacing { get; set; }
    }

    public abstract partial class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BP.Of<ItemsView, IEnumerable>(nameof(ItemsSource), null, changed: (b, o, n) => ((ItemsView)b).SourceChanged());
        public static readonly BindableProperty ItemTemplateProperty = BP.Of<ItemsView, DataTemplate>(nameof(ItemTemplate), null, changed: (b, o, n) => ((ItemsView)b).Rebuild());
        public static readonly BindableProperty EmptyViewProperty = BP.Of<ItemsView, object>(nameof(EmptyView), null, changed: (b, o, n) => ((ItemsView)b).Rebuild());
        public static readonly BindableProperty EmptyViewTemplateProperty = BP.Of<ItemsView, DataTemplate>(nameof(EmptyViewTemplate), null, changed: (b, o, n) => ((ItemsView)b).Rebuild());
        public static readonly BindableProperty RemainingItemsThresholdProperty = BP.Of<ItemsView, int>(nameof(RemainingItemsThreshold), -1);
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty = BP.Of<ItemsView, ICommand>(nameof(RemainingItemsThresholdReachedCommand));
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandParameterProperty = BP.Of<ItemsView, object>(nameof(RemainingItemsThresholdReachedCommandParameter));
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BP.Of<ItemsView, ScrollBarVisibility>(nameof(HorizontalScrollBarVisibility));
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BP.Of<ItemsView, ScrollBarVisibility>(nameof(VerticalScrollBarVisibility));

        Action _unwatch;
        readonly List<View> _itemViews = new List<View>();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public DataTemplate EmptyViewTemplate { get => (DataTemplate)GetValue(EmptyViewTemplateProperty); set => SetValue(EmptyViewTemplateProperty, value); }
        public int RemainingItemsThreshold { get => (int)GetValue(RemainingItemsThresholdProperty); set => SetValue(RemainingItemsThresholdProperty, value); }
        public ICommand RemainingItemsThresholdReachedCommand { get => (ICommand)GetValue(RemainingItemsThresholdReachedCommandProperty); set => SetValue(RemainingItemsThresholdReachedCommandProperty, value); }
        public object RemainingItemsThresholdReachedCommandParameter { get => GetValue(RemainingItemsThresholdReachedCommandParameterProperty); set => SetValue(RemainingItemsThresholdReachedCommandParameterProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        // One view per item, made from ItemTemplate with the item as BindingContext (in source order).
        public IReadOnlyList<View> ItemViews => _itemViews.AsReadOnly();
        // What shows when there are no items (EmptyView as a view, or a Label with its text), else null.
        public View EmptyViewShown { get; private set; }

        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;
        public event EventHandler RemainingItemsThresholdReached;
        public event EventHandler<ScrollToRequestEventArgs> ScrollToRequested;

        void SourceChanged()
        {
            _unwatch?.Invoke();
            _unwatch = ItemsSource == null ? null : Templates.Watch(ItemsSource, Rebuild, d => _itemViews.Count > 0 && _itemViews.Count + d > 0, Insert, RemoveAt);
            Rebuild();
        }

        View Make(object item)
        {
            var v = ItemTemplate == null ? new Label { Text = item?.ToString() } : Templates.Create(ItemTemplate, item, this) as View;
            if (v == null) throw new InvalidOperationException("The ItemTemplate of a CollectionView must create a View");
            v.BindingContext = item;
            return v;
        }

        void Insert(int i, object item) { var v = Make(item); _itemViews.Insert(i, v); AddChild(v); AfterRebuild(); }
        void RemoveAt(int i) { var v = _itemViews[i]; _itemViews.RemoveAt(i); RemoveChild(v); }

        internal virtual void Rebuild()
        {
            foreach (var v in _itemViews) RemoveChild(v);
            _itemViews.Clear();
            RemoveChild(EmptyViewShown); EmptyViewShown = null;
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            foreach (var item in items) { var v = Make(item); _itemViews.Add(v); AddChild(v); }
            if (items.Count == 0 && (EmptyView != null || EmptyViewTemplate != null))
            {
                EmptyViewShown = EmptyView as View
                    ?? (EmptyViewTemplate != null ? Templates.Create(EmptyViewTemplate, EmptyView, this) as View : new Label { Text = EmptyView.ToString() });
                AddChild(EmptyViewShown);
            }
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

        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
        {
            int i = ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;
            ScrollToRequested?.Invoke(this, new ScrollToRequestEventArgs(item, group, position, animate));
            Scrolled?.Invoke(this, new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = i, CenterItemIndex = i, LastVisibleItemIndex = i });
        }

        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
        {
            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(index);
            ScrollToRequested?.Invoke(this, new ScrollToRequestEventArgs(item, null, position, animate));
            Scrolled?.Invoke(this, new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = index, CenterItemIndex = index, LastVisibleItemIndex = index });
        }

        // A tap on item view `index` (selection in a SelectableItemsView; plain ItemsView does nothing more).
        public virtual void SendItemTapped(int index) { }
    }

    public class ItemsViewScrolledEventArgs : EventArgs
    {
        public double HorizontalDelta { get; set; }
        public double VerticalDelta { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public int FirstVisibleItemIndex { get; set; }
        public int CenterItemIndex { get; set; }
        public int LastVisibleItemIndex { get; set; }
    }

    public class ScrollToRequestEventArgs : EventArgs
    {
        public ScrollToRequestEventArgs(object item, object group, ScrollToPosition scrollToPosition, bool isAnimated) { Item = item; Group = group; ScrollToPosition = scrollToPosition; IsAnimated = isAnimated; }
        public object Item { get; }
        public object Group { get; }
        public ScrollToPosition ScrollToPosition { get; }
        public bool IsAnimated { get; }
    }

    public partial class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty HeaderProperty = BP.Of<StructuredItemsView, object>(nameof(Header), null, changed: (b, o, n) => ((StructuredItemsView)b).Swap(o, n));
        public static readonly BindableProperty FooterProperty = BP.Of<StructuredItemsView, object>(nameof(Footer), null, changed: (b, o, n) => ((StructuredItemsView)b).Swap(o, n));
        public static readonly BindableProperty HeaderTemplateProperty = BP.Of<StructuredItemsView, DataTemplate>(nameof(HeaderTemplate));
        public static readonly BindableProperty FooterTemplateProperty = BP.Of<StructuredItemsView, DataTemplate>(nameof(FooterTemplate));
        public static readonly BindableProperty ItemsLayoutProperty = BP.Of<StructuredItemsView, IItemsLayout>(nameof(ItemsLayout));

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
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
            defaultValueCreator: b => ((SelectableItemsView)b).NewList());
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

    public partial class GroupableItemsView : SelectableItemsView
    {
        public static readonly BindableProperty IsGroupedProperty = BP.Of<GroupableItemsView, bool>(nameof(IsGrouped));
        public bool IsGrouped { get => (bool)GetValue(IsGroupedProperty); set => SetValue(IsGroupedProperty, value); }
    }

    public partial class ReorderableItemsView : GroupableItemsView
    {
        public static readonly BindableProperty CanReorderItemsProperty = BP.Of<ReorderableItemsView, bool>(nameof(CanReorderItems));
        public bool CanReorderItems { get => (bool)GetValue(CanReorderItemsProperty); set => SetValue(CanReorderItemsProperty, value); }
    }

    public partial class CollectionView : ReorderableItemsView { }

    // ---------------- BindableLayout ----------------

    public static partial class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => Controller(b).SourceChanged());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => Controller(b).Rebuild());
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => Controller(b).Rebuild());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.CreateAttached("EmptyView", typeof(object), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => Controller(b).Rebuild());

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<BindableObject, LayoutController> Controllers = new System.Runtime.CompilerServices.ConditionalWeakTable<BindableObject, LayoutController>();
        static LayoutController Controller(BindableObject b) => Controllers.GetValue(b, x => new LayoutController((Layout<View>)x));

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
        public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);
        public static void SetItemTemplateSelector(BindableObject b, DataTemplateSelector value) => b.SetValue(ItemTemplateSelectorProperty, value);
        public static object GetEmptyView(BindableObject b) => b.GetValue(EmptyViewProperty);
        public static void SetEmptyView(BindableObject b, object value) => b.SetValue(EmptyViewProperty, value);

        // The layout's children become one view per item (made from the template, with the item as BindingContext).
        sealed class LayoutController
        {
            readonly Layout<View> _layout; Action _unwatch; int _count;
            public LayoutController(Layout<View> layout) { _layout = layout; }

            View Make(object item)
            {
                var template = (DataTemplate)GetItemTemplateSelector(_layout) ?? GetItemTemplate(_layout);
                var v = template == null ? new Label { Text = item?.ToString() } : Templates.Create(template, item, _layout) as View;
                if (v != null) v.BindingContext = item;
                return v;
            }

            public void SourceChanged()
            {
                _unwatch?.Invoke();
                var src = GetItemsSource(_layout);
                _unwatch = src == null ? null : Templates.Watch(src, Rebuild, d => _count > 0 && _count + d > 0,
                    (i, item) => { var v = Make(item); if (v != null) { _layout.Children.Insert(i, v); _count++; } }, i => { _layout.Children.RemoveAt(i); _count--; });
                Rebuild();
            }

            public void Rebuild()
            {
                var src = GetItemsSource(_layout);
                _layout.Children.Clear();
                _count = 0;
                if (src == null) return;
                var items = src.Cast<object>().ToList();
                _count = 0;
                foreach (var item in items) { var v = Make(item); if (v != null) { _layout.Children.Add(v); _count++; } }
                if (items.Count == 0 && GetEmptyView(_layout) is object ev) _layout.Children.Add(ev as View ?? new Label { Text = ev.ToString() });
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

    public class TemplatedItemsList<TView, TItem> : ObservableCollection<TItem> where TView : BindableObject where TItem : BindableObject
    {
        internal readonly HashSet<TItem> IsGroupHeader = new HashSet<TItem>();
        protected override void ClearItems() { IsGroupHeader.Clear(); base.ClearItems(); }
    }
}

// Stand-in for PanCardView (not served here): CardsView/CarouselView build one item view per item from ItemTemplate
// (the item is its BindingContext) and show the selected one as CurrentView, the only item view in Children;
// IndicatorsControl and TabsControl follow the carousel and select on tap, as the real controls do. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using PanCardView.Controls;
using Xamarin.Forms;

namespace PanCardView
{
    /// <summary>
    /// Cards change here only through SelectedIndex or SelectedItem, set from code, from bindings
    /// or by a tap on an indicator or tab; unlike PanCardView there is no swiping and no animated
    /// move between cards, and selecting a card just swaps CurrentView at once.
    /// </summary>
    public class CardsView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CardsView), null,
            propertyChanged: (b, o, n) => ((CardsView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CardsView), null,
            propertyChanged: (b, o, n) => ((CardsView)b).BuildItemViews());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CardsView)b).OnSelectedIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CardsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CardsView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty ItemsCountProperty = BindableProperty.Create(nameof(ItemsCount), typeof(int), typeof(CardsView), -1);
        public static readonly BindableProperty IsCyclicalProperty = BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CardsView), false);
        /// <summary>
        /// Stored only: no pan gesture exists in this stub, so turning it off changes nothing,
        /// unlike PanCardView, where it decides whether the user can swipe between cards.
        /// </summary>
        public static readonly BindableProperty IsPanInteractionEnabledProperty = BindableProperty.Create(nameof(IsPanInteractionEnabled), typeof(bool), typeof(CardsView), true);
        public static readonly BindableProperty CurrentViewProperty = BindableProperty.Create(nameof(CurrentView), typeof(View), typeof(CardsView), null);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int ItemsCount { get => (int)GetValue(ItemsCountProperty); private set => SetValue(ItemsCountProperty, value); }
        public bool IsCyclical { get => (bool)GetValue(IsCyclicalProperty); set => SetValue(IsCyclicalProperty, value); }
        public bool IsPanInteractionEnabled { get => (bool)GetValue(IsPanInteractionEnabledProperty); set => SetValue(IsPanInteractionEnabledProperty, value); }
        public View CurrentView { get => (View)GetValue(CurrentViewProperty); private set => SetValue(CurrentViewProperty, value); }

        readonly List<object> _items = new List<object>();
        readonly List<View> _itemViews = new List<View>();

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotify) oldNotify.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged newNotify) newNotify.CollectionChanged += OnCollectionChanged;
            BuildItemViews();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildItemViews();

        void BuildItemViews()
        {
            var current = SelectedItem;
            _items.Clear();
            _itemViews.Clear();
            if (ItemsSource != null)
                foreach (var item in ItemsSource)
                {
                    _items.Add(item);
                    _itemViews.Add(CreateItemView(item));
                }
            ItemsCount = _items.Count;
            // With no items the selected index is kept (the items may come later); otherwise it is brought into range.
            int index = current != null ? _items.IndexOf(current) : -1;
            if (index < 0) index = SelectedIndex;
            if (_items.Count > 0) index = Math.Max(0, Math.Min(index, _items.Count - 1));
            if (index != SelectedIndex) SelectedIndex = index; else OnSelectedIndexChanged();
        }

        // From the template (a selector picks one per item) with the item as BindingContext; without a template the items are the views.
        View CreateItemView(object item)
        {
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            if (template == null) return item as View;
            var view = template.CreateContent() as View;
            if (view != null) view.BindingContext = item;
            return view;
        }

        void OnSelectedIndexChanged()
        {
            int index = SelectedIndex;
            if (IsCyclical && _items.Count > 0 && (index < 0 || index >= _items.Count))
            {
                SelectedIndex = ((index % _items.Count) + _items.Count) % _items.Count;
                return;
            }
            bool inRange = index >= 0 && index < _items.Count;
            SelectedItem = inRange ? _items[index] : null;
            var view = inRange ? _itemViews[index] : null;
            var old = CurrentView;
            if (old == view) return;
            if (old != null) Children.Remove(old);
            if (view != null) Children.Insert(0, view);
            CurrentView = view;
        }

        void OnSelectedItemChanged(object item)
        {
            int index = item == null ? -1 : _items.IndexOf(item);
            if (index >= 0 && index != SelectedIndex) SelectedIndex = index;
        }
    }

    /// <summary>
    /// Behaves exactly as CardsView here; in PanCardView the two differ in how cards move while
    /// swiping, which this stub neither handles nor draws.
    /// </summary>
    public class CarouselView : CardsView { }
}

namespace PanCardView.Controls
{
    public class CircleFrame : Frame
    {
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(CircleFrame), 0d,
            propertyChanged: (b, o, n) =>
            {
                var frame = (CircleFrame)b;
                var size = (double)n;
                frame.WidthRequest = size;
                frame.HeightRequest = size;
                frame.CornerRadius = (float)(size / 2);
            });

        public double Size { get => (double)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
    }

    public class IndicatorItemView : CircleFrame { }

    // Inside a CardsView: one indicator per card, styled selected/unselected; tapping an indicator selects its card.
    public class IndicatorsControl : StackLayout
    {
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(IndicatorsControl), null,
            propertyChanged: (b, o, n) => ((IndicatorsControl)b).Rebuild());
        public static readonly BindableProperty SelectedIndicatorStyleProperty = BindableProperty.Create(nameof(SelectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl), null,
            propertyChanged: (b, o, n) => ((IndicatorsControl)b).ApplyStyles());
        public static readonly BindableProperty UnselectedIndicatorStyleProperty = BindableProperty.Create(nameof(UnselectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl), null,
            propertyChanged: (b, o, n) => ((IndicatorsControl)b).ApplyStyles());

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public Style SelectedIndicatorStyle { get => (Style)GetValue(SelectedIndicatorStyleProperty); set => SetValue(SelectedIndicatorStyleProperty, value); }
        public Style UnselectedIndicatorStyle { get => (Style)GetValue(UnselectedIndicatorStyleProperty); set => SetValue(UnselectedIndicatorStyleProperty, value); }

        CardsView _cards;

        public IndicatorsControl()
        {
            Orientation = StackOrientation.Horizontal;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (_cards != null) _cards.PropertyChanged -= OnCardsPropertyChanged;
            _cards = Parent as CardsView;
            if (_cards != null) _cards.PropertyChanged += OnCardsPropertyChanged;
            Rebuild();
        }

        void OnCardsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CardsView.ItemsCountProperty.PropertyName) Rebuild();
            else if (e.PropertyName == CardsView.SelectedIndexProperty.PropertyName) ApplyStyles();
        }

        void Rebuild()
        {
            Children.Clear();
            int count = _cards?.ItemsCount ?? 0;
            for (int i = 0; i < count; i++)
            {
                var view = ItemTemplate?.CreateContent() as View ?? new IndicatorItemView();
                view.AutomationId ??= "Indicador " + (i + 1);
                int index = i;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => { if (_cards != null) _cards.SelectedIndex = index; };
                view.GestureRecognizers.Add(tap);
                Children.Add(view);
            }
            ApplyStyles();
        }

        void ApplyStyles()
        {
            int selected = _cards?.SelectedIndex ?? -1;
            for (int i = 0; i < Children.Count; i++)
                Children[i].Style = i == selected ? SelectedIndicatorStyle : UnselectedIndicatorStyle;
        }
    }

    // Bound to a CardsView given as its BindingContext: one tab per item from ItemTemplate, in a horizontal StackLayout
    // (its first child), and a stripe; tapping a tab selects that card.
    public class TabsControl : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(TabsControl), null,
            propertyChanged: (b, o, n) => ((TabsControl)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(TabsControl), null,
            propertyChanged: (b, o, n) => ((TabsControl)b).Rebuild());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabsControl), -1, BindingMode.TwoWay);
        public static readonly BindableProperty IsCyclicalProperty = BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(TabsControl), false);
        public static readonly BindableProperty StripeColorProperty = BindableProperty.Create(nameof(StripeColor), typeof(Color), typeof(TabsControl), Color.Default,
            propertyChanged: (b, o, n) => ((TabsControl)b)._stripe.Color = (Color)n);
        public static readonly BindableProperty StripeHeightProperty = BindableProperty.Create(nameof(StripeHeight), typeof(double), typeof(TabsControl), 2d,
            propertyChanged: (b, o, n) => ((TabsControl)b)._stripe.HeightRequest = (double)n);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public bool IsCyclical { get => (bool)GetValue(IsCyclicalProperty); set => SetValue(IsCyclicalProperty, value); }
        public Color StripeColor { get => (Color)GetValue(StripeColorProperty); set => SetValue(StripeColorProperty, value); }
        public double StripeHeight { get => (double)GetValue(StripeHeightProperty); set => SetValue(StripeHeightProperty, value); }

        readonly StackLayout _tabs = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        /// <summary>
        /// The stripe gets no layout bounds and never follows SelectedIndex, unlike PanCardView,
        /// whose stripe slides under the selected tab.
        /// </summary>
        readonly BoxView _stripe = new BoxView { HeightRequest = 2 };

        public TabsControl()
        {
            Children.Add(_tabs);
            Children.Add(_stripe);
            this.SetBinding(ItemsSourceProperty, nameof(CardsView.ItemsSource));
            this.SetBinding(SelectedIndexProperty, nameof(CardsView.SelectedIndex), BindingMode.TwoWay);
        }

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotify) oldNotify.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged newNotify) newNotify.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void Rebuild()
        {
            _tabs.Children.Clear();
            if (ItemsSource == null) return;
            int index = 0;
            foreach (var item in ItemsSource.Cast<object>().ToList())
            {
                var view = ItemTemplate?.CreateContent() as View;
                if (view == null) { index++; continue; }
                view.BindingContext = item;
                int tabIndex = index++;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => SelectedIndex = tabIndex;
                view.GestureRecognizers.Add(tap);
                _tabs.Children.Add(view);
            }
        }
    }
}

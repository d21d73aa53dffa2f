// Stand-in for Xamarin.Forms (not served here): layouts (StackLayout, Grid with definitions and attached cells,
// AbsoluteLayout, ScrollView, ContentView, Frame) as element trees; no measuring or drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public abstract partial class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness),
            defaultValueCreator: b => ((Layout)b).CreateDefaultPadding());
        internal virtual Thickness CreateDefaultPadding() => default(Thickness);
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    [ContentProperty("Children")]
    public abstract partial class Layout<T> : Layout where T : View
    {
        readonly ChildList<T> _children;
        protected Layout() { _children = new ChildList<T>(this); }
        public IList<T> Children => _children;
    }

    public partial class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public sealed partial class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public ColumnDefinition() { }
        public ColumnDefinition(GridLength width) { Width = width; }
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public sealed partial class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public RowDefinition() { }
        public RowDefinition(GridLength height) { Height = height; }
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public class DefinitionCollection<T> : ObservableCollection<T> where T : BindableObject { }
    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition> { }
    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition> { }

    public partial class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new ColumnDefinitionCollection(), propertyChanged: (b, o, n) => ((Grid)b).DefinitionsContext());
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new RowDefinitionCollection(), propertyChanged: (b, o, n) => ((Grid)b).DefinitionsContext());

        public Grid() { Children = new GridList(this); }

        public new IGridList<View> Children { get; }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        void DefinitionsContext()
        {
            foreach (var d in ColumnDefinitions) SetInheritedBindingContext(d, BindingContext);
            foreach (var d in RowDefinitions) SetInheritedBindingContext(d, BindingContext);
        }

        protected override void OnBindingContextChanged() { DefinitionsContext(); base.OnBindingContextChanged(); }

        /// <summary>
        /// This stub's IGridList declares only the two positional Add overloads, while the
        /// Xamarin.Forms interface also has AddHorizontal and AddVertical.
        /// </summary>
        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
        }

        sealed class GridList : IGridList<View>
        {
            readonly Grid _grid;
            public GridList(Grid grid) { _grid = grid; }
            IList<View> L => ((Layout<View>)_grid).Children;

            public void Add(View view, int left, int top) => Add(view, left, left + 1, top, top + 1);
            public void Add(View view, int left, int right, int top, int bottom)
            {
                if (left < 0 || top < 0 || left >= right || top >= bottom) throw new ArgumentOutOfRangeException();
                SetColumn(view, left); SetColumnSpan(view, right - left); SetRow(view, top); SetRowSpan(view, bottom - top);
                L.Add(view);
            }

            public View this[int index] { get => L[index]; set => L[index] = value; }
            public int Count => L.Count;
            public bool IsReadOnly => false;
            public void Add(View item) => L.Add(item);
            public void Clear() => L.Clear();
            public bool Contains(View item) => L.Contains(item);
            public void CopyTo(View[] array, int arrayIndex) => L.CopyTo(array, arrayIndex);
            public IEnumerator<View> GetEnumerator() => L.GetEnumerator();
            public int IndexOf(View item) => L.IndexOf(item);
            public void Insert(int index, View item) => L.Insert(index, item);
            public bool Remove(View item) => L.Remove(item);
            public void RemoveAt(int index) => L.RemoveAt(index);
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    public partial class AbsoluteLayout : Layout<View>
    {
        public const double AutoSize = -1;
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public AbsoluteLayout() { Children = new AbsoluteList(this); }
        public new IAbsoluteList<View> Children { get; }

        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

        public interface IAbsoluteList<T> : IList<T> where T : View
        {
            void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
            void Add(View view, Point position);
        }

        sealed class AbsoluteList : Collection<View>, IAbsoluteList<View>
        {
            readonly AbsoluteLayout _owner;
            public AbsoluteList(AbsoluteLayout owner) : base(((Layout<View>)owner).Children) { _owner = owner; }
            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None) { SetLayoutBounds(view, bounds); SetLayoutFlags(view, flags); Add(view); }
            public void Add(View view, Point position) { SetLayoutBounds(view, new Rectangle(position.X, position.Y, AutoSize, AutoSize)); Add(view); }
        }
    }

    public partial class TemplatedView : Layout { }

    [ContentProperty("Content")]
    public partial class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => { var cv = (ContentView)b; cv.RemoveChild(o as Element); cv.AddChild(n as Element); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public partial class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
        internal override Thickness CreateDefaultPadding() => new Thickness(20);
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    [ContentProperty("Content")]
    public partial class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => { var sv = (ScrollView)b; sv.RemoveChild(o as Element); sv.AddChild(n as Element); });
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public double ScrollX { get; private set; }
        public double ScrollY { get; private set; }
        public event EventHandler<ScrolledEventArgs> Scrolled;

        /// <summary>
        /// Unlike Xamarin.Forms, where the platform performs the scroll and then updates ScrollX
        /// and ScrollY and raises Scrolled, this stub stores x and y at once and raises Scrolled
        /// synchronously. It also ignores animated and returns a task that is already complete.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated) { ScrollX = x; ScrollY = y; Scrolled?.Invoke(this, new ScrolledEventArgs(x, y)); return Task.CompletedTask; }
        /// <summary>
        /// This overload does not scroll in this stub. It ignores element and position, and
        /// Scrolled reports the unchanged ScrollX and ScrollY, whereas Xamarin.Forms scrolls so
        /// that the element comes into view.
        /// </summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) { Scrolled?.Invoke(this, new ScrolledEventArgs(ScrollX, ScrollY)); return Task.CompletedTask; }
    }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y) { ScrollX = x; ScrollY = y; }
        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    public static partial class CompressedLayout
    {
        public static readonly BindableProperty IsHeadlessProperty = BindableProperty.CreateAttached("IsHeadless", typeof(bool), typeof(CompressedLayout), false);
        public static bool GetIsHeadless(BindableObject bindable) => (bool)bindable.GetValue(IsHeadlessProperty);
        public static void SetIsHeadless(BindableObject bindable, bool value) => bindable.SetValue(IsHeadlessProperty, value);
    }
}

/*
 * A CollectionView whose column count is a bindable int, defaulting to 2 and two-way bound.
 * Whenever that value changes, the control swaps its ItemsLayout for a new vertical
 * GridItemsLayout with that many columns.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
   public class CustomCollectionView : CollectionView
    {
        /// <summary>
        /// The property-changed hook does not fire for the default value, so the first grid is
        /// built here from the current value, which is 2 unless already set.
        /// </summary>
        public CustomCollectionView()
        {
            ColunasLayout = ColunasLayout;
            this.ItemsLayout = new GridItemsLayout(ColunasLayout, ItemsLayoutOrientation.Vertical);

        }

        public int ColunasLayout
        {
            get => (int)GetValue(ColunasLayoutProperty);
            set
            {
                if (ColunasLayout == value) return;
                SetValue(ColunasLayoutProperty, value);
                OnPropertyChanged(nameof(ColunasLayout));
            }
        }

        public static readonly BindableProperty ColunasLayoutProperty = BindableProperty.Create(nameof(ColunasLayout), typeof(int), typeof(CustomCollectionView), defaultValue: 2, defaultBindingMode: BindingMode.TwoWay);

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Matching the registered name catches changes made through bindings as well as
            // through the setter.
            if (propertyName == ColunasLayoutProperty.PropertyName)
            {
                ColunasLayout = ColunasLayout;
                this.ItemsLayout = new GridItemsLayout(ColunasLayout, ItemsLayoutOrientation.Vertical);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs args)
        {
            base.OnSelectionChanged(args); 
        }
    }
}

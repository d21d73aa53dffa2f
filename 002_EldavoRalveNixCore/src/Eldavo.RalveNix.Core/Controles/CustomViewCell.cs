/*
 * A ViewCell with one two-way bindable flag, off by default. Nothing shown here reads it, so its
 * effect depends on whatever binds to it.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
    public class CustomViewCell : ViewCell
    {
        public bool RealçarItensSelecionados
        {
            get => (bool)GetValue(RealçarItensSelecionadosProperty);
            set
            {
                // Returns early when the value is unchanged, so no change notification is raised.
                if (RealçarItensSelecionados == value) return;
                SetValue(RealçarItensSelecionadosProperty, value);
                OnPropertyChanged(nameof(RealçarItensSelecionados));
            }
        }
        public static readonly BindableProperty RealçarItensSelecionadosProperty = BindableProperty.Create(nameof(RealçarItensSelecionados), typeof(bool), typeof(CustomViewCell), defaultValue: false, defaultBindingMode: BindingMode.TwoWay);
    }
}

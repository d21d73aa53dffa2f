/*
 * Binds the page's installment, payment-method, payment-date and received-amount controls to a
 * RecebidoViewModel by property name, doing so whenever the binding context changes to that type.
 */
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DadosRecebimentoPage : Xamarin.Forms.ContentPage
    {
        public DadosRecebimentoPage()
        {
            InitializeComponent();

            // Any other binding context leaves the controls' existing bindings in place.
            BindingContextChanged += (sender, args) =>
            {
                if (BindingContext is RecebidoViewModel vm)
                {
                    _parcela.SetBinding(Xamarin.Forms.Entry.TextProperty , nameof(vm.NúmeroParcela));
                    _formaPagamento.SetBinding(Xamarin.Forms.Picker.SelectedItemProperty, nameof(vm.FormaDePagamento));
                    _dataDePagamento.SetBinding(Xamarin.Forms.DatePicker.DateProperty , nameof(vm.DataRecebido));
                    // The "C" format shows the amount as currency in the current culture, so 12.5
                    // reads "$12.50" under en-US.
                    _valorRecebido.SetBinding(Xamarin.Forms.Label.TextProperty , nameof(vm.ValorRecebido) , stringFormat : "{0:C}");
                }
            };
        }
    }
}

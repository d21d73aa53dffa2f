/*
 * Clears the selection in listaProdutos whenever this page appears.
 */
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class MinhaMaletaPage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Coming back to the page therefore shows no items still selected.
            listaProdutos.SelectedItems.Clear();
        }
    }
}

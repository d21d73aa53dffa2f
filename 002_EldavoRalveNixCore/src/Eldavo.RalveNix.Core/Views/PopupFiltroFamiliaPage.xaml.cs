/*
 * Popup page whose filter list toggles a family filter's selected flag on each tap, listening to
 * the list only while the page is shown.
 */
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupFiltroFamiliaPage : Rg.Plugins.Popup.Pages.PopupPage
    {
		public PopupFiltroFamiliaPage ()
		{
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing, so repeated showings don't stack
            // duplicate handlers.
            ListaDeFiltros.ItemSelected += ListaDeFiltros_ItemSelected;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ListaDeFiltros.ItemSelected -= ListaDeFiltros_ItemSelected;
        }

        private void ListaDeFiltros_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var vm = e.SelectedItem as FiltroFamíliaViewModel;

            if (vm != null)
            {
                vm.EstáSelecionado = !vm.EstáSelecionado;
                // Clearing the selection lets the same row toggle again, and the null-selection
                // event this raises is skipped by the check above.
                ListaDeFiltros.SelectedItem = null;
            }
        }
    }
}

/*
 * Turns taps on the filter list into toggles of each filter's selection flag, and handles them
 * only while the page is shown.
 */
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class PopupFiltroMaisFiltrosPage
    {
        public PopupFiltroMaisFiltrosPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            listaDeFiltros.ItemSelected += ListaDeFiltros_ItemSelected;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            listaDeFiltros.ItemSelected -= ListaDeFiltros_ItemSelected;
        }

        private void ListaDeFiltros_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is FiltroMaisFiltrosViewModel filtro)
            {
                filtro.EstáSelecionado = !filtro.EstáSelecionado;
                // Clearing the selection lets the same row toggle again on the next tap; the
                // resulting null event fails the type check above and is ignored.
                listaDeFiltros.SelectedItem = null;
            }
        }
    }
}

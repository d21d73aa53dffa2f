/*
 * A popup lists collection filters, and tapping a row flips that filter's selected flag instead of
 * leaving the row highlighted; the tap handler is attached only while the page is showing.
 */
using Rg.Plugins.Popup.Pages;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupFiltroColecaoPage : PopupPage
    {
        public PopupFiltroColecaoPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing so repeated showings never stack duplicate
            // handlers.
            this.listaDeColecoes.ItemSelected += listaDeColecoes_ItemSelected; 
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.listaDeColecoes.ItemSelected -= listaDeColecoes_ItemSelected;
        }

        private void listaDeColecoes_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if ((e.SelectedItem as FiltroColeçãoViewModel) is FiltroColeçãoViewModel coleção)
            {
                coleção.EstáSelecionado = !coleção.EstáSelecionado;
                // Clearing the selection lets the same row be tapped again to toggle it back; a
                // null selection fails the type test above.
                this.listaDeColecoes.SelectedItem = null;
            }
        }
    }
}

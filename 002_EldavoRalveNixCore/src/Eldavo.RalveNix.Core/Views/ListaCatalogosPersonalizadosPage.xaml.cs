/*
 * Code-behind for a Xamarin.Forms page that builds its XAML controls, then binds the search bar's
 * command and text by name to whatever binding context the page receives.
 */
using Prism.Events;
using Prism.Navigation.Xaml;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ListaCatálogosPersonalizadosPage : ContentPage
    {
        public ListaCatálogosPersonalizadosPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because campoBusca only exists once the XAML has
            // loaded.
            ConfigurarBindings();
        }

        private void ConfigurarBindings()
        {
            campoBusca.SetBinding(SearchBar.SearchCommandProperty, nameof(ListaCatálogosPersonalizadosPageViewModel.BuscarCatalogosCommand));
            // Two-way, so text the user types is written back to the view model.
            campoBusca.SetBinding(SearchBar.TextProperty, nameof(ListaCatálogosPersonalizadosPageViewModel.TextoDaBusca), BindingMode.TwoWay);
        }
    }
}

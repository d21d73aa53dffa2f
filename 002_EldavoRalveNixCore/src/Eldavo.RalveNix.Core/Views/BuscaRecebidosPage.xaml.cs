/*
 * Xamarin.Forms page built from compiled XAML that moves keyboard focus to the campoBusca field
 * each time the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuscaRecebidosPage : ContentPage
    {
        public BuscaRecebidosPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The null-conditional skips the focus call when campoBusca is null.
            campoBusca?.Focus();
        }
    }
}

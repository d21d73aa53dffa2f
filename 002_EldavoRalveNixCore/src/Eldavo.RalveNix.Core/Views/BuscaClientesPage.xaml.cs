/*
 * A Xamarin.Forms page that builds its layout from XAML and puts keyboard focus on campoBusca
 * every time it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class BuscaClientesPage : ContentPage
    {
        public BuscaClientesPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The null-conditional call skips focusing when campoBusca is null.
            campoBusca?.Focus();
        }
    }
}

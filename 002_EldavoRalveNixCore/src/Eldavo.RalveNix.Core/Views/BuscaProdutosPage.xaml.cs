/*
 * Page that builds its layout and puts keyboard focus on campoBusca every time it appears.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class BuscaProdutosPage : ContentPage
    {
        public BuscaProdutosPage()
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

/*
 * Code-behind for a Xamarin.Forms page whose whole layout comes from its paired XAML markup.
 */
using Prism.Navigation.Xaml;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Eldavo.RalveNix.Core.Views
{
    public partial class ListarGruposAlteracaoDePreco : ContentPage
    {
        public ListarGruposAlteracaoDePreco()
        {
            // Builds the controls declared in the XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}

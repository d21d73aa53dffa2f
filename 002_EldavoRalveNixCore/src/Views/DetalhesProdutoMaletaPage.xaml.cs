using Eldavo.RalveNix.Core.Controles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalhesProdutoMaletaPage : ContentPage
    {

        public DetalhesProdutoMaletaPage()
        {
            InitializeComponent();
        }
    }
}

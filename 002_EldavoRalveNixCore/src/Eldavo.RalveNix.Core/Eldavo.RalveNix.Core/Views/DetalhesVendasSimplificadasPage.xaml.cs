using Rg.Plugins.Popup.Services;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalhesVendasSimplificadasPage : ContentPage
    {
        public DetalhesVendasSimplificadasPage()
        {
            InitializeComponent();
            BindableLayout.SetItemTemplate(listaProdutos, new DataTemplate(CriarItemVendaProduto));
        }
    }
}

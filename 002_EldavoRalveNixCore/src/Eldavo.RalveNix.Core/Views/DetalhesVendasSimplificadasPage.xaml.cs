/*
 * Sets up a page whose product list rows come from a template built in code; before each row is
 * built, it makes sure a product-to-image-URL converter exists in the page or application
 * resources.
 */
using Prism.Ioc;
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
            // The factory runs once per row, so the check repeats each time but adds the converter
            // only once.
            BindableLayout.SetItemTemplate(listaProdutos, new DataTemplate(() =>
            {
                GarantirConversorDeImagem();
                return CriarItemVendaProduto();
            }));
        }

        // The product photo converter needs the image service: made from the container the first time a row is built.
        private void GarantirConversorDeImagem()
        {
            // Checking the application resources too means a shared converter is reused rather
            // than shadowed; a null Application.Current counts as not having the converter.
            if (!Resources.ContainsKey("produtoParaImagemUrlConverter") && !(Application.Current?.Resources.ContainsKey("produtoParaImagemUrlConverter") ?? false))
                Resources.Add("produtoParaImagemUrlConverter", new Eldavo.RalveNix.Core.Converters.VendaProdutoParaImagemUrlConverter(
                    Prism.DryIoc.PrismContainerExtension.Current.Resolve<Eldavo.RalveNix.Core.Utils.IGeradorDeImagensDoProduto>()));
        }
    }
}

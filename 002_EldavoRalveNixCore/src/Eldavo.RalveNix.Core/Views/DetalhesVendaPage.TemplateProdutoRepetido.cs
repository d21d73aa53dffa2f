/*
 * Builds the per-product row template for the sale details page: a DataTemplate whose factory
 * creates four labels bound to a sale product's title, code, quantity and value, stacked
 * vertically.
 */
namespace Eldavo.RalveNix.Core.Views
{
    using Eldavo.RalveNix.Core.Models;
    using Xamarin.Forms;

    public partial class DetalhesVendaPage : ContentPage
    {
        /// <summary>
        /// Cria o modelo de exibição de cada produto da venda.
        /// </summary>
        private static DataTemplate CriarModeloProduto()
        {
            // The factory runs for each displayed item, so every row gets its own labels, which
            // bind to that item as their BindingContext.
            return new DataTemplate(() =>
            {
                var título = new Label();
                // nameof keeps binding paths in step with renamed VendaProduto properties.
                título.SetBinding(Label.TextProperty, nameof(VendaProduto.TítuloProduto));

                var código = new Label();
                código.SetBinding(Label.TextProperty, nameof(VendaProduto.CódigoProduto));

                var quantidade = new Label();
                quantidade.SetBinding(Label.TextProperty, nameof(VendaProduto.Quantidade));

                var valor = new Label();
                valor.SetBinding(Label.TextProperty, nameof(VendaProduto.ValorProduto));

                var linha = new StackLayout();
                // The order of insertion sets the top-to-bottom display order.
                linha.Children.Add(título);
                linha.Children.Add(código);
                linha.Children.Add(quantidade);
                linha.Children.Add(valor);

                return linha;
            });
        }
    }
}

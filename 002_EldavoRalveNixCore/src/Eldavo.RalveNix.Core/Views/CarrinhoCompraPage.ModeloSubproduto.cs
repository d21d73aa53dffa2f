/*
 * Builds the row template for subproducts in the shopping cart. Each row stacks an image, code,
 * stock, size and three price labels over a horizontal strip of decrement, increment, quantity
 * entry and remove controls. Display bindings resolve against the row's own item. The three
 * buttons take their commands from the page's BindingContext and receive the row item as their
 * parameter.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Prism.Commands;
using Prism.Navigation;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class CarrinhoCompraPage : ContentPage
    {
        private DataTemplate CriarModeloSubproduto()
        {
            // The factory runs for each row the list realizes, so every row gets its own controls
            // and bindings and no control is shared between rows.
            return new DataTemplate(() =>
            {
                var imagem = new CachedImage { Aspect = Aspect.AspectFit };
                imagem.SetBinding(CachedImage.SourceProperty, "ImagemPrincipal");

                var codigo = new Label();
                codigo.SetBinding(Label.TextProperty, "CódigoCompletoProduto");

                var estoque = new Label();
                estoque.SetBinding(Label.TextProperty, "Estoque.QuantidadePeçasEstoque");

                var tamanho = new Label();
                tamanho.SetBinding(Label.TextProperty, "Tamanho");

                // The struck-through original price and the promotional price both follow
                // Carrinho.ÉPromoção, and the plain price follows Carrinho.NãoÉPromoção. A row
                // therefore shows either the pair or the single price, as long as those two flags
                // stay opposite.
                var precoOriginal = new Label { TextDecorations = TextDecorations.Strikethrough };
                precoOriginal.SetBinding(IsVisibleProperty, "Carrinho.ÉPromoção");
                precoOriginal.SetBinding(Label.TextProperty, "Carrinho.PreçoUnitário");

                var precoPromocao = new Label();
                precoPromocao.SetBinding(IsVisibleProperty, "Carrinho.ÉPromoção");
                precoPromocao.SetBinding(Label.TextProperty, "Carrinho.PreçoPromoção");

                var precoUnitario = new Label();
                precoUnitario.SetBinding(IsVisibleProperty, "Carrinho.NãoÉPromoção");
                precoUnitario.SetBinding(Label.TextProperty, "Carrinho.PreçoUnitário");

                var diminuir = new Button { Text = "-" };
                // The binding source is the page, not the row item, so the path goes through the
                // page's BindingContext to reach the command. The row's own context does not hold
                // it.
                diminuir.SetBinding(Button.CommandProperty, new Binding("BindingContext.DiminuirProdutoDoCarrinhoCommand", source: this));
                // A path of "." passes the whole row item to the command, so the command knows
                // which cart line to change.
                diminuir.SetBinding(Button.CommandParameterProperty, ".");

                var aumentar = new Button { Text = "+" };
                aumentar.SetBinding(Button.CommandProperty, new Binding("BindingContext.AumentarProdutoDoCarrinhoCommand", source: this));
                aumentar.SetBinding(Button.CommandParameterProperty, ".");

                var quantidade = new Entry { Keyboard = Keyboard.Numeric };
                // Entry.Text binds two-way by default, so typed digits are written back to
                // Carrinho.Quantidade as well as shown.
                quantidade.SetBinding(Entry.TextProperty, "Carrinho.Quantidade");

                var remover = new Button { Text = "X" };
                remover.SetBinding(Button.CommandProperty, new Binding("BindingContext.RemoverProdutoDoCarrinhoCommand", source: this));
                remover.SetBinding(Button.CommandParameterProperty, ".");

                return new StackLayout
                {
                    Children =
                    {
                        imagem,
                        codigo,
                        estoque,
                        tamanho,
                        precoOriginal,
                        precoPromocao,
                        precoUnitario,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { diminuir, aumentar, quantidade, remover }
                        }
                    }
                };
            });
        }
    }
}

/*
 * Builds a data template that creates a product-type filter control per item and binds its
 * selection command to the catalog view's binding context.
 */
using Xamarin.Forms;
using System.Windows.Input;

namespace Eldavo.RalveNix.Core.Controles
{
    public partial class ListaDeProdutosControle : ContentView
    {
        private DataTemplate CriarTemplateFiltroTipoProduto()
        {
            return new DataTemplate(() =>
            {
                var controle = new FiltroTipoProdutoControle();
                // Using catalogoView as the binding source resolves the command from that view,
                // not from the item each control is bound to.
                controle.SetBinding(FiltroTipoProdutoControle.FiltroSelecionadoCommandProperty,
                    new Binding("BindingContext.FiltroTipoProdutoSelecionadoCommand", source: catalogoView));
                return controle;
            });
        }
    }
}

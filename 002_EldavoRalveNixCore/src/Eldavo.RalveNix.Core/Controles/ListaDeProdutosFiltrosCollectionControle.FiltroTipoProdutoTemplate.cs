/*
 * Builds an item template that gives each item a new FiltroTipoProdutoControle whose selection
 * command comes from the element named "catalogoView", not from the item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    public partial class ListaDeProdutosFiltrosCollectionControle : ContentView
    {
        private DataTemplate CriarFiltroTipoProdutoTemplate()
        {
            return new DataTemplate(() =>
            {
                var filtro = new FiltroTipoProdutoControle();
                // The path starts at BindingContext, so the command is read from that element's
                // context object; the name lookup runs again each time an item is created.
                filtro.SetBinding(
                    FiltroTipoProdutoControle.FiltroSelecionadoCommandProperty,
                    new Binding("BindingContext.FiltroTipoProdutoSelecionadoCommand",
                        source: this.FindByName<Element>("catalogoView")));
                return filtro;
            });
        }
    }
}

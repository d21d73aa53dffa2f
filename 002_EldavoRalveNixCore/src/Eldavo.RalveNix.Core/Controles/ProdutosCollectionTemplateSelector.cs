/*
 * Uses ListaProdutos when the container is a CustomCollectionView with ColunasLayout exactly 1,
 * and GridProdutos for any other column count or container.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
    public class ProdutosCollectionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ListaProdutos { get; set; }
        public DataTemplate GridProdutos { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return container is CustomCollectionView coleção && coleção.ColunasLayout == 1 ? ListaProdutos : GridProdutos;
        }
    }
}

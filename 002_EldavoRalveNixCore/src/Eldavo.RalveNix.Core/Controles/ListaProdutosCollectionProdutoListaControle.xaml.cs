/*
 * A Grid-based product row view; the constructor just builds the children declared in its compiled
 * XAML and adds no behaviour of its own.
 */
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaProdutosCollectionProdutoListaControle : Grid
    {
        /// <summary>
        /// Any code added here that reads named XAML elements must come after InitializeComponent.
        /// </summary>
        public ListaProdutosCollectionProdutoListaControle()
        {
            InitializeComponent();
        }
    }
}

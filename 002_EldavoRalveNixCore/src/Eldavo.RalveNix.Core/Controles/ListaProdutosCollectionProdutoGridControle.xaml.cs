/*
 * A StackLayout-based product item view whose constructor only loads its compiled XAML layout,
 * with no code-behind logic of its own.
 */
using Eldavo.RalveNix.Core.Services;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaProdutosCollectionProdutoGridControle : StackLayout
    {
        /// <summary>
        /// Named children declared in the XAML exist only after InitializeComponent runs.
        /// </summary>
        public ListaProdutosCollectionProdutoGridControle()
        {
            InitializeComponent();
        }
    }
}

/*
 * A Grid-based product item view whose constructor only builds the layout declared in its compiled
 * XAML.
 */
using Eldavo.RalveNix.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaProdutosCollectionProdutoControle : Grid
    {
        /// <summary>
        /// All structure comes from the XAML, so the constructor holds no logic beyond loading it.
        /// </summary>
        public ListaProdutosCollectionProdutoControle()
        {
            InitializeComponent();
        }
    }
}

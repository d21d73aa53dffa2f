/*
 * Constructs the page by loading its XAML layout, then running its template setup.
 */
using Eldavo.RalveNix.Core.Controles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesProdutoMaletaPage : ContentPage
    {

        public DetalhesProdutoMaletaPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the XAML-created elements already exist.
            ConfigurarTemplates();
        }
    }
}

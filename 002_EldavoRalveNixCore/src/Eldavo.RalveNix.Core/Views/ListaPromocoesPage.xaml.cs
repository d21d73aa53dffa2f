/*
 * Xamarin.Forms page code-behind whose layout comes from XAML compiled at build time.
 */
using Rg.Plugins.Popup.Extensions;
using Eldavo.RalveNix.Core.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaPromocoesPage : ContentPage
    {
        public ListaPromocoesPage()
        {
            // Builds the XAML-defined layout; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}

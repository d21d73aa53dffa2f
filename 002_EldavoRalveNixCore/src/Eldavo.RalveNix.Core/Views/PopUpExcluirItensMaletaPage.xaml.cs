/*
 * Popup page whose layout comes from XAML compiled at build time; the code adds no behavior of its
 * own.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpExcluirItensMaletaPage : PopupPage
    {
        public PopUpExcluirItensMaletaPage()
        {
            // Builds the controls from the paired XAML, so named elements stay null until this
            // call runs.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a Rg.Plugins.Popup page whose layout is defined in its compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupSeleçãoCatálogosPersonalizadosPage : PopupPage
    {
        public PopupSeleçãoCatálogosPersonalizadosPage()
        {
            // Builds the XAML-defined controls, which must exist before any code accesses them.
            InitializeComponent();
        }
    }
}

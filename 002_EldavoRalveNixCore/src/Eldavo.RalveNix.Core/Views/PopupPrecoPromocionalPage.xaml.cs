/*
 * Code-behind for a popup page built on Rg.Plugins.Popup; its constructor only loads the compiled
 * XAML layout.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupPrecoPromocionalPage : PopupPage
    {
        public PopupPrecoPromocionalPage()
        {
            // Builds the XAML-defined elements, so any code added here must come after this call.
            InitializeComponent();
        }
    }
}

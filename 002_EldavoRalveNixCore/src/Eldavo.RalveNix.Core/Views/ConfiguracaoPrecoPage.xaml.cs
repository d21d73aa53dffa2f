/*
 * Code-behind for a content page whose layout comes entirely from its compiled XAML; the
 * constructor only loads that markup.
 */
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfiguracaoPrecoPage : ContentPage
    {
        public ConfiguracaoPrecoPage()
        {
            // Builds the controls declared in the XAML, so named elements stay null until this
            // call returns.
            InitializeComponent();
        }
    }
}

/*
 * Builds the sales page by loading its compiled XAML layout when the page is constructed.
 */
using Prism.Mvvm;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MinhaMaletaVendaPage : ContentPage
    {
        public MinhaMaletaVendaPage()
        {
            // Controls declared in the XAML exist only after this call, so constructor code that
            // uses them must come after it.
            InitializeComponent();
        }
    }
}

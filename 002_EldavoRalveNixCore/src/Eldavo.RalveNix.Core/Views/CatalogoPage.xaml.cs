/*
 * Backs a XAML page compiled at build time; its constructor only loads that markup.
 */
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.CommunityToolkit.Effects.TouchEffect;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogoPage : ContentPage
    {
        public CatalogoPage()
        {
            // Named XAML elements exist only after this call.
            InitializeComponent();
        }
    }
}

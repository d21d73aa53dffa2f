/*
 * Code-behind for a XAML-defined page whose constructor only loads the markup.
 */
using PanCardView;
using PanCardView.Controls;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class PublicidadePage : ContentPage
    {
        public PublicidadePage()
        {
            // Builds the controls declared in the page's XAML; without it the page stays empty.
            InitializeComponent();
        }
    }
}

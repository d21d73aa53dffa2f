/*
 * Xamarin.Forms page whose constructor only builds its XAML-declared layout.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class MenuConfiguracaoPage : ContentPage
    {
        public MenuConfiguracaoPage()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}

/*
 * Xamarin.Forms content page whose constructor only builds the layout declared in its paired XAML.
 */
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class TelaInicialPage : ContentPage
    {
        public TelaInicialPage()
        {
            // Without this call the page shows none of the XAML-declared content.
            InitializeComponent();
        }
    }
}

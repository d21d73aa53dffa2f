/*
 * Constructs the page and loads its layout, which is compiled from XAML at build time.
 */
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalhesCompraPage : ContentPage
    {
        public DetalhesCompraPage()
        {
            // Generated from the XAML; skipping it leaves the page's named controls unset.
            InitializeComponent();
        }
    }
}

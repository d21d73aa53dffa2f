/*
 * Popup page built from compiled XAML; the code only loads that markup and keeps the base
 * disappearing behaviour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopupFiltroEstoquesPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PopupFiltroEstoquesPage ()
		{
            // Creates the controls declared in the XAML, so they exist before anything uses them.
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}

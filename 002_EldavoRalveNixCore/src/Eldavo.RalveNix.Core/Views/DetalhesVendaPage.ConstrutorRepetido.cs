/*
 * Gives this partial page a parameterless constructor that does nothing but build its
 * XAML-declared layout.
 */
namespace Eldavo.RalveNix.Core.Views
{
    using Prism.Common;
    using Rg.Plugins.Popup.Extensions;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamanimation;
    using Eldavo.RalveNix.Core.ViewModels;

    public partial class DetalhesVendaPage : ContentPage
    {
        public DetalhesVendaPage()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
	}
}

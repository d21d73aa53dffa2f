/*
 * Code-behind for a XAML-compiled content page whose constructor only builds the controls declared
 * in its XAML.
 */
using Eldavo.RalveNix.Core.Behaviors;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MensagemPage : ContentPage
	{
		public MensagemPage()
		{
			// Named XAML elements stay null until this call creates them.
			InitializeComponent();
		}
	}
}

/*
 * A Xamarin.Forms page whose only behavior is loading its XAML layout.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
	public partial class ConfiguracaoInternetCelularPage : ContentPage
	{
		public ConfiguracaoInternetCelularPage()
		{
			// Builds the controls declared in the paired XAML file.
			InitializeComponent();
		}
	}
}

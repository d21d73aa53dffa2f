/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SincronicacaoPage : ContentPage
	{
		public SincronicacaoPage()
		{
			// Builds the controls declared in the page's XAML.
			InitializeComponent();
		}
	}
}

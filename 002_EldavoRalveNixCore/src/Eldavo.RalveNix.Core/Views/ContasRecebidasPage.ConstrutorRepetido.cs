/*
 * Marks the page for compiled XAML and gives it a parameterless constructor that builds its
 * contents through InitializeComponent.
 */
using Eldavo.RalveNix.Core.BindingModels;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContasRecebidasPage : ContentPage
	{
		public ContasRecebidasPage()
		{
			InitializeComponent();
		}
	}
}

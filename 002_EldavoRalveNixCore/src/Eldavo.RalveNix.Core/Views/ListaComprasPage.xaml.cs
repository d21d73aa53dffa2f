/*
 * Code-behind for a Xamarin.Forms page whose layout is declared in compiled XAML.
 */
using MvvmHelpers;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaComprasPage : ContentPage
	{
        public ListaComprasPage ()
		{
			// Builds the controls declared in XAML; without this call the page stays empty.
			InitializeComponent ();
        }
    }
}

/*
 * Builds the simplified sales details page from its compiled XAML and binds it to a view model
 * taken from the app-wide locator.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Consts;
using Eldavo.RalveNix.Core.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetalhesVendasSimplificadasPage : ContentPage
	{

        public DetalhesVendasSimplificadasPage()
		{
			InitializeComponent();

			// Set after InitializeComponent, so the bindings declared in the XAML resolve against
			// this view model.
			BindingContext = App.ViewModelLocator.DetalhesVendasSimplificadas;

        }

		private void contactsCollectionView_RemainingItemsThresholdReached(object sender, EventArgs e)
		{

		}
    }
}

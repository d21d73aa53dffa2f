/*
 * Xamarin.Forms page code-behind that only loads the layout declared in its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Eldavo.RalveNix.Core.ViewModels;
using MvvmHelpers;
using Eldavo.RalveNix.Core.Models;
using Prism.Behaviors;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ListaClientesPage : ContentPage
    {
        public ListaClientesPage() 
        {
            // Builds the XAML-declared controls; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}

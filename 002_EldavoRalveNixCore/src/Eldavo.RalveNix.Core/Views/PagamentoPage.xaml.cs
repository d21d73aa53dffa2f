/*
 * Code-behind for a Xamarin.Forms page whose layout comes from its XAML; it adds no behavior
 * beyond building that layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using Xamarin.Forms.PancakeView;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class PagamentoPage : ContentPage
    {
		public PagamentoPage()
		{
			// Builds the controls declared in the XAML, so named elements stay null until this
			// runs.
			InitializeComponent();
		}
    }
}

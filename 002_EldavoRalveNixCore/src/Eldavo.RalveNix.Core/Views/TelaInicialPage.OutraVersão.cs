/*
 * Sets up the start page: after building the XAML layout, it gives two image controls the same SVG
 * icon, loaded through CoreUtil.RetornaRecursoEmbutido from the page's own assembly.
 */
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class TelaInicialPage : ContentPage
    {
        public TelaInicialPage()
        {
			// Must run first, because it creates checkImage3 and checkImage4; before this call
			// both fields are null.
			this.InitializeComponent();

            checkImage3.Source = new FFImageLoading.Svg.Forms.SvgImageSource()
            {
                Source = CoreUtil.RetornaRecursoEmbutido(Eldavo.RalveNix.Core.Models.Constants.DEFAULT_SEAL_SVG_ICON, this.GetType().Assembly)
            };
            checkImage4.Source = new FFImageLoading.Svg.Forms.SvgImageSource()
            {
                Source = CoreUtil.RetornaRecursoEmbutido(Eldavo.RalveNix.Core.Models.Constants.DEFAULT_SEAL_SVG_ICON, this.GetType().Assembly)
            };
        }
    }
}

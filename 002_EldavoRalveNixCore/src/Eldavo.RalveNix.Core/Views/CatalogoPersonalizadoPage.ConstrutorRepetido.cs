/*
 * Gives this Xamarin.Forms page a parameterless constructor that builds its XAML-defined layout.
 */
using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class CatalogoPersonalizadoPage : ContentPage
    {
        public CatalogoPersonalizadoPage()
        {
            // Controls named in the XAML stay null until this runs.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a Xamarin.Forms page whose layout is declared in Views/TelaInicialPage.xaml.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlFilePath("Views/TelaInicialPage.xaml")]
    public partial class TelaInicialPage : ContentPage
    {
        /// <summary>
        /// InitializeComponent builds the controls from the XAML; without it the page stays empty.
        /// </summary>
        public TelaInicialPage() => InitializeComponent();
    }
}

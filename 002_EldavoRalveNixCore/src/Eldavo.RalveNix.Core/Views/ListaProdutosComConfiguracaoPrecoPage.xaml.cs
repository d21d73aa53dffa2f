/*
 * Xamarin.Forms page whose layout comes from its paired XAML.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ListaProdutosComConfiguraçãoPreçoPage : ContentPage
    {
        public ListaProdutosComConfiguraçãoPreçoPage()
        {
            // Builds the XAML-declared controls; they are null before this runs.
            InitializeComponent();
        }
    }
}

using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    /// <summary>
    /// Tela de cadastro detalhado de cliente
    /// </summary>
    public partial class DetalhesClientePage : ContentPage
    {

        public DetalhesClientePage()
        {
            // Loads the XAML layout; named controls are null until this runs.
            InitializeComponent();
        }
    }
}

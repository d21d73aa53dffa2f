/*
 * A Xamarin.Forms page whose layout comes from its paired XAML file.
 */
namespace Eldavo.RalveNix.Core.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class ConfiguracaoPrecoPageTodoAplicativo : ContentPage {

        public ConfiguracaoPrecoPageTodoAplicativo() {
            // Builds the controls declared in the XAML, which are unset until this runs.
            this.InitializeComponent();
        }
    }
}

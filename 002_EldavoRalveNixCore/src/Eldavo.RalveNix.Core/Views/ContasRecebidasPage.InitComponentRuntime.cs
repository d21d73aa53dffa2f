/*
 * Loads the page's XAML at runtime, then fills the TotalContas field by finding the label by name
 * in the loaded tree.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views {
    public partial class ContasRecebidasPage : ContentPage {
        private Label TotalContas;

        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Eldavo.RalveNix.Core.Views.ContasRecebidasPage));
            // This lookup must follow LoadFromXaml, because the named label exists only after the
            // XAML tree is built.
            TotalContas = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)this, "TotalContas");
        }
    }
}

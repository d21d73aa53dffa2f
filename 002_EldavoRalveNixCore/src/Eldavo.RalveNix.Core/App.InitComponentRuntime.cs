/*
 * Applies the XAML declared for the App type to this application instance at runtime.
 */
namespace Eldavo.RalveNix.Core
{
    public partial class App : Prism.DryIoc.PrismApplication
    {
        private void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(App));
        }
    }
}

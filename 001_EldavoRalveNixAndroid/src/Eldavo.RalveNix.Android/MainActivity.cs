/*
 * Android's launcher activity: it initializes the popup plugin, Xamarin.Forms and the background
 * aggregator with this activity, then loads the shared App with the Android initializer. The back
 * button goes to the popup plugin first.
 */
using Android.App;
using Android.OS;
using Matcha.BackgroundService;
using Eldavo.RalveNix.Core;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Eldavo.RalveNix.Droid
{
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Rg.Plugins.Popup.Popup.Init(this);
            Forms.Init(this, savedInstanceState);
            BackgroundAggregator.Init(this);

            LoadApplication(new App(new AndroidInitializer()));
        }

        public override void OnBackPressed() => Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
    }
}

/*
 * A ListView that recycles its cells on iOS and keeps one cell per item on every other platform.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
   public class CustomListView : ListView
    {
        public CustomListView() : base(Device.RuntimePlatform == "iOS" ? ListViewCachingStrategy.RecycleElement : ListViewCachingStrategy.RetainElement)
        {
        }

    }
}

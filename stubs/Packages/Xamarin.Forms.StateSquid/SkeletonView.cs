// Stand-in for Xamarin.Forms.StateSquid (not served here): SkeletonView, the grey placeholder box shown while data loads.
using Xamarin.Forms;

namespace Xamarin.Forms.StateSquid
{
    public class SkeletonView : BoxView { }
}

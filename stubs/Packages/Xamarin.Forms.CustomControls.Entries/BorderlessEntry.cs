// Stand-in for Xamarin.Forms.CustomControls.Entries (not served here): BorderlessEntry, an Entry drawn without its underline.
using Xamarin.Forms;

namespace Xamarin.Forms.CustomControls.Entries
{
    public class BorderlessEntry : Entry { }
}

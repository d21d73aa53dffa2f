/*
 * A ScrollView subclass that adds nothing; its constructor is empty.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
   public class CustomScrollView : ScrollView
    {
        public CustomScrollView()
        {

        }
    }
}

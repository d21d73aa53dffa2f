/*
 * Empty view model with only a parameterless constructor; it holds no state.
 */
using Prism.Ioc;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class MenuPageViewModel
    {

        public MenuPageViewModel()
        {

        }

    }
}

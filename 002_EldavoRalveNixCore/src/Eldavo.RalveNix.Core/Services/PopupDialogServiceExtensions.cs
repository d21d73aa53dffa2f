/*
 * Extends the Prism container registry to use popup dialogs. It registers the popup plugin's
 * shared PopupNavigation instance only if no IPopupNavigation is registered yet. It then maps
 * IDialogService to a singleton PopupDialogService and returns the registry so calls can be
 * chained.
 */
using Prism.Ioc;
using Prism.Services.Dialogs;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;

namespace Eldavo.RalveNix.Core.Services
{
    public static class PopupDialogServiceExtensions
    {
        public static IContainerRegistry RegisterPopupDialogService(this IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterPopupNavigation();
            return containerRegistry.RegisterSingleton<IDialogService, PopupDialogService>();
        }

        private static void RegisterPopupNavigation(this IContainerRegistry containerRegistry)
        {
            if (!containerRegistry.IsRegistered<IPopupNavigation>())
            {
                containerRegistry.RegisterInstance<IPopupNavigation>(PopupNavigation.Instance);
            }
        }
    }
}

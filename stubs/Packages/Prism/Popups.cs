// Stand-in for Prism.Plugin.Popups (not served here): PopupPages navigated by name go onto Rg.Plugins.Popup's
// popup stack, GoBackAsync closes the top popup, ClearPopupStackAsync closes them all, dialogs show as popups.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services.Dialogs;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Plugin.Popups
{
    public static class PopupRegistrationExtensions
    {
        static IPopupNavigation _hooked;

        public static IContainerRegistry RegisterPopupNavigationService(this IContainerRegistry containerRegistry)
        {
            if (!containerRegistry.IsRegistered<IPopupNavigation>())
                containerRegistry.RegisterInstance<IPopupNavigation>(PopupNavigation.Instance);
            containerRegistry.Register<INavigationService, PopupPageNavigationService>();
            PageUtilities.PopupStack = () => PopupNavigation.Instance.PopupStack;
            if (_hooked != PopupNavigation.Instance)
            {
                _hooked = PopupNavigation.Instance;
                _hooked.Popped += PopupPageNavigationService.OnPopupPopped;
            }
            return containerRegistry;
        }
    }

    public class PopupPageNavigationService : PageNavigationService
    {
        readonly IPopupNavigation _popups;

        public PopupPageNavigationService(IContainerProvider container, IPopupNavigation popupNavigation) : base(container)
        {
            _popups = popupNavigation;
        }

        protected override Task DoPushAsync(Page current, Page page, bool? useModalNavigation, bool animated)
        {
            if (page is PopupPage popup)
                return _popups.PushAsync(popup, animated);
            if (current is PopupPage)
                current = PageUtilities.TopPage(false) ?? throw new NavigationException("There is no page under the popups to navigate from.");
            return base.DoPushAsync(current, page, useModalNavigation, animated);
        }

        protected override async Task GoBackCoreAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var stack = _popups.PopupStack;
            if (stack.Count == 0)
            {
                await base.GoBackCoreAsync(parameters, useModalNavigation, animated);
                return;
            }
            var top = stack[stack.Count - 1];
            await _popups.RemovePageAsync(top, animated);
            PageUtilities.OnNavigatedFrom(top, parameters);
            PageUtilities.OnNavigatedTo(PageUtilities.TopPage(true), parameters);
            PageUtilities.DestroyPage(top);
        }

        protected override List<Page> CurrentOverlays() => _popups.PopupStack.Cast<Page>().ToList();

        protected override async Task RemoveOverlaysAsync(List<Page> overlays)
        {
            foreach (var popup in overlays.OfType<PopupPage>().Reverse())
                if (_popups.PopupStack.Contains(popup))
                    await _popups.RemovePageAsync(popup, false);
        }

        public async Task<INavigationResult> ClearPopupStackAsync(INavigationParameters parameters, bool animated)
        {
            ServiceNavigating++;
            try
            {
                parameters ??= new NavigationParameters();
                var popups = _popups.PopupStack.Reverse().ToList();
                foreach (var popup in popups)
                {
                    await _popups.RemovePageAsync(popup, animated);
                    PageUtilities.OnNavigatedFrom(popup, parameters);
                    PageUtilities.DestroyPage(popup);
                }
                if (popups.Count > 0)
                    PageUtilities.OnNavigatedTo(PageUtilities.TopPage(true), parameters);
                return new NavigationResult { Success = true };
            }
            catch (System.Exception e)
            {
                return Failed(e);
            }
            finally { ServiceNavigating--; }
        }

        // A popup closed by the back button (or straight through IPopupNavigation) still gets its lifecycle calls.
        internal static void OnPopupPopped(object sender, PopupNavigationEventArgs e) => PoppedOutsideService(e.Page);
    }
}

namespace Prism.Services.Dialogs
{
    public class PopupDialogService : DialogService
    {
        public PopupDialogService(IContainerProvider container) : base(container) { }

        /// <summary>
        /// The dialog is a bare PopupPage. The plugin's dialog service also applies the
        /// DialogLayout mask colour and close-on-background-tap; this stub does neither.
        /// </summary>
        protected override Page CreateDialogPage(View view) => new PopupPage { Content = view };

        protected override Task ShowDialogPageAsync(Page page) => PopupNavigation.Instance.PushAsync((PopupPage)page, false);

        protected override Task CloseDialogPageAsync(Page page) =>
            PopupNavigation.Instance.PopupStack.Contains(page) ? PopupNavigation.Instance.RemovePageAsync((PopupPage)page, false) : Task.CompletedTask;
    }
}

namespace Prism.Navigation
{
    public static class PopupNavigationServiceExtensions
    {
        public static Task<INavigationResult> ClearPopupStackAsync(this INavigationService navigationService, INavigationParameters parameters = null, bool animated = true) =>
            navigationService is Prism.Plugin.Popups.PopupPageNavigationService popups
                ? popups.ClearPopupStackAsync(parameters, animated)
                : Task.FromResult<INavigationResult>(new NavigationResult { Exception = new NavigationException("ClearPopupStackAsync needs RegisterPopupNavigationService().") });
    }
}

// Stand-in for Prism.Forms (not served here): navigation by URI over Forms pages (relative, absolute "/X" that
// replaces the main page, NavigationPage/X, a MasterDetailPage's detail, "../X", query parameters, modal), going
// back, and Prism's lifecycle calls on pages and their view models.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Common
{
    public interface IPageAware
    {
        Page Page { get; set; }
    }

    public static class PageUtilities
    {
        public static void InvokeViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T v)
                action(v);
            // Prism calls the binding context whenever it implements T, but this stub skips it
            // when it is the view itself. A page that is its own binding context therefore gets
            // one call, not two.
            if (view is BindableObject b && b.BindingContext is T vm && !ReferenceEquals(vm, view) && !Inherited(b))
                action(vm);
        }

        // A page without a view model of its own shows its parent's binding context; that one is not its view model.
        static bool Inherited(BindableObject b) => !b.BindingContextSetExplicitly;

        public static async Task OnInitializedAsync(Page page, INavigationParameters parameters)
        {
            InvokeViewAndViewModelAction<IInitialize>(page, v => v.Initialize(parameters));
            if (page is IInitializeAsync pi)
                await pi.InitializeAsync(parameters);
            if (page.BindingContext is IInitializeAsync vi && !ReferenceEquals(vi, page) && !Inherited(page))
                await vi.InitializeAsync(parameters);
        }

        public static void OnNavigatedFrom(Page page, INavigationParameters parameters)
        {
            if (page != null)
                InvokeViewAndViewModelAction<INavigatedAware>(page, v => v.OnNavigatedFrom(parameters));
        }

        public static void OnNavigatedTo(Page page, INavigationParameters parameters)
        {
            if (page != null)
                InvokeViewAndViewModelAction<INavigatedAware>(page, v => v.OnNavigatedTo(parameters));
        }

        // A page leaving for good: its children first (navigation stack, master and detail), then the page and its view model.
        public static void DestroyPage(Page page)
        {
            if (page == null)
                return;
            // Only navigation and master-detail pages have their children destroyed here; Prism
            // also destroys the children of a TabbedPage or CarouselPage.
            switch (page)
            {
                case NavigationPage np:
                    foreach (var child in np.Navigation.NavigationStack.Reverse().ToList())
                        DestroyPage(child);
                    break;
                case MasterDetailPage md:
                    DestroyPage(md.Detail);
                    DestroyPage(md.Master);
                    break;
            }
            // In this stub the page keeps its behaviors and binding context after Destroy, whereas
            // Prism clears both once Destroy has been called.
            InvokeViewAndViewModelAction<IDestructible>(page, v => v.Destroy());
        }

        // The page the user sees: the top popup (when asked), else the top modal or the main page, down through
        // navigation pages and details.
        public static Page TopPage(bool includePopups)
        {
            if (includePopups && PopupStack != null)
            {
                var popups = PopupStack();
                if (popups.Count > 0)
                    return popups[popups.Count - 1];
            }
            var main = Application.Current?.MainPage;
            if (main == null)
                return null;
            var modals = main.Navigation.ModalStack;
            return Leaf(modals.Count > 0 ? modals[modals.Count - 1] : main);
        }

        public static Page Leaf(Page page) => page switch
        {
            NavigationPage np when np.CurrentPage != null => Leaf(np.CurrentPage),
            MasterDetailPage md when md.Detail != null => Leaf(md.Detail),
            _ => page,
        };

        // Set by Prism.Plugin.Popups: the popup stack, drawn above everything else.
        internal static Func<IReadOnlyList<Page>> PopupStack;
    }
}

namespace Prism.Navigation.Xaml
{
    public static class Navigation
    {
        public static readonly BindableProperty NavigationServiceProperty = BindableProperty.CreateAttached("NavigationService", typeof(INavigationService), typeof(Navigation), null);

        // One navigation service per page, shared by the page and its view model.
        public static INavigationService GetNavigationService(Page page)
        {
            if (page.GetValue(NavigationServiceProperty) is INavigationService existing)
                return existing;
            var service = PrismApplicationBase.Current.Container.Resolve<INavigationService>();
            if (service is IPageAware aware)
                aware.Page = page;
            page.SetValue(NavigationServiceProperty, service);
            return service;
        }
    }
}

namespace Prism.Navigation
{
    public class PageNavigationService : INavigationService, IPageAware
    {
        // While a service pushes or pops, the pages' own Popped events are not device "back" presses.
        internal static int ServiceNavigating;

        protected IContainerProvider Container { get; }

        public PageNavigationService(IContainerProvider container) { Container = container; }

        public Page Page { get; set; }

        protected Page CurrentPage => Page ?? PageUtilities.TopPage(true);

        // Like Prism, a failed navigation is returned, not thrown; it is also written to the error output.
        internal static INavigationResult Failed(Exception e)
        {
            Console.Error.WriteLine("[prism] navigation failed: " + (e is NavigationException ? e.Message : e.ToString()));
            return new NavigationResult { Exception = e };
        }

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            ServiceNavigating++;
            try
            {
                if (string.IsNullOrWhiteSpace(name))
                    throw new NavigationException("The navigation URI is empty.");
                parameters ??= new NavigationParameters();
                var segments = new Queue<string>(name.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
                if (name.StartsWith("/") || Application.Current.MainPage == null)
                    await NavigateFromRootAsync(segments, parameters, useModalNavigation, animated);
                else
                    await ProcessNavigationAsync(CurrentPage, false, segments, parameters, useModalNavigation, animated);
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                _deferred.Clear();
                return Failed(e);
            }
            finally { ServiceNavigating--; }
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            ServiceNavigating++;
            try
            {
                await GoBackCoreAsync(parameters ?? new NavigationParameters(), useModalNavigation, animated);
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return Failed(e);
            }
            finally { ServiceNavigating--; }
        }

        public async Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null)
        {
            ServiceNavigating++;
            try
            {
                parameters ??= new NavigationParameters();
                var page = CurrentPage;
                var stack = page.Navigation.NavigationStack.ToList();
                if (stack.Count == 0)
                    throw new NavigationException("GoBackToRootAsync needs a page inside a NavigationPage.");
                await page.Navigation.PopToRootAsync();
                foreach (var popped in stack.Skip(1).Reverse())
                {
                    PageUtilities.OnNavigatedFrom(popped, parameters);
                    PageUtilities.DestroyPage(popped);
                }
                PageUtilities.OnNavigatedTo(stack[0], parameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return Failed(e);
            }
            finally { ServiceNavigating--; }
        }

        protected virtual async Task GoBackCoreAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var page = CurrentPage ?? throw new NavigationException("There is no page to go back from.");
            var modals = Application.Current.MainPage.Navigation.ModalStack;
            var useModal = useModalNavigation ?? (page.Parent is NavigationPage np ? np.Navigation.NavigationStack.Count <= 1 && modals.Contains(np) : modals.Count > 0);
            var popped = useModal
                ? (modals.Count > 0 ? await page.Navigation.PopModalAsync(animated) : null)
                : (page.Parent is NavigationPage ? await page.Navigation.PopAsync(animated) : null);
            if (popped == null)
                throw new NavigationException("Cannot go back from the application's main page.");
            PageUtilities.OnNavigatedFrom(page, parameters);
            PageUtilities.OnNavigatedTo(PageUtilities.TopPage(true), parameters);
            PageUtilities.DestroyPage(popped);
        }

        async Task NavigateFromRootAsync(Queue<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var app = Application.Current;
            var oldMain = app.MainPage;
            var oldModals = oldMain?.Navigation.ModalStack.ToList() ?? new List<Page>();
            var oldTop = PageUtilities.TopPage(true);
            var overlays = CurrentOverlays();
            var segment = segments.Dequeue();
            var page = CreatePage(segment);
            await ProcessNavigationAsync(page, true, segments, parameters, useModalNavigation, animated);
            await DoNavigateActionAsync(oldTop, page, SegmentParameters(segment, parameters), async () =>
            {
                app.MainPage = page;
                while (page.Navigation.ModalStack.Count > 0)
                    await page.Navigation.PopModalAsync(false);
                await RemoveOverlaysAsync(overlays);
            });
            if (oldMain != null && oldMain != page)
                PageUtilities.DestroyPage(oldMain);
            foreach (var p in oldModals.Concat(overlays))
                PageUtilities.DestroyPage(p);
        }

        // Pages drawn over the main page and its modals (the popups); an absolute navigation removes them.
        protected virtual List<Page> CurrentOverlays() => new List<Page>();

        protected virtual Task RemoveOverlaysAsync(List<Page> overlays) => Task.CompletedTask;

        // Prism's order: the rest of the URI is built inside the new page first, then the page is initialised,
        // shown, and the pages are told they were navigated from/to.
        async Task ProcessNavigationAsync(Page current, bool currentIsNew, Queue<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            if (segments.Count == 0)
                return;
            var segment = segments.Dequeue();
            if (segment == "..")
            {
                await RemoveAndPushAsync(current, segments, parameters, animated);
                return;
            }
            var page = CreatePage(segment);
            var intoNavigationPage = current is NavigationPage && !(page is NavigationPage || page is MasterDetailPage);
            await ProcessNavigationAsync(page, true, segments, parameters, intoNavigationPage ? false : useModalNavigation, animated);
            Func<Task> show;
            Page detailToDestroy = null;
            switch (current)
            {
                case NavigationPage np when intoNavigationPage:
                    show = async () =>
                    {
                        await np.PushAsync(page, animated);
                        await PushDeferredAsync(page);
                    };
                    break;
                case MasterDetailPage md:
                    detailToDestroy = md.Detail;
                    show = () =>
                    {
                        md.Detail = page;
                        md.IsPresented = false;
                        return Task.CompletedTask;
                    };
                    break;
                default:
                    show = () => DoPushAsync(current, page, useModalNavigation, animated);
                    break;
            }
            await DoNavigateActionAsync(currentIsNew ? null : current, page, SegmentParameters(segment, parameters), show);
            PageUtilities.DestroyPage(detailToDestroy);
        }

        protected virtual async Task DoPushAsync(Page current, Page page, bool? useModalNavigation, bool animated)
        {
            var modal = page is NavigationPage || page is MasterDetailPage || (useModalNavigation ?? !(current.Parent is NavigationPage));
            if (modal)
                await current.Navigation.PushModalAsync(page, animated);
            else if (current.Parent == null)
                Deferred(current).Add(page);
            else
            {
                await current.Navigation.PushAsync(page, animated);
                await PushDeferredAsync(page);
            }
        }

        // Like Forms' navigation of a page not shown yet: pushes onto it wait until it is in its NavigationPage.
        readonly Dictionary<Page, List<Page>> _deferred = new Dictionary<Page, List<Page>>();

        List<Page> Deferred(Page page) => _deferred.TryGetValue(page, out var list) ? list : _deferred[page] = new List<Page>();

        async Task PushDeferredAsync(Page placed)
        {
            if (!_deferred.Remove(placed, out var pages))
                return;
            foreach (var page in pages)
            {
                await placed.Navigation.PushAsync(page, false);
                await PushDeferredAsync(page);
            }
        }

        // "../X": X is pushed from the current page, then the current page (one more per extra "../") leaves the stack.
        async Task RemoveAndPushAsync(Page current, Queue<string> segments, INavigationParameters parameters, bool animated)
        {
            if (!(current.Parent is NavigationPage np))
                throw new NavigationException("'../' can only be used from a page inside a NavigationPage.");
            var stack = np.Navigation.NavigationStack.ToList();
            var toRemove = new List<Page> { current };
            while (segments.Count > 0 && segments.Peek() == "..")
            {
                segments.Dequeue();
                var index = stack.IndexOf(toRemove[toRemove.Count - 1]) - 1;
                if (index < 0)
                    throw new NavigationException("'../' goes below the first page of the NavigationPage.");
                toRemove.Add(stack[index]);
            }
            await ProcessNavigationAsync(current, false, segments, parameters, false, animated);
            foreach (var page in toRemove)
            {
                np.Navigation.RemovePage(page);
                PageUtilities.DestroyPage(page);
            }
        }

        static async Task DoNavigateActionAsync(Page from, Page to, INavigationParameters parameters, Func<Task> show)
        {
            await PageUtilities.OnInitializedAsync(to, parameters);
            await show();
            PageUtilities.OnNavigatedFrom(from, parameters);
            PageUtilities.OnNavigatedTo(to, parameters);
        }

        // The segment's own query values, then the parameters given to NavigateAsync.
        static INavigationParameters SegmentParameters(string segment, INavigationParameters parameters)
        {
            var q = segment.IndexOf('?');
            var result = new NavigationParameters(q < 0 ? null : segment.Substring(q + 1));
            foreach (var p in parameters)
                if (!result.ContainsKey(p.Key))
                    result.Add(p.Key, p.Value);
            return result;
        }

        protected Page CreatePage(string segment)
        {
            var name = segment.Split('?')[0];
            if (Container is IContainerExtension<global::DryIoc.IContainer> c && !c.Instance.IsRegistered(typeof(object), name))
                throw new NavigationException($"No Page has been registered with the name '{name}'.");
            object view;
            try { view = Container.Resolve(typeof(object), name); }
            catch (Exception e) { throw new NavigationException($"The page '{name}' could not be created: {e.Message}", e); }
            if (!(view is Page page))
                throw new NavigationException($"'{name}' is not a Page.");
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
                ViewModelLocator.SetAutowireViewModel(page, true);
            if (page is NavigationPage np)
                np.Popped += OnDevicePopped;
            return page;
        }

        // The hardware back button pops a NavigationPage by itself: the pages still get their lifecycle calls.
        protected static void OnDevicePopped(object sender, NavigationEventArgs e) => PoppedOutsideService(e.Page);

        // A page (or popup) that left without this service: the lifecycle calls the service would have made.
        internal static void PoppedOutsideService(Page page)
        {
            if (ServiceNavigating > 0)
                return;
            var parameters = new NavigationParameters();
            PageUtilities.OnNavigatedFrom(page, parameters);
            PageUtilities.OnNavigatedTo(PageUtilities.TopPage(true), parameters);
            PageUtilities.DestroyPage(page);
        }
    }
}

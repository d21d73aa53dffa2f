// Stand-in for Prism.Forms and Prism.DryIoc.Forms (not served here): PrismApplication and its start-up order,
// the services Prism registers itself (page dialogs, device, application store, dialogs), view-model auto-wiring
// and EventToCommandBehavior.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using Prism.AppModel;
using Prism.Common;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Logging.AppCenter;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Behaviors")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Ioc")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Navigation.Xaml")]

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        IContainerExtension _containerExtension;

        // The real order: view-model factory, container, Prism's own services, the platform's types, the app's
        // types, the application's navigation service, then OnInitialized.
        protected PrismApplicationBase(IPlatformInitializer platformInitializer = null)
        {
            PlatformInitializer = platformInitializer;
            ViewModelLocationProvider.SetDefaultViewModelFactory((view, type) => view is Page page
                ? _containerExtension.Resolve(type, (typeof(INavigationService), Prism.Navigation.Xaml.Navigation.GetNavigationService(page)))
                : _containerExtension.Resolve(type));
            _containerExtension = CreateContainerExtension();
            RegisterRequiredTypes(_containerExtension);
            PlatformInitializer?.RegisterTypes(_containerExtension);
            RegisterTypes(_containerExtension);
            _containerExtension.FinalizeExtension();
            NavigationService = _containerExtension.Resolve<INavigationService>();
            OnInitialized();
        }

        public new static PrismApplicationBase Current => (PrismApplicationBase)Application.Current;

        public IContainerProvider Container => _containerExtension;

        protected INavigationService NavigationService { get; set; }

        protected IPlatformInitializer PlatformInitializer { get; }

        protected abstract IContainerExtension CreateContainerExtension();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance<IEventAggregator>(new EventAggregator { UiDispatcher = Device.BeginInvokeOnMainThread });
            containerRegistry.RegisterSingleton<IApplicationStore, ApplicationStore>();
            containerRegistry.RegisterSingleton<IPageDialogService, PageDialogService>();
            containerRegistry.RegisterSingleton<IDialogService, DialogService>();
            containerRegistry.RegisterSingleton<IDeviceService, DeviceService>();
            containerRegistry.RegisterSingleton<ILogger, AppCenterLogger>();
            containerRegistry.Register<INavigationService, PageNavigationService>();
            containerRegistry.RegisterForNavigation<NavigationPage>();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected override void OnSleep() => InvokeOnCurrentPage(a => a.OnSleep());

        protected override void OnResume() => InvokeOnCurrentPage(a => a.OnResume());

        void InvokeOnCurrentPage(Action<IApplicationLifecycleAware> action)
        {
            var page = PageUtilities.TopPage(false);
            if (page != null)
                PageUtilities.InvokeViewAndViewModelAction(page, action);
        }
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer platformInitializer = null) : base(platformInitializer) { }

        protected virtual Rules CreateContainerRules() => PrismContainerExtension.DefaultRules;

        protected override IContainerExtension CreateContainerExtension() => PrismContainerExtension.Create(CreateContainerRules());
    }
}

namespace Prism.Ioc
{
    public static class NavigationRegistryExtensions
    {
        public static IContainerRegistry RegisterForNavigation(this IContainerRegistry registry, Type viewType, string name = null) =>
            registry.Register(typeof(object), viewType, string.IsNullOrEmpty(name) ? viewType.Name : name);

        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) where TView : Page =>
            registry.RegisterForNavigation(typeof(TView), name);

        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null) where TView : Page
        {
            ViewModelLocationProvider.Register(typeof(TView).ToString(), typeof(TViewModel));
            return registry.RegisterForNavigation(typeof(TView), name);
        }

        public static IContainerRegistry RegisterDialog<TView>(this IContainerRegistry registry, string name = null) where TView : View =>
            registry.Register(typeof(object), typeof(TView), string.IsNullOrEmpty(name) ? typeof(TView).Name : name);

        public static IContainerRegistry RegisterDialog<TView, TViewModel>(this IContainerRegistry registry, string name = null) where TView : View where TViewModel : IDialogAware
        {
            ViewModelLocationProvider.Register(typeof(TView).ToString(), typeof(TViewModel));
            return registry.RegisterDialog<TView>(name);
        }
    }
}

namespace Prism.Ioc
{
    // <ioc:ContainerProvider x:TypeArguments="local:X" x:Key="..." />: the resource is X resolved from the container.
    public class ContainerProvider<T> : IMarkupExtension<T>
    {
        public T ProvideValue(IServiceProvider serviceProvider) => PrismApplicationBase.Current.Container.Resolve<T>();

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
            propertyChanged: (b, o, n) =>
            {
                if (n is bool autowire && autowire)
                    ViewModelLocationProvider.AutoWireViewModelChanged(b, (view, vm) => ((BindableObject)view).BindingContext = vm);
            });

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);
    }
}

namespace Prism.AppModel
{
    public class ApplicationStore : IApplicationStore
    {
        public IDictionary<string, object> Properties => Application.Current.Properties;

        public Task SavePropertiesAsync() => Application.Current.SavePropertiesAsync();
    }
}

namespace Prism.Services
{
    public class DeviceService : IDeviceService
    {
        public RuntimePlatform RuntimePlatform =>
            Enum.TryParse<RuntimePlatform>(Device.RuntimePlatform, true, out var platform) ? platform : RuntimePlatform.Unknown;

        public void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }

    // Alerts, action sheets and prompts go through the main page, as Prism does; the screen shows them on top.
    public class PageDialogService : IPageDialogService
    {
        static Page MainPage => Application.Current.MainPage ?? throw new InvalidOperationException("There is no main page to show the dialog on.");

        public Task DisplayAlertAsync(string title, string message, string cancelButton) => MainPage.DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            MainPage.DisplayAlert(title, message, acceptButton, cancelButton);

        public async Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons)
        {
            // Null buttons are dropped, and a null or all-null array just shows a sheet with no
            // buttons. Prism's PageDialogService throws ArgumentException when no button is
            // supplied.
            buttons = buttons?.Where(b => b != null).ToArray() ?? Array.Empty<IActionSheetButton>();
            var cancel = buttons.FirstOrDefault(b => b.IsCancel);
            var destroy = buttons.FirstOrDefault(b => b.IsDestroy);
            var others = buttons.Where(b => !b.IsCancel && !b.IsDestroy).Select(b => b.Text).ToArray();
            var pressed = await MainPage.DisplayActionSheet(title, cancel?.Text, destroy?.Text, others);
            var button = buttons.FirstOrDefault(b => b.Text == pressed);
            if (button != null)
                await button.PressButtonAsync();
        }

        /// <summary>
        /// The keyboard is always Keyboard.Default. Prism's DisplayPromptAsync also takes a
        /// keyboard type argument and passes it to the platform.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, string initialValue = "") =>
            MainPage.DisplayPromptAsync(title, message, accept, cancel, placeholder, maxLength, Keyboard.Default, initialValue);
    }
}

namespace Prism.Services.Dialogs
{
    public class DialogResult : IDialogResult
    {
        public IDialogParameters Parameters { get; set; } = new DialogParameters();
        public Exception Exception { get; set; }
    }

    // A dialog is a view registered with RegisterDialog whose view model is IDialogAware; it is shown in a page of
    // its own (modal here, a popup with Prism.Plugin.Popups) and closed when the view model raises RequestClose.
    public class DialogService : IDialogService
    {
        readonly IContainerProvider _container;

        public DialogService(IContainerProvider container) { _container = container; }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            try
            {
                parameters ??= new DialogParameters();
                if (!(_container.Resolve(typeof(object), name) is View view))
                    throw new InvalidOperationException($"The dialog '{name}' is not a View.");
                if (ViewModelLocator.GetAutowireViewModel(view) == null)
                    ViewModelLocator.SetAutowireViewModel(view, true);
                if (!(view.BindingContext is IDialogAware aware))
                    throw new InvalidOperationException($"The view model of the dialog '{name}' must implement IDialogAware.");
                var page = CreateDialogPage(view);
                Action<IDialogParameters> requestClose = null;
                requestClose = async p =>
                {
                    if (!aware.CanCloseDialog())
                        return;
                    aware.RequestClose -= requestClose;
                    PageNavigationService.ServiceNavigating++;
                    try { await CloseDialogPageAsync(page); }
                    finally { PageNavigationService.ServiceNavigating--; }
                    aware.OnDialogClosed();
                    callback?.Invoke(new DialogResult { Parameters = p ?? new DialogParameters() });
                };
                aware.RequestClose += requestClose;
                aware.OnDialogOpened(parameters);
                // The modal push is waited for before ShowDialog returns. Prism draws the dialog
                // as an overlay on the current page instead of pushing a page, so OnNavigatedFrom
                // and similar page events of the page underneath are not raised there.
                ShowDialogPageAsync(page).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[prism] dialog '" + name + "' failed: " + e.Message);
                callback?.Invoke(new DialogResult { Exception = e });
            }
        }

        protected virtual Page CreateDialogPage(View view) => new ContentPage { Content = view };

        protected virtual Task ShowDialogPageAsync(Page page) => Application.Current.MainPage.Navigation.PushModalAsync(page, false);

        protected virtual Task CloseDialogPageAsync(Page page) =>
            Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() == page ? Application.Current.MainPage.Navigation.PopModalAsync(false) : Task.CompletedTask;
    }
}

namespace Prism.Behaviors
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e) => BindingContext = AssociatedObject.BindingContext;
    }

    // Runs a command when an event of the element fires; the command's parameter is CommandParameter, or the event
    // arguments passed through EventArgsConverter, or the value at EventArgsParameterPath in them.
    public class EventToCommandBehavior : BehaviorBase<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null,
            propertyChanged: (b, o, n) => ((EventToCommandBehavior)b).Rehook());
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsParameterPathProperty = BindableProperty.Create(nameof(EventArgsParameterPath), typeof(string), typeof(EventToCommandBehavior));

        EventInfo _event;
        Delegate _handler;

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public IValueConverter EventArgsConverter { get => (IValueConverter)GetValue(EventArgsConverterProperty); set => SetValue(EventArgsConverterProperty, value); }
        public string EventArgsParameterPath { get => (string)GetValue(EventArgsParameterPathProperty); set => SetValue(EventArgsParameterPathProperty, value); }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            Rehook();
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            Unhook();
            base.OnDetachingFrom(bindable);
        }

        void Unhook()
        {
            if (_event != null && AssociatedObject != null)
                _event.RemoveEventHandler(AssociatedObject, _handler);
            _event = null;
        }

        void Rehook()
        {
            Unhook();
            if (AssociatedObject == null || string.IsNullOrEmpty(EventName))
                return;
            _event = AssociatedObject.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: Can't find any event named '{EventName}' on attached type {AssociatedObject.GetType().Name}");
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, GetType().GetMethod(nameof(OnEventRaised), BindingFlags.NonPublic | BindingFlags.Instance));
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        void OnEventRaised(object sender, EventArgs e)
        {
            var command = Command;
            if (command == null)
                return;
            var parameter = CommandParameter;
            if (parameter == null && e != null)
            {
                if (EventArgsConverter != null)
                    parameter = EventArgsConverter.Convert(e, typeof(object), null, CultureInfo.CurrentUICulture);
                else if (!string.IsNullOrEmpty(EventArgsParameterPath))
                {
                    object value = e;
                    foreach (var part in EventArgsParameterPath.Split('.'))
                        value = value?.GetType().GetRuntimeProperty(part)?.GetValue(value);
                    parameter = value;
                }
            }
            if (command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}

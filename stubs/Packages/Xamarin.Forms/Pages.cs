// Stand-in for Xamarin.Forms (not served here): pages, NavigationPage, MasterDetailPage, INavigation (push/pop,
// modal), appearing/disappearing, back button, alerts/action sheets/prompts kept pending until answered, and
// Application (Current, MainPage, resources, lifecycle, Properties saved as JSON in the app data folder).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public partial class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BP.Of<Page, string>(nameof(Title));
        public static readonly BindableProperty IconImageSourceProperty = BP.Of<Page, ImageSource>(nameof(IconImageSource), null, changed: Owned.Child);
        public static readonly BindableProperty PaddingProperty = BP.Of<Page, Thickness>(nameof(Padding));

        bool _hasAppeared;

        public Page() { ToolbarItems = new ChildList<ToolbarItem>(this, true); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; }
        public bool HasAppeared => _hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        // Children that appear with this page (the current page of a NavigationPage, the detail of a MasterDetailPage).
        internal virtual IEnumerable<Page> ShownChildren => Enumerable.Empty<Page>();

        public void SendAppearing()
        {
            if (_hasAppeared) return;
            _hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (var c in ShownChildren.ToList()) c.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!_hasAppeared) return;
            foreach (var c in ShownChildren.ToList()) c.SendDisappearing();
            _hasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        /// <summary>
        /// Unlike Xamarin.Forms, which hands the alert to the platform, this stub only queues the
        /// arguments in Dialogs. The returned task stays pending until something calls SetResult on
        /// them, and nothing in the stub answers on its own.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var a = new AlertArguments(title, message, accept, cancel);
            Dialogs.Show(a);
            return a.Result.Task;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var a = new ActionSheetArguments(title, cancel, destruction, buttons);
            Dialogs.Show(a);
            return a.Result.Task;
        }

        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null,
            int maxLength = -1, Keyboard keyboard = default(Keyboard), string initialValue = "")
        {
            var a = new PromptArguments(title, message, accept, cancel, placeholder, maxLength, keyboard, initialValue);
            Dialogs.Show(a);
            return a.Result.Task;
        }
    }

    public partial class TemplatedPage : Page { }

    [ContentProperty("Content")]
    public partial class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { var p = (ContentPage)b; p.RemoveChild(o as Element); p.AddChild(n as Element); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    // Navigation as seen from an element: the stack of the nearest NavigationPage, and the application's modal stack.
    internal sealed class NavigationProxy : INavigation
    {
        readonly Element _from;
        NavigationProxy(Element from) { _from = from; }
        internal static INavigation For(Element e) => new NavigationProxy(e);

        NavigationPage Nav
        {
            get
            {
                for (var e = _from; e != null; e = e.Parent) if (e is NavigationPage np) return np;
                return null;
            }
        }

        /// <summary>
        /// Without a NavigationPage ancestor, this stub throws the Android wording on every
        /// platform.
        /// </summary>
        NavigationPage Need => Nav ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        static Application App => Application.Current ?? throw new InvalidOperationException("No Application.Current");

        public IReadOnlyList<Page> NavigationStack => (IReadOnlyList<Page>)Nav?.Stack.AsReadOnly() ?? new List<Page>();
        public IReadOnlyList<Page> ModalStack => Application.Current?.Modals.AsReadOnly() ?? (IReadOnlyList<Page>)new List<Page>();
        public void InsertPageBefore(Page page, Page before) => Need.InsertBefore(page, before);
        /// <summary>
        /// Each overload here drops its animated argument, and the returned tasks come back already
        /// complete, because the stub neither animates nor waits for a platform transition.
        /// </summary>
        public Task<Page> PopAsync() => Need.PopAsync();
        public Task<Page> PopAsync(bool animated) => Need.PopAsync();
        public Task<Page> PopModalAsync() => App.PopModal();
        public Task<Page> PopModalAsync(bool animated) => App.PopModal();
        public Task PopToRootAsync() => Need.PopToRootAsync();
        public Task PopToRootAsync(bool animated) => Need.PopToRootAsync();
        public Task PushAsync(Page page) => Need.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => Need.PushAsync(page);
        public Task PushModalAsync(Page page) => App.PushModal(page);
        public Task PushModalAsync(Page page, bool animated) => App.PushModal(page);
        public void RemovePage(Page page) => Need.Remove(page);
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public partial class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(Page), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BP.Of<NavigationPage, Color>(nameof(BarBackgroundColor), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BP.Of<NavigationPage, Color>(nameof(BarTextColor), Color.Default);

        internal readonly List<Page> Stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { PushCore(root); }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => Stack.LastOrDefault();
        public Page RootPage => Stack.FirstOrDefault();

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

        internal override IEnumerable<Page> ShownChildren { get { if (CurrentPage != null) yield return CurrentPage; } }

        void PushCore(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (Stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            Stack.Add(page);
            AddChild(page);
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            PushCore(page);
            if (HasAppeared) { old?.SendDisappearing(); page.SendAppearing(); }
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (Stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            Stack.RemoveAt(Stack.Count - 1);
            if (HasAppeared) { page.SendDisappearing(); CurrentPage.SendAppearing(); }
            RemoveChild(page);
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        /// <summary>
        /// This stub raises no event when popping to root, while Xamarin.Forms raises PoppedToRoot.
        /// </summary>
        public Task PopToRootAsync(bool animated)
        {
            if (Stack.Count <= 1) return Task.CompletedTask;
            var top = CurrentPage;
            var removed = Stack.Skip(1).ToList();
            Stack.RemoveRange(1, Stack.Count - 1);
            if (HasAppeared) { top.SendDisappearing(); RootPage.SendAppearing(); }
            foreach (var p in removed) RemoveChild(p);
            return Task.CompletedTask;
        }

        internal void InsertBefore(Page page, Page before)
        {
            int i = Stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            Stack.Insert(i, page);
            AddChild(page);
        }

        internal void Remove(Page page)
        {
            if (page == CurrentPage) { PopAsync(); return; }
            if (Stack.Remove(page)) RemoveChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (Stack.Count > 1) { PopAsync(); return true; }
            return base.OnBackButtonPressed();
        }
    }

    public partial class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false, BindingMode.TwoWay);
        Page _master, _detail;

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }

        public Page Master
        {
            get => _master;
            set
            {
                if (value != null && string.IsNullOrEmpty(value.Title)) throw new InvalidOperationException("Title property must be set on Master page");
                Swap(ref _master, value);
            }
        }

        public Page Detail { get => _detail; set => Swap(ref _detail, value); }

        void Swap(ref Page field, Page value)
        {
            if (field == value) return;
            var old = field;
            OnPropertyChanging(field == _master ? nameof(Master) : nameof(Detail));
            if (old != null) { if (HasAppeared) old.SendDisappearing(); RemoveChild(old); }
            field = value;
            if (value != null) { AddChild(value); if (HasAppeared) value.SendAppearing(); }
            OnPropertyChanged(field == _master ? nameof(Master) : nameof(Detail));
        }

        internal override IEnumerable<Page> ShownChildren
        {
            get { if (_master != null) yield return _master; if (_detail != null) yield return _detail; }
        }

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented) { IsPresented = false; return true; }
            if (_detail != null && _detail.SendBackButtonPressed()) return true;
            return base.OnBackButtonPressed();
        }
    }


    public partial class Application : Element, IResourcesProvider
    {
        static Application _current;
        Page _mainPage;
        ResourceDictionary _resources;
        IDictionary<string, object> _properties;
        internal readonly List<Page> Modals = new List<Page>();

        public Application() { _current = this; }

        public static Application Current { get => _current; set => _current = value; }

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (_mainPage == value) return;
                OnPropertyChanging();
                var old = _mainPage;
                if (old != null) { old.SendDisappearing(); RemoveChild(old); }
                _mainPage = value;
                AddChild(value);
                if (Modals.Count == 0) value.SendAppearing();
                OnPropertyChanged();
            }
        }

        public bool IsResourcesCreated => _resources != null;
        public ResourceDictionary Resources
        {
            get { if (_resources == null) { _resources = new ResourceDictionary(); _resources.ValuesChanged += (s, e) => RefreshResources(); } return _resources; }
            set { _resources = value; if (value != null) value.ValuesChanged += (s, e) => RefreshResources(); RefreshResources(); }
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        // Called by the host (the Android head's activity / the console screen).
        public void SendStart() => OnStart();
        public void SendSleep() { OnSleep(); SavePropertiesAsync(); }
        public void SendResume() => OnResume();

        internal static string DataFolder
        {
            get
            {
                var d = Environment.GetEnvironmentVariable("ELDAVO_DADOS");
                if (string.IsNullOrEmpty(d)) d = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Eldavo.RalveNix");
                Directory.CreateDirectory(d);
                return d;
            }
        }

        static string PropertiesFile => Path.Combine(DataFolder, "application-properties.json");

        public IDictionary<string, object> Properties => _properties ??= LoadProperties();

        // Each value is stored with its type name so that it reads back as the same type.
        static IDictionary<string, object> LoadProperties()
        {
            // A missing file gives an empty dictionary. Any failure while parsing or deserialising
            // is swallowed, so the dictionary keeps only the entries read before the failure. A
            // stored type name that no longer resolves gives null for that key.
            var d = new Dictionary<string, object>();
            if (!File.Exists(PropertiesFile)) return d;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(PropertiesFile));
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    var type = Type.GetType(p.Value.GetProperty("t").GetString());
                    d[p.Name] = type == null ? null : JsonSerializer.Deserialize(p.Value.GetProperty("v").GetRawText(), type);
                }
            }
            catch (Exception) { }
            return d;
        }

        /// <summary>
        /// The whole file is written synchronously before returning, so the returned task is
        /// already complete.
        /// </summary>
        public Task SavePropertiesAsync()
        {
            var o = new Dictionary<string, object>();
            foreach (var kv in Properties)
                o[kv.Key] = new Dictionary<string, object> { ["t"] = kv.Value?.GetType().AssemblyQualifiedName ?? typeof(object).FullName, ["v"] = kv.Value };
            File.WriteAllText(PropertiesFile, JsonSerializer.Serialize(o));
            return Task.CompletedTask;
        }

        Page TopPage => Modals.Count > 0 ? Modals[Modals.Count - 1] : _mainPage;

        internal Task PushModal(Page page)
        {
            var below = TopPage;
            Modals.Add(page);
            AddChild(page);
            below?.SendDisappearing();
            page.SendAppearing();
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            if (Modals.Count == 0) throw new InvalidOperationException("PopModalAsync failed because the ModalStack is empty");
            var page = Modals[Modals.Count - 1];
            Modals.RemoveAt(Modals.Count - 1);
            page.SendDisappearing();
            RemoveChild(page);
            TopPage?.SendAppearing();
            return Task.FromResult(page);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public class AlertArguments
    {
        public AlertArguments(string title, string message, string accept, string cancel) { Title = title; Message = message; Accept = accept; Cancel = cancel; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public TaskCompletionSource<bool> Result { get; } = new TaskCompletionSource<bool>();
        public void SetResult(bool result) { Dialogs.Close(this); Result.TrySetResult(result); }
    }

    public class ActionSheetArguments
    {
        public ActionSheetArguments(string title, string cancel, string destruction, IEnumerable<string> buttons)
        { Title = title; Cancel = cancel; Destruction = destruction; Buttons = buttons?.Where(b => b != null).ToList() ?? new List<string>(); }
        public string Title { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IEnumerable<string> Buttons { get; }
        public TaskCompletionSource<string> Result { get; } = new TaskCompletionSource<string>();
        public void SetResult(string result) { Dialogs.Close(this); Result.TrySetResult(result); }
    }

    public class PromptArguments
    {
        public PromptArguments(string title, string message, string accept, string cancel, string placeholder, int maxLength, Keyboard keyboard, string initialValue)
        { Title = title; Message = message; Accept = accept; Cancel = cancel; Placeholder = placeholder; MaxLength = maxLength; Keyboard = keyboard; InitialValue = initialValue; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public string Placeholder { get; }
        public string InitialValue { get; }
        public int MaxLength { get; }
        public Keyboard Keyboard { get; }
        public TaskCompletionSource<string> Result { get; } = new TaskCompletionSource<string>();
        public void SetResult(string text) { Dialogs.Close(this); Result.TrySetResult(text); }
    }

    // Alerts, action sheets and prompts shown and not yet answered (oldest first). The screen shows the last one and
    // answers it with its SetResult; Changed fires when one is shown or answered.
    public static class Dialogs
    {
        static readonly List<object> _pending = new List<object>();
        public static IReadOnlyList<object> Pending { get { lock (_pending) return _pending.ToList(); } }
        public static object Current { get { lock (_pending) return _pending.LastOrDefault(); } }
        public static event EventHandler Changed;
        internal static void Show(object args) => Device.RunOnMain(() => { lock (_pending) _pending.Add(args); Changed?.Invoke(args, EventArgs.Empty); });
        internal static void Close(object args) { bool removed; lock (_pending) removed = _pending.Remove(args); if (removed) Changed?.Invoke(args, EventArgs.Empty); }
    }
}

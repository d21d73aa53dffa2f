// Stand-in for Prism.Forms, Prism.Plugin.Logging(.AppCenter) (not served here): navigation parameters and results,
// the navigation/dialog/page-dialog/device/application-store contracts, action-sheet buttons and the logger.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Prism.Common
{
    // Key/value pairs (keys may repeat), filled from code or from a query string; values convert on read.
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        protected ParametersBase() { }

        protected ParametersBase(string query)
        {
            foreach (var pair in (query ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                Add(key, eq < 0 ? null : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' ')));
            }
        }

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public T GetValue<T>(string key)
        {
            foreach (var e in _entries)
                if (e.Key == key && TryConvert(e.Value, out T value))
                    return value;
            return default;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var e in _entries)
                if (e.Key == key && TryConvert(e.Value, out value))
                    return true;
            value = default;
            return false;
        }

        internal static bool TryConvert<T>(object value, out T result)
        {
            result = default;
            if (value is T t)
            {
                result = t;
                return true;
            }
            if (value == null)
                return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                object converted;
                if (target.IsEnum)
                    converted = Enum.Parse(target, value.ToString(), true);
                else if (target == typeof(Guid))
                    converted = Guid.Parse(value.ToString());
                else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    converted = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                else
                    return false;
                result = (T)converted;
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
            {
                return false;
            }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Prism.Navigation
{
    using Prism.Common;

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        object this[string key] { get; }
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : ParametersBase, INavigationParameters
    {
        public NavigationParameters() { }
        public NavigationParameters(string query) : base(query) { }
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public class NavigationException : Exception
    {
        public NavigationException(string message, Exception inner = null) : base(message, inner) { }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware { }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }
}

namespace Prism.Services.Dialogs
{
    using Prism.Common;

    public interface IDialogParameters : IEnumerable<KeyValuePair<string, object>>
    {
        object this[string key] { get; }
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
    }

    public class DialogParameters : ParametersBase, IDialogParameters { }

    public interface IDialogResult
    {
        IDialogParameters Parameters { get; }
        Exception Exception { get; }
    }

    public interface IDialogAware
    {
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
        event Action<IDialogParameters> RequestClose;
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }
}

namespace Prism.Services
{
    public enum RuntimePlatform { Android, iOS, Unknown }

    public interface IDeviceService
    {
        RuntimePlatform RuntimePlatform { get; }
        void BeginInvokeOnMainThread(Action action);
    }

    public interface IActionSheetButton
    {
        bool IsCancel { get; }
        bool IsDestroy { get; }
        string Text { get; }
        Task PressButtonAsync();
    }

    public class ActionSheetButton : IActionSheetButton
    {
        Action _action;

        public bool IsCancel { get; private set; }
        public bool IsDestroy { get; private set; }
        public string Text { get; private set; }

        public Task PressButtonAsync()
        {
            _action?.Invoke();
            return Task.CompletedTask;
        }

        public static IActionSheetButton CreateButton(string text, Action action) => new ActionSheetButton { Text = text, _action = action };
        public static IActionSheetButton CreateCancelButton(string text, Action action) => new ActionSheetButton { Text = text, _action = action, IsCancel = true };
        public static IActionSheetButton CreateDestroyButton(string text, Action action) => new ActionSheetButton { Text = text, _action = action, IsDestroy = true };
    }

    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons);
        Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, string initialValue = "");
    }
}

namespace Prism.AppModel
{
    public interface IApplicationStore
    {
        IDictionary<string, object> Properties { get; }
        Task SavePropertiesAsync();
    }

    public interface IApplicationLifecycleAware
    {
        void OnResume();
        void OnSleep();
    }
}

namespace Prism.Logging
{
    public interface IAnalyticsService
    {
        void TrackEvent(string name, IDictionary<string, string> properties);
    }

    public interface ICrashesService
    {
        void Report(Exception ex, IDictionary<string, string> properties);
    }

    public static class ICrashesServiceExtensions
    {
        public static void Report(this ICrashesService service, Exception ex, params (string Key, string Value)[] properties) =>
            service.Report(ex, properties.Length == 0 ? null : properties.ToDictionary(p => p.Key, p => p.Value));
    }

    public interface ILogger : IAnalyticsService, ICrashesService
    {
        void Log(string message, IDictionary<string, string> properties);
    }
}

namespace Prism.Logging.AppCenter
{
    // The app's logger derives from this and sends analytics itself; what reaches the base is written to the trace.
    public class AppCenterLogger : ILogger
    {
        public virtual void Log(string message, IDictionary<string, string> properties) => Write("[log] " + message, properties);

        /// <summary>
        /// The App Center logger of Prism.Plugin.Logging passes the event name and its properties
        /// to App Center Analytics, while this stub keeps them on the device.
        /// </summary>
        public virtual void TrackEvent(string name, IDictionary<string, string> properties) => Write("[event] " + name, properties);

        /// <summary>
        /// The App Center logger of Prism.Plugin.Logging reports the exception and its properties
        /// to App Center Crashes, while this stub only writes the exception's text.
        /// </summary>
        public virtual void Report(Exception ex, IDictionary<string, string> properties) => Write("[erro] " + ex, properties);

        static void Write(string text, IDictionary<string, string> properties) =>
            System.Diagnostics.Trace.WriteLine(text + (properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))));
    }
}

// Stand-in for Xamarin.Forms (not served here): Device (main-thread queue pumped by the host, Android platform,
// timers, named sizes), commands, DependencyService and animations that finish at once.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public static partial class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";
        public const string UWP = "UWP";

        /// <summary>
        /// Always reports Android in this stub; Xamarin.Forms reports the platform the app is
        /// actually running on.
        /// </summary>
        public static string RuntimePlatform => Android;
        /// <summary>
        /// Always Phone in this stub; Xamarin.Forms reports the idiom of the running device, such
        /// as Tablet or Desktop.
        /// </summary>
        public static TargetIdiom Idiom => TargetIdiom.Phone;

        static readonly ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();
        static readonly SemaphoreSlim Signal = new SemaphoreSlim(0);
        static int _mainThreadId = -1;

        // Host side: the calling thread becomes the main thread; work posted with BeginInvokeOnMainThread and
        // `await` continuations started on it are queued until the host calls RunPending. Without a host,
        // posted work runs at once on the caller's thread.
        public static void UseCurrentThreadAsMain()
        {
            _mainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
        }

        public static bool HasMainThread => _mainThreadId != -1;
        public static bool IsInvokeRequired => _mainThreadId != -1 && Environment.CurrentManagedThreadId != _mainThreadId;
        public static bool HasPending => !Queue.IsEmpty;

        // Runs queued work until the queue is empty (work queued meanwhile included); returns how many ran.
        public static int RunPending()
        {
            int n = 0;
            while (Queue.TryDequeue(out var a)) { n++; a(); }
            return n;
        }

        // Runs queued work until nothing more arrives for `quiet` (lets awaited background work post its continuations).
        public static void RunUntilIdle(TimeSpan quiet)
        {
            do RunPending(); while (WaitForPending(quiet));
        }

        // Blocks until work is queued or the timeout passes; true when work is waiting.
        public static bool WaitForPending(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (Queue.IsEmpty)
            {
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !Signal.Wait(left)) break;
            }
            return !Queue.IsEmpty;
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (_mainThreadId == -1) { action(); return; }
            Queue.Enqueue(action);
            Signal.Release();
        }

        internal static void RunOnMain(Action action)
        {
            if (IsInvokeRequired) BeginInvokeOnMainThread(action); else action();
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            int busy = 0;
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref busy, 1) == 1) return;
                BeginInvokeOnMainThread(() =>
                {
                    bool again;
                    try { again = callback(); } finally { Interlocked.Exchange(ref busy, 0); }
                    if (!again) timer.Dispose();
                });
            }, null, interval, interval);
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType() ?? typeof(Label), false);
        public static double GetNamedSize(NamedSize size, Type targetElementType) => GetNamedSize(size, targetElementType, false);

        // The values Xamarin.Forms uses on Android.
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default: return typeof(Button).IsAssignableFrom(targetElementType) ? 14 : typeof(Label).IsAssignableFrom(targetElementType) ? 14 : 18;
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
            }
            throw new ArgumentOutOfRangeException(nameof(size));
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { Queue.Enqueue(() => d(state)); Signal.Release(); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (!IsInvokeRequired) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public partial class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute)); }
        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) => _execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed partial class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => { if (Valid(o)) execute((T)o); }) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => { if (Valid(o)) execute((T)o); }, o => Valid(o) && canExecute((T)o)) { }
        static bool Valid(object o) => o == null ? !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null : o is T;
    }

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        internal Type Implementor { get; }
    }

    public static partial class DependencyService
    {
        static readonly List<Type> Types = new List<Type>();
        static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();
        static readonly object Gate = new object();

        public static void Register<T>() where T : class { lock (Gate) Types.Add(typeof(T)); }
        public static void Register<T, TImpl>() where T : class where TImpl : class, T { lock (Gate) { Types.Add(typeof(TImpl)); Instances.Remove(typeof(T)); } }
        public static void RegisterSingleton<T>(T instance) where T : class { lock (Gate) Instances[typeof(T)] = instance; }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (Gate)
            {
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && Instances.TryGetValue(typeof(T), out object inst)) return (T)inst;
                Scan();
                var impl = Types.LastOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (impl == null) return null;
                var created = (T)Activator.CreateInstance(impl);
                if (fetchTarget == DependencyFetchTarget.GlobalInstance) Instances[typeof(T)] = created;
                return created;
            }
        }

        static void Scan()
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!Scanned.Add(a) || a.IsDynamic) continue;
                foreach (var d in a.GetCustomAttributes<DependencyAttribute>())
                    if (!Types.Contains(d.Implementor)) Types.Insert(0, d.Implementor);
            }
        }
    }

    public interface IAnimatable
    {
        void BatchBegin();
        void BatchCommit();
    }

    public partial class VisualElement : IAnimatable { }

    public partial class Easing
    {
        readonly Func<double, double> _f;
        public Easing(Func<double, double> easingFunc) { _f = easingFunc; }
        public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1, 3) + 1);
    }

    // Animations have no frames here: Commit runs the callback with the final value and then `finished`.
    public partial class Animation
    {
        readonly Action<double> _callback;
        readonly double _start, _end;
        readonly Action _finished;
        readonly List<Animation> _children = new List<Animation>();

        public Animation() { }
        public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null, Action finished = null)
        { _callback = callback; _start = start; _end = end; _finished = finished; }

        /// <summary>
        /// The beginAt and finishAt range is ignored here, and the child only runs to its end along
        /// with its parent; Xamarin.Forms plays the child within that fraction of the parent's run.
        /// </summary>
        public void Add(double beginAt, double finishAt, Animation animation) => _children.Add(animation);

        void RunToEnd()
        {
            _callback?.Invoke(_end);
            foreach (var c in _children) c.RunToEnd();
            _finished?.Invoke();
        }

        public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null,
            Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            // The rate, length, easing and repeat arguments are ignored, and everything finishes
            // synchronously before Commit returns, with `finished` given the end value and false.
            // Xamarin.Forms runs frames over `length` milliseconds, asks `repeat` whether to start
            // again and reports completion later.
            RunToEnd();
            finished?.Invoke(_end, false);
        }
    }
}

// Stand-in for Prism.Core (not served here): BindableBase, DelegateCommand(<T>) and the view-model location rules.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    // Which view model a view gets: an explicit registration for the view type, else the naming convention
    // (…Views.X → …ViewModels.XViewModel; outside a Views namespace, XViewModel beside it), built by the factory the application sets.
    public static class ViewModelLocationProvider
    {
        static readonly Dictionary<string, Type> _registered = new Dictionary<string, Type>();
        static Func<object, Type, object> _factory = (view, type) => Activator.CreateInstance(type);

        public static void SetDefaultViewModelFactory(Func<object, Type, object> factory) => _factory = factory;

        public static void Register(string viewTypeName, Type viewModelType)
        {
            lock (_registered) _registered[viewTypeName] = viewModelType;
        }

        /// <summary>
        /// The naming convention is fixed here. Prism also lets
        /// SetDefaultViewTypeToViewModelTypeResolver replace it, and that hook does not exist in
        /// this stub.
        /// </summary>
        public static Type GetViewModelType(Type viewType)
        {
            lock (_registered)
                if (_registered.TryGetValue(viewType.ToString(), out var registered))
                    return registered;
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            return viewType.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
        }

        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
        {
            var type = GetViewModelType(view.GetType());
            if (type != null)
                setDataContext(view, _factory(view, type));
        }
    }
}

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        readonly List<PropertyObserver> _observers = new List<PropertyObserver>();

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Handlers run at once on the caller's thread. Prism's DelegateCommandBase posts
        /// CanExecuteChanged to the synchronization context it captured when the command was built,
        /// if the caller is on another thread.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);
        void ICommand.Execute(object parameter) => Execute(parameter);

        protected abstract bool CanExecute(object parameter);
        protected abstract void Execute(object parameter);

        /// <summary>
        /// Observing the same expression twice adds a second observer here, so CanExecuteChanged is
        /// raised twice per change. Prism throws ArgumentException when the property is already
        /// being observed.
        /// </summary>
        protected void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression) =>
            _observers.Add(new PropertyObserver(propertyExpression.Body, RaiseCanExecuteChanged));

        // Watches each INotifyPropertyChanged owner along a member chain (() => A.B.C) and calls back when it changes.
        sealed class PropertyObserver
        {
            readonly List<(INotifyPropertyChanged owner, PropertyChangedEventHandler handler)> _hooks = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
            readonly List<MemberExpression> _chain = new List<MemberExpression>();
            readonly Expression _root;
            readonly Action _changed;

            public PropertyObserver(Expression body, Action changed)
            {
                _changed = changed;
                var e = body;
                while (e is MemberExpression m && !(m.Expression is ConstantExpression))
                {
                    _chain.Insert(0, m);
                    e = m.Expression;
                }
                if (!(e is MemberExpression first))
                    throw new NotSupportedException("ObservesProperty needs a property chain, e.g. () => Property.");
                _chain.Insert(0, first);
                _root = first.Expression;
                Hook();
            }

            void Hook()
            {
                foreach (var (owner, handler) in _hooks)
                    owner.PropertyChanged -= handler;
                _hooks.Clear();
                var current = (_root as ConstantExpression)?.Value;
                for (var i = 0; i < _chain.Count && current != null; i++)
                {
                    var member = _chain[i].Member;
                    if (current is INotifyPropertyChanged npc)
                    {
                        var last = i == _chain.Count - 1;
                        PropertyChangedEventHandler handler = (s, a) =>
                        {
                            if (!string.IsNullOrEmpty(a.PropertyName) && a.PropertyName != member.Name)
                                return;
                            if (!last)
                                Hook();
                            _changed();
                        };
                        npc.PropertyChanged += handler;
                        _hooks.Add((npc, handler));
                    }
                    current = member is PropertyInfo p ? p.GetValue(current) : ((FieldInfo)member).GetValue(current);
                }
            }
        }
    }

    /// <summary>
    /// There is no ObservesCanExecute here. Prism's DelegateCommand has it, so that a bool property
    /// can serve as the can-execute method and be observed at the same time.
    /// </summary>
    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => _execute();

        public bool CanExecute() => _canExecute();

        protected override void Execute(object parameter) => Execute();

        protected override bool CanExecute(object parameter) => CanExecute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

        /// <summary>
        /// A non-nullable value type such as int is accepted for T here. Prism's constructor throws
        /// InvalidCastException unless T is a reference type or Nullable&lt;&gt;.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => _execute(parameter);

        public bool CanExecute(T parameter) => _canExecute(parameter);

        protected override void Execute(object parameter) => Execute(Convert(parameter));

        protected override bool CanExecute(object parameter) => CanExecute(Convert(parameter));

        /// <summary>
        /// Non-T parameters are converted here: enums are parsed by name and other values go
        /// through ChangeType with the invariant culture, so "5" becomes 5 for an int T. Prism just
        /// casts the parameter to T, which throws InvalidCastException when the parameter is not a
        /// T.
        /// </summary>
        static T Convert(object parameter)
        {
            if (parameter == null || parameter is T)
                return (T)parameter;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(target.IsEnum ? Enum.Parse(target, parameter.ToString()) : System.Convert.ChangeType(parameter, target, System.Globalization.CultureInfo.InvariantCulture));
        }

        public DelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }
    }
}

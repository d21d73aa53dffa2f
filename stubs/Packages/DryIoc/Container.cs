// Stand-in for DryIoc (not served here): a container that builds services by constructor injection,
// with the rules the app sets (concrete types without registration, constructor with resolvable arguments,
// last registration wins), singletons, open generics, instances, delegates and RegisterMany.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    public interface IReuse { }

    /// <summary>
    /// This stub has only transient and singleton reuse; DryIoc also offers scoped reuse kinds.
    /// </summary>
    public static class Reuse
    {
        sealed class Kind : IReuse { public string Name; public override string ToString() => Name; }
        public static readonly IReuse Transient = new Kind { Name = "Transient" };
        public static readonly IReuse Singleton = new Kind { Name = "Singleton" };
    }

    public enum IfAlreadyRegistered { AppendNotKeyed, Throw, Keep, Replace, AppendNewImplementation }

    public sealed class FactoryMethod
    {
        public static readonly FactoryMethod ConstructorWithResolvableArguments = new FactoryMethod();
    }

    public sealed class Made
    {
        internal FactoryMethod Method;
        public static Made Of(FactoryMethod method) => new Made { Method = method };
    }

    public sealed class Rules
    {
        internal bool ConcreteTypes, FuncAndLazy, LastRegisteredWins, ResolvableConstructor;
        internal IReuse ConcreteTypesReuse = Reuse.Transient;

        public static readonly Rules Default = new Rules();

        Rules Copy(Action<Rules> change)
        {
            var r = (Rules)MemberwiseClone();
            change(r);
            return r;
        }

        /// <summary>
        /// The condition argument is ignored in this stub, so any concrete class qualifies. DryIoc
        /// uses the condition to decide which unregistered types it may build.
        /// </summary>
        public Rules WithConcreteTypeDynamicRegistrations(Func<Type, object, bool> condition = null, IReuse reuse = null) =>
            Copy(r => { r.ConcreteTypes = true; r.ConcreteTypesReuse = reuse ?? Reuse.Transient; });
        public Rules With(Made made) => Copy(r => r.ResolvableConstructor = made?.Method == FactoryMethod.ConstructorWithResolvableArguments);
        public Rules WithFuncAndLazyWithoutRegistration() => Copy(r => r.FuncAndLazy = true);
        /// <summary>
        /// Has no effect in this stub. In DryIoc, this rule makes the container keep the disposable
        /// transients it creates and dispose of them with their container or scope.
        /// </summary>
        public Rules WithTrackingDisposableTransients() => Copy(r => { });
        /// <summary>
        /// Has no effect in this stub. In DryIoc, it makes the container compile its resolution
        /// expressions with the system expression compiler.
        /// </summary>
        public Rules WithoutFastExpressionCompiler() => Copy(r => { });
        public Rules WithFactorySelector(FactorySelectorRule selector) => Copy(r => r.LastRegisteredWins = selector == FactorySelectorRule.LastRegistered);

        public sealed class FactorySelectorRule
        {
            internal static readonly FactorySelectorRule LastRegistered = new FactorySelectorRule();
        }

        public static FactorySelectorRule SelectLastRegisteredFactory() => FactorySelectorRule.LastRegistered;
    }

    public interface IResolverContext
    {
        object Resolve(Type serviceType, object serviceKey = null, object[] args = null);
        bool IsRegistered(Type serviceType, object serviceKey = null);
    }

    public interface IRegistrator
    {
        void Register(Type serviceType, Type implementationType, IReuse reuse = null, object serviceKey = null, IfAlreadyRegistered? ifAlreadyRegistered = null);
        void RegisterFactory(Type serviceType, Func<IResolverContext, object> factory, IReuse reuse = null, object serviceKey = null, IfAlreadyRegistered? ifAlreadyRegistered = null);
    }

    public interface IContainer : IResolverContext, IRegistrator
    {
        Rules Rules { get; }
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class Container : IContainer
    {
        sealed class Factory
        {
            public Type Implementation;
            public Func<IResolverContext, object> Delegate;
            public IReuse Reuse;
            public object Singleton;
            public bool Created;
        }

        readonly Dictionary<(Type, object), List<Factory>> _registry = new Dictionary<(Type, object), List<Factory>>();
        readonly Dictionary<(Type, object), Factory> _closedGenerics = new Dictionary<(Type, object), Factory>();
        readonly object _lock = new object();
        [ThreadStatic] static List<(Type, object)> _resolving;

        public Container(Rules rules = null) { Rules = rules ?? Rules.Default; }

        public Rules Rules { get; }

        public void Register(Type serviceType, Type implementationType, IReuse reuse = null, object serviceKey = null, IfAlreadyRegistered? ifAlreadyRegistered = null)
        {
            if (implementationType.IsAbstract || implementationType.IsInterface)
                throw new ContainerException($"Unable to register abstract implementation {implementationType} for {serviceType}.");
            if (!implementationType.IsGenericTypeDefinition && !serviceType.IsAssignableFrom(implementationType))
                throw new ContainerException($"{implementationType} does not implement {serviceType}.");
            Add(serviceType, serviceKey, new Factory { Implementation = implementationType, Reuse = reuse ?? DryIoc.Reuse.Transient }, ifAlreadyRegistered);
        }

        public void RegisterFactory(Type serviceType, Func<IResolverContext, object> factory, IReuse reuse = null, object serviceKey = null, IfAlreadyRegistered? ifAlreadyRegistered = null) =>
            Add(serviceType, serviceKey, new Factory { Delegate = factory, Reuse = reuse ?? DryIoc.Reuse.Transient }, ifAlreadyRegistered);

        internal void RegisterMany(Type implementationType, IEnumerable<Type> serviceTypes, IReuse reuse, IfAlreadyRegistered? ifAlreadyRegistered)
        {
            var factory = new Factory { Implementation = implementationType, Reuse = reuse ?? DryIoc.Reuse.Transient };
            foreach (var serviceType in serviceTypes)
                Add(serviceType, null, factory, ifAlreadyRegistered);
        }

        void Add(Type serviceType, object key, Factory factory, IfAlreadyRegistered? ifAlready)
        {
            lock (_lock)
            {
                if (!_registry.TryGetValue((serviceType, key), out var list))
                    _registry[(serviceType, key)] = list = new List<Factory>();
                // With no explicit option, a keyed registration replaces an earlier one with the
                // same key in this stub, whereas DryIoc's default throws for a duplicate key.
                // AppendNewImplementation simply appends here, while DryIoc skips it when the same
                // implementation type is already registered.
                switch (ifAlready ?? (key == null ? IfAlreadyRegistered.AppendNotKeyed : IfAlreadyRegistered.Replace))
                {
                    case IfAlreadyRegistered.Throw when list.Count > 0:
                        throw new ContainerException($"{serviceType} is already registered.");
                    case IfAlreadyRegistered.Keep when list.Count > 0:
                        return;
                    case IfAlreadyRegistered.Replace:
                        list.Clear();
                        break;
                }
                list.Add(factory);
                foreach (var k in _closedGenerics.Keys.Where(k => k.Item1.IsGenericType && k.Item1.GetGenericTypeDefinition() == serviceType).ToList())
                    _closedGenerics.Remove(k);
            }
        }

        Factory FindFactory(Type serviceType, object key)
        {
            lock (_lock)
            {
                if (_registry.TryGetValue((serviceType, key), out var list) && list.Count > 0)
                    return Select(serviceType, list);
                if (serviceType.IsGenericType && !serviceType.IsGenericTypeDefinition)
                {
                    if (_closedGenerics.TryGetValue((serviceType, key), out var closed))
                        return closed;
                    if (_registry.TryGetValue((serviceType.GetGenericTypeDefinition(), key), out var open) && open.Count > 0)
                    {
                        var f = Select(serviceType, open);
                        var impl = f.Implementation.IsGenericTypeDefinition ? f.Implementation.MakeGenericType(serviceType.GetGenericArguments()) : f.Implementation;
                        closed = new Factory { Implementation = impl, Delegate = f.Delegate, Reuse = f.Reuse };
                        _closedGenerics[(serviceType, key)] = closed;
                        return closed;
                    }
                }
                return null;
            }
        }

        Factory Select(Type serviceType, List<Factory> list)
        {
            if (list.Count > 1 && !Rules.LastRegisteredWins)
                throw new ContainerException($"Expecting a single default registration of {serviceType} but found {list.Count}.");
            return list[list.Count - 1];
        }

        public bool IsRegistered(Type serviceType, object serviceKey = null) => FindFactory(serviceType, serviceKey) != null;

        public object Resolve(Type serviceType, object serviceKey = null, object[] args = null)
        {
            var stack = _resolving ??= new List<(Type, object)>();
            if (stack.Contains((serviceType, serviceKey)))
                throw new ContainerException($"Recursive dependency detected when resolving {string.Join(" <- ", ImTools.ArrayTools.Append(stack.Select(t => t.Item1).ToArray(), serviceType))}.");
            stack.Add((serviceType, serviceKey));
            try { return ResolveCore(serviceType, serviceKey, args); }
            finally { stack.RemoveAt(stack.Count - 1); }
        }

        object ResolveCore(Type serviceType, object serviceKey, object[] args)
        {
            var factory = FindFactory(serviceType, serviceKey);
            if (factory == null)
            {
                if (serviceKey == null && Rules.FuncAndLazy && serviceType.IsGenericType)
                {
                    var def = serviceType.GetGenericTypeDefinition();
                    var arg = serviceType.GetGenericArguments()[0];
                    if (def == typeof(Func<>))
                        return GetType().GetMethod(nameof(MakeFunc), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(arg).Invoke(this, null);
                    if (def == typeof(Lazy<>))
                        return GetType().GetMethod(nameof(MakeLazy), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(arg).Invoke(this, null);
                }
                if (serviceKey == null && IsConcrete(serviceType) && Rules.ConcreteTypes)
                    factory = new Factory { Implementation = serviceType, Reuse = Rules.ConcreteTypesReuse };
                else
                    throw new ContainerException($"Unable to resolve {serviceType}{(serviceKey == null ? "" : " with key " + serviceKey)}: it is not registered.");
            }
            if (factory.Reuse != DryIoc.Reuse.Singleton)
                return Create(factory, args);
            lock (factory)
            {
                if (!factory.Created)
                {
                    factory.Singleton = Create(factory, args);
                    factory.Created = true;
                }
                return factory.Singleton;
            }
        }

        Func<T> MakeFunc<T>() => () => (T)Resolve(typeof(T));
        Lazy<T> MakeLazy<T>() => new Lazy<T>(() => (T)Resolve(typeof(T)));

        static bool IsConcrete(Type t) =>
            t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsArray;

        object Create(Factory factory, object[] args)
        {
            if (factory.Delegate != null)
                return factory.Delegate(this);
            var type = factory.Implementation;
            var ctors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToList();
            if (ctors.Count == 0)
                throw new ContainerException($"{type} has no public constructor.");
            if (!Rules.ResolvableConstructor && ctors.Count > 1)
                throw new ContainerException($"{type} has more than one public constructor.");
            // With several constructors: the longest whose arguments are all registered services, else the longest
            // whose arguments can all be built (so NavigationPage gets its empty constructor, not one with a blank Page).
            var ctor = ctors.Count == 1 ? ctors[0]
                : ctors.FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p, args, null)))
                ?? ctors.FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p, args, new HashSet<Type> { type })))
                ?? throw new ContainerException($"Unable to find a constructor of {type} whose arguments all resolve.");
            var values = ctor.GetParameters().Select(p => ResolveParameter(p, args)).ToArray();
            try { return ctor.Invoke(values); }
            catch (TargetInvocationException e) { throw new ContainerException($"Constructor of {type} threw: {e.InnerException.Message}", e.InnerException); }
        }

        object ResolveParameter(ParameterInfo p, object[] args)
        {
            var arg = args?.FirstOrDefault(a => a != null && p.ParameterType.IsInstanceOfType(a));
            if (arg != null)
                return arg;
            if (p.HasDefaultValue && !CanResolve(p.ParameterType, new HashSet<Type>()))
                return p.DefaultValue;
            return Resolve(p.ParameterType);
        }

        bool CanResolve(ParameterInfo p, object[] args, HashSet<Type> visiting) =>
            p.HasDefaultValue || (args != null && args.Any(a => a != null && p.ParameterType.IsInstanceOfType(a))) || CanResolve(p.ParameterType, visiting);

        // visiting == null: registered services only; else also concrete types the rules let the container build.
        bool CanResolve(Type type, HashSet<Type> visiting)
        {
            var factory = FindFactory(type, null);
            if (factory != null)
                return factory.Delegate != null || factory.Reuse == DryIoc.Reuse.Singleton && factory.Created || CanConstruct(factory.Implementation, visiting ?? new HashSet<Type>());
            if (Rules.FuncAndLazy && type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Func<>) || type.GetGenericTypeDefinition() == typeof(Lazy<>)))
                return true;
            return visiting != null && Rules.ConcreteTypes && IsConcrete(type) && CanConstruct(type, visiting);
        }

        bool CanConstruct(Type type, HashSet<Type> visiting)
        {
            if (!visiting.Add(type))
                return false;
            try
            {
                var ctors = type.GetConstructors();
                if (!Rules.ResolvableConstructor && ctors.Length != 1)
                    return false;
                return ctors.Any(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, visiting)));
            }
            finally { visiting.Remove(type); }
        }
    }

    public static class Registrator
    {
        public static void RegisterDelegate<TService>(this IRegistrator registrator, Func<IResolverContext, TService> factoryDelegate, IReuse reuse = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null) =>
            registrator.RegisterFactory(typeof(TService), r => factoryDelegate(r), reuse, serviceKey, ifAlreadyRegistered);

        public static void RegisterInstance<TService>(this IRegistrator registrator, TService instance, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null) =>
            registrator.RegisterFactory(typeof(TService), r => instance, Reuse.Singleton, serviceKey, ifAlreadyRegistered);

        public static void RegisterMany<TImplementation>(this IRegistrator registrator, IReuse reuse = null, Made made = null,
            Func<Type, bool> serviceTypeCondition = null, bool nonPublicServiceTypes = false, IfAlreadyRegistered? ifAlreadyRegistered = null)
        {
            var impl = typeof(TImplementation);
            var serviceTypes = new List<Type>();
            // The stub registers the implementation type, each base class and every interface that
            // passes the filter, with no default exclusions. DryIoc's RegisterMany leaves out
            // general-purpose service types such as IDisposable by default.
            for (var t = impl; t != null && t != typeof(object); t = t.BaseType)
                serviceTypes.Add(t);
            serviceTypes.AddRange(impl.GetInterfaces());
            serviceTypes = serviceTypes.Where(t => (nonPublicServiceTypes || t.IsPublic || t.IsNestedPublic) && (serviceTypeCondition == null || serviceTypeCondition(t))).ToList();
            if (registrator is Container c)
                c.RegisterMany(impl, serviceTypes, reuse, ifAlreadyRegistered);
            else
                foreach (var t in serviceTypes)
                    registrator.Register(t, impl, reuse, null, ifAlreadyRegistered);
        }

        public static bool ImplementsServiceType(this Type type, Type serviceType) =>
            serviceType != typeof(object) && (serviceType.IsAssignableFrom(type) ||
            serviceType.IsGenericTypeDefinition && type.GetInterfaces().Append(type.BaseType).Any(i => i != null && i.IsGenericType && i.GetGenericTypeDefinition() == serviceType));
    }
}

namespace DryIoc.ImTools
{
    public static class ArrayTools
    {
        public static T[] Append<T>(this T[] source, T item)
        {
            var result = new T[(source?.Length ?? 0) + 1];
            source?.CopyTo(result, 0);
            result[result.Length - 1] = item;
            return result;
        }
    }
}

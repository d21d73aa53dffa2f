// Stand-in for Prism.Core's Prism.Ioc, Prism.DryIoc's container extension and Prism.DryIoc.Extensions'
// PrismContainerExtension (not served here): Prism's container API over the DryIoc stand-in.
using System;
using System.Linq;
using DryIoc;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    /// <summary>
    /// Part of Prism's IContainerRegistry only: the named RegisterInstance and RegisterSingleton
    /// overloads, the factory-delegate overloads and RegisterMany are absent, so callers of those
    /// do not compile against this stub.
    /// </summary>
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
        bool IsRegistered(Type type);
    }

    /// <summary>
    /// Prism 8's IContainerProvider also has a named Resolve with parameters and the scope members
    /// CreateScope and CurrentScope; this one has neither.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
        void FinalizeExtension();
    }

    public interface IContainerExtension<out TContainer> : IContainerExtension
    {
        TContainer Instance { get; }
    }

    public static class IContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterInstance<TInterface>(this IContainerRegistry registry, TInterface instance) => registry.RegisterInstance(typeof(TInterface), instance);
        public static IContainerRegistry RegisterSingleton(this IContainerRegistry registry, Type type) => registry.RegisterSingleton(type, type);
        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry) => registry.RegisterSingleton(typeof(T), typeof(T));
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.Register(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry Register<T>(this IContainerRegistry registry) => registry.Register(typeof(T), typeof(T));
        public static bool IsRegistered<T>(this IContainerRegistry registry) => registry.IsRegistered(typeof(T));
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }
}

namespace Prism.DryIoc
{
    using Prism.Ioc;

    public class PrismContainerExtension : IContainerExtension<IContainer>
    {
        static PrismContainerExtension _current;

        // The one container of the running application: PrismApplication creates it from CreateContainerRules().
        public static PrismContainerExtension Current => _current ??= new PrismContainerExtension(new Container(DefaultRules));

        public static Rules DefaultRules => Rules.Default
            .WithConcreteTypeDynamicRegistrations(reuse: Reuse.Transient)
            .With(Made.Of(FactoryMethod.ConstructorWithResolvableArguments))
            .WithFuncAndLazyWithoutRegistration()
            .WithFactorySelector(Rules.SelectLastRegisteredFactory());

        public static PrismContainerExtension Create(Rules rules) => _current = new PrismContainerExtension(new Container(rules ?? DefaultRules));

        public PrismContainerExtension(IContainer container)
        {
            Instance = container;
            Instance.RegisterInstance<IContainerExtension>(this);
            Instance.RegisterInstance<IContainerProvider>(this);
            Instance.RegisterInstance<IContainerRegistry>(this);
        }

        public IContainer Instance { get; }

        public void FinalizeExtension() { }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterFactory(type, r => instance, Reuse.Singleton);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.Register(from, to, Reuse.Singleton);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.Register(from, to);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            Instance.Register(from, to, serviceKey: name);
            return this;
        }

        public bool IsRegistered(Type type) => Instance.IsRegistered(type);

        public object Resolve(Type type) => Instance.Resolve(type);

        public object Resolve(Type type, string name) => Instance.Resolve(type, name);

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters) =>
            Instance.Resolve(type, args: parameters.Select(p => p.Instance).ToArray());
    }
}

namespace Prism.DryIoc.Extensions
{
    using Prism.Ioc;

    public static class PrismIocExtensions
    {
        public static IContainer GetContainer(this IContainerProvider provider) => ((IContainerExtension<IContainer>)provider).Instance;
    }
}

// Stand-in for Xamarin.Forms.Xaml (not served here): markup extensions ({Binding}, {StaticResource}, {x:Static}, …),
// the services they are given, and XamlParseException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    public interface IProvideParentValues : IProvideValueTarget
    {
        IEnumerable<object> ParentObjects { get; }
    }

    public interface IReferenceProvider
    {
        object FindByName(string name);
    }

    public interface IXamlTypeResolver
    {
        Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null);
    }

    /// <summary>
    /// Only the message is kept here. The Xamarin.Forms exception can also take the XAML line info
    /// and puts the line and column in its message, so errors from these extensions carry no
    /// position.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception innerException) : base(message, innerException) { }
    }

    // A name not (yet) registered: the loader retries the assignment once the whole tree exists.
    internal sealed class UnresolvedReferenceException : XamlParseException
    {
        public UnresolvedReferenceException(string name) : base($"Can not find the object referenced by `{name}`") { }
    }

    [ContentProperty("Key")]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null) throw new XamlParseException("you must specify a key in {StaticResource}");
            if (TryFind(serviceProvider, Key, out object value)) return value;
            throw new XamlParseException($"StaticResource not found for key {Key}");
        }

        internal static bool TryFind(IServiceProvider serviceProvider, string key, out object value)
        {
            // A null serviceProvider is not an error in this stub. It gives no parent objects, so
            // the search goes straight to Application.Current.Resources, whereas Xamarin.Forms
            // throws ArgumentNullException for it.
            var target = serviceProvider?.GetService(typeof(IProvideValueTarget));
            var parents = (target as IProvideParentValues)?.ParentObjects ?? Enumerable.Empty<object>();
            foreach (var p in parents)
            {
                if (p is ResourceDictionary rd && rd.TryGetValue(key, out value)) return true;
                if (p is IResourcesProvider rp && rp.IsResourcesCreated && rp.Resources.TryGetValue(key, out value)) return true;
            }
            var app = Application.Current;
            if (app != null && app.Resources != null && app.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }
    }

    // What {DynamicResource} gives: the loader turns it into Element.SetDynamicResource.
    public sealed class DynamicResource
    {
        public DynamicResource(string key) { Key = key; }
        public string Key { get; }
    }

    [ContentProperty("Key")]
    public sealed class DynamicResourceExtension : IMarkupExtension<DynamicResource>
    {
        public string Key { get; set; }
        public DynamicResource ProvideValue(IServiceProvider serviceProvider) =>
            Key == null ? throw new XamlParseException("DynamicResource markup require a Key") : new DynamicResource(Key);
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Path")]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = Binding.SelfPath;
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }
        public object FallbackValue { get; set; } = BindableProperty.UnsetValue;
        public object TargetNullValue { get; set; } = BindableProperty.UnsetValue;

        public BindingBase ProvideValue(IServiceProvider serviceProvider) =>
            new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source) { FallbackValue = FallbackValue, TargetNullValue = TargetNullValue };
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Member")]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            int dot = Member?.LastIndexOf('.') ?? -1;
            if (dot < 0) throw new XamlParseException("Syntax for x:Static is [Member=][prefix:]typeName.staticMemberName");
            var resolver = serviceProvider?.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver
                ?? throw new ArgumentException("No IXamlTypeResolver in IServiceProvider");
            var type = resolver.Resolve(Member.Substring(0, dot));
            var name = Member.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var field = type.GetField(name, flags);
            if (field != null) return field.GetValue(null);
            var prop = type.GetProperty(name, flags);
            if (prop != null) return prop.GetValue(null);
            throw new XamlParseException($"No static member found for {Member}");
        }
    }

    [ContentProperty("TypeName")]
    public sealed class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }
        public Type ProvideValue(IServiceProvider serviceProvider)
        {
            var resolver = serviceProvider?.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver
                ?? throw new ArgumentException("No IXamlTypeResolver in IServiceProvider");
            return resolver.Resolve(TypeName, serviceProvider);
        }
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Name")]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var provider = serviceProvider?.GetService(typeof(IReferenceProvider)) as IReferenceProvider
                ?? throw new ArgumentException("serviceProvider does not provide an IReferenceProvider");
            return provider.FindByName(Name) ?? throw new UnresolvedReferenceException(Name);
        }
    }

    public sealed class NullExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    // {OnPlatform …} / {OnIdiom …}: this machine plays an Android phone. The chosen text is converted by the loader
    // for the target property like any attribute value.
    public sealed class OnPlatformExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Android { get; set; }
        public object iOS { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider) => Android ?? Default;
    }

    public sealed class OnIdiomExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Phone { get; set; }
        public object Tablet { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider) => Phone ?? Default;
    }
}

namespace Xamarin.Forms.Xaml.Internals
{
    public class XamlServiceProvider : IServiceProvider
    {
        readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();
        public void Add(Type type, object service) => _services[type] = service;
        public object GetService(Type serviceType) => _services.TryGetValue(serviceType, out object s) ? s : null;
    }

    // The target of a markup extension: objectAndParents[0] is the object being set, then its parents up to the root.
    public class SimpleValueTargetProvider : IProvideParentValues, IReferenceProvider
    {
        readonly object[] _objectAndParents;
        readonly INameScope _scope;

        public SimpleValueTargetProvider(object[] objectAndParents, object targetProperty, INameScope scope)
        {
            if (objectAndParents == null || objectAndParents.Length == 0) throw new ArgumentException(nameof(objectAndParents));
            _objectAndParents = objectAndParents;
            TargetProperty = targetProperty;
            _scope = scope;
        }

        public object TargetObject => _objectAndParents[0];
        public object TargetProperty { get; }
        public IEnumerable<object> ParentObjects => _objectAndParents;

        public object FindByName(string name)
        {
            var found = _scope?.FindByName(name);
            if (found != null) return found;
            foreach (var o in _objectAndParents)
                if (o is BindableObject bo && NameScope.GetNameScope(bo)?.FindByName(name) is object f) return f;
            return null;
        }
    }
}

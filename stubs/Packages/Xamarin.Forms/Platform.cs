// Stand-in for Xamarin.Forms (not served here): OnPlatform/OnIdiom (this machine is an Android phone), the iOS-specific
// platform configuration (accepted, no effect), resource loading hooks and small Internals helpers the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    [ContentProperty("Platforms")]
    public partial class OnPlatform<T>
    {
        public T Default { get; set; }
        public IList<On> Platforms { get; } = new List<On>();
        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
                if (on.Platform != null && on.Platform.Any(p => p.Trim() == Device.RuntimePlatform))
                    return (T)ValueConv.To(on.Value, typeof(T), out _);
            return onPlatform.Default;
        }
    }

    [ContentProperty("Value")]
    public partial class On
    {
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    public partial class OnIdiom<T>
    {
        public T Phone { get; set; }
        public T Tablet { get; set; }
        public T Default { get; set; }
        /// <summary>
        /// Always gives Phone, even when Phone was never set; Tablet and Default are never
        /// returned. Xamarin.Forms picks the value for the device's idiom and falls back to Default
        /// when that idiom's value is unset.
        /// </summary>
        public static implicit operator T(OnIdiom<T> onIdiom) => onIdiom.Phone;
    }

    public partial class VisualElement
    {
        protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
#pragma warning disable CS0618
            return OnSizeRequest(widthConstraint, heightConstraint);
#pragma warning restore CS0618
        }

        [Obsolete("OnSizeRequest is obsolete as of version 2.2.0. Please use OnMeasure instead.")]
        protected virtual SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(WidthRequest < 0 ? 0 : WidthRequest, HeightRequest < 0 ? 0 : HeightRequest));

    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public enum SeparatorStyle { Default, FullWidth }

    public static partial class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);
        public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);
        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);
    }

    public static partial class ListView
    {
        public static readonly BindableProperty SeparatorStyleProperty = BindableProperty.Create(nameof(SeparatorStyle), typeof(SeparatorStyle), typeof(ListView), SeparatorStyle.Default);
        public static SeparatorStyle GetSeparatorStyle(BindableObject element) => (SeparatorStyle)element.GetValue(SeparatorStyleProperty);
        public static void SetSeparatorStyle(BindableObject element, SeparatorStyle value) => element.SetValue(SeparatorStyleProperty, value);
    }
}

namespace Xamarin.Forms.Internals
{
    public static partial class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            foreach (T item in enumeration) action(item);
        }
    }

    public static partial class ResourceLoader
    {
        public sealed class ResourceLoadingQuery
        {
            public AssemblyName AssemblyName { get; set; }
            public string ResourcePath { get; set; }
            public object Instance { get; set; }
        }

        public sealed class ResourceLoadingResponse
        {
            public string ResourceContent { get; set; }
            public bool UseDesignProperties { get; set; }
        }

        public static Func<ResourceLoadingQuery, ResourceLoadingResponse> ResourceProvider2 { get; set; }
        public static bool IsEnabled => ResourceProvider2 != null;
        public static bool CanProvideContentFor(ResourceLoadingQuery info) => ResourceProvider2?.Invoke(info) != null;
    }
}

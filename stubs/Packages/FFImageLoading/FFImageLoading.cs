// Stand-in for FFImageLoading.Forms, FFImageLoading.Svg.Forms and FFImageLoading.Transformations (not served here):
// CachedImage/SvgCachedImage views that hold their source, placeholders, cache settings and transformations (no decoding, no drawing).
using System;
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading
{
    // The namespace is imported by app files; the service itself is not called.
    public static class ImageService { }
}

namespace FFImageLoading.Work
{
    /// <summary>
    /// Transformations and cache settings are only held: a RoundedTransformation in
    /// Transformations, CacheDuration and DownsampleToViewSize change nothing here, whereas
    /// FFImageLoading rounds the loaded bitmap, keeps it cached for that duration and downsamples
    /// it to the view size.
    /// </summary>
    public interface ITransformation { }
}

namespace FFImageLoading.Transformations
{
    public abstract class TransformationBase : ITransformation { }

    public class RoundedTransformation : TransformationBase
    {
        public double Radius { get; set; }
        public double BorderSize { get; set; }
        public string BorderHexColor { get; set; }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null);
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);
        public static readonly BindableProperty CacheDurationProperty = BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage), null);
        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }
        public TimeSpan? CacheDuration { get => (TimeSpan?)GetValue(CacheDurationProperty); set => SetValue(CacheDurationProperty, value); }
        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public List<ITransformation> Transformations { get; } = new List<ITransformation>();
    }

    // Turns a XAML/C# string into an image source: an absolute http(s) address is a URI, anything else a file name.
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            value = value.Trim();
            if (Uri.TryCreate(value, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
                return ImageSource.FromUri(uri);
            return ImageSource.FromFile(value);
        }
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage { }

    public class SvgImageSource : ImageSource
    {
        public ImageSource Source { get; set; }
    }
}

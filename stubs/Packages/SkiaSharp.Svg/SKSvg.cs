// Stand-in for SkiaSharp.Svg (SkiaSharp.Extended.Svg.SKSvg, not served here): hands the SVG on to the served Svg.Skia.
using System.IO;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        readonly SKSize canvasSize;
        global::Svg.Skia.SKSvg svg;

        public SKSvg(SKSize canvasSize) => this.canvasSize = canvasSize;

        public SKPicture Picture { get; private set; }
        public SKRect ViewBox { get; private set; }

        public SKPicture Load(Stream stream)
        {
            svg = new global::Svg.Skia.SKSvg();
            Picture = svg.Load(stream) ?? throw new InvalidDataException("not an SVG document");
            ViewBox = Picture.CullRect.IsEmpty ? SKRect.Create(canvasSize) : Picture.CullRect;
            return Picture;
        }
    }
}

/*
 * Computes the rectangle in which a bitmap should be drawn inside a destination rectangle.
 * ObterImagemRect picks a scale ratio from the stretch mode, and CalcularRectDeVisualização places
 * the scaled size inside dest by horizontal and vertical alignment. The result can be larger than
 * dest and extend past its edges.
 */
using Eldavo.RalveNix.Core.Models.Enums;
using SkiaSharp;
using System;

namespace Eldavo.RalveNix.Core.Utils
{
    public static class BitmapHelpers
    {
        public static SKRect ObterImagemRect(SKBitmap bitmap, SKRect dest, BitmapStretch stretch,
                                  BitmapAlignment horizontal = BitmapAlignment.Center,
                                  BitmapAlignment vertical = BitmapAlignment.Center,
                                  SKPaint paint = null)
        {
            // Fill returns dest unchanged, so the bitmap takes the destination's aspect ratio even
            // if that distorts it.
            if (stretch == BitmapStretch.Fill)
                return dest;

            // Any stretch value other than Uniform or UniformToFill keeps ratio 1, so the bitmap
            // keeps its own size and is only aligned.
            var ratio = 1f;

            switch (stretch)
            {
                case BitmapStretch.Uniform:
                    // The smaller scale makes the whole bitmap fit. A 200x100 bitmap in a 100x100
                    // dest gets min(0.5, 1) = 0.5, giving a 100x50 rect.
                    ratio = Math.Min(dest.Width / bitmap.Width, dest.Height / bitmap.Height);
                    break;
                case BitmapStretch.UniformToFill:
                    // The larger scale covers dest completely. The same 200x100 bitmap gets ratio
                    // 1; centered, x = (100 - 200) / 2 = -50, so it overflows 50 on each side.
                    ratio = Math.Max(dest.Width / bitmap.Width, dest.Height / bitmap.Height);
                    break;
            }

            var up = CalcularRectDeVisualização(dest, ratio * bitmap.Width, ratio * bitmap.Height, horizontal, vertical);

            return up;
        }

        private static SKRect CalcularRectDeVisualização(SKRect dest, float bmpWidth,
                                         float bmpHeight, BitmapAlignment horizontal,
                                         BitmapAlignment vertical)
        {
            float x = 0;
            float y = 0;
            var result = new SKRect();

            switch (horizontal)
            {
                case BitmapAlignment.Center:
                    x = (dest.Width - bmpWidth) / 2;
                    break;
                case BitmapAlignment.End:
                    x = dest.Width - bmpWidth;
                    break;
                case BitmapAlignment.Start:
                    break;
            }

            switch (vertical)
            {
                case BitmapAlignment.Center:
                    y = (dest.Height - bmpHeight) / 2;
                    break;
                case BitmapAlignment.End:
                    y = dest.Height - bmpHeight;
                    break;
                case BitmapAlignment.Start:
                    break;
            }
            // The offsets were relative to dest, so they are shifted to absolute coordinates here.
            x += dest.Left;
            y += dest.Top;
            result = new SKRect(x, y, x + bmpWidth, y + bmpHeight);

            return result;
        }
    }
}

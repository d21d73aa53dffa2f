/*
 * Renders a shareable product card: the product photo fitted into a 600-pixel box on the app's
 * main colour, price and code captions along the bottom, and the logo.
 * DesenharImagemParaCompartilhamento sizes the surface from the fitted image plus a 100-pixel
 * strip. It draws the photo, then the texts, then the logo, and encodes a snapshot as PNG. Any
 * failure returns null.
 */
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.ViewModels;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using Point = Xamarin.Forms.Point;

namespace Eldavo.RalveNix.Core.Utils
{
    public class SkiaSharpHelpers : ISkiaSharpHelpers
    {
        private static readonly CultureInfo _ptBrCulture = new CultureInfo("pt-BR");

        public byte[] DesenharImagemParaCompartilhamento(ProdutoViewModel produto, byte[] imagemBytes)
        {
            try
            {
                SKBitmap imgOriginal = SKBitmap.Decode(imagemBytes);
                SKRect viewRect = new SKRect(0, 0, 600, 600);

                SKRect imgRect = BitmapHelpers.ObterImagemRect(imgOriginal, viewRect, Models.Enums.BitmapStretch.Uniform, Models.Enums.BitmapAlignment.Center, Models.Enums.BitmapAlignment.Start);
                // Moves the fitted rectangle to x = 0 while keeping its vertical position.
                imgRect.Offset(-imgRect.Left, 0);
                // Worked case: a fitted rectangle of 600×450 gives width 600 and smallest side
                // 450, so the surface is 600×550. That leaves 100 pixels below the image for
                // captions and logo.
                float tamanho = Math.Min(600, imgRect.Width);
                float altura = Math.Min(600, imgRect.Height);
                float smallestSide = Math.Min(tamanho, altura);

                var info = new SKImageInfo((int)tamanho, (int)smallestSide + 100);
                var surface = SKSurface.Create(info);
                var canvas = surface.Canvas;

                // Reads CorPrincipal from the application resources. A missing key or a non-Color
                // value throws and ends in the null result.
                canvas.Clear(((Color)Application.Current.Resources["CorPrincipal"]).ToSKColor());
                canvas.DrawBitmap(imgOriginal, imgRect, new SKPaint() { IsAntialias = true, IsDither = true, FilterQuality = SKFilterQuality.High });

                DesenharTextos(produto, canvas, info);
                DesenharLogo(canvas, info);

                var image = surface.Snapshot();
                // Encodes the whole surface as PNG and copies the bytes out.
                var data = image.Encode(SKEncodedImageFormat.Png, 100);
                return data.ToArray();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void DesenharLogo(SKCanvas canvas, SKImageInfo info)
        {
            using (Stream stream = Application.Current.GetType().Assembly.GetManifestResourceStream("Eldavo.RalveNix.Core.Assets.logo.svg"))
            {
                int tamanhoLogo = 160;
                var witdhHeightSize = new SKSize(tamanhoLogo, tamanhoLogo);
                SKSvg svg = new SKSvg(witdhHeightSize);
                svg.Load(stream);
                // Centres a 160-pixel logo horizontally: on a 600-wide surface x = 300 − 80 = 220.
                // The top is the height minus 80 minus the SVG view-box height.
                canvas.DrawPicture(svg.Picture, (info.Width / 2) - (tamanhoLogo / 2), info.Height - (tamanhoLogo / 2) - svg.ViewBox.Height);
            }
        }

        private void DesenharTextos(ProdutoViewModel produto, SKCanvas canvas, SKImageInfo info)
        {
            DesenharTextosPreço(produto, canvas, info);
            DesenharTextosCódigo(produto, canvas, info);
        }

        private void DesenharTextosPreço(ProdutoViewModel produto, SKCanvas canvas, SKImageInfo info)
        {
            string labelTexto = "Preço";
            // Formats the price as pt-BR currency with two decimals, so 49.9 becomes R$ 49,90.
            string valorTexto = produto.Preço.ToString("C2", _ptBrCulture);

            var textPaint = new SKPaint
            {
                Color = SKColors.White,
                IsAntialias = true,
                TextSize = 30
            };

            int espacoVertical = 20;
            var valorTextBounds = new SKRect();
            textPaint.MeasureText(valorTexto, ref valorTextBounds);

            float xTexto = espacoVertical;
            // The price baseline sits 20 pixels in from the left edge and 20 up from the bottom.
            float yTexto = info.Height - espacoVertical;

            canvas.DrawText(valorTexto, xTexto, yTexto, textPaint);

            DesenharLabel(canvas, textPaint, labelTexto, valorTextBounds, xTexto, yTexto);
        }

        private void DesenharTextosCódigo(ProdutoViewModel produto, SKCanvas canvas, SKImageInfo info)
        {
            string labelTexto = "Cód. ";
            string valorTexto = produto.CódigoProduto.ToString();

            var textPaint = new SKPaint
            {
                Color = SKColors.White,
                IsAntialias = true,
                TextSize = 30
            };

            int espacoVertical = 20;
            var valorTextBounds = new SKRect();
            textPaint.MeasureText(valorTexto, ref valorTextBounds);

            // The code is right-aligned: on a 600-wide surface with text 80 wide, x = 600 − 80 −
            // 20 = 500.
            float xTexto = info.Width - valorTextBounds.Width - espacoVertical;
            float yTexto = info.Height - espacoVertical;

            canvas.DrawText(valorTexto, xTexto, yTexto, textPaint);

            DesenharLabel(canvas, textPaint, labelTexto, valorTextBounds, xTexto, yTexto);
        }

        private float DesenharLabel(SKCanvas canvas, SKPaint textPaint, string labelTexto, SKRect valorTextBounds, float xTexto, float yTexto)
        {
            var labelBounds = new SKRect();
            textPaint.MeasureText(labelTexto, ref labelBounds);

            // The label baseline goes one label height plus 10 pixels above the value's baseline.
            // It is centred over the value at x = xTexto + value midpoint − half the label width.
            yTexto -= labelBounds.Height + 10;
            canvas.DrawText(labelTexto, valorTextBounds.MidX - (labelBounds.Width / 2) + xTexto, yTexto, textPaint);
            return yTexto;
        }
    }
}

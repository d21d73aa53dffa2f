// Stand-in for the Android renderer of ExportableStackLayout (no Android here): the layout drawn into a PNG.
using System;
using System.Collections.Generic;
using System.Linq;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Droid;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExportableStackLayout), typeof(ExportableStackLayoutRenderer))]
namespace Eldavo.RalveNix.Droid
{
    // The layout's picture, asked by GerarImagem: on a phone the Android view is drawn into a bitmap; here the texts it
    // shows, one a line, drawn with SkiaSharp into a PNG that goes back to the layout's ExportarImagemCommand.
    public class ExportableStackLayoutRenderer : VisualElementRenderer<ExportableStackLayout>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<ExportableStackLayout> e)
        {
            base.OnElementChanged(e);
            // Unhook the old layout before hooking the new one, so a reused renderer only answers
            // GerarImagemRequested for the layout it currently shows.
            if (e.OldElement != null) e.OldElement.GerarImagemRequested -= GerarImagem;
            if (e.NewElement != null) e.NewElement.GerarImagemRequested += GerarImagem;
        }

        void GerarImagem(object sender, EventArgs e)
        {
            var textos = Textos(Element).ToList();
            // Each line gets 24 px of height, plus one spare line. Three texts give a 480x96
            // bitmap; no texts give a blank 480x24 white PNG.
            using var bitmap = new SKBitmap(480, 24 * (textos.Count + 1));
            using (var tela = new SKCanvas(bitmap))
            using (var pincel = new SKPaint { Color = SKColors.Black, TextSize = 16, IsAntialias = true })
            {
                tela.Clear(SKColors.White);
                // Text baselines sit at 24, 48, 72 and so on, 12 px from the left edge.
                for (int i = 0; i < textos.Count; i++)
                    tela.DrawText(textos[i], 12, 24 * (i + 1), pincel);
            }
            using var imagem = SKImage.FromBitmap(bitmap);
            using var png = imagem.Encode(SKEncodedImageFormat.Png, 100);
            // The PNG bytes are copied out here, before the image and the encoded data are
            // disposed at the end of the method.
            Element.InvocarImagemGeradaCommand(png.ToArray());
        }

        /// <summary>
        /// A hidden element is skipped together with all its children. A Label gives exactly one
        /// line, which is empty when it has no text. Any other element is walked through its
        /// logical children in order.
        /// </summary>
        static IEnumerable<string> Textos(Element e) =>
            e is VisualElement { IsVisible: false } ? Enumerable.Empty<string>()
            : e is Label l ? new[] { l.FormattedText?.ToString() ?? l.Text ?? string.Empty }
            : e.LogicalChildren.SelectMany(Textos);
    }
}

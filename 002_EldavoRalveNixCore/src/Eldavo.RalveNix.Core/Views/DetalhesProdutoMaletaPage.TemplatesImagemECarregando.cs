/*
 * Builds two static DataTemplates in code for the kit product page. One shows a cached image
 * filling an AbsoluteLayout. The other shows a grey SkeletonView bar. Each is a factory, so every
 * use creates new views.
 */
using FFImageLoading.Forms;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesProdutoMaletaPage : ContentPage
    {
        private static DataTemplate CriarTemplateImagem()
        {
            return new DataTemplate(() =>
            {
                var imagem = new CachedImage
                {
                    WidthRequest = 360,
                    HeightRequest = 340,
                    Aspect = Aspect.Fill,
                    CacheDuration = TimeSpan.FromDays(1),
                    ErrorPlaceholder = ImageSource.FromFile("semimagem.png"),
                    VerticalOptions = LayoutOptions.Start
                };
                // The proportional bounds (0, 0, 1, 1) with all flags set stretch the image over
                // the whole layout.
                AbsoluteLayout.SetLayoutBounds(imagem, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(imagem, AbsoluteLayoutFlags.All);
                // Path "." binds the item itself as the source, so each item must be a value that
                // CachedImage.Source accepts; failures show semimagem.png.
                imagem.SetBinding(CachedImage.SourceProperty, new Binding("."));

                var layout = new AbsoluteLayout();
                layout.Children.Add(imagem);
                return layout;
            });
        }

        private static DataTemplate CriarTemplateCarregando()
        {
            return new DataTemplate(() => new SkeletonView
            {
                CornerRadius = 2,
                HeightRequest = 20,
                BackgroundColor = new Color(0.8, 0.8, 0.8, 1),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 200
            });
        }
    }
}

/*
 * Builds the item templates for the product details page: a carousel indicator dot and a circular
 * badge showing a product size. Both badge colours come from ObterCor, which looks the key up in
 * the page's resources, then the application's.
 */
using PanCardView.Controls;
using Eldavo.RalveNix.Core.Models;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesProdutoPage : ContentPage
    {
        #region InnerClasses

        private DataTemplate CriarTemplateIndicador()
        {
            return new DataTemplate(() =>
            {
                var indicador = new IndicatorItemView();
                // Each indicator is created with size 15 through the CircleFrame size property.
                indicador.SetValue(CircleFrame.SizeProperty, 15d);
                return indicador;
            });
        }

        private DataTemplate CriarTemplateTamanho()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = ObterCor("CorCinzaPrincipal"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Binds to Tamanho on whatever ProdutoTamanho item the template is applied to.
                label.SetBinding(Label.TextProperty, nameof(ProdutoTamanho.Tamanho));

                // CornerRadius 13 is half of the 26 width and height, so the frame renders as a
                // circle; the minimum requests keep it from shrinking.
                return new Frame
                {
                    Padding = new Thickness(0),
                    WidthRequest = 26,
                    HeightRequest = 26,
                    BorderColor = ObterCor("CorCinzaPrincipal"),
                    CornerRadius = 13f,
                    HasShadow = false,
                    MinimumHeightRequest = 26,
                    MinimumWidthRequest = 26,
                    Content = label
                };
            });
        }

        private Color ObterCor(string chave)
        {
            object valor;
            // Page resources are checked first, so a page-level key wins over an application-level
            // one; the cast throws if the stored value is not a Color.
            if (Resources != null && Resources.TryGetValue(chave, out valor))
                return (Color)valor;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(chave, out valor))
                return (Color)valor;
            // A key missing from both dictionaries yields default(Color) instead of an exception.
            return default(Color);
        }

        #endregion
    }
}

/*
 * Builds in code the row for one product of a sale. The row shows a 30-unit thumbnail, then the
 * title and code, then quantity and price, with a thin divider underneath. The views bind by
 * property name to the row's data context: TítuloProduto, CódigoProduto, Quantidade and
 * ValorProduto. The image and the price take converters, and the price takes a font, that
 * ObterRecurso finds by key: it looks in the page's own resources first, then in the
 * application's.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesVendasSimplificadasPage : ContentPage
    {
        private View CriarItemVendaProduto()
        {
            // Three columns: a fixed 30 for the image, star for the description and auto for the
            // values. The second row is fixed at 1 unit and holds only the divider.
            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 10,
                Margin = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(30) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var imagem = new CachedImage
            {
                WidthRequest = 30,
                HeightRequest = 30,
                ErrorPlaceholder = ImageSource.FromFile("placeholder"),
                CacheDuration = TimeSpan.FromDays(1),
                DownsampleToViewSize = true,
                VerticalOptions = LayoutOptions.Center
            };
            // The whole row item goes to produtoParaImagemUrlConverter. If the key resolves to
            // something that is not an IValueConverter, the cast throws InvalidCastException.
            imagem.SetBinding(CachedImage.SourceProperty,
                new Binding(".", converter: (IValueConverter)ObterRecurso("produtoParaImagemUrlConverter")));
            Grid.SetRow(imagem, 0);
            Grid.SetColumn(imagem, 0);
            grid.Children.Add(imagem);

            var descricao = new StackLayout
            {
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetRow(descricao, 0);
            Grid.SetColumn(descricao, 1);

            var titulo = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                AutomationId = "Título",
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
            };
            titulo.SetBinding(Label.TextProperty, new Binding("TítuloProduto"));
            descricao.Children.Add(titulo);

            var codigo = new Label
            {
                AutomationId = "Código",
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };
            // CódigoProduto 1234 is shown as "Cód. 1234".
            codigo.SetBinding(Label.TextProperty, new Binding("CódigoProduto", stringFormat: "Cód. {0}"));
            descricao.Children.Add(codigo);
            grid.Children.Add(descricao);

            var valores = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(valores, 0);
            Grid.SetColumn(valores, 2);

            var quantidade = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Quantidade 3 is shown as "3x".
            quantidade.SetBinding(Label.TextProperty, new Binding("Quantidade", stringFormat: "{0}x"));
            valores.Children.Add(quantidade);

            var preco = new Label
            {
                AutomationId = "Preço",
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)ObterRecurso("OpenSansBold"),
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.End
            };
            // decimalParaMoedaConverter turns ValorProduto into the currency text shown in bold at
            // the right of the values stack.
            preco.SetBinding(Label.TextProperty,
                new Binding("ValorProduto", converter: (IValueConverter)ObterRecurso("decimalParaMoedaConverter")));
            valores.Children.Add(preco);
            grid.Children.Add(valores);

            // The divider spans all three columns of the 1-unit second row, so that row's height
            // sets its thickness.
            var divisor = new BoxView();
            Grid.SetRow(divisor, 1);
            Grid.SetColumn(divisor, 0);
            Grid.SetColumnSpan(divisor, 3);
            grid.Children.Add(divisor);

            return grid;
        }

        /// <summary>
        /// Returns the page resource when the page's dictionary has the key. Otherwise it falls
        /// back to the application dictionary, whose indexer throws when the key is missing. If
        /// there is no current Application, the result is null.
        /// </summary>
        private object ObterRecurso(string chave)
        {
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return valor;
            return Application.Current?.Resources[chave];
        }
    }
}

/*
 * Builds in code the view for one purchased item on the purchase details page. It shows a product
 * image beside a details grid with title, code, unit price, quantity, total, size, colour and a
 * red notice, and puts a one-unit separator underneath. Each shown value comes from a binding path
 * string, so whatever BindingContext the returned view gets must expose members such as Produto,
 * PreçoUnitário, Quantidade, ValorTotal, Tamanho and MovimentacaoEnviada. Styles, fonts and
 * colours are looked up through ObterRecurso, which checks the page's resources first and then the
 * application's.
 */
using System;

using FFImageLoading.Forms;

using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesCompraPage : ContentPage {

        /// <summary>
        /// Looks up a resource by key in two places. The page dictionary is checked with
        /// TryGetValue so that a key missing there falls through quietly. The application
        /// dictionary is read with the indexer, which throws when the key is in neither place.
        /// Callers cast the result directly to Style, string or Color, so a resource of a different
        /// type fails with an InvalidCastException.
        /// </summary>
        private object ObterRecurso(string chave)
        {
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return valor;

            return Application.Current.Resources[chave];
        }

        /// <summary>
        /// Each call builds a new, unshared element tree and sets no BindingContext. Bindings
        /// inside it resolve only once the caller assigns or passes down an item object. The
        /// structure is outer StackLayout, then a two-column grid (image, details), then a five-row
        /// details grid, and the separator comes last.
        /// </summary>
        private View CriarItemCompra()
        {
            var itemLayout = new StackLayout();

            var gridItem = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                ColumnSpacing = 0
            };
            gridItem.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Star weights of 0.8 and 2 split the row width in a 0.8:2.8 ratio. At 280 units wide,
            // for example, the image column gets 80 and the details column gets 200.
            gridItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
            gridItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            // The image is cached for one day and decoded at about its 60x60 view size. It falls
            // back to the "placeholder" file when loading fails.
            var imagemProduto = new CachedImage
            {
                Margin = new Thickness(0, 0, 5, 0),
                CacheDuration = TimeSpan.FromDays(1),
                DownsampleToViewSize = true,
                ErrorPlaceholder = ImageSource.FromFile("placeholder"),
                HeightRequest = 60,
                WidthRequest = 60,
                Aspect = Aspect.AspectFit
            };
            // The nested path reads Produto first. If Produto is null, the binding yields no
            // source and the error placeholder or an empty image is shown.
            imagemProduto.SetBinding(CachedImage.SourceProperty, "Produto.ImagemPrincipalEstatica");
            imagemProduto.VerticalOptions = LayoutOptions.Center;
            Grid.SetRow(imagemProduto, 0);
            Grid.SetColumn(imagemProduto, 0);
            gridItem.Children.Add(imagemProduto);

            var detalhesLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 10, 0)
            };
            // The details column's position is set now, but the layout is added to gridItem only
            // at the end, after its inner grid is filled.
            Grid.SetRow(detalhesLayout, 0);
            Grid.SetColumn(detalhesLayout, 1);

            var gridDetalhes = new Grid();
            // The title row has a fixed height of 40. The four Star rows below share the remaining
            // height equally: code/price, quantity/total, size/colour and the notice.
            gridDetalhes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            gridDetalhes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridDetalhes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridDetalhes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridDetalhes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridDetalhes.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridDetalhes.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var labelTitulo = new Label
            {
                AutomationId = "Título",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Header, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Style = (Style)ObterRecurso("TextoCatalogoPage")
            };
            labelTitulo.SetBinding(Label.TextProperty, "Produto.TítuloCompleto");
            Grid.SetRow(labelTitulo, 0);
            Grid.SetColumn(labelTitulo, 0);
            // The title spans both columns, so a long product title can use the full details
            // width.
            Grid.SetColumnSpan(labelTitulo, 2);
            gridDetalhes.Children.Add(labelTitulo);

            var labelCodigo = new Label
            {
                AutomationId = "Código",
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                Padding = new Thickness(0),
                Style = (Style)ObterRecurso("TextoCatalogoPage")
            };
            // The "{0}" format only turns the bound value into text, without adding any prefix or
            // number formatting.
            labelCodigo.SetBinding(Label.TextProperty, "CódigoCompletoProduto", stringFormat: "{0}");
            labelCodigo.VerticalOptions = LayoutOptions.Center;
            labelCodigo.VerticalTextAlignment = TextAlignment.Center;
            labelCodigo.HorizontalTextAlignment = TextAlignment.Start;
            labelCodigo.HorizontalOptions = LayoutOptions.Start;
            Grid.SetRow(labelCodigo, 1);
            Grid.SetColumn(labelCodigo, 0);
            Grid.SetColumnSpan(labelCodigo, 2);
            gridDetalhes.Children.Add(labelCodigo);

            var labelPrecoUnitario = new Label
            {
                FontFamily = (string)ObterRecurso("OpenSansBold"),
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                Style = (Style)ObterRecurso("TextoCatalogoPage"),
                Padding = new Thickness(0),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // "{0:C}" formats with the current culture's currency pattern. Under pt-BR, for
            // example, 19.9 becomes "R$ 19,90".
            labelPrecoUnitario.SetBinding(Label.TextProperty, "PreçoUnitário", stringFormat: "{0:C}");
            Grid.SetRow(labelPrecoUnitario, 1);
            Grid.SetColumn(labelPrecoUnitario, 1);
            gridDetalhes.Children.Add(labelPrecoUnitario);

            var quantidadeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // No column is set, so the layout starts at column 0 and spans both columns of the
            // row.
            Grid.SetRow(quantidadeLayout, 2);
            Grid.SetColumnSpan(quantidadeLayout, 2);

            var gridQuantidade = new Grid
            {
                ColumnSpacing = 0
            };
            gridQuantidade.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridQuantidade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The label column takes the free width (Star), while the quantity column only takes
            // what its text needs (Auto).
            gridQuantidade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var rotuloQuantidadeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(rotuloQuantidadeLayout, 0);
            Grid.SetColumn(rotuloQuantidadeLayout, 0);

            var labelRotuloQuantidade = new Label
            {
                FontFamily = (string)ObterRecurso("OpenSansBold"),
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Style = (Style)ObterRecurso("TextoCatalogoPage"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.NoWrap,
                Text = "Qtde: "
            };
            rotuloQuantidadeLayout.Children.Add(labelRotuloQuantidade);
            gridQuantidade.Children.Add(rotuloQuantidadeLayout);

            var valorQuantidadeLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(valorQuantidadeLayout, 0);
            Grid.SetColumn(valorQuantidadeLayout, 1);

            var labelQuantidade = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The quantity is shown through a Span inside a FormattedString. The Span's binding
            // resolves against the context inherited from its label.
            var spanQuantidade = new Span();
            spanQuantidade.SetBinding(Span.TextProperty, "Quantidade");
            var textoQuantidade = new FormattedString();
            textoQuantidade.Spans.Add(spanQuantidade);
            labelQuantidade.FormattedText = textoQuantidade;
            valorQuantidadeLayout.Children.Add(labelQuantidade);
            gridQuantidade.Children.Add(valorQuantidadeLayout);

            quantidadeLayout.Children.Add(gridQuantidade);

            var labelValorTotal = new Label
            {
                FontFamily = (string)ObterRecurso("OpenSansBold"),
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                Style = (Style)ObterRecurso("TextoCatalogoPage"),
                Padding = new Thickness(0),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            labelValorTotal.SetBinding(Label.TextProperty, "ValorTotal", stringFormat: "{0:C}");
            // The total follows the quantity grid in the horizontal stack. EndAndExpand pushes it
            // to the right edge, on the same line as the quantity.
            quantidadeLayout.Children.Add(labelValorTotal);
            gridDetalhes.Children.Add(quantidadeLayout);

            var tamanhoCorLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(tamanhoCorLayout, 3);
            Grid.SetColumnSpan(tamanhoCorLayout, 2);

            var labelTamanho = new Label
            {
                Style = (Style)ObterRecurso("TextoCatalogoPage")
            };
            // The format string adds the "Tamanho: " prefix to the bound size value. For example,
            // a size of "M" shows as "Tamanho: M".
            labelTamanho.SetBinding(Label.TextProperty, "Tamanho", stringFormat: "Tamanho: {0}");
            labelTamanho.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            labelTamanho.VerticalOptions = LayoutOptions.Center;
            labelTamanho.VerticalTextAlignment = TextAlignment.Center;
            labelTamanho.HorizontalTextAlignment = TextAlignment.Start;
            labelTamanho.HorizontalOptions = LayoutOptions.Start;
            Grid.SetRow(labelTamanho, 3);
            Grid.SetColumn(labelTamanho, 0);
            tamanhoCorLayout.Children.Add(labelTamanho);

            var labelCor = new Label
            {
                Style = (Style)ObterRecurso("TextoCatalogoPage")
            };
            labelCor.SetBinding(Label.TextProperty, "Produto.DescricaoCorComercial");
            labelCor.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            labelCor.VerticalOptions = LayoutOptions.Center;
            labelCor.VerticalTextAlignment = TextAlignment.Center;
            labelCor.HorizontalTextAlignment = TextAlignment.End;
            // Start for the size and EndAndExpand for the colour keep the two labels at opposite
            // ends of the same horizontal line.
            labelCor.HorizontalOptions = LayoutOptions.EndAndExpand;
            Grid.SetRow(labelCor, 3);
            Grid.SetColumn(labelCor, 1);
            tamanhoCorLayout.Children.Add(labelCor);
            gridDetalhes.Children.Add(tamanhoCorLayout);

            var labelItemIncluido = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.Red,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // The notice is visible only while MovimentacaoEnviada is true, so it appears or
            // disappears as that property changes.
            labelItemIncluido.SetBinding(VisualElement.IsVisibleProperty, "MovimentacaoEnviada");
            // The text is resolved once, through TranslateExtension, when the row is built. It is
            // a fixed value, not a binding.
            labelItemIncluido.Text = (string)new TranslateExtension { Text = "ItemJaInlcuidoMaleta" }.ProvideValue(null);
            Grid.SetRow(labelItemIncluido, 4);
            Grid.SetColumnSpan(labelItemIncluido, 2);
            gridDetalhes.Children.Add(labelItemIncluido);

            detalhesLayout.Children.Add(gridDetalhes);
            gridItem.Children.Add(detalhesLayout);
            itemLayout.Children.Add(gridItem);

            // A 1-unit-high StackLayout filled with the "CorSeparador" colour acts as the line
            // between consecutive items.
            var separador = new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = (Color)ObterRecurso("CorSeparador")
            };
            itemLayout.Children.Add(separador);

            // The caller receives the outer StackLayout holding the item grid and the separator.
            return itemLayout;
        }
    }
}

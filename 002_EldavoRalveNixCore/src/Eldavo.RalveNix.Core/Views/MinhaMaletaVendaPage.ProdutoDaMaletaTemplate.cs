/*
 * Builds in code the view for one item of MinhaMaletaVendaPage: a cached image, title, code, price
 * labels, a quantity stepper with its total, size and color, and a delete glyph, framed by two
 * thin separators. LoadDataTemplate creates this tree and returns its root, binding most values to
 * the item's own binding context. The three tap commands instead bind through the BindingContext
 * of the element that FindPage locates by the name "page". Styles, colors, fonts and converters
 * come from FindResource<T>, which searches parentValues and then the application resources.
 * parentValues must therefore be set before LoadDataTemplate runs, because both helpers iterate
 * it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class MinhaMaletaVendaPage : ContentPage
    {
        private sealed partial class ProdutoDaMaletaTemplate
        {
            /// <summary>
            /// Chain of enclosing objects, walked in array order by FindPage and FindResource; the
            /// first match wins, so earlier entries override later ones and the application
            /// resources.
            /// </summary>
            internal object[] parentValues;
            internal MinhaMaletaVendaPage root;

            /// <summary>
            /// Returns a new StackLayout on each call. Its children are, in order, the top
            /// separator, gridItem and the bottom separator.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Computed once and reused as the font size of every caption-sized label, so all
                // of them change together.
                double tamanhoCaption = Device.GetNamedSize(NamedSize.Caption, typeof(Label));

                var layoutRaiz = new StackLayout();

                var separadorSuperior = new StackLayout { HeightRequest = 1d };
                separadorSuperior.BackgroundColor = FindResource<Color>("CorSeparador");
                layoutRaiz.Children.Add(separadorSuperior);

                var gridItem = new Grid
                {
                    Margin = new Thickness(0d, 0d, 0d, 0d),
                    ColumnSpacing = 0d
                };
                // Row 0 is the only row, so the image, details and delete glyph all share it. The
                // 0.8* and 2* columns split the width in a ratio of 0.8 to 2.8; a 280-unit row
                // gives about 80 for the image and 200 for the details.
                gridItem.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
                gridItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                // DownsampleToViewSize decodes the image at about the 100x100 request instead of
                // full size. CacheDuration keeps the downloaded file for ten days.
                // ErrorPlaceholder is shown when loading the bound source fails.
                var imagemProduto = new FFImageLoading.Forms.CachedImage
                {
                    WidthRequest = 100d,
                    HeightRequest = 100d,
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("placeholder"),
                    CacheDuration = TimeSpan.FromDays(10),
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true
                };
                Grid.SetRow(imagemProduto, 0);
                Grid.SetColumn(imagemProduto, 0);
                // The source comes from the item's Produto.ImagemPrincipal, so it reloads whenever
                // the item changes.
                imagemProduto.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Produto.ImagemPrincipal"));
                imagemProduto.VerticalOptions = LayoutOptions.Center;
                gridItem.Children.Add(imagemProduto);

                var detalhes = new StackLayout { Margin = new Thickness(10d, 0d, 10d, 0d) };
                Grid.SetRow(detalhes, 0);
                Grid.SetColumn(detalhes, 1);

                var gridDetalhes = new Grid();
                // Row 0 is fixed at 30 for the title, and rows 1 to 3 share the rest equally.
                // Columns weighted 1, 1, 0.2 and 0.1 give 100, 100, 20 and 10 for a 230-unit
                // width. The title spans all four columns, while the lower rows span only the
                // first two.
                gridDetalhes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                gridDetalhes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                gridDetalhes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                gridDetalhes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                gridDetalhes.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                gridDetalhes.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridDetalhes.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
                gridDetalhes.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });

                var titulo = new Label
                {
                    AutomationId = "Título",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = tamanhoCaption
                };
                Grid.SetRow(titulo, 0);
                Grid.SetColumn(titulo, 0);
                Grid.SetColumnSpan(titulo, 4);
                titulo.Style = FindResource<Style>("TextoCatalogoPage");
                titulo.SetBinding(Label.TextProperty, new Binding("Produto.TítuloCompleto"));
                gridDetalhes.Children.Add(titulo);

                var codigo = new Label
                {
                    AutomationId = "Código",
                    FontSize = tamanhoCaption,
                    Padding = new Thickness(0d, 5d, 0d, 0d)
                };
                Grid.SetRow(codigo, 1);
                Grid.SetColumn(codigo, 0);
                Grid.SetColumnSpan(codigo, 2);
                codigo.Style = FindResource<Style>("TextoCatalogoPage");
                // A "{0}" format turns the bound value into its plain string form.
                codigo.SetBinding(Label.TextProperty, new Binding("CódigoCompletoProduto", stringFormat: "{0}"));
                codigo.VerticalOptions = LayoutOptions.Center;
                codigo.VerticalTextAlignment = TextAlignment.Center;
                codigo.HorizontalTextAlignment = TextAlignment.Start;
                codigo.HorizontalOptions = LayoutOptions.Start;
                gridDetalhes.Children.Add(codigo);

                // No column is set, so this sits in column 0 of row 1 in the same cell as codigo.
                // codigo is aligned to the start, and these prices are pushed to the end.
                var precos = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(precos, 1);
                Grid.SetColumnSpan(precos, 2);

                var preco = new Label { AutomationId = "Preço" };
                // This label shows only when NãoÉPromoção is true. precoDe and precoPor show on
                // ÉPromoção, so either one regular price or a crossed-out old price and a new one
                // appears.
                preco.SetBinding(VisualElement.IsVisibleProperty, new Binding("Produto.NãoÉPromoção"));
                preco.FontSize = tamanhoCaption;
                preco.Style = FindResource<Style>("TextoCatalogoPage");
                // The decimal price is formatted by the decimalParaMoedaConverter resource.
                // FindResource<IValueConverter> returns null if the key is missing.
                preco.SetBinding(Label.TextProperty, new Binding("Produto.Preço", converter: FindResource<IValueConverter>("decimalParaMoedaConverter")));
                preco.VerticalOptions = LayoutOptions.Center;
                preco.VerticalTextAlignment = TextAlignment.Center;
                preco.HorizontalOptions = LayoutOptions.EndAndExpand;
                precos.Children.Add(preco);

                var precoDe = new Label { AutomationId = "PreçoPromocional" };
                precoDe.SetBinding(VisualElement.IsVisibleProperty, new Binding("Produto.ÉPromoção"));
                precoDe.FontSize = tamanhoCaption;
                precoDe.Style = FindResource<Style>("TextoCatalogoPage");
                precoDe.VerticalOptions = LayoutOptions.EndAndExpand;
                precoDe.VerticalTextAlignment = TextAlignment.End;
                precoDe.HorizontalTextAlignment = TextAlignment.End;
                precoDe.HorizontalOptions = LayoutOptions.EndAndExpand;
                // Both spans carry Strikethrough, so the "De " prefix and the bound Produto.Preço
                // are crossed out together.
                var textoPrecoDe = new FormattedString();
                textoPrecoDe.Spans.Add(new Span { Text = "De ", TextDecorations = TextDecorations.Strikethrough });
                var valorPrecoDe = new Span();
                valorPrecoDe.SetBinding(Span.TextProperty, new Binding("Produto.Preço", converter: FindResource<IValueConverter>("decimalParaMoedaConverter")));
                valorPrecoDe.TextDecorations = TextDecorations.Strikethrough;
                textoPrecoDe.Spans.Add(valorPrecoDe);
                precoDe.FormattedText = textoPrecoDe;
                precos.Children.Add(precoDe);

                var precoPor = new Label
                {
                    Padding = new Thickness(10d, 0d, 0d, 0d),
                    AutomationId = "PreçoPromocional"
                };
                precoPor.SetBinding(VisualElement.IsVisibleProperty, new Binding("Produto.ÉPromoção"));
                precoPor.FontSize = tamanhoCaption;
                precoPor.VerticalOptions = LayoutOptions.Center;
                precoPor.VerticalTextAlignment = TextAlignment.Center;
                precoPor.HorizontalTextAlignment = TextAlignment.End;
                precoPor.HorizontalOptions = LayoutOptions.End;
                precoPor.TextColor = Color.Red;
                // Only the bound span shows Produto.PreçoPromoção. The label's red TextColor
                // applies to the whole "Por " text.
                var textoPrecoPor = new FormattedString();
                textoPrecoPor.Spans.Add(new Span { Text = "Por " });
                var valorPrecoPor = new Span();
                valorPrecoPor.SetBinding(Span.TextProperty, new Binding("Produto.PreçoPromoção", converter: FindResource<IValueConverter>("decimalParaMoedaConverter")));
                textoPrecoPor.Spans.Add(valorPrecoPor);
                precoPor.FormattedText = textoPrecoPor;
                precos.Children.Add(precoPor);

                gridDetalhes.Children.Add(precos);

                var quantidade = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(quantidade, 2);
                Grid.SetColumnSpan(quantidade, 2);

                // The star column holds the "Qtde:" label and takes the leftover width. The Auto
                // column sizes to the minus/value/plus stepper.
                var gridQuantidade = new Grid { ColumnSpacing = 0d };
                gridQuantidade.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridQuantidade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                gridQuantidade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var rotuloQuantidadeLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(rotuloQuantidadeLayout, 0);
                Grid.SetColumn(rotuloQuantidadeLayout, 0);

                var rotuloQuantidade = new Label();
                rotuloQuantidade.FontFamily = FindResource<string>("OpenSansBold");
                rotuloQuantidade.FontSize = tamanhoCaption;
                rotuloQuantidade.FontAttributes = FontAttributes.Bold;
                rotuloQuantidade.Style = FindResource<Style>("TextoCatalogoPage");
                rotuloQuantidade.VerticalTextAlignment = TextAlignment.Center;
                rotuloQuantidade.HorizontalOptions = LayoutOptions.StartAndExpand;
                rotuloQuantidade.LineBreakMode = LineBreakMode.NoWrap;
                rotuloQuantidade.Text = "Qtde:";
                rotuloQuantidadeLayout.Children.Add(rotuloQuantidade);
                gridQuantidade.Children.Add(rotuloQuantidadeLayout);

                var contador = new StackLayout
                {
                    Margin = new Thickness(0d, 0d, 0d, 0d),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(contador, 0);
                Grid.SetColumn(contador, 1);

                var botaoDiminuir = new Xamarin.Forms.PancakeView.PancakeView { Padding = new Thickness(10d, 0d, 10d, 0d) };
                var toqueDiminuir = new TapGestureRecognizer();
                // The command lives on the page's BindingContext, not on the row item. FindPage
                // supplies that page as the binding source, and the "." parameter passes the row's
                // own binding context to the command.
                toqueDiminuir.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DiminuirProdutoMaMaletaCommand", source: FindPage()));
                toqueDiminuir.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                botaoDiminuir.GestureRecognizers.Add(toqueDiminuir);

                var iconeDiminuir = new Label();
                iconeDiminuir.FontFamily = FindResource<string>("EldavoFontIcon");
                iconeDiminuir.FontSize = 20d;
                iconeDiminuir.HorizontalTextAlignment = TextAlignment.Center;
                iconeDiminuir.Style = FindResource<Style>("botãoContadorStyle");
                // A glyph from the EldavoFontIcon font family; it renders correctly only with that
                // font.
                iconeDiminuir.Text = "\uE818";
                iconeDiminuir.VerticalOptions = LayoutOptions.Center;
                // When the bound Quantidade matches the value "0", the setter makes this icon
                // label disabled. The trigger reverts when Quantidade changes away from it.
                var quantidadeZero = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Quantidade"),
                    Value = "0"
                };
                quantidadeZero.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                iconeDiminuir.Triggers.Add(quantidadeZero);
                botaoDiminuir.Content = iconeDiminuir;
                contador.Children.Add(botaoDiminuir);

                var valorQuantidade = new Label();
                // Shows the current Quantidade between the two buttons, so it updates when the
                // item's property notifies.
                valorQuantidade.SetBinding(Label.TextProperty, new Binding("Quantidade"));
                valorQuantidade.VerticalTextAlignment = TextAlignment.Center;
                valorQuantidade.VerticalOptions = LayoutOptions.Center;
                contador.Children.Add(valorQuantidade);

                var botaoAumentar = new Xamarin.Forms.PancakeView.PancakeView { Padding = new Thickness(10d, 0d, 10d, 0d) };
                var toqueAumentar = new TapGestureRecognizer();
                // Same pattern as the minus button, but bound to the page's
                // AumentarProdutoNaMaletaCommand with the row item as parameter.
                toqueAumentar.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AumentarProdutoNaMaletaCommand", source: FindPage()));
                toqueAumentar.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                botaoAumentar.GestureRecognizers.Add(toqueAumentar);

                var iconeAumentar = new Label();
                iconeAumentar.FontFamily = FindResource<string>("EldavoFontIcon");
                iconeAumentar.FontSize = 20d;
                iconeAumentar.HorizontalTextAlignment = TextAlignment.Center;
                iconeAumentar.Style = FindResource<Style>("botãoContadorStyle");
                iconeAumentar.Text = "\uE816";
                iconeAumentar.VerticalOptions = LayoutOptions.Center;
                botaoAumentar.Content = iconeAumentar;
                contador.Children.Add(botaoAumentar);

                gridQuantidade.Children.Add(contador);
                quantidade.Children.Add(gridQuantidade);

                var valorTotal = new Label();
                valorTotal.FontFamily = FindResource<string>("OpenSansBold");
                valorTotal.FontSize = tamanhoCaption;
                valorTotal.Style = FindResource<Style>("TextoCatalogoPage");
                valorTotal.Padding = new Thickness(0d);
                valorTotal.FontAttributes = FontAttributes.Bold;
                valorTotal.VerticalTextAlignment = TextAlignment.Center;
                valorTotal.HorizontalOptions = LayoutOptions.EndAndExpand;
                valorTotal.LineBreakMode = LineBreakMode.NoWrap;
                // "{0:C}" formats through the current culture's currency rules, unlike the prices
                // above, which use decimalParaMoedaConverter.
                valorTotal.SetBinding(Label.TextProperty, new Binding("ValorTotal", stringFormat: "{0:C}"));
                quantidade.Children.Add(valorTotal);

                gridDetalhes.Children.Add(quantidade);

                var tamanhoCor = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(tamanhoCor, 3);
                Grid.SetColumnSpan(tamanhoCor, 2);

                var tamanho = new Label();
                tamanho.Style = FindResource<Style>("TextoCatalogoPage");
                // A format string prefixes the bound size, so a Tamanho of M shows as "Tamanho:
                // M".
                tamanho.SetBinding(Label.TextProperty, new Binding("Tamanho", stringFormat: "Tamanho: {0}"));
                tamanho.FontSize = tamanhoCaption;
                tamanho.VerticalOptions = LayoutOptions.Center;
                tamanho.VerticalTextAlignment = TextAlignment.Center;
                tamanho.HorizontalTextAlignment = TextAlignment.Start;
                tamanho.HorizontalOptions = LayoutOptions.Start;
                tamanhoCor.Children.Add(tamanho);

                var cor = new Label();
                cor.Style = FindResource<Style>("TextoCatalogoPage");
                cor.SetBinding(Label.TextProperty, new Binding("DescricaoCorComercial"));
                cor.FontSize = tamanhoCaption;
                cor.VerticalOptions = LayoutOptions.Center;
                cor.VerticalTextAlignment = TextAlignment.Center;
                cor.HorizontalTextAlignment = TextAlignment.End;
                cor.HorizontalOptions = LayoutOptions.EndAndExpand;
                tamanhoCor.Children.Add(cor);

                gridDetalhes.Children.Add(tamanhoCor);
                detalhes.Children.Add(gridDetalhes);
                gridItem.Children.Add(detalhes);

                // Placed in the same gridItem cell as detalhes and added after it, so it is laid
                // over the details. EndAndExpand pushes it to the right edge, and the 15-unit
                // padding enlarges the tap area.
                var excluir = new Label { Padding = new Thickness(15d, 15d, 15d, 15d) };
                Grid.SetColumn(excluir, 1);
                Grid.SetRow(excluir, 0);
                excluir.FontFamily = FindResource<string>("EldavoFontIcon");
                excluir.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                excluir.HorizontalTextAlignment = TextAlignment.Center;
                excluir.VerticalTextAlignment = TextAlignment.Center;
                excluir.HorizontalOptions = LayoutOptions.EndAndExpand;
                excluir.VerticalOptions = LayoutOptions.CenterAndExpand;
                excluir.Text = "\uE824";
                excluir.TextColor = FindResource<Color>("CorTextoEscuro");
                var toqueExcluir = new TapGestureRecognizer();
                // Bound like the stepper commands: ExcluirProdutoCommand on the page's
                // BindingContext receives the row item as its parameter.
                toqueExcluir.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ExcluirProdutoCommand", source: FindPage()));
                toqueExcluir.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                excluir.GestureRecognizers.Add(toqueExcluir);
                gridItem.Children.Add(excluir);

                layoutRaiz.Children.Add(gridItem);

                var separadorInferior = new StackLayout { HeightRequest = 1d };
                separadorInferior.BackgroundColor = FindResource<Color>("CorSeparador");
                layoutRaiz.Children.Add(separadorInferior);

                return layoutRaiz;
            }

            /// <summary>
            /// Returns the first object named "page" in the NameScope of any BindableObject in
            /// parentValues. If no scope holds that name, it returns null and the three command
            /// bindings get a null source.
            /// </summary>
            private object FindPage()
            {
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        // Entries without a name scope give null here, and the conditional access
                        // skips them instead of throwing.
                        var scope = NameScope.GetNameScope(bindable);
                        var found = scope?.FindByName("page");
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// Searches each IResourcesProvider in parentValues in order, then Application.Current,
            /// and returns null when no dictionary has the key.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    // Providers whose resources have not been created are skipped before Resources
                    // is read. An element without its own dictionary is not searched.
                    if (parent is IResourcesProvider provider && provider.IsResourcesCreated
                        && provider.Resources.TryGetValue(key, out var value))
                        return value;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                return null;
            }

            /// <summary>
            /// OnPlatform&lt;T&gt; and OnIdiom&lt;T&gt; values resolve through their implicit
            /// conversion to T for the current platform or idiom. Any other value is cast directly.
            /// A missing key with a value type such as Color makes the unboxing cast throw, and a
            /// value of another type throws InvalidCastException.
            /// </summary>
            private T FindResource<T>(string key)
            {
                var value = FindResource(key);
                if (value is OnPlatform<T> onPlatform)
                    return onPlatform;
                if (value is OnIdiom<T> onIdiom)
                    return onIdiom;
                return (T)value;
            }
        }
    }
}

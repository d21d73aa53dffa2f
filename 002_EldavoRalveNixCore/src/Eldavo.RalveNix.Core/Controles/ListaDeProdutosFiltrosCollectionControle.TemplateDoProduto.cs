/*
 * Builds, in code, the visual tree for one product row of a collection list, bound to the row's
 * item through property paths such as EstáSelecionado, ImagemPrincipal, Preço and ÉPromoção.
 * LoadDataTemplate returns a Grid whose left column holds the product image under a selection
 * overlay and whose right column stacks the title, a code-and-price line, stock text and a
 * separator. Colors and the currency converter are read once through Recurso from the
 * application's resources when the tree is built. Fonts, text colors and styles are set with
 * SetDynamicResource, so they keep following later resource changes.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
    public partial class ListaDeProdutosFiltrosCollectionControle : ContentView
    {
        private sealed class TemplateDoProduto
        {
            /// <summary>
            /// Returns the root as object, matching the Func&lt;object&gt; shape a Xamarin.Forms
            /// DataTemplate accepts. Every call builds a new, independent tree, so each row gets
            /// its own controls and bindings.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid { Margin = new Thickness(0) };
                // Touch feedback on the whole row: a 250 ms animation that shrinks it to 90% size
                // and 60% opacity while pressed.
                grid.SetValue(TouchEffect.AnimationDurationProperty, 250);
                grid.SetValue(TouchEffect.PressedScaleProperty, 0.9);
                grid.SetValue(TouchEffect.PressedOpacityProperty, 0.6);
                // Column 0 is fixed at 135 to match the 135x135 image and overlay. Column 1 takes
                // the remaining width for the details.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(135) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The two triggers compare the bound EstáSelecionado against the strings "True"
                // and "False" to pick the row background. Their colors come from Recurso once, at
                // build time, so a later change to those resources does not reach rows already
                // built.
                var selecionado = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("EstáSelecionado"),
                    Value = "True"
                };
                selecionado.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Recurso("CorPrincipalOpacidadeBaixa")
                });
                grid.Triggers.Add(selecionado);

                var naoSelecionado = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("EstáSelecionado"),
                    Value = "False"
                };
                naoSelecionado.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Recurso("BackgroundColorCatalogo")
                });
                grid.Triggers.Add(naoSelecionado);

                var areaDaImagem = new AbsoluteLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // No row is set, so the image area sits in row 0 of the outer grid.
                Grid.SetColumn(areaDaImagem, 0);

                // Images are cached for one day and decoded at the 135x135 view size. If loading
                // fails, the "placeholder" source is shown.
                var imagem = new CachedImage
                {
                    Margin = new Thickness(0, 0, 5, 0),
                    CacheDuration = TimeSpan.FromDays(1),
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("placeholder"),
                    HeightRequest = 135,
                    WidthRequest = 135,
                    VerticalOptions = LayoutOptions.Center
                };
                imagem.SetBinding(CachedImage.SourceProperty, new Binding("ImagemPrincipal"));
                areaDaImagem.Children.Add(imagem);

                // Semi-opaque white square laid over the image to mark a selected row. It is drawn
                // on top because it is added to the AbsoluteLayout after the image.
                var marcaDeSelecao = new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HeightRequest = 135,
                    WidthRequest = 135,
                    BackgroundColor = Color.White,
                    HasShadow = false,
                    Opacity = 0.8,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                // Proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All stretch the overlay
                // across the whole AbsoluteLayout, whatever its measured size.
                AbsoluteLayout.SetLayoutBounds(marcaDeSelecao, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(marcaDeSelecao, AbsoluteLayoutFlags.All);
                // The overlay shows only while the item's EstáSelecionado is true, the same flag
                // the background triggers use.
                marcaDeSelecao.SetBinding(VisualElement.IsVisibleProperty, new Binding("EstáSelecionado"));

                var iconeSelecionado = new Label
                {
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = "\uE811",
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The icon glyph depends on the font family found under this resource key.
                iconeSelecionado.SetDynamicResource(Label.FontFamilyProperty, "EldavoFontIcon");
                iconeSelecionado.SetDynamicResource(Label.TextColorProperty, "CorPrincipal");
                marcaDeSelecao.Content = iconeSelecionado;
                areaDaImagem.Children.Add(marcaDeSelecao);
                grid.Children.Add(areaDaImagem);

                var detalhes = new StackLayout();
                Grid.SetColumn(detalhes, 1);
                Grid.SetRow(detalhes, 0);

                var titulo = new Label
                {
                    Margin = new Thickness(0, 5, 16, 0),
                    AutomationId = "Título",
                    LineBreakMode = LineBreakMode.WordWrap
                };
                titulo.SetDynamicResource(Label.FontFamilyProperty, "OpenSansSemiBold");
                titulo.SetDynamicResource(VisualElement.StyleProperty, "TextoCatalogoPage");
                titulo.SetBinding(Label.TextProperty, new Binding("TítuloCompleto"));
                Grid.SetRow(titulo, 0);
                detalhes.Children.Add(titulo);

                // Three rows: the code-and-price line, the stock line, and a fixed 1-unit row for
                // the separator at the bottom.
                var gradeDeInformacoes = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
                Grid.SetRow(gradeDeInformacoes, 1);
                gradeDeInformacoes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gradeDeInformacoes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gradeDeInformacoes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var linhaDoCodigo = new StackLayout
                {
                    Margin = new Thickness(0, 5, 16, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                Grid.SetRow(linhaDoCodigo, 0);

                // The as-cast yields null when the key is missing or the resource is not an
                // IValueConverter. The price bindings below then show Preço and PreçoPromoção
                // without conversion.
                var conversorDeMoeda = Recurso("DecimalParaMoedaConverter") as IValueConverter;

                var codigo = new Label
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    Padding = new Thickness(0),
                    AutomationId = "Código",
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Start
                };
                codigo.SetDynamicResource(VisualElement.StyleProperty, "TextoCatalogoPage");
                // stringFormat prefixes the code, so a CódigoProduto of 1234 displays as "Cód.
                // 1234".
                codigo.SetBinding(Label.TextProperty, new Binding("CódigoProduto", stringFormat: "Cód. {0}"));
                linhaDoCodigo.Children.Add(codigo);

                var iconeInativo = new Label
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Text = "\uE821"
                };
                iconeInativo.SetDynamicResource(Label.FontFamilyProperty, "EldavoFontIcon");
                // The icon appears next to the code only while the item's Inativo is true.
                iconeInativo.SetBinding(VisualElement.IsVisibleProperty, new Binding("Inativo"));
                iconeInativo.SetDynamicResource(Label.TextColorProperty, "CorDetalhe");
                linhaDoCodigo.Children.Add(iconeInativo);

                // Price labels: this one and the next show together when ÉPromoção is true, as
                // "De" plus the struck-through Preço followed by "Por" plus PreçoPromoção in red.
                // The third label shows the plain Preço when NãoÉPromoção is true. The two flags
                // are separate bindings, so which labels appear depends on the item keeping them
                // opposite.
                var precoOriginal = new Label
                {
                    AutomationId = "Preço",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                precoOriginal.SetBinding(VisualElement.IsVisibleProperty, new Binding("ÉPromoção"));
                precoOriginal.SetDynamicResource(Label.FontFamilyProperty, "OpenSansBold");
                precoOriginal.SetDynamicResource(VisualElement.StyleProperty, "TextoCatalogoPage");
                var textoPrecoOriginal = new FormattedString();
                // Both spans carry the strikethrough so "De " and the value are crossed out
                // together. The promotional label's spans have no decoration.
                textoPrecoOriginal.Spans.Add(new Span { Text = "De ", TextDecorations = TextDecorations.Strikethrough });
                var valorOriginal = new Span { TextDecorations = TextDecorations.Strikethrough };
                valorOriginal.SetBinding(Span.TextProperty, new Binding("Preço", converter: conversorDeMoeda));
                textoPrecoOriginal.Spans.Add(valorOriginal);
                precoOriginal.FormattedText = textoPrecoOriginal;
                linhaDoCodigo.Children.Add(precoOriginal);

                var precoPromocional = new Label
                {
                    AutomationId = "Preço",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.Red
                };
                precoPromocional.SetDynamicResource(Label.FontFamilyProperty, "OpenSansBold");
                precoPromocional.SetDynamicResource(VisualElement.StyleProperty, "TextoCatalogoPage");
                precoPromocional.SetBinding(VisualElement.IsVisibleProperty, new Binding("ÉPromoção"));
                var textoPrecoPromocional = new FormattedString();
                textoPrecoPromocional.Spans.Add(new Span { Text = "Por " });
                var valorPromocional = new Span();
                valorPromocional.SetBinding(Span.TextProperty, new Binding("PreçoPromoção", converter: conversorDeMoeda));
                textoPrecoPromocional.Spans.Add(valorPromocional);
                precoPromocional.FormattedText = textoPrecoPromocional;
                linhaDoCodigo.Children.Add(precoPromocional);

                var preco = new Label
                {
                    AutomationId = "Preço",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                preco.SetBinding(VisualElement.IsVisibleProperty, new Binding("NãoÉPromoção"));
                preco.SetDynamicResource(Label.FontFamilyProperty, "OpenSansBold");
                preco.SetDynamicResource(VisualElement.StyleProperty, "TextoCatalogoPage");
                // All three price labels use the same converter instance fetched above, and each
                // has AutomationId "Preço".
                preco.SetBinding(Label.TextProperty, new Binding("Preço", converter: conversorDeMoeda));
                linhaDoCodigo.Children.Add(preco);
                gradeDeInformacoes.Children.Add(linhaDoCodigo);

                // Single star row and column: the grid holds just the stock label, with a 15-unit
                // bottom margin separating it from the separator.
                var gradeDoEstoque = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 15),
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetRow(gradeDoEstoque, 1);
                gradeDoEstoque.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                gradeDoEstoque.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var estoque = new Label
                {
                    Margin = new Thickness(0, 0, 16, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(estoque, 0);
                Grid.SetColumn(estoque, 0);
                estoque.SetDynamicResource(Label.FontFamilyProperty, "OpenSansBold");
                // The stock text is shown only once DadosDoEstoqueAtualizados is true, so values
                // not yet loaded stay hidden. The text comes from a nested path through
                // DadosEstoque.
                estoque.SetBinding(VisualElement.IsVisibleProperty, new Binding("DadosDoEstoqueAtualizados"));
                estoque.SetBinding(Label.TextProperty, new Binding("DadosEstoque.DisponibilidadeDosEstoques"));
                gradeDoEstoque.Children.Add(estoque);
                gradeDeInformacoes.Children.Add(gradeDoEstoque);

                // A 1-unit translucent black line (alpha channel only, RGB zero) drawn in the
                // 1-unit third row as the divider between products.
                var separador = new BoxView
                {
                    Margin = new Thickness(0),
                    BackgroundColor = new Color(0, 0, 0, 0.11764705926179886),
                    HeightRequest = 1
                };
                Grid.SetRow(separador, 2);
                gradeDeInformacoes.Children.Add(separador);

                detalhes.Children.Add(gradeDeInformacoes);
                grid.Children.Add(detalhes);
                return grid;
            }

            /// <summary>
            /// Looks a key up directly in Application.Current.Resources and returns the value, or
            /// null when there is no application, no dictionary or no entry for the key. Unlike
            /// SetDynamicResource, the result is a one-time snapshot, so later resource
            /// replacements do not update values taken from it.
            /// </summary>
            private static object Recurso(string chave)
            {
                var recursos = Application.Current?.Resources;
                if (recursos != null && recursos.TryGetValue(chave, out object valor))
                {
                    return valor;
                }
                return null;
            }
        }
    }
}

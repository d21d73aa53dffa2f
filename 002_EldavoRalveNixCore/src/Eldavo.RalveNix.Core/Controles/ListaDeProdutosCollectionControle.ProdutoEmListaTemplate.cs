/*
 * Builds in code the view for one product row in a list: a two-column grid with the product image
 * on the left and title, code, prices and stock text on the right. Everything shown comes from
 * bindings against the row's BindingContext, so the tree is built once per template instance and
 * follows later property changes. Colours, fonts, styles and the currency converter are looked up
 * by key through Recurso at build time. Recurso searches parentValues first and then
 * Application.Current, so parentValues should be set before LoadDataTemplate runs if resources
 * defined on parent elements are to be found.
 */
namespace Eldavo.RalveNix.Core.Controles {
    using System;
    using FFImageLoading.Forms;
    using Xamarin.CommunityToolkit.Effects;
    using Xamarin.Forms;
    
    
    public partial class ListaDeProdutosCollectionControle : global::Xamarin.Forms.ContentView {
        
        private sealed partial class ProdutoEmListaTemplate {
            /// <summary>
            /// Elements or Application objects whose Resources dictionaries Recurso searches, in
            /// array order, before falling back to Application.Current; null is allowed and skips
            /// straight to that fallback.
            /// </summary>
            internal object[] parentValues;
            internal ListaDeProdutosCollectionControle root;
            
            /// <summary>
            /// Builds a fresh tree on every call and returns it as object, the shape a DataTemplate
            /// factory expects. Every Recurso call happens here, so a missing resource key throws
            /// while the item is being created, not later when it renders.
            /// </summary>
            internal object LoadDataTemplate() {
                var raiz = new Grid();
                raiz.SetValue(View.MarginProperty, new Thickness(0));
                // With TouchEffect, pressing the row animates it to 90% of its size and 60%
                // opacity over 250 ms.
                raiz.SetValue(TouchEffect.AnimationDurationProperty, 250);
                raiz.SetValue(TouchEffect.PressedScaleProperty, 0.9);
                raiz.SetValue(TouchEffect.PressedOpacityProperty, 0.6);
                // Column 0 is fixed at 135 to match the 135x135 image and selection frame placed
                // in it; column 1 takes all remaining width for the text.
                raiz.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(135) });
                raiz.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                raiz.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                raiz.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Two DataTriggers on EstáSelecionado swap the row background between a highlight
                // colour and the catalogue background. If the bound value matches neither Value,
                // as with null, neither setter applies and the Grid keeps its default background.
                var gatilhoSelecionado = new DataTrigger(typeof(Grid));
                gatilhoSelecionado.Binding = new Binding("EstáSelecionado");
                gatilhoSelecionado.Value = "True";
                gatilhoSelecionado.Setters.Add(new Setter {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Recurso("CorPrincipalOpacidadeBaixa")
                });
                raiz.Triggers.Add(gatilhoSelecionado);

                var gatilhoNaoSelecionado = new DataTrigger(typeof(Grid));
                gatilhoNaoSelecionado.Binding = new Binding("EstáSelecionado");
                gatilhoNaoSelecionado.Value = "False";
                gatilhoNaoSelecionado.Setters.Add(new Setter {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Recurso("BackgroundColorCatalogo")
                });
                raiz.Triggers.Add(gatilhoNaoSelecionado);

                // An AbsoluteLayout lets the selection frame sit on top of the image in the same
                // cell; the frame is added second, so it is drawn over the image.
                var areaImagem = new AbsoluteLayout();
                areaImagem.SetValue(Grid.ColumnProperty, 0);
                areaImagem.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                areaImagem.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);

                // FFImageLoading keeps loaded images cached for one day and downsamples them to
                // the 135x135 view size to limit memory. If the bound ImagemPrincipal fails to
                // load, the image source converted from the string "placeholder" is shown instead.
                var imagem = new CachedImage();
                imagem.SetValue(View.MarginProperty, new Thickness(0, 0, 5, 0));
                imagem.CacheDuration = TimeSpan.FromDays(1);
                imagem.DownsampleToViewSize = true;
                imagem.ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("placeholder");
                imagem.SetValue(VisualElement.HeightRequestProperty, 135.0);
                imagem.SetValue(VisualElement.WidthRequestProperty, 135.0);
                imagem.SetBinding(CachedImage.SourceProperty, new Binding("ImagemPrincipal"));
                imagem.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                areaImagem.Children.Add(imagem);

                var molduraSelecao = new Frame();
                molduraSelecao.SetValue(View.MarginProperty, new Thickness(0));
                molduraSelecao.SetValue(Layout.PaddingProperty, new Thickness(0));
                molduraSelecao.SetValue(VisualElement.HeightRequestProperty, 135.0);
                molduraSelecao.SetValue(VisualElement.WidthRequestProperty, 135.0);
                // Bounds (0, 0, 1, 1) with AbsoluteLayoutFlags.All are proportional, so the frame
                // covers the whole AbsoluteLayout. White at 0.8 opacity fades the image beneath
                // it, and only while EstáSelecionado is true, because IsVisible is bound to it.
                molduraSelecao.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0, 0, 1, 1));
                molduraSelecao.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
                molduraSelecao.SetValue(VisualElement.BackgroundColorProperty, Color.White);
                molduraSelecao.SetValue(Frame.HasShadowProperty, false);
                molduraSelecao.SetBinding(VisualElement.IsVisibleProperty, new Binding("EstáSelecionado"));
                molduraSelecao.SetValue(VisualElement.OpacityProperty, 0.8);
                molduraSelecao.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                molduraSelecao.SetValue(View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);

                // The icon is centred both ways inside the frame and takes its glyph from the icon
                // font resource and its colour from CorPrincipal.
                var iconeSelecao = new Label();
                iconeSelecao.FontFamily = (string)Recurso("EldavoFontIcon");
                iconeSelecao.SetValue(Label.FontSizeProperty, 16.0);
                iconeSelecao.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
                iconeSelecao.SetValue(Label.TextProperty, "\uE811");
                iconeSelecao.TextColor = (Color)Recurso("CorPrincipal");
                iconeSelecao.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                molduraSelecao.Content = iconeSelecao;
                areaImagem.Children.Add(molduraSelecao);
                raiz.Children.Add(areaImagem);

                // StackLayout stacks its children in the order they are added, so the title sits
                // above the price, stock and separator grid whatever Grid.Row values they carry.
                var detalhes = new StackLayout();
                detalhes.SetValue(Grid.ColumnProperty, 1);
                detalhes.SetValue(Grid.RowProperty, 0);

                var titulo = new Label();
                titulo.SetValue(View.MarginProperty, new Thickness(0, 5, 16, 0));
                titulo.SetValue(Element.AutomationIdProperty, "Título");
                titulo.SetValue(Label.LineBreakModeProperty, LineBreakMode.WordWrap);
                titulo.FontFamily = (string)Recurso("OpenSansSemiBold");
                titulo.Style = (Style)Recurso("TextoCatalogoPage");
                titulo.SetBinding(Label.TextProperty, new Binding("TítuloCompleto"));
                titulo.SetValue(Grid.RowProperty, 0);
                detalhes.Children.Add(titulo);

                // Rows are auto, auto and a fixed 1 unit; the last one holds the separator line.
                var conteudo = new Grid();
                conteudo.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                conteudo.SetValue(Grid.RowProperty, 1);
                conteudo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                conteudo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                conteudo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                // Holds the code, the inactive icon and the price labels side by side with zero
                // spacing. Which price labels appear depends on the ÉPromoção and NãoÉPromoção
                // bindings.
                var linhaPreco = new StackLayout();
                linhaPreco.SetValue(View.MarginProperty, new Thickness(0, 5, 16, 0));
                linhaPreco.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                linhaPreco.SetValue(StackLayout.SpacingProperty, 0.0);
                linhaPreco.SetValue(Grid.RowProperty, 0);

                var codigo = new Label();
                codigo.SetValue(View.MarginProperty, new Thickness(0, 0, 10, 0));
                codigo.SetValue(Label.PaddingProperty, new Thickness(0));
                codigo.SetValue(Element.AutomationIdProperty, "Código");
                codigo.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Caption, typeof(Label)));
                codigo.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
                codigo.Style = (Style)Recurso("TextoCatalogoPage");
                // The binding's format string prefixes the value; a CódigoProduto of 1234 is shown
                // as "Cód. 1234".
                codigo.SetBinding(Label.TextProperty, new Binding("CódigoProduto", stringFormat: "Cód. {0}"));
                linhaPreco.Children.Add(codigo);

                var iconeInativo = new Label();
                iconeInativo.SetValue(View.MarginProperty, new Thickness(0));
                iconeInativo.SetValue(Label.PaddingProperty, new Thickness(0));
                iconeInativo.FontFamily = (string)Recurso("EldavoFontIcon");
                // Shown only while Inativo is true.
                iconeInativo.SetBinding(VisualElement.IsVisibleProperty, new Binding("Inativo"));
                iconeInativo.SetValue(Label.TextProperty, "\uE821");
                iconeInativo.TextColor = (Color)Recurso("CorDetalhe");
                linhaPreco.Children.Add(iconeInativo);

                // On a promotion, this label and precoPromocao show together: a struck-through "De
                // " plus the original Preço, then a red "Por " plus PreçoPromoção. Example: Preço
                // 50 and PreçoPromoção 40 show both amounts as currency, with the 50 crossed out.
                // All three price labels share the AutomationId "Preço".
                var precoOriginal = new Label();
                precoOriginal.SetValue(Element.AutomationIdProperty, "Preço");
                precoOriginal.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
                precoOriginal.SetBinding(VisualElement.IsVisibleProperty, new Binding("ÉPromoção"));
                precoOriginal.FontFamily = (string)Recurso("OpenSansBold");
                precoOriginal.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Caption, typeof(Label)));
                precoOriginal.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                precoOriginal.Style = (Style)Recurso("TextoCatalogoPage");
                var textoPrecoOriginal = new FormattedString();
                var rotuloDe = new Span();
                rotuloDe.SetValue(Span.TextProperty, "De ");
                rotuloDe.SetValue(Span.TextDecorationsProperty, TextDecorations.Strikethrough);
                textoPrecoOriginal.Spans.Add(rotuloDe);
                var valorDe = new Span();
                // The strikethrough is set on each span, because the decoration belongs to the
                // span rather than to the label's formatted text as a whole.
                valorDe.SetBinding(Span.TextProperty, new Binding("Preço", converter: (IValueConverter)Recurso("DecimalParaMoedaConverter")));
                valorDe.SetValue(Span.TextDecorationsProperty, TextDecorations.Strikethrough);
                textoPrecoOriginal.Spans.Add(valorDe);
                precoOriginal.SetValue(Label.FormattedTextProperty, textoPrecoOriginal);
                linhaPreco.Children.Add(precoOriginal);

                var precoPromocao = new Label();
                precoPromocao.SetValue(Element.AutomationIdProperty, "Preço");
                precoPromocao.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
                precoPromocao.FontFamily = (string)Recurso("OpenSansBold");
                precoPromocao.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Caption, typeof(Label)));
                precoPromocao.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                precoPromocao.Style = (Style)Recurso("TextoCatalogoPage");
                precoPromocao.SetBinding(VisualElement.IsVisibleProperty, new Binding("ÉPromoção"));
                precoPromocao.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                precoPromocao.SetValue(Label.TextColorProperty, Color.Red);
                var textoPrecoPromocao = new FormattedString();
                var rotuloPor = new Span();
                rotuloPor.SetValue(Span.TextProperty, "Por ");
                textoPrecoPromocao.Spans.Add(rotuloPor);
                var valorPor = new Span();
                valorPor.SetBinding(Span.TextProperty, new Binding("PreçoPromoção", converter: (IValueConverter)Recurso("DecimalParaMoedaConverter")));
                textoPrecoPromocao.Spans.Add(valorPor);
                precoPromocao.SetValue(Label.FormattedTextProperty, textoPrecoPromocao);
                linhaPreco.Children.Add(precoPromocao);

                // Plain price, shown only while NãoÉPromoção is true. Its visibility is bound
                // separately from the two promotion labels, so the view model has to keep
                // ÉPromoção and NãoÉPromoção opposite for exactly one price form to appear.
                var preco = new Label();
                preco.SetValue(Element.AutomationIdProperty, "Preço");
                preco.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
                preco.SetBinding(VisualElement.IsVisibleProperty, new Binding("NãoÉPromoção"));
                preco.FontFamily = (string)Recurso("OpenSansBold");
                preco.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Caption, typeof(Label)));
                preco.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                preco.Style = (Style)Recurso("TextoCatalogoPage");
                preco.SetBinding(Label.TextProperty, new Binding("Preço", converter: (IValueConverter)Recurso("DecimalParaMoedaConverter")));
                linhaPreco.Children.Add(preco);
                conteudo.Children.Add(linhaPreco);

                // A single star row and column; the left-aligned grid holds only the availability
                // label, with 15 units of bottom margin before the separator.
                var areaEstoque = new Grid();
                areaEstoque.SetValue(Grid.RowProperty, 1);
                areaEstoque.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 15));
                areaEstoque.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
                areaEstoque.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                areaEstoque.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var disponibilidade = new Label();
                disponibilidade.SetValue(Grid.RowProperty, 0);
                disponibilidade.SetValue(Grid.ColumnProperty, 0);
                disponibilidade.SetValue(View.MarginProperty, new Thickness(0, 0, 16, 0));
                disponibilidade.FontFamily = (string)Recurso("OpenSansBold");
                disponibilidade.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Caption, typeof(Label)));
                disponibilidade.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                // The availability text stays hidden until DadosDoEstoqueAtualizados is true. The
                // text binding walks the path DadosEstoque.DisponibilidadeDosEstoques, so while
                // DadosEstoque is null the label has no text to show.
                disponibilidade.SetBinding(VisualElement.IsVisibleProperty, new Binding("DadosDoEstoqueAtualizados"));
                disponibilidade.SetBinding(Label.TextProperty, new Binding("DadosEstoque.DisponibilidadeDosEstoques"));
                areaEstoque.Children.Add(disponibilidade);
                conteudo.Children.Add(areaEstoque);

                var separador = new BoxView();
                separador.SetValue(View.MarginProperty, new Thickness(0));
                separador.SetValue(Grid.RowProperty, 2);
                // A black line at the alpha given here, 1 unit high, filling the fixed 1-unit
                // third row of conteudo.
                separador.SetValue(VisualElement.BackgroundColorProperty, new Color(0, 0, 0, 0.11764705926179886));
                separador.SetValue(VisualElement.HeightRequestProperty, 1.0);
                conteudo.Children.Add(separador);

                detalhes.Children.Add(conteudo);
                raiz.Children.Add(detalhes);
                // The root Grid becomes the item's view, and its BindingContext drives every
                // binding set above.
                return raiz;
            }

            /// <summary>
            /// Resolves a resource key the same way for every lookup in the template. Each entry of
            /// parentValues is checked in order: a VisualElement's own Resources, or an
            /// Application's Resources. The first match wins; otherwise Application.Current is
            /// tried. Example: if "CorPrincipal" is defined on a page held in parentValues and also
            /// on the app, the page's value is returned. Callers cast the result, so a value of the
            /// wrong type, such as a non-Color for CorPrincipal, throws InvalidCastException at the
            /// call site.
            /// </summary>
            private object Recurso(string chave) {
                if (parentValues != null) {
                    foreach (var pai in parentValues) {
                        // Both checks guard against a null Resources dictionary before TryGetValue
                        // is called, so an entry without resources is skipped rather than
                        // throwing.
                        if (pai is VisualElement elemento && elemento.Resources != null && elemento.Resources.TryGetValue(chave, out var valor))
                            return valor;
                        if (pai is Application aplicativoPai && aplicativoPai.Resources != null && aplicativoPai.Resources.TryGetValue(chave, out var valorAplicativoPai))
                            return valorAplicativoPai;
                    }
                }
                // Falls back to the running application's dictionary when no parent holds the key
                // or parentValues is null.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(chave, out var valorAplicativo))
                    return valorAplicativo;
                // A key found nowhere fails here with a XamlParseException naming the key, which
                // stops construction of the item.
                throw new global::Xamarin.Forms.Xaml.XamlParseException($"StaticResource not found for key {chave}");
            }
        }
    }
}

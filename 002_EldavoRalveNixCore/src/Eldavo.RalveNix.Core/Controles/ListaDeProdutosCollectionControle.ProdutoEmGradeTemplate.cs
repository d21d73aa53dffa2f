/*
 * Builds, in code, the visual cell for one product in a grid-style list. The cell is a
 * black-backed two-row Grid. The top row holds the product image, with a translucent white overlay
 * that appears when the product is selected. The bottom row holds a hidden title and a details
 * grid with the code, stock, prices and a separator. Every binding is a path on the cell's
 * BindingContext, and all colours, fonts, styles and converters come through ObterRecurso. Those
 * resources are read once, while the cell is being built, so each key must already resolve when
 * LoadDataTemplate runs.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;

namespace Eldavo.RalveNix.Core.Controles {
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;
    
    
    public partial class ListaDeProdutosCollectionControle : global::Xamarin.Forms.ContentView {
        
        /// <summary>
        /// Looks up a resource key, trying the control's own Resources first and then the
        /// application's. A key defined in both places therefore takes the control-level value. The
        /// fallback indexes Application.Current.Resources directly, without TryGetValue, so it
        /// depends on Application.Current being set and on the key existing there.
        /// </summary>
        private object ObterRecurso(string chave) {
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return valor;
            return Application.Current.Resources[chave];
        }
        
        /// <summary>
        /// Creates and returns a fresh root Grid on each call, so each call yields its own
        /// independent view tree. The return type is object, and the result is the root Grid
        /// itself.
        /// </summary>
        private object LoadDataTemplate() {
            var root = new Grid {
                Margin = new Thickness(0),
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions = {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Auto},
                },
                RowDefinitions = {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                },
                Triggers = {
                    new DataTrigger(typeof(Grid)) {
                        // This trigger and the next one switch the background on EstáSelecionado.
                        // Each has its own setter, so a value matching neither trigger leaves the
                        // Color.Black set in the initializer above. When a trigger stops matching,
                        // its setter's value is withdrawn.
                        Binding = new Binding("EstáSelecionado"),
                        Value = "True",
                        Setters = {
                            new Setter {
                                // The selected-state colour is read from resources at build time.
                                // Changing the resource afterwards does not update cells that
                                // already exist.
                                Property = VisualElement.BackgroundColorProperty,
                                Value = ObterRecurso("CorPrincipalOpacidadeBaixa"),
                            },
                        }
                    },
                    new DataTrigger(typeof(Grid)) {
                        Binding = new Binding("EstáSelecionado"),
                        Value = "False",
                        Setters = {
                            new Setter {
                                Property = VisualElement.BackgroundColorProperty,
                                Value = ObterRecurso("BackgroundColorCatalogo"),
                            },
                        }
                    },
                },
            };

            // Hosts the image and the selection overlay in the same area. Later children are drawn
            // on top of earlier ones, so the overlay covers the image.
            var absoluteLayout = new AbsoluteLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
            };
            // Only the column is set, so the layout stays in the root Grid's default row 0.
            absoluteLayout.SetValue(Grid.ColumnProperty, 0);

            // Sets a fixed 130-unit request and downsamples to the view size, so the decoded
            // bitmap is scaled to the display size. When loading fails, the "placeholder" source
            // is shown instead of ImagemPrincipal.
            var imagem = new global::FFImageLoading.Forms.CachedImage {
                Margin = new Thickness(0),
                CacheDuration = TimeSpan.FromDays(1),
                DownsampleToViewSize = true,
                ErrorPlaceholder = (ImageSource)new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("placeholder"),
                HeightRequest = 130,
                WidthRequest = 130,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // With AbsoluteLayoutFlags.All, every value here is proportional. Width 1 and height 1
            // fill the layout. With full height, the 0.5 vertical position leaves no slack to
            // distribute, so the image starts at the top edge.
            AbsoluteLayout.SetLayoutBounds(imagem, new Rectangle(0, 0.5, 1, 1));
            AbsoluteLayout.SetLayoutFlags(imagem, AbsoluteLayoutFlags.All);
            // The image source follows ImagemPrincipal on the bound item.
            imagem.SetBinding(global::FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("ImagemPrincipal"));
            imagem.SetValue(Grid.RowSpanProperty, 2);
            absoluteLayout.Children.Add(imagem);

            // A white frame at 0.8 opacity, used as a veil over the image.
            var view = new Frame {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HeightRequest = 100,
                WidthRequest = 100,
                BackgroundColor = Color.White,
                HasShadow = false,
                Opacity = 0.8,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // Same proportional bounds as the image, so the veil covers exactly the image's area.
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0, 0.5, 1, 1));
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
            // The veil is shown only while EstáSelecionado is true. Together with the root
            // background trigger, it marks a selected product visually.
            view.SetBinding(VisualElement.IsVisibleProperty, new Binding("EstáSelecionado"));
            absoluteLayout.Children.Add(view);

            // The image area must be added before the text stack. Both share column 0, and only
            // the stack is explicitly moved to row 1.
            root.Children.Add(absoluteLayout);

            // Zero spacing keeps the title and the details grid flush against each other.
            var stackLayout = new StackLayout {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            stackLayout.SetValue(Grid.ColumnProperty, 0);
            stackLayout.SetValue(Grid.RowProperty, 1);

            // Starts hidden, and nothing in this method makes it visible. TítuloCompleto is bound
            // but not displayed unless IsVisible is changed elsewhere.
            var nomeProduto = new Label {
                Margin = new Thickness(10, 0, 10, 0),
                AutomationId = "Título",
                LineBreakMode = LineBreakMode.WordWrap,
                FontFamily = (string)ObterRecurso("OpenSansSemiBold"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                IsVisible = false,
            };
            // The title text follows TítuloCompleto and is wrapped at word boundaries.
            nomeProduto.SetBinding(Label.TextProperty, new Binding("TítuloCompleto"));
            stackLayout.Children.Add(nomeProduto);

            // Has four rows. Row 0 holds the code, row 1 holds the skeleton and stock sharing one
            // cell, row 2 holds the prices, and row 3 is a one-unit row for the separator line.
            var gridDetalhes = new Grid {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ColumnSpacing = 0,
                Margin = new Thickness(0, 10, 0, 0),
                ColumnDefinitions = {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Star},
                },
                RowDefinitions = {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = new GridLength(1)},
                },
            };
            gridDetalhes.SetValue(Grid.RowProperty, 1);

            // A horizontal strip that keeps the code text and the status icon side by side on row
            // 0.
            var img = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
            };
            img.SetValue(Grid.RowProperty, 0);
            img.SetValue(Grid.ColumnSpanProperty, 2);

            var codigoDigits = new Label {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                AutomationId = "Código",
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)ObterRecurso("TextoCatalogoPage"),
            };
            // Prefixes the code through stringFormat. For example, CódigoProduto 1234 is shown as
            // "Cód. 1234".
            codigoDigits.SetBinding(Label.TextProperty, new Binding("CódigoProduto", stringFormat: "Cód. {0}"));
            img.Children.Add(codigoDigits);

            var codigoIcon = new Label {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                FontFamily = (string)ObterRecurso("EldavoFontIcon"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = "\uE821",
                TextColor = (Color)ObterRecurso("CorDetalhe"),
            };
            // The icon appears only while Inativo is true, so active products show the code alone.
            codigoIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("Inativo"));
            img.Children.Add(codigoIcon);

            gridDetalhes.Children.Add(img);

            // A loading placeholder shown in row 1 until stock data arrives.
            var _loadingImage = new SkeletonView {
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.LightGray,
                Triggers = {
                    new DataTrigger(typeof(BoxView)) {
                        // Once DadosDoEstoqueAtualizados is true, the placeholder hides. If the
                        // value goes back to false, the setter is withdrawn and the placeholder
                        // returns.
                        Binding = new Binding("DadosDoEstoqueAtualizados"),
                        Value = "True",
                        Setters = {
                            new Setter {
                                Property = VisualElement.IsVisibleProperty,
                                Value = false,
                            },
                        }
                    },
                },
            };
            // Occupies the same row and column span as _estoqueLayout, so the placeholder and the
            // stock text take turns in one cell rather than stacking.
            _loadingImage.SetValue(Grid.RowProperty, 1);
            _loadingImage.SetValue(Grid.ColumnSpanProperty, 2);
            gridDetalhes.Children.Add(_loadingImage);

            // Starts hidden. Its trigger below shows it under the same condition that hides the
            // skeleton, so exactly one of the two is visible for a true or false value.
            var _estoqueLayout = new Grid {
                Margin = new Thickness(10, 0, 0, 0),
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                RowDefinitions = {
                    new RowDefinition {Height = GridLength.Star},
                },
                ColumnDefinitions = {
                    new ColumnDefinition {Width = GridLength.Star},
                },
                Triggers = {
                    new DataTrigger(typeof(Grid)) {
                        // Mirrors the skeleton trigger with the opposite visibility.
                        Binding = new Binding("DadosDoEstoqueAtualizados"),
                        Value = "True",
                        Setters = {
                            new Setter {
                                Property = VisualElement.IsVisibleProperty,
                                Value = true,
                            },
                        }
                    },
                },
            };
            _estoqueLayout.SetValue(Grid.RowProperty, 1);
            _estoqueLayout.SetValue(Grid.ColumnSpanProperty, 2);

            // The stock text, placed in the single-cell inner grid.
            var estoqueDigits = new Label {
                Margin = new Thickness(0, 0, 10, 0),
                FontFamily = (string)ObterRecurso("OpenSansBold"),
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            estoqueDigits.SetValue(Grid.RowProperty, 0);
            estoqueDigits.SetValue(Grid.ColumnProperty, 0);
            // A second visibility condition on the same flag. It is redundant with the parent
            // grid's trigger, but it keeps the label hidden even if the parent were shown some
            // other way.
            estoqueDigits.SetBinding(VisualElement.IsVisibleProperty, new Binding("DadosDoEstoqueAtualizados"));
            // A nested path: the text is the DisponibilidadeDosEstoques value of the item's
            // DadosEstoque object.
            estoqueDigits.SetBinding(Label.TextProperty, new Binding("DadosEstoque.DisponibilidadeDosEstoques"));
            _estoqueLayout.Children.Add(estoqueDigits);

            gridDetalhes.Children.Add(_estoqueLayout);

            // The price labels are placed side by side in the order they are added: old price,
            // promotional price, then normal price.
            var stackLayout1 = new StackLayout {
                Orientation = StackOrientation.Horizontal,
            };
            stackLayout1.SetValue(Grid.RowProperty, 2);
            stackLayout1.SetValue(Grid.ColumnSpanProperty, 2);

            // Shows the crossed-out former price, for promotional items only.
            var _promocao = new Label {
                AutomationId = "Preço Promocional",
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)ObterRecurso("OpenSansBold"),
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)ObterRecurso("TextoCatalogoPage"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            _promocao.SetValue(Grid.RowProperty, 2);
            _promocao.SetValue(Grid.ColumnProperty, 0);
            // Visibility follows ÉPromoção. The normal-price label further down uses a separate
            // NãoÉPromoção property, so the item must keep the two consistent to avoid showing
            // both or neither.
            _promocao.SetBinding(VisualElement.IsVisibleProperty, new Binding("ÉPromoção"));
            var spanPrecoAntigo = new Span {
                TextDecorations = TextDecorations.Strikethrough,
            };
            // Preço is formatted by the DecimalParaMoedaConverter resource. The cast fails at
            // build time if that resource is not an IValueConverter.
            spanPrecoAntigo.SetBinding(Span.TextProperty, new Binding("Preço", converter: (IValueConverter)ObterRecurso("DecimalParaMoedaConverter")));
            _promocao.FormattedText = new FormattedString {
                Spans = {
                    new Span {
                        // The "De " prefix is struck through as well, so the whole "De <price>"
                        // reads as cancelled.
                        Text = "De ",
                        TextDecorations = TextDecorations.Strikethrough,
                    },
                    spanPrecoAntigo,
                },
            };
            stackLayout1.Children.Add(_promocao);

            // Shows "Por " followed by the promotional price in red, beside the struck-through
            // price, under the same ÉPromoção condition.
            var _precoLabel = new Label {
                AutomationId = "Preço",
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)ObterRecurso("OpenSansBold"),
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)ObterRecurso("TextoCatalogoPage"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Red,
            };
            _precoLabel.SetValue(Grid.RowProperty, 2);
            _precoLabel.SetValue(Grid.ColumnProperty, 1);
            _precoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ÉPromoção"));
            var spanPrecoPromocao = new Span();
            // PreçoPromoção is formatted with the same converter as the other prices, so all three
            // price texts share one format.
            spanPrecoPromocao.SetBinding(Span.TextProperty, new Binding("PreçoPromoção", converter: (IValueConverter)ObterRecurso("DecimalParaMoedaConverter")));
            _precoLabel.FormattedText = new FormattedString {
                Spans = {
                    new Span {Text = "Por "},
                    spanPrecoPromocao,
                },
            };
            stackLayout1.Children.Add(_precoLabel);

            // The plain price, used when the product is not on promotion.
            var _precoNormalLabel = new Label {
                AutomationId = "Preço Promocional ",
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)ObterRecurso("OpenSansBold"),
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)ObterRecurso("TextoCatalogoPage"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            _precoNormalLabel.SetValue(Grid.RowProperty, 2);
            _precoNormalLabel.SetValue(Grid.ColumnSpanProperty, 2);
            _precoNormalLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NãoÉPromoção"));
            var spanPrecoNormal = new Span();
            // Binds the same Preço value as the struck-through span. Only the surrounding text and
            // styling differ between the promotional and normal display.
            spanPrecoNormal.SetBinding(Span.TextProperty, new Binding("Preço", converter: (IValueConverter)ObterRecurso("DecimalParaMoedaConverter")));
            _precoNormalLabel.FormattedText = new FormattedString {
                Spans = {
                    spanPrecoNormal,
                },
            };
            stackLayout1.Children.Add(_precoNormalLabel);

            gridDetalhes.Children.Add(stackLayout1);

            // A one-unit separator line in translucent black, at roughly 12% alpha.
            var boxView = new BoxView {
                HeightRequest = 1,
                Margin = new Thickness(0),
                BackgroundColor = new Color(0, 0, 0, 0.11764705926179886),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // Row 3 is defined with a fixed height of 1, which matches the line's HeightRequest.
            boxView.SetValue(Grid.RowProperty, 3);
            boxView.SetValue(Grid.ColumnSpanProperty, 2);
            gridDetalhes.Children.Add(boxView);

            // The details grid must be added after the title so that it sits below it in the
            // vertical stack.
            stackLayout.Children.Add(gridDetalhes);

            root.Children.Add(stackLayout);

            // Returns the assembled tree. Any binding is resolved only once a BindingContext is
            // assigned to this root or inherited by it.
            return root;
        }
    }
}

/*
 * Builds, in code, the view for one purchase item row on the purchase confirmation page.
 * LoadDataTemplate creates a new view tree on each call and binds its labels, image and quantity
 * counter to properties of the item that becomes the row's BindingContext. It wires the decrease,
 * increase and delete taps to commands on the owning page's BindingContext and passes the item
 * itself as the command parameter. ObterPagina and ObterRecurso both read parentValues: the first
 * finds the page, and the second looks up styles, fonts, colors and a converter, falling back to
 * application resources.
 */
using Eldavo.RalveNix.Core.Helpers;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesCompraConfirmacaoPage : global::Xamarin.Forms.ContentPage
    {
        private sealed partial class ItemCompraDataTemplate
        {
            /// <summary>
            /// Holds the ancestor objects that the two lookup helpers search. If it is null,
            /// ObterPagina yields null and ObterRecurso consults only Application.Current
            /// resources. Array order matters, because the first element holding a resource key
            /// wins.
            /// </summary>
            internal object[] parentValues;
            internal DetalhesCompraConfirmacaoPage root;

            /// <summary>
            /// Returns the root StackLayout for one row. Views are nested bottom-up: leaf labels
            /// first, then the quantity grid, the information grid, and the product grid. Nothing
            /// is cached, so every row gets its own instances. Binding paths without a source
            /// resolve against the row item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Resolved once and reused as the explicit binding source for all three tap
                // commands. Those commands therefore come from the page's BindingContext, not from
                // the row item.
                var pagina = ObterPagina();

                // Requests a 60 by 60 image, downsampled to that size and kept in the image cache
                // for one day. If loading fails, the "placeholder" source is shown instead.
                var imagemProduto = new FFImageLoading.Forms.CachedImage
                {
                    Margin = new Thickness(0, 0, 5, 0),
                    CacheDuration = TimeSpan.FromDays(1),
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = "placeholder",
                    HeightRequest = 60,
                    WidthRequest = 60,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center
                };
                imagemProduto.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "Produto.ImagemPrincipalEstatica");

                var tituloProduto = new global::Xamarin.Forms.Label
                {
                    AutomationId = "Título",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Header, typeof(global::Xamarin.Forms.Label)),
                    FontAttributes = FontAttributes.Bold,
                    Style = (Style)ObterRecurso("TextoCatalogoPage")
                };
                // The title occupies the fixed 40-unit first row of informacoesGrid and spans all
                // four of its columns.
                tituloProduto.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Produto.TítuloCompleto");

                var codigoProduto = new global::Xamarin.Forms.Label
                {
                    AutomationId = "Código",
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(global::Xamarin.Forms.Label)),
                    Padding = new Thickness(0),
                    Style = (Style)ObterRecurso("TextoCatalogoPage"),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The "{0}" format only turns the code value into its string form; it adds no
                // other text.
                codigoProduto.SetBinding(global::Xamarin.Forms.Label.TextProperty, new Binding("CódigoCompletoProduto", stringFormat: "{0}"));

                var valorTotalProduto = new global::Xamarin.Forms.Label
                {
                    FontFamily = (string)ObterRecurso("OpenSansBold"),
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(global::Xamarin.Forms.Label)),
                    Style = (Style)ObterRecurso("TextoCatalogoPage"),
                    Padding = new Thickness(0),
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                // "{0:C}" formats the value as currency in the current culture. For example, 12.5
                // becomes "R$ 12,50" under pt-BR.
                valorTotalProduto.SetBinding(global::Xamarin.Forms.Label.TextProperty, new Binding("ValorTotal", stringFormat: "{0:C}"));

                var quantidadeTitulo = new global::Xamarin.Forms.Label
                {
                    FontFamily = (string)ObterRecurso("OpenSansBold"),
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(global::Xamarin.Forms.Label)),
                    FontAttributes = FontAttributes.Bold,
                    Style = (Style)ObterRecurso("TextoCatalogoPage"),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Text = "Qtde:"
                };

                // Wrapped in its own stack so it can sit as a single child in column 0 of
                // quantidadeGrid.
                var quantidadeTituloStack = new global::Xamarin.Forms.StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                quantidadeTituloStack.Children.Add(quantidadeTitulo);

                var diminuirIcone = new global::Xamarin.Forms.Label
                {
                    FontFamily = (string)ObterRecurso("EldavoFontIcon"),
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = (Style)ObterRecurso("botãoContadorStyle"),
                    Text = "\uE818",
                    VerticalOptions = LayoutOptions.Center
                };
                // While the item's QuantidadeSelecionada equals "0", this trigger disables the
                // decrease icon. When the value changes again, the trigger's setter is reverted
                // and the icon returns to its normal enabled state.
                var quantidadeZeradaTrigger = new DataTrigger(typeof(global::Xamarin.Forms.Label))
                {
                    Binding = new Binding("QuantidadeSelecionada"),
                    Value = "0"
                };
                quantidadeZeradaTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                diminuirIcone.Triggers.Add(quantidadeZeradaTrigger);

                var diminuirToque = new TapGestureRecognizer();
                // Tapping runs DiminuirQuantidadeProdutoCommand from the page's view model. The
                // "." path on the next line passes the row item itself, so the command knows which
                // item to change.
                diminuirToque.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DiminuirQuantidadeProdutoCommand", source: pagina));
                diminuirToque.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                // The recognizer is attached to this padded container rather than to the icon. The
                // 12-unit horizontal padding therefore widens the tappable area beyond the glyph.
                var diminuirBotao = new global::Xamarin.Forms.PancakeView.PancakeView
                {
                    Padding = new Thickness(12, 3, 12, 3),
                    Content = diminuirIcone
                };
                diminuirBotao.GestureRecognizers.Add(diminuirToque);

                // The count is shown through a bound Span inside a FormattedString rather than
                // through the Label's Text property.
                var quantidadeSpan = new Span();
                quantidadeSpan.SetBinding(Span.TextProperty, "QuantidadeSelecionada");
                var quantidadeTexto = new FormattedString();
                quantidadeTexto.Spans.Add(quantidadeSpan);

                var quantidadeSelecionada = new global::Xamarin.Forms.Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FormattedText = quantidadeTexto
                };

                var aumentarIcone = new global::Xamarin.Forms.Label
                {
                    FontFamily = (string)ObterRecurso("EldavoFontIcon"),
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = (Style)ObterRecurso("botãoContadorStyle"),
                    Text = "\uE816",
                    VerticalOptions = LayoutOptions.Center
                };
                // The increase icon's enabled state is the output of the booleanInvertidoConverter
                // resource applied to QuantidadeMaxAtingida. That key must resolve through
                // ObterRecurso, or the cast passes null as the converter.
                aumentarIcone.SetBinding(VisualElement.IsEnabledProperty, new Binding("QuantidadeMaxAtingida", converter: (IValueConverter)ObterRecurso("booleanInvertidoConverter")));

                var aumentarToque = new TapGestureRecognizer();
                // Same pattern as the decrease button: the page-level
                // AumentarQuantidadeProdutoCommand receives the row item as its parameter.
                aumentarToque.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AumentarQuantidadeProdutoCommand", source: pagina));
                aumentarToque.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var aumentarBotao = new global::Xamarin.Forms.PancakeView.PancakeView
                {
                    Padding = new Thickness(12, 3, 12, 3),
                    Content = aumentarIcone
                };
                aumentarBotao.GestureRecognizers.Add(aumentarToque);

                // Spacing 0 keeps the decrease button, the count, and the increase button directly
                // adjacent, in that order.
                var contadorStack = new global::Xamarin.Forms.StackLayout
                {
                    Margin = new Thickness(0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.End
                };
                contadorStack.Children.Add(diminuirBotao);
                contadorStack.Children.Add(quantidadeSelecionada);
                contadorStack.Children.Add(aumentarBotao);

                // Column 0 is star-sized and column 1 is auto-sized. The "Qtde:" label takes the
                // leftover width, and the counter takes only the width its content needs.
                var quantidadeGrid = new global::Xamarin.Forms.Grid { ColumnSpacing = 0 };
                quantidadeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                quantidadeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                quantidadeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                global::Xamarin.Forms.Grid.SetRow(quantidadeTituloStack, 0);
                global::Xamarin.Forms.Grid.SetColumn(quantidadeTituloStack, 0);
                quantidadeGrid.Children.Add(quantidadeTituloStack);
                global::Xamarin.Forms.Grid.SetRow(contadorStack, 0);
                global::Xamarin.Forms.Grid.SetColumn(contadorStack, 1);
                quantidadeGrid.Children.Add(contadorStack);

                // Shows the total for the selected quantity, formatted as currency the same way as
                // ValorTotal. Its EndAndExpand option pushes it to the right of the quantity grid
                // inside quantidadeStack.
                var valorTotalSelecionado = new global::Xamarin.Forms.Label
                {
                    FontFamily = (string)ObterRecurso("OpenSansBold"),
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(global::Xamarin.Forms.Label)),
                    Style = (Style)ObterRecurso("TextoCatalogoPage"),
                    Padding = new Thickness(0),
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                valorTotalSelecionado.SetBinding(global::Xamarin.Forms.Label.TextProperty, new Binding("ValorTotalSelecionado", stringFormat: "{0:C}"));

                var quantidadeStack = new global::Xamarin.Forms.StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                quantidadeStack.Children.Add(quantidadeGrid);
                quantidadeStack.Children.Add(valorTotalSelecionado);

                var tamanho = new global::Xamarin.Forms.Label
                {
                    Style = (Style)ObterRecurso("TextoCatalogoPage"),
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(global::Xamarin.Forms.Label)),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The format wraps the value, so a size of "M" displays as "Tamanho: M".
                tamanho.SetBinding(global::Xamarin.Forms.Label.TextProperty, new Binding("Tamanho", stringFormat: "Tamanho: {0}"));
                global::Xamarin.Forms.Grid.SetRow(tamanho, 3);
                global::Xamarin.Forms.Grid.SetColumn(tamanho, 0);

                var corComercial = new global::Xamarin.Forms.Label
                {
                    Style = (Style)ObterRecurso("TextoCatalogoPage"),
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(global::Xamarin.Forms.Label)),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Binds straight to the nested product property. Its EndAndExpand option
                // right-aligns it next to the size label inside detalhesStack.
                corComercial.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Produto.DescricaoCorComercial");
                global::Xamarin.Forms.Grid.SetRow(corComercial, 3);
                global::Xamarin.Forms.Grid.SetColumn(corComercial, 1);

                // Both labels are added here as stack children, so the row and column values set
                // on them just above play no part in their placement.
                var detalhesStack = new global::Xamarin.Forms.StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                detalhesStack.Children.Add(tamanho);
                detalhesStack.Children.Add(corComercial);

                // Row 0 is fixed at 40 units. The three star rows split the remaining height 0.7 :
                // 1 : 0.9; for example, 104 leftover units give 28, 40 and 36. The columns split
                // the width 1 : 1 : 0.2 : 0.1.
                var informacoesGrid = new global::Xamarin.Forms.Grid();
                informacoesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                informacoesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.7, GridUnitType.Star) });
                informacoesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                informacoesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.9, GridUnitType.Star) });
                informacoesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                informacoesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                informacoesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
                informacoesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });

                global::Xamarin.Forms.Grid.SetRow(tituloProduto, 0);
                global::Xamarin.Forms.Grid.SetColumn(tituloProduto, 0);
                // Spanning all four columns lets the title use the full width, including the two
                // narrow right columns that no other child occupies.
                global::Xamarin.Forms.Grid.SetColumnSpan(tituloProduto, 4);
                informacoesGrid.Children.Add(tituloProduto);

                global::Xamarin.Forms.Grid.SetRow(codigoProduto, 1);
                global::Xamarin.Forms.Grid.SetColumn(codigoProduto, 0);
                // The code label spans columns 0 and 1. The price label below is placed in column
                // 1 of the same row, so both share that cell, and the price's EndAndExpand option
                // keeps it at the right edge.
                global::Xamarin.Forms.Grid.SetColumnSpan(codigoProduto, 2);
                informacoesGrid.Children.Add(codigoProduto);

                global::Xamarin.Forms.Grid.SetRow(valorTotalProduto, 1);
                global::Xamarin.Forms.Grid.SetColumn(valorTotalProduto, 1);
                informacoesGrid.Children.Add(valorTotalProduto);

                global::Xamarin.Forms.Grid.SetRow(quantidadeStack, 2);
                // No column is set, so the stack starts in column 0 and spans the two wide
                // columns.
                global::Xamarin.Forms.Grid.SetColumnSpan(quantidadeStack, 2);
                informacoesGrid.Children.Add(quantidadeStack);

                global::Xamarin.Forms.Grid.SetRow(detalhesStack, 3);
                global::Xamarin.Forms.Grid.SetColumnSpan(detalhesStack, 2);
                informacoesGrid.Children.Add(detalhesStack);

                var informacoesStack = new global::Xamarin.Forms.StackLayout
                {
                    // The 10-unit right margin keeps the information block slightly clear of the
                    // cell's right edge, where the delete icon is also placed.
                    Margin = new Thickness(0, 0, 10, 0)
                };
                informacoesStack.Children.Add(informacoesGrid);

                var excluirToque = new TapGestureRecognizer();
                // Tapping the delete icon runs the page-level ExcluirProdutoCommand with the row
                // item as its parameter.
                excluirToque.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ExcluirProdutoCommand", source: pagina));
                excluirToque.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var excluirIcone = new global::Xamarin.Forms.Label
                {
                    Padding = new Thickness(15, 15, 15, 15),
                    FontFamily = (string)ObterRecurso("EldavoFontIcon"),
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(global::Xamarin.Forms.Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = "\uE824",
                    TextColor = (Color)ObterRecurso("CorTextoEscuro")
                };
                excluirIcone.GestureRecognizers.Add(excluirToque);

                // The column widths split 0.8 : 2, so the image column gets about 29% of the row
                // width; for example, 280 units give 80 and 200.
                var produtoGrid = new global::Xamarin.Forms.Grid
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnSpacing = 0
                };
                produtoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                produtoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
                produtoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                global::Xamarin.Forms.Grid.SetRow(imagemProduto, 0);
                global::Xamarin.Forms.Grid.SetColumn(imagemProduto, 0);
                produtoGrid.Children.Add(imagemProduto);

                global::Xamarin.Forms.Grid.SetRow(informacoesStack, 0);
                global::Xamarin.Forms.Grid.SetColumn(informacoesStack, 1);
                produtoGrid.Children.Add(informacoesStack);

                // The delete icon shares column 1 with informacoesStack. Its EndAndExpand and
                // CenterAndExpand options place it at the right edge, vertically centered, over
                // the information block.
                global::Xamarin.Forms.Grid.SetColumn(excluirIcone, 1);
                global::Xamarin.Forms.Grid.SetRow(excluirIcone, 0);
                produtoGrid.Children.Add(excluirIcone);

                // This one-unit-high stack acts as a divider line below each row, colored by the
                // "CorSeparador" resource, which must resolve for the Color unboxing to succeed.
                var separador = new global::Xamarin.Forms.StackLayout
                {
                    HeightRequest = 1,
                    BackgroundColor = (Color)ObterRecurso("CorSeparador")
                };

                var raiz = new global::Xamarin.Forms.StackLayout();
                raiz.Children.Add(produtoGrid);
                raiz.Children.Add(separador);
                return raiz;
            }

            /// <summary>
            /// Returns the first DetalhesCompraConfirmacaoPage found in parentValues. It returns
            /// null when the array is null or contains no such page.
            /// </summary>
            private DetalhesCompraConfirmacaoPage ObterPagina()
            {
                return parentValues?.OfType<DetalhesCompraConfirmacaoPage>().FirstOrDefault();
            }

            /// <summary>
            /// Looks up a resource by key, first in each VisualElement of parentValues in array
            /// order, then in the application's resources. It returns null if no dictionary has the
            /// key, and callers cast that result directly.
            /// </summary>
            private object ObterRecurso(string chave)
            {
                if (parentValues != null)
                {
                    foreach (var valor in parentValues)
                    {
                        // Entries that are not VisualElement, or whose Resources is null, are
                        // skipped. The first element whose dictionary contains the key supplies
                        // the value.
                        if (valor is VisualElement elemento
                            && elemento.Resources != null
                            && elemento.Resources.TryGetValue(chave, out var recurso))
                            return recurso;
                    }
                }

                // Used only when no ancestor resolved the key. The null-conditional operator
                // covers the case where no Application instance exists.
                if (Application.Current?.Resources != null
                    && Application.Current.Resources.TryGetValue(chave, out var recursoAplicacao))
                    return recursoAplicacao;

                return null;
            }
        }
    }
}

/*
 * Builds, entirely in code, one product row for the product list: a touch-animated cell whose grid
 * shows a thumbnail with a selection overlay on the left and title, code, price and stock details
 * on the right. Each view is bound to properties of the row's item, while theme values and
 * converters are fetched by LoadDataTemplate through ProverValor. ProverValor runs a markup
 * extension against the chain of objects from the view being filled up to the cell, followed by
 * parentValues. parentValues must therefore be set before LoadDataTemplate runs.
 */
using System;
using System.Reflection;
using FFImageLoading.Forms;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using NameScope = Xamarin.Forms.Internals.NameScope;
using INameScope = Xamarin.Forms.Internals.INameScope;

namespace Eldavo.RalveNix.Core.Controles
{
    public partial class ListaDeProdutosControle : ContentView
    {
        private sealed partial class ProdutoDataTemplate
        {
            /// <summary>
            /// Outer objects appended after each element's own ancestors when ProverValor resolves
            /// a value; if this is null, the first ProverValor call fails on parentValues.Length.
            /// </summary>
            internal object[] parentValues;
            internal ListaDeProdutosControle root;

            /// <summary>
            /// Creates a new cell on each call and returns it as object; every view below is
            /// attached to its parent before the cell gets the finished grid, and the parents are
            /// also passed explicitly to ProverValor.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // A fresh, empty name scope per cell, handed to every ProverValor call so
                // references resolve against this row.
                var nameScope = new NameScope();
                var celula = new CustomViewCell();
                NameScope.SetNameScope(celula, nameScope);
                // Touch feedback for the whole cell: a 250 ms animation that shrinks the row to
                // 90% size and 60% opacity while pressed.
                celula.SetValue(TouchEffect.AnimationDurationProperty, 250);
                celula.SetValue(TouchEffect.PressedScaleProperty, 0.9);
                celula.SetValue(TouchEffect.PressedOpacityProperty, 0.6);

                // Two columns: a fixed 68-unit column for the 63-unit thumbnail plus its margin,
                // and a star column that takes the remaining width for the text.
                var grid = new Grid { Margin = new Thickness(0.0) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(68) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var setterSelecionado = new Setter { Property = VisualElement.BackgroundColorProperty };
                // This trigger and the one after it watch the same EstáSelecionado binding, with
                // values "True" and "False", so the row background switches between two resource
                // colors as selection changes.
                var triggerSelecionado = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("EstáSelecionado"),
                    Value = "True"
                };
                // The target passed is Setter.Value, and the chain is setter, trigger, grid and
                // cell, so the resource is looked up starting from the grid's side of the tree.
                setterSelecionado.Value = ProverValor(
                    new StaticResourceExtension { Key = "CorPrincipalOpacidadeBaixa" },
                    typeof(Setter).GetRuntimeProperty("Value"), nameScope,
                    setterSelecionado, triggerSelecionado, grid, celula);
                triggerSelecionado.Setters.Add(setterSelecionado);
                grid.Triggers.Add(triggerSelecionado);

                var setterNaoSelecionado = new Setter { Property = VisualElement.BackgroundColorProperty };
                var triggerNaoSelecionado = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("EstáSelecionado"),
                    Value = "False"
                };
                setterNaoSelecionado.Value = ProverValor(
                    new StaticResourceExtension { Key = "BackgroundColorCatalogo" },
                    typeof(Setter).GetRuntimeProperty("Value"), nameScope,
                    setterNaoSelecionado, triggerNaoSelecionado, grid, celula);
                triggerNaoSelecionado.Setters.Add(setterNaoSelecionado);
                grid.Triggers.Add(triggerNaoSelecionado);

                // Holds the thumbnail and the selection overlay in the same cell area so the
                // overlay can sit on top of the image.
                var layoutImagem = new AbsoluteLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(layoutImagem, 0);

                // Cached for ten days and decoded at its 63×63 view size rather than the full
                // source size.
                var imagem = new CachedImage
                {
                    Margin = new Thickness(0.0, 0.0, 5.0, 0.0),
                    CacheDuration = TimeSpan.FromDays(10),
                    DownsampleToViewSize = true,
                    HeightRequest = 63.0,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 63.0
                };
                // Shown when ImagemPrincipal fails to load.
                imagem.SetValue(CachedImage.ErrorPlaceholderProperty,
                    new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("placeholder"));
                imagem.SetBinding(CachedImage.SourceProperty, new Binding("ImagemPrincipal"));
                layoutImagem.Children.Add(imagem);

                // Selection overlay; it is added after the image, so it draws above it, and its
                // 0.8 opacity lets the thumbnail show through.
                var moldura = new Frame
                {
                    Margin = new Thickness(0.0),
                    Padding = new Thickness(0.0),
                    HeightRequest = 63.0,
                    WidthRequest = 63.0,
                    BackgroundColor = Color.White,
                    HasShadow = false,
                    Opacity = 0.8,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                // Proportional bounds (0, 0, 1, 1) with all flags set stretch the overlay over the
                // whole AbsoluteLayout.
                AbsoluteLayout.SetLayoutBounds(moldura, new Rectangle(0.0, 0.0, 1.0, 1.0));
                AbsoluteLayout.SetLayoutFlags(moldura, AbsoluteLayoutFlags.All);
                // The overlay and its icon appear only while the item's EstáSelecionado is true.
                moldura.SetBinding(VisualElement.IsVisibleProperty, new Binding("EstáSelecionado"));

                var iconeSelecionado = new Label
                {
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = "\uE811",
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Each ProverValor call lists the element first and then its parents outward to
                // the cell, so a resource defined closer to the element is found before one
                // defined farther out.
                iconeSelecionado.FontFamily = (string)ProverValor(
                    new StaticResourceExtension { Key = "EldavoFontIcon" },
                    Label.FontFamilyProperty, nameScope,
                    iconeSelecionado, moldura, layoutImagem, grid, celula);
                iconeSelecionado.TextColor = (Color)ProverValor(
                    new StaticResourceExtension { Key = "CorPrincipal" },
                    Label.TextColorProperty, nameScope,
                    iconeSelecionado, moldura, layoutImagem, grid, celula);
                moldura.Content = iconeSelecionado;
                layoutImagem.Children.Add(moldura);
                grid.Children.Add(layoutImagem);

                // Right-hand column: the title on top and, beneath it, gridDetalhes with the code,
                // price and stock lines.
                var stackInformacoes = new StackLayout();
                Grid.SetColumn(stackInformacoes, 1);
                Grid.SetRow(stackInformacoes, 0);

                var titulo = new Label
                {
                    Margin = new Thickness(0.0, 5.0, 16.0, 0.0),
                    AutomationId = "Título",
                    LineBreakMode = LineBreakMode.WordWrap
                };
                // The font family is set before the style; since properties set directly on a view
                // take precedence over style setters, TextoCatalogoPage cannot override this font.
                titulo.FontFamily = (string)ProverValor(
                    new StaticResourceExtension { Key = "OpenSansSemiBold" },
                    Label.FontFamilyProperty, nameScope,
                    titulo, stackInformacoes, grid, celula);
                titulo.Style = (Style)ProverValor(
                    new StaticResourceExtension { Key = "TextoCatalogoPage" },
                    VisualElement.StyleProperty, nameScope,
                    titulo, stackInformacoes, grid, celula);
                titulo.SetBinding(Label.TextProperty, new Binding("TítuloCompleto"));
                Grid.SetRow(titulo, 0);
                stackInformacoes.Children.Add(titulo);

                // Three rows: code and price, stock line, and a 1-unit row sized to the 1-unit
                // separator.
                var gridDetalhes = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
                Grid.SetRow(gridDetalhes, 1);
                gridDetalhes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridDetalhes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridDetalhes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var stackCodigo = new StackLayout
                {
                    Margin = new Thickness(0.0, 5.0, 16.0, 0.0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0.0
                };
                Grid.SetRow(stackCodigo, 0);

                var codigo = new Label
                {
                    Margin = new Thickness(0.0, 0.0, 10.0, 0.0),
                    Padding = new Thickness(0.0),
                    AutomationId = "Código",
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Start
                };
                codigo.Style = (Style)ProverValor(
                    new StaticResourceExtension { Key = "TextoCatalogoPage" },
                    VisualElement.StyleProperty, nameScope,
                    codigo, stackCodigo, gridDetalhes, stackInformacoes, grid, celula);
                // The format string prefixes the code, so a CódigoProduto of 1234 shows as "Cód.
                // 1234".
                codigo.SetBinding(Label.TextProperty, new Binding("CódigoProduto", stringFormat: "Cód. {0}"));
                stackCodigo.Children.Add(codigo);

                var iconeInativo = new Label
                {
                    Margin = new Thickness(0.0),
                    Padding = new Thickness(0.0),
                    Text = "\uE821"
                };
                iconeInativo.FontFamily = (string)ProverValor(
                    new StaticResourceExtension { Key = "EldavoFontIcon" },
                    Label.FontFamilyProperty, nameScope,
                    iconeInativo, stackCodigo, gridDetalhes, stackInformacoes, grid, celula);
                // The icon appears only for items whose Inativo is true; the code label stays
                // visible either way.
                iconeInativo.SetBinding(VisualElement.IsVisibleProperty, new Binding("Inativo"));
                iconeInativo.TextColor = (Color)ProverValor(
                    new StaticResourceExtension { Key = "CorDetalhe" },
                    Label.TextColorProperty, nameScope,
                    iconeInativo, stackCodigo, gridDetalhes, stackInformacoes, grid, celula);
                stackCodigo.Children.Add(iconeInativo);

                // EndAndExpand pushes the price to the right edge of the horizontal stack, after
                // the code and the optional inactive icon.
                var preco = new Label
                {
                    AutomationId = "Preço",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                preco.FontFamily = (string)ProverValor(
                    new StaticResourceExtension { Key = "OpenSansBold" },
                    Label.FontFamilyProperty, nameScope,
                    preco, stackCodigo, gridDetalhes, stackInformacoes, grid, celula);
                preco.Style = (Style)ProverValor(
                    new StaticResourceExtension { Key = "TextoCatalogoPage" },
                    VisualElement.StyleProperty, nameScope,
                    preco, stackCodigo, gridDetalhes, stackInformacoes, grid, celula);
                // The converter object itself is fetched from resources and then attached to the
                // price binding; the target given is Binding.Converter rather than a view
                // property.
                var conversorMoeda = (IValueConverter)ProverValor(
                    new StaticResourceExtension { Key = "DecimalParaMoedaConverter" },
                    typeof(Binding).GetRuntimeProperty("Converter"), nameScope,
                    preco, stackCodigo, gridDetalhes, stackInformacoes, grid, celula);
                preco.SetBinding(Label.TextProperty, new Binding("Preço", converter: conversorMoeda));
                stackCodigo.Children.Add(preco);
                gridDetalhes.Children.Add(stackCodigo);

                var stackEstoque = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(stackEstoque, 1);
                // ReferenceExtension resolves "catalogoView" through the IReferenceProvider
                // registered in ProverValor, which can reach names outside this cell's own empty
                // scope.
                var catalogoView = ProverValor(
                    new ReferenceExtension { Name = "catalogoView" },
                    typeof(Binding).GetRuntimeProperty("Source"), nameScope,
                    stackEstoque, gridDetalhes, stackInformacoes, grid, celula);
                // Unlike the other bindings, this one reads ExibirDadosDoEstoque from the
                // referenced catalogoView, not from the row's item, so the stock line is shown or
                // hidden for every row together.
                stackEstoque.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("ExibirDadosDoEstoque", source: catalogoView));
                stackEstoque.Margin = new Thickness(0.0, 0.0, 0.0, 15.0);

                var rotuloEstoque = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
                };
                // The label text is fetched once through the same provider mechanism as the
                // resources, using the key EstoqueNaLojaVirtual; it is not bound, so it does not
                // change after the cell is built.
                rotuloEstoque.Text = (string)ProverValor(
                    new TranslateExtension { Text = "EstoqueNaLojaVirtual" },
                    Label.TextProperty, nameScope,
                    rotuloEstoque, stackEstoque, gridDetalhes, stackInformacoes, grid, celula);
                stackEstoque.Children.Add(rotuloEstoque);

                // Grey 10-unit-high placeholder bar with 2-unit corners, shown in the stock line
                // in place of the availability text.
                var esqueletoEstoque = new SkeletonView
                {
                    Margin = new Thickness(0.0, 0.0, 16.0, 0.0),
                    BackgroundColor = new Color(0.8, 0.8, 0.8, 1.0),
                    HeightRequest = 10.0,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                esqueletoEstoque.SetValue(BoxView.CornerRadiusProperty, new CornerRadius(2));
                // The placeholder binds DadosDoEstoqueAtualizados through this converter, while
                // disponibilidade binds the same flag directly. If the converter negates the flag,
                // exactly one of the two is visible at a time.
                var conversorInvertido = (IValueConverter)ProverValor(
                    new StaticResourceExtension { Key = "booleanInvertidoConverter" },
                    typeof(Binding).GetRuntimeProperty("Converter"), nameScope,
                    esqueletoEstoque, stackEstoque, gridDetalhes, stackInformacoes, grid, celula);
                esqueletoEstoque.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("DadosDoEstoqueAtualizados", converter: conversorInvertido));
                // Fixed width so the placeholder keeps a size even though it has no content.
                esqueletoEstoque.WidthRequest = 65.0;
                stackEstoque.Children.Add(esqueletoEstoque);

                var disponibilidade = new Label
                {
                    Margin = new Thickness(0.0, 0.0, 16.0, 0.0),
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                disponibilidade.FontFamily = (string)ProverValor(
                    new StaticResourceExtension { Key = "OpenSansBold" },
                    Label.FontFamilyProperty, nameScope,
                    disponibilidade, stackEstoque, gridDetalhes, stackInformacoes, grid, celula);
                disponibilidade.SetBinding(VisualElement.IsVisibleProperty, new Binding("DadosDoEstoqueAtualizados"));
                // Converts the integer DadosEstoque.EstoqueTotal to the displayed availability
                // text; the dotted path reads EstoqueTotal from the item's DadosEstoque object.
                var conversorEstoque = (IValueConverter)ProverValor(
                    new StaticResourceExtension { Key = "InteiroParaDisponibilidadeEstoqueConverter" },
                    typeof(Binding).GetRuntimeProperty("Converter"), nameScope,
                    disponibilidade, stackEstoque, gridDetalhes, stackInformacoes, grid, celula);
                disponibilidade.SetBinding(Label.TextProperty,
                    new Binding("DadosEstoque.EstoqueTotal", converter: conversorEstoque));
                stackEstoque.Children.Add(disponibilidade);
                gridDetalhes.Children.Add(stackEstoque);

                // Thin line placed in row 2 of gridDetalhes to separate one row from the next in
                // the list.
                var separador = new BoxView
                {
                    Margin = new Thickness(0.0),
                    BackgroundColor = new Color(0.0, 0.0, 0.0, 0.117647059261798),
                    HeightRequest = 1.0
                };
                Grid.SetRow(separador, 2);
                gridDetalhes.Children.Add(separador);

                stackInformacoes.Children.Add(gridDetalhes);
                grid.Children.Add(stackInformacoes);
                // The finished tree is attached last, so the cell receives a fully built grid.
                celula.View = grid;
                return celula;
            }

            /// <summary>
            /// Runs a markup extension as though it were written on one of the views above. The
            /// service provider it builds answers IProvideValueTarget and IReferenceProvider with a
            /// SimpleValueTargetProvider over the combined object chain. Resource lookups and name
            /// references search that chain. An unknown resource key makes ProvideValue throw. A
            /// value of the wrong type makes the caller's cast fail.
            /// </summary>
            private object ProverValor(IMarkupExtension extensao, object propriedadeAlvo, INameScope nameScope,
                params object[] ancestrais)
            {
                // The element's own ancestors come first, then parentValues. For example, 6
                // ancestors and 2 parent values give an 8-slot array with the parent values at
                // indices 6 and 7.
                var objetos = new object[ancestrais.Length + parentValues.Length];
                Array.Copy(ancestrais, 0, objetos, 0, ancestrais.Length);
                Array.Copy(parentValues, 0, objetos, ancestrais.Length, parentValues.Length);
                var alvo = new SimpleValueTargetProvider(objetos, propriedadeAlvo, nameScope);
                var serviceProvider = new XamlServiceProvider();
                // The same provider object serves both services, so the target property and the
                // name lookup share one chain and one name scope.
                serviceProvider.Add(typeof(IProvideValueTarget), alvo);
                serviceProvider.Add(typeof(IReferenceProvider), alvo);
                return extensao.ProvideValue(serviceProvider);
            }
        }
    }
}

/*
 * Builds, in code, the view for one product cell of a list: a picture with a selection overlay,
 * then the product code, a stock line, the prices and a thin separator. Every changing part is a
 * binding or a data trigger on the cell's binding context, so one tree follows whichever product
 * item it is given. Each call to LoadDataTemplate builds a new, separate tree. Styles, fonts,
 * colours and the currency converter are looked up through Recurso, which reads the shared
 * parentValues field and then the application resources. A missing key or a resource of the wrong
 * type stops the whole build with an exception.
 */
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;

namespace Eldavo.RalveNix.Core.Controles
{
    public partial class ListaDeProdutosFiltrosCollectionControle : ContentView
    {
        private sealed partial class ProdutoEmListaTemplate
        {
            /// <summary>
            /// Elements searched in array order for resource keys by Recurso. It must be set before
            /// LoadDataTemplate runs, because Recurso loops over it without a null check.
            /// </summary>
            internal object[] parentValues;
            internal ListaDeProdutosFiltrosCollectionControle root;

            /// <summary>
            /// Returns the root Grid typed as object. The image area takes row 0 and the detail
            /// stack takes row 1, both in column 0. No binding sets a Source, so they all resolve
            /// against the item the cell is bound to.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The black background shows only while neither trigger below applies, for example
                // when EstáSelecionado is neither true nor false because there is no binding
                // context yet.
                var gradeItem = new Grid
                {
                    Margin = new Thickness(0),
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                gradeItem.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                gradeItem.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                gradeItem.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gradeItem.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The two triggers switch the cell background between the highlight colour and the
                // catalogue colour. If EstáSelecionado later changes, the old trigger's setter is
                // removed and the other one's is applied.
                var gatilhoSelecionado = new DataTrigger(typeof(Grid)) { Binding = new Binding("EstáSelecionado"), Value = true };
                gatilhoSelecionado.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Recurso("CorPrincipalOpacidadeBaixa") });
                gradeItem.Triggers.Add(gatilhoSelecionado);

                var gatilhoNaoSelecionado = new DataTrigger(typeof(Grid)) { Binding = new Binding("EstáSelecionado"), Value = false };
                gatilhoNaoSelecionado.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Recurso("BackgroundColorCatalogo") });
                gradeItem.Triggers.Add(gatilhoNaoSelecionado);

                // Stacks the picture and the selection frame in the same space. Children added
                // later are drawn on top.
                var areaImagem = new AbsoluteLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                Grid.SetColumn(areaImagem, 0);

                var imagem = new CachedImage
                {
                    Margin = new Thickness(0),
                    CacheDuration = TimeSpan.FromDays(10),
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = ImageSource.FromFile("placeholder"),
                    HeightRequest = 130,
                    WidthRequest = 130,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // With the All flag these bounds are proportions. Width and height 1 fill the
                // layout, so the x of 0 and y of 0.5 place nothing off centre: y gives 0.5 ×
                // (parent height − child height) = 0.
                AbsoluteLayout.SetLayoutBounds(imagem, new Rectangle(0, 0.5, 1, 1));
                AbsoluteLayout.SetLayoutFlags(imagem, AbsoluteLayoutFlags.All);
                Grid.SetRowSpan(imagem, 2);
                // If the image from ImagemPrincipal fails to load, the "placeholder" file set as
                // ErrorPlaceholder is shown instead. DownsampleToViewSize decodes the image at
                // roughly the 130×130 request rather than at full size.
                imagem.SetBinding(CachedImage.SourceProperty, new Binding("ImagemPrincipal"));
                areaImagem.Children.Add(imagem);

                // Added after the image, so when visible it covers the picture with 80% opaque
                // white. This makes a selected item look faded on top of the background change
                // from the triggers.
                var molduraSelecao = new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HeightRequest = 100,
                    WidthRequest = 100,
                    BackgroundColor = Color.White,
                    HasShadow = false,
                    Opacity = 0.8,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                AbsoluteLayout.SetLayoutBounds(molduraSelecao, new Rectangle(0, 0.5, 1, 1));
                AbsoluteLayout.SetLayoutFlags(molduraSelecao, AbsoluteLayoutFlags.All);
                molduraSelecao.SetBinding(VisualElement.IsVisibleProperty, new Binding("EstáSelecionado"));
                areaImagem.Children.Add(molduraSelecao);

                gradeItem.Children.Add(areaImagem);

                var pilhaDetalhes = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(pilhaDetalhes, 0);
                Grid.SetRow(pilhaDetalhes, 1);

                // Created hidden. Its text is still bound to TítuloCompleto, so it stays current
                // if something makes it visible.
                var titulo = new Label
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    AutomationId = "Título",
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    IsVisible = false
                };
                titulo.SetValue(Label.FontFamilyProperty, Recurso("OpenSansSemiBold"));
                titulo.SetBinding(Label.TextProperty, new Binding("TítuloCompleto"));
                pilhaDetalhes.Children.Add(titulo);

                // Two equal star columns and four rows: code and icon in row 0, the stock
                // placeholder and the stock line sharing row 1, prices in row 2, and a separator
                // in the fixed 1-unit row 3.
                var gradeDetalhes = new Grid
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    ColumnSpacing = 0,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                Grid.SetRow(gradeDetalhes, 1);
                gradeDetalhes.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                gradeDetalhes.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                gradeDetalhes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gradeDetalhes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gradeDetalhes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gradeDetalhes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var pilhaCodigo = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(pilhaCodigo, 0);
                Grid.SetColumnSpan(pilhaCodigo, 2);

                var codigo = new Label
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    AutomationId = "Código",
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)Recurso("TextoCatalogoPage")
                };
                // The string format prefixes the raw value. For example, CódigoProduto 4521 is
                // shown as "Cód. 4521".
                codigo.SetBinding(Label.TextProperty, new Binding("CódigoProduto", stringFormat: "Cód. {0}"));
                pilhaCodigo.Children.Add(codigo);

                // The text is a single glyph from the icon font resource set just below. It shows
                // only while the item's Inativo property is true.
                var iconeInativo = new Label
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "\uE821"
                };
                iconeInativo.SetValue(Label.FontFamilyProperty, Recurso("EldavoFontIcon"));
                iconeInativo.SetBinding(VisualElement.IsVisibleProperty, new Binding("Inativo"));
                iconeInativo.SetValue(Label.TextColorProperty, Recurso("CorDetalhe"));
                pilhaCodigo.Children.Add(iconeInativo);

                gradeDetalhes.Children.Add(pilhaCodigo);

                // Placeholder shown in the stock cell until stock data arrives. When
                // DadosDoEstoqueAtualizados turns true its trigger hides it, and gradeEstoque's
                // trigger shows the real stock line in the same cell, so the two swap.
                var esqueletoEstoque = new SkeletonView
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HeightRequest = 16,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.LightGray
                };
                Grid.SetRow(esqueletoEstoque, 1);
                Grid.SetColumnSpan(esqueletoEstoque, 2);
                var gatilhoEsqueleto = new DataTrigger(typeof(BoxView)) { Binding = new Binding("DadosDoEstoqueAtualizados"), Value = true };
                gatilhoEsqueleto.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                esqueletoEstoque.Triggers.Add(gatilhoEsqueleto);
                gradeDetalhes.Children.Add(esqueletoEstoque);

                // Starts hidden. The trigger below makes it visible while
                // DadosDoEstoqueAtualizados is true. When the flag goes false again the setter is
                // removed and IsVisible returns to false.
                var gradeEstoque = new Grid
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    IsVisible = false
                };
                Grid.SetRow(gradeEstoque, 1);
                Grid.SetColumnSpan(gradeEstoque, 2);
                gradeEstoque.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                gradeEstoque.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                var gatilhoEstoque = new DataTrigger(typeof(Grid)) { Binding = new Binding("DadosDoEstoqueAtualizados"), Value = true };
                gatilhoEstoque.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                gradeEstoque.Triggers.Add(gatilhoEstoque);

                var disponibilidade = new Label
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(disponibilidade, 0);
                Grid.SetColumn(disponibilidade, 0);
                disponibilidade.SetValue(Label.FontFamilyProperty, Recurso("OpenSansBold"));
                disponibilidade.SetBinding(VisualElement.IsVisibleProperty, new Binding("DadosDoEstoqueAtualizados"));
                // A nested path. If DadosEstoque is null, the binding has no value to read and the
                // label gets no text from it.
                disponibilidade.SetBinding(Label.TextProperty, new Binding("DadosEstoque.DisponibilidadeDosEstoques"));
                gradeEstoque.Children.Add(disponibilidade);

                gradeDetalhes.Children.Add(gradeEstoque);

                var pilhaPrecos = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(pilhaPrecos, 2);
                Grid.SetColumnSpan(pilhaPrecos, 2);

                // Fetched once and shared by the three price spans. The cast throws
                // InvalidCastException if the resource found under that key is not an
                // IValueConverter.
                var conversorMoeda = (IValueConverter)Recurso("DecimalParaMoedaConverter");

                // This label and the next one appear together when ÉPromoção is true: the
                // struck-through old price "De …" and the red "Por …". precoNormal depends on a
                // separate NãoÉPromoção flag, so the item has to keep the two flags opposite to
                // avoid showing both sets of prices.
                var precoAnterior = new Label
                {
                    AutomationId = "Preço Promocional",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Style = (Style)Recurso("TextoCatalogoPage"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(precoAnterior, 2);
                Grid.SetColumn(precoAnterior, 0);
                precoAnterior.SetBinding(VisualElement.IsVisibleProperty, new Binding("ÉPromoção"));
                precoAnterior.SetValue(Label.FontFamilyProperty, Recurso("OpenSansBold"));
                var textoPrecoAnterior = new FormattedString();
                // Strikethrough is set on each span separately, so the "De " prefix and the
                // converted Preço are both crossed out.
                textoPrecoAnterior.Spans.Add(new Span { Text = "De ", TextDecorations = TextDecorations.Strikethrough });
                var valorPrecoAnterior = new Span { TextDecorations = TextDecorations.Strikethrough };
                valorPrecoAnterior.SetBinding(Span.TextProperty, new Binding("Preço", converter: conversorMoeda));
                textoPrecoAnterior.Spans.Add(valorPrecoAnterior);
                precoAnterior.FormattedText = textoPrecoAnterior;
                pilhaPrecos.Children.Add(precoAnterior);

                var precoPromocional = new Label
                {
                    AutomationId = "Preço",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Style = (Style)Recurso("TextoCatalogoPage"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.Red
                };
                Grid.SetRow(precoPromocional, 2);
                Grid.SetColumn(precoPromocional, 1);
                precoPromocional.SetBinding(VisualElement.IsVisibleProperty, new Binding("ÉPromoção"));
                precoPromocional.SetValue(Label.FontFamilyProperty, Recurso("OpenSansBold"));
                var textoPrecoPromocional = new FormattedString();
                textoPrecoPromocional.Spans.Add(new Span { Text = "Por " });
                var valorPrecoPromocional = new Span();
                // The promotional figure comes from PreçoPromoção, while the crossed-out figure
                // above uses Preço. Both go through the same currency converter.
                valorPrecoPromocional.SetBinding(Span.TextProperty, new Binding("PreçoPromoção", converter: conversorMoeda));
                textoPrecoPromocional.Spans.Add(valorPrecoPromocional);
                precoPromocional.FormattedText = textoPrecoPromocional;
                pilhaPrecos.Children.Add(precoPromocional);

                var precoNormal = new Label
                {
                    AutomationId = "Preço Promocional ",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Style = (Style)Recurso("TextoCatalogoPage"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(precoNormal, 2);
                Grid.SetColumnSpan(precoNormal, 2);
                // Shown only when NãoÉPromoção is true. It has no prefix span, so only the
                // converted Preço is displayed.
                precoNormal.SetBinding(VisualElement.IsVisibleProperty, new Binding("NãoÉPromoção"));
                precoNormal.SetValue(Label.FontFamilyProperty, Recurso("OpenSansBold"));
                var textoPrecoNormal = new FormattedString();
                var valorPrecoNormal = new Span();
                valorPrecoNormal.SetBinding(Span.TextProperty, new Binding("Preço", converter: conversorMoeda));
                textoPrecoNormal.Spans.Add(valorPrecoNormal);
                precoNormal.FormattedText = textoPrecoNormal;
                pilhaPrecos.Children.Add(precoNormal);

                gradeDetalhes.Children.Add(pilhaPrecos);

                var separador = new BoxView
                {
                    Margin = new Thickness(0),
                    BackgroundColor = Color.FromRgba(0, 0, 0, 30),
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(separador, 3);
                Grid.SetColumnSpan(separador, 2);
                gradeDetalhes.Children.Add(separador);

                pilhaDetalhes.Children.Add(gradeDetalhes);
                gradeItem.Children.Add(pilhaDetalhes);

                return gradeItem;
            }

            /// <summary>
            /// Returns the first match, checking elements in parentValues order and then
            /// Application.Current.Resources. A key defined both on an element and in the
            /// application therefore resolves to the element's value. Entries that are not
            /// VisualElement, including nulls, are skipped. If no match is found, it throws
            /// KeyNotFoundException naming the key, and because it is called while the tree is
            /// being built, that aborts LoadDataTemplate.
            /// </summary>
            private object Recurso(string chave)
            {
                foreach (var pai in parentValues)
                {
                    if (pai is VisualElement elemento && elemento.Resources.TryGetValue(chave, out var valor))
                        return valor;
                }

                // The null check lets lookup work when no Application instance exists. In that
                // case a key missing from every element falls through to the exception.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(chave, out var valorGlobal))
                    return valorGlobal;

                throw new KeyNotFoundException($"StaticResource não encontrado: {chave}");
            }
        }
    }
}

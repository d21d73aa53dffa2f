/*
 * Builds a product list entirely in code: a CollectionView whose header holds product-type chips,
 * filter chips, a title and a layout-switch menu, and whose footer holds an empty-list message and
 * a search prompt. Items, selection and filter values bind to the inherited BindingContext, while
 * visibility, texts and commands bind to this control's own properties.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Core.Utils;
using Prism.Plugin.Popups;
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Services;
using Prism.Ioc;
using Eldavo.RalveNix.Core.Views;
using Xamarin.Essentials;
using Eldavo.RalveNix.Core.Converters;
using Prism.Behaviors;
using Xamarin.CommunityToolkit.Effects;

namespace Eldavo.RalveNix.Core.Controles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaDeProdutosFiltrosCollectionControle : ContentView
    {
        private ListaDeProdutosFiltrosCollectionControle catalogoView;
        private CustomCollectionView ProdutosCollection;
        private StackLayout containerListView;
        private FiltroOpçõesControle filtroEstoque;
        private FiltroOpçõesControle filtroStatus;
        private FiltroOpçõesControle filtroFamilia;
        private FiltroOpçõesControle filtroCatálogo;
        private FiltroOpçõesControle filtroColeção;
        private FiltroOpçõesControle filtroMaisFiltros;
        private FiltroOpçõesControle filtroOrdenacao;
        private Label títuloHeader;
        private EventToCommandBehavior SelectionItemBehavior;
        private EventToCommandBehavior RemainingItemsThresholdReachedBehavior;
        private Label mensagemListaVazia;
        private TapGestureRecognizer gestoAbrirPesquisa;

        public ListaDeProdutosFiltrosCollectionControle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Converters go into Resources first so later lookups find them; bindings to this
        /// control's properties come last, after every target element exists.
        /// </summary>
        private void InitializeComponent()
        {
            catalogoView = this;

            var filtrosFamíliaConverter = new FiltroFamíliaSelecionadoConverter();
            var filtrosStatusConverter = new FiltroStatusSelecionadoConverter();
            var filtrosEstoqueConverter = new FiltroEstoqueSelecionadoConverter();
            var filtroOrdenacaoConverter = new FiltroOrdenacaoSelecionadoConverter();

            var conversores = new ResourceDictionary
            {
                { "booleanInvertidoConverter", new BooleanInvertidoConverter() },
                { "DecimalParaMoedaConverter", new DecimalParaMoedaConverter() },
                { "FiltrosFamíliaConverter", filtrosFamíliaConverter },
                { "FiltrosStatusConverter", filtrosStatusConverter },
                { "FiltrosEstoqueConverter", filtrosEstoqueConverter },
                { "FiltroOrdenacaoSelecionadoConverter", filtroOrdenacaoConverter },
                { "InteiroParaDisponibilidadeEstoqueConverter", new InteiroParaDisponibilidadeEstoqueConverter() },
                { "SelectionChangedEventArgsConverter", new SelectionChangedEventArgsConverter() }
            };
            Resources.Add(conversores);

            var templateListaProdutos = new DataTemplate(new ProdutoEmListaTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate);
            Resources.Add("ListaProdutos", templateListaProdutos);
            var templateGridProdutos = new DataTemplate(new ProdutoEmListaTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate);
            Resources.Add("GridProdutos", templateGridProdutos);
            var seletorProdutos = new ProdutosCollectionTemplateSelector
            {
                ListaProdutos = templateListaProdutos,
                GridProdutos = templateGridProdutos
            };
            Resources.Add("GridProdutosSelector", seletorProdutos);

            var corTextoEscuro = (Color)RecursoEstatico("CorTextoEscuro");
            var paddingFiltros = Device.RuntimePlatform == Device.iOS
                ? new Thickness(16, 16, -16, 0)
                : new Thickness(16, 16, 16, 0);

            // Coleção de produtos
            ProdutosCollection = new CustomCollectionView
            {
                Margin = new Thickness(0, 0, 0, 0),
                AutomationId = "Lista de Produtos e Preços",
                ItemTemplate = seletorProdutos,
                SelectionMode = SelectionMode.Single
            };
            ProdutosCollection.SetBinding(ItemsView.ItemsSourceProperty, "Produtos");
            ProdutosCollection.SetBinding(SelectableItemsView.SelectedItemProperty, "ProdutoSelecionado", BindingMode.TwoWay);

            // Cabeçalho: tipos de produto
            var pilhaTiposProduto = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            pilhaTiposProduto.SetBinding(BindableLayout.ItemsSourceProperty, "FiltrosTipoProduto");
            BindableLayout.SetItemTemplate(pilhaTiposProduto, CriarFiltroTipoProdutoTemplate());

            var rolagemTiposProduto = new ScrollView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Padding = paddingFiltros,
                Content = pilhaTiposProduto
            };

            var separador = new BoxView
            {
                Margin = new Thickness(0),
                BackgroundColor = new Color(0, 0, 0, 0.11764705926179886),
                HeightRequest = 1,
                MinimumHeightRequest = 1
            };

            // Cabeçalho: filtros
            filtroEstoque = new FiltroOpçõesControle
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Start
            };
            filtroEstoque.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Estoque");
            filtroEstoque.SetBinding(FiltroOpçõesControle.SelecionadoProperty, new Binding("FiltrosEstoque", converter: filtrosEstoqueConverter));

            filtroStatus = new FiltroOpçõesControle
            {
                HorizontalOptions = LayoutOptions.Start
            };
            filtroStatus.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Status");
            filtroStatus.SetBinding(FiltroOpçõesControle.SelecionadoProperty, new Binding("FiltrosStatus", converter: filtrosStatusConverter));

            filtroFamilia = new FiltroOpçõesControle
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Start
            };
            filtroFamilia.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Família");
            filtroFamilia.SetBinding(FiltroOpçõesControle.SelecionadoProperty, new Binding("FiltrosFamília", converter: filtrosFamíliaConverter));

            filtroCatálogo = new FiltroOpçõesControle
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Start
            };
            filtroCatálogo.SetValue(FiltroOpçõesControle.EscondeSetaProperty, true);
            filtroCatálogo.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Catálogo");

            filtroColeção = new FiltroOpçõesControle
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Start
            };
            filtroColeção.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Coleções");

            filtroMaisFiltros = new FiltroOpçõesControle
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Start
            };
            filtroMaisFiltros.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Mais Filtros");

            filtroOrdenacao = new FiltroOpçõesControle
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Start
            };
            filtroOrdenacao.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Ordenar");
            filtroOrdenacao.SetBinding(FiltroOpçõesControle.SelecionadoProperty, new Binding("filtroOrdenacao.ValorDoFiltro", converter: filtroOrdenacaoConverter));

            var pilhaFiltros = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Spacing = 20,
                Children =
                {
                    filtroEstoque,
                    filtroStatus,
                    filtroFamilia,
                    filtroCatálogo,
                    filtroColeção,
                    filtroMaisFiltros,
                    filtroOrdenacao
                }
            };

            var rolagemFiltros = new ScrollView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Padding = paddingFiltros,
                Content = pilhaFiltros
            };

            containerListView = new StackLayout
            {
                Children =
                {
                    rolagemTiposProduto,
                    separador,
                    rolagemFiltros
                }
            };
            CompressedLayout.SetIsHeadless(containerListView, true);

            // Cabeçalho: título e troca de layout
            títuloHeader = new Label
            {
                Margin = new Thickness(16, 10, 0, 10),
                IsVisible = false,
                TextColor = corTextoEscuro,
                HorizontalOptions = LayoutOptions.Start
            };

            var menuLayout = new MenuControle
            {
                Margin = new Thickness(0),
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            menuLayout.SetValue(Layout.PaddingProperty, new Thickness(0));
            menuLayout.SetValue(MenuControle.IconLabelProperty, "\uF0C9");
            menuLayout.SetValue(TouchEffect.AnimationDurationProperty, 250);
            menuLayout.SetValue(TouchEffect.PressedScaleProperty, 0.9);
            menuLayout.SetValue(TouchEffect.PressedOpacityProperty, 0.6);
            menuLayout.SetBinding(TouchEffect.CommandProperty, "AlterarlayoutCommand");

            var pilhaTitulo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    títuloHeader,
                    menuLayout
                }
            };

            var cabecalho = new StackLayout
            {
                Children =
                {
                    containerListView,
                    pilhaTitulo
                }
            };
            ProdutosCollection.Header = cabecalho;

            // Comportamentos
            SelectionItemBehavior = new EventToCommandBehavior
            {
                EventName = "SelectionChanged"
            };
            SelectionItemBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("SelectionChangedCommand", source: this));
            ProdutosCollection.Behaviors.Add(SelectionItemBehavior);

            RemainingItemsThresholdReachedBehavior = new EventToCommandBehavior
            {
                EventName = "RemainingItemsThresholdReached"
            };
            RemainingItemsThresholdReachedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("RemainingItemsThresholdReachedCommand", source: this));
            ProdutosCollection.Behaviors.Add(RemainingItemsThresholdReachedBehavior);

            // Rodapé
            mensagemListaVazia = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                FontFamily = (string)RecursoEstatico("OpenSansItalic"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                IsVisible = false,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = corTextoEscuro
            };

            gestoAbrirPesquisa = new TapGestureRecognizer();

            var iconePesquisa = new Span
            {
                FontFamily = (string)RecursoEstatico("EldavoFontIcon"),
                Text = "\uE800"
            };
            iconePesquisa.GestureRecognizers.Add(gestoAbrirPesquisa);

            var labelPesquisa = new Label
            {
                Margin = new Thickness(0, 5, 0, 20),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                TextColor = corTextoEscuro,
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Pesquise para ver mais produtos   " },
                        iconePesquisa
                    }
                }
            };

            var gatilhoPesquisa = new MultiTrigger(typeof(Label));
            gatilhoPesquisa.Conditions.Add(new BindingCondition { Binding = new Binding("BuscandoMaisProdutos"), Value = "False" });
            gatilhoPesquisa.Conditions.Add(new BindingCondition { Binding = new Binding("ListaVazia"), Value = "False" });
            gatilhoPesquisa.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            labelPesquisa.Triggers.Add(gatilhoPesquisa);

            var pilhaRodape = new StackLayout
            {
                Padding = new Thickness(16),
                Children =
                {
                    mensagemListaVazia,
                    labelPesquisa
                }
            };
            AbsoluteLayout.SetLayoutBounds(pilhaRodape, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(pilhaRodape, AbsoluteLayoutFlags.All);

            var rodape = new AbsoluteLayout();
            rodape.Children.Add(pilhaRodape);
            ProdutosCollection.Footer = rodape;

            Content = ProdutosCollection;

            // As propriedades do controle chegam aos elementos que as mostram.
            containerListView.SetBinding(IsVisibleProperty, new Binding(nameof(ExibirFiltros), source: this));
            filtroEstoque.SetBinding(IsVisibleProperty, new Binding(nameof(ExibirFiltroPorEstoque), source: this));
            filtroOrdenacao.SetBinding(IsVisibleProperty, new Binding(nameof(ExibirFiltroPorOrdenacao), source: this));
            filtroEstoque.SetBinding(FiltroOpçõesControle.AlteraçãoSelecionadoCommandProperty, new Binding(nameof(FiltrarPorEstoqueCommand), source: this));
            filtroStatus.SetBinding(FiltroOpçõesControle.AlteraçãoSelecionadoCommandProperty, new Binding(nameof(FiltrarPorStatusCommand), source: this));
            filtroOrdenacao.SetBinding(FiltroOpçõesControle.AlteraçãoSelecionadoCommandProperty, new Binding(nameof(OrdenarProdutosCommand), source: this));
            títuloHeader.SetBinding(Label.TextProperty, new Binding(nameof(TítuloHeader), source: this));
            títuloHeader.SetBinding(IsVisibleProperty, new Binding(nameof(ExibirTítuloHeader), source: this));
            mensagemListaVazia.SetBinding(Label.TextProperty, new Binding(nameof(MensagemListaVazia), source: this));
            mensagemListaVazia.SetBinding(IsVisibleProperty, new Binding(nameof(ExibirMensagemListaVazia), source: this));
            ProdutosCollection.SetBinding(ItemsView.RemainingItemsThresholdProperty, new Binding(nameof(ItensRestantesScroll), source: this));
            ProdutosCollection.SetBinding(CustomCollectionView.ColunasLayoutProperty, new Binding(nameof(ColunasLayout), source: this));
            gestoAbrirPesquisa.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(AbrirPesquisaCommand), source: this));
        }

        /// <summary>
        /// Checks this control's Resources first, then falls back to the application dictionary,
        /// whose indexer throws if the key is absent there too.
        /// </summary>
        private object RecursoEstatico(string chave)
        {
            if (Resources.TryGetValue(chave, out var valor))
                return valor;
            return Application.Current.Resources[chave];
        }
    }
}

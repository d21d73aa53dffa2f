/*
 * Builds the product list control in code. The list or grid item template is picked per item by a
 * selector. The header holds the product-type filters, the filter options and a title row with a
 * layout menu. The footer overlays an empty-list message, a search hint and a loading spinner.
 * Selection and end-of-list events reach the bound view model through EventToCommandBehavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Behaviors;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    public partial class ListaDeProdutosCollectionControle : ContentView
    {
        /// <summary>
        /// Set to this in InitializeComponent. The product-type item templates, created later for
        /// each item, bind their command through it.
        /// </summary>
        private ListaDeProdutosCollectionControle catalogoView;
        private CustomCollectionView ProdutosCollection;
        private StackLayout containerListView;
        private FiltroOpçõesControle filtroTodos;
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

        /// <summary>
        /// Called once per product-type item by BindableLayout. The item's BindingContext is its
        /// own FiltroTipoProdutoViewModel.
        /// </summary>
        private object CriarTemplateFiltroTipoProduto()
        {
            var controle = new FiltroTipoProdutoControle();
            // The source is this control, so the command comes from the list's BindingContext and
            // not from the item's filter view model.
            controle.SetBinding(FiltroTipoProdutoControle.FiltroSelecionadoCommandProperty, new Binding("BindingContext.FiltroTipoProdutoSelecionadoCommand", source: catalogoView));
            return controle;
        }

        private void InitializeComponent()
        {
            catalogoView = this;

            var booleanInvertidoConverter = new BooleanInvertidoConverter();
            var decimalParaMoedaConverter = new DecimalParaMoedaConverter();
            var filtrosFamíliaConverter = new FiltroFamíliaSelecionadoConverter();
            var filtrosEstoqueConverter = new FiltroEstoqueSelecionadoConverter();
            var filtrosTodosConverter = new FiltroTodosSelecionadoConverter();
            var filtrosStatusConverter = new FiltroStatusSelecionadoConverter();
            var filtroOrdenacaoSelecionadoConverter = new FiltroOrdenacaoSelecionadoConverter();
            var inteiroParaDisponibilidadeEstoqueConverter = new InteiroParaDisponibilidadeEstoqueConverter();
            var selectionChangedEventArgsConverter = new SelectionChangedEventArgsConverter();

            var recursos = new ResourceDictionary
            {
                { "booleanInvertidoConverter", booleanInvertidoConverter },
                { "DecimalParaMoedaConverter", decimalParaMoedaConverter },
                { "FiltrosFamíliaConverter", filtrosFamíliaConverter },
                { "FiltrosEstoqueConverter", filtrosEstoqueConverter },
                { "FiltrosTodosConverter", filtrosTodosConverter },
                { "FiltrosStatusConverter", filtrosStatusConverter },
                { "FiltroOrdenacaoSelecionadoConverter", filtroOrdenacaoSelecionadoConverter },
                { "InteiroParaDisponibilidadeEstoqueConverter", inteiroParaDisponibilidadeEstoqueConverter },
                { "SelectionChangedEventArgsConverter", selectionChangedEventArgsConverter }
            };
            Resources.Add(recursos);

            var templateListaProdutos = new DataTemplate(new ProdutoEmListaTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate);
            Resources.Add("ListaProdutos", templateListaProdutos);

            var templateGridProdutos = new DataTemplate(LoadDataTemplate);
            Resources.Add("GridProdutos", templateGridProdutos);

            var gridProdutosSelector = new ProdutosCollectionTemplateSelector
            {
                ListaProdutos = templateListaProdutos,
                GridProdutos = templateGridProdutos
            };
            Resources.Add("GridProdutosSelector", gridProdutosSelector);

            var corTextoEscuro = (Color)Application.Current.Resources["CorTextoEscuro"];

            ProdutosCollection = new CustomCollectionView
            {
                Margin = new Thickness(0, 0, 0, 0),
                AutomationId = "Lista de Produtos e Preços",
                ItemTemplate = gridProdutosSelector,
                SelectionMode = SelectionMode.Single
            };
            ProdutosCollection.SetBinding(ItemsView.ItemsSourceProperty, "Produtos");
            ProdutosCollection.SetBinding(SelectableItemsView.SelectedItemProperty, "ProdutoSelecionado", BindingMode.TwoWay);

            // Cabeçalho
            containerListView = new StackLayout();
            CompressedLayout.SetIsHeadless(containerListView, true);

            var triggerVisivel = new Trigger(typeof(StackLayout))
            {
                Property = VisualElement.IsVisibleProperty,
                Value = true
            };
            triggerVisivel.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = -1d });
            containerListView.Triggers.Add(triggerVisivel);

            var triggerInvisivel = new Trigger(typeof(StackLayout))
            {
                Property = VisualElement.IsVisibleProperty,
                Value = false
            };
            triggerInvisivel.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 0d });
            containerListView.Triggers.Add(triggerInvisivel);

            var scrollTiposProduto = new ScrollView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Padding = CriarPaddingFiltros()
            };

            var stackTiposProduto = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15d,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            stackTiposProduto.SetBinding(BindableLayout.ItemsSourceProperty, "FiltrosTipoProduto");
            BindableLayout.SetItemTemplate(stackTiposProduto, new DataTemplate(CriarTemplateFiltroTipoProduto));
            scrollTiposProduto.Content = stackTiposProduto;
            containerListView.Children.Add(scrollTiposProduto);

            var separador = new BoxView
            {
                Margin = new Thickness(0),
                BackgroundColor = new Color(0d, 0d, 0d, 0.11764705926179886),
                HeightRequest = 1d,
                MinimumHeightRequest = 1d
            };
            containerListView.Children.Add(separador);

            var scrollFiltros = new ScrollView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Padding = CriarPaddingFiltros()
            };

            var stackFiltros = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Spacing = 20d
            };

            filtroTodos = new FiltroOpçõesControle { HorizontalOptions = LayoutOptions.Start };
            filtroTodos.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Filtros");
            filtroTodos.SetBinding(FiltroOpçõesControle.SelecionadoProperty, new Binding("FiltrosTodos", converter: filtrosTodosConverter));
            stackFiltros.Children.Add(filtroTodos);

            filtroEstoque = new FiltroOpçõesControle { HorizontalOptions = LayoutOptions.Start };
            filtroEstoque.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Estoque");
            filtroEstoque.SetBinding(FiltroOpçõesControle.SelecionadoProperty, new Binding("FiltrosEstoque", converter: filtrosEstoqueConverter));
            stackFiltros.Children.Add(filtroEstoque);

            filtroStatus = new FiltroOpçõesControle { HorizontalOptions = LayoutOptions.Start };
            filtroStatus.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Status");
            filtroStatus.SetBinding(FiltroOpçõesControle.SelecionadoProperty, new Binding("FiltrosStatus", converter: filtrosStatusConverter));
            stackFiltros.Children.Add(filtroStatus);

            filtroFamilia = new FiltroOpçõesControle { IsVisible = false, HorizontalOptions = LayoutOptions.Start };
            filtroFamilia.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Família");
            filtroFamilia.SetBinding(FiltroOpçõesControle.SelecionadoProperty, new Binding("FiltrosFamília", converter: filtrosFamíliaConverter));
            stackFiltros.Children.Add(filtroFamilia);

            filtroCatálogo = new FiltroOpçõesControle { IsVisible = false, HorizontalOptions = LayoutOptions.Start };
            filtroCatálogo.SetValue(FiltroOpçõesControle.EscondeSetaProperty, true);
            filtroCatálogo.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Catálogo");
            stackFiltros.Children.Add(filtroCatálogo);

            filtroColeção = new FiltroOpçõesControle { IsVisible = false, HorizontalOptions = LayoutOptions.Start };
            filtroColeção.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Coleções");
            stackFiltros.Children.Add(filtroColeção);

            filtroMaisFiltros = new FiltroOpçõesControle { IsVisible = false, HorizontalOptions = LayoutOptions.Start };
            filtroMaisFiltros.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Mais Filtros");
            stackFiltros.Children.Add(filtroMaisFiltros);

            filtroOrdenacao = new FiltroOpçõesControle { HorizontalOptions = LayoutOptions.Start };
            filtroOrdenacao.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Ordenar");
            filtroOrdenacao.SetBinding(FiltroOpçõesControle.SelecionadoProperty, new Binding("OrdenaçãoListaDeProdutos", converter: filtroOrdenacaoSelecionadoConverter));
            stackFiltros.Children.Add(filtroOrdenacao);

            scrollFiltros.Content = stackFiltros;
            containerListView.Children.Add(scrollFiltros);

            var header = new StackLayout();
            header.Children.Add(containerListView);

            var stackTitulo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            títuloHeader = new Label
            {
                Margin = new Thickness(16, 10, 0, 10),
                IsVisible = false,
                TextColor = corTextoEscuro,
                HorizontalOptions = LayoutOptions.Start
            };
            stackTitulo.Children.Add(títuloHeader);

            var menuLayout = new MenuControle
            {
                Margin = new Thickness(0),
                WidthRequest = 50d,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            menuLayout.SetValue(Layout.PaddingProperty, new Thickness(0));
            menuLayout.SetValue(MenuControle.IconLabelProperty, "\uF0C9");
            menuLayout.SetValue(TouchEffect.AnimationDurationProperty, 250);
            menuLayout.SetValue(TouchEffect.PressedScaleProperty, 0.9);
            menuLayout.SetValue(TouchEffect.PressedOpacityProperty, 0.6);
            menuLayout.SetBinding(TouchEffect.CommandProperty, "AlterarlayoutCommand");
            stackTitulo.Children.Add(menuLayout);

            header.Children.Add(stackTitulo);
            ProdutosCollection.Header = header;

            // Comportamentos
            SelectionItemBehavior = new EventToCommandBehavior { EventName = "SelectionChanged" };
            SelectionItemBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SelectionChangedCommand");
            ProdutosCollection.Behaviors.Add(SelectionItemBehavior);

            RemainingItemsThresholdReachedBehavior = new EventToCommandBehavior { EventName = "RemainingItemsThresholdReached" };
            RemainingItemsThresholdReachedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "RemainingItemsThresholdReachedCommand");
            ProdutosCollection.Behaviors.Add(RemainingItemsThresholdReachedBehavior);

            // Rodapé
            var footer = new AbsoluteLayout();

            var stackMensagens = new StackLayout { Padding = new Thickness(16) };
            AbsoluteLayout.SetLayoutBounds(stackMensagens, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(stackMensagens, AbsoluteLayoutFlags.All);

            mensagemListaVazia = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                FontFamily = (string)Application.Current.Resources["OpenSansItalic"],
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                IsVisible = false,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = corTextoEscuro
            };
            stackMensagens.Children.Add(mensagemListaVazia);

            gestoAbrirPesquisa = new TapGestureRecognizer();

            var spanIcone = new Span
            {
                FontFamily = (string)Application.Current.Resources["EldavoFontIcon"],
                Text = "\uE800"
            };
            spanIcone.GestureRecognizers.Add(gestoAbrirPesquisa);

            var textoPesquisa = new FormattedString();
            textoPesquisa.Spans.Add(new Span { Text = "Pesquise para ver mais produtos   " });
            textoPesquisa.Spans.Add(spanIcone);

            var mensagemPesquisa = new Label
            {
                Margin = new Thickness(0, 5, 0, 20),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                TextColor = corTextoEscuro,
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = textoPesquisa
            };

            var triggerPesquisa = new MultiTrigger(typeof(Label));
            triggerPesquisa.Conditions.Add(new BindingCondition { Binding = new Binding("BuscandoMaisProdutos"), Value = false });
            triggerPesquisa.Conditions.Add(new BindingCondition { Binding = new Binding("ListaVazia"), Value = false });
            triggerPesquisa.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            mensagemPesquisa.Triggers.Add(triggerPesquisa);
            stackMensagens.Children.Add(mensagemPesquisa);

            footer.Children.Add(stackMensagens);

            var stackCarregando = new StackLayout { Margin = new Thickness(0, 10, 0, 10) };
            AbsoluteLayout.SetLayoutBounds(stackCarregando, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(stackCarregando, AbsoluteLayoutFlags.All);
            stackCarregando.SetBinding(VisualElement.IsVisibleProperty, "BuscandoMaisProdutos");

            var carregando = new ActivityIndicator
            {
                HeightRequest = 40d,
                IsRunning = true,
                WidthRequest = 40d,
                Color = (Color)Application.Current.Resources["CorPrincipal"]
            };
            stackCarregando.Children.Add(carregando);

            footer.Children.Add(stackCarregando);
            ProdutosCollection.Footer = footer;

            Content = ProdutosCollection;
        }

        /// <summary>
        /// Default padding is 16 on left, top and right. On iOS the right side is -16.
        /// </summary>
        private static OnPlatform<Thickness> CriarPaddingFiltros()
        {
            return new OnPlatform<Thickness>
            {
                Default = new Thickness(16, 16, 16, 0),
                Platforms =
                {
                    new On
                    {
                        Platform = new List<string> { "iOS" },
                        Value = new Thickness(16, 16, -16, 0)
                    }
                }
            };
        }
    }
}

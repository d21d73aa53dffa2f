/*
 * Builds the product list view in code: a ListView bound by name to the view model's Produtos and
 * ProdutoSelecionado, with a header of horizontally scrolling filter controls, a templated item
 * per product, and a footer that shows messages or a loading indicator. Lookups go through
 * ObterRecurso, so InitializeComponent fills the local Resources before building any control.
 * Named elements are then registered in the control's name scope.
 */
using Matcha.BackgroundService;
using Prism.Behaviors;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaDeProdutosControle : ContentView
    {
        public static readonly BindableProperty FiltrosDeProdutoVisiveisProperty =
            BindableProperty.Create(nameof(FiltrosDeProdutoVisiveis), 
                typeof(int), typeof(ListaDeProdutosControle), default(int));

        public int FiltrosDeProdutoVisiveis { get => (int)GetValue(FiltrosDeProdutoVisiveisProperty); set => SetValue(FiltrosDeProdutoVisiveisProperty, value); }

        public static readonly BindableProperty FiltrosDeProdutoVisiveisFooterProperty =
            BindableProperty.Create(nameof(FiltrosDeProdutoVisiveisFooter),
                typeof(int), typeof(ListaDeProdutosControle), default(int));
        public int FiltrosDeProdutoVisiveisFooter { get => (int)GetValue(FiltrosDeProdutoVisiveisFooterProperty); set => SetValue(FiltrosDeProdutoVisiveisFooterProperty, value); }

        /// <summary>
        /// Casts the current application to App to open its global search popup.
        /// </summary>
        private void OnGestoAbrirPesquisaTapped(object sender, EventArgs e)
        {
            ((App)Application.Current).AbrirPopupPesquisaGlobal();
        }

        public static readonly BindableProperty ListaDeProdutosProperty =
            BindableProperty.Create(nameof(ListaDeProdutos),
                typeof(Models.Produto), typeof(ListaDeProdutosControle), default(Models.Produto));
        public Models.Produto ListaDeProdutos { get => (Models.Produto)GetValue(ListaDeProdutosProperty); set => SetValue(ListaDeProdutosProperty, value); }

        /// <summary>
        /// Looks in the control's own dictionary first, so keys added in InitializeComponent shadow
        /// application keys; anything else, such as "CorTextoEscuro", comes from the application
        /// dictionary.
        /// </summary>
        private object ObterRecurso(string chave)
        {
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return valor;
            return Application.Current.Resources[chave];
        }

        private ListaDeProdutosControle catalogoView;
        private StackLayout containerListView;
        /// <summary>
        /// Each filter control gets its label through NomeDoFiltroProperty; only the Estoque,
        /// Família and Ordenar filters bind a Selecionado value.
        /// </summary>
        private FiltroOpçõesControle filtroEstoque;
        private FiltroOpçõesControle filtroFamilia;
        private FiltroOpçõesControle filtroCatálogo;
        private FiltroOpçõesControle filtroColeção;
        private FiltroOpçõesControle filtroMaisFiltros;
        private FiltroOpçõesControle filtroOrdenacao;
        private Label títuloHeader;
        private EventToCommandBehavior itemTappedBehavior;
        private Label mensagemListaVazia;
        /// <summary>
        /// Attached to the search icon span inside the footer message, not to the whole label.
        /// </summary>
        private TapGestureRecognizer gestoAbrirPesquisa;

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "booleanInvertidoConverter", new BooleanInvertidoConverter() },
                { "DecimalParaMoedaConverter", new DecimalParaMoedaConverter() },
                { "FiltrosFamíliaConverter", new FiltroFamíliaSelecionadoConverter() },
                { "FiltroOrdenacaoSelecionadoConverter", new FiltroOrdenacaoSelecionadoConverter() },
                { "InteiroParaDisponibilidadeEstoqueConverter", new InteiroParaDisponibilidadeEstoqueConverter() }
            };

            catalogoView = this;

            var listaDeProdutos = new CustomListView
            {
                Margin = new Thickness(0, 0, 0, 0),
                AutomationId = "Lista de Produtos e Preços",
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };
            listaDeProdutos.SetBinding(ListView.ItemsSourceProperty, "Produtos");
            listaDeProdutos.SetBinding(ListView.SelectedItemProperty, "ProdutoSelecionado", BindingMode.TwoWay);

            var paddingFiltros = Device.RuntimePlatform == Device.iOS
                ? new Thickness(16, 16, -16, 0)
                : new Thickness(16, 16, 16, 0);

            // Cabeçalho
            containerListView = new StackLayout();
            CompressedLayout.SetIsHeadless(containerListView, true);
            containerListView.Triggers.Add(new Trigger(typeof(StackLayout))
            {
                Property = VisualElement.IsVisibleProperty,
                Value = true,
                Setters = { new Setter { Property = VisualElement.HeightRequestProperty, Value = -1d } }
            });
            containerListView.Triggers.Add(new Trigger(typeof(StackLayout))
            {
                Property = VisualElement.IsVisibleProperty,
                Value = false,
                Setters = { new Setter { Property = VisualElement.HeightRequestProperty, Value = 0d } }
            });

            var filtrosTipoProduto = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            filtrosTipoProduto.SetBinding(BindableLayout.ItemsSourceProperty, "FiltrosTipoProduto");
            BindableLayout.SetItemTemplate(filtrosTipoProduto, CriarTemplateFiltroTipoProduto());

            containerListView.Children.Add(new ScrollView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Padding = paddingFiltros,
                Content = filtrosTipoProduto
            });

            containerListView.Children.Add(new BoxView
            {
                Margin = new Thickness(0),
                BackgroundColor = new Color(0, 0, 0, 0.11764705926179886),
                HeightRequest = 1,
                MinimumHeightRequest = 1
            });

            var filtros = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Spacing = 20
            };

            filtroEstoque = new FiltroOpçõesControle { HorizontalOptions = LayoutOptions.Start };
            filtroEstoque.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Estoque");
            filtroEstoque.SetBinding(FiltroOpçõesControle.SelecionadoProperty,
                new Binding("FiltrosEstoque", converter: (IValueConverter)ObterRecurso("FiltrosEstoqueConverter")));
            filtros.Children.Add(filtroEstoque);

            filtroFamilia = new FiltroOpçõesControle { HorizontalOptions = LayoutOptions.Start };
            filtroFamilia.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Família");
            filtroFamilia.SetBinding(FiltroOpçõesControle.SelecionadoProperty,
                new Binding("FiltrosFamília", converter: (IValueConverter)ObterRecurso("FiltrosFamíliaConverter")));
            filtros.Children.Add(filtroFamilia);

            filtroCatálogo = new FiltroOpçõesControle { HorizontalOptions = LayoutOptions.Start };
            filtroCatálogo.SetValue(FiltroOpçõesControle.EscondeSetaProperty, true);
            filtroCatálogo.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Catálogo");
            filtros.Children.Add(filtroCatálogo);

            filtroColeção = new FiltroOpçõesControle { HorizontalOptions = LayoutOptions.Start };
            filtroColeção.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Coleções");
            filtros.Children.Add(filtroColeção);

            filtroMaisFiltros = new FiltroOpçõesControle { HorizontalOptions = LayoutOptions.Start };
            filtroMaisFiltros.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Mais Filtros");
            filtros.Children.Add(filtroMaisFiltros);

            filtroOrdenacao = new FiltroOpçõesControle { HorizontalOptions = LayoutOptions.Start };
            filtroOrdenacao.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Ordenar");
            filtroOrdenacao.SetBinding(FiltroOpçõesControle.SelecionadoProperty,
                new Binding("OrdenaçãoListaDeProdutos", converter: (IValueConverter)ObterRecurso("FiltroOrdenacaoSelecionadoConverter")));
            filtros.Children.Add(filtroOrdenacao);

            containerListView.Children.Add(new ScrollView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Padding = paddingFiltros,
                Content = filtros
            });

            var cabecalho = new StackLayout();
            cabecalho.Children.Add(containerListView);

            títuloHeader = new Label
            {
                Margin = new Thickness(16, 10, 0, 10),
                IsVisible = false,
                TextColor = (Color)ObterRecurso("CorTextoEscuro")
            };
            cabecalho.Children.Add(títuloHeader);

            listaDeProdutos.Header = cabecalho;

            // Comportamentos
            var itemAppearingBehavior = new EventToCommandBehavior
            {
                EventArgsParameterPath = "Item",
                EventName = "ItemAppearing"
            };
            itemAppearingBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemAppearingCommand");
            listaDeProdutos.Behaviors.Add(itemAppearingBehavior);

            itemTappedBehavior = new EventToCommandBehavior
            {
                EventArgsParameterPath = "Item",
                EventName = "ItemTapped"
            };
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemSelectedCommand");
            listaDeProdutos.Behaviors.Add(itemTappedBehavior);

            listaDeProdutos.ItemTemplate = new DataTemplate(new ProdutoDataTemplate { parentValues = new object[] { listaDeProdutos, this }, root = this }.LoadDataTemplate);

            // Rodapé
            var rodape = new AbsoluteLayout();

            var mensagens = new StackLayout { Padding = new Thickness(16) };
            AbsoluteLayout.SetLayoutBounds(mensagens, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mensagens, AbsoluteLayoutFlags.All);

            mensagemListaVazia = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                FontFamily = (string)ObterRecurso("OpenSansItalic"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                IsVisible = false,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = (Color)ObterRecurso("CorTextoEscuro")
            };
            mensagens.Children.Add(mensagemListaVazia);

            gestoAbrirPesquisa = new TapGestureRecognizer();
            var iconePesquisa = new Span
            {
                FontFamily = (string)ObterRecurso("EldavoFontIcon"),
                Text = "\uE800"
            };
            iconePesquisa.GestureRecognizers.Add(gestoAbrirPesquisa);

            var mensagemPesquisa = new Label
            {
                Margin = new Thickness(0, 5, 0, 20),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                TextColor = (Color)ObterRecurso("CorTextoEscuro"),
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
            mensagemPesquisa.Triggers.Add(new MultiTrigger(typeof(Label))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("BuscandoMaisProdutos"), Value = false },
                    new BindingCondition { Binding = new Binding("ListaVazia"), Value = false }
                },
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }
            });
            mensagens.Children.Add(mensagemPesquisa);
            rodape.Children.Add(mensagens);

            var carregando = new StackLayout { Margin = new Thickness(0, 10, 0, 10) };
            AbsoluteLayout.SetLayoutBounds(carregando, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(carregando, AbsoluteLayoutFlags.All);
            carregando.SetBinding(VisualElement.IsVisibleProperty, "BuscandoMaisProdutos");
            carregando.Children.Add(new ActivityIndicator
            {
                HeightRequest = 40,
                IsRunning = true,
                WidthRequest = 40,
                Color = (Color)ObterRecurso("CorPrincipal")
            });
            rodape.Children.Add(carregando);

            listaDeProdutos.Footer = rodape;

            var escopo = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, escopo);
            void Registrar(string nome, object objeto)
            {
                escopo.RegisterName(nome, objeto);
                if (objeto is Element elemento && elemento.StyleId == null)
                    elemento.StyleId = nome;
            }
            Registrar("catalogoView", this);
            Registrar("containerListView", containerListView);
            Registrar("filtroEstoque", filtroEstoque);
            Registrar("filtroFamilia", filtroFamilia);
            Registrar("filtroCatálogo", filtroCatálogo);
            Registrar("filtroColeção", filtroColeção);
            Registrar("filtroMaisFiltros", filtroMaisFiltros);
            Registrar("filtroOrdenacao", filtroOrdenacao);
            Registrar("títuloHeader", títuloHeader);
            Registrar("itemTappedBehavior", itemTappedBehavior);
            Registrar("mensagemListaVazia", mensagemListaVazia);
            Registrar("gestoAbrirPesquisa", gestoAbrirPesquisa);

            Content = listaDeProdutos;
        }
    }
}

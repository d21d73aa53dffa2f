/*
 * Builds a product list page in code. It has a multi-select collection bound to the binding
 * context, a tappable header that opens product search, and a footer with totals and action
 * buttons whose visibility follows bound flags. Colors, fonts and styles are looked up on the page
 * first, then on the application.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Utils;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MinhaMaletaPage : ContentPage
    {
        public MinhaMaletaPage()
        {
            InitializeComponent();
        }

        private MinhaMaletaPage page;
        private CustomCollectionView listaProdutos;
        private Label Peças;

        /// <summary>
        /// Page resources are added before any element reads them, so the converter used by the
        /// header separator is found locally.
        /// </summary>
        private void InitializeComponent()
        {
            page = this;
            StyleId = "page";
            var escopo = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, escopo);
            escopo.RegisterName("page", this);

            Resources = new ResourceDictionary();
            Resources.Add("decimalParaMoedaConverter", new DecimalParaMoedaConverter());
            Resources.Add("listaPreenchidaParaBooleanoConverter", new ListaPreenchidaParaBooleanoConverter());

            var estadoNormal = new VisualState { Name = "Normal" };
            estadoNormal.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ObterRecurso("CorPrincipal") });
            var estadoDesabilitado = new VisualState { Name = "Disabled" };
            estadoDesabilitado.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ObterRecurso("CorSímboloEscuro") });
            var grupoEstados = new VisualStateGroup { Name = "CommonStates" };
            grupoEstados.States.Add(estadoNormal);
            grupoEstados.States.Add(estadoDesabilitado);
            var gruposEstados = new VisualStateGroupList();
            gruposEstados.Add(grupoEstados);
            var botaoContadorStyle = new Style(typeof(Label));
            botaoContadorStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = gruposEstados });
            Resources.Add("botãoContadorStyle", botaoContadorStyle);

            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, true);
            Title = "Minha Maleta";
            BackgroundColor = (Color)ObterRecurso("BackgroundColorPage");
            Padding = new Thickness(0);

            var layoutPrincipal = new StackLayout { Spacing = 0 };

            listaProdutos = new CustomCollectionView();
            listaProdutos.StyleId = "listaProdutos";
            listaProdutos.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.SeparatorStyleProperty, Xamarin.Forms.PlatformConfiguration.iOSSpecific.SeparatorStyle.FullWidth);
            listaProdutos.AutomationId = "Lista de Produtos";
            listaProdutos.SetValue(CustomCollectionView.ColunasLayoutProperty, 1);
            listaProdutos.SetBinding(ItemsView.ItemsSourceProperty, new Binding("MaletaProdutos", BindingMode.OneTime));
            listaProdutos.SetBinding(SelectableItemsView.SelectedItemsProperty, new Binding("ItensSelecionadosNaMaleta"));
            listaProdutos.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, new Binding("SelectedCommand"));
            listaProdutos.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, new Binding("SelectedItems", source: listaProdutos));
            listaProdutos.SelectionMode = SelectionMode.Multiple;
            listaProdutos.Footer = "";

            var cabecalho = new StackLayout { Spacing = 0 };
            var toqueCabecalho = new TapGestureRecognizer();
            toqueCabecalho.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AbrirBuscaProdutosCommand"));
            cabecalho.GestureRecognizers.Add(toqueCabecalho);

            cabecalho.Children.Add(new Label
            {
                Margin = new Thickness(16, 20, 0, 20),
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                Text = "Quais produtos você está vendendo?",
                TextColor = (Color)ObterRecurso("CorTextoEscuro")
            });

            var gradeBusca = new Grid { Margin = new Thickness(0, 0, 20, 20) };
            gradeBusca.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gradeBusca.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            gradeBusca.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            gradeBusca.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var iconeBusca = new Label
            {
                FontFamily = (string)ObterRecurso("EldavoFontIcon"),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "\uE800",
                TextColor = (Color)ObterRecurso("CorTextoClaro")
            };
            Grid.SetRow(iconeBusca, 0);
            Grid.SetColumn(iconeBusca, 0);
            gradeBusca.Children.Add(iconeBusca);

            var textoBusca = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                Text = "Procure por código ou nome",
                TextColor = (Color)ObterRecurso("CorTextoClaro")
            };
            Grid.SetRow(textoBusca, 0);
            Grid.SetColumn(textoBusca, 1);
            gradeBusca.Children.Add(textoBusca);

            var linhaBusca = new BoxView { BackgroundColor = (Color)ObterRecurso("CorSeparador") };
            Grid.SetRow(linhaBusca, 1);
            Grid.SetColumn(linhaBusca, 1);
            gradeBusca.Children.Add(linhaBusca);

            cabecalho.Children.Add(gradeBusca);

            var separadorCabecalho = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)ObterRecurso("CorSeparador")
            };
            separadorCabecalho.SetBinding(VisualElement.IsVisibleProperty, new Binding("MaletaProdutos", converter: (IValueConverter)ObterRecurso("listaPreenchidaParaBooleanoConverter")));
            cabecalho.Children.Add(separadorCabecalho);

            listaProdutos.Header = cabecalho;

            var templateProduto = new DataTemplate();
            var carregadorTemplate = new ProdutoDaMaletaTemplate();
            carregadorTemplate.parentValues = new object[] { templateProduto, listaProdutos, layoutPrincipal, this };
            carregadorTemplate.root = this;
            ((Xamarin.Forms.Internals.IDataTemplate)templateProduto).LoadTemplate = carregadorTemplate.LoadDataTemplate;
            listaProdutos.ItemTemplate = templateProduto;

            layoutPrincipal.Children.Add(listaProdutos);

            var rodape = new StackLayout { Spacing = 0 };
            rodape.SetBinding(VisualElement.IsVisibleProperty, new Binding("VisualizarTotais"));

            rodape.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)ObterRecurso("CorBackground")
            });

            var gradeTotais = new Grid
            {
                Margin = new Thickness(16, 5, 16, 5),
                Padding = new Thickness(0)
            };
            gradeTotais.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            gradeTotais.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            gradeTotais.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gradeTotais.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var rotuloTotal = new Label
            {
                Text = "Total Sugerido",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontFamily = (string)ObterRecurso("OpenSansSemiBold"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)ObterRecurso("CorTextoEscuro")
            };
            Grid.SetRow(rotuloTotal, 0);
            Grid.SetColumn(rotuloTotal, 0);
            gradeTotais.Children.Add(rotuloTotal);

            var valorTotal = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontFamily = (string)ObterRecurso("OpenSansSemiBold"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)ObterRecurso("CorTextoEscuro")
            };
            valorTotal.SetBinding(Label.TextProperty, new Binding("ValorTotalMaleta", stringFormat: "{0:C}"));
            Grid.SetRow(valorTotal, 0);
            Grid.SetColumn(valorTotal, 1);
            gradeTotais.Children.Add(valorTotal);

            var referencias = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)ObterRecurso("CorTextoEscuro"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            var textoReferencias = new FormattedString();
            textoReferencias.Spans.Add(new Span { Text = "Referências: " });
            var totalReferencias = new Span();
            totalReferencias.SetBinding(Span.TextProperty, new Binding("TotalReferencias"));
            textoReferencias.Spans.Add(totalReferencias);
            referencias.FormattedText = textoReferencias;
            Grid.SetRow(referencias, 1);
            Grid.SetColumn(referencias, 0);
            gradeTotais.Children.Add(referencias);

            Peças = new Label
            {
                StyleId = "Peças",
                FontFamily = (string)ObterRecurso("OpenSansSemiBold"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = (Color)ObterRecurso("CorTextoEscuro")
            };
            var textoPecas = new FormattedString();
            textoPecas.Spans.Add(new Span { Text = "Peças: " });
            var totalPecas = new Span();
            totalPecas.SetBinding(Span.TextProperty, new Binding("TotalPeças"));
            textoPecas.Spans.Add(totalPecas);
            Peças.FormattedText = textoPecas;
            Grid.SetRow(Peças, 1);
            Grid.SetColumn(Peças, 1);
            gradeTotais.Children.Add(Peças);

            rodape.Children.Add(gradeTotais);

            var acoesItens = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0)
            };
            acoesItens.SetBinding(VisualElement.IsVisibleProperty, new Binding("ContemItens"));

            var botaoCatalogo = CriarBotaoAcao("CatalogoMinhaMaleta", Device.GetNamedSize(NamedSize.Body, typeof(Button)), LayoutOptions.Start);
            botaoCatalogo.SetBinding(Button.CommandProperty, new Binding("CriarCatálagoCommand"));
            acoesItens.Children.Add(botaoCatalogo);

            var botaoItensVendidos = CriarBotaoAcao("ItensVendido", Device.GetNamedSize(NamedSize.Body, typeof(Button)), LayoutOptions.End);
            botaoItensVendidos.SetBinding(Button.CommandProperty, new Binding("ItensVendidoCommand"));
            botaoItensVendidos.SetBinding(Button.CommandParameterProperty, new Binding("SelectedItems", source: listaProdutos));
            acoesItens.Children.Add(botaoItensVendidos);

            rodape.Children.Add(acoesItens);

            var acoesAlteracoes = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0)
            };
            acoesAlteracoes.SetBinding(VisualElement.IsVisibleProperty, new Binding("AlteraçõesNaLista"));

            var botaoSalvar = CriarBotaoAcao("SalvarAlteraceos", 15, LayoutOptions.End);
            botaoSalvar.SetBinding(Button.CommandProperty, new Binding("SalvarAlteracoesCommand"));
            acoesAlteracoes.Children.Add(botaoSalvar);

            var botaoCancelar = CriarBotaoAcao("Cancelar", 15, LayoutOptions.End);
            botaoCancelar.FontAttributes = FontAttributes.Bold;
            botaoCancelar.SetBinding(Button.CommandProperty, new Binding("CancelarAlteracoesCommand"));
            acoesAlteracoes.Children.Add(botaoCancelar);

            rodape.Children.Add(acoesAlteracoes);

            rodape.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)ObterRecurso("CorSeparador")
            });

            layoutPrincipal.Children.Add(rodape);

            Content = layoutPrincipal;
        }

        /// <summary>
        /// The button text comes from the translation key, not from literal text.
        /// </summary>
        private Button CriarBotaoAcao(string chaveTexto, double tamanhoFonte, LayoutOptions alinhamentoHorizontal)
        {
            return new Button
            {
                Text = (string)new TranslateExtension { Text = chaveTexto }.ProvideValue(null),
                Style = (Style)ObterRecurso("styleBotãoAção"),
                HeightRequest = 30,
                WidthRequest = 160,
                CornerRadius = 19,
                Margin = new Thickness(5, 0, 5, 16),
                FontSize = tamanhoFonte,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = alinhamentoHorizontal
            };
        }

        private object ObterRecurso(string chave)
        {
            // A key found on the page takes precedence over the application-wide value.
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return valor;
            return Application.Current.Resources[chave];
        }
    }
}

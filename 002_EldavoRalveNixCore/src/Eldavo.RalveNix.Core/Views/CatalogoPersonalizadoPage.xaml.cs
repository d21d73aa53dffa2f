/*
 * Builds a product-sharing page entirely in code: a toolbar edit button, a product list with a
 * tappable search header, and a footer holding a share button and sending spinner, all bound by
 * name to view-model properties and commands.
 */
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.Utils;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogoPersonalizadoPage : ContentPage
    {
        public CatalogoPersonalizadoPage()
        {
            InitializeComponent ();
        }

        private CatalogoPersonalizadoPage page;

        private void InitializeComponent()
        {
            INameScope escopoDeNomes = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, escopoDeNomes);
            escopoDeNomes.RegisterName("page", this);
            if (StyleId == null)
            {
                StyleId = "page";
            }
            page = this;

            var listaPreenchidaParaBooleanoConverter = new ListaPreenchidaParaBooleanoConverter();
            Resources = new ResourceDictionary
            {
                { "DecimalParaMoedaConverter", new DecimalParaMoedaConverter() },
                { "decimalParaMoedaConverter", new DecimalParaMoedaConverter() },
                { "listaPreenchidaParaBooleanoConverter", listaPreenchidaParaBooleanoConverter }
            };

            SetBinding(Page.TitleProperty, new Binding("TítuloCatálogoPersonalizado"));
            Padding = new Thickness(0);

            var itemEditarTitulo = new ToolbarItem();
            itemEditarTitulo.SetBinding(MenuItem.CommandProperty, new Binding("EditarTítuloDoCatálogoCommand"));
            itemEditarTitulo.IconImageSource = new FontImageSource
            {
                FontFamily = (string)Recurso("EldavoFontIcon"),
                Glyph = "\uE859",
                Size = 20d
            };
            ToolbarItems.Add(itemEditarTitulo);

            var conteudo = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var listaDeProdutos = new CustomListView();
            listaDeProdutos.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.SeparatorStyleProperty, Xamarin.Forms.PlatformConfiguration.iOSSpecific.SeparatorStyle.FullWidth);
            listaDeProdutos.AutomationId = "Lista de Produtos";
            listaDeProdutos.HasUnevenRows = true;
            listaDeProdutos.SetBinding(ListView.ItemsSourceProperty, new Binding("Produtos"));
            listaDeProdutos.SelectionMode = ListViewSelectionMode.None;
            listaDeProdutos.Footer = "";
            listaDeProdutos.SeparatorColor = (Color)Recurso("CorSeparador");

            var cabecalho = new StackLayout { Spacing = 0d };
            var toqueNoCabecalho = new TapGestureRecognizer();
            toqueNoCabecalho.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AbrirBuscaProdutosCommand"));
            cabecalho.GestureRecognizers.Add(toqueNoCabecalho);

            var pergunta = new Label
            {
                Margin = new Thickness(16, 20, 0, 20),
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                Text = Traduzir("QuaisProdutosVocêQuerCompartilhar"),
                TextColor = (Color)Recurso("CorTextoEscuro")
            };
            cabecalho.Children.Add(pergunta);

            var busca = new Grid { Margin = new Thickness(0, 0, 0, 20) };
            busca.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            busca.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            busca.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            busca.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var iconeBusca = new Label
            {
                FontFamily = (string)Recurso("EldavoFontIcon"),
                FontSize = 20d,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "\uE800",
                TextColor = (Color)Recurso("CorTextoClaro")
            };
            Grid.SetRow(iconeBusca, 0);
            Grid.SetColumn(iconeBusca, 0);
            busca.Children.Add(iconeBusca);

            var textoBusca = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                Text = "Procure por código ou nome",
                TextColor = (Color)Recurso("CorTextoClaro")
            };
            Grid.SetRow(textoBusca, 0);
            Grid.SetColumn(textoBusca, 1);
            busca.Children.Add(textoBusca);

            var linhaBusca = new BoxView { BackgroundColor = (Color)Recurso("CorSeparador") };
            Grid.SetRow(linhaBusca, 1);
            Grid.SetColumn(linhaBusca, 1);
            busca.Children.Add(linhaBusca);

            cabecalho.Children.Add(busca);

            var separadorCabecalho = new BoxView
            {
                HeightRequest = 1d,
                BackgroundColor = (Color)Recurso("CorSeparador")
            };
            separadorCabecalho.SetBinding(VisualElement.IsVisibleProperty, new Binding("Produtos", converter: listaPreenchidaParaBooleanoConverter));
            cabecalho.Children.Add(separadorCabecalho);

            listaDeProdutos.Header = cabecalho;

            listaDeProdutos.ItemTemplate = new DataTemplate(CriarCelulaDoProduto);

            conteudo.Children.Add(listaDeProdutos);

            var rodape = new AbsoluteLayout();

            var botaoCompartilhar = new Button
            {
                Text = Traduzir("CompartilharCatálogo"),
                Style = (Style)Recurso("StyleBotãoVenda"),
                VerticalOptions = LayoutOptions.End,
                CommandParameter = "TelaInicialPage"
            };
            AbsoluteLayout.SetLayoutFlags(botaoCompartilhar, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(botaoCompartilhar, new Rectangle(0, 0.5, 1, 1));
            botaoCompartilhar.SetBinding(VisualElement.IsVisibleProperty, new Binding("PodeMostrarBotãoCompartilhar"));
            botaoCompartilhar.SetBinding(Button.CommandProperty, new Binding("CompartilharCatálogoCommand"));
            rodape.Children.Add(botaoCompartilhar);

            var indicadorEnvio = new ActivityIndicator
            {
                IsRunning = true,
                Color = (Color)Recurso("CorPrincipal")
            };
            indicadorEnvio.SetBinding(VisualElement.IsVisibleProperty, new Binding("EstáEnviandoCatálogo"));
            AbsoluteLayout.SetLayoutBounds(indicadorEnvio, new Rectangle(0.5, -0.1, 40, 40));
            AbsoluteLayout.SetLayoutFlags(indicadorEnvio, AbsoluteLayoutFlags.PositionProportional);
            rodape.Children.Add(indicadorEnvio);

            conteudo.Children.Add(rodape);

            Content = conteudo;
        }

        /// <summary>
        /// Page-level resources take priority; other keys are read from the application-wide
        /// dictionary.
        /// </summary>
        private object Recurso(string chave)
        {
            if (Resources.TryGetValue(chave, out var valor))
            {
                return valor;
            }
            return Application.Current.Resources[chave];
        }

        private static string Traduzir(string chave)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = chave }).ProvideValue(null);
        }
    }
}

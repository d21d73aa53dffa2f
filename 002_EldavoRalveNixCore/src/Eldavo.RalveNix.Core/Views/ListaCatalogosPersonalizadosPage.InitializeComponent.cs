using System.CodeDom.Compiler;
using System.Reflection;
using Prism.Behaviors;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using iOSListView = Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView;
using iOSSeparatorStyle = Xamarin.Forms.PlatformConfiguration.iOSSpecific.SeparatorStyle;

namespace Eldavo.RalveNix.Core.Views {
    public partial class ListaCatálogosPersonalizadosPage : ContentPage {
        private ListaCatálogosPersonalizadosPage page;
        private SearchBar campoBusca;
        private FiltroOpçõesControle filtroOrdenacao;

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            var campoBuscaNovo = new SearchBar();
            var filtroOrdenacaoNovo = new FiltroOpçõesControle();

            INameScope __namescope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, __namescope);
            __namescope.RegisterName("page", this);
            if (StyleId == null)
                StyleId = "page";
            __namescope.RegisterName("campoBusca", campoBuscaNovo);
            if (campoBuscaNovo.StyleId == null)
                campoBuscaNovo.StyleId = "campoBusca";
            __namescope.RegisterName("filtroOrdenacao", filtroOrdenacaoNovo);
            if (filtroOrdenacaoNovo.StyleId == null)
                filtroOrdenacaoNovo.StyleId = "filtroOrdenacao";
            page = this;
            campoBusca = campoBuscaNovo;
            filtroOrdenacao = filtroOrdenacaoNovo;

            Resources = new ResourceDictionary();
            Resources.Add("listaNãoPreenchidaParaBooleanoConverter", new ListaNãoPreenchidaParaBooleanoConverter());
            BackgroundColor = ObterRecurso<Color>("BackgroundColorPage");
            SetValue(NavigationPage.HasBackButtonProperty, false);
            Title = Traduzir("CatálogosPersonalizados");

            var layoutRaiz = new AbsoluteLayout();

            var corpoPagina = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(corpoPagina, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(corpoPagina, AbsoluteLayoutFlags.All);

            var linhaCampoBusca = new StackLayout();
            linhaCampoBusca.Orientation = StackOrientation.Vertical;
            linhaCampoBusca.Margin = new Thickness(2, 10, 2, 10);

            var areaBusca = new AbsoluteLayout();

            AbsoluteLayout.SetLayoutFlags(campoBusca, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(campoBusca, new Rectangle(0, 0, 0.7, 1));
            campoBusca.CancelButtonColor = ObterRecurso<Color>("CorTextoEscuro");
            campoBusca.IsSpellCheckEnabled = false;
            campoBusca.Placeholder = Traduzir("ProcurePorNome");
            campoBusca.SetBinding(SearchBar.SearchCommandProperty, "BuscarCatalogosCommand");
            campoBusca.SetBinding(SearchBar.TextProperty, "TextoDaBusca");
            campoBusca.BackgroundColor = Color.White;
            campoBusca.TextColor = ObterRecurso<Color>("CorTextoEscuro");
            campoBusca.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
            areaBusca.Children.Add(campoBusca);

            var iconeLimparBusca = new Label();
            iconeLimparBusca.FontFamily = ObterRecurso<string>("EldavoFontIcon");
            iconeLimparBusca.FontSize = 20;
            iconeLimparBusca.HorizontalTextAlignment = TextAlignment.Center;
            AbsoluteLayout.SetLayoutFlags(iconeLimparBusca, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(iconeLimparBusca, new Rectangle(1, 0.8, 0.5, 1));
            iconeLimparBusca.Text = "\uE81E";
            iconeLimparBusca.VerticalTextAlignment = TextAlignment.Center;
            iconeLimparBusca.TextColor = ObterRecurso<Color>("CorTextoClaro");
            iconeLimparBusca.Padding = new Thickness(0, 0, 5, 0);
            iconeLimparBusca.SetValue(TouchEffect.AnimationDurationProperty, 250);
            iconeLimparBusca.SetValue(TouchEffect.PressedScaleProperty, 0.9);
            iconeLimparBusca.SetValue(TouchEffect.PressedOpacityProperty, 0.6);
            iconeLimparBusca.SetBinding(TouchEffect.CommandProperty, "LimparBuscaCatalogoCommand");
            areaBusca.Children.Add(iconeLimparBusca);

            AbsoluteLayout.SetLayoutFlags(filtroOrdenacao, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(filtroOrdenacao, new Rectangle(1, 0.8, 0.25, 1));
            filtroOrdenacao.IsVisible = true;
            filtroOrdenacao.HorizontalOptions = LayoutOptions.EndAndExpand;
            filtroOrdenacao.SetValue(FiltroOpçõesControle.NomeDoFiltroProperty, "Ordenar");
            filtroOrdenacao.SetBinding(FiltroOpçõesControle.AlteraçãoSelecionadoCommandProperty, "OrdenaçãoCommand");
            areaBusca.Children.Add(filtroOrdenacao);

            linhaCampoBusca.Children.Add(areaBusca);
            corpoPagina.Children.Add(linhaCampoBusca);

            var separador = new BoxView();
            separador.HeightRequest = 1;
            separador.BackgroundColor = ObterRecurso<Color>("CorSeparador");
            corpoPagina.Children.Add(separador);

            var iconeCarregamento = new ActivityIndicator();
            iconeCarregamento.HeightRequest = 40;
            iconeCarregamento.IsRunning = true;
            iconeCarregamento.WidthRequest = 40;
            iconeCarregamento.Color = ObterRecurso<Color>("CorPrincipal");
            iconeCarregamento.SetBinding(VisualElement.IsVisibleProperty, "EstáPesquisando");
            corpoPagina.Children.Add(iconeCarregamento);

            var listaDeCatalogos = new ListView();
            listaDeCatalogos.SetValue(iOSListView.SeparatorStyleProperty, iOSSeparatorStyle.FullWidth);
            listaDeCatalogos.VerticalOptions = LayoutOptions.FillAndExpand;
            listaDeCatalogos.AutomationId = "Lista de Clientes";
            listaDeCatalogos.HasUnevenRows = true;
            listaDeCatalogos.Footer = "";
            listaDeCatalogos.SetBinding(ListView.ItemsSourceProperty, "CatálogosPersonalizados");
            listaDeCatalogos.SeparatorColor = ObterRecurso<Color>("CorSeparador");

            var modeloItemCatalogoPersonalizado = CriarModeloDeCatálogo();
            listaDeCatalogos.ItemTemplate = modeloItemCatalogoPersonalizado;

            var itemSelecionadoBehavior = new EventToCommandBehavior();
            itemSelecionadoBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SelecionarCatálogoCommand");
            itemSelecionadoBehavior.EventArgsParameterPath = "SelectedItem";
            itemSelecionadoBehavior.EventName = "ItemSelected";
            listaDeCatalogos.Behaviors.Add(itemSelecionadoBehavior);
            corpoPagina.Children.Add(listaDeCatalogos);

            var linhaBotoesCriar = new StackLayout();
            linhaBotoesCriar.Orientation = StackOrientation.Horizontal;
            linhaBotoesCriar.HorizontalOptions = LayoutOptions.CenterAndExpand;

            var alvoCriarCatalogo = new Button();
            alvoCriarCatalogo.Text = Traduzir("CriarNovoCatalogo");
            alvoCriarCatalogo.Style = ObterRecurso<Style>("styleBotãoAção");
            alvoCriarCatalogo.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button));
            alvoCriarCatalogo.HeightRequest = 30;
            alvoCriarCatalogo.WidthRequest = 160;
            alvoCriarCatalogo.CornerRadius = 19;
            alvoCriarCatalogo.Margin = new Thickness(15, 0, 5, 16);
            alvoCriarCatalogo.VerticalOptions = LayoutOptions.End;
            alvoCriarCatalogo.HorizontalOptions = LayoutOptions.Center;
            alvoCriarCatalogo.SetBinding(Button.CommandProperty, "CriarCatálogoPersonalizadoCommand");
            linhaBotoesCriar.Children.Add(alvoCriarCatalogo);

            var alvoCriarCatalogoColecao = new Button();
            alvoCriarCatalogoColecao.Text = Traduzir("Colecao");
            alvoCriarCatalogoColecao.Style = ObterRecurso<Style>("styleBotãoAção");
            alvoCriarCatalogoColecao.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button));
            alvoCriarCatalogoColecao.HeightRequest = 30;
            alvoCriarCatalogoColecao.WidthRequest = 160;
            alvoCriarCatalogoColecao.CornerRadius = 19;
            alvoCriarCatalogoColecao.Margin = new Thickness(5, 0, 5, 16);
            alvoCriarCatalogoColecao.VerticalOptions = LayoutOptions.End;
            alvoCriarCatalogoColecao.HorizontalOptions = LayoutOptions.Center;
            alvoCriarCatalogoColecao.SetBinding(Button.CommandProperty, "CriarCatálogoPersonalizadoColecaoCommand");
            linhaBotoesCriar.Children.Add(alvoCriarCatalogoColecao);

            corpoPagina.Children.Add(linhaBotoesCriar);
            layoutRaiz.Children.Add(corpoPagina);

            var areaListaVazia = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(areaListaVazia, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(areaListaVazia, AbsoluteLayoutFlags.WidthProportional);
            areaListaVazia.Margin = new Thickness(2, 20, 2, 20);
            var visibilidadeListaVazia = new Binding("CatálogosPersonalizados") {
                Converter = (IValueConverter)Resources["listaNãoPreenchidaParaBooleanoConverter"],
                FallbackValue = "false"
            };
            areaListaVazia.SetBinding(VisualElement.IsVisibleProperty, visibilidadeListaVazia);

            var labelMensagemListaVazia = new Label();
            labelMensagemListaVazia.Margin = new Thickness(16, 16, 16, 0);
            labelMensagemListaVazia.FontFamily = ObterRecurso<string>("OpenSansItalic");
            labelMensagemListaVazia.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            labelMensagemListaVazia.SetBinding(Label.TextProperty, "MensagemListaVazia");
            labelMensagemListaVazia.LineBreakMode = LineBreakMode.WordWrap;
            labelMensagemListaVazia.TextColor = ObterRecurso<Color>("CorTextoEscuro");
            areaListaVazia.Children.Add(labelMensagemListaVazia);

            layoutRaiz.Children.Add(areaListaVazia);
            Content = layoutRaiz;
        }

        private T ObterRecurso<T>(string chave) {
            if (Resources != null && Resources.TryGetValue(chave, out object valor))
                return (T)valor;
            return (T)Application.Current.Resources[chave];
        }

        private static string Traduzir(string chave) {
            return (string)((IMarkupExtension)new TranslateExtension { Text = chave }).ProvideValue(null);
        }
    }
}

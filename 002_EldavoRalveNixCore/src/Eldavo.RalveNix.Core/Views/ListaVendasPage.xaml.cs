/*
 * Builds the sales list page in code: a period filter, the sales list or an empty-list message, a
 * totals panel and a toast, each bound by property name to the page's binding context.
 */
using System;
using System.Linq;
using Prism.Behaviors;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ListaVendasPage : ContentPage
    {
        private ListaVendasPage listaVendasPage;
        private ListView listaVendas;
        private Label TotalVendas;
        private ToastView toastView;

        public ListaVendasPage()
        {
            // Runs first so toastView is assigned before the event handler that shows it can fire.
            InitializeComponent();
            // O toast do link de pagamento: a view model o pede com o ExibirToastEvent ao chegar à lista.
            PrismContainerExtension.Current.Resolve<IEventAggregator>().GetEvent<ExibirToastEvent>().Subscribe(async () => await toastView.Mostrar());
        }

        /// <summary>
        /// Fonts and colors come through Recurso from the application's resources, not this page's
        /// own dictionary.
        /// </summary>
        private void InitializeComponent()
        {
            var booleanInvertidoConverter = new BooleanInvertidoConverter();
            var decimalParaMoedaConverter = new DecimalParaMoedaConverter();
            var enumParaStringConverter = new EnumParaStringConverter();
            var listaPreenchidaParaBooleanoConverter = new ListaPreenchidaParaBooleanoConverter();
            var listaNãoPreenchidaParaBooleanoConverter = new ListaNãoPreenchidaParaBooleanoConverter();
            var recursos = new ResourceDictionary();

            var filtroPorPeriodo = new FiltroPorPeriodoControle();
            var painelFiltro = new StackLayout();
            var mensagemSemVendas = new Label();
            var itemSelecionadoBehavior = new EventToCommandBehavior();
            var lista = new ListView();
            var separadorTotais = new BoxView();
            var totalItensAtivo = new Label();
            var valorTotalMaleta = new Label();
            var textoReferencias = new Span();
            var valorReferencias = new Span();
            var textoReferenciasFormatado = new FormattedString();
            var totalReferencias = new Label();
            var textoTotalVendas = new Span();
            var valorTotalVendas = new Span();
            var textoTotalVendasFormatado = new FormattedString();
            var totalVendas = new Label();
            var gradeTotais = new Grid();
            var painelTotais = new StackLayout();
            var toast = new ToastView();
            var conteudo = new AbsoluteLayout();
            var raiz = new StackLayout();

            var nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(this);
            if (nameScope == null)
            {
                nameScope = new global::Xamarin.Forms.Internals.NameScope();
            }
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("listaVendasPage", this);
            if (StyleId == null)
            {
                StyleId = "listaVendasPage";
            }
            nameScope.RegisterName("listaVendas", lista);
            if (lista.StyleId == null)
            {
                lista.StyleId = "listaVendas";
            }
            nameScope.RegisterName("TotalVendas", totalVendas);
            if (totalVendas.StyleId == null)
            {
                totalVendas.StyleId = "TotalVendas";
            }
            nameScope.RegisterName("toastView", toast);
            if (toast.StyleId == null)
            {
                toast.StyleId = "toastView";
            }
            listaVendasPage = this;
            listaVendas = lista;
            TotalVendas = totalVendas;
            toastView = toast;

            Resources = recursos;
            recursos.Add("booleanInvertidoConverter", booleanInvertidoConverter);
            recursos.Add("decimalParaMoedaConverter", decimalParaMoedaConverter);
            recursos.Add("enumParaStringConverter", enumParaStringConverter);
            recursos.Add("listaPreenchidaParaBooleanoConverter", listaPreenchidaParaBooleanoConverter);
            recursos.Add("listaNãoPreenchidaParaBooleanoConverter", listaNãoPreenchidaParaBooleanoConverter);

            SetBinding(TitleProperty, "Título");
            BackgroundColor = Color.White;

            CompressedLayout.SetIsHeadless(raiz, true);

            painelFiltro.SetBinding(VisualElement.IsVisibleProperty, "ApresentarFiltroPeríodo");
            filtroPorPeriodo.SetBinding(FiltroPorPeriodoControle.DataInicioPeríodoFiltroProperty, "DataInicioPeríodoFiltro");
            filtroPorPeriodo.SetBinding(FiltroPorPeriodoControle.DataFimPeríodoFiltroProperty, "DataFimPeríodoFiltro");
            filtroPorPeriodo.SetBinding(FiltroPorPeriodoControle.FiltrarRegistrosCommandProperty, "PesquisarRegistrosCommand");
            painelFiltro.Children.Add(filtroPorPeriodo);
            raiz.Children.Add(painelFiltro);

            mensagemSemVendas.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "NenhumaVendaEncontradaParaDiaSelecionado" }).ProvideValue(null);
            mensagemSemVendas.FontFamily = (string)Recurso("OpenSansItalic");
            mensagemSemVendas.Margin = new Thickness(16, 10, 16, 0);
            mensagemSemVendas.AutomationId = "Nenhuma venda encontrada para o dia selecionado";
            mensagemSemVendas.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            mensagemSemVendas.LineBreakMode = LineBreakMode.WordWrap;
            AbsoluteLayout.SetLayoutFlags(mensagemSemVendas, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mensagemSemVendas, new Rectangle(0, 0, 1, 1));
            mensagemSemVendas.SetBinding(VisualElement.IsVisibleProperty, new Binding("Vendas", converter: listaNãoPreenchidaParaBooleanoConverter));
            mensagemSemVendas.TextColor = (Color)Recurso("CorTextoEscuro");
            conteudo.Children.Add(mensagemSemVendas);

            AbsoluteLayout.SetLayoutFlags(lista, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(lista, new Rectangle(1, 1, 1, 1));
            lista.SetValue(global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.SeparatorStyleProperty, global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.SeparatorStyle.FullWidth);
            lista.Margin = new Thickness(0, 0, 0, 38);
            lista.AutomationId = "Lista de Vendas";
            lista.Footer = "";
            lista.HasUnevenRows = true;
            lista.SetBinding(VisualElement.IsVisibleProperty, new Binding("Vendas", converter: listaPreenchidaParaBooleanoConverter));
            lista.SetBinding(ListView.ItemsSourceProperty, "Vendas");
            lista.SetBinding(ListView.SelectedItemProperty, new Binding("VendaSelecionada", BindingMode.TwoWay));
            lista.SeparatorColor = (Color)Recurso("CorSeparador");

            itemSelecionadoBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemSelectedCommand");
            itemSelecionadoBehavior.EventArgsParameterPath = "SelectedItem";
            itemSelecionadoBehavior.EventName = "ItemSelected";
            lista.Behaviors.Add(itemSelecionadoBehavior);

            var templateItemVenda = new DataTemplate(CriarCelulaVenda);
            lista.ItemTemplate = templateItemVenda;
            conteudo.Children.Add(lista);

            painelTotais.Spacing = 0;
            painelTotais.SetBinding(VisualElement.IsVisibleProperty, "VisualizarTotais");
            AbsoluteLayout.SetLayoutBounds(painelTotais, new Rectangle(1, 0.5, 1, 1));
            AbsoluteLayout.SetLayoutFlags(painelTotais, AbsoluteLayoutFlags.All);
            painelTotais.VerticalOptions = LayoutOptions.EndAndExpand;
            painelTotais.BackgroundColor = Color.White;

            separadorTotais.HeightRequest = 2;
            separadorTotais.BackgroundColor = (Color)Recurso("CorBackground");
            painelTotais.Children.Add(separadorTotais);

            gradeTotais.Margin = new Thickness(16, 5, 16, 5);
            gradeTotais.Padding = new Thickness(0);
            gradeTotais.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            gradeTotais.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            gradeTotais.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gradeTotais.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Grid.SetRow(totalItensAtivo, 0);
            Grid.SetColumn(totalItensAtivo, 0);
            totalItensAtivo.Text = "Total itens ativo";
            totalItensAtivo.HorizontalOptions = LayoutOptions.StartAndExpand;
            totalItensAtivo.FontFamily = (string)Recurso("OpenSansSemiBold");
            totalItensAtivo.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            totalItensAtivo.TextColor = (Color)Recurso("CorTextoEscuro");
            gradeTotais.Children.Add(totalItensAtivo);

            Grid.SetRow(valorTotalMaleta, 0);
            Grid.SetColumn(valorTotalMaleta, 1);
            valorTotalMaleta.SetBinding(Label.TextProperty, new Binding("ValorTotalMaleta", stringFormat: "{0:C}"));
            valorTotalMaleta.HorizontalOptions = LayoutOptions.EndAndExpand;
            valorTotalMaleta.FontFamily = (string)Recurso("OpenSansSemiBold");
            valorTotalMaleta.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            valorTotalMaleta.TextColor = (Color)Recurso("CorTextoEscuro");
            gradeTotais.Children.Add(valorTotalMaleta);

            Grid.SetRow(totalReferencias, 1);
            Grid.SetColumn(totalReferencias, 0);
            totalReferencias.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            totalReferencias.TextColor = (Color)Recurso("CorTextoEscuro");
            totalReferencias.HorizontalOptions = LayoutOptions.StartAndExpand;
            textoReferencias.Text = "Referências: ";
            textoReferenciasFormatado.Spans.Add(textoReferencias);
            valorReferencias.SetBinding(Span.TextProperty, "TotalReferencias");
            textoReferenciasFormatado.Spans.Add(valorReferencias);
            totalReferencias.FormattedText = textoReferenciasFormatado;
            gradeTotais.Children.Add(totalReferencias);

            Grid.SetRow(totalVendas, 1);
            Grid.SetColumn(totalVendas, 1);
            totalVendas.FontFamily = (string)Recurso("OpenSansSemiBold");
            totalVendas.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            totalVendas.HorizontalOptions = LayoutOptions.EndAndExpand;
            totalVendas.TextColor = (Color)Recurso("CorTextoEscuro");
            textoTotalVendas.Text = "Total vendas: ";
            textoTotalVendasFormatado.Spans.Add(textoTotalVendas);
            valorTotalVendas.SetBinding(Span.TextProperty, "TotalVendas");
            textoTotalVendasFormatado.Spans.Add(valorTotalVendas);
            totalVendas.FormattedText = textoTotalVendasFormatado;
            gradeTotais.Children.Add(totalVendas);

            painelTotais.Children.Add(gradeTotais);
            conteudo.Children.Add(painelTotais);

            AbsoluteLayout.SetLayoutBounds(toast, new Rectangle(1, 0.5, 1, 1));
            AbsoluteLayout.SetLayoutFlags(toast, AbsoluteLayoutFlags.All);
            toast.SetBinding(ToastView.TextoToastProperty, "TextoToast");
            toast.SetBinding(ToastView.TextoBotãoToastProperty, "TextoBotãoToast");
            toast.SetBinding(ToastView.BotãoToastCommandProperty, "ToastLinkPagamentoCommand");
            conteudo.Children.Add(toast);

            raiz.Children.Add(conteudo);
            Content = raiz;

            object Recurso(string chave) => Application.Current.Resources[chave];
        }
    }
}

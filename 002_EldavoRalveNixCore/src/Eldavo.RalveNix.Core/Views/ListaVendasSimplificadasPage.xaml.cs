/*
 * Builds the sales page in code, binding a period filter, a sales list, an empty-list message, a
 * totals bar and a toast to view-model properties by name.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Eldavo.RalveNix.Core.Converters;
using Prism.Behaviors;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.Controles;

namespace Eldavo.RalveNix.Core.Views {
	public partial class ListaVendasSimplificadasPage : ContentPage {
		private ListaVendasSimplificadasPage listaVendasPage;
		private ListView listaVendas;
		private Label TotalVendas;
		private ToastView toastView;

		public ListaVendasSimplificadasPage() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			listaVendasPage = this;
			listaVendas = new ListView();
			TotalVendas = new Label();
			toastView = new ToastView();

			Resources = new ResourceDictionary {
				{ "decimalParaMoedaConverter", new DecimalParaMoedaConverter() },
				{ "enumParaStringConverter", new EnumParaStringConverter() },
				{ "listaPreenchidaParaBooleanoConverter", new ListaPreenchidaParaBooleanoConverter() },
				{ "listaNãoPreenchidaParaBooleanoConverter", new ListaNãoPreenchidaParaBooleanoConverter() }
			};
			SetValue(NavigationPage.BackButtonTitleProperty, "");
			SetBinding(TitleProperty, "Título");
			BackgroundColor = Color.White;

			var layoutPrincipal = new StackLayout();
			CompressedLayout.SetIsHeadless(layoutPrincipal, true);

			var areaFiltro = new StackLayout();
			areaFiltro.SetBinding(VisualElement.IsVisibleProperty, "ApresentarFiltroPeríodo");
			var filtroPorPeriodoControle = new FiltroPorPeriodoControle();
			filtroPorPeriodoControle.SetBinding(FiltroPorPeriodoControle.DataInicioPeríodoFiltroProperty, "DataInicioPeríodoFiltro");
			filtroPorPeriodoControle.SetBinding(FiltroPorPeriodoControle.DataFimPeríodoFiltroProperty, "DataFimPeríodoFiltro");
			filtroPorPeriodoControle.SetBinding(FiltroPorPeriodoControle.FiltrarRegistrosCommandProperty, "PesquisarRegistrosCommand");
			areaFiltro.Children.Add(filtroPorPeriodoControle);
			layoutPrincipal.Children.Add(areaFiltro);

			var areaConteudo = new AbsoluteLayout();

			var nenhumaVenda = new Label();
			nenhumaVenda.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "NenhumaVendaEncontradaParaDiaSelecionado" }).ProvideValue(null);
			nenhumaVenda.FontFamily = (string)ObterRecurso("OpenSansItalic");
			nenhumaVenda.Margin = new Thickness(16, 10, 16, 0);
			nenhumaVenda.AutomationId = "Nenhuma venda encontrada para o dia selecionado";
			nenhumaVenda.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
			nenhumaVenda.LineBreakMode = LineBreakMode.WordWrap;
			AbsoluteLayout.SetLayoutFlags(nenhumaVenda, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(nenhumaVenda, new Rectangle(0, 0, 1, 1));
			nenhumaVenda.SetBinding(VisualElement.IsVisibleProperty, new Binding("Vendas", converter: (IValueConverter)ObterRecurso("listaNãoPreenchidaParaBooleanoConverter")));
			nenhumaVenda.TextColor = (Color)ObterRecurso("CorTextoEscuro");
			areaConteudo.Children.Add(nenhumaVenda);

			AbsoluteLayout.SetLayoutFlags(listaVendas, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(listaVendas, new Rectangle(1, 1, 1, 1));
			listaVendas.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.SeparatorStyleProperty, Xamarin.Forms.PlatformConfiguration.iOSSpecific.SeparatorStyle.FullWidth);
			listaVendas.Margin = new Thickness(0, 0, 0, 38);
			listaVendas.AutomationId = "Lista de Vendas";
			listaVendas.Footer = "";
			listaVendas.HasUnevenRows = true;
			listaVendas.SetBinding(VisualElement.IsVisibleProperty, new Binding("Vendas", converter: (IValueConverter)ObterRecurso("listaPreenchidaParaBooleanoConverter")));
			listaVendas.SetBinding(ListView.ItemsSourceProperty, "Vendas");
			listaVendas.SetBinding(ListView.SelectedItemProperty, new Binding("VendaSelecionada", BindingMode.TwoWay));
			listaVendas.SeparatorColor = (Color)ObterRecurso("CorSeparador");
			var itemSelecionadoBehavior = new EventToCommandBehavior();
			itemSelecionadoBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemSelectedCommand");
			itemSelecionadoBehavior.EventArgsParameterPath = "SelectedItem";
			itemSelecionadoBehavior.EventName = "ItemSelected";
			listaVendas.Behaviors.Add(itemSelecionadoBehavior);
			listaVendas.ItemTemplate = LoadDataTemplate();
			areaConteudo.Children.Add(listaVendas);

			var areaTotais = new StackLayout();
			areaTotais.Spacing = 0;
			areaTotais.SetBinding(VisualElement.IsVisibleProperty, "VisualizarTotais");
			AbsoluteLayout.SetLayoutBounds(areaTotais, new Rectangle(1, 0.5, 1, 1));
			AbsoluteLayout.SetLayoutFlags(areaTotais, AbsoluteLayoutFlags.All);
			areaTotais.VerticalOptions = LayoutOptions.EndAndExpand;
			areaTotais.BackgroundColor = (Color)ObterRecurso("BackgroundColorPage");

			var separador = new BoxView();
			separador.HeightRequest = 2;
			separador.BackgroundColor = (Color)ObterRecurso("CorBackground");
			areaTotais.Children.Add(separador);

			var grid = new Grid();
			grid.Margin = new Thickness(16, 5, 16, 5);
			grid.Padding = new Thickness(0);
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var totais = new Label();
			Grid.SetRow(totais, 0);
			Grid.SetColumn(totais, 0);
			totais.Text = "Totais";
			totais.HorizontalOptions = LayoutOptions.StartAndExpand;
			totais.FontFamily = (string)ObterRecurso("OpenSansSemiBold");
			totais.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			totais.TextColor = (Color)ObterRecurso("CorTextoEscuro");
			grid.Children.Add(totais);

			var valorTotal = new Label();
			Grid.SetRow(valorTotal, 0);
			Grid.SetColumn(valorTotal, 1);
			valorTotal.SetBinding(Label.TextProperty, new Binding("ValorTotalMaleta", stringFormat: "{0:C}"));
			valorTotal.HorizontalOptions = LayoutOptions.EndAndExpand;
			valorTotal.FontFamily = (string)ObterRecurso("OpenSansSemiBold");
			valorTotal.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			valorTotal.TextColor = (Color)ObterRecurso("CorTextoEscuro");
			grid.Children.Add(valorTotal);

			var referencias = new Label();
			Grid.SetRow(referencias, 1);
			Grid.SetColumn(referencias, 0);
			referencias.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			referencias.TextColor = (Color)ObterRecurso("CorTextoEscuro");
			referencias.HorizontalOptions = LayoutOptions.StartAndExpand;
			var formattedString = new FormattedString();
			formattedString.Spans.Add(new Span { Text = "Referências: " });
			var span = new Span();
			span.SetBinding(Span.TextProperty, "TotalReferencias");
			formattedString.Spans.Add(span);
			referencias.FormattedText = formattedString;
			grid.Children.Add(referencias);

			Grid.SetRow(TotalVendas, 1);
			Grid.SetColumn(TotalVendas, 1);
			TotalVendas.FontFamily = (string)ObterRecurso("OpenSansSemiBold");
			TotalVendas.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			TotalVendas.HorizontalOptions = LayoutOptions.EndAndExpand;
			TotalVendas.TextColor = (Color)ObterRecurso("CorTextoEscuro");
			var formattedString2 = new FormattedString();
			formattedString2.Spans.Add(new Span { Text = "Total vendas: " });
			var span2 = new Span();
			span2.SetBinding(Span.TextProperty, "TotalVendas");
			formattedString2.Spans.Add(span2);
			TotalVendas.FormattedText = formattedString2;
			grid.Children.Add(TotalVendas);

			areaTotais.Children.Add(grid);
			areaConteudo.Children.Add(areaTotais);

			AbsoluteLayout.SetLayoutBounds(toastView, new Rectangle(1, 0.5, 1, 1));
			AbsoluteLayout.SetLayoutFlags(toastView, AbsoluteLayoutFlags.All);
			toastView.SetBinding(ToastView.TextoToastProperty, "TextoToast");
			toastView.SetBinding(ToastView.TextoBotãoToastProperty, "TextoBotãoToast");
			toastView.SetBinding(ToastView.BotãoToastCommandProperty, "ToastLinkPagamentoCommand");
			areaConteudo.Children.Add(toastView);

			layoutPrincipal.Children.Add(areaConteudo);
			Content = layoutPrincipal;
		}

		/// <summary>
		/// Page resources take precedence over application ones. An unknown key yields null, which
		/// the Color casts above would reject.
		/// </summary>
		private object ObterRecurso(string chave) {
			if (Resources != null && Resources.TryGetValue(chave, out var valor))
				return valor;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(chave, out valor))
				return valor;
			return null;
		}
	}
}

/*
 * Builds the purchase confirmation page in code: a multi-select item list with a header, bound
 * totals, confirm and cancel buttons, and a toast overlay, all bound to the binding context.
 */
using Xamarin.Forms;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Eldavo.RalveNix.Core.Views
{
	public partial class DetalhesCompraConfirmacaoPage : ContentPage
	{
		private DetalhesCompraConfirmacaoPage page;
		private global::Eldavo.RalveNix.Core.Controles.CustomCollectionView detalheCompra;
		private Label Peças;
		private global::Eldavo.RalveNix.Core.Controles.ToastView toastView;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent()
		{
			var decimalParaMoedaConverter = new global::Eldavo.RalveNix.Core.Converters.DecimalParaMoedaConverter();
			var listaPreenchidaParaBooleanoConverter = new global::Eldavo.RalveNix.Core.Converters.ListaPreenchidaParaBooleanoConverter();
			var booleanInvertidoConverter = new global::Eldavo.RalveNix.Core.Converters.BooleanInvertidoConverter();

			var layoutRaiz = new AbsoluteLayout();
			var conteudo = new StackLayout();
			var detalheDaCompra = new global::Eldavo.RalveNix.Core.Controles.CustomCollectionView();
			var labelPecas = new Label();
			var toast = new global::Eldavo.RalveNix.Core.Controles.ToastView();

			var nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new global::Xamarin.Forms.Internals.NameScope();
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("page", this);
			if (StyleId == null)
				StyleId = "page";
			nameScope.RegisterName("detalheCompra", detalheDaCompra);
			if (detalheDaCompra.StyleId == null)
				detalheDaCompra.StyleId = "detalheCompra";
			nameScope.RegisterName("Peças", labelPecas);
			if (labelPecas.StyleId == null)
				labelPecas.StyleId = "Peças";
			nameScope.RegisterName("toastView", toast);
			if (toast.StyleId == null)
				toast.StyleId = "toastView";

			page = this;
			detalheCompra = detalheDaCompra;
			Peças = labelPecas;
			toastView = toast;

			var recursos = new ResourceDictionary();
			Resources = recursos;
			recursos.Add("decimalParaMoedaConverter", decimalParaMoedaConverter);
			recursos.Add("listaPreenchidaParaBooleanoConverter", listaPreenchidaParaBooleanoConverter);
			recursos.Add("booleanInvertidoConverter", booleanInvertidoConverter);

			var estadoNormal = new VisualState { Name = "Normal" };
			estadoNormal.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = RecursoDoApp("CorPrincipal") });
			var estadoDesabilitado = new VisualState { Name = "Disabled" };
			estadoDesabilitado.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = RecursoDoApp("CorSímboloEscuro") });
			var estadosComuns = new VisualStateGroup { Name = "CommonStates" };
			estadosComuns.States.Add(estadoNormal);
			estadosComuns.States.Add(estadoDesabilitado);
			var gruposDeEstado = new VisualStateGroupList();
			gruposDeEstado.Add(estadosComuns);
			var botaoContadorStyle = new Style(typeof(Label));
			botaoContadorStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = gruposDeEstado });
			recursos.Add("botãoContadorStyle", botaoContadorStyle);

			Title = "Confirmação Compras";
			BackgroundColor = (Color)RecursoDoApp("BackgroundColorPage");
			Padding = new Thickness(0d);

			conteudo.Spacing = 0d;
			AbsoluteLayout.SetLayoutBounds(conteudo, new Rectangle(0d, 0d, 1d, 1d));
			AbsoluteLayout.SetLayoutFlags(conteudo, AbsoluteLayoutFlags.All);

			detalheDaCompra.SetValue(iOSSpecific.ListView.SeparatorStyleProperty, iOSSpecific.SeparatorStyle.FullWidth);
			detalheDaCompra.AutomationId = "compraItens";
			detalheDaCompra.SetValue(global::Eldavo.RalveNix.Core.Controles.CustomCollectionView.ColunasLayoutProperty, 1);
			detalheDaCompra.SetBinding(ItemsView.ItemsSourceProperty, new Binding("DetalheCompra.Itens"));
			detalheDaCompra.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, new Binding("SelectedItems", source: detalheDaCompra));
			detalheDaCompra.SelectionMode = SelectionMode.Multiple;
			detalheDaCompra.Footer = "";

			var cabecalho = new StackLayout
			{
				Spacing = 0d,
				Margin = new Thickness(20d, 15d, 20d, 15d)
			};

			var labelLoja = new Label { Margin = new Thickness(10d, 8d, 0d, 2d) };
			labelLoja.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label));
			labelLoja.TextColor = (Color)RecursoDoApp("CorTextoEscuro");
			var textoLoja = new FormattedString();
			textoLoja.Spans.Add(new Span { Text = "Loja: " });
			var spanLoja = new Span();
			spanLoja.SetBinding(Span.TextProperty, new Binding("DetalheCompra.NomeDaEmpresa"));
			textoLoja.Spans.Add(spanLoja);
			labelLoja.FormattedText = textoLoja;
			cabecalho.Children.Add(labelLoja);

			var linhaAviso = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 40d
			};
			var labelAviso = new Label();
			Grid.SetRow(labelAviso, 0);
			Grid.SetColumn(labelAviso, 0);
			labelAviso.Margin = new Thickness(15d, 0d, 15d, 0d);
			labelAviso.LineBreakMode = LineBreakMode.WordWrap;
			labelAviso.FontFamily = (string)RecursoDoApp("OpenSansSemiBold");
			labelAviso.Style = (Style)RecursoDoApp("TextoCatalogoPage");
			labelAviso.FontSize = Device.GetNamedSize(NamedSize.Header, typeof(Label));
			labelAviso.Text = "Valide a quantidade de peças antes de confirmar a importação";
			labelAviso.HorizontalTextAlignment = TextAlignment.Center;
			linhaAviso.Children.Add(labelAviso);
			cabecalho.Children.Add(linhaAviso);
			detalheDaCompra.Header = cabecalho;

			var itemTemplate = new DataTemplate();
			var carregadorDoItem = new ItemCompraDataTemplate();
			carregadorDoItem.parentValues = new object[] { itemTemplate, detalheDaCompra, conteudo, layoutRaiz, this };
			carregadorDoItem.root = this;
			((global::Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = carregadorDoItem.LoadDataTemplate;
			detalheDaCompra.ItemTemplate = itemTemplate;
			conteudo.Children.Add(detalheDaCompra);

			var totais = new StackLayout();
			totais.SetBinding(VisualElement.IsVisibleProperty, new Binding("VisualizarTotais"));
			totais.Spacing = 0d;

			var separadorSuperior = new BoxView { HeightRequest = 1d };
			separadorSuperior.BackgroundColor = (Color)RecursoDoApp("CorBackground");
			totais.Children.Add(separadorSuperior);

			var grade = new Grid
			{
				Margin = new Thickness(16d, 5d, 16d, 5d),
				Padding = new Thickness(0d)
			};
			grade.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20d) });
			grade.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20d) });
			grade.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });
			grade.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });

			var labelPedido = new Label();
			Grid.SetRow(labelPedido, 0);
			Grid.SetColumn(labelPedido, 0);
			labelPedido.HorizontalOptions = LayoutOptions.StartAndExpand;
			labelPedido.FontFamily = (string)RecursoDoApp("OpenSansSemiBold");
			labelPedido.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			labelPedido.TextColor = (Color)RecursoDoApp("CorTextoEscuro");
			var textoPedido = new FormattedString();
			textoPedido.Spans.Add(new Span { Text = "Nª Pedido: " });
			var spanPedido = new Span();
			spanPedido.SetBinding(Span.TextProperty, new Binding("DetalheCompra.NumeroNotaFiscal"));
			textoPedido.Spans.Add(spanPedido);
			labelPedido.FormattedText = textoPedido;
			grade.Children.Add(labelPedido);

			var labelTotal = new Label();
			Grid.SetRow(labelTotal, 0);
			Grid.SetColumn(labelTotal, 1);
			labelTotal.HorizontalOptions = LayoutOptions.EndAndExpand;
			labelTotal.FontFamily = (string)RecursoDoApp("OpenSansSemiBold");
			labelTotal.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			labelTotal.TextColor = (Color)RecursoDoApp("CorTextoEscuro");
			var textoTotal = new FormattedString();
			textoTotal.Spans.Add(new Span { Text = "Total: " });
			var spanTotal = new Span();
			spanTotal.SetBinding(Span.TextProperty, new Binding("ValorTotalCompra", stringFormat: "{0:C}"));
			textoTotal.Spans.Add(spanTotal);
			labelTotal.FormattedText = textoTotal;
			grade.Children.Add(labelTotal);

			var labelData = new Label();
			Grid.SetRow(labelData, 1);
			Grid.SetColumn(labelData, 0);
			labelData.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			labelData.TextColor = (Color)RecursoDoApp("CorTextoEscuro");
			labelData.HorizontalOptions = LayoutOptions.StartAndExpand;
			var textoData = new FormattedString();
			textoData.Spans.Add(new Span { Text = "Data: " });
			var spanData = new Span();
			spanData.SetBinding(Span.TextProperty, new Binding("DetalheCompra.DataDaCompra"));
			textoData.Spans.Add(spanData);
			labelData.FormattedText = textoData;
			grade.Children.Add(labelData);

			Grid.SetRow(labelPecas, 1);
			Grid.SetColumn(labelPecas, 1);
			labelPecas.FontFamily = (string)RecursoDoApp("OpenSansSemiBold");
			labelPecas.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			labelPecas.HorizontalOptions = LayoutOptions.EndAndExpand;
			labelPecas.TextColor = (Color)RecursoDoApp("CorTextoEscuro");
			var textoPecas = new FormattedString();
			textoPecas.Spans.Add(new Span { Text = "Peças: " });
			var spanPecas = new Span();
			spanPecas.SetBinding(Span.TextProperty, new Binding("TotalPeças"));
			textoPecas.Spans.Add(spanPecas);
			labelPecas.FormattedText = textoPecas;
			grade.Children.Add(labelPecas);
			totais.Children.Add(grade);

			var botoes = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(0d, 0d, 0d, 0d)
			};

			var botaoConfirmar = new Button();
			botaoConfirmar.Text = (string)new global::Eldavo.RalveNix.Core.Utils.TranslateExtension { Text = "Confirmar" }.ProvideValue(null);
			botaoConfirmar.Style = (Style)RecursoDoApp("styleBotãoAção");
			botaoConfirmar.HeightRequest = 30d;
			botaoConfirmar.WidthRequest = 160d;
			botaoConfirmar.CornerRadius = 19;
			botaoConfirmar.Margin = new Thickness(5d, 0d, 5d, 16d);
			botaoConfirmar.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button));
			botaoConfirmar.FontAttributes = FontAttributes.Bold;
			botaoConfirmar.VerticalOptions = LayoutOptions.End;
			botaoConfirmar.HorizontalOptions = LayoutOptions.End;
			botaoConfirmar.SetBinding(VisualElement.IsVisibleProperty, new Binding("PodeAdicionarNaMaleta"));
			botaoConfirmar.SetBinding(VisualElement.IsEnabledProperty, new Binding("HabilitarSelecaoDeProdutos"));
			botaoConfirmar.SetBinding(Button.CommandProperty, new Binding("SalvarAlteracoesCommand"));
			botoes.Children.Add(botaoConfirmar);

			var botaoCancelar = new Button();
			botaoCancelar.Text = (string)new global::Eldavo.RalveNix.Core.Utils.TranslateExtension { Text = "Cancelar" }.ProvideValue(null);
			botaoCancelar.Style = (Style)RecursoDoApp("styleBotãoAção");
			botaoCancelar.HeightRequest = 30d;
			botaoCancelar.WidthRequest = 160d;
			botaoCancelar.CornerRadius = 19;
			botaoCancelar.Margin = new Thickness(5d, 0d, 5d, 16d);
			botaoCancelar.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button));
			botaoCancelar.FontAttributes = FontAttributes.Bold;
			botaoCancelar.VerticalOptions = LayoutOptions.End;
			botaoCancelar.HorizontalOptions = LayoutOptions.End;
			botaoCancelar.SetBinding(VisualElement.IsVisibleProperty, new Binding("PodeAdicionarNaMaleta"));
			botaoCancelar.SetBinding(VisualElement.IsEnabledProperty, new Binding("HabilitarSelecaoDeProdutos"));
			botaoCancelar.SetBinding(Button.CommandProperty, new Binding("CancelarCommand"));
			botoes.Children.Add(botaoCancelar);

			var labelDataLimite = new Label
			{
				HeightRequest = 30d,
				WidthRequest = 260d,
				Margin = new Thickness(5d, 0d, 5d, 16d)
			};
			labelDataLimite.FontFamily = (string)RecursoDoApp("OpenSansSemiBold");
			labelDataLimite.FontSize = 11d;
			labelDataLimite.TextColor = Color.Red;
			labelDataLimite.HorizontalOptions = LayoutOptions.CenterAndExpand;
			labelDataLimite.HorizontalTextAlignment = TextAlignment.Center;
			labelDataLimite.SetBinding(VisualElement.IsVisibleProperty, new Binding("PodeAdicionarNaMaleta", converter: booleanInvertidoConverter));
			var textoDataLimite = new FormattedString();
			textoDataLimite.Spans.Add(new Span { Text = "Só é possível importar compras realizadas a partir de 01/05/2023" });
			labelDataLimite.FormattedText = textoDataLimite;
			botoes.Children.Add(labelDataLimite);
			totais.Children.Add(botoes);

			var separadorInferior = new BoxView { HeightRequest = 1d };
			separadorInferior.BackgroundColor = (Color)RecursoDoApp("CorSeparador");
			totais.Children.Add(separadorInferior);
			conteudo.Children.Add(totais);
			layoutRaiz.Children.Add(conteudo);

			AbsoluteLayout.SetLayoutBounds(toast, new Rectangle(1d, 0.5, 1d, 1d));
			AbsoluteLayout.SetLayoutFlags(toast, AbsoluteLayoutFlags.All);
			toast.SetBinding(global::Eldavo.RalveNix.Core.Controles.ToastView.TextoToastProperty, new Binding("TextoToast"));
			layoutRaiz.Children.Add(toast);

			Content = layoutRaiz;
		}

		/// <summary>
		/// Callers cast the returned application resource, so a value of the wrong type fails while
		/// the page is built.
		/// </summary>
		private static object RecursoDoApp(string chave)
		{
			return Application.Current.Resources[chave];
		}
	}
}

/*
 * Builds the sale-registration page in code: it binds the product list, footer visibility and
 * total to the cart, and looks up colors, fonts and styles through ObterRecurso.
 */
namespace Eldavo.RalveNix.Core.Views {
	using System.Collections.Generic;
	using Eldavo.RalveNix.Core.Converters;
	using Xamarin.Forms;
	using Xamarin.Forms.Internals;
	using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

	public partial class RegistroVendaPage : ContentPage {
		private RegistroVendaPage registroVendaPage;
		private ListView listaProdutos;
		private Label total;

		private void InitializeComponent() {
			var decimalParaMoedaConverter = new DecimalParaMoedaConverter();
			var listaPreenchidaParaBooleanoConverter = new ListaPreenchidaParaBooleanoConverter();

			var recursos = new ResourceDictionary();
			Resources = recursos;
			recursos.Add("decimalParaMoedaConverter", decimalParaMoedaConverter);
			recursos.Add("listaPreenchidaParaBooleanoConverter", listaPreenchidaParaBooleanoConverter);

			var estadoNormal = new VisualState { Name = "Normal" };
			estadoNormal.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ObterRecurso("CorPrincipal") });
			var estadoDesabilitado = new VisualState { Name = "Disabled" };
			estadoDesabilitado.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ObterRecurso("CorSímboloEscuro") });
			var commonStates = new VisualStateGroup { Name = "CommonStates" };
			commonStates.States.Add(estadoNormal);
			commonStates.States.Add(estadoDesabilitado);
			var grupos = new VisualStateGroupList();
			grupos.Add(commonStates);
			var botaoContadorStyle = new Style(typeof(Label));
			botaoContadorStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = grupos });
			recursos.Add("botãoContadorStyle", botaoContadorStyle);

			var conteudo = new StackLayout();
			var lista = new ListView();
			var cabecalho = new StackLayout();
			var rodapeTotal = new StackLayout();
			var linhaTotal = new StackLayout();
			var valorTotal = new Label();

			var nomes = new NameScope();
			NameScope.SetNameScope(this, nomes);
			((INameScope)nomes).RegisterName("registroVendaPage", this);
			if (StyleId == null)
				StyleId = "registroVendaPage";
			((INameScope)nomes).RegisterName("listaProdutos", lista);
			if (lista.StyleId == null)
				lista.StyleId = "listaProdutos";
			((INameScope)nomes).RegisterName("total", valorTotal);
			if (valorTotal.StyleId == null)
				valorTotal.StyleId = "total";
			registroVendaPage = this;
			listaProdutos = lista;
			total = valorTotal;

			Title = "Registro de Venda";
			BackgroundColor = (Color)ObterRecurso("BackgroundColorCatalogo");
			NavigationPage.SetBackButtonTitle(this, "");

			conteudo.Spacing = 0;

			lista.SetValue(iOSSpecific.ListView.SeparatorStyleProperty, iOSSpecific.SeparatorStyle.FullWidth);
			lista.AutomationId = "Lista de Produtos";
			lista.HasUnevenRows = true;
			lista.SetBinding(ListView.ItemsSourceProperty, new Binding("Carrinho.Produtos"));
			lista.SelectionMode = ListViewSelectionMode.None;
			lista.SeparatorColor = (Color)ObterRecurso("CorSeparador");

			cabecalho.Spacing = 0;
			var buscaProdutos = new TapGestureRecognizer();
			buscaProdutos.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AbrirBuscaProdutosVendaCommand"));
			cabecalho.GestureRecognizers.Add(buscaProdutos);

			var pergunta = new Label {
				Margin = new Thickness(16, 20, 0, 20),
				FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
				Text = "Quais produtos você está vendendo?",
				TextColor = (Color)ObterRecurso("CorTextoEscuro")
			};
			cabecalho.Children.Add(pergunta);

			var busca = new Grid { Margin = new Thickness(0, 0, 0, 20) };
			busca.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			busca.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			busca.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
			busca.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var iconeBusca = new Label {
				FontFamily = (string)ObterRecurso("EldavoFontIcon"),
				FontSize = 20,
				HorizontalTextAlignment = TextAlignment.End,
				Text = "\uE800",
				TextColor = (Color)ObterRecurso("CorTextoClaro")
			};
			Grid.SetRow(iconeBusca, 0);
			Grid.SetColumn(iconeBusca, 0);
			busca.Children.Add(iconeBusca);

			var textoBusca = new Label {
				Margin = new Thickness(10, 0, 0, 0),
				FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
				Text = "Procure por código ou nome",
				TextColor = (Color)ObterRecurso("CorTextoClaro")
			};
			Grid.SetRow(textoBusca, 0);
			Grid.SetColumn(textoBusca, 1);
			busca.Children.Add(textoBusca);

			var linhaBusca = new BoxView { BackgroundColor = (Color)ObterRecurso("CorSeparador") };
			Grid.SetRow(linhaBusca, 1);
			Grid.SetColumn(linhaBusca, 1);
			busca.Children.Add(linhaBusca);
			cabecalho.Children.Add(busca);

			var separadorCabecalho = new BoxView {
				HeightRequest = 1,
				BackgroundColor = (Color)ObterRecurso("CorSeparador")
			};
			separadorCabecalho.SetBinding(VisualElement.IsVisibleProperty, new Binding("Carrinho.Produtos", converter: listaPreenchidaParaBooleanoConverter));
			cabecalho.Children.Add(separadorCabecalho);
			lista.Header = cabecalho;

			var produtoTemplate = new ItemCarrinhoTemplate { parentValues = new object[] { this }, root = this };
			lista.ItemTemplate = new DataTemplate(produtoTemplate.LoadDataTemplate);
			lista.Footer = new BoxView { HeightRequest = 0 };
			conteudo.Children.Add(lista);

			rodapeTotal.SetBinding(VisualElement.IsVisibleProperty, new Binding("Carrinho.Produtos", converter: listaPreenchidaParaBooleanoConverter));
			var separadorTotal = new BoxView {
				HeightRequest = 1,
				BackgroundColor = (Color)ObterRecurso("CorSeparador")
			};
			rodapeTotal.Children.Add(separadorTotal);

			linhaTotal.Margin = new Thickness(16, 10);
			linhaTotal.Orientation = StackOrientation.Horizontal;
			var rotuloTotal = new Label {
				FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
				Text = "Valor dos produtos",
				TextColor = (Color)ObterRecurso("CorTextoEscuro"),
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			linhaTotal.Children.Add(rotuloTotal);

			valorTotal.FontFamily = (string)ObterRecurso("OpenSansSemiBold");
			valorTotal.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label));
			valorTotal.SetBinding(Label.TextProperty, new Binding("Carrinho.ValorOriginalVenda", converter: decimalParaMoedaConverter));
			valorTotal.TextColor = (Color)ObterRecurso("CorTextoEscuro");
			linhaTotal.Children.Add(valorTotal);
			rodapeTotal.Children.Add(linhaTotal);

			var botaoProximo = new Button {
				Style = (Style)ObterRecurso("StyleBotãoVenda"),
				Text = "Próximo"
			};
			botaoProximo.SetBinding(Button.CommandProperty, new Binding("NavegarParaPrecoFinalPageCommand"));
			rodapeTotal.Children.Add(botaoProximo);
			conteudo.Children.Add(rodapeTotal);

			Content = conteudo;
		}

		private object ObterRecurso(string chave) {
			// Page resources are checked before application resources, so a page key hides an
			// app-wide one.
			if (Resources != null && Resources.TryGetValue(chave, out var valor))
				return valor;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(chave, out valor))
				return valor;
			// A key missing from both dictionaries throws.
			throw new KeyNotFoundException($"StaticResource não encontrado para a chave {chave}");
		}
	}
}

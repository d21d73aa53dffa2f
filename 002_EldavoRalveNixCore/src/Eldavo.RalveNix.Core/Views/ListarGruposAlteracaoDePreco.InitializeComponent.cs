/*
 * Builds the page layout in code: a title bound to the selected family, a bound list of groups, a
 * legend and a save button bound to a command.
 */
#pragma warning disable
namespace Eldavo.RalveNix.Core.Views {
	using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Internals;
	using Eldavo.RalveNix.Core.Converters;

	public partial class ListarGruposAlteracaoDePreco : ContentPage {
		private ListarGruposAlteracaoDePreco thisPage;

		/// <summary>
		/// The application's resources must already hold every key read through Recurso, or the
		/// lookup throws.
		/// </summary>
		private void InitializeComponent() {
			object Recurso(string chave) => Application.Current.Resources[chave];

			INameScope escopo = NameScope.GetNameScope(this);
			if (escopo == null) {
				escopo = new NameScope();
			}
			NameScope.SetNameScope(this, escopo);
			escopo.RegisterName("thisPage", this);
			if (StyleId == null) {
				StyleId = "thisPage";
			}
			thisPage = this;

			var recursos = new ResourceDictionary();
			recursos.Add("decimalParaStringConverter", new DecimalParaStringConverter());
			recursos.Add("booleanInvertidoConverter", new BooleanInvertidoConverter());
			recursos.Add("valorComSinalParaPalavraConverter", new ValorComSinalParaPalavraConverter());
			recursos.Add("valorAbsolutoParaTextoConverter", new ValorAbsolutoParaTextoConverter());

			var estiloLabel = new Style(typeof(Label));
			estiloLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Body, typeof(Label)) });
			estiloLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Recurso("CorTextoEscuro") });
			estiloLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			recursos.Add(estiloLabel);

			NavigationPage.SetHasNavigationBar(this, true);
			NavigationPage.SetHasBackButton(this, true);
			NavigationPage.SetBackButtonTitle(this, "Configuração de Preço");
			BackgroundColor = (Color)Recurso("BackgroundColorPage");
			Resources.Add(recursos);

			var templatePadrao = new DataTemplate(new GrupoTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate);
			Resources.Add("TemplatePadrao", templatePadrao);

			var grid = new Grid {
				Margin = new Thickness(16),
				RowDefinitions = {
					new RowDefinition { Height = new GridLength(55) },
					new RowDefinition { Height = new GridLength(15) },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = new GridLength(60) }
				}
			};

			var labelTitulo = new Label {
				TextColor = (Color)Recurso("CorTextoEscuro"),
				VerticalTextAlignment = TextAlignment.Center
			};
			var textoTitulo = new FormattedString();
			textoTitulo.Spans.Add(new Span {
				FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
				Text = "Você está alterando os valores "
			});
			textoTitulo.Spans.Add(new Span {
				FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
				Text = "\n"
			});
			var spanFamilia = new Span {
				FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
				FontAttributes = FontAttributes.Bold
			};
			spanFamilia.SetBinding(Span.TextProperty, "NomeFamiliaSelecionada");
			textoTitulo.Spans.Add(spanFamilia);
			labelTitulo.FormattedText = textoTitulo;
			grid.Children.Add(labelTitulo);

			var separadorTitulo = new BoxView {
				Margin = new Thickness(-16, 10, -16, 0),
				HeightRequest = 1,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = (Color)Recurso("CorSeparador"),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(separadorTitulo, 1);
			grid.Children.Add(separadorTitulo);

			var listaGrupos = new ListView {
				AutomationId = "Lista de Grupos",
				Footer = ""
			};
			Grid.SetRow(listaGrupos, 2);
			listaGrupos.SetBinding(VisualElement.HeightRequestProperty, new Binding("BindingContext.AlturaListView", source: this));
			listaGrupos.ItemTemplate = templatePadrao;
			listaGrupos.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.SeparatorStyleProperty, Xamarin.Forms.PlatformConfiguration.iOSSpecific.SeparatorStyle.FullWidth);
			listaGrupos.SeparatorColor = (Color)Recurso("CorSeparador");
			listaGrupos.SetBinding(ListView.ItemsSourceProperty, new Binding("BindingContext.Grupos", source: this));

			var cabecalho = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Spacing = 10,
				Margin = new Thickness(10, 0, 0, 0)
			};
			var labelNumero = new Label {
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Text = "Número(%)",
				Margin = new Thickness(0, 0, 20, 0),
				FontFamily = (string)Recurso("OpenSansSemiBold"),
				FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
				FontAttributes = FontAttributes.Bold
			};
			cabecalho.Children.Add(labelNumero);
			var labelValor = new Label {
				HorizontalOptions = LayoutOptions.End,
				FontFamily = (string)Recurso("OpenSansSemiBold"),
				FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				Text = "Valor(R$)",
				HorizontalTextAlignment = TextAlignment.End,
				VerticalOptions = LayoutOptions.End
			};
			Grid.SetColumn(labelValor, 1);
			cabecalho.Children.Add(labelValor);
			listaGrupos.Header = cabecalho;
			grid.Children.Add(listaGrupos);

			var legenda = new StackLayout {
				VerticalOptions = LayoutOptions.EndAndExpand
			};
			Grid.SetRow(legenda, 2);
			var separadorLegenda = new BoxView {
				Margin = new Thickness(-16, 10, -16, 0),
				HeightRequest = 1,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = (Color)Recurso("CorSeparador"),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(separadorLegenda, 1);
			legenda.Children.Add(separadorLegenda);
			legenda.Children.Add(new Label {
				Text = "Legenda",
				FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
				FontFamily = (string)Recurso("OpenSansSemiBold")
			});

			var linhaAcima = new StackLayout { Orientation = StackOrientation.Horizontal };
			linhaAcima.Children.Add(new Image {
				Source = ImageSource.FromFile("arrow_positivo"),
				Aspect = Aspect.AspectFit,
				WidthRequest = 24,
				HeightRequest = 20
			});
			linhaAcima.Children.Add(new Label {
				Text = "Vende acima do preço Eldavo",
				FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
			});
			legenda.Children.Add(linhaAcima);

			var linhaAbaixo = new StackLayout { Orientation = StackOrientation.Horizontal };
			linhaAbaixo.Children.Add(new Image {
				Source = ImageSource.FromFile("arrow_negativo"),
				Aspect = Aspect.AspectFit,
				WidthRequest = 24,
				RotationX = 180,
				HeightRequest = 20
			});
			linhaAbaixo.Children.Add(new Label {
				Text = "Vende abaixo do preço Eldavo",
				FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
			});
			legenda.Children.Add(linhaAbaixo);
			grid.Children.Add(legenda);

			var botaoSalvar = new Button {
				CornerRadius = 20,
				WidthRequest = 300,
				HeightRequest = 42,
				FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button)),
				Margin = new Thickness(0, 0, 0, 20)
			};
			Grid.SetRow(botaoSalvar, 3);
			botaoSalvar.Style = (Style)Recurso("styleBotãoAção");
			botaoSalvar.Text = "Salvar Configuração";
			botaoSalvar.TextColor = Color.White;
			botaoSalvar.SetBinding(Button.CommandProperty, "SalvaConfiguracaoPreco");
			botaoSalvar.VerticalOptions = LayoutOptions.EndAndExpand;
			grid.Children.Add(botaoSalvar);

			var rolagem = new ScrollView { Content = grid };
			Content = rolagem;
		}
	}
}

/*
 * Builds, in code, the row shown for each cart item: a ViewCell whose grid holds the product
 * image, a column of code, stock, size and price labels, and a column with remove, decrease and
 * increase controls. Labels bind to paths on the item's binding context. The three tap commands
 * bind through the page instead, so they reach the page's view model and receive the item as their
 * parameter. Styles, fonts, colors and the currency converter come from Recurso, so those keys
 * must exist in the page's or the application's resources when the template is built.
 */
using System;
using FFImageLoading.Forms;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
	public partial class CarrinhoCompraPage : ContentPage
	{
		/// <summary>
		/// Creates a fresh view tree on each call, and no control is kept between calls, so every
		/// item gets its own views and bindings.
		/// </summary>
		private object LoadDataTemplate()
		{
			// Column 0 is a fixed 52 wide for the 50-wide image, column 1 takes whatever width is
			// left for text, and column 2 sizes itself to the action controls.
			var grade = new Grid
			{
				Margin = new Thickness(10, 5, 10, 0),
				ColumnSpacing = 0,
				RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(52) },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				}
			};

			// Failed loads show the "placeholder" image, cached images live for one day, and
			// DownsampleToViewSize decodes at the 50x50 view size rather than at full resolution.
			var imagem = new CachedImage
			{
				WidthRequest = 50,
				HeightRequest = 50,
				ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("placeholder"),
				CacheDuration = TimeSpan.FromDays(1),
				DownsampleToViewSize = true,
				VerticalOptions = LayoutOptions.Center
			};
			imagem.SetBinding(CachedImage.SourceProperty, "ImagemPrincipal");
			Grid.SetRow(imagem, 0);
			Grid.SetColumn(imagem, 0);
			grade.Children.Add(imagem);

			// Filled with the title and detail stacks first and only added to the grid further
			// down, in column 1.
			var informacoes = new StackLayout { Margin = new Thickness(10, 0, 0, 0) };
			Grid.SetRow(informacoes, 0);
			Grid.SetColumn(informacoes, 1);

			var titulos = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Vertical
			};

			var codigo = new Label
			{
				Margin = new Thickness(0, 5, 0, 0),
				AutomationId = "Título",
				FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
				Style = (Style)Recurso("TextoCatalogoPage")
			};
			codigo.SetBinding(Label.TextProperty, "CódigoCompletoProduto");
			titulos.Children.Add(codigo);

			var estoque = new Label
			{
				Margin = new Thickness(0, 5, 0, 0),
				AutomationId = "Título",
				FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
				Style = (Style)Recurso("TextoCatalogoPage")
			};
			estoque.SetBinding(Label.TextProperty, "Estoque.QuantidadePeçasEstoque");
			titulos.Children.Add(estoque);
			informacoes.Children.Add(titulos);

			var detalhes = new StackLayout
			{
				Margin = new Thickness(0),
				Orientation = StackOrientation.Horizontal,
				Spacing = 15,
				VerticalOptions = LayoutOptions.Center
			};

			var tamanho = new Label
			{
				AutomationId = "Código",
				FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
				Style = (Style)Recurso("TextoCatalogoPage"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			// StringFormat wraps the bound value, so a Tamanho of "M" shows as "Tamanho M".
			tamanho.SetBinding(Label.TextProperty, new Binding("Tamanho", stringFormat: "Tamanho {0}"));
			detalhes.Children.Add(tamanho);

			var precos = new StackLayout { Orientation = StackOrientation.Vertical };

			var precoOriginal = new Label
			{
				AutomationId = "Preço Promocional ",
				FontAttributes = FontAttributes.Bold,
				FontFamily = (string)Recurso("OpenSansBold"),
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.End,
				Style = (Style)Recurso("TextoCatalogoPage")
			};
			// The old price is visible only while the item is on promotion; both spans carry
			// strikethrough, so the "De " prefix is struck out along with the amount.
			precoOriginal.SetBinding(VisualElement.IsVisibleProperty, "Carrinho.ÉPromoção");
			var valorOriginal = new Span { TextDecorations = TextDecorations.Strikethrough };
			// The converter from resources turns the decimal unit price into currency text; the
			// same converter key is reused for every price below.
			valorOriginal.SetBinding(Span.TextProperty, new Binding("Carrinho.PreçoUnitário", converter: (IValueConverter)Recurso("decimalParaMoedaConverter")));
			precoOriginal.FormattedText = new FormattedString
			{
				Spans =
				{
					new Span { Text = "De ", TextDecorations = TextDecorations.Strikethrough },
					valorOriginal
				}
			};
			precos.Children.Add(precoOriginal);

			var precoPromocional = new Label
			{
				AutomationId = "Preço",
				FontAttributes = FontAttributes.Bold,
				FontFamily = (string)Recurso("OpenSansBold"),
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Style = (Style)Recurso("TextoCatalogoPage"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.Red
			};
			// Shares the ÉPromoção flag with the struck-out label, so the old and promotional
			// prices appear and hide together.
			precoPromocional.SetBinding(VisualElement.IsVisibleProperty, "Carrinho.ÉPromoção");
			var valorPromocional = new Span();
			valorPromocional.SetBinding(Span.TextProperty, new Binding("Carrinho.PreçoPromoção", converter: (IValueConverter)Recurso("decimalParaMoedaConverter")));
			precoPromocional.FormattedText = new FormattedString
			{
				Spans =
				{
					new Span { Text = "Por " },
					valorPromocional
				}
			};
			precos.Children.Add(precoPromocional);

			var preco = new Label
			{
				AutomationId = "Preço",
				FontAttributes = FontAttributes.Bold,
				FontFamily = (string)Recurso("OpenSansBold"),
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				Style = (Style)Recurso("TextoCatalogoPage"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.End
			};
			// Visibility comes from a separate property rather than an inverted ÉPromoção, so the
			// regular price and the promotion pair are mutually exclusive only if the model keeps
			// those two flags opposite.
			preco.SetBinding(VisualElement.IsVisibleProperty, "Carrinho.NãoÉPromoção");
			preco.SetBinding(Label.TextProperty, new Binding("Carrinho.PreçoUnitário", converter: (IValueConverter)Recurso("decimalParaMoedaConverter")));
			precos.Children.Add(preco);

			detalhes.Children.Add(precos);
			informacoes.Children.Add(detalhes);
			grade.Children.Add(informacoes);

			var acoes = new StackLayout
			{
				Margin = new Thickness(0, 0, 0, 10),
				VerticalOptions = LayoutOptions.StartAndExpand
			};
			Grid.SetRow(acoes, 0);
			Grid.SetColumn(acoes, 2);

			var remover = new Label
			{
				Margin = new Thickness(0, 10, 16, 0),
				FontFamily = (string)Recurso("EldavoFontIcon"),
				FontSize = 20,
				HorizontalTextAlignment = TextAlignment.End,
				Text = "\uE824",
				TextColor = (Color)Recurso("CorTextoEscuro"),
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			var removerToque = new TapGestureRecognizer();
			// Source is the page, so the path resolves the command on the page's BindingContext
			// rather than on the item; the "." parameter binding hands the item itself to the
			// command.
			removerToque.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoverProdutoDoCarrinhoCommand", source: this));
			removerToque.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			remover.GestureRecognizers.Add(removerToque);
			acoes.Children.Add(remover);

			// Negative spacing pulls the minus button, quantity and plus button slightly closer
			// than their padding would otherwise leave them.
			var contador = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = -3,
				VerticalOptions = LayoutOptions.End
			};

			// The 12 of padding makes the tappable wrapper larger than the 20-size glyph; the
			// recognizer is attached to this wrapper, not to the icon label.
			var diminuirBotao = new Xamarin.Forms.PancakeView.PancakeView { Padding = new Thickness(12) };
			var diminuirToque = new TapGestureRecognizer();
			diminuirToque.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DiminuirProdutoDoCarrinhoCommand", source: this));
			diminuirToque.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			diminuirBotao.GestureRecognizers.Add(diminuirToque);
			var diminuir = new Label
			{
				FontFamily = (string)Recurso("EldavoFontIcon"),
				FontSize = 20,
				HorizontalTextAlignment = TextAlignment.Center,
				Style = (Style)Recurso("botãoContadorStyle"),
				Text = "\uE818",
				VerticalOptions = LayoutOptions.Center
			};
			// When the bound Carrinho.Quantidade matches "1", the setter disables the minus icon
			// label; any other quantity leaves it enabled.
			var quantidadeMinima = new DataTrigger(typeof(Label))
			{
				Binding = new Binding("Carrinho.Quantidade"),
				Value = "1"
			};
			quantidadeMinima.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
			diminuir.Triggers.Add(quantidadeMinima);
			diminuirBotao.Content = diminuir;
			contador.Children.Add(diminuirBotao);

			var quantidade = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};
			// Shows the current quantity between the two buttons, bound to the same path the
			// minimum-quantity trigger watches.
			quantidade.SetBinding(Label.TextProperty, "Carrinho.Quantidade");
			contador.Children.Add(quantidade);

			var aumentarBotao = new Xamarin.Forms.PancakeView.PancakeView { Padding = new Thickness(12) };
			var aumentarToque = new TapGestureRecognizer();
			aumentarToque.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AumentarProdutoDoCarrinhoCommand", source: this));
			aumentarToque.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			aumentarBotao.GestureRecognizers.Add(aumentarToque);
			var aumentar = new Label
			{
				FontFamily = (string)Recurso("EldavoFontIcon"),
				FontSize = 20,
				HorizontalTextAlignment = TextAlignment.Center,
				Style = (Style)Recurso("botãoContadorStyle"),
				Text = "\uE816",
				VerticalOptions = LayoutOptions.Center
			};
			// Bound on the item's context, not through the page; when
			// PermiteAdicionarItensCarrinho matches "false", the plus icon label is disabled.
			var adicaoBloqueada = new DataTrigger(typeof(Label))
			{
				Binding = new Binding("PermiteAdicionarItensCarrinho"),
				Value = "false"
			};
			adicaoBloqueada.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
			aumentar.Triggers.Add(adicaoBloqueada);
			aumentarBotao.Content = aumentar;
			contador.Children.Add(aumentarBotao);

			acoes.Children.Add(contador);
			grade.Children.Add(acoes);

			// Wrapping the grid in a ViewCell lets the returned object serve as a list cell.
			return new ViewCell { View = grade };
		}

		/// <summary>
		/// Looks in the page's own resources first and falls back to the application dictionary,
		/// whose indexer throws KeyNotFoundException for a missing key; callers cast the result, so
		/// a value of the wrong type fails at the cast.
		/// </summary>
		private object Recurso(string chave)
		{
			if (Resources != null && Resources.TryGetValue(chave, out var valor))
				return valor;
			return Application.Current.Resources[chave];
		}
	}
}

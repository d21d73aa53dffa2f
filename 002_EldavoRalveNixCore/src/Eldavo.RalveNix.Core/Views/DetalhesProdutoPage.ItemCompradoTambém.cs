/*
 * Builds in code the view for one "also bought" product entry: a grid with a cached image in a
 * fixed left column and, on the right, the title, product code, an inactive marker and price
 * labels. Almost every binding path is read from the item's own BindingContext. The tap command is
 * the exception: it is resolved through carouselCard, so the command lives on that element's
 * context while the tapped item is passed as the parameter. Fonts, styles, colors and the currency
 * converter all come through ObterRecurso.
 */
using FFImageLoading.Forms;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
	public partial class DetalhesProdutoPage : ContentPage
	{
		public DetalhesProdutoPage ()
		{
			// InitializeComponent runs first so that XAML-named elements and page resources exist
			// before ConfigurarTemplates is called.
			InitializeComponent ();
			ConfigurarTemplates ();
		}

		/// <summary>
		/// Looks up a resource key in the page's own dictionary first, then falls back to the
		/// application's. A key missing from both makes the application indexer throw. A value of
		/// the wrong type makes the caller's cast throw.
		/// </summary>
		private object ObterRecurso (string chave)
		{
			if (Resources != null && Resources.TryGetValue (chave, out var valor))
				return valor;
			return Application.Current.Resources[chave];
		}

		/// <summary>
		/// Each call returns a fresh, unshared view tree, so the result can serve as the content of
		/// a data template.
		/// </summary>
		private View CriarItemCompradoTambem ()
		{
			var grid = new Grid { Margin = new Thickness (0) };
			// The 135-unit column matches the image's 135×135 size request, so the details column
			// gets all remaining width.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (135) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

			var toque = new TapGestureRecognizer ();
			// The path starts at carouselCard's BindingContext, not at the item's. The item itself
			// has no command, but the enclosing context does.
			toque.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.ItemCompradoTambemCommand", source: carouselCard));
			// "." binds the whole item as the command parameter, so the handler receives the
			// tapped product.
			toque.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
			grid.GestureRecognizers.Add (toque);

			var areaImagem = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetColumn (areaImagem, 0);

			// Images are cached for one day and decoded at view size to save memory. If loading
			// fails, the "placeholder" resource is shown instead.
			var imagem = new CachedImage
			{
				Margin = new Thickness (0, 0, 5, 0),
				CacheDuration = TimeSpan.FromDays (1),
				DownsampleToViewSize = true,
				ErrorPlaceholder = "placeholder",
				HeightRequest = 135,
				WidthRequest = 135,
				VerticalOptions = LayoutOptions.Center
			};
			imagem.SetBinding (CachedImage.SourceProperty, new Binding ("ImagemPrincipal"));
			areaImagem.Children.Add (imagem);
			grid.Children.Add (areaImagem);

			var detalhes = new StackLayout ();
			Grid.SetColumn (detalhes, 1);
			Grid.SetRow (detalhes, 0);

			var titulo = new Label
			{
				Margin = new Thickness (0, 5, 16, 0),
				AutomationId = "Título",
				LineBreakMode = LineBreakMode.WordWrap,
				FontFamily = (string)ObterRecurso ("OpenSansSemiBold"),
				Style = (Style)ObterRecurso ("TextoCatalogoPage")
			};
			titulo.SetBinding (Label.TextProperty, new Binding ("TítuloCompleto"));
			Grid.SetRow (titulo, 0);
			detalhes.Children.Add (titulo);

			var gridPreco = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
			Grid.SetRow (gridPreco, 1);
			gridPreco.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			gridPreco.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			gridPreco.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1) });

			var linha = new StackLayout
			{
				Margin = new Thickness (0, 5, 16, 0),
				Orientation = StackOrientation.Horizontal,
				Spacing = 0
			};
			Grid.SetRow (linha, 0);

			var codigo = new Label
			{
				Margin = new Thickness (0, 0, 10, 0),
				Padding = new Thickness (0),
				AutomationId = "Código",
				FontSize = Device.GetNamedSize (NamedSize.Caption, typeof (Label)),
				HorizontalOptions = LayoutOptions.Start,
				Style = (Style)ObterRecurso ("TextoCatalogoPage")
			};
			// stringFormat wraps the bound code, so a CódigoProduto of 123 displays as "Cód. 123".
			codigo.SetBinding (Label.TextProperty, new Binding ("CódigoProduto", stringFormat: "Cód. {0}"));
			linha.Children.Add (codigo);

			// Shows a glyph from the icon font in the detail color, visible only while the item's
			// Inativo is true.
			var inativo = new Label
			{
				Margin = new Thickness (0),
				Padding = new Thickness (0),
				FontFamily = (string)ObterRecurso ("EldavoFontIcon"),
				Text = "\uE821",
				TextColor = (Color)ObterRecurso ("CorDetalhe")
			};
			inativo.SetBinding (VisualElement.IsVisibleProperty, new Binding ("Inativo"));
			linha.Children.Add (inativo);

			var precoAntigo = new Label
			{
				AutomationId = "Preço",
				FontAttributes = FontAttributes.Bold,
				FontFamily = (string)ObterRecurso ("OpenSansBold"),
				FontSize = Device.GetNamedSize (NamedSize.Caption, typeof (Label)),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Style = (Style)ObterRecurso ("TextoCatalogoPage")
			};
			// The two price displays are mutually exclusive. When ÉPromoção is true, this label
			// and the next are shown: a struck-through "De [Preço]" and a red "Por
			// [PreçoPromoção]".
			precoAntigo.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ÉPromoção"));
			var textoPrecoAntigo = new FormattedString ();
			textoPrecoAntigo.Spans.Add (new Span { Text = "De ", TextDecorations = TextDecorations.Strikethrough });
			var valorAntigo = new Span { TextDecorations = TextDecorations.Strikethrough };
			// Both amounts pass through the same DecimalParaMoedaConverter, so old and promotional
			// prices are formatted identically.
			valorAntigo.SetBinding (Span.TextProperty, new Binding ("Preço", converter: (IValueConverter)ObterRecurso ("DecimalParaMoedaConverter")));
			textoPrecoAntigo.Spans.Add (valorAntigo);
			precoAntigo.FormattedText = textoPrecoAntigo;
			linha.Children.Add (precoAntigo);

			var precoPromocao = new Label
			{
				AutomationId = "Preço",
				FontAttributes = FontAttributes.Bold,
				FontFamily = (string)ObterRecurso ("OpenSansBold"),
				FontSize = Device.GetNamedSize (NamedSize.Caption, typeof (Label)),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Style = (Style)ObterRecurso ("TextoCatalogoPage"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.Red
			};
			precoPromocao.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ÉPromoção"));
			var textoPrecoPromocao = new FormattedString ();
			textoPrecoPromocao.Spans.Add (new Span { Text = "Por " });
			var valorPromocao = new Span ();
			valorPromocao.SetBinding (Span.TextProperty, new Binding ("PreçoPromoção", converter: (IValueConverter)ObterRecurso ("DecimalParaMoedaConverter")));
			textoPrecoPromocao.Spans.Add (valorPromocao);
			precoPromocao.FormattedText = textoPrecoPromocao;
			linha.Children.Add (precoPromocao);

			var preco = new Label
			{
				AutomationId = "Preço",
				FontAttributes = FontAttributes.Bold,
				FontFamily = (string)ObterRecurso ("OpenSansBold"),
				FontSize = Device.GetNamedSize (NamedSize.Caption, typeof (Label)),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Style = (Style)ObterRecurso ("TextoCatalogoPage")
			};
			// The plain price appears only when NãoÉPromoção is true. The item must keep this flag
			// consistent with ÉPromoção, or both displays, or neither, will appear.
			preco.SetBinding (VisualElement.IsVisibleProperty, new Binding ("NãoÉPromoção"));
			preco.SetBinding (Label.TextProperty, new Binding ("Preço", converter: (IValueConverter)ObterRecurso ("DecimalParaMoedaConverter")));
			linha.Children.Add (preco);

			// Labels are nested as linha inside gridPreco inside detalhes, and only then is
			// detalhes added to the outer grid in column 1.
			gridPreco.Children.Add (linha);
			detalhes.Children.Add (gridPreco);
			grid.Children.Add (detalhes);

			return grid;
		}
	}
}

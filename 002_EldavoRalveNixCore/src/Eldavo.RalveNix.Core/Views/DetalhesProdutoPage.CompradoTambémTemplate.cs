/*
 * Builds, in code, the views for one item of a "comprado também" list: a two-column grid with a
 * cached product image on the left and the title, code, a status glyph and prices on the right.
 * LoadDataTemplate creates a fresh tree on each call and binds every view to properties of the
 * item, so one item object feeds all the labels. Styles, fonts, colours and converters come from
 * FindResource, and the element that holds the tap command comes from FindReference. Both helpers
 * walk parentValues in order and stop at the first hit.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;


namespace Eldavo.RalveNix.Core.Views
{
	public partial class DetalhesProdutoPage : global::Xamarin.Forms.ContentPage
    {
		private sealed partial class CompradoTambémTemplate
		{
			/// <summary>
			/// Returns a new root grid on every call, so no view is shared between items.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var itemGrid = new Grid { Margin = new Thickness(0) };
				// Column 0 is fixed at 135 to match the image's 135x135 size request, and column 1
				// takes the remaining width.
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(135) });
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var tapGesture = new TapGestureRecognizer();
				// The command is read from the BindingContext of the element named carouselCard,
				// not from the item, so every item uses that element's command.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("BindingContext.ItemCompradoTambemCommand", source: FindReference("carouselCard")));
				// Path "." passes the whole bound item as the command parameter, so the command
				// knows which item was tapped.
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				itemGrid.GestureRecognizers.Add(tapGesture);

				var imageLayout = new AbsoluteLayout
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				Grid.SetColumn(imageLayout, 0);

				// Keeps downloaded images for one day and downsamples them to the 135 view size.
				// If loading fails, it shows the "placeholder" file image.
				var produtoImage = new CachedImage
				{
					Margin = new Thickness(0, 0, 5, 0),
					CacheDuration = TimeSpan.FromDays(1),
					DownsampleToViewSize = true,
					ErrorPlaceholder = ImageSource.FromFile("placeholder"),
					HeightRequest = 135,
					WidthRequest = 135,
					VerticalOptions = LayoutOptions.Center
				};
				produtoImage.SetBinding(CachedImage.SourceProperty, new Binding("ImagemPrincipal"));
				imageLayout.Children.Add(produtoImage);
				itemGrid.Children.Add(imageLayout);

				var infoLayout = new StackLayout();
				Grid.SetColumn(infoLayout, 1);
				Grid.SetRow(infoLayout, 0);

				// FindResource returns null for a missing key, and casting null to string or Style
				// is allowed, so the label then keeps its default font and style.
				var tituloLabel = new Label
				{
					Margin = new Thickness(0, 5, 16, 0),
					AutomationId = "Título",
					LineBreakMode = LineBreakMode.WordWrap,
					FontFamily = (string)FindResource("OpenSansSemiBold"),
					Style = (Style)FindResource("TextoCatalogoPage")
				};
				tituloLabel.SetBinding(Label.TextProperty, new Binding("TítuloCompleto"));
				Grid.SetRow(tituloLabel, 0);
				infoLayout.Children.Add(tituloLabel);

				var detalhesGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
				Grid.SetRow(detalhesGrid, 1);
				detalhesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				detalhesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				detalhesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

				var precoLayout = new StackLayout
				{
					Margin = new Thickness(0, 5, 16, 0),
					Orientation = StackOrientation.Horizontal,
					Spacing = 0
				};
				Grid.SetRow(precoLayout, 0);

				var codigoLabel = new Label
				{
					Margin = new Thickness(0, 0, 10, 0),
					Padding = new Thickness(0),
					AutomationId = "Código",
					FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
					HorizontalOptions = LayoutOptions.Start,
					Style = (Style)FindResource("TextoCatalogoPage")
				};
				// The stringFormat adds a prefix to the code; for example, CódigoProduto 1234 is
				// shown as "Cód. 1234".
				codigoLabel.SetBinding(Label.TextProperty, new Binding("CódigoProduto", stringFormat: "Cód. {0}"));
				precoLayout.Children.Add(codigoLabel);

				// Shows a single icon-font glyph in CorDetalhe only while Inativo is true. The
				// unboxing cast needs CorDetalhe to resolve to a Color, because a null result
				// would throw.
				var inativoLabel = new Label
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					FontFamily = (string)FindResource("EldavoFontIcon"),
					Text = "\uE821",
					TextColor = (Color)FindResource("CorDetalhe")
				};
				inativoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Inativo"));
				precoLayout.Children.Add(inativoLabel);

				var precoAntigoLabel = new Label
				{
					AutomationId = "Preço",
					FontAttributes = FontAttributes.Bold,
					FontFamily = (string)FindResource("OpenSansBold"),
					FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Style = (Style)FindResource("TextoCatalogoPage")
				};
				// The old-price and promotional-price labels both depend on ÉPromoção, while
				// precoLabel depends on NãoÉPromoção. For example, when ÉPromoção is true, "De
				// <Preço>" appears struck through next to "Por <PreçoPromoção>" in red.
				precoAntigoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ÉPromoção"));
				var precoAntigoText = new FormattedString();
				// Strikes through the "De " span as well as the amount, so the whole old price
				// reads as cancelled.
				precoAntigoText.Spans.Add(new Span { Text = "De ", TextDecorations = TextDecorations.Strikethrough });
				var precoAntigoSpan = new Span { TextDecorations = TextDecorations.Strikethrough };
				precoAntigoSpan.SetBinding(Span.TextProperty,
					new Binding("Preço", converter: (IValueConverter)FindResource("DecimalParaMoedaConverter")));
				precoAntigoText.Spans.Add(precoAntigoSpan);
				precoAntigoLabel.FormattedText = precoAntigoText;
				precoLayout.Children.Add(precoAntigoLabel);

				var precoPromocaoLabel = new Label
				{
					AutomationId = "Preço",
					FontAttributes = FontAttributes.Bold,
					FontFamily = (string)FindResource("OpenSansBold"),
					FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Style = (Style)FindResource("TextoCatalogoPage"),
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					TextColor = Color.Red
				};
				precoPromocaoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ÉPromoção"));
				var precoPromocaoText = new FormattedString();
				precoPromocaoText.Spans.Add(new Span { Text = "Por " });
				var precoPromocaoSpan = new Span();
				precoPromocaoSpan.SetBinding(Span.TextProperty,
					new Binding("PreçoPromoção", converter: (IValueConverter)FindResource("DecimalParaMoedaConverter")));
				precoPromocaoText.Spans.Add(precoPromocaoSpan);
				precoPromocaoLabel.FormattedText = precoPromocaoText;
				precoLayout.Children.Add(precoPromocaoLabel);

				var precoLabel = new Label
				{
					AutomationId = "Preço",
					FontAttributes = FontAttributes.Bold,
					FontFamily = (string)FindResource("OpenSansBold"),
					FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Style = (Style)FindResource("TextoCatalogoPage")
				};
				precoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NãoÉPromoção"));
				precoLabel.SetBinding(Label.TextProperty,
					new Binding("Preço", converter: (IValueConverter)FindResource("DecimalParaMoedaConverter")));
				precoLayout.Children.Add(precoLabel);

				detalhesGrid.Children.Add(precoLayout);
				infoLayout.Children.Add(detalhesGrid);
				itemGrid.Children.Add(infoLayout);
				return itemGrid;
			}

			private object FindResource(string key)
			{
				// Element-level resources take priority over application resources. The first
				// element in parentValues whose Resources holds the key supplies the value.
				if (parentValues != null)
				{
					foreach (var value in parentValues)
					{
						if (value is VisualElement element && element.Resources != null
							&& element.Resources.TryGetValue(key, out var resource))
							return resource;
					}
				}
				// Falls back to Application.Current.Resources, and returns null when neither level
				// has the key.
				if (Application.Current != null && Application.Current.Resources != null
					&& Application.Current.Resources.TryGetValue(key, out var appResource))
					return appResource;
				return null;
			}

			private object FindReference(string name)
			{
				if (parentValues == null)
					return null;
				foreach (var value in parentValues)
				{
					// Entries that are not an Element are skipped. FindByName searches each
					// element's name scope, and the first non-null match is returned.
					if (value is Element element)
					{
						var found = element.FindByName<object>(name);
						if (found != null)
							return found;
					}
				}
				return null;
			}
		}
	}
}

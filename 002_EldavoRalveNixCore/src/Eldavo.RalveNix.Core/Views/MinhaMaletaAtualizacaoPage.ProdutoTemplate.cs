/*
 * Builds, in code, the visual tree for one product entry of this page's list: a thin top rule, a
 * two-column row with a cached product image beside an info area, and a bottom rule. The info area
 * stacks three parts. First comes a title. Next is a three-by-three table that puts the limit
 * values ("De") beside the current values ("Para") for quantity and total value. Last is a row
 * with code, size and color. Every changing value comes from a binding, so the returned layout
 * shows data only once a binding context is assigned. Styles, colors, fonts and the currency
 * converter are looked up by key through GetStaticResource.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
	public partial class MinhaMaletaAtualizacaoPage : ContentPage
	{
		/// <summary>
		/// Each call builds a new, separate tree, so no control is shared between entries. The
		/// StackLayout is returned typed as object.
		/// </summary>
		private object LoadDataTemplate()
		{
			var itemLayout = new StackLayout();

			// A one-unit-high layout with a background color draws a horizontal rule. If
			// "CorSeparador" is not found, GetStaticResource returns default(Color) instead of
			// throwing.
			var topSeparator = new StackLayout
			{
				HeightRequest = 1,
				BackgroundColor = GetStaticResource<Color>("CorSeparador")
			};
			itemLayout.Children.Add(topSeparator);

			// The star columns split the width in the ratio 0.6 to 2. The image column gets
			// 0.6/2.6, about 23%, and the info column about 77%. The row height request is 110,
			// while the image requests 120.
			var productGrid = new Grid
			{
				Margin = new Thickness(0, 0, 0, 0),
				HeightRequest = 110,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				ColumnSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
				},
				ColumnDefinitions =
				{
					new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("0.6*")},
					new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("2*")},
				}
			};

			// The FFImageLoading CachedImage shows the "placeholder" source when loading fails. It
			// keeps loaded images cached for one day and decodes them at the view's size instead
			// of at full resolution.
			var productImage = new CachedImage
			{
				WidthRequest = 120,
				HeightRequest = 120,
				ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("placeholder"),
				CacheDuration = TimeSpan.FromDays(1),
				Aspect = Aspect.AspectFill,
				DownsampleToViewSize = true,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(productImage, 0);
			Grid.SetColumn(productImage, 0);
			// The path is resolved against the entry's binding context, so that context must
			// expose a Produto with ImagemPrincipal.
			productImage.SetBinding(CachedImage.SourceProperty, new Binding("Produto.ImagemPrincipal"));
			productGrid.Children.Add(productImage);

			var infoStack = new StackLayout
			{
				Spacing = 0,
				Margin = new Thickness(0, 0, 0, 0)
			};
			Grid.SetRow(infoStack, 0);
			Grid.SetColumn(infoStack, 1);

			// There are three Auto rows: row 0 holds the title, row 1 the quantity/value table and
			// row 2 the code, size and color line.
			var infoGrid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
					new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
					new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
				},
				ColumnDefinitions =
				{
					new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
					new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
				}
			};

			var titleLabel = new Label
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				AutomationId = "Título",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Start"),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption"),
				Style = GetStaticResource<Style>("TextoCatalogoPage")
			};
			Grid.SetRow(titleLabel, 0);
			Grid.SetColumn(titleLabel, 0);
			Grid.SetColumnSpan(titleLabel, 3);
			// The title text comes from Produto.TítuloCompleto on the entry's context.
			titleLabel.SetBinding(Label.TextProperty, new Binding("Produto.TítuloCompleto"));
			infoGrid.Children.Add(titleLabel);

			var quantityStack = new StackLayout
			{
				Padding = new Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(quantityStack, 1);
			Grid.SetColumn(quantityStack, 0);

			// Row 0 holds the headers, row 1 the quantity and row 2 the total value. Column 0
			// holds the captions, column 1 the limit ("De") and column 2 the current value
			// ("Para"). Equal star widths keep the two value columns the same size.
			var quantityGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				RowSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
					new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
					new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
				},
				ColumnDefinitions =
				{
					new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
					new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
					new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
				}
			};

			// The empty label fills the top-left cell so the header row has an entry in each of
			// the three columns.
			var emptyHeaderLabel = new Label { Text = "" };
			Grid.SetRow(emptyHeaderLabel, 0);
			Grid.SetColumn(emptyHeaderLabel, 0);
			quantityGrid.Children.Add(emptyHeaderLabel);

			var fromHeaderLabel = new Label
			{
				FontFamily = GetStaticResource<string>("OpenSansBold"),
				FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
				FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
				Style = GetStaticResource<Style>("TextoCatalogoPage"),
				LineBreakMode = LineBreakMode.NoWrap,
				Text = "De"
			};
			Grid.SetRow(fromHeaderLabel, 0);
			Grid.SetColumn(fromHeaderLabel, 1);
			quantityGrid.Children.Add(fromHeaderLabel);

			var toHeaderLabel = new Label
			{
				FontFamily = GetStaticResource<string>("OpenSansBold"),
				FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption"),
				FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
				Style = GetStaticResource<Style>("TextoCatalogoPage"),
				LineBreakMode = LineBreakMode.NoWrap,
				Text = "Para",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
			};
			Grid.SetRow(toHeaderLabel, 0);
			Grid.SetColumn(toHeaderLabel, 2);
			quantityGrid.Children.Add(toHeaderLabel);

			var quantityCaptionLabel = new Label
			{
				FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption"),
				FormattedText = new FormattedString
				{
					Spans =
					{
						new Span
						{
							Text = "Quantidade",
							FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
							Style = GetStaticResource<Style>("TextoCatalogoPage"),
							FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption")
						}
					}
				}
			};
			Grid.SetRow(quantityCaptionLabel, 1);
			Grid.SetColumn(quantityCaptionLabel, 0);
			quantityGrid.Children.Add(quantityCaptionLabel);

			// The value is bound on the Span, not the Label. The Label uses FormattedText, and the
			// span takes the entry's context through the label.
			var quantityLimitSpan = new Span();
			quantityLimitSpan.SetBinding(Span.TextProperty, new Binding("QuantidadeLimite"));
			var quantityLimitLabel = new Label
			{
				FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
				FormattedText = new FormattedString { Spans = { quantityLimitSpan } }
			};
			Grid.SetRow(quantityLimitLabel, 1);
			Grid.SetColumn(quantityLimitLabel, 1);
			quantityGrid.Children.Add(quantityLimitLabel);

			var quantitySpan = new Span();
			quantitySpan.SetBinding(Span.TextProperty, new Binding("Quantidade"));
			var quantityLabel = new Label
			{
				FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
				FormattedText = new FormattedString { Spans = { quantitySpan } },
				Triggers =
				{
					new DataTrigger(typeof(Label))
					{
						Binding = new Binding("Quantidade"),
						Value = "0",
						Setters =
						{
							new Setter {Property = Label.TextProperty, Value = "0"},
							new Setter {Property = Label.TextColorProperty, Value = Color.Red},
							new Setter {Property = Label.FontAttributesProperty, Value = new FontAttributesConverter().ConvertFromInvariantString("Bold")},
						}
					},
				}
			};
			Grid.SetRow(quantityLabel, 1);
			Grid.SetColumn(quantityLabel, 2);
			quantityGrid.Children.Add(quantityLabel);

			var totalCaptionLabel = new Label
			{
				FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption"),
				FormattedText = new FormattedString
				{
					Spans =
					{
						new Span
						{
							Text = "Valor Total ",
							FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
							Style = GetStaticResource<Style>("TextoCatalogoPage"),
							FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption")
						}
					}
				}
			};
			Grid.SetRow(totalCaptionLabel, 2);
			Grid.SetColumn(totalCaptionLabel, 0);
			quantityGrid.Children.Add(totalCaptionLabel);

			var totalLimitSpan = new Span();
			// ValorTotalLimite goes through the "decimalParaMoedaConverter" resource to turn a
			// decimal into currency text. If that key is missing, the lookup yields null and the
			// binding runs without a converter.
			totalLimitSpan.SetBinding(Span.TextProperty, new Binding("ValorTotalLimite", converter: GetStaticResource<IValueConverter>("decimalParaMoedaConverter")));
			var totalLimitLabel = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
				FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption"),
				FormattedText = new FormattedString { Spans = { totalLimitSpan } }
			};
			Grid.SetRow(totalLimitLabel, 2);
			Grid.SetColumn(totalLimitLabel, 1);
			quantityGrid.Children.Add(totalLimitLabel);

			var totalSpan = new Span();
			// The current total uses the same currency converter as the limit, so both value
			// columns are formatted alike.
			totalSpan.SetBinding(Span.TextProperty, new Binding("ValorTotal", converter: GetStaticResource<IValueConverter>("decimalParaMoedaConverter")));
			var totalLabel = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
				FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption"),
				FormattedText = new FormattedString { Spans = { totalSpan } }
			};
			Grid.SetRow(totalLabel, 2);
			Grid.SetColumn(totalLabel, 2);
			quantityGrid.Children.Add(totalLabel);

			quantityStack.Children.Add(quantityGrid);
			infoGrid.Children.Add(quantityStack);

			var detailsStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0, 0, 0, 0)
			};
			// No column is set, so the details line sits in infoGrid column 0 of row 2.
			Grid.SetRow(detailsStack, 2);
			Grid.SetColumnSpan(detailsStack, 1);

			var codeLabel = new Label
			{
				Style = GetStaticResource<Style>("TextoCatalogoPage"),
				FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption"),
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
				HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Start"),
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			// The "{0}" format only turns the bound product code into its string form.
			codeLabel.SetBinding(Label.TextProperty, new Binding("Produto.CódigoProduto", stringFormat: "{0}"));
			detailsStack.Children.Add(codeLabel);

			var sizeLabel = new Label
			{
				Style = GetStaticResource<Style>("TextoCatalogoPage"),
				FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption"),
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
				HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			// For example, a Tamanho of "M" is shown as "Tamanho: M".
			sizeLabel.SetBinding(Label.TextProperty, new Binding("Tamanho", stringFormat: "Tamanho: {0}"));
			detailsStack.Children.Add(sizeLabel);

			var colorLabel = new Label
			{
				Style = GetStaticResource<Style>("TextoCatalogoPage"),
				FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Caption"),
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
				HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("End"),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Triggers =
				{
					new DataTrigger(typeof(Label))
					{
						// TargetNullValue "" makes a null DescricaoCorComercial compare equal to
						// "". Because of that, both a null and an empty color show the fixed text
						// "Cor: - ".
						Binding = new Binding("DescricaoCorComercial") { TargetNullValue = "" },
						Value = "",
						Setters =
						{
							new Setter {Property = Label.TextProperty, Value = "Cor: - "},
						}
					},
				}
			};
			// When the trigger is not active, the text comes from this binding. For example,
			// "Azul" becomes "Cor: Azul".
			colorLabel.SetBinding(Label.TextProperty, new Binding("DescricaoCorComercial", stringFormat: "Cor: {0}"));
			detailsStack.Children.Add(colorLabel);

			// The parts are added from the inside out: details into infoGrid, infoGrid into
			// infoStack, infoStack into productGrid's second column, and productGrid between the
			// two rules.
			infoGrid.Children.Add(detailsStack);
			infoStack.Children.Add(infoGrid);
			productGrid.Children.Add(infoStack);
			itemLayout.Children.Add(productGrid);

			var bottomSeparator = new StackLayout
			{
				HeightRequest = 1,
				BackgroundColor = GetStaticResource<Color>("CorSeparador")
			};
			itemLayout.Children.Add(bottomSeparator);

			return itemLayout;
		}

		/// <summary>
		/// The page's own Resources are checked first, then the application's Resources. If neither
		/// has the key, default(T) is returned: null for Style, string and IValueConverter, and the
		/// default struct for Color. The (T) cast throws if the stored value is of another type.
		/// </summary>
		private T GetStaticResource<T>(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (T)value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return (T)value;
			// A missing key does not throw. The callers then get a null style, font family or
			// converter, and the control falls back to its own defaults.
			return default(T);
		}
	}
}

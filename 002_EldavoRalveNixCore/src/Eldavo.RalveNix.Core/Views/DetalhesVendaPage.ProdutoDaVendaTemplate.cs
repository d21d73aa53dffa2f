/*
 * Builds, in code, the view for one product row of a sale: a grid with a small image, title and
 * code labels, a quantity-and-price column, and a thin divider row underneath. LoadDataTemplate
 * creates each view, places it in a grid cell and binds it to properties of the row's binding
 * context. Converters and a font family are fetched by key through FindResource. A key found in
 * neither parentValues nor the current Application's resources throws, so every key used here must
 * be registered before the template loads.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace Eldavo.RalveNix.Core.Views {
	public partial class DetalhesVendaPage : global::Xamarin.Forms.ContentPage {
		private sealed partial class ProdutoDaVendaTemplate {
			internal global::System.Object LoadDataTemplate() {
				var grid = new Grid
				{
					ColumnSpacing = 0d,
					RowSpacing = 10d,
					Margin = new Thickness(0d)
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				// The second row is one unit high and holds only the divider BoxView, which spans
				// all three columns.
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });
				// The fixed 30-unit column matches the image's requested size, the star column
				// gives title and code whatever width is left, and the auto column shrinks to fit
				// quantity and price.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30d) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var produtoImg = new CachedImage
				{
					WidthRequest = 30d,
					HeightRequest = 30d,
					ErrorPlaceholder = (ImageSource)new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("placeholder"),
					CacheDuration = TimeSpan.FromDays(1),
					DownsampleToViewSize = true,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetRow(produtoImg, 0);
				Grid.SetColumn(produtoImg, 0);
				// Path "." binds the whole row item rather than one property, so the converter
				// receives the item itself and returns the image source; if loading fails the
				// "placeholder" image is shown.
				produtoImg.SetBinding(CachedImage.SourceProperty, new Binding(".", converter: (IValueConverter)FindResource("produtoParaImagemUrlConverter")));
				grid.Children.Add(produtoImg);

				var stackLayout1 = new StackLayout
				{
					Margin = new Thickness(10d, 0d, 0d, 0d)
				};
				Grid.SetRow(stackLayout1, 0);
				Grid.SetColumn(stackLayout1, 1);

				var tituloLbl = new Label
				{
					Margin = new Thickness(0d, 5d, 0d, 0d),
					AutomationId = "Título",
					FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
				};
				tituloLbl.SetBinding(Label.TextProperty, new Binding("TítuloProduto"));
				stackLayout1.Children.Add(tituloLbl);

				var codigoLbl = new Label
				{
					AutomationId = "Código",
					FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
					VerticalTextAlignment = TextAlignment.Center
				};
				// The string format prefixes the value, so code 123 displays as "Cód. 123".
				codigoLbl.SetBinding(Label.TextProperty, new Binding("CódigoProduto", stringFormat: "Cód. {0}"));
				stackLayout1.Children.Add(codigoLbl);
				grid.Children.Add(stackLayout1);

				var stackLayout2 = new StackLayout
				{
					Spacing = 0d,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetRow(stackLayout2, 0);
				Grid.SetColumn(stackLayout2, 2);

				var qtdLbl = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				// A Quantidade of 3 displays as "3x".
				qtdLbl.SetBinding(Label.TextProperty, new Binding("Quantidade", stringFormat: "{0}x"));
				stackLayout2.Children.Add(qtdLbl);

				var valorUnitarioLbl = new Label
				{
					AutomationId = "Preço",
					FontAttributes = FontAttributes.Bold,
					FontFamily = (string)FindResource("OpenSansBold"),
					FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.End
				};
				// The price is formatted by the decimal-to-currency converter resource instead of
				// a string format.
				valorUnitarioLbl.SetBinding(Label.TextProperty, new Binding("ValorProduto", converter: (IValueConverter)FindResource("decimalParaMoedaConverter")));
				stackLayout2.Children.Add(valorUnitarioLbl);
				grid.Children.Add(stackLayout2);

				var divisor = new BoxView();
				Grid.SetRow(divisor, 1);
				Grid.SetColumn(divisor, 0);
				Grid.SetColumnSpan(divisor, 3);
				grid.Children.Add(divisor);

				return grid;
			}

			private object FindResource(string key) {
				// The first parent value holding the key wins, whether it is a visual element or
				// an application; a null parentValues goes straight to Application.Current.
				if (parentValues != null) {
					foreach (var value in parentValues) {
						if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
							return resource;
						if (value is Application app && app.Resources != null && app.Resources.TryGetValue(key, out var appValue))
							return appValue;
					}
				}
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appResource))
					return appResource;
				// A missing key fails the whole template load instead of returning null, so the
				// casts above never receive null because a key is absent.
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}

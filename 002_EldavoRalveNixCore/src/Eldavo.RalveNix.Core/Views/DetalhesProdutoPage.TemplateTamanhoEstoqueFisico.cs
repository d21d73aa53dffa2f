/*
 * Builds the subproduct row template for the product details page. One label joins three spans
 * into text such as "Tamanho M - 12": the size, a fixed separator and the physical stock count of
 * the subproduct.
 */
using System;

using Xamarin.Forms;
using Xamarin.CommunityToolkit.Extensions;

using Prism.Navigation;

using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Core.Services;
using System.Net.Http;
using SkiaSharp;

namespace Eldavo.RalveNix.Core.Views
{
	public partial class DetalhesProdutoPage : ContentPage
	{
		private DataTemplate CriarTemplateTamanhoEstoqueFisico()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					Margin = new Thickness(10, 5, 10, 0),
					ColumnSpacing = 0
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var spanTamanho = new Span();
				// With Tamanho "M", the formatted text is "Tamanho M".
				spanTamanho.SetBinding(Span.TextProperty, new Binding(nameof(SubprodutoViewModel.Tamanho), stringFormat: "Tamanho {0}"));

				var spanSeparador = new Span { Text = " - " };

				var spanEstoque = new Span();
				// The path goes through Estoque, which the ProdutoTamanho mapping leaves unset.
				// While Estoque is null, this span stays empty until a caller fills it.
				spanEstoque.SetBinding(Span.TextProperty, new Binding("Estoque.QuantidadePeçasEstoqueFisico"));

				var texto = new FormattedString();
				texto.Spans.Add(spanTamanho);
				texto.Spans.Add(spanSeparador);
				texto.Spans.Add(spanEstoque);

				var stack = new StackLayout { Orientation = StackOrientation.Horizontal };
				Grid.SetRow(stack, 0);
				Grid.SetColumn(stack, 0);
				stack.Children.Add(new Label { FormattedText = texto });

				grid.Children.Add(stack);
				return grid;
			});
		}
	}
}

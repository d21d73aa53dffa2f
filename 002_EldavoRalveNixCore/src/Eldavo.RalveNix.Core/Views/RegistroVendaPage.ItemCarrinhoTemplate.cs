/*
 * Builds the visual cell for one cart item, for use as a list's item template. LoadDataTemplate
 * assembles a three-column grid (product image, title with code and price, and a remove action
 * above a quantity counter) and binds each part to the item's properties. Styles, fonts, colors
 * and converters come from ObterRecurso. Each tap command comes from ObterReferencia, which finds
 * the page by name and passes the item as the parameter. Both lookups walk parentValues, which
 * must be set before LoadDataTemplate runs.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PancakeView;

namespace Eldavo.RalveNix.Core.Views
{
	public partial class RegistroVendaPage : ContentPage
	{
		private sealed partial class ItemCarrinhoTemplate
		{
			/// <summary>
			/// Ancestors searched in order by both lookup helpers, and the first match wins. If
			/// this is null, the foreach loops in those helpers throw NullReferenceException.
			/// </summary>
			internal object[] parentValues;
			internal RegistroVendaPage root;

			internal object LoadDataTemplate()
			{
				var celula = new ViewCell();
				// Gives the cell its own name scope. The page reference is resolved through the
				// ancestors in parentValues, not through this scope.
				NameScope.SetNameScope(celula, new NameScope());

				var grade = new Grid
				{
					Margin = new Thickness(10, 5, 10, 0),
					ColumnSpacing = 0
				};
				// There is a single auto-height row. The 30-unit first column fits the 30x30
				// image, the star column takes the remaining width, and the auto column sizes to
				// the action controls.
				grade.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grade.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
				grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var imagem = new CachedImage
				{
					WidthRequest = 30,
					HeightRequest = 30,
					ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("placeholder"),
					CacheDuration = TimeSpan.FromDays(1),
					DownsampleToViewSize = true
				};
				Grid.SetRow(imagem, 0);
				Grid.SetColumn(imagem, 0);
				// Relative paths like this resolve against the cell's BindingContext, which is the
				// cart item.
				imagem.SetBinding(CachedImage.SourceProperty, new Binding("ImagemPrincipal"));
				imagem.VerticalOptions = LayoutOptions.Center;
				grade.Children.Add(imagem);

				var descricao = new StackLayout { Margin = new Thickness(10, 0, 0, 0) };
				Grid.SetRow(descricao, 0);
				Grid.SetColumn(descricao, 1);

				var titulo = new Label
				{
					Margin = new Thickness(0, 5, 0, 0),
					AutomationId = "Título",
					FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
					Style = (Style)ObterRecurso("TextoCatalogoPage")
				};
				titulo.SetBinding(Label.TextProperty, new Binding("TítuloCompleto"));
				descricao.Children.Add(titulo);

				var detalhes = new StackLayout
				{
					Margin = new Thickness(0, 8, 16, 16),
					Orientation = StackOrientation.Horizontal,
					Spacing = 15,
					VerticalOptions = LayoutOptions.Center
				};

				var codigo = new Label
				{
					AutomationId = "Código",
					FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
					Style = (Style)ObterRecurso("TextoCatalogoPage")
				};
				// The code gets a prefix, so a CódigoProduto of 123 is shown as "Cód. 123".
				codigo.SetBinding(Label.TextProperty, new Binding("CódigoProduto", stringFormat: "Cód. {0}"));
				codigo.VerticalTextAlignment = TextAlignment.Center;
				codigo.HorizontalOptions = LayoutOptions.Start;
				detalhes.Children.Add(codigo);

				var preco = new Label
				{
					AutomationId = "Preço",
					FontAttributes = FontAttributes.Bold,
					FontFamily = (string)ObterRecurso("OpenSansBold"),
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					Style = (Style)ObterRecurso("TextoCatalogoPage")
				};
				// The converter is fetched when the template loads, so a missing
				// "decimalParaMoedaConverter" key throws KeyNotFoundException right away rather
				// than at binding time.
				preco.SetBinding(Label.TextProperty, new Binding("Preço", converter: (IValueConverter)ObterRecurso("decimalParaMoedaConverter")));
				preco.VerticalTextAlignment = TextAlignment.Center;
				preco.HorizontalOptions = LayoutOptions.End;
				detalhes.Children.Add(preco);

				descricao.Children.Add(detalhes);
				grade.Children.Add(descricao);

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
					FontFamily = (string)ObterRecurso("EldavoFontIcon"),
					FontSize = 18,
					HorizontalTextAlignment = TextAlignment.End,
					Text = "\uE824",
					TextColor = (Color)ObterRecurso("CorTextoEscuro"),
					HorizontalOptions = LayoutOptions.EndAndExpand
				};
				var toqueRemover = new TapGestureRecognizer();
				// The binding source is the named page, so the path reads the command from the
				// page's BindingContext rather than from the item. The "." parameter binding then
				// hands the command the whole item.
				toqueRemover.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoverProdutoDoCarrinhoCommand", source: ObterReferencia("registroVendaPage")));
				toqueRemover.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				remover.GestureRecognizers.Add(toqueRemover);
				acoes.Children.Add(remover);

				// A negative spacing of -3 pulls the decrement button, quantity and increment
				// button 3 units closer together, overlapping their padded edges.
				var contador = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Spacing = -3,
					VerticalOptions = LayoutOptions.End
				};

				var botaoDiminuir = new PancakeView { Padding = new Thickness(12) };
				var toqueDiminuir = new TapGestureRecognizer();
				toqueDiminuir.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DiminuirProdutoDoCarrinhoCommand", source: ObterReferencia("registroVendaPage")));
				toqueDiminuir.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				botaoDiminuir.GestureRecognizers.Add(toqueDiminuir);

				var diminuir = new Label
				{
					FontFamily = (string)ObterRecurso("EldavoFontIcon"),
					FontSize = 20,
					HorizontalTextAlignment = TextAlignment.Center,
					Style = (Style)ObterRecurso("botãoContadorStyle"),
					Text = "\uE818",
					VerticalOptions = LayoutOptions.Center
				};
				// When the bound Quantidade matches "1", the trigger sets the diminuir label's
				// IsEnabled to false. The setting reverts once the value stops matching.
				var quantidadeMinima = new DataTrigger(typeof(Label))
				{
					Binding = new Binding("Quantidade"),
					Value = "1"
				};
				quantidadeMinima.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
				diminuir.Triggers.Add(quantidadeMinima);
				botaoDiminuir.Content = diminuir;
				contador.Children.Add(botaoDiminuir);

				var quantidade = new Label();
				quantidade.SetBinding(Label.TextProperty, new Binding("Quantidade"));
				quantidade.VerticalTextAlignment = TextAlignment.Center;
				quantidade.VerticalOptions = LayoutOptions.Center;
				contador.Children.Add(quantidade);

				var botaoAumentar = new PancakeView { Padding = new Thickness(12) };
				var toqueAumentar = new TapGestureRecognizer();
				toqueAumentar.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AumentarProdutoDoCarrinhoCommand", source: ObterReferencia("registroVendaPage")));
				toqueAumentar.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				botaoAumentar.GestureRecognizers.Add(toqueAumentar);

				var aumentar = new Label
				{
					FontFamily = (string)ObterRecurso("EldavoFontIcon"),
					FontSize = 20,
					HorizontalTextAlignment = TextAlignment.Center,
					Style = (Style)ObterRecurso("botãoContadorStyle"),
					Text = "\uE816",
					VerticalOptions = LayoutOptions.Center
				};
				botaoAumentar.Content = aumentar;
				contador.Children.Add(botaoAumentar);

				acoes.Children.Add(contador);
				grade.Children.Add(acoes);

				// The cell takes the finished grid as its view and is returned to the list that
				// asked for the template.
				celula.View = grade;
				return celula;
			}

			/// <summary>
			/// Looks up a key in each ancestor's own Resources, in parentValues order, and returns
			/// the first hit. If a key such as "TextoCatalogoPage" exists at two levels, whichever
			/// ancestor comes first in the list wins.
			/// </summary>
			private object ObterRecurso(string chave)
			{
				foreach (var pai in parentValues)
				{
					if (pai is VisualElement elemento && elemento.Resources != null && elemento.Resources.TryGetValue(chave, out var valor))
						return valor;
					if (pai is Application aplicativo && aplicativo.Resources != null && aplicativo.Resources.TryGetValue(chave, out var valorAplicativo))
						return valorAplicativo;
				}
				// This fallback handles keys defined only on the running application when no
				// Application instance in parentValues supplied them. It also runs when
				// parentValues is empty.
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(chave, out var valorGlobal))
					return valorGlobal;
				throw new KeyNotFoundException($"StaticResource not found for key {chave}");
			}

			/// <summary>
			/// Returns the first object registered under the name in any ancestor's name scope.
			/// Ancestors with no scope, or whose scope lacks the name, are skipped. Each cell calls
			/// this three times, once per command binding.
			/// </summary>
			private object ObterReferencia(string nome)
			{
				foreach (var pai in parentValues)
				{
					if (pai is BindableObject objeto)
					{
						var encontrado = NameScope.GetNameScope(objeto)?.FindByName(nome);
						if (encontrado != null)
							return encontrado;
					}
				}
				// If no ancestor scope contains the name, template loading fails here.
				throw new KeyNotFoundException($"Can not find the object referenced by `{nome}`");
			}
		}
	}
}

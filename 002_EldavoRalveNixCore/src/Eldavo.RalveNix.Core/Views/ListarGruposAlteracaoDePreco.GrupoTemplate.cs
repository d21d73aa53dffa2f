/*
 * Builds, in code, the list cell for one price-change group. Each cell shows the group name, then
 * a pair of sign toggles with an entry for a percentage, then a second pair of toggles with an
 * entry for a monetary value. Text, opacity and color bind to the row item, while taps on the sign
 * frames run commands taken from the BindingContext of an element named "thisPage".
 * LoadDataTemplate builds the cell. EncontrarPorNome finds that named element, and BuscarRecurso
 * finds colors and the converter, by walking parentValues. parentValues must be set before
 * LoadDataTemplate runs, because a foreach over a null array throws.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Eldavo.RalveNix.Core.Behaviors;
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Views
{
	public partial class ListarGruposAlteracaoDePreco : ContentPage
	{
		private sealed partial class GrupoTemplate
		{
			/// <summary>
			/// Both lookup helpers search these objects in array order, and the first match wins.
			/// </summary>
			internal object[] parentValues;
			internal ListarGruposAlteracaoDePreco root;

			internal object LoadDataTemplate()
			{
				var celula = new ViewCell();
				// Gives the cell its own name scope, separate from any name scope of the elements
				// in parentValues.
				NameScope.SetNameScope(celula, new NameScope());

				// One row and five columns. The name column takes whatever width remains after the
				// fixed columns of 55, 70, 55 and 70 units (250 in all). For example, a
				// 400-unit-wide row leaves 150 units for the name.
				var grid = new Grid
				{
					RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
					},
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) },
						new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) },
						new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) },
						new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) }
					}
				};

				var nomeGrupo = new Label
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalTextAlignment = TextAlignment.Center
				};
				Grid.SetColumn(nomeGrupo, 0);
				// The path resolves against the cell's BindingContext, which is the row item, not
				// the page's view model.
				nomeGrupo.SetBinding(Label.TextProperty, new Binding("NomeGrupo"));
				grid.Children.Add(nomeGrupo);

				var sinaisPercentual = new StackLayout
				{
					Spacing = 2d,
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetColumn(sinaisPercentual, 1);

				// Starts half-faded at 0.5, while the negative frame starts at 0.3. Whichever
				// frame matches OperadorSelecionadoPercentual is raised to full opacity, so the
				// chosen sign stands out.
				var percentualPositivo = new Frame
				{
					HasShadow = false,
					HeightRequest = 35d,
					WidthRequest = 25d,
					Padding = new Thickness(0d),
					Opacity = 0.5,
					BackgroundColor = Color.White,
					BorderColor = Color.Transparent
				};
				percentualPositivo.Triggers.Add(new DataTrigger(typeof(Frame))
				{
					Binding = new Binding("OperadorSelecionadoPercentual"),
					Value = OperadorDeAlteracaoPreco.Positivo,
					Setters =
					{
						new Setter { Property = VisualElement.OpacityProperty, Value = 1d }
					}
				});
				var toquePercentualPositivo = new TapGestureRecognizer();
				// "." passes the whole row item as the command parameter, so the page's command
				// knows which group was tapped.
				toquePercentualPositivo.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				// The command lives on the page's view model, so the binding source is the element
				// found by name. That lookup runs once, when the cell is built, not on each tap.
				toquePercentualPositivo.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AlteraSinalConfiguracaoPrecoPercentualPositivo", source: EncontrarPorNome("thisPage")));
				percentualPositivo.GestureRecognizers.Add(toquePercentualPositivo);
				percentualPositivo.Content = new Image
				{
					Source = "arrow_positivo",
					Aspect = Aspect.AspectFit,
					WidthRequest = 24d,
					HeightRequest = 20d
				};
				sinaisPercentual.Children.Add(percentualPositivo);

				var percentualNegativo = new Frame
				{
					HasShadow = false,
					HeightRequest = 35d,
					WidthRequest = 25d,
					Padding = new Thickness(0d),
					BackgroundColor = Color.White,
					BorderColor = Color.Transparent,
					Opacity = 0.3
				};
				percentualNegativo.Triggers.Add(new DataTrigger(typeof(Frame))
				{
					Binding = new Binding("OperadorSelecionadoPercentual"),
					Value = OperadorDeAlteracaoPreco.Negativo,
					Setters =
					{
						new Setter { Property = VisualElement.OpacityProperty, Value = 1d }
					}
				});
				var toquePercentualNegativo = new TapGestureRecognizer();
				toquePercentualNegativo.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				toquePercentualNegativo.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AlteraSinalConfiguracaoPrecoPercentualNegativo", source: EncontrarPorNome("thisPage")));
				percentualNegativo.GestureRecognizers.Add(toquePercentualNegativo);
				// Flipped upside down around the X axis.
				percentualNegativo.Content = new Image
				{
					Source = "arrow_negativo",
					Aspect = Aspect.AspectFit,
					WidthRequest = 24d,
					RotationX = 180d,
					HeightRequest = 20d
				};
				sinaisPercentual.Children.Add(percentualNegativo);
				grid.Children.Add(sinaisPercentual);

				var entradaPercentual = new Entry
				{
					HeightRequest = 34d,
					HorizontalTextAlignment = TextAlignment.End,
					Placeholder = "0,0",
					VerticalOptions = LayoutOptions.Center,
					Keyboard = Keyboard.Numeric
				};
				AbsoluteLayout.SetLayoutBounds(entradaPercentual, new Rectangle(0d, 0d, 1d, 1d));
				AbsoluteLayout.SetLayoutFlags(entradaPercentual, AbsoluteLayoutFlags.All);
				Grid.SetColumn(entradaPercentual, 2);
				// The cast unboxes the resource as a Color. If no dictionary holds the key,
				// BuscarRecurso returns null, and unboxing null throws here.
				entradaPercentual.TextColor = (Color)BuscarRecurso("CorTextoEscuro");
				// The converter turns the decimal Percentual into text for display and turns typed
				// text back into a value. A missing converter resource casts to null, and the
				// binding then runs without one.
				entradaPercentual.SetBinding(Entry.TextProperty, new Binding("Percentual", converter: (IValueConverter)BuscarRecurso("decimalParaStringConverter")));
				entradaPercentual.WidthRequest = 91d;
				entradaPercentual.Behaviors.Add(new MáscaraNúmeroBehavior());
				// This trigger watches ValorDescontoPorcentagemÉInvalido, the same flag the value
				// entry watches, so both entries switch to CorSecundaria together.
				entradaPercentual.Triggers.Add(new DataTrigger(typeof(Entry))
				{
					Binding = new Binding("ValorDescontoPorcentagemÉInvalido"),
					Value = "True",
					Setters =
					{
						new Setter { Property = Entry.TextColorProperty, Value = BuscarRecurso("CorSecundaria") }
					}
				});
				grid.Children.Add(entradaPercentual);

				var sinaisMonetario = new StackLayout
				{
					Spacing = 2d,
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetColumn(sinaisMonetario, 3);

				// Unlike the percentage frames, the monetary frames set no background color and
				// both start at 0.3. When selected, they rise to full opacity and also set
				// IsEnabled to true.
				var monetarioPositivo = new Frame
				{
					HasShadow = false,
					HeightRequest = 35d,
					WidthRequest = 25d,
					Padding = new Thickness(0d),
					Opacity = 0.3,
					BorderColor = Color.Transparent
				};
				monetarioPositivo.Triggers.Add(new DataTrigger(typeof(Frame))
				{
					Binding = new Binding("OperadorSelecionadoValorMonetario"),
					Value = OperadorDeAlteracaoPreco.Positivo,
					Setters =
					{
						new Setter { Property = VisualElement.OpacityProperty, Value = 1d },
						new Setter { Property = VisualElement.IsEnabledProperty, Value = true }
					}
				});
				var toqueMonetarioPositivo = new TapGestureRecognizer();
				toqueMonetarioPositivo.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				toqueMonetarioPositivo.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AlteraSinalConfiguracaoPrecoMonetarioPositivo", source: EncontrarPorNome("thisPage")));
				monetarioPositivo.GestureRecognizers.Add(toqueMonetarioPositivo);
				monetarioPositivo.Content = new Image
				{
					Source = "arrow_positivo",
					Aspect = Aspect.AspectFit,
					WidthRequest = 24d,
					HeightRequest = 20d
				};
				sinaisMonetario.Children.Add(monetarioPositivo);

				var monetarioNegativo = new Frame
				{
					HasShadow = false,
					HeightRequest = 35d,
					WidthRequest = 25d,
					Padding = new Thickness(0d),
					BorderColor = Color.Transparent,
					Opacity = 0.3
				};
				monetarioNegativo.Triggers.Add(new DataTrigger(typeof(Frame))
				{
					Binding = new Binding("OperadorSelecionadoValorMonetario"),
					Value = OperadorDeAlteracaoPreco.Negativo,
					Setters =
					{
						new Setter { Property = VisualElement.OpacityProperty, Value = 1d },
						new Setter { Property = VisualElement.IsEnabledProperty, Value = true }
					}
				});
				var toqueMonetarioNegativo = new TapGestureRecognizer();
				toqueMonetarioNegativo.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				// Follows the same pattern as the percentage toggles, but targets the monetary
				// command on the page's view model.
				toqueMonetarioNegativo.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AlteraSinalConfiguracaoPrecoMonetarioNegativo", source: EncontrarPorNome("thisPage")));
				monetarioNegativo.GestureRecognizers.Add(toqueMonetarioNegativo);
				monetarioNegativo.Content = new Image
				{
					Source = "arrow_negativo",
					Aspect = Aspect.AspectFit,
					WidthRequest = 24d,
					RotationX = 180d,
					HeightRequest = 20d
				};
				sinaisMonetario.Children.Add(monetarioNegativo);
				grid.Children.Add(sinaisMonetario);

				var entradaValor = new Entry
				{
					HeightRequest = 34d,
					HorizontalTextAlignment = TextAlignment.End,
					Placeholder = "0,0",
					VerticalOptions = LayoutOptions.Center,
					Keyboard = Keyboard.Numeric
				};
				AbsoluteLayout.SetLayoutBounds(entradaValor, new Rectangle(0d, 0d, 1d, 1d));
				AbsoluteLayout.SetLayoutFlags(entradaValor, AbsoluteLayoutFlags.All);
				Grid.SetColumn(entradaValor, 4);
				// Binds Valor with the same converter as Percentual; here the binding is set
				// before the text color, which is the reverse order of the percentage entry.
				entradaValor.SetBinding(Entry.TextProperty, new Binding("Valor", converter: (IValueConverter)BuscarRecurso("decimalParaStringConverter")));
				entradaValor.TextColor = (Color)BuscarRecurso("CorTextoEscuro");
				entradaValor.WidthRequest = 91d;
				entradaValor.Behaviors.Add(new MáscaraNúmeroBehavior());
				entradaValor.Triggers.Add(new DataTrigger(typeof(Entry))
				{
					Binding = new Binding("ValorDescontoPorcentagemÉInvalido"),
					Value = "True",
					Setters =
					{
						new Setter { Property = Entry.TextColorProperty, Value = BuscarRecurso("CorSecundaria") }
					}
				});
				grid.Children.Add(entradaValor);

				// The whole grid becomes the cell's single view, and the cell is returned as an
				// object for the template to use.
				celula.View = grid;
				return celula;
			}

			/// <summary>
			/// Returns the first element named nome in the name scope of a BindableObject in
			/// parentValues. Items that are not BindableObjects, or that have no name scope, are
			/// skipped. It returns null when nothing matches, and it has no application-level
			/// fallback.
			/// </summary>
			object EncontrarPorNome(string nome)
			{
				foreach (var valor in parentValues)
				{
					if (valor is BindableObject bindable
						&& NameScope.GetNameScope(bindable) is INameScope escopo
						&& escopo.FindByName(nome) is object encontrado)
						return encontrado;
				}
				return null;
			}

			/// <summary>
			/// Searches the Resources of each VisualElement in parentValues first, so a key defined
			/// on a parent element is found before one with the same key at application level.
			/// </summary>
			object BuscarRecurso(string chave)
			{
				foreach (var valor in parentValues)
				{
					if (valor is VisualElement elemento
						&& elemento.Resources != null
						&& elemento.Resources.TryGetValue(chave, out var recurso))
						return recurso;
				}
				// Falls back to Application.Current's resources. The null-conditional check
				// returns null instead of throwing when no application is running.
				if (Application.Current?.Resources != null
					&& Application.Current.Resources.TryGetValue(chave, out var recursoAplicativo))
					return recursoAplicativo;
				return null;
			}
		}
	}
}

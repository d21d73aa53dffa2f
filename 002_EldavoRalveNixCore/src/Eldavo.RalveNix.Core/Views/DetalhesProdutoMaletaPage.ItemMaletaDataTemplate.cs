/*
 * Builds, in code, the view for one list row: a one-row grid with a size caption on the left and a
 * minus/quantity/plus counter on the right. LoadDataTemplate assembles the row, CreateBotaoLabel
 * makes each icon label and CreateBotao wraps it in a tappable PancakeView whose command comes
 * from the element named "detalhesPage" rather than from the row item. FindByName and FindResource
 * both walk parentValues in order and return the first hit, with resources falling back to the
 * application dictionary.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesProdutoMaletaPage : global::Xamarin.Forms.ContentPage
    {
        private sealed partial class ItemMaletaDataTemplate
        {
            internal object LoadDataTemplate()
            {
                // Column 0 is Star so the size caption takes the leftover width, while column 1 is
                // Auto so the counter is only as wide as its buttons and number.
                var grid = new Grid
                {
                    Margin = new Thickness(10, 5, 10, 0),
                    ColumnSpacing = 0
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var tamanhoSpan = new Span();
                // The format wraps the bound value, so a Tamanho of 38 is shown as "Tamanho 38".
                tamanhoSpan.SetBinding(Span.TextProperty, new Binding("Tamanho", stringFormat: "Tamanho {0}"));
                var tamanhoText = new FormattedString();
                tamanhoText.Spans.Add(tamanhoSpan);
                var tamanhoLabel = new Label { FormattedText = tamanhoText };

                var tamanhoLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                tamanhoLayout.Children.Add(tamanhoLabel);
                Grid.SetRow(tamanhoLayout, 0);
                Grid.SetColumn(tamanhoLayout, 0);
                grid.Children.Add(tamanhoLayout);

                // The negative spacing draws the minus button, number and plus button 3 units
                // closer than their own bounds, and End pins the counter to the bottom of the row.
                var contadorLayout = new StackLayout
                {
                    Margin = new Thickness(0, 0, 4, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = -3,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(contadorLayout, 0);
                Grid.SetColumn(contadorLayout, 1);

                // Looked up once per built row; when no name scope in parentValues knows the name,
                // null is passed on as the command binding source.
                var detalhesPage = FindByName("detalhesPage");

                var diminuirLabel = CreateBotaoLabel("\uE818");
                // Disables the decrease label while the item's Quantidade matches "0", and the
                // trigger restores it once the value no longer matches.
                var quantidadeZeroTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Quantidade"),
                    Value = "0"
                };
                quantidadeZeroTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                diminuirLabel.Triggers.Add(quantidadeZeroTrigger);
                contadorLayout.Children.Add(CreateBotao(diminuirLabel, detalhesPage, "BindingContext.DiminuirProdutoDoCarrinhoCommand"));

                var quantidadeLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                quantidadeLabel.SetBinding(Label.TextProperty, new Binding("Quantidade"));
                contadorLayout.Children.Add(quantidadeLabel);

                var aumentarLabel = CreateBotaoLabel("\uE816");
                // Same pattern for the increase label, keyed on PermiteAdicionarItensCarrinho
                // matching "false".
                var naoPermiteAdicionarTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("PermiteAdicionarItensCarrinho"),
                    Value = "false"
                };
                naoPermiteAdicionarTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                aumentarLabel.Triggers.Add(naoPermiteAdicionarTrigger);
                contadorLayout.Children.Add(CreateBotao(aumentarLabel, detalhesPage, "BindingContext.AumentarProdutoDoCarrinhoCommand"));

                grid.Children.Add(contadorLayout);
                return grid;
            }

            /// <summary>
            /// Font family and style come from resources, so both counter buttons share one look
            /// and differ only in their icon text.
            /// </summary>
            private Label CreateBotaoLabel(string icone)
            {
                return new Label
                {
                    FontFamily = (string)FindResource("EldavoFontIcon"),
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = (Style)FindResource("botãoContadorStyle"),
                    Text = icone,
                    VerticalOptions = LayoutOptions.Center
                };
            }

            private Xamarin.Forms.PancakeView.PancakeView CreateBotao(Label conteudo, object commandSource, string commandPath)
            {
                var tap = new TapGestureRecognizer();
                // The command is read from the named element's BindingContext, so both buttons
                // call the page-level commands, while the "." binding hands the row item itself to
                // the command as its parameter.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: commandSource));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var botao = new Xamarin.Forms.PancakeView.PancakeView
                {
                    Padding = new Thickness(12, 2, 12, 2),
                    Content = conteudo
                };
                botao.GestureRecognizers.Add(tap);
                return botao;
            }

            private object FindByName(string name)
            {
                // Only entries that are BindableObjects are checked; the first name scope
                // returning a non-null match wins, otherwise the method returns null.
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var scope = Xamarin.Forms.Internals.NameScope.GetNameScope(bindable);
                        var found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            private object FindResource(string key)
            {
                // Element dictionaries are searched before the application's, so a key found
                // earlier in parentValues wins over the same key at app level; a key found nowhere
                // yields null, which the casts in CreateBotaoLabel pass through unchanged.
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                var appResources = Application.Current?.Resources;
                if (appResources != null && appResources.TryGetValue(key, out var appValue))
                    return appValue;
                return null;
            }
        }
    }
}

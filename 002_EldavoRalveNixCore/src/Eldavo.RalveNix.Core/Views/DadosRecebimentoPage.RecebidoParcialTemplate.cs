/*
 * Builds in code the visual tree for one partially received payment entry on the receipt data
 * page, as a data template's content factory. LoadDataTemplate assembles a header, a
 * payment-method row, three two-column tables (date, amount, cancel action) and stacks them
 * vertically, binding each value to properties of the item in the binding context. Styles, colors,
 * converters and grid definitions come from GetResource, which searches the parentValues sequence
 * before the application resources. The cancel row's command is taken from the named page found by
 * FindByName, so it is resolved against the page rather than against the item.
 */
using System.Collections.Generic;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DadosRecebimentoPage : ContentPage
    {
        private sealed partial class RecebidoParcialTemplate
        {
            /// <summary>
            /// Creates a new tree on every call, so each templated item gets its own controls and
            /// bindings; the returned object is the root StackLayout.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Only this span is bound, so the header's fixed parts stay static while the
                // installment number follows the item, e.g. number 3 yields the translated label,
                // then " - 3".
                var numeroParcelaSpan = new Span();
                numeroParcelaSpan.SetBinding(Span.TextProperty, new Binding("NúmeroParcela"));

                var cabecalhoTexto = new FormattedString();
                cabecalhoTexto.Spans.Add(new Span { Text = Translate("PagamentoParcial") });
                cabecalhoTexto.Spans.Add(new Span { Text = " - " });
                cabecalhoTexto.Spans.Add(numeroParcelaSpan);

                var cabecalho = new Xamarin.Forms.PancakeView.PancakeView
                {
                    Style = (Style)GetResource("headerFrameStyle"),
                    Content = new Label
                    {
                        Style = (Style)GetResource("HeaderTextoStyle"),
                        FormattedText = cabecalhoTexto
                    }
                };

                // The value label sits at the end of the horizontal row and wraps long text; the
                // enum is turned into display text by the shared converter resource.
                var formaDePagamentoValor = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                formaDePagamentoValor.SetBinding(Label.TextProperty,
                    new Binding("FormaDePagamento", converter: (IValueConverter)GetResource("enumParaStringConverter")));

                var formaDePagamento = new StackLayout { Orientation = StackOrientation.Horizontal };
                formaDePagamento.Children.Add(new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = Translate("FormaDePagamento"),
                    TextColor = (Color)GetResource("CorTextoClaro")
                });
                formaDePagamento.Children.Add(formaDePagamentoValor);

                // Dates are shown as two-digit day, two-digit month and four-digit year separated
                // by slashes.
                var dataPagamentoValor = new Label();
                Grid.SetRow(dataPagamentoValor, 0);
                Grid.SetColumn(dataPagamentoValor, 1);
                dataPagamentoValor.SetBinding(Label.TextProperty, new Binding("DataRecebido", stringFormat: "{0:dd/MM/yyyy}"));

                var dataPagamentoTitulo = new Label
                {
                    Text = "Data de pagamento",
                    TextColor = (Color)GetResource("CorTextoClaro")
                };
                Grid.SetRow(dataPagamentoTitulo, 0);
                Grid.SetColumn(dataPagamentoTitulo, 0);

                // The three tables share the same column and row definition resources, so titles
                // in column 0 and values in column 1 line up across rows.
                var dataPagamento = new Grid
                {
                    ColumnDefinitions = (ColumnDefinitionCollection)GetResource("TabelaColumnDefinition"),
                    RowDefinitions = (RowDefinitionCollection)GetResource("TabelaRowDefinition")
                };
                dataPagamento.Children.Add(dataPagamentoTitulo);
                dataPagamento.Children.Add(dataPagamentoValor);

                var valorRecebidoTitulo = new Label
                {
                    Text = Translate("ValorRecebido"),
                    TextColor = (Color)GetResource("CorTextoClaro")
                };
                Grid.SetRow(valorRecebidoTitulo, 0);
                Grid.SetColumn(valorRecebidoTitulo, 0);

                var valorRecebidoValor = new Label { HorizontalTextAlignment = TextAlignment.End };
                Grid.SetRow(valorRecebidoValor, 0);
                Grid.SetColumn(valorRecebidoValor, 1);
                // The decimal amount is formatted as currency by the converter resource before
                // display.
                valorRecebidoValor.SetBinding(Label.TextProperty,
                    new Binding("ValorRecebido", converter: (IValueConverter)GetResource("decimalParaMoedaConverter")));
                valorRecebidoValor.TextColor = (Color)GetResource("CorTextoEscuro");

                var valorRecebido = new Grid
                {
                    ColumnDefinitions = (ColumnDefinitionCollection)GetResource("TabelaColumnDefinition"),
                    RowDefinitions = (RowDefinitionCollection)GetResource("TabelaRowDefinition")
                };
                valorRecebido.Children.Add(valorRecebidoTitulo);
                valorRecebido.Children.Add(valorRecebidoValor);

                var cancelarToque = new TapGestureRecognizer();
                // The command lives on the page's binding context, not on the item, so the binding
                // source is the element named "dadosRecebimentoPage" and the path steps through
                // its BindingContext.
                cancelarToque.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.InativarPagamentoParcialCommand", source: FindByName("dadosRecebimentoPage")));
                // The "." path passes the whole item in the binding context as the command
                // parameter, telling the page command which partial payment to deactivate.
                cancelarToque.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var cancelarTitulo = new Label
                {
                    Text = Translate("CancelarPagamentoParcial"),
                    TextColor = (Color)GetResource("CorTextoClaro")
                };
                Grid.SetRow(cancelarTitulo, 0);
                Grid.SetColumn(cancelarTitulo, 0);

                var cancelarIcone = new Label
                {
                    FontFamily = (string)GetResource("EldavoFontIcon"),
                    HorizontalTextAlignment = TextAlignment.End,
                    Text = "\uE824",
                    TextColor = (Color)GetResource("CorTextoEscuro"),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(cancelarIcone, 0);
                Grid.SetColumn(cancelarIcone, 1);

                var cancelar = new Grid
                {
                    ColumnDefinitions = (ColumnDefinitionCollection)GetResource("TabelaColumnDefinition"),
                    RowDefinitions = (RowDefinitionCollection)GetResource("TabelaRowDefinition")
                };
                // The tap recognizer is attached to the whole grid, so tapping either the title or
                // the icon fires the command.
                cancelar.GestureRecognizers.Add(cancelarToque);
                cancelar.Children.Add(cancelarTitulo);
                cancelar.Children.Add(cancelarIcone);

                // Children are added top to bottom in display order, 14 units apart.
                var raiz = new StackLayout { Spacing = 14 };
                raiz.Children.Add(cabecalho);
                raiz.Children.Add(formaDePagamento);
                raiz.Children.Add(dataPagamento);
                raiz.Children.Add(valorRecebido);
                raiz.Children.Add(cancelar);
                return raiz;
            }

            /// <summary>
            /// Wraps the translation markup extension so keys can be resolved from code; the result
            /// is cast to string.
            /// </summary>
            private static string Translate(string chave)
            {
                return (string)((IMarkupExtension)new TranslateExtension { Text = chave }).ProvideValue(null);
            }

            /// <summary>
            /// Returns the first match for the key; an entry in parentValues takes precedence over
            /// an application resource with the same key.
            /// </summary>
            private object GetResource(string chave)
            {
                foreach (var pai in parentValues)
                {
                    // Providers whose dictionary was never created are skipped before Resources is
                    // read, so lookup does not touch an empty dictionary.
                    if (pai is IResourcesProvider provedor
                        && provedor.IsResourcesCreated
                        && provedor.Resources.TryGetValue(chave, out var valor))
                    {
                        return valor;
                    }
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(chave, out var valorApp))
                {
                    return valorApp;
                }

                // Reaching this point means neither the parents nor the application define the
                // key, and the key becomes the exception message.
                throw new KeyNotFoundException(chave);
            }

            private object FindByName(string nome)
            {
                foreach (var pai in parentValues)
                {
                    // Only bindable objects can carry a name scope; parents without one, or whose
                    // scope lacks the name, are passed over.
                    if (pai is BindableObject bindable
                        && NameScope.GetNameScope(bindable)?.FindByName(nome) is object encontrado)
                    {
                        return encontrado;
                    }
                }

                // Null is returned rather than thrown when no scope knows the name, so callers
                // receive a null binding source.
                return null;
            }
        }
    }
}

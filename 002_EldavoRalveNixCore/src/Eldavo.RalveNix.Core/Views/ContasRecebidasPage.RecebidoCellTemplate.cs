/*
 * Builds a list cell in code for one received payment. The cell is a two-column grid. The left
 * column stacks the client name above a payment line made of the payment method and an " n/total"
 * installment label. The right column shows the received amount above the date it was received.
 * Each label binds by property path to the cell's binding context. Colors, the font and the
 * converters are read from the application's resource dictionary whenever a cell is built.
 */
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ContasRecebidasPage : ContentPage
    {
        private sealed partial class RecebidoCellTemplate
        {
            /// <summary>
            /// Returns the finished ViewCell typed as object, so the method fits a DataTemplate
            /// factory that creates one cell per list item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var celula = new ViewCell();

                var grade = new Grid
                {
                    Margin = new Thickness(16d, 15d, 16d, 9d)
                };
                // The Star column takes whatever width the Auto column leaves, so a long client
                // name is squeezed instead of pushing the amount and date off the row.
                grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var painelCliente = new StackLayout
                {
                    Spacing = 2d
                };
                Grid.SetColumn(painelCliente, 0);

                var nomeCliente = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                    TextColor = Recurso<Color>("CorTextoEscuro")
                };
                nomeCliente.SetBinding(Label.TextProperty, new Binding(nameof(RecebidoViewModel.NomeCliente)));
                painelCliente.Children.Add(nomeCliente);

                var painelPagamento = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0d
                };

                var formaDePagamento = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Recurso<Color>("CorTextoClaro"),
                    HorizontalOptions = LayoutOptions.Start
                };
                // The converter from the resources turns the payment-method enum value into
                // display text.
                formaDePagamento.SetBinding(Label.TextProperty, new Binding("FormaDePagamento",
                    converter: Recurso<IValueConverter>("enumParaStringConverter")));
                painelPagamento.Children.Add(formaDePagamento);

                var parcelas = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Recurso<Color>("CorTextoClaro"),
                    HorizontalOptions = LayoutOptions.Start
                };

                // The spans render as, for example, " 2/5" for installment 2 of 5. The leading
                // space separates this text from the payment method, because the horizontal panel
                // uses zero spacing.
                var textoParcelas = new FormattedString();
                textoParcelas.Spans.Add(new Span { Text = " " });
                var numeroParcela = new Span();
                numeroParcela.SetBinding(Span.TextProperty, new Binding("NúmeroParcela"));
                textoParcelas.Spans.Add(numeroParcela);
                textoParcelas.Spans.Add(new Span { Text = "/" });
                var totalParcelas = new Span();
                totalParcelas.SetBinding(Span.TextProperty, new Binding("TotalParcelas"));
                textoParcelas.Spans.Add(totalParcelas);
                parcelas.FormattedText = textoParcelas;

                // When TotalParcelas matches "0", the trigger hides the installment label, so the
                // row shows only the payment method instead of " 0/0".
                var semParcelas = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("TotalParcelas"),
                    Value = "0"
                };
                semParcelas.Setters.Add(new Setter
                {
                    Property = VisualElement.IsVisibleProperty,
                    Value = false
                });
                parcelas.Triggers.Add(semParcelas);
                painelPagamento.Children.Add(parcelas);

                painelCliente.Children.Add(painelPagamento);
                grade.Children.Add(painelCliente);

                var painelValor = new StackLayout
                {
                    Spacing = 2d
                };
                Grid.SetColumn(painelValor, 1);

                var valorRecebido = new Label
                {
                    FontFamily = Recurso<string>("OpenSansSemiBold"),
                    FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // The amount goes through the currency converter from the resources. Its label
                // expands toward the end so it stays right-aligned in the Auto column.
                valorRecebido.SetBinding(Label.TextProperty, new Binding("ValorTotalRecebido",
                    converter: Recurso<IValueConverter>("decimalParaMoedaConverter")));
                painelValor.Children.Add(valorRecebido);

                var dataRecebido = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    TextColor = Recurso<Color>("CorTextoClaro"),
                    HorizontalOptions = LayoutOptions.End
                };
                // The stringFormat shows the date as two-digit day, two-digit month and four-digit
                // year, separated by slashes.
                dataRecebido.SetBinding(Label.TextProperty, new Binding("DataRecebido", stringFormat: "{0:dd/MM/yyyy}"));
                painelValor.Children.Add(dataRecebido);

                grade.Children.Add(painelValor);

                celula.View = grade;
                return celula;
            }

            /// <summary>
            /// Reads the key directly from Application.Current.Resources and casts it to T. A
            /// missing key or a value of the wrong type makes cell creation throw, so every key
            /// used above must be registered in the application resources.
            /// </summary>
            private static T Recurso<T>(string chave)
            {
                return (T)Application.Current.Resources[chave];
            }
        }
    }
}

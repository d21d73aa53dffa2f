/*
 * Builds the view for each installment: a "Parcela N" heading, a grid of three rows (receipt date,
 * value and payment method), then a separator. LoadDataTemplate needs parentValues and root set
 * first. Recurso searches the Resources of parentValues before the application's. root is the page
 * whose BindingContext supplies the commands and whose handler watches the value Entry. Each value
 * is an underlined label. A tap runs a page command with the installment as parameter. The value
 * cell swaps its label for an Entry while the value is being edited.
 */
using Prism.Behaviors;
using Eldavo.RalveNix.Core.Behaviors;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ParcelamentoPage : ContentPage
    {
        private sealed class ParcelaTemplate
        {
            /// <summary>
            /// Recurso searches this array in order. If it is null, the foreach throws
            /// NullReferenceException.
            /// </summary>
            internal object[] parentValues;
            internal ParcelamentoPage root;

            internal object LoadDataTemplate()
            {
                var parcela = new StackLayout { Margin = new Thickness(16, 16, 16, 0) };

                var número = new Label { Margin = new Thickness(0, 0, 0, 10), FontFamily = (string)Recurso("OpenSansSemiBold"), FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)), TextColor = (Color)Recurso("CorTextoEscuro") };
                número.SetBinding(Label.TextProperty, new Binding("NúmeroDaParcela", stringFormat: "Parcela {0}"));
                parcela.Children.Add(número);

                var grade = new Grid { RowSpacing = 10 };
                grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                for (var i = 0; i < 3; i++)
                    grade.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                grade.Children.Add(Rótulo("Data de recebimento"), 0, 0);
                // The date is shown as day/month/year, for example 05/03/2024. Tapping it runs
                // SelecionarDataDeVencimentoCommand.
                var data = Valor(new Binding("DataRecebimento", stringFormat: "{0:dd/MM/yyyy}"), "SelecionarDataDeVencimentoCommand");
                grade.Children.Add(data, 1, 0);

                grade.Children.Add(Rótulo("Valor da parcela"), 0, 1);
                var labelValor = Valor(new Binding("Valor", converter: (IValueConverter)Recurso("decimalParaMoedaConverter")), "EditarValorDaParcelaCommand");
                // The label shows only while ValorDaParcelaEstáEmEdição is false, after passing
                // through booleanInvertidoConverter.
                labelValor.SetBinding(VisualElement.IsVisibleProperty, new Binding("ValorDaParcelaEstáEmEdição", converter: (IValueConverter)Recurso("booleanInvertidoConverter")));
                grade.Children.Add(labelValor, 1, 1);

                var entryValorParcela = new Entry { HorizontalTextAlignment = TextAlignment.End };
                // The page handler receives every property change of this Entry, text edits
                // included.
                entryValorParcela.PropertyChanged += root.HandleValorEntryPropertyChanged;
                entryValorParcela.SetBinding(Entry.TextProperty, new Binding("Valor", converter: (IValueConverter)Recurso("decimalParaStringConverter")));
                // Visibility follows the label's IsVisible through the same inverting converter,
                // so the label and the Entry swap in the cell at column 1, row 1.
                entryValorParcela.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", converter: (IValueConverter)Recurso("booleanInvertidoConverter"), source: labelValor));
                // On Unfocused, the page's RecalcularValoresDaParcelaCommand runs with the
                // installment as parameter. The command is bound through root because the
                // template's own context is the installment, not the page model.
                var recalcular = new EventToCommandBehavior { EventName = "Unfocused" };
                recalcular.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.RecalcularValoresDaParcelaCommand", source: root));
                recalcular.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                entryValorParcela.Behaviors.Add(recalcular);
                entryValorParcela.Behaviors.Add(new MáscaraNúmeroBehavior());
                grade.Children.Add(entryValorParcela, 1, 1);

                grade.Children.Add(Rótulo("Forma de pagamento"), 0, 2);
                grade.Children.Add(Valor(new Binding("FormaDePagamento", converter: (IValueConverter)Recurso("enumParaStringConverter")), "SelecionarFormaPagamentoCommand"), 1, 2);
                parcela.Children.Add(grade);

                // Negative side margins carry the separator 16 units past each side of the stack,
                // over the stack's own margin.
                parcela.Children.Add(new BoxView { Margin = new Thickness(-16, 16, -16, 0), HeightRequest = 1, BackgroundColor = (Color)Recurso("CorSeparador"), HorizontalOptions = LayoutOptions.FillAndExpand });
                return parcela;
            }

            private Label Rótulo(string texto) =>
                new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Text = texto, TextColor = (Color)Recurso("CorTextoClaro") };

            /// <summary>
            /// The text comes from the given binding, and a tap runs
            /// root.BindingContext.&lt;comando&gt; with the item as parameter. For example,
            /// "SelecionarFormaPagamentoCommand" binds to
            /// BindingContext.SelecionarFormaPagamentoCommand on root.
            /// </summary>
            private Label Valor(Binding texto, string comando)
            {
                var valor = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Recurso("CorTextoEscuro"), HorizontalTextAlignment = TextAlignment.End, TextDecorations = TextDecorations.Underline };
                valor.SetBinding(Label.TextProperty, texto);
                var toque = new TapGestureRecognizer();
                toque.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext." + comando, source: root));
                toque.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                valor.GestureRecognizers.Add(toque);
                return valor;
            }

            /// <summary>
            /// The first VisualElement in parentValues whose Resources hold the key wins. Otherwise
            /// the application dictionary is used, and its indexer throws when the key is absent.
            /// Callers cast the result, for example to Color, so a value of another type throws.
            /// </summary>
            private object Recurso(string chave)
            {
                foreach (var pai in parentValues)
                    if (pai is VisualElement elemento && elemento.Resources != null && elemento.Resources.TryGetValue(chave, out var valor))
                        return valor;
                return Application.Current.Resources[chave];
            }
        }
    }
}

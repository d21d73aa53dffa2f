/*
 * Builds the row template for a list of Venda items. Each row is a two-column grid: a left stack
 * with the sale code and product quantity, and a right stack with the total value and sale date.
 * Bindings take their values from each row's item, and colours, the font and the currency
 * converter are fetched through ObterRecurso by key.
 */
using Eldavo.RalveNix.Core.Models;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ListaVendasSimplificadasPage : ContentPage
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory runs once per row, so each cell gets its own views and bindings instead
            // of sharing one instance.
            return new DataTemplate(() =>
            {
                var grade = new Grid { Margin = new Thickness(16d, 15d, 16d, 9d) };
                // The star column takes whatever width the right column leaves, so long left text
                // cannot push the value and date off the row.
                grade.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var pilhaEsquerda = new StackLayout { Spacing = 2d };
                Grid.SetColumn(pilhaEsquerda, 0);

                var labelCodigo = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                    TextColor = (Color)ObterRecurso("CorTextoEscuro")
                };
                // Only this span is bound; the literal prefix span keeps its fixed text, so the
                // label reads as the prefix followed by the item's IdVenda.
                var spanCodigo = new Span();
                spanCodigo.SetBinding(Span.TextProperty, nameof(Venda.IdVenda));
                labelCodigo.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Cód: " },
                        spanCodigo
                    }
                };
                pilhaEsquerda.Children.Add(labelCodigo);

                var labelQuantidade = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
                };
                labelQuantidade.SetBinding(Label.TextProperty, nameof(Venda.QuantidadeProdutos));
                labelQuantidade.TextColor = (Color)ObterRecurso("CorTextoClaro");
                var spanQuantidade = new Span();
                spanQuantidade.SetBinding(Span.TextProperty, nameof(Venda.QuantidadeProdutos));
                labelQuantidade.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Qtde: " },
                        spanQuantidade
                    }
                };
                pilhaEsquerda.Children.Add(labelQuantidade);
                grade.Children.Add(pilhaEsquerda);

                var pilhaDireita = new StackLayout { Spacing = 2d, HorizontalOptions = LayoutOptions.EndAndExpand };
                Grid.SetColumn(pilhaDireita, 1);

                var labelValor = new Label
                {
                    FontFamily = (string)ObterRecurso("OpenSansSemiBold")
                };
                // The raw decimal ValorTotal passes through the converter fetched by key before it
                // is shown, so the text depends on that converter.
                labelValor.SetBinding(Label.TextProperty, new Binding(
                    nameof(Venda.ValorTotal),
                    converter: (IValueConverter)ObterRecurso("decimalParaMoedaConverter")));
                labelValor.VerticalTextAlignment = TextAlignment.Center;
                pilhaDireita.Children.Add(labelValor);

                var labelData = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
                };
                // The format prints a two-digit day, a two-digit month and a four-digit year,
                // separated by slashes.
                labelData.SetBinding(Label.TextProperty, new Binding(nameof(Venda.DataVenda), stringFormat: "{0:dd/MM/yyyy}"));
                labelData.TextColor = (Color)ObterRecurso("CorTextoClaro");
                labelData.HorizontalOptions = LayoutOptions.End;
                pilhaDireita.Children.Add(labelData);
                grade.Children.Add(pilhaDireita);

                // The grid is wrapped in a ViewCell, which is the cell type the list's item
                // template hands back.
                return new ViewCell { View = grade };
            });
        }
    }
}

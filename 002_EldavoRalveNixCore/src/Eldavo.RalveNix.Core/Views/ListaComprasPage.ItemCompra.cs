/*
 * Builds in code the row for one purchase on the shopping list page: the order number and date
 * stacked on the left, the piece count and value right-aligned on the right, all in a two-column
 * grid with a thin separator line below. Each value is bound by property name to CompraConsultora,
 * so the row fills in only once its BindingContext is such an object. Colors and the currency
 * converter are looked up by key, in the page's resources first and then in the application's.
 */
using Prism.Navigation;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ListaComprasPage : ContentPage
    {
        private View CriarItemCompra()
        {
            // One body-sized font is computed once and shared by all four labels, so the row keeps
            // a uniform text size.
            var tamanhoFonte = Device.GetNamedSize(NamedSize.Body, typeof(Label));

            var pedido = new Label
            {
                FontSize = tamanhoFonte,
                TextColor = (Color)BuscarRecurso("CorTextoEscuro"),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Nº Pedido: " },
                        CriarSpanNegrito(new Binding(nameof(CompraConsultora.NumeroNotaFiscal)))
                    }
                }
            };

            var data = new Label
            {
                FontSize = tamanhoFonte,
                TextColor = (Color)BuscarRecurso("CorTextoClaro"),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Data: " },
                        CriarSpanNegrito(new Binding(nameof(CompraConsultora.DataDaCompra), stringFormat: "{0:dd/MM/yyyy}"))
                    }
                }
            };

            var esquerda = new StackLayout
            {
                Spacing = 2,
                Children = { pedido, data }
            };
            Grid.SetColumn(esquerda, 0);

            var pecas = new Label
            {
                FontSize = tamanhoFonte,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = (Color)BuscarRecurso("CorTextoEscuro"),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Peças: " },
                        CriarSpanNegrito(new Binding(nameof(CompraConsultora.TotalItems)))
                    }
                }
            };

            var valor = new Label
            {
                FontSize = tamanhoFonte,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = (Color)BuscarRecurso("CorTextoClaro"),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Valor: " },
                        CriarSpanNegrito(new Binding(nameof(CompraConsultora.ValorTotal),
                            converter: (IValueConverter)BuscarRecurso("decimalParaMoedaConverter")))
                    }
                }
            };

            var direita = new StackLayout
            {
                Spacing = 2,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Children = { pecas, valor }
            };
            Grid.SetColumn(direita, 1);

            // The star column takes whatever width the auto column leaves, so a long value on the
            // right squeezes the left column rather than being cut off.
            var grade = new Grid
            {
                Margin = new Thickness(16, 15, 16, 9),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            grade.Children.Add(esquerda);
            grade.Children.Add(direita);

            // A one-unit-high StackLayout with a background color acts as the horizontal divider
            // between rows.
            var separador = new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = (Color)BuscarRecurso("CorSeparador")
            };

            return new StackLayout
            {
                Children = { grade, separador }
            };
        }

        /// <summary>
        /// The bold span's text comes only from the binding, so it follows changes in the bound
        /// object instead of holding fixed text.
        /// </summary>
        private static Span CriarSpanNegrito(BindingBase binding)
        {
            var span = new Span { FontAttributes = FontAttributes.Bold };
            span.SetBinding(Span.TextProperty, binding);
            return span;
        }

        private object BuscarRecurso(string chave)
        {
            // Page resources are checked first, so a page-level key overrides an application-level
            // one with the same name.
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return valor;

            // The application dictionary is indexed directly, so a key missing from both
            // dictionaries throws rather than returning null.
            return Application.Current.Resources[chave];
        }
    }
}

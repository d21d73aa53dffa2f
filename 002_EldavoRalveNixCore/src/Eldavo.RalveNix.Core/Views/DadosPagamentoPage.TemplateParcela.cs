/*
 * Builds the row view for one installment: a horizontal layout with a label reading "Parcela N/T"
 * and a hidden icon label. The number binds to the row's own binding context, while the total
 * binds through detalhesPage. Colors and the icon font come from ObterRecurso.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views {
    public partial class DadosPagamentoPage : ContentPage {
        private View CriarTemplateParcela() {
            var layout = new StackLayout {
                Orientation = StackOrientation.Horizontal
            };

            var textoParcela = new FormattedString();
            textoParcela.Spans.Add(new Span { Text = "Parcela " });

            var spanNumero = new Span();
            spanNumero.SetBinding(Span.TextProperty, new Binding("NúmeroParcela"));
            textoParcela.Spans.Add(spanNumero);

            textoParcela.Spans.Add(new Span { Text = "/" });

            var spanTotal = new Span();
            // The total is read through detalhesPage's BindingContext, not the row item, so every
            // row shows the same Recebido.TotalParcelas value.
            spanTotal.SetBinding(Span.TextProperty, new Binding("BindingContext.Recebido.TotalParcelas", source: detalhesPage));
            textoParcela.Spans.Add(spanTotal);

            var labelParcela = new Label {
                TextColor = (Color)ObterRecurso("CorTextoClaro"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FormattedText = textoParcela
            };
            layout.Children.Add(labelParcela);

            var labelIcone = new Label {
                FontFamily = (string)ObterRecurso("EldavoFontIcon"),
                FontSize = 24,
                IsVisible = false,
                Text = "\uE817",
                TextColor = (Color)ObterRecurso("CorTextoEscuro")
            };
            layout.Children.Add(labelIcone);

            return layout;
        }

        private object ObterRecurso(string chave) {
            // A page-level entry wins over an application entry with the same key.
            if (Resources != null && Resources.TryGetValue(chave, out var valor)) {
                return valor;
            }

            // This lookup is reached when the page has no dictionary or lacks the key.
            return Application.Current.Resources[chave];
        }
    }
}

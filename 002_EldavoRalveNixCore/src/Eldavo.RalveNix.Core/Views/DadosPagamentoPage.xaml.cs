/*
 * The page sets the item template of outrasParcelas to CriarItemParcela, which builds each
 * installment row in code. Each row is a "Parcela n/total" label followed by an icon label that
 * starts hidden.
 */
using Eldavo.RalveNix.Core.Models;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DadosPagamentoPage : ContentPage
    {
        public DadosPagamentoPage()
        {
            InitializeComponent();
            // This runs after InitializeComponent, which creates the XAML-named elements such as
            // outrasParcelas. The DataTemplate calls CriarItemParcela for each item.
            BindableLayout.SetItemTemplate(outrasParcelas, new DataTemplate(CriarItemParcela));
        }

        private View CriarItemParcela()
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var numeroParcela = new Span();
            numeroParcela.SetBinding(Span.TextProperty, new Binding(nameof(VendaParcela.NúmeroParcela)));

            var totalParcelas = new Span();
            // The total comes from the BindingContext of the element named detalhesPage, not from
            // the item, and that element is looked up when each row is built. For example, an item
            // with NúmeroParcela 2 and a TotalParcelas of 5 reads "Parcela 2/5".
            totalParcelas.SetBinding(Span.TextProperty,
                new Binding("BindingContext.Recebido.TotalParcelas", source: FindByName("detalhesPage")));

            var parcelaXDeY = new FormattedString();
            parcelaXDeY.Spans.Add(new Span { Text = "Parcela " });
            parcelaXDeY.Spans.Add(numeroParcela);
            parcelaXDeY.Spans.Add(new Span { Text = "/" });
            parcelaXDeY.Spans.Add(totalParcelas);

            var parcelaLabel = new Label
            {
                TextColor = (Color)ObterRecurso("CorTextoClaro"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FormattedText = parcelaXDeY
            };
            layout.Children.Add(parcelaLabel);

            var iconeLabel = new Label
            {
                FontFamily = (string)ObterRecurso("EldavoFontIcon"),
                FontSize = 24,
                IsVisible = false,
                Text = "\uE817",
                TextColor = (Color)ObterRecurso("CorTextoEscuro")
            };
            layout.Children.Add(iconeLabel);

            return layout;
        }

        /// <summary>
        /// Page resources are checked first. Otherwise the application dictionary's indexer is
        /// used, and it throws KeyNotFoundException for an absent key.
        /// </summary>
        private object ObterRecurso(string chave)
        {
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
            {
                return valor;
            }

            return Application.Current.Resources[chave];
        }
    }
}

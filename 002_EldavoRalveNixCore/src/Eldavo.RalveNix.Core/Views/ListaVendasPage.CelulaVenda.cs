/*
 * Builds, in code, the row cell that this page's sales list shows for each sale, taking colours,
 * fonts and converters from resources looked up first on the page and then on the application.
 * CriarCelulaVenda creates fresh controls on each call, so no control is shared between rows. Its
 * bindings name no source and resolve against whatever BindingContext the cell receives, by the
 * Venda property names. Each value ObterRecurso returns is cast directly to the type the target
 * property needs.
 */
using Prism.Navigation;
using Eldavo.RalveNix.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ListaVendasPage : ContentPage
    {
        /// <summary>
        /// Page resources win over application resources with the same key. A key absent from both
        /// is not handled here, and the caller's cast fails if the stored value has another type.
        /// </summary>
        private object ObterRecurso(string chave)
        {
            // Resources is checked for null before TryGetValue, so a page without its own
            // dictionary goes straight to the application one.
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return valor;
            return Application.Current.Resources[chave];
        }

        /// <summary>
        /// Returns the cell fully assembled: a grid whose left stack holds client name, code and
        /// quantity and whose right stack holds total, date and the cancelled marker.
        /// </summary>
        private ViewCell CriarCelulaVenda()
        {
            var colunaDados = new ColumnDefinition();
            var colunaValores = new ColumnDefinition();
            var lblNomeCliente = new Label();
            var spnCodigoRotulo = new Span();
            var spnCodigo = new Span();
            var fmtCodigo = new FormattedString();
            var lblCodigo = new Label();
            var spnQuantidadeRotulo = new Span();
            var spnQuantidade = new Span();
            var fmtQuantidade = new FormattedString();
            var lblQuantidade = new Label();
            var stpDados = new StackLayout();
            var lblValorTotal = new Label();
            var lblDataVenda = new Label();
            var lblCancelada = new Label();
            var stpValores = new StackLayout();
            var grdVenda = new Grid();
            var vwlVenda = new ViewCell();
            grdVenda.Margin = new Thickness(16, 15, 16, 9);
            // The star column takes whatever width the auto column leaves after measuring the
            // values stack, so the data stack is the one that narrows on small screens.
            colunaDados.Width = new GridLength(1, GridUnitType.Star);
            grdVenda.ColumnDefinitions.Add(colunaDados);
            colunaValores.Width = GridLength.Auto;
            grdVenda.ColumnDefinitions.Add(colunaValores);
            Grid.SetColumn(stpDados, 0);
            stpDados.Spacing = 2D;
            lblNomeCliente.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label));
            lblNomeCliente.SetBinding(Label.TextProperty, new Binding(nameof(Venda.NomeCliente)));
            lblNomeCliente.TextColor = (Color)ObterRecurso("CorTextoEscuro");
            stpDados.Children.Add(lblNomeCliente);
            lblCodigo.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            lblCodigo.TextColor = (Color)ObterRecurso("CorTextoEscuro");
            // The fixed label and the bound code are separate spans of one FormattedText, so only
            // the second span changes from row to row.
            spnCodigoRotulo.Text = "Cód: ";
            fmtCodigo.Spans.Add(spnCodigoRotulo);
            spnCodigo.SetBinding(Span.TextProperty, new Binding(nameof(Venda.IdVenda)));
            fmtCodigo.Spans.Add(spnCodigo);
            lblCodigo.FormattedText = fmtCodigo;
            stpDados.Children.Add(lblCodigo);
            lblQuantidade.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            lblQuantidade.SetBinding(Label.TextProperty, new Binding(nameof(Venda.QuantidadeProdutos)));
            lblQuantidade.TextColor = (Color)ObterRecurso("CorTextoClaro");
            spnQuantidadeRotulo.Text = "Qtde: ";
            fmtQuantidade.Spans.Add(spnQuantidadeRotulo);
            spnQuantidade.SetBinding(Span.TextProperty, new Binding(nameof(Venda.QuantidadeProdutos)));
            fmtQuantidade.Spans.Add(spnQuantidade);
            lblQuantidade.FormattedText = fmtQuantidade;
            stpDados.Children.Add(lblQuantidade);
            grdVenda.Children.Add(stpDados);
            Grid.SetColumn(stpValores, 1);
            stpValores.Spacing = 2D;
            stpValores.HorizontalOptions = LayoutOptions.EndAndExpand;
            lblValorTotal.FontFamily = (string)ObterRecurso("OpenSansSemiBold");
            // ValorTotal is shown through the converter stored under decimalParaMoedaConverter;
            // creating the cell throws if that resource is not an IValueConverter.
            lblValorTotal.SetBinding(Label.TextProperty, new Binding(nameof(Venda.ValorTotal), converter: (IValueConverter)ObterRecurso("decimalParaMoedaConverter")));
            lblValorTotal.VerticalTextAlignment = TextAlignment.Center;
            stpValores.Children.Add(lblValorTotal);
            lblDataVenda.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            // The format string renders DataVenda as a two-digit day, two-digit month and
            // four-digit year separated by slashes.
            lblDataVenda.SetBinding(Label.TextProperty, new Binding(nameof(Venda.DataVenda), stringFormat: "{0:dd/MM/yyyy}"));
            lblDataVenda.TextColor = (Color)ObterRecurso("CorTextoClaro");
            lblDataVenda.HorizontalOptions = LayoutOptions.End;
            stpValores.Children.Add(lblDataVenda);
            lblCancelada.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            lblCancelada.Text = "Cancelada";
            // IsVisible follows Ativo through the converter stored under
            // booleanInvertidoConverter; the Cancelada text itself is fixed and never bound.
            lblCancelada.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(Venda.Ativo), converter: (IValueConverter)ObterRecurso("booleanInvertidoConverter")));
            lblCancelada.FontFamily = (string)ObterRecurso("OpenSansSemiBold");
            lblCancelada.TextColor = (Color)ObterRecurso("CorTextoBotãoToastTentarNovamente");
            lblCancelada.HorizontalOptions = LayoutOptions.End;
            stpValores.Children.Add(lblCancelada);
            grdVenda.Children.Add(stpValores);
            // The grid becomes the cell's only view, and the column indexes set earlier place the
            // two stacks side by side within it.
            vwlVenda.View = grdVenda;
            return vwlVenda;
        }
    }
}

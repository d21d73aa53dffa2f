/*
 * Builds, in code, the view for one partial-payment entry. It has a header reading "Pagamento
 * parcial - " followed by the bound PosiçãoRecebido, a row with the translated payment-method
 * caption and the converted FormaDePagamento, and two two-column grids for the payment date and
 * the amount received. Every style, color, converter and grid definition comes from ObterRecurso.
 * That method checks parentValues first and then application resources. The bindings name no
 * source, so they resolve against whatever BindingContext the returned StackLayout receives.
 */
using System.Collections.Generic;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace Eldavo.RalveNix.Core.Views
{
  public partial class DadosPagamentoPage : ContentPage
  {
    private sealed partial class ParcelaTemplate
    {
      internal object LoadDataTemplate()
      {
        StackLayout local1 = new StackLayout();
        local1.Spacing = 14d;

        PancakeView local3 = new PancakeView();
        local3.Style = (Style) this.ObterRecurso("headerFrameStyle");

        Label local4 = new Label();
        local4.Style = (Style) this.ObterRecurso("HeaderTextoStyle");

        FormattedString formattedString = new FormattedString();
        Span span1 = new Span();
        span1.Text = "Pagamento parcial - ";
        formattedString.Spans.Add(span1);
        Span span2 = new Span();
        // Only this span is bound, so the header's fixed prefix stays while the position text
        // follows the context.
        span2.SetBinding(Span.TextProperty, new Binding("PosiçãoRecebido"));
        formattedString.Spans.Add(span2);
        local4.FormattedText = formattedString;
        local3.Content = local4;
        local1.Children.Add(local3);

        StackLayout local5 = new StackLayout();
        local5.Orientation = StackOrientation.Horizontal;
        Label local6 = new Label();
        // The translate extension is called directly with a null service provider, and its result
        // is cast to string.
        local6.Text = (string) new TranslateExtension() { Text = "FormaDePagamento" }.ProvideValue(null);
        local6.TextColor = (Color) this.ObterRecurso("CorTextoClaro");
        local6.HorizontalOptions = LayoutOptions.Start;
        local6.LineBreakMode = LineBreakMode.WordWrap;
        local5.Children.Add(local6);
        Label local7 = new Label();
        local7.HorizontalOptions = LayoutOptions.EndAndExpand;
        local7.HorizontalTextAlignment = TextAlignment.End;
        // The enum value becomes display text through the shared converter resource. If that
        // resource is absent, ObterRecurso throws before the row is finished.
        local7.SetBinding(Label.TextProperty, new Binding("FormaDePagamento", converter: (IValueConverter) this.ObterRecurso("enumParaStringConverter")));
        local5.Children.Add(local7);
        local1.Children.Add(local5);

        Grid gridData = new Grid();
        // ObterRecurso returns the dictionary's stored objects, so these same definition
        // collections are also assigned to gridValor below.
        gridData.ColumnDefinitions = (ColumnDefinitionCollection) this.ObterRecurso("TabelaColumnDefinition");
        gridData.RowDefinitions = (RowDefinitionCollection) this.ObterRecurso("TabelaRowDefinition");
        Label tituloData = new Label();
        Grid.SetRow(tituloData, 0);
        Grid.SetColumn(tituloData, 0);
        tituloData.Text = "Data de pagamento";
        tituloData.TextColor = (Color) this.ObterRecurso("CorTextoClaro");
        gridData.Children.Add(tituloData);
        Label valorData = new Label();
        Grid.SetRow(valorData, 0);
        Grid.SetColumn(valorData, 1);
        // The pattern prints a two-digit day and month and a four-digit year, separated by
        // slashes.
        valorData.SetBinding(Label.TextProperty, new Binding("DataRecebido", stringFormat: "{0:dd/MM/yyyy}"));
        gridData.Children.Add(valorData);
        local1.Children.Add(gridData);

        Grid gridValor = new Grid();
        gridValor.ColumnDefinitions = (ColumnDefinitionCollection) this.ObterRecurso("TabelaColumnDefinition");
        gridValor.RowDefinitions = (RowDefinitionCollection) this.ObterRecurso("TabelaRowDefinition");
        Label tituloValor = new Label();
        Grid.SetRow(tituloValor, 0);
        Grid.SetColumn(tituloValor, 0);
        tituloValor.Text = "Valor recebido";
        tituloValor.TextColor = (Color) this.ObterRecurso("CorTextoClaro");
        gridValor.Children.Add(tituloValor);
        Label valorRecebido = new Label();
        Grid.SetRow(valorRecebido, 0);
        Grid.SetColumn(valorRecebido, 1);
        valorRecebido.HorizontalTextAlignment = TextAlignment.End;
        // The amount goes through the currency converter resource and is right-aligned in column
        // 1, opposite its caption.
        valorRecebido.SetBinding(Label.TextProperty, new Binding("ValorRecebido", converter: (IValueConverter) this.ObterRecurso("decimalParaMoedaConverter")));
        valorRecebido.TextColor = (Color) this.ObterRecurso("CorTextoEscuro");
        gridValor.Children.Add(valorRecebido);
        local1.Children.Add(gridValor);

        return local1;
      }

      /// <summary>
      /// The first match wins, in the order parentValues yields its entries. A key defined on a
      /// parent element therefore shadows an application-level key with the same name.
      /// </summary>
      private object ObterRecurso(string chave)
      {
        if (this.parentValues != null)
        {
          foreach (object pai in this.parentValues)
          {
            // Entries that are not VisualElements, or that have no resources, are skipped.
            if (pai is VisualElement elemento && elemento.Resources != null && elemento.Resources.TryGetValue(chave, out object valor))
              return valor;
          }
        }
        if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(chave, out object recursoGlobal))
          return recursoGlobal;
        // A missing key throws instead of returning null, so the casts at each call site never
        // receive null from here.
        throw new KeyNotFoundException("StaticResource not found for key " + chave);
      }
    }
  }
}

/*
 * A single row of a detail table, with the field name on the left in a star-width column and the
 * value right-aligned in an auto-width column. Both labels are bound to this view's own bindable
 * properties.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles.TabelaDetalhes
{
    public class CampoTexto : ContentView
    {
        public static readonly BindableProperty NomeCampoProperty = BindableProperty.Create(nameof(NomeCampo), typeof(string), typeof(CampoTexto));
        public static readonly BindableProperty ValorCampoProperty = BindableProperty.Create(nameof(ValorCampo), typeof(string), typeof(CampoTexto));

        public string NomeCampo
        {
            get => (string)GetValue(NomeCampoProperty);
            set => SetValue(NomeCampoProperty, value);
        }

        public string ValorCampo
        {
            get => (string)GetValue(ValorCampoProperty);
            set => SetValue(ValorCampoProperty, value);
        }

        public CampoTexto()
        {
            var nome = new Label();
            // With source: this, the label follows the control's own property rather than the
            // inherited BindingContext. Outer bindings set on NomeCampo therefore reach the label.
            nome.SetBinding(Label.TextProperty, new Binding(nameof(NomeCampo), source: this));
            var valor = new Label { HorizontalTextAlignment = TextAlignment.End };
            valor.SetBinding(Label.TextProperty, new Binding(nameof(ValorCampo), source: this));
            // The star column takes whatever width is left after the auto column has been sized to
            // the value text.
            var grade = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } } };
            grade.Children.Add(nome, 0, 0);
            grade.Children.Add(valor, 1, 0);
            Content = grade;
        }
    }
}

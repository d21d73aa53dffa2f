/*
 * Builds a Xamarin.Forms page whose alert icon and switch bind to properties of its binding
 * context, and whose partial-receipts list builds each item from a template that holds a reference
 * to the page.
 */
#pragma warning disable CS0108
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    /// <summary>
    /// Página com os dados de recebimento de um recebível.
    /// </summary>
    public partial class DadosRecebimentoPage : ContentPage
    {
        /// <summary>
        /// Construtor.
        /// </summary>
        public DadosRecebimentoPage()
        {
            InitializeComponent();
            // The bindings need the named controls, which exist only after InitializeComponent.
            AplicarVínculos();
            // Each item gets a new template instance whose parentValues holds this page.
            BindableLayout.SetItemTemplate(listaRecebidosParciais, new DataTemplate(() => new RecebidoParcialTemplate { parentValues = new object[] { this } }.LoadDataTemplate()));
        }

        private sealed partial class RecebidoParcialTemplate
        {
            internal object[] parentValues;
        }

        private void AplicarVínculos()
        {
            íconeAlertaModificação.SetBinding(VisualElement.IsVisibleProperty, "ApresentarÍconeAlertaModificação", BindingMode.OneWay);
            // TwoWay, so toggling the switch writes back to Recebível.ForçarBaixaTotal.
            SwitchForcaBaixa.SetBinding(Switch.IsToggledProperty, "Recebível.ForçarBaixaTotal", BindingMode.TwoWay);
        }
    }
}
#pragma warning restore CS0108

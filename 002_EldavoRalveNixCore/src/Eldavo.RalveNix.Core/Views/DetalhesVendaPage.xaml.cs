/*
 * Code-behind for a sale-details page that builds its product and instalment row templates in
 * code, plays a toast whenever an ExibirToastEvent is published, and renders the expanding layout
 * to an image on tap. The toast subscription made in the constructor is dropped in OnDisappearing
 * and renewed in OnAppearing only when the token was cleared, so each visit holds one
 * subscription.
 */
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesVendaPage : ContentPage
    {
        private readonly IEventAggregator _eventAggregator;
        private SubscriptionToken _subscriptionToken = null;

        public DetalhesVendaPage(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            ConfigurarTemplates();
            _eventAggregator = eventAggregator;
            // The true argument keeps a strong reference to the handler, so the page stays
            // subscribed until Unsubscribe is called with this token.
            _subscriptionToken = _eventAggregator.GetEvent<ExibirToastEvent>().Subscribe(async () => await Mostrar(), true);
        }

        // The product and instalment rows are built in C# (ProdutoDaVendaTemplate, CriarTemplateParcela).
        private void ConfigurarTemplates()
        {
            BindableLayout.SetItemTemplate(listaProdutos, new DataTemplate(() =>
            {
                GarantirConversorDeImagem();
                return new ProdutoDaVendaTemplate { parentValues = new object[] { this } }.LoadDataTemplate();
            }));
            BindableLayout.SetItemTemplate(listaParcelas, CriarTemplateParcela());
        }

        // The product photo converter needs the image service: made from the container the first time a row is built.
        private void GarantirConversorDeImagem()
        {
            // Both page and application resources are checked, so a converter defined at either
            // level is kept; the check runs for every row but the add happens once.
            if (!Resources.ContainsKey("produtoParaImagemUrlConverter") && !(Application.Current?.Resources.ContainsKey("produtoParaImagemUrlConverter") ?? false))
                Resources.Add("produtoParaImagemUrlConverter", new Eldavo.RalveNix.Core.Converters.VendaProdutoParaImagemUrlConverter(
                    Prism.DryIoc.PrismContainerExtension.Current.Resolve<Eldavo.RalveNix.Core.Utils.IGeradorDeImagensDoProduto>()));
        }

        private sealed partial class ProdutoDaVendaTemplate
        {
            internal object[] parentValues;
        }

        protected override void OnAppearing()
        {
            // Attached here and detached in OnDisappearing so repeated visits never stack
            // handlers.
            gesture.Tapped += OnVendaTapped;
            if (_subscriptionToken == null)
                _subscriptionToken = _eventAggregator.GetEvent<ExibirToastEvent>().Subscribe(async () => await Mostrar(), true);
        }

        protected override void OnDisappearing()
        {
            gesture.Tapped -= OnVendaTapped;
            _eventAggregator.GetEvent<ExibirToastEvent>().Unsubscribe(_subscriptionToken);
            // Clearing the token is what lets OnAppearing subscribe again on the next visit.
            _subscriptionToken = null;
        }

        private void OnVendaTapped(object sender, EventArgs e)
        {
            try
            {
                expLayout.GerarImagem();
            }
            catch (Exception ex)
            {
                // Image generation failures are reported rather than escaping the tap event
                // handler.
                var appCenterLogger = PrismContainerExtension.Current.Resolve<EldavoAppCenterLogger>();
                appCenterLogger.Report(ex, null);
            }
        }

        private async Task Mostrar() => await toastView.Mostrar();

    }
}

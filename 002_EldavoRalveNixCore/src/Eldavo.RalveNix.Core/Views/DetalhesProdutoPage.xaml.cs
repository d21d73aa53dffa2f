/*
 * Product detail page that builds its list and carousel item templates in code and shows a toast
 * whenever an ExibirToastEvent is published while the page is on screen. The constructor stores
 * the event aggregator, loads the XAML and then wires the templates. OnAppearing subscribes and
 * keeps the token in a field, and OnDisappearing uses that token to unsubscribe.
 */
using Prism.Events;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.PubSubEvents;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesProdutoPage : ContentPage
    {

        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Overwritten on each appearance, so it always holds the subscription from the latest
        /// OnAppearing.
        /// </summary>
        private SubscriptionToken _subscriptionToken;
        public DetalhesProdutoPage(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            InitializeComponent();
            // Must follow InitializeComponent, because the named lists and carousels only exist
            // once the XAML is loaded.
            ConfigurarTemplates();
        }

        // The rows and cards are built in C#: photos (ImagemDoProdutoTemplate), sizes (CriarTemplateSubproduto), bought together
        // (PrimeiraImagemProdutoTemplate), other colours, similar and
        // related sets (SegundaImagemProdutoTemplate), bought also (CompradoTambémTemplate).
        private void ConfigurarTemplates()
        {
            // One array instance is shared by every template as its parent values, each holding
            // this page.
            var pais = new object[] { this };
            carouselImagens.ItemTemplate = new DataTemplate(() => new ImagemDoProdutoTemplate { parentValues = pais }.LoadDataTemplate());
            BindableLayout.SetItemTemplate(listaSubprodutos, new DataTemplate(CriarTemplateSubproduto));
            BindableLayout.SetItemTemplate(listaCompradoJunto, new DataTemplate(() => new PrimeiraImagemProdutoTemplate { parentValues = pais, root = this }.LoadDataTemplate()));
            // This one DataTemplate serves three lists, and its factory builds a fresh template
            // object for each item.
            var outroProduto = new DataTemplate(() => new SegundaImagemProdutoTemplate { parentValues = pais, root = this }.LoadDataTemplate());
            BindableLayout.SetItemTemplate(listaCores, outroProduto);
            BindableLayout.SetItemTemplate(listaSimilares, outroProduto);
            BindableLayout.SetItemTemplate(listaConjuntos, outroProduto);
            carouselCard.ItemTemplate = new DataTemplate(() => new CompradoTambémTemplate { parentValues = pais }.LoadDataTemplate());
        }

        private sealed partial class ImagemDoProdutoTemplate { internal object[] parentValues; }
        private sealed partial class CompradoTambémTemplate { internal object[] parentValues; }
        private sealed partial class PrimeiraImagemProdutoTemplate { internal object[] parentValues; internal DetalhesProdutoPage root; }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The async lambda runs as a fire-and-forget Action, so Prism does not await the
            // toast.
            _subscriptionToken = _eventAggregator.GetEvent<ExibirToastEvent>().Subscribe(async () => await Mostrar(), false);
        }
        private async Task Mostrar() => await toastView.Mostrar();
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Without this, a page that is not visible would keep reacting to toast events.
            _eventAggregator.GetEvent<ExibirToastEvent>().Unsubscribe(_subscriptionToken);
        }
    }
}

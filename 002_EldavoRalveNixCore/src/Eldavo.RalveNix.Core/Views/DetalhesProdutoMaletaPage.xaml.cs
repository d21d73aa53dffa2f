/*
 * Shows an image carousel and an item list whose templates are set in code, and shows a toast each
 * time ExibirToastEvent is published while the page is visible. The subscription is made in
 * OnAppearing and removed in OnDisappearing through the stored token.
 */
using Prism.Events;
using Eldavo.RalveNix.Core.PubSubEvents;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalhesProdutoMaletaPage : ContentPage
    {
        private readonly IEventAggregator _eventAggregator;
        private SubscriptionToken _subscriptionToken;
        public DetalhesProdutoMaletaPage(IEventAggregator eventAggregator)
        {            
            _eventAggregator = eventAggregator;            
            InitializeComponent();
            // Must run after InitializeComponent, which assigns carouselImagens and
            // listaItensMaleta.
            ConfigurarTemplates();
        }

        // The photo and size rows are built in C# (CriarTemplateImagem, ItemMaletaDataTemplate).
        private void ConfigurarTemplates()
        {
            carouselImagens.ItemTemplate = CriarTemplateImagem();
            // Each row template receives this page as its only parent value.
            BindableLayout.SetItemTemplate(listaItensMaleta, new DataTemplate(() => new ItemMaletaDataTemplate { parentValues = new object[] { this } }.LoadDataTemplate()));
        }

        private sealed partial class ItemMaletaDataTemplate
        {
            internal object[] parentValues;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _subscriptionToken = _eventAggregator.GetEvent<ExibirToastEvent>().Subscribe(async () => await Mostrar());

        }

        private async Task Mostrar()
        {
            await toastView.Mostrar();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removing the subscription here keeps a reappearing page from adding a second
            // handler.
            _eventAggregator.GetEvent<ExibirToastEvent>().Unsubscribe(_subscriptionToken);
        }

       
    }
}

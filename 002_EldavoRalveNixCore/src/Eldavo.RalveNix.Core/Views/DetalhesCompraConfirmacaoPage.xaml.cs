/*
 * Shows the page's toast whenever an ExibirToastEvent is published through the injected event
 * aggregator, but only while the page is on screen. OnAppearing subscribes and OnDisappearing
 * unsubscribes, and both use the shared token field, so appearing again does not add a second
 * handler.
 */
using Prism.Behaviors;
using Prism.Events;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.PubSubEvents;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalhesCompraConfirmacaoPage : ContentPage
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// A null value means no handler is registered; OnAppearing checks it before subscribing.
        /// </summary>
        public SubscriptionToken _toastSubscriptionToken;
        private SubscriptionToken _pageAppearingToken;
        public DetalhesCompraConfirmacaoPage(IEventAggregator eventAggregator)
        {

            InitializeComponent();
            _eventAggregator = eventAggregator;
        }
        protected override async void OnAppearing()
        {

            base.OnAppearing();

            if(_toastSubscriptionToken == null)
            {
                // Passing false has Prism keep only a weak reference to the handler, so the
                // aggregator alone does not keep the page alive.
                _toastSubscriptionToken = _eventAggregator.GetEvent<ExibirToastEvent>().Subscribe(async () =>
                {
                    await Mostrar();
                }, false);
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if(_toastSubscriptionToken != null)
            {
                _eventAggregator.GetEvent<ExibirToastEvent>().Unsubscribe(_toastSubscriptionToken);
                // Clearing the token lets the next OnAppearing subscribe again.
                _toastSubscriptionToken = null;
            }
            if(_pageAppearingToken != null)
            {
                _eventAggregator.GetEvent<ExibirToastEvent>().Unsubscribe(_pageAppearingToken);
            }
        }

        private async Task Mostrar()
        {
            // toastView is the element of that name declared in the page's XAML.
            await toastView.Mostrar();
        }
    }
}

/*
 * Moves keyboard focus on this page in two cases: when a due-date selection event is published,
 * and when a value entry becomes visible. The page listens for the event only while it is on
 * screen, subscribing when it appears and unsubscribing when it disappears.
 */
using System.ComponentModel;
using Prism.Events;
using Eldavo.RalveNix.Core.PubSubEvents;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParcelamentoPage : ContentPage
    {
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// This is non-null only while a subscription is active.
        /// </summary>
        private SubscriptionToken _dataVencimentoSubscriptionToken;

        public ParcelamentoPage(IEventAggregator eventAggregator)
        {
            InitializeComponent();

            _eventAggregator = eventAggregator;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This check stops a second subscription if the page appears again before it
            // disappears.
            if (_dataVencimentoSubscriptionToken == null)
            {
                _dataVencimentoSubscriptionToken = _eventAggregator.GetEvent<SelecionarDataDeVencimentoEvent>()
                    .Subscribe(FocarDatePickerVencimento);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_dataVencimentoSubscriptionToken != null)
            {
                _eventAggregator.GetEvent<SelecionarDataDeVencimentoEvent>()
                    .Unsubscribe(_dataVencimentoSubscriptionToken);

                // Clearing the token lets the next appearance subscribe again.
                _dataVencimentoSubscriptionToken = null;
            }
        }

        private void FocarDatePickerVencimento()
        {
            datePickerDataVencimento.Focus();
        }

        private void HandleValorEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var entry = sender as Entry;

            // Focus moves only when the IsVisible property has changed and is now true. Other
            // property changes are ignored.
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
            {
                if (entry.IsVisible)
                {
                    entry.Focus();
                }
            }
        }
    }
}

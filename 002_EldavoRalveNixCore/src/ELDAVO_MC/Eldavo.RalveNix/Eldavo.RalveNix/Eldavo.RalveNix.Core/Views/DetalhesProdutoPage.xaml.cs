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
        private SubscriptionToken _subscriptionToken;
        public DetalhesProdutoPage(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            InitializeComponent();

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _subscriptionToken = _eventAggregator.GetEvent<ExibirToastEvent>().Subscribe(async () => await Mostrar(), false);
        }
        private async Task Mostrar() => await toastView.Mostrar();
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _eventAggregator.GetEvent<ExibirToastEvent>().Unsubscribe(_subscriptionToken);
        }
    }
}

/*
 * Code-behind for a purchase-details page whose list supports multi-selection, a select-all
 * checkbox and a toast view. On appearing it clears the selection and subscribes to two Prism
 * aggregator events, one that clears the selection again and one that shows the toast. On
 * disappearing the toast subscription is released and its token reset, so the next appearance
 * subscribes afresh. Selection changes drop items that cannot be chosen.
 */
using Prism.Events;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalhesCompraPage : ContentPage
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// A null token means no toast handler is registered, and OnAppearing tests it so repeated
        /// appearances do not stack handlers.
        /// </summary>
        public SubscriptionToken _toastSubscriptionToken;
        private SubscriptionToken _pageAppearingToken;

        public DetalhesCompraPage(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            // Item views are built in code by CriarItemCompra rather than declared in XAML.
            detalheCompra.ItemTemplate = new DataTemplate(CriarItemCompra);
            _eventAggregator = eventAggregator;
        }


        protected async override void OnAppearing()
        {
            base.OnAppearing();

            await LimparDetalhesCompras();

            if (_pageAppearingToken == null)
            {
                _pageAppearingToken = _eventAggregator.GetEvent<OnAppearingEvent>().Subscribe(async () =>
                {
                    await LimparDetalhesCompras();
                });
            }

            if (_toastSubscriptionToken == null)
            {
                _toastSubscriptionToken = _eventAggregator.GetEvent<ExibirToastEvent>().Subscribe(async () =>
                {
                    await Mostrar();
                });
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_toastSubscriptionToken != null)
            {
                _eventAggregator.GetEvent<ExibirToastEvent>().Unsubscribe(_toastSubscriptionToken);
                _toastSubscriptionToken = null;
            }

            if (_pageAppearingToken != null)
                _eventAggregator.GetEvent<ExibirToastEvent>().Unsubscribe(_pageAppearingToken);

        }

        private void checkTodos_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Select-all replaces the selection with a new collection holding every item of
            // ItemsSource.
            if (e.Value)
                detalheCompra.SelectedItems = new ObservableCollection<object>((IEnumerable<object>)detalheCompra.ItemsSource);
            else
                detalheCompra.SelectedItems.Clear();
        }


        private void detalheCompra_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every newly selected item is checked, and one that is not selectable or whose
            // movement was already sent is removed from the selection.
            foreach (var item in e.CurrentSelection)
            {
                var compraItem = item as CompraItemConsultoraViewModel;

                if (compraItem.Selecionavel == false)
                    detalheCompra.SelectedItems.Remove(item);

                if (compraItem.MovimentacaoEnviada == true)
                    detalheCompra.SelectedItems.Remove(item);
            }
        }

        private async Task Mostrar()
        {
            await toastView.Mostrar();
        }

        private async Task LimparDetalhesCompras()
        {
            detalheCompra.SelectedItems.Clear();
        }
    }
}

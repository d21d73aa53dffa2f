/*
 * A page that puts the cursor in its search field each time it appears and, through Prism's event
 * aggregator, switches the underline on its add-products button whenever an AlterarSublinhadoEvent
 * is published. The subscription is made on the first appearance and its token is kept, so later
 * appearances reuse it. The page also exposes two commands and two integer settings as bindable
 * properties that XAML or a parent can bind.
 */
using System;
using System.Windows.Input;
using Prism.Events;
using Eldavo.RalveNix.Core.PubSubEvents;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
    public partial class BuscaProdutosParaMaletaComponente : ContentPage
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Stays null until the first OnAppearing; once set, it marks that the handler is already
        /// registered.
        /// </summary>
        private SubscriptionToken _alterarSublinhadoSubscriptionToken;

        public BuscaProdutosParaMaletaComponente(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            _eventAggregator = eventAggregator;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just the first, so the search field regains focus each
            // time the page is shown again.
            campoBusca?.Focus();

            // OnAppearing fires on each navigation back to the page, so without this check every
            // appearance would add another subscription and the handler would run several times
            // per event.
            if (_alterarSublinhadoSubscriptionToken == null)
            {
                _alterarSublinhadoSubscriptionToken = _eventAggregator.GetEvent<AlterarSublinhadoEvent>()
                    .Subscribe(HandleEventoAlterarSublinhado);
            }
        }

        private void HandleEventoAlterarSublinhado(bool manterSublinhado)
        {
            // For example, a payload of true gives Underline and false gives None, replacing
            // whatever decoration the button had.
            var decorator = manterSublinhado ? TextDecorations.Underline : TextDecorations.None;
            botãoAdicionarProdutos.TextDecorations = decorator;
        }

        // SelectionChangedCommand
        public static readonly BindableProperty SelectionChangedCommandProperty =
            BindableProperty.Create(
                nameof(SelectionChangedCommand),
                typeof(ICommand),
                typeof(ListaDeProdutosControle));

        public Command SelectionChangedCommand
        {
            // Uses "as", so a bound ICommand that is not a Command instance reads back as null.
            get { return GetValue(SelectionChangedCommandProperty) as Command; }
            set
            {
                // Skips the store and the change notification when the same command is assigned
                // again.
                if (Equals(SelectionChangedCommand, value))
                    return;
                SetValue(SelectionChangedCommandProperty, value);
                OnPropertyChanged(nameof(SelectionChangedCommand));
            }
        }

        // RemainingItemsThresholdReachedCommand
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty =
            BindableProperty.Create(
                nameof(RemainingItemsThresholdReachedCommand),
                typeof(ICommand),
                typeof(ListaDeProdutosControle));

        public Command RemainingItemsThresholdReachedCommand
        {
            get { return GetValue(RemainingItemsThresholdReachedCommandProperty) as Command; }
            set
            {
                if (Equals(RemainingItemsThresholdReachedCommand, value))
                    return;
                SetValue(RemainingItemsThresholdReachedCommandProperty, value);
                OnPropertyChanged(nameof(RemainingItemsThresholdReachedCommand));
            }
        }

        // ItensRestantesScroll
        public static readonly BindableProperty ItensRestantesScrollProperty =
            BindableProperty.Create(
                nameof(ItensRestantesScroll),
                typeof(int),
                typeof(ListaDeProdutosControle),
                6);

        public int ItensRestantesScroll
        {
            // The cast cannot fail on an unset value, because the property is registered with an
            // int default of 6.
            get { return (int) GetValue(ItensRestantesScrollProperty); }
            set
            {
                if (ItensRestantesScroll == value)
                    return;
                SetValue(ItensRestantesScrollProperty, value);
                OnPropertyChanged(nameof(ItensRestantesScroll));
            }
        }

        // ColunasLayout
        public static readonly BindableProperty ColunasLayoutProperty =
            BindableProperty.Create(
                nameof(ColunasLayout),
                typeof(int),
                typeof(ListaDeProdutosControle),
                2);

        public int ColunasLayout
        {
            // Unset, this reads the registered default of 2.
            get { return (int) GetValue(ColunasLayoutProperty); }
            set
            {
                if (ColunasLayout == value)
                    return;
                SetValue(ColunasLayoutProperty, value);
                OnPropertyChanged(nameof(ColunasLayout));
            }
        }
    }
}

/*
 * View model for a page that edits the installments of the stored cart. Initialize loads the cart
 * from the repository, and the commands bound to each installment either toggle its amount-editing
 * flag, recalculate the installments from the next number onward, publish a due-date event, or
 * open a radio-button popup to choose the payment method. ÚltimaParcelaSelecionada is the state
 * shared across a popup round trip: it is set before the popup opens, and OnNavigatedTo writes the
 * chosen payment method back into it when the page is shown again. Leaving the page saves the
 * cart, except when the navigation carries the popup's option list.
 */
using AutoMapper;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Factories.Opções;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ParcelamentoPageViewModel : BindableBase, INavigatedAware, IInitialize
    {
        private readonly INavigationService _navigationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMapper _mapper;
        private readonly ICarrinhoRepositório _carrinhoRepositório;
        /// <summary>
        /// Starts null and is filled by Initialize, so code that runs before Initialize sees no
        /// cart.
        /// </summary>
        private CarrinhoViewModel _carrinho;
        /// <summary>
        /// Installment that the next popup result or date event applies to. It is replaced each
        /// time a payment-method or due-date command runs.
        /// </summary>
        private ParcelamentoViewModel _ultimaParcelaSeleciona;
        /// <summary>
        /// Controller built by the factory for payment methods. It supplies the popup's options and
        /// reads back the selection after the popup closes.
        /// </summary>
        private ControladorSeleçãoÚnica _controladorFormaPagamento;

        public CarrinhoViewModel Carrinho
        {
            get => _carrinho;
            set
            {
                if (Equals(_carrinho, value))
                    return;

                _carrinho = value;
                OnPropertyChanged(nameof(Carrinho));
            }
        }

        public ParcelamentoViewModel ÚltimaParcelaSelecionada
        {
            get => _ultimaParcelaSeleciona;
            set
            {
                if (Equals(_ultimaParcelaSeleciona, value))
                    return;

                _ultimaParcelaSeleciona = value;
                OnPropertyChanged(nameof(ÚltimaParcelaSelecionada));
            }
        }

        public Command<ParcelamentoViewModel> EditarValorDaParcelaCommand { get; }

        public Command<ParcelamentoViewModel> SelecionarDataDeVencimentoCommand { get; }

        public Command<ParcelamentoViewModel> SelecionarFormaPagamentoCommand { get; }
        public Command<ParcelamentoViewModel> RecalcularValoresDaParcelaCommand { get; }

        public ControladorSeleçãoÚnica ControladorFormaPagamento
        {
            get => _controladorFormaPagamento;
            set
            {
                if (Equals(_controladorFormaPagamento, value))
                    return;

                _controladorFormaPagamento = value;
                OnPropertyChanged(nameof(ControladorFormaPagamento));
            }
        }

        public ParcelamentoPageViewModel(
            INavigationService navigationService,
            IControladorSeleçãoÚnicaFactory controladorSeleçãoÚnicaFactory,
            IEventAggregator eventAggregator,
            IMapper mapper,
            ICarrinhoRepositório carrinhoRepositório)
        {
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _mapper = mapper;
            _carrinhoRepositório = carrinhoRepositório;
            // The controller is created here, not in Initialize, so it exists before any command
            // can run.
            ControladorFormaPagamento = controladorSeleçãoÚnicaFactory.CriarControlador(TipoControladorSeleçãoÚnicaEnum.FormaPagamento);
            EditarValorDaParcelaCommand = new Command<ParcelamentoViewModel>(InverterCampoValorParcela);
            SelecionarDataDeVencimentoCommand = new Command<ParcelamentoViewModel>(SelecionarDataDeVencimento);
            SelecionarFormaPagamentoCommand = new Command<ParcelamentoViewModel>(SelecionarFormaPagamento);
            RecalcularValoresDaParcelaCommand = new Command<ParcelamentoViewModel>(AtualizarValoresParcelas);
        }

        /// <summary>
        /// Stores the installment before navigating so that OnNavigatedTo knows which one receives
        /// the chosen method. Marking its current method first makes the popup open with that
        /// option already selected.
        /// </summary>
        private async void SelecionarFormaPagamento(ParcelamentoViewModel parcela)
        {
            ÚltimaParcelaSelecionada = parcela;
            ControladorFormaPagamento.SelecionarOpção(parcela.FormaDePagamento);

            // OnNavigatedFrom checks for the "RadioButtonListItemsSource" key to skip saving while
            // the popup is open. The "TipoPopupLista" value identifies which list a returning
            // result belongs to.
            var parameters = new NavigationParameters
            {
                { "RadioButtonListItemsSource", ControladorFormaPagamento.Opções },
                { "TipoPopupLista", TipoPopupLista.FormasPagamento }
            };

            await _navigationService.NavigateAsync("PopupRadioButtonList", parameters);
        }

        /// <summary>
        /// Publishes a parameterless event and records the installment in the same field the
        /// payment-method flow uses.
        /// </summary>
        private void SelecionarDataDeVencimento(ParcelamentoViewModel parcela)
        {
            _eventAggregator.GetEvent<SelecionarDataDeVencimentoEvent>().Publish();
            ÚltimaParcelaSelecionada = parcela;
        }

        /// <summary>
        /// Each execution flips the flag, so two taps on the same installment leave it where it
        /// started.
        /// </summary>
        private void InverterCampoValorParcela(ParcelamentoViewModel parcelaSelecionada)
        {
            parcelaSelecionada.ValorDaParcelaEstáEmEdição = !parcelaSelecionada.ValorDaParcelaEstáEmEdição;
        }

        /// <summary>
        /// The argument is one past the installment's number: for installment 2 the call passes 3.
        /// If there is no cart, the recalculation is skipped, but edit mode is still switched off.
        /// </summary>
        private void AtualizarValoresParcelas(ParcelamentoViewModel parcelaSelecionada)
        {
            Carrinho?.RecalcularParcelas(parcelaSelecionada.NúmeroDaParcela + 1);

            parcelaSelecionada.ValorDaParcelaEstáEmEdição = false;
        }

        /// <summary>
        /// The cart is saved whenever the page is left by any navigation that lacks the radio-list
        /// key. Opening the payment popup carries that key, so the cart is not saved at that point.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("RadioButtonListItemsSource") == false)
            {
                _carrinhoRepositório.SalvarCarrinho(Carrinho);
            }
        }

        /// <summary>
        /// GetValueOrDefault returns the enum's default when the key is absent. Results tagged with
        /// any other list type are ignored.
        /// </summary>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            var tipoLista = parameters.GetValueOrDefault<TipoPopupLista>("TipoPopupLista");

            if (tipoLista == TipoPopupLista.FormasPagamento)
            {
                ControladorFormaPagamento.AtualizarSeleção(parameters, tipoLista);
                // The method is copied only when the controller's selected item is an option keyed
                // by FormaDePagamentoEnum. Otherwise the installment keeps its method.
                if (ControladorFormaPagamento.ItemSelecionado is OpçãoSeleçãoÚnica <FormaDePagamentoEnum> itemSelecionado)
                    ÚltimaParcelaSelecionada.FormaDePagamento = itemSelecionado.Chave;
            }
        }

        public void Initialize(INavigationParameters parameters)
        {
            // A null result from the repository is replaced by a new empty cart, so Carrinho is
            // non-null after Initialize.
            Carrinho = _carrinhoRepositório.ObterCarrinho() ?? new CarrinhoViewModel();
        }
    }
}

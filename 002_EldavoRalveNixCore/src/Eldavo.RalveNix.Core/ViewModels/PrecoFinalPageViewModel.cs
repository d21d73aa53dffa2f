/*
 * Drives the final-price step of a sale: the user enters a discount in reais, a discount in
 * percent and a surcharge, and the page shows the resulting total before moving on to payment.
 * OnNavigatedTo loads the stored cart and copies its saved adjustments into the three properties.
 * NavegarParaPagamento and OnNavigatedFrom both write the current adjustments back into the cart
 * and save it. ValorFinalVenda is recomputed on every read and remembers its last result, which
 * AnimarValorTotal publishes as the previous value so the view can animate between totals. The
 * menu gesture is disabled while the page is shown.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Mvvm;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Repositórios;
using Xamarin.Forms;
using Prism.Events;
using Prism.Services;
using Eldavo.RalveNix.Core.PubSubEvents;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PrecoFinalPageViewModel : BindableBase, INavigatedAware
    {
        private readonly INavigationService _navigationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPageDialogService _pageDialogService;
        private readonly ICarrinhoRepositório _carrinhoRepositório;

        public PrecoFinalPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService pageDialogService, ICarrinhoRepositório carrinhoRepositório)
        {
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            _carrinhoRepositório = carrinhoRepositório;

            // An empty cart lets the computed properties read ValorOriginalVenda without a null
            // cart if the view reads them before OnNavigatedTo.
            Carrinho = new CarrinhoViewModel();

            NavegarParaFinalizarAVendaCommand = new Command(async () => await NavegarParaPagamento());
            FecharPáginaCommand = new Command(async () => await FecharPágina());
            AnimarValorTotalCommand = new Command(async () => await AnimarValorTotal());
        }

        private async Task AnimarValorTotal()
        {
            // Object initializers run in textual order. ValorAnterior reads the stored last total
            // before the ValorFinalVenda getter recomputes and overwrites it. Example: last read
            // 200, current discount gives 180 → payload 200 to 180.
            _eventAggregator.GetEvent<AlteraçãoCarrinhoEvent>().Publish
            (
                new AlteraçãoCarrinhoPayload
                {
                    ValorAnterior = _últimoValorFinalVenda,
                    ValorAtual = ValorFinalVenda
                }
            );
        }

        private async Task FecharPágina()
        {
            // Only the "Desistir" button returns true. The absolute URI replaces the whole
            // navigation stack with the catalog page, discarding the sale in progress.
            var desejaDesistir = await _pageDialogService.DisplayAlertAsync("Desistir da venda?", "Ao sair da tela todos os dados serão perdidos", "Desistir", "Voltar");
            if (desejaDesistir)
                await _navigationService.NavigateAsync("/RootPage/NavigationPage/CatalogoPage");
                    
        }

        private async Task NavegarParaPagamento()
        {
            // The adjustments live only in this view model until they are pushed into the cart
            // here. The cart is saved before navigating so the payment step works from the updated
            // cart.
            Carrinho.AtualizarModificaçõesNoPreço(ValorDescontoEmReais, ValorDescontoEmPorcentagem, ValorAcréscimo);
            _carrinhoRepositório.SalvarCarrinho(Carrinho);

            var parametros = new NavigationParameters
            {
                { "VendaEdicao", VendaEdicao }
            };
            await _navigationService.NavigateAsync("PagamentoPage", parametros);
        }

        public CarrinhoViewModel Carrinho
        {
            get => _carrinho;
            set
            {
                if (Equals(_carrinho, value)) return;
                _carrinho = value;
                // ValorOriginalVenda comes from the cart, so replacing the cart changes the total,
                // the reais check and the button state.
                OnPropertyChanged(nameof(ValorFinalVenda));
                OnPropertyChanged(nameof(ValorDescontoReaisÉInvalido));
                OnPropertyChanged(nameof(BotãoNavegarHabilitado));
                OnPropertyChanged(nameof(Carrinho));
            }
        }

        public decimal ValorDescontoEmReais
        {
            get => _valorDescontoEmReais;
            set
            {
                if (Equals(_valorDescontoEmReais, value)) return;
                _valorDescontoEmReais = value;
                OnPropertyChanged(nameof(ValorFinalVenda));
                OnPropertyChanged(nameof(ValorDescontoReaisÉInvalido));
                OnPropertyChanged(nameof(BotãoNavegarHabilitado));
                OnPropertyChanged(nameof(ValorDescontoEmReais));
            }
        }

        public decimal ValorDescontoEmPorcentagem
        {
            get => _valorDescontoEmPorcentagem;
            set
            {
                if (Equals(_valorDescontoEmPorcentagem, value)) return;
                _valorDescontoEmPorcentagem = value;
                // The ceiling for the reais discount depends on the percent-discounted value, so
                // its validity is raised again as well.
                OnPropertyChanged(nameof(ValorFinalVenda));
                OnPropertyChanged(nameof(ValorDescontoPorcentagemÉInvalido));
                OnPropertyChanged(nameof(BotãoNavegarHabilitado));
                OnPropertyChanged(nameof(ValorDescontoReaisÉInvalido));
                OnPropertyChanged(nameof(ValorDescontoEmPorcentagem));
            }
        }

        public decimal ValorAcréscimo
        {
            get => _valorAcréscimo;
            set
            {
                if (Equals(_valorAcréscimo, value)) return;
                _valorAcréscimo = value;
                // A larger surcharge raises the ceiling for the reais discount, which is why that
                // check is refreshed.
                OnPropertyChanged(nameof(ValorFinalVenda));
                OnPropertyChanged(nameof(ValorDescontoReaisÉInvalido));
                OnPropertyChanged(nameof(BotãoNavegarHabilitado));
                OnPropertyChanged(nameof(ValorAcréscimo));
            }
        }

        public decimal ValorFinalVenda
        {
            get
            {
                // Example: original 200, 10% → 180, minus R$30 → 150, plus surcharge 5 → 155.
                // decimal.Round uses banker's rounding to two places by default. Storing the
                // result is what gives AnimarValorTotal its previous value.
                decimal resultadoValorFinalVenda = decimal.Round(AplicarDescontos() + ValorAcréscimo, 2);
                _últimoValorFinalVenda = resultadoValorFinalVenda;
                return resultadoValorFinalVenda;
            }
        }

        public bool BotãoNavegarHabilitado => !ValorDescontoPorcentagemÉInvalido && !ValorDescontoReaisÉInvalido;
        /// <summary>
        /// Exactly 100 percent is allowed and brings the percent-discounted value to zero.
        /// </summary>
        public bool ValorDescontoPorcentagemÉInvalido => ValorDescontoEmPorcentagem > 100;
        /// <summary>
        /// The reais discount may bring the total down to exactly zero but not below it, and zero
        /// is always accepted. Example: original 100, 20% → 80, surcharge 5 → ceiling 85, so R$85
        /// is valid and R$90 is not.
        /// </summary>
        public bool ValorDescontoReaisÉInvalido => ValorDescontoEmReais > 0 && ValorDescontoEmReais > AplicarDescontoPorPorcentagem() + ValorAcréscimo;

        private decimal _últimoValorFinalVenda;

        public Venda VendaEdicao
        {
            get => _vendaEdicao;
            set
            {
                if (Equals(_vendaEdicao, value)) return;
                _vendaEdicao = value;
                OnPropertyChanged(nameof(VendaEdicao));
            }
        }

        public ICommand NavegarParaFinalizarAVendaCommand { get; }

        public ICommand FecharPáginaCommand { get; }

        public Command AnimarValorTotalCommand { get; }

        private decimal AplicarDescontos()
        {
            var valorFinalVenda = AplicarDescontoPorPorcentagem();
            valorFinalVenda -= ValorDescontoEmReais;

            return valorFinalVenda;
        }

        private decimal AplicarDescontoPorPorcentagem()
        {
            // The percent is divided by 100 before multiplying, all in decimal. Example: 12.5
            // percent on 80 gives a discount of 10.
            var descontoPorPorcentagem = Carrinho.ValorOriginalVenda * (ValorDescontoEmPorcentagem / 100);
            var valorFinalVendaComDescontoPorPorcentagem = Carrinho.ValorOriginalVenda - descontoPorPorcentagem;

            return valorFinalVendaComDescontoPorPorcentagem;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Leaving by any route, including back, saves the adjustments, repeating the save done
            // before payment.
            Carrinho.AtualizarModificaçõesNoPreço(ValorDescontoEmReais, ValorDescontoEmPorcentagem, ValorAcréscimo);
            _carrinhoRepositório.SalvarCarrinho(Carrinho);

            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }

        private Venda _vendaEdicao;
        private CarrinhoViewModel _carrinho;
        private decimal _valorDescontoEmReais;
        private decimal _valorDescontoEmPorcentagem;
        private decimal _valorAcréscimo;

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // VendaEdicao is replaced only when the parameter holds a Venda. Otherwise the earlier
            // value stays.
            if(parameters["VendaEdicao"] is Venda venda && venda != null)
                VendaEdicao = venda;

            // The cart must be set before the three values, because their setters notify
            // properties that read Carrinho. Copying the values from the cart restores what was
            // entered on an earlier visit.
            Carrinho = _carrinhoRepositório.ObterCarrinho() ?? new CarrinhoViewModel();
            ValorDescontoEmReais = Carrinho.ValorDescontoEmReais;
            ValorDescontoEmPorcentagem = Carrinho.ValorDescontoEmPorcentagem;
            ValorAcréscimo = Carrinho.ValorAcréscimo;

            await AnimarValorTotal();

            // Disabled here and enabled again in OnNavigatedFrom.
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);
        }
    }
}

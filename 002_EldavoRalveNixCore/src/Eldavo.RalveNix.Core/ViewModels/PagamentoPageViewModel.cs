/*
 * Runs the payment step of a sale in a Prism and Xamarin.Forms app, keeping three single-choice
 * controllers (payment form, payment condition, installment count) in step with a cart loaded from
 * the cart repository. Initialize loads the cart and creates the installment controller, so it
 * must run before OnNavigatedTo, which uses that controller. Choices are made on a popup page;
 * when navigation returns, OnNavigatedTo reads "TipoPopupLista" to pick which controller takes the
 * result, copies it into the cart and rebuilds Venda from the cart. FinalizarVenda then either
 * inserts Venda as a new sale or copies its values onto VendaEdicao.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using FluentValidation;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Quartz;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Factories.Opções;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Services;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.ViewModels
{
    /// <summary>
    /// Bindable page model that Prism creates and then drives through Initialize, OnNavigatedTo and
    /// OnNavigatedFrom; the cart held in Carrinho is the state shared by all of them.
    /// </summary>
    public class PagamentoPageViewModel : BindableBase, INavigatedAware, IInitialize
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IVendasRepositório _vendasRepositório;
        private readonly IValidator<Venda> _vendaValidador;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICarrinhoRepositório _carrinhoRepositório;
        private readonly IMapper _mapper;
        private readonly IScheduler _scheduler;
        private readonly ILinkDePagamentoService _linkDePagamentoService;
        private readonly IConnectivity _connectivity;
        private readonly IControladorSeleçãoÚnicaFactory _controladorSeleçãoÚnicaFactory;
        private readonly IInstalacaoService _instalacaoService;
        private ControladorSeleçãoÚnica _controladorFormaPagamento;

        /// <summary>
        /// The two "Pode..." flags are derived from this controller's selection, so they are raised
        /// together with it. A change of selection inside the controller does not pass through this
        /// setter, so OnNavigatedTo raises the flags again by hand.
        /// </summary>
        public ControladorSeleçãoÚnica ControladorFormaPagamento
        {
            get => _controladorFormaPagamento;
            set
            {
                if (Equals(_controladorFormaPagamento, value))
                {
                    return;
                }

                _controladorFormaPagamento = value;
                RaisePropertyChanged(nameof(PodePersonalizarParcelas));
                RaisePropertyChanged(nameof(PodeSelecionarNumeroDeParcelas));
                RaisePropertyChanged(nameof(ControladorFormaPagamento));
            }
        }

        private ControladorSeleçãoÚnica _controladorCondiçãoPagamento;

        /// <summary>
        /// Only PodeSelecionarNumeroDeParcelas depends on the condition, so only it is raised along
        /// with this property.
        /// </summary>
        public ControladorSeleçãoÚnica ControladorCondiçãoPagamento
        {
            get => _controladorCondiçãoPagamento;
            set
            {
                if (Equals(_controladorCondiçãoPagamento, value))
                {
                    return;
                }

                _controladorCondiçãoPagamento = value;
                RaisePropertyChanged(nameof(PodeSelecionarNumeroDeParcelas));
                RaisePropertyChanged(nameof(ControladorCondiçãoPagamento));
            }
        }

        private ControladorSeleçãoÚnica _controladorParcelasPagamento;

        /// <summary>
        /// Stays null until Initialize, because its options depend on the cart's final value.
        /// </summary>
        public ControladorSeleçãoÚnica ControladorParcelasPagamento
        {
            get => _controladorParcelasPagamento;
            set
            {
                if (Equals(_controladorParcelasPagamento, value))
                {
                    return;
                }

                _controladorParcelasPagamento = value;
                RaisePropertyChanged(nameof(ControladorParcelasPagamento));
            }
        }

        /// <summary>
        /// Has no setter because it is built once in the constructor; the Condição and Parcelas
        /// commands have private setters that raise change notifications instead.
        /// </summary>
        public ICommand SelecionarFormaPagamentoCommand { get; }
        private ICommand _selecionarCondiçãoPagamentoCommand;

        public ICommand SelecionarCondiçãoPagamentoCommand
        {
            get => _selecionarCondiçãoPagamentoCommand;
            private set
            {
                if (Equals(_selecionarCondiçãoPagamentoCommand, value))
                {
                    return;
                }

                _selecionarCondiçãoPagamentoCommand = value;
                RaisePropertyChanged(nameof(SelecionarCondiçãoPagamentoCommand));
            }
        }

        private ICommand _selecionarParcelasPagamentoCommand;

        public ICommand SelecionarParcelasPagamentoCommand
        {
            get => _selecionarParcelasPagamentoCommand;
            private set
            {
                if (Equals(_selecionarParcelasPagamentoCommand, value))
                {
                    return;
                }

                _selecionarParcelasPagamentoCommand = value;
                RaisePropertyChanged(nameof(SelecionarParcelasPagamentoCommand));
            }
        }
        public ICommand FinalizarVendaCommand { get; }
        public ICommand FecharPáginaCommand { get; }
        private ICommand _editarParcelasCommand;

        /// <summary>
        /// Opens "ParcelamentoPage"; the setter is public, unlike the other commands, so outside
        /// code can replace it.
        /// </summary>
        public ICommand EditarParcelasCommand
        {
            set
            {
                if (Equals(_editarParcelasCommand, value))
                {
                    return;
                }

                _editarParcelasCommand = value;
                RaisePropertyChanged(nameof(EditarParcelasCommand));
            }
            get => _editarParcelasCommand;
        }

        private ICommand _atualizarVendaCommand;

        public ICommand AtualizarVendaCommand
        {
            set
            {
                if (Equals(_atualizarVendaCommand, value))
                {
                    return;
                }

                _atualizarVendaCommand = value;
                RaisePropertyChanged(nameof(AtualizarVendaCommand));
            }
            get => _atualizarVendaCommand;
        }

        private ICommand _navegarParaListaClientesCommand;
        public ICommand NavegarParaListaClientesCommand
        {
            get => _navegarParaListaClientesCommand;
            private set
            {
                if (Equals(_navegarParaListaClientesCommand, value))
                {
                    return;
                }

                _navegarParaListaClientesCommand = value;
                RaisePropertyChanged(nameof(NavegarParaListaClientesCommand));
            }
        }

        private Venda _venda;

        /// <summary>
        /// Setting a new Venda re-runs validation for bindings through VendaEstáVálida. Most
        /// updates change the existing Venda in place, so PreencherVenda raises that flag itself.
        /// </summary>
        public Venda Venda
        {
            get => _venda;
            set
            {
                if (Equals(_venda, value))
                {
                    return;
                }

                _venda = value;
                RaisePropertyChanged(nameof(VendaEstáVálida));
                RaisePropertyChanged(nameof(Venda));
            }
        }

        private CarrinhoViewModel _carrinho;

        /// <summary>
        /// PossuiParcelasSelecionadas reads the cart, so it is raised whenever the cart object is
        /// replaced.
        /// </summary>
        public CarrinhoViewModel Carrinho
        {
            get => _carrinho;
            set
            {
                if (Equals(_carrinho, value))
                {
                    return;
                }

                _carrinho = value;
                RaisePropertyChanged(nameof(PossuiParcelasSelecionadas));
                RaisePropertyChanged(nameof(Carrinho));
            }
        }

        private bool _estaEditandoPedido;

        /// <summary>
        /// Set only in OnNavigatedTo when a "VendaEdicao" parameter arrives. When true,
        /// FinalizarVenda updates VendaEdicao instead of inserting Venda.
        /// </summary>
        public bool EstaEditandoPedido
        {
            get => _estaEditandoPedido;
            set
            {
                if (_estaEditandoPedido == value)
                {
                    return;
                }

                _estaEditandoPedido = value;
                RaisePropertyChanged(nameof(EstaEditandoPedido));
            }
        }

        private Venda _vendaEdicao;

        /// <summary>
        /// The stored sale being edited. Its fields are overwritten from Venda and the cart only
        /// when the edit is confirmed.
        /// </summary>
        public Venda VendaEdicao
        {
            get => _vendaEdicao;
            set
            {
                if (Equals(_vendaEdicao, value))
                {
                    return;
                }

                _vendaEdicao = value;
                RaisePropertyChanged(nameof(VendaEdicao));
            }
        }

        /// <summary>
        /// Runs the validator on every read with no caching, so bindings only refresh when a change
        /// notification is raised.
        /// </summary>
        public bool VendaEstáVálida => _vendaValidador.Validate(Venda).IsValid;
        /// <summary>
        /// The null-conditional makes a missing installment choice compare as null, which gives
        /// false. A choice with key 0 also gives false.
        /// </summary>
        public bool PossuiParcelasSelecionadas => Carrinho.QuantidadeDeParcelasSelecionada?.Chave > 0;

        /// <summary>
        /// True unless the form is one of the two payment-link forms. With no form selected, the
        /// key is null, which matches "is not", so the result is true.
        /// </summary>
        public bool PodePersonalizarParcelas => ControladorFormaPagamento.ItemSelecionado?.Chave is not (FormaDePagamentoEnum.LinkDePagamentoCrédito or FormaDePagamentoEnum.LinkDePagamentoDébito);

        /// <summary>
        /// Example: CartãoCrédito with APrazo gives true; LinkDePagamentoDébito with APrazo gives
        /// false; any form with ÀVista gives false. For link débito,
        /// SelecionarPrimeiraParcelaParaLinkDePagamentoDébito picks the installment instead.
        /// </summary>
        public bool PodeSelecionarNumeroDeParcelas => ControladorCondiçãoPagamento.ItemSelecionado?.Chave is CondiçãoDePagamentoEnum.APrazo
            && ControladorFormaPagamento.ItemSelecionado?.Chave is not FormaDePagamentoEnum.LinkDePagamentoDébito;

        /// <summary>
        /// The condition that each payment form blocks. Keys are boxed FormaDePagamentoEnum values,
        /// and lookups with a controller key match by enum value; a key of any other type would not
        /// match. For every form, the blocked condition is the opposite of the one set in
        /// _condiçãoPagamentoSelecionado. Both tables must hold the same keys, because
        /// AjustarControladoCondiçãoPagamentoDeAcordoComFormaDePagamento checks one and indexes the
        /// other.
        /// </summary>
        private IDictionary<object, CondiçãoDePagamentoEnum> _condiçõesPagamentoDesabilitadas = new Dictionary<object, CondiçãoDePagamentoEnum>
        {
            [FormaDePagamentoEnum.Dinheiro] = CondiçãoDePagamentoEnum.APrazo,
            [FormaDePagamentoEnum.Boleto] = CondiçãoDePagamentoEnum.ÀVista,
            [FormaDePagamentoEnum.Caderneta] = CondiçãoDePagamentoEnum.ÀVista,
            [FormaDePagamentoEnum.CartãoCrédito] = CondiçãoDePagamentoEnum.ÀVista,
            [FormaDePagamentoEnum.CartãoDébito] = CondiçãoDePagamentoEnum.APrazo,
            [FormaDePagamentoEnum.LinkDePagamentoCrédito] = CondiçãoDePagamentoEnum.ÀVista,
            [FormaDePagamentoEnum.LinkDePagamentoDébito] = CondiçãoDePagamentoEnum.ÀVista,
        };

        /// <summary>
        /// The condition forced when a form is chosen; for example, Boleto always becomes APrazo.
        /// </summary>
        private IDictionary<object, CondiçãoDePagamentoEnum> _condiçãoPagamentoSelecionado = new Dictionary<object, CondiçãoDePagamentoEnum>
        {
            [FormaDePagamentoEnum.Dinheiro] = CondiçãoDePagamentoEnum.ÀVista,
            [FormaDePagamentoEnum.Boleto] = CondiçãoDePagamentoEnum.APrazo,
            [FormaDePagamentoEnum.Caderneta] = CondiçãoDePagamentoEnum.APrazo,
            [FormaDePagamentoEnum.CartãoCrédito] = CondiçãoDePagamentoEnum.APrazo,
            [FormaDePagamentoEnum.CartãoDébito] = CondiçãoDePagamentoEnum.ÀVista,
            [FormaDePagamentoEnum.LinkDePagamentoCrédito] = CondiçãoDePagamentoEnum.APrazo,
            [FormaDePagamentoEnum.LinkDePagamentoDébito] = CondiçãoDePagamentoEnum.APrazo,
        };

        /// <summary>
        /// Only the form and condition controllers are created here. The installment controller
        /// needs the cart's final value, which Initialize supplies.
        /// </summary>
        public PagamentoPageViewModel(INavigationService navigationService,
            IControladorSeleçãoÚnicaFactory controladorSeleçãoÚnicaFactory,
            IPageDialogService pageDialogService,
            IVendasRepositório vendasRepositório,
            IValidator<Venda> vendaValidador,
            IEventAggregator eventAggregator,
            ICarrinhoRepositório carrinhoRepositório,
            IMapper mapper,
            IScheduler scheduler,
            ILinkDePagamentoService linkDePagamentoService,
            IConnectivity connectivity,
            IInstalacaoService instalacaoService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _vendasRepositório = vendasRepositório;
            _vendaValidador = vendaValidador;
            _eventAggregator = eventAggregator;
            _carrinhoRepositório = carrinhoRepositório;
            _mapper = mapper;
            _scheduler = scheduler;
            _linkDePagamentoService = linkDePagamentoService;
            _connectivity = connectivity;
            _controladorSeleçãoÚnicaFactory = controladorSeleçãoÚnicaFactory;
            _instalacaoService = instalacaoService;

            Venda = new Venda();
            Carrinho = new CarrinhoViewModel();
            ControladorFormaPagamento = controladorSeleçãoÚnicaFactory.CriarControlador(TipoControladorSeleçãoÚnicaEnum.FormaPagamento);
            ControladorCondiçãoPagamento = controladorSeleçãoÚnicaFactory.CriarControlador(TipoControladorSeleçãoÚnicaEnum.CondiçãoPagamento);

            // Each popup command reads its controller's Opções when it runs, not when it is built.
            // So the installment command only works once Initialize has created its controller.
            SelecionarFormaPagamentoCommand = new Command(async () => await NavegarParaPopup(TipoPopupLista.FormasPagamento, ControladorFormaPagamento.Opções));
            SelecionarCondiçãoPagamentoCommand = new Command(async () => await NavegarParaPopup(TipoPopupLista.CondiçõesPagamento, ControladorCondiçãoPagamento.Opções));
            SelecionarParcelasPagamentoCommand = new Command(async () => await NavegarParaPopup(TipoPopupLista.ParcelasPagamento, ControladorParcelasPagamento.Opções));
            NavegarParaListaClientesCommand = new Command(async () => await NavegarParaListaDeClientes());
            EditarParcelasCommand = new Command(async () => await _navigationService.NavigateAsync("ParcelamentoPage"));
            FinalizarVendaCommand = new Command(async () => await FinalizarVenda());
            FecharPáginaCommand = new Command(async () => await FecharPágina());
            // AtualizarVenda is a synchronous wrapper, so this command returns before Venda has
            // been filled.
            AtualizarVendaCommand = new Command(AtualizarVenda);
        }

        /// <summary>
        /// A missing saved cart becomes an empty one. The controllers then restore the selections
        /// saved in the cart, passing a null key where the cart holds none.
        /// </summary>
        public void Initialize(INavigationParameters parâmetros)
        {
            Carrinho = _carrinhoRepositório.ObterCarrinho() ?? new CarrinhoViewModel();

            ControladorParcelasPagamento = _controladorSeleçãoÚnicaFactory.CriarControladorDeParcelamento(Carrinho.ValorFinalVenda);
            ControladorFormaPagamento.SelecionarOpção(Carrinho.FormaDePagamentoSelecionada?.Chave);
            ControladorCondiçãoPagamento.SelecionarOpção(Carrinho.CondiçãoDePagamentoSelecionada?.Chave);
            ControladorParcelasPagamento.SelecionarOpção(Carrinho.QuantidadeDeParcelasSelecionada?.Chave);
        }

        /// <summary>
        /// Re-enables the menu gesture that OnNavigatedTo disabled.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parâmetros)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);

            // NavegarParaPopup is the call that sends "RadioButtonListItemsSource", so opening a
            // choice popup does not persist the cart. Every other way of leaving the page saves
            // it.
            if (!parâmetros.ContainsKey("RadioButtonListItemsSource"))
            {
                _carrinhoRepositório.SalvarCarrinho(Carrinho);
            }
        }

        public async void OnNavigatedTo(INavigationParameters parâmetros)
        {
            // Only a Venda value under this key switches the page into edit mode. Edit mode is
            // never switched off here once it is on.
            if (parâmetros["VendaEdicao"] is Venda vendaEdição)
            {
                VendaEdicao = vendaEdição;
                EstaEditandoPedido = true;
            }

            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);

            // Selects which controller receives the popup's result. The order inside the
            // FormasPagamento case matters: the form is updated first; the condition is then
            // forced from the tables, which also writes it to the cart; then the form is written
            // to the cart; and last, link débito gets its installment.
            var tipoPopupLista = parâmetros.GetValueOrDefault<TipoPopupLista>("TipoPopupLista");

            switch (tipoPopupLista)
            {
                case TipoPopupLista.FormasPagamento:
                    ControladorFormaPagamento.AtualizarSeleção(parâmetros, tipoPopupLista);
                    AjustarControladoCondiçãoPagamentoDeAcordoComFormaDePagamento();
                    Carrinho.FormaDePagamentoSelecionada = ControladorFormaPagamento.ItemSelecionado as OpçãoSeleçãoÚnica<FormaDePagamentoEnum>;
                    SelecionarPrimeiraParcelaParaLinkDePagamentoDébito();
                    break;
                case TipoPopupLista.CondiçõesPagamento:
                    ControladorCondiçãoPagamento.AtualizarSeleção(parâmetros, tipoPopupLista);
                    Carrinho.CondiçãoDePagamentoSelecionada = ControladorCondiçãoPagamento.ItemSelecionado as OpçãoSeleçãoÚnica<CondiçãoDePagamentoEnum>;
                    break;
                case TipoPopupLista.ParcelasPagamento:
                    ControladorParcelasPagamento.AtualizarSeleção(parâmetros, tipoPopupLista);
                    Carrinho.QuantidadeDeParcelasSelecionada = ControladorParcelasPagamento.ItemSelecionado as OpçãoSeleçãoÚnica<int>;
                    break;
            }

            // Parcels are recalculated after any popup returns, as long as a positive installment
            // count is selected. The receipt-date shift for link débito runs after
            // CalcularParcelas, so it applies to the parcels just computed.
            if (parâmetros.ContainsKey("TipoPopupLista")
                && ControladorParcelasPagamento?.ItemSelecionado?.Chave is int qtdParcelas
                && qtdParcelas > 0)
            {
                Carrinho.CalcularParcelas(qtdParcelas);
                AlterarDataRecebimentoParaDataAtualCasoFormaDePagamentoSejaLinkDePagamentoDébito();
            }

            // Client chosen on the search page that NavegarParaListaDeClientes opens; only its
            // name and id are copied into the cart.
            if (parâmetros.ContainsKey("ClienteSelecionado") && parâmetros["ClienteSelecionado"] is Cliente clienteSelecionado)
            {
                Carrinho.NomeCliente = clienteSelecionado.Nome;
                Carrinho.IdCliente = clienteSelecionado.Id;
            }

            // Venda is rebuilt on every arrival. Then the two flags are raised because the
            // controllers changed their selections without going through the property setters.
            await PreencherVenda(Carrinho.FormaDePagamentoSelecionada, Carrinho.CondiçãoDePagamentoSelecionada, Carrinho.QuantidadeDeParcelasSelecionada);
            RaisePropertyChanged(nameof(PodeSelecionarNumeroDeParcelas));
            RaisePropertyChanged(nameof(PodePersonalizarParcelas));
        }

        /// <summary>
        /// Only for LinkDePagamentoDébito. It asks the cart to move every parcel's receipt date
        /// back by one month; any other form leaves the dates unchanged.
        /// </summary>
        private void AlterarDataRecebimentoParaDataAtualCasoFormaDePagamentoSejaLinkDePagamentoDébito()
        {
            if (ControladorFormaPagamento.ItemSelecionado.Chave is FormaDePagamentoEnum formaDePagamentoEnum)
            {
                if (formaDePagamentoEnum == FormaDePagamentoEnum.LinkDePagamentoDébito)
                {
                    Carrinho.SubtrairUmMêsDataRecebimentoDasParcelas();
                }
            }
        }

        private void AtualizarVenda()
        {
            // The returned Task is not awaited, so the command neither waits for it nor observes
            // its failure.
            PreencherVenda(Carrinho.FormaDePagamentoSelecionada, Carrinho.CondiçãoDePagamentoSelecionada, Carrinho.QuantidadeDeParcelasSelecionada);
        }

        /// <summary>
        /// Passes the options to show and the popup type. The type later tells OnNavigatedTo which
        /// controller to update, and the items key keeps OnNavigatedFrom from saving the cart.
        /// </summary>
        private async Task NavegarParaPopup(TipoPopupLista tipoPopup, IEnumerable<IRadioButtonItem> opções)
        {
            await _navigationService.NavigateAsync("PopupRadioButtonList", new NavigationParameters
            {
                {"RadioButtonListItemsSource", opções},
                {"TipoPopupLista", tipoPopup}
            });
        }

        private async Task FecharPágina()
        {
            // Only the "Desistir" answer leaves, by absolute navigation to the catalog. "Voltar"
            // leaves the page and its state as they are.
            if (await _pageDialogService.DisplayAlertAsync("Desistir da venda?", "Ao sair da tela todos os dados serão perdidos", "Desistir", "Voltar"))
            {
                await _navigationService.NavigateAsync("/RootPage/NavigationPage/CatalogoPage");
            }
        }

        /// <summary>
        /// Example: choosing Boleto selects APrazo, re-enables every option, then disables ÀVista.
        /// Re-enabling before disabling clears the block left by the previously chosen form. A form
        /// missing from the tables clears the condition and leaves every option enabled.
        /// </summary>
        private void AjustarControladoCondiçãoPagamentoDeAcordoComFormaDePagamento()
        {
            if (_condiçãoPagamentoSelecionado.ContainsKey(ControladorFormaPagamento.ItemSelecionado.Chave))
            {
                ControladorCondiçãoPagamento.SelecionarOpção(_condiçãoPagamentoSelecionado[ControladorFormaPagamento.ItemSelecionado.Chave]);
                ControladorCondiçãoPagamento.ReabilitarTodasAsOpções();
                ControladorCondiçãoPagamento.DesabilitarOpção(_condiçõesPagamentoDesabilitadas[ControladorFormaPagamento.ItemSelecionado.Chave]);
            }
            else
            {
                ControladorCondiçãoPagamento.LimparSeleção();
                ControladorCondiçãoPagamento.ReabilitarTodasAsOpções();
            }

            // The as-cast gives null when nothing is selected, so the cart's condition is cleared
            // in the same case.
            Carrinho.CondiçãoDePagamentoSelecionada = ControladorCondiçãoPagamento.ItemSelecionado as OpçãoSeleçãoÚnica<CondiçãoDePagamentoEnum>;
        }

        /// <summary>
        /// Link débito cannot pick installments (see PodeSelecionarNumeroDeParcelas), so the first
        /// option is set in both the controller and the cart to give CalcularParcelas a count.
        /// </summary>
        private void SelecionarPrimeiraParcelaParaLinkDePagamentoDébito()
        {
            if (ControladorFormaPagamento.ItemSelecionado?.Chave is FormaDePagamentoEnum.LinkDePagamentoDébito)
            {
                ControladorParcelasPagamento.SelecionarOpção(ControladorParcelasPagamento.Opções.First().Chave);
                Carrinho.QuantidadeDeParcelasSelecionada = ControladorParcelasPagamento.Opções.First() as OpçãoSeleçãoÚnica<int>;
            }
        }

        /// <summary>
        /// In edit mode, the edit branch always returns, whatever the answer. It never runs the
        /// validator, never assigns an IdVenda and publishes no receivable events; it only updates
        /// the stored sale and triggers synchronization.
        /// </summary>
        private async Task FinalizarVenda()
        {
            if (EstaEditandoPedido)
            {
                if (await _pageDialogService.DisplayAlertAsync("Deseja alterar a venda?", "O resumo da venda estará em \"Lista de Vendas\"", "Alterar", "Voltar"))
                {
                    // VendaEdicao copies totals and client from Venda, which is only as current as
                    // the last PreencherVenda call (made in OnNavigatedTo or through
                    // AtualizarVendaCommand). Products, form, condition and parcels are read from
                    // the cart at this point.
                    await PreencherVendaEdicao(Carrinho.FormaDePagamentoSelecionada, Carrinho.CondiçãoDePagamentoSelecionada, Carrinho.QuantidadeDeParcelasSelecionada);
                    await _vendasRepositório.AtualizarVenda(VendaEdicao, true);
                    await _scheduler.TriggerSincronizadoresVenda();

                    await _navigationService.NavigateAsync("/RootPage/NavigationPage/ListaVendasPage", new NavigationParameters
                    {
                        {"MenuSelecionado", "Vendas"}
                    });
                }

                return;
            }

            // New sales are rebuilt from the cart just before validation, so the validator sees
            // the latest choices.
            await PreencherVenda(Carrinho.FormaDePagamentoSelecionada, Carrinho.CondiçãoDePagamentoSelecionada, Carrinho.QuantidadeDeParcelasSelecionada);

            if (_vendaValidador.Validate(Venda).IsValid)
            {
                if (await _pageDialogService.DisplayAlertAsync("Deseja finalizar a venda?", "O resumo da venda estará em \"Lista de Vendas\"", "Finalizar", "Voltar"))
                {
                    // The id joins the installation number and the repository's sale sequence,
                    // built in MontarNumeroDeVendaCompleto. It is assigned only after
                    // confirmation, right before insertion.
                    Venda.IdVenda = await MontarNumeroDeVendaCompleto(await _instalacaoService.BuscarNumerodeInstalacao());
                    await _vendasRepositório.InserirVenda(Venda);

                    // One RecebívelInseridoEvent is published per parcel, after the sale is
                    // inserted. A sale with no parcels publishes none.
                    var recebíveisDaVenda = Venda.Parcelas.Select(x => x.Recebível).ToList();
                    foreach (var recebível in recebíveisDaVenda)
                    {
                        var evento = _eventAggregator.GetEvent<RecebívelInseridoEvent>();
                        evento.Publish(recebível);
                    }

                    await _scheduler.TriggerSincronizadoresVenda();

                    var navigationParameters = new NavigationParameters
                    {
                        {"MenuSelecionado", "Vendas"},
                    };

                    // For payment-link sales, the list page gets the link when one was obtained,
                    // and otherwise gets the id of the sale just saved. Other sales send only
                    // "MenuSelecionado".
                    if (Venda.FoiPagaComLinkPagamento())
                    {
                        if (await TratarFormaDePagamentoLinkDePagamento() is { } linkDePagamento)
                        {
                            navigationParameters.Add("LinkDePagamento", linkDePagamento);
                        }
                        else
                        {
                            navigationParameters.Add("IdÚltimaVenda", Venda.Id);
                        }
                    }

                    await _navigationService.NavigateAsync("/RootPage/NavigationPage/ListaVendasPage", navigationParameters);
                }
            }
        }

        /// <summary>
        /// Asks the external partner only when the device reports internet access. No access, or a
        /// null result from the service, yields null, which makes FinalizarVenda send
        /// "IdÚltimaVenda" instead.
        /// </summary>
        private async Task<string> TratarFormaDePagamentoLinkDePagamento()
        {
            if (_connectivity.NetworkAccess is NetworkAccess.Internet)
            {
                if (await _linkDePagamentoService.ObterLinkDePagamentoNoParceiroExterno(Venda) is { } linkPagamento)
                    return linkPagamento.LinkDePagamento;
            }

            return null;
        }

        /// <summary>
        /// Same rules as PreencherVenda, but writing onto the edited sale. An installation number
        /// of 0 shows the warning and returns without touching VendaEdicao.
        /// </summary>
        private async Task PreencherVendaEdicao(OpçãoSeleçãoÚnica<FormaDePagamentoEnum> formaPagamentoSelecionada,
            OpçãoSeleçãoÚnica<CondiçãoDePagamentoEnum> condiçãoPagamentoSelecionada,
            OpçãoSeleçãoÚnica<int> quantidadeParcelasSelecionada)
        {
            if (await _instalacaoService.BuscarNumerodeInstalacao() == 0)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.Atenção, AppResources.AvisoCodigoVendaZerado ?? "", AppResources.Ok);
                return;
            }

            // A null or empty client id gives VendaSimplificada. Example: Venda.IdCliente null, so
            // GetValueOrDefault yields Guid.Empty, which gives VendaSimplificada; any real id
            // gives VendaCompleta.
            VendaEdicao.TipoVenda = Venda.IdCliente.GetValueOrDefault() == Guid.Empty ? TipoVendaEnum.VendaSimplificada : TipoVendaEnum.VendaCompleta;
            VendaEdicao.PercentualDesconto = Venda.PercentualDesconto;
            VendaEdicao.ValorDesconto = Venda.ValorDesconto;
            VendaEdicao.ValorAcréscimo = Venda.ValorAcréscimo;
            VendaEdicao.IdCliente = Venda.IdCliente;
            VendaEdicao.NomeCliente = Venda.NomeCliente;
            VendaEdicao.FormaDePagamento = Venda.FormaDePagamento;
            VendaEdicao.CondiçãoDePagamento = Venda.CondiçãoDePagamento;
            VendaEdicao.ValorTotal = Venda.ValorTotal;

            VendaEdicao.AtualizarProdutos(_mapper.Map<List<VendaProduto>>(Carrinho.Produtos));

            // A missing choice is stored as Inválida, so no value from the stored sale survives.
            if (formaPagamentoSelecionada != null)
            {
                VendaEdicao.FormaDePagamento = formaPagamentoSelecionada.Chave;
            }
            else
            {
                VendaEdicao.FormaDePagamento = FormaDePagamentoEnum.Inválida;
            }

            if (condiçãoPagamentoSelecionada != null)
            {
                VendaEdicao.CondiçãoDePagamento = condiçãoPagamentoSelecionada.Chave;

                // APrazo with a positive installment count replaces the parcels with the cart's.
                // APrazo with no count keeps the edited sale's existing parcels. Any other
                // condition clears them.
                if (VendaEdicao.CondiçãoDePagamento == CondiçãoDePagamentoEnum.APrazo)
                {
                    if (quantidadeParcelasSelecionada?.Chave > 0)
                    {
                        VendaEdicao.AtualizarParcelas(_mapper.Map<IEnumerable<VendaParcela>>(Carrinho.Parcelas));
                    }
                }
                else
                {
                    VendaEdicao.LimparParcelas();
                }
            }
            else
            {
                VendaEdicao.CondiçãoDePagamento = CondiçãoDePagamentoEnum.Inválida;
            }

            RaisePropertyChanged(nameof(VendaEstáVálida));
            RaisePropertyChanged(nameof(PossuiParcelasSelecionadas));
        }

        /// <summary>
        /// Copies the cart into Venda in place. An installation number of 0 shows a warning and
        /// returns, leaving Venda unchanged.
        /// </summary>
        private async Task PreencherVenda(OpçãoSeleçãoÚnica<FormaDePagamentoEnum> formaPagamentoSelecionada,
            OpçãoSeleçãoÚnica<CondiçãoDePagamentoEnum> condiçãoPagamentoSelecionada,
            OpçãoSeleçãoÚnica<int> quantidadeParcelasSelecionada)
        {
            var numeroInstalacao = await _instalacaoService.BuscarNumerodeInstalacao();
            if (numeroInstalacao == 0)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.Atenção, AppResources.AvisoCodigoVendaZerado ?? "", AppResources.Ok);
                return;
            }

            // Sums unit quantities, not product lines; for example, 2 of one item and 3 of another
            // gives 5.
            Venda.QuantidadeProdutos = Carrinho.Produtos.Sum(x => x.Quantidade);
            Venda.IdCliente = Carrinho.IdCliente;
            Venda.NomeCliente = Carrinho.NomeCliente;
            // Always VendaCompleta here, whether or not a client is set; only the edit path
            // chooses VendaSimplificada.
            Venda.TipoVenda = TipoVendaEnum.VendaCompleta;
            Venda.ValorAcréscimo = Carrinho.ValorAcréscimo;
            // Both forms of the discount are copied from the cart: percentage and value in reais.
            Venda.PercentualDesconto = Carrinho.ValorDescontoEmPorcentagem;
            Venda.ValorDesconto = Carrinho.ValorDescontoEmReais ;
            Venda.ValorTotal = Carrinho.ValorFinalVenda;

            Venda.AtualizarProdutos(_mapper.Map<List<VendaProduto>>(Carrinho.Produtos));

            // A null selection becomes Inválida instead of keeping the form from an earlier fill.
            if (formaPagamentoSelecionada != null)
            {
                Venda.FormaDePagamento = formaPagamentoSelecionada.Chave;
            }
            else
            {
                Venda.FormaDePagamento = FormaDePagamentoEnum.Inválida;
            }

            if (condiçãoPagamentoSelecionada != null)
            {
                Venda.CondiçãoDePagamento = condiçãoPagamentoSelecionada.Chave;
                // APrazo needs a positive installment count before the cart's parcels are mapped
                // in; without one, Venda keeps whatever parcels it had. Every other condition
                // clears them.
                if (Venda.CondiçãoDePagamento == CondiçãoDePagamentoEnum.APrazo)
                {
                    if (quantidadeParcelasSelecionada?.Chave > 0)
                    {
                        Venda.AtualizarParcelas(_mapper.Map<IEnumerable<VendaParcela>>(Carrinho.Parcelas));
                    }
                }
                else
                {
                    Venda.LimparParcelas();
                }
            }
            else
            {
                Venda.CondiçãoDePagamento = CondiçãoDePagamentoEnum.Inválida;
            }

            // Raised here because Venda is changed in place, so its setter never fires.
            RaisePropertyChanged(nameof(VendaEstáVálida));
            RaisePropertyChanged(nameof(PossuiParcelasSelecionadas));
        }

        private async Task NavegarParaListaDeClientes()
        {
            // The chosen client returns to this page as "ClienteSelecionado", which OnNavigatedTo
            // copies into the cart.
            await _navigationService.NavigateAsync("NavigationPage/BuscaClientesPage", null, true);
        }

        /// <summary>
        /// Pads the installation number to at least four digits and appends the repository's
        /// sequence value as text. Example: installation 7 and sequence 123 give "0007" plus "123",
        /// which is "0007123".
        /// </summary>
        private async Task<string> MontarNumeroDeVendaCompleto(int numeroInstalacao)
        {
            var sequenciadorVenda = await _vendasRepositório.ObterNumeroDeVenda();
            var numeroInstalacaoFormatado = $"{numeroInstalacao:0000}";
            var vendaCompleta = $"{numeroInstalacaoFormatado}{sequenciadorVenda}";
            return vendaCompleta;
        }
    }
}

/*
 * Drives a page for recording payment on one installment receivable. It loads the receivable, its
 * sale and earlier partial payments, lets the user pick a payment method through a popup, and
 * saves full, partial or zero-value settlements. Recebível holds the loaded values, and
 * RecebívelEmEdição starts as the same instance; it is replaced when a partial payment is
 * confirmed. Salvar either stores the edited fields only, flags a blocked payment method, or
 * routes through TentarRegistrarPagamento to confirmation dialogs and RegistrarRecebido, and each
 * persisting path then triggers the sale synchronizers. The commands read Recebível and IdVenda,
 * which InitializeAsync fills.
 */
using AutoMapper;
using MvvmHelpers;
using Nito.Mvvm;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Quartz;
using Eldavo.RalveNix.Core.Factories.Opções;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.RecursosAparelho;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    /// <summary>
    /// Prism calls InitializeAsync to load the data, and calls the INavigatedAware methods on
    /// entering and leaving the page; returning from the payment-method popup also delivers the
    /// selection through OnNavigatedTo.
    /// </summary>
    public class DadosRecebimentoPageViewModel : BindableBase, IInitializeAsync, INavigatedAware
    {
        private readonly IMapper _mapper;
        private readonly IRecebíveisRepositório _recebíveisRepositório;
        private readonly IVendasRepositório _vendasRepositório;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IRecebidosRepositório _recebidosRepositório;
        private readonly IScheduler _scheduler;
        private readonly ICompartilhadorCobrança _compartilhadorCobrança;
        private readonly IVendaComLinkPagamentoMuxiRepositório _vendaLinksDePagamentoRepositório;
        private readonly ILinkDePagamentoService _linkDePagamentoService;
        private readonly IShare _share;
        private readonly IConnectivity _connectivity;
        /// <summary>
        /// Receivable as loaded. Its ValorRecebível is lowered locally after each saved partial
        /// payment and raised again when one is cancelled.
        /// </summary>
        private RecebívelViewModel _recebivel;
        /// <summary>
        /// Target of edits and of the zero-value save. It is the same instance as Recebível after
        /// initialization and after a partial save, and is replaced by the result of
        /// Recebível.Copiar() when the user confirms a partial payment.
        /// </summary>
        private RecebívelViewModel _recebivelEmEdição;
        /// <summary>
        /// Number shown for the partial payment being entered, kept as the existing partial count
        /// plus one.
        /// </summary>
        private int _númeroPagamentoParcialEmEdição;
        private ObservableRangeCollection<RecebidoViewModel> _recebidosParciais;
        private ControladorSeleçãoÚnica _controladorFormaPagamento;
        private ICommand _selecionarFormaPagamentoCommand;
        private ICommand _salvarCommand;
        private ICommand _exibirAlertaFormaDePagamentoCommand;
        private ICommand _validarPagamentoParcialCommand;
        private ICommand _inativarPagamentoParcialCommand;
        private ICommand _compartilharCobrançaCommand;
        /// <summary>
        /// Set by Salvar when it refuses Caderneta with a value, or a credit link with no shareable
        /// link. It is cleared when a new method is selected or a partial payment starts.
        /// </summary>
        private bool _tentouSalvarCadernetaOuLinkCrédito;
        private bool _valorDaParcelaEstáEmEdição;
        private bool _éPagamentoParcial;
        private bool _exibirCompartilharLinkPagamento;
        private string _textoToast;

        /// <summary>
        /// The setter also re-raises ApresentarÍconeAlertaModificação because that rule reads this
        /// receivable's payment method.
        /// </summary>
        public RecebívelViewModel Recebível
        {
            get => _recebivel;
            set
            {
                if (object.Equals(_recebivel, value))
                {
                    return;
                }

                _recebivel = value;
                OnPropertyChanged(nameof(ApresentarÍconeAlertaModificação));
                OnPropertyChanged(nameof(Recebível));
            }
        }

        /// <summary>
        /// The setter re-raises the partial-payment icon rule, which reads this receivable's
        /// payment method.
        /// </summary>
        public RecebívelViewModel RecebívelEmEdição
        {
            get => _recebivelEmEdição;
            set
            {
                if (object.Equals(_recebivelEmEdição, value))
                {
                    return;
                }

                _recebivelEmEdição = value;
                OnPropertyChanged(nameof(ApresentarÍconeAlertaModificaçãoPagamentoParcial));
                OnPropertyChanged(nameof(RecebívelEmEdição));
            }
        }

        public int NúmeroPagamentoParcialEmEdição
        {
            get => _númeroPagamentoParcialEmEdição;
            set
            {
                if (_númeroPagamentoParcialEmEdição == value)
                {
                    return;
                }

                _númeroPagamentoParcialEmEdição = value;
                OnPropertyChanged(nameof(NúmeroPagamentoParcialEmEdição));
            }
        }

        public ObservableRangeCollection<RecebidoViewModel> RecebidosParciais
        {
            get => _recebidosParciais;
            set
            {
                if (object.Equals(_recebidosParciais, value))
                {
                    return;
                }

                _recebidosParciais = value;
                OnPropertyChanged(nameof(RecebidosParciais));
            }
        }

        public ControladorSeleçãoÚnica ControladorFormaPagamento
        {
            get => _controladorFormaPagamento;
            set
            {
                if (object.Equals(_controladorFormaPagamento, value))
                {
                    return;
                }

                _controladorFormaPagamento = value;
                OnPropertyChanged(nameof(ControladorFormaPagamento));
            }
        }

        public Command<RecebívelViewModel> SelecionarDataDeVencimentoCommand { get; }

        public ICommand SelecionarFormaPagamentoCommand
        {
            get => _selecionarFormaPagamentoCommand;
            set
            {
                if (object.Equals(_selecionarFormaPagamentoCommand, value))
                {
                    return;
                }

                _selecionarFormaPagamentoCommand = value;
                OnPropertyChanged(nameof(SelecionarFormaPagamentoCommand));
            }
        }

        public ICommand SalvarCommand
        {
            get => _salvarCommand;
            set
            {
                if (object.Equals(_salvarCommand, value))
                {
                    return;
                }

                _salvarCommand = value;
                OnPropertyChanged(nameof(SalvarCommand));
            }
        }

        public ICommand ExibirAlertaFormaDePagamentoCommand
        {
            get => _exibirAlertaFormaDePagamentoCommand;
            set
            {
                if (object.Equals(_exibirAlertaFormaDePagamentoCommand, value))
                {
                    return;
                }

                _exibirAlertaFormaDePagamentoCommand = value;
                OnPropertyChanged(nameof(ExibirAlertaFormaDePagamentoCommand));
            }
        }

        public ICommand ValidarPagamentoParcialCommand
        {
            get => _validarPagamentoParcialCommand;
            set
            {
                if (object.Equals(_validarPagamentoParcialCommand, value))
                {
                    return;
                }

                _validarPagamentoParcialCommand = value;
                OnPropertyChanged(nameof(ValidarPagamentoParcialCommand));
            }
        }

        public ICommand EditaValorPagamentoParcialCommand { get; }

        public ICommand InativarPagamentoParcialCommand
        {
            get => _inativarPagamentoParcialCommand;
            set
            {
                if (object.Equals(_inativarPagamentoParcialCommand, value))
                {
                    return;
                }

                _inativarPagamentoParcialCommand = value;
                OnPropertyChanged(nameof(InativarPagamentoParcialCommand));
            }
        }

        public ICommand CompartilharCobrançaCommand
        {
            get => _compartilharCobrançaCommand;
            set
            {
                if (object.Equals(_compartilharCobrançaCommand, value))
                {
                    return;
                }

                _compartilharCobrançaCommand = value;
                OnPropertyChanged(nameof(CompartilharCobrançaCommand));
            }
        }

        public ICommand CompartilharLinkDePagamentoCommand { get; }

        public bool TentouSalvarCadernetaOuLinkCrédito
        {
            get => _tentouSalvarCadernetaOuLinkCrédito;
            set
            {
                if (_tentouSalvarCadernetaOuLinkCrédito == value)
                {
                    return;
                }

                _tentouSalvarCadernetaOuLinkCrédito = value;
                OnPropertyChanged(nameof(TentouSalvarCadernetaOuLinkCrédito));
            }
        }

        public bool ValorDaParcelaEstáEmEdição
        {
            get => _valorDaParcelaEstáEmEdição;
            set
            {
                if (_valorDaParcelaEstáEmEdição == value)
                {
                    return;
                }

                _valorDaParcelaEstáEmEdição = value;
                OnPropertyChanged(nameof(ValorDaParcelaEstáEmEdição));
            }
        }

        /// <summary>
        /// Both alert-icon rules branch on this flag, so both computed properties are re-raised
        /// with it.
        /// </summary>
        public bool ÉPagamentoParcial
        {
            get => _éPagamentoParcial;
            set
            {
                if (_éPagamentoParcial == value)
                {
                    return;
                }

                _éPagamentoParcial = value;
                OnPropertyChanged(nameof(ApresentarÍconeAlertaModificação));
                OnPropertyChanged(nameof(ApresentarÍconeAlertaModificaçãoPagamentoParcial));
                OnPropertyChanged(nameof(ÉPagamentoParcial));
            }
        }

        /// <summary>
        /// When this is false, the credit-link branches of both icon rules and of Salvar apply, so
        /// both icon properties are re-raised.
        /// </summary>
        public bool ExibirCompartilharLinkPagamento
        {
            get => _exibirCompartilharLinkPagamento;
            set
            {
                if (_exibirCompartilharLinkPagamento == value)
                {
                    return;
                }

                _exibirCompartilharLinkPagamento = value;
                OnPropertyChanged(nameof(ApresentarÍconeAlertaModificação));
                OnPropertyChanged(nameof(ApresentarÍconeAlertaModificaçãoPagamentoParcial));
                OnPropertyChanged(nameof(ExibirCompartilharLinkPagamento));
            }
        }

        /// <summary>
        /// Every caller sets this before publishing ExibirToastEvent, so whatever handles the event
        /// reads the new message.
        /// </summary>
        public string TextoToast
        {
            get => _textoToast;
            set
            {
                if (string.Equals(_textoToast, value, StringComparison.Ordinal))
                {
                    return;
                }

                _textoToast = value;
                OnPropertyChanged(nameof(TextoToast));
            }
        }

        /// <summary>
        /// Evaluated on every get. The setters of the properties it reads raise it. Example:
        /// Caderneta outside partial mode gives true; LinkDePagamentoCrédito while the share option
        /// is visible gives false.
        /// </summary>
        public bool ApresentarÍconeAlertaModificação => AplicarRegraApresentarÍconeAlertaModificação();

        /// <summary>
        /// Same pattern as the property above, but it reads RecebívelEmEdição and the Caderneta
        /// branch applies only during a partial payment.
        /// </summary>
        public bool ApresentarÍconeAlertaModificaçãoPagamentoParcial => AplicarRegraApresentarÍconeAlertaModificaçãoPagamentoParcial();

        /// <summary>
        /// Creates the payment-method single-selection controller and all commands.
        /// RecebidosParciais starts as an empty collection, so its Count is usable before
        /// InitializeAsync replaces it.
        /// </summary>
        public DadosRecebimentoPageViewModel(
            IMapper mapper,
            IRecebíveisRepositório recebíveisRepositório,
            IEventAggregator eventAggregator,
            IVendasRepositório vendasRepositório,
            IControladorSeleçãoÚnicaFactory controladorSeleçãoÚnicaFactory,
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IRecebidosRepositório recebidosRepositório,
            IScheduler scheduler,
            ICompartilhadorCobrança compartilhadorCobrança,
            IVendaComLinkPagamentoMuxiRepositório vendaLinksDePagamentoRepositório,
            ILinkDePagamentoService linkDePagamentoService,
            IShare share,
            IConnectivity connectivity)
        {
            _mapper = mapper;
            _recebíveisRepositório = recebíveisRepositório;
            _eventAggregator = eventAggregator;
            _vendasRepositório = vendasRepositório;
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _recebidosRepositório = recebidosRepositório;
            _scheduler = scheduler;
            _compartilhadorCobrança = compartilhadorCobrança;
            _vendaLinksDePagamentoRepositório = vendaLinksDePagamentoRepositório;
            _linkDePagamentoService = linkDePagamentoService;
            _share = share;
            _connectivity = connectivity;

            ControladorFormaPagamento = controladorSeleçãoÚnicaFactory.CriarControlador(TipoControladorSeleçãoÚnicaEnum.FormaPagamento);

            SelecionarDataDeVencimentoCommand = new Command<RecebívelViewModel>(SelecionarDataDeVencimento);
            SelecionarFormaPagamentoCommand = new Command(async () => await SelecionarFormaPagamento());
            // Salvar is the only command built as an AsyncCommand; the others are Command wrappers
            // around async lambdas.
            SalvarCommand = new AsyncCommand(async () => await Salvar());
            ExibirAlertaFormaDePagamentoCommand = new Command(async () => await ExibirAlertaFormaDePagamento());
            ValidarPagamentoParcialCommand = new Command(async () => await ValidarPagamentoParcial());
            EditaValorPagamentoParcialCommand = new Command(InverterCampoValorPagamentoParcial);
            InativarPagamentoParcialCommand = new Command<RecebidoViewModel>(async (RecebidoViewModel recebidoParcial) => await InativarPagamentoParcial(recebidoParcial));
            CompartilharCobrançaCommand = new Command(async () => await CompartilharCobrança());
            CompartilharLinkDePagamentoCommand = new Command(async () => await CompartilharLinkDePagamento());

            RecebidosParciais = new ObservableRangeCollection<RecebidoViewModel>();
        }

        /// <summary>
        /// The order is required. Recebível must be set before CarregarInformaçõesDaVenda writes
        /// the client name, installment count and IdVenda into it, and IdVenda must be filled
        /// before the link-visibility check that uses it.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            var vendaRecebível = await _recebíveisRepositório.ObterRecebível(parameters.GetValueOrDefault<Guid>("RecebívelSelecionado"));
            Recebível = _mapper.Map<RecebívelViewModel>(vendaRecebível);
            // Both properties now reference one object, so edits made through RecebívelEmEdição
            // also change Recebível until a partial payment replaces it.
            RecebívelEmEdição = Recebível;

            await CarregarInformaçõesDaVenda(vendaRecebível);

            await CarregarRecebidosParciais(vendaRecebível);

            ExibirCompartilharLinkPagamento = await _linkDePagamentoService.UsuárioPodeVisualizarLinkDePagamentoDaVenda(Recebível.IdVenda);
        }

        /// <summary>
        /// Re-enables the menu gesture that OnNavigatedTo disables, keeping the two calls paired.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }

        /// <summary>
        /// Runs on first arrival and on return from the popup. Only a return tagged
        /// TipoPopupLista.FormasPagamento applies a selection.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);

            var tipoPopupLista = parameters.GetValueOrDefault<TipoPopupLista>("TipoPopupLista");
            if (tipoPopupLista == TipoPopupLista.FormasPagamento)
            {
                // Changing away from a payment link whose share option is visible discards that
                // link, so the user must confirm first. Declining returns before the controller or
                // the receivable is touched.
                if ((RecebívelEmEdição?.FormaDePagamentoÉLinkDePagamento ?? false) && ExibirCompartilharLinkPagamento)
                {
                    var algunsCamposPodemPerderDados = await _pageDialogService.DisplayAlertAsync(
                        AppResources.DesejaModificar,
                        AppResources.EssaModificaçãoNãoPoderáSerDesfeitaVocêPerderáLinkDePagamento,
                        AppResources.Modificar,
                        AppResources.Não);

                    if (!algunsCamposPodemPerderDados)
                    {
                        return;
                    }

                    // After this, the share option stays hidden, and the icon rules and Salvar
                    // treat a credit link as having no shareable link.
                    ExibirCompartilharLinkPagamento = false;
                }

                // Only an option keyed by FormaDePagamentoEnum is copied into RecebívelEmEdição;
                // any other selected item leaves its method unchanged.
                ControladorFormaPagamento.AtualizarSeleção(parameters, tipoPopupLista);
                if (ControladorFormaPagamento.ItemSelecionado is OpçãoSeleçãoÚnica<FormaDePagamentoEnum> item)
                {
                    RecebívelEmEdição.FormaDePagamento = item.Chave;
                }

                // A newly chosen method clears the flag from an earlier refused save.
                TentouSalvarCadernetaOuLinkCrédito = false;

                RaisePropertyChanged(nameof(ApresentarÍconeAlertaModificação));
                RaisePropertyChanged(nameof(ApresentarÍconeAlertaModificaçãoPagamentoParcial));
            }
        }

        /// <summary>
        /// Uses the loaded Recebível, not the edited one. Example: Caderneta while
        /// ÉPagamentoParcial is false shows the icon, and switching into partial mode hides it.
        /// </summary>
        private bool AplicarRegraApresentarÍconeAlertaModificação()
        {
            return (Recebível?.FormaDePagamento == FormaDePagamentoEnum.Caderneta && !ÉPagamentoParcial) ||
                (Recebível?.FormaDePagamento == FormaDePagamentoEnum.LinkDePagamentoCrédito && !ExibirCompartilharLinkPagamento);
        }

        /// <summary>
        /// Example: during a partial payment with Caderneta selected, this rule gives true while
        /// the main icon rule gives false for the same method.
        /// </summary>
        private bool AplicarRegraApresentarÍconeAlertaModificaçãoPagamentoParcial()
        {
            return (RecebívelEmEdição.FormaDePagamento == FormaDePagamentoEnum.Caderneta && ÉPagamentoParcial) ||
                (RecebívelEmEdição.FormaDePagamento == FormaDePagamentoEnum.LinkDePagamentoCrédito && !ExibirCompartilharLinkPagamento);
        }

        /// <summary>
        /// The stored link is tried first, as long as it is not expired; that path needs no
        /// network. Only when there is no usable stored link does connectivity matter. Example: an
        /// expired stored link while offline gives the VocePrecisaDeInternetLinkPagamento toast,
        /// and the partner is called only with internet access.
        /// </summary>
        private async Task CompartilharLinkDePagamento()
        {
            Venda venda = await _vendasRepositório.ObterVenda(Recebível.IdVenda);
            var urlDePagamento = await _vendaLinksDePagamentoRepositório.Obter(venda);
            if (urlDePagamento != null && !urlDePagamento.LinkDePagamentoExpirado())
            {
                await AbrirJanelaDeCompartilhamento(urlDePagamento.LinkDePagamento);
            }
            else if (_connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                TextoToast = AppResources.VocePrecisaDeInternetLinkPagamento;
                _eventAggregator.GetEvent<ExibirToastEvent>().Publish();
            }
            else
            {
                await TentarObterLinkDePagamentoNoParceiro(venda);
            }
        }

        /// <summary>
        /// A null result and an empty link both end in the generic error toast. Only a non-empty
        /// link opens the share sheet.
        /// </summary>
        private async Task TentarObterLinkDePagamentoNoParceiro(Venda venda)
        {
            var linkDePagamento = await _linkDePagamentoService.ObterLinkDePagamentoNoParceiroExterno(venda);
            if (string.IsNullOrEmpty(linkDePagamento?.LinkDePagamento))
            {
                TextoToast = AppResources.OcorreuUmErroTenteNovamente;
                _eventAggregator.GetEvent<ExibirToastEvent>().Publish();

                return;
            }
            await AbrirJanelaDeCompartilhamento(linkDePagamento.LinkDePagamento);
        }

        /// <summary>
        /// The message is the localized prefix, a colon, a line break, then the URL.
        /// </summary>
        private async Task AbrirJanelaDeCompartilhamento(string urlDePagamento)
        {
            await _share.RequestAsync(new ShareTextRequest
            {
                Text = $"{AppResources.SegueOLinkDePagamentoDaSuaCompra}: \n{urlDePagamento}",
                Title = AppResources.CompartilharLinkDePagamento,
            });
        }

        /// <summary>
        /// Shares using the loaded Recebível, not RecebívelEmEdição.
        /// </summary>
        private async Task CompartilharCobrança()
        {
            await _compartilhadorCobrança.CompartilharCobrança(Recebível);
        }

        /// <summary>
        /// Each call flips the value-editing state, so the command works as a toggle.
        /// </summary>
        private void InverterCampoValorPagamentoParcial()
        {
            ValorDaParcelaEstáEmEdição = !ValorDaParcelaEstáEmEdição;
        }

        /// <summary>
        /// A partial payment means 0 &lt; ValorRecebido &lt; ValorRecebível on Recebível. Example:
        /// with 100 due, entering 40 opens the dialog; entering 0, 100 or 120 returns without any
        /// change.
        /// </summary>
        private async Task ValidarPagamentoParcial()
        {
            var éPagamentoParcial = Recebível.ValorRecebido > 0 && Recebível.ValorRecebido < Recebível.ValorRecebível;
            if (!éPagamentoParcial)
            {
                return;
            }

            const string titulo = "Pagamento parcial?";
            const string detalhe = "Ao colocar um valor menor da parcela ela continuará em aberto.";

            var descontandoPagamento = await _pageDialogService.DisplayAlertAsync(titulo, detalhe, "Sim", "Voltar");
            if (!descontandoPagamento)
            {
                // Declining clears the typed value, so the installment is not treated as partly
                // paid.
                Recebível.ValorRecebido = 0;
                return;
            }

            // From here, edits go to the object returned by Copiar(), and Recebível keeps the
            // values that were checked above.
            RecebívelEmEdição = Recebível.Copiar();

            ÉPagamentoParcial = éPagamentoParcial;

            // Partial payment and forced full settlement are handled as exclusive in
            // TentarRegistrarPagamento, so the force flag is cleared here.
            Recebível.ForçarBaixaTotal = false;
            TentouSalvarCadernetaOuLinkCrédito = false;

            AtualizarNúmeroParcelaDoPagamentoParcial();

            RaisePropertyChanged(nameof(ApresentarÍconeAlertaModificaçãoPagamentoParcial));
        }

        /// <summary>
        /// Example: with two recorded partial payments, the one being entered is numbered 3.
        /// </summary>
        private void AtualizarNúmeroParcelaDoPagamentoParcial()
        {
            NúmeroPagamentoParcialEmEdição = RecebidosParciais.Count + 1;
        }

        /// <summary>
        /// Only the credit-link and Caderneta methods have a message; other methods show no alert.
        /// An exclamation mark is appended to whichever title is chosen.
        /// </summary>
        private async Task ExibirAlertaFormaDePagamento()
        {
            string titulo = string.Empty;
            string detalhe = string.Empty;

            if (Recebível?.FormaDePagamento == FormaDePagamentoEnum.LinkDePagamentoCrédito)
            {
                titulo = AppResources.AltereSuaFormaDePagamento;
                detalhe = AppResources.DevidoÀMudançasEmOutrasParcelasEssaFormaDePagamentoDeveSerAlterada;
            }
            else if (Recebível?.FormaDePagamento == FormaDePagamentoEnum.Caderneta)
            {
                titulo = Recebível.FormaDePagamento.ParaTexto();
                detalhe = AppResources.ModifiqueAFormaDePagamentoParaOQueRealmenteAPessoaPagou;
            }
            else
            {
                return;
            }

            await _pageDialogService.DisplayAlertAsync($"{titulo}!", detalhe, AppResources.Ok);
        }

        /// <summary>
        /// In partial mode every option is re-enabled and then Caderneta is disabled. Both link
        /// options are disabled on every call. The current edited method is preselected, and the
        /// user's choice comes back through OnNavigatedTo.
        /// </summary>
        private async Task SelecionarFormaPagamento()
        {
            if (ÉPagamentoParcial)
            {
                ControladorFormaPagamento.ReabilitarTodasAsOpções();
                ControladorFormaPagamento.DesabilitarOpção(FormaDePagamentoEnum.Caderneta);
            }

            ControladorFormaPagamento.DesabilitarOpção(FormaDePagamentoEnum.LinkDePagamentoCrédito);
            ControladorFormaPagamento.DesabilitarOpção(FormaDePagamentoEnum.LinkDePagamentoDébito);

            ControladorFormaPagamento.SelecionarOpção(RecebívelEmEdição?.FormaDePagamento);
            await _navigationService.NavigateAsync(
                "PopupRadioButtonList",
                new NavigationParameters
                {
                    { "RadioButtonListItemsSource", ControladorFormaPagamento.Opções },
                    { "TipoPopupLista", TipoPopupLista.FormasPagamento },
                });
        }

        private async Task Salvar()
        {
            // Outside partial mode, with a zero value and no forced settlement, no payment is
            // recorded. The edited fields are mapped onto the stored receivable, and its receipt
            // date is copied to the sale installment; then sync runs, RecebívelAtualizadoEvent is
            // published, and the page goes back.
            var desejaDarBaixaComValoresZerados = !ÉPagamentoParcial && RecebívelEmEdição.ValorRecebido == 0 && !RecebívelEmEdição.ForçarBaixaTotal;
            if (desejaDarBaixaComValoresZerados)
            {
                var recebívelDoBanco = await _recebíveisRepositório.ObterRecebível(RecebívelEmEdição.IdParcela);
                var recebívelComValoresAtualizados = _mapper.Map(RecebívelEmEdição, recebívelDoBanco);

                var parcela = await _vendasRepositório.ObterParcelaVenda(RecebívelEmEdição.IdParcela);
                parcela.DataRecebimento = recebívelComValoresAtualizados.DataRecebimento;

                await _recebíveisRepositório.AtualizarRecebível(recebívelComValoresAtualizados);

                await _vendasRepositório.AtualizarParcela(parcela);

                await _scheduler.TriggerSincronizadoresVenda();

                _eventAggregator.GetEvent<RecebívelAtualizadoEvent>().Publish(recebívelComValoresAtualizados);
                await _navigationService.GoBackAsync();
                return;
            }

            // Caderneta with a positive value, or a credit link with the share option hidden,
            // cannot be saved here. The flag is set and the method returns without persisting or
            // syncing.
            var desejaRegistrarCadernetaOuLinkDePagamento =
                (RecebívelEmEdição.FormaDePagamento == FormaDePagamentoEnum.Caderneta && RecebívelEmEdição.ValorRecebido > 0) ||
                (RecebívelEmEdição.FormaDePagamento == FormaDePagamentoEnum.LinkDePagamentoCrédito && !ExibirCompartilharLinkPagamento);
            if (desejaRegistrarCadernetaOuLinkDePagamento)
            {
                TentouSalvarCadernetaOuLinkCrédito = true;
                return;
            }

            // Sync is triggered after every registration path, including ones where the user
            // declined a dialog or the page only went back.
            await TentarRegistrarPagamento();

            await _scheduler.TriggerSincronizadoresVenda();
        }

        /// <summary>
        /// Maps Recebível onto the stored receivable and RecebívelEmEdição into a VendaRecebido,
        /// then passes the force flag. In partial mode the page stays open with a refreshed list;
        /// otherwise it navigates back.
        /// </summary>
        private async Task RegistrarRecebido()
        {
            var recebívelDoBanco = await _recebíveisRepositório.ObterRecebível(Recebível.IdParcela);
            await _recebíveisRepositório.RegistrarRecebido(
                _mapper.Map(Recebível, recebívelDoBanco),
                _mapper.Map<VendaRecebido>(RecebívelEmEdição),
                Recebível.ForçarBaixaTotal);

            if (ÉPagamentoParcial)
            {
                await CarregarRecebidosParciaisEAtualizarRecebível(recebívelDoBanco);

                ÉPagamentoParcial = false;
                return;
            }

            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Example: with 100 due and a saved partial payment of 40, Recebível shows 60 due and 0
        /// received, and editing continues on Recebível itself. The subtraction reads
        /// RecebívelEmEdição before it is repointed, so the step order matters.
        /// </summary>
        private async Task CarregarRecebidosParciaisEAtualizarRecebível(VendaRecebível recebívelDoBanco)
        {
            RetirarPagamentoParcialDoModoDeEdição();

            await CarregarRecebidosParciais(recebívelDoBanco);

            Recebível.ValorRecebível -= RecebívelEmEdição.ValorRecebido;
            Recebível.ValorRecebido = 0;

            RecebívelEmEdição = Recebível;
        }

        private void RetirarPagamentoParcialDoModoDeEdição()
        {
            ÉPagamentoParcial = false;
        }

        /// <summary>
        /// Partial mode takes precedence over forced full settlement; with neither set, the payment
        /// is registered without a dialog.
        /// </summary>
        private async Task TentarRegistrarPagamento()
        {
            if (ÉPagamentoParcial)
            {
                await TratarPagamentoParcial();
            }
            else if (Recebível.ForçarBaixaTotal)
            {
                await ConfirmarBaixaTotal();
            }
            else
            {
                await RegistrarRecebido();
            }
        }

        /// <summary>
        /// Example with 100 due: 0 goes back without saving, 40 asks to confirm a partial payment,
        /// and 100 or more is registered directly.
        /// </summary>
        private async Task TratarPagamentoParcial()
        {
            if (RecebívelEmEdição.ValorRecebido == 0)
            {
                await _navigationService.GoBackAsync();
            }
            else if (RecebívelEmEdição.ValorRecebido < RecebívelEmEdição.ValorRecebível)
            {
                await ConfirmarRecebimentoParcial();
            }
            else
            {
                await RegistrarRecebido();
            }
        }

        /// <summary>
        /// Only the "Salvar" choice registers the payment. "Voltar" leaves every value unchanged.
        /// </summary>
        private async Task ConfirmarBaixaTotal()
        {
            const string titulo = "Dar baixa na parcela?";
            const string detalhe = "A parcela será considerada como paga.";

            var descontandoPagamento = await _pageDialogService.DisplayAlertAsync(titulo, detalhe, "Salvar", "Voltar");
            if (descontandoPagamento)
            {
                await RegistrarRecebido();
            }
        }

        /// <summary>
        /// As with forced settlement, only a confirmed dialog calls RegistrarRecebido.
        /// </summary>
        private async Task ConfirmarRecebimentoParcial()
        {
            const string titulo = "Salvar pagamento parcial?";
            const string detalhe = "A parcela vai continuar em aberto e um pagamento parcial será descontado.";

            var descontandoPagamento = await _pageDialogService.DisplayAlertAsync(titulo, detalhe, "Salvar", "Voltar");
            if (descontandoPagamento)
            {
                await RegistrarRecebido();
            }
        }

        /// <summary>
        /// Publishes the event with no payload; the installment argument is not used.
        /// </summary>
        private void SelecionarDataDeVencimento(RecebívelViewModel parcela)
        {
            _eventAggregator.GetEvent<SelecionarDataDeVencimentoEvent>().Publish();
        }

        /// <summary>
        /// Fills values that the receivable mapping does not provide: client name, installment
        /// count from the sale's Parcelas, and the sale id that link checks and sharing read later.
        /// </summary>
        private async Task CarregarInformaçõesDaVenda(VendaRecebível vendaRecebível)
        {
            var venda = await _vendasRepositório.ObterVendaDoRecebível(vendaRecebível);
            Recebível.NomeCliente = venda.NomeCliente;
            Recebível.TotalParcelas = venda.Parcelas.Count;
            Recebível.IdVenda = venda.Id;
        }

        /// <summary>
        /// Replaces the collection instance, so the view sees a property change, then numbers the
        /// items.
        /// </summary>
        private async Task CarregarRecebidosParciais(VendaRecebível vendaRecebível)
        {
            var recebidos = await _recebidosRepositório.ObterRecebidos(vendaRecebível.Parcela, null);
            RecebidosParciais = _mapper.Map<ObservableRangeCollection<RecebidoViewModel>>(recebidos);

            AtualizarNúmeroParcelaDosRecebidosParciais();
        }

        /// <summary>
        /// Numbers descend with position. Example: three items at indexes 0, 1 and 2 get 3, 2 and
        /// 1.
        /// </summary>
        private void AtualizarNúmeroParcelaDosRecebidosParciais()
        {
            for (var i = 0; i < RecebidosParciais.Count; i++)
            {
                RecebidosParciais[i].NúmeroParcela = RecebidosParciais.Count - i;
            }
        }

        /// <summary>
        /// After confirmation, the stored receivable and payment are loaded, the view-model values
        /// are mapped onto them, and the payment is inactivated. The local list is then updated,
        /// both numberings are refreshed, and the amount is restored. Example: with 60 due,
        /// cancelling a 40 partial payment shows 100 due. Finally, sync runs and the edited value
        /// is cleared.
        /// </summary>
        private async Task InativarPagamentoParcial(RecebidoViewModel recebidoParcial)
        {
            const string titulo = "Cancelar esse pagamento?";
            const string detalhe = "O pagamento parcial será cancelado e o valor pago voltará para o valor a receber.";

            var descontandoPagamento = await _pageDialogService.DisplayAlertAsync(titulo, detalhe, "Salvar", "Voltar");
            if (descontandoPagamento)
            {
                var recebívelDoBanco = await _recebíveisRepositório.ObterRecebível(Recebível.IdParcela);
                var recebidoDoBanco = await _recebidosRepositório.ObterRecebido(recebidoParcial.Id);

                await _recebíveisRepositório
                    .InativarRecebido(_mapper.Map(Recebível, recebívelDoBanco), _mapper.Map(recebidoParcial, recebidoDoBanco));

                RecebidosParciais.Remove(recebidoParcial);

                AtualizarNúmeroParcelaDosRecebidosParciais();
                AtualizarNúmeroParcelaDoPagamentoParcial();

                Recebível.ValorRecebível += recebidoParcial.ValorRecebido;

                await _scheduler.TriggerSincronizadoresVenda();

                RecebívelEmEdição.ValorRecebido = 0;
            }
        }
    }
}

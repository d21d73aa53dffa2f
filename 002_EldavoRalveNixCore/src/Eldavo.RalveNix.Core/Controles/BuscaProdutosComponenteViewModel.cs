/*
 * Drives a product search screen that the app navigates to and that returns the chosen products to
 * the page that opened it. A search clears the list and runs one query: the online repository with
 * the filter DTO when there is internet and search text, otherwise the local repository. The local
 * route then also fetches stock data for the loaded products. Later pages of 50 arrive through the
 * remaining-items command. Products are picked either singly, which navigates back at once, or by
 * toggling several and confirming. Popups for stock, status and ordering return their choices
 * through OnNavigatedTo, which then repeats the search. A single cancellation source is shared by
 * the search, the batch stock lookups and the sleep handler.
 */
using AutoMapper;
using BarcodeScanner;
using MvvmHelpers;
using Nito.Mvvm;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.AppModel;
using Prism.Behaviors;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;

namespace Eldavo.RalveNix.Core.Controles
{
    /// <summary>
    /// Prism view model that takes part in navigation (Initialize, OnNavigatedTo/From), in page
    /// teardown (Destroy) and in the app's sleep and resume events. Setters that hold derived
    /// properties also raise change notifications for those properties.
    /// </summary>
    public class BuscaProdutosComponenteViewModel : BindableBase, INavigatedAware, IDestructible, IApplicationLifecycleAware, IInitialize
    {
        #region Atributos

        private readonly INavigationService _navigationService;
        private readonly IProdutosRepositório _produtosRepositório;
        private readonly IMapper _mapper;
        private readonly IConnectivity _connectivity;
        private readonly IDeviceService _deviceService;
        private readonly IPermissions _permissions;
        private readonly IBarcodeScannerService _barcodeScanner;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPageDialogService _pageDialogService;
        private readonly IPreferences _preferences;
        private readonly IUserSession _userSession;
        private readonly IDadosEstoqueService _dadosEstoqueService;
        /// <summary>
        /// Scheduler that runs the batch stock continuations. By default it is the synchronization
        /// context of the thread that built the view model, so Produtos is changed on that context.
        /// </summary>
        private readonly TaskScheduler _taskScheduler;

        /// <summary>
        /// Matches a search text made of exactly ten digits and nothing else. Only such a text
        /// makes AdicionarTamanhoAosProdutosSeNecessário copy a size into the returned products.
        /// </summary>
        private const string _padrãoCódigo10Dígitos = "^\\d{10}$";

        #endregion Atributos

        #region BindableProperties

        /// <summary>
        /// One-based page index. Every new search resets it to 1, and the remaining-items command
        /// increments it before it fetches more.
        /// </summary>
        private int _páginaAtual = 1;
        private int _quantidadeColunasLayout;
        private string _textoDaBusca;
        private bool _estáPesquisando;
        private bool _fezBusca;
        private List<ProdutoViewModel> _produtosSelecionados;
        private ObservableRangeCollection<ProdutoViewModel> _produtos;
        private ObservableRangeCollection<FiltroStatusViewModel> _filtrosStatus;
        private ProdutoViewModel _produtoSelecionado;
        private bool _buscandoMaisProdutos;
        /// <summary>
        /// Set once a fetch returns fewer than 50 items or none at all. While it is set, the
        /// remaining-items command stops asking for more pages.
        /// </summary>
        private bool _paginafinal;
        private bool _permitirSeleçãoMultipla;
        /// <summary>
        /// Meant to keep CarregarDadosDoEstoquePendentes from starting a second batch stock lookup
        /// while one is pending.
        /// </summary>
        private bool consultandoEstoque;

        /// <summary>
        /// Shared by PesquisarProdutos, ObterCancellationToken and OnSleep. Each of them cancels
        /// the current source, and the first two also replace it, so starting one operation cancels
        /// whatever the previous token guarded.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Name of the last page this view model opened. OnNavigatedTo reads it to decide whether
        /// coming back should run the search again.
        /// </summary>
        private string _últimaPáginaNavegação;
        private int _filtrosSelecionadosPorEstoqueDoProduto;
        private int _filtrosSelecionadosPorStatusDoProduto;
        private FiltroOrdenacaoViewModel _ordenaçãoListaDeProdutos;
        private IControladorFiltroColeção _controladorFiltroColeção;
        /// <summary>
        /// The fixed ordering options sent to the radio-button popup, filled by
        /// ConfigurarTiposDeOrdenação.
        /// </summary>
        private IEnumerable<IRadioButtonItem> _tiposDeOrdenação;
        private bool _catálogoEstáSelecionado;
        private bool _buscandoProdutos;
        private ObservableCollection<FiltroTipoProdutoViewModel> _filtrosTipoProduto;
        private ObservableRangeCollection<FiltroFamíliaViewModel> _filtrosFamília;
        private ObservableRangeCollection<FiltroEstoqueViewModel> _filtrosEstoque;
        /// <summary>
        /// These selection lists, together with the integer stock and status ids, are copied into
        /// ProdutosRequestDTO for the online search.
        /// </summary>
        private List<int> _filtrosSelecionadosPorFamíliaDoProduto;
        private List<int> _filtrosSelecionadosPorCodigosProduto;
        private List<int> _filtrosSelecionadosPorTipoDoProduto;
        private List<int?> _filtrosSelecionadosPorEstiloDoProduto;
        private IControladorFiltroMaisFiltros _controladorFiltroMaisFiltros;
        private bool _exibirDadosDoEstoque;

        private Xamarin.Forms.Command _remainingItemsThresholdReachedCommand;
        private Xamarin.Forms.Command _alterarlayoutCommand;
        private ICommand _filtroEstoqueCommand;
        private ICommand _ordenaçãoCommand;
        private ICommand _filtroStatusCommand;

        /// <summary>
        /// Column count for the product grid. DefinirQuantidadeColunasGrid toggles it between 1 and
        /// 2.
        /// </summary>
        public int QuantidadeColunasLayout
        {
            get { return _quantidadeColunasLayout; }

            set
            {
                if (_quantidadeColunasLayout == value)
                {
                    return;
                }

                _quantidadeColunasLayout = value;
                OnPropertyChanged(nameof(QuantidadeColunasLayout));
            }
        }

        public string TextoDaBusca
        {
            get { return _textoDaBusca; }

            set
            {
                // Compares the text ordinally, so a change in letter case alone still counts as a
                // change and raises the notifications.
                if (string.Equals(_textoDaBusca, value, StringComparison.Ordinal))
                {
                    return;
                }

                _textoDaBusca = value;
                // PossuiFiltroSelecionado is computed from the text, so bindings to it need their
                // own notification.
                OnPropertyChanged(nameof(PossuiFiltroSelecionado));
                OnPropertyChanged(nameof(TextoDaBusca));
            }
        }

        public bool EstáPesquisando
        {
            get { return _estáPesquisando; }

            set
            {
                if (_estáPesquisando == value)
                {
                    return;
                }

                _estáPesquisando = value;
                OnPropertyChanged(nameof(EstáPesquisando));
            }
        }

        public bool FezBusca
        {
            get { return _fezBusca; }

            set
            {
                if (_fezBusca == value)
                {
                    return;
                }

                _fezBusca = value;
                // ExibirBotãoAdicionarProduto depends on this flag, so its binding is told to
                // refresh.
                OnPropertyChanged(nameof(ExibirBotãoAdicionarProduto));
                OnPropertyChanged(nameof(FezBusca));
            }
        }

        public List<ProdutoViewModel> ProdutosSelecionados
        {
            get { return _produtosSelecionados; }

            private set
            {
                // The list is compared by reference. Adding or removing items changes the same
                // instance and never reaches this setter, which is why RealizarSeleçãoMúltipla
                // raises the derived notifications itself.
                if (Equals(_produtosSelecionados, value))
                {
                    return;
                }

                _produtosSelecionados = value;
                OnPropertyChanged(nameof(ListaProdutosSelecionadosPossuiAlgumItem));
                OnPropertyChanged(nameof(TextoBotãoAdicionarProdutos));
                OnPropertyChanged(nameof(ProdutosSelecionados));
            }
        }

        public ObservableRangeCollection<ProdutoViewModel> Produtos
        {
            get { return _produtos; }

            set
            {
                if (Equals(_produtos, value))
                {
                    return;
                }

                _produtos = value;
                OnPropertyChanged(nameof(Produtos));
            }
        }

        public ObservableRangeCollection<FiltroStatusViewModel> FiltrosStatus
        {
            get { return _filtrosStatus; }

            set
            {
                if (Equals(_filtrosStatus, value))
                {
                    return;
                }

                _filtrosStatus = value;
                OnPropertyChanged(nameof(FiltrosStatus));
            }
        }

        public ProdutoViewModel ProdutoSelecionado
        {
            get { return _produtoSelecionado; }
            set
            {
                if (Equals(_produtoSelecionado, value))
                {
                    return;
                }

                _produtoSelecionado = value;
                OnPropertyChanged(nameof(ProdutoSelecionado));
            }
        }

        public bool BuscandoMaisProdutos
        {
            get { return _buscandoMaisProdutos; }

            set
            {
                if (_buscandoMaisProdutos == value)
                {
                    return;
                }

                _buscandoMaisProdutos = value;
                OnPropertyChanged(nameof(BuscandoMaisProdutos));
            }
        }

        public bool PermitirSeleçãoMultipla
        {
            get { return _permitirSeleçãoMultipla; }

            set
            {
                if (_permitirSeleçãoMultipla == value)
                {
                    return;
                }

                _permitirSeleçãoMultipla = value;
                OnPropertyChanged(nameof(ExibirBotãoAdicionarProduto));
                OnPropertyChanged(nameof(PermitirSeleçãoMultipla));
            }
        }

        /// <summary>
        /// Calls Any on the list with no null check, so it relies on the constructor assigning an
        /// empty list.
        /// </summary>
        public bool ListaProdutosSelecionadosPossuiAlgumItem => ProdutosSelecionados.Any();

        /// <summary>
        /// The add button is shown only in multiple-selection mode and only after at least one
        /// search has finished.
        /// </summary>
        public bool ExibirBotãoAdicionarProduto => PermitirSeleçãoMultipla && FezBusca;

        public string TextoBotãoAdicionarProdutos
        {
            get
            {
                // With three products selected, this gives the AdicionarProdutos text followed by
                // " (3)". With none selected it gives the singular AdicionarProduto text.
                return ProdutosSelecionados.Any()
                    ? string.Format("{0} ({1})", AppResources.AdicionarProdutos, ProdutosSelecionados.Count())
                    : AppResources.AdicionarProduto;
            }
        }

        public string MensagemListaVazia
        {
            get
            {
                // Reads connectivity each time it is evaluated. The search methods raise a change
                // for it after they run, so the empty-list message matches the network state at
                // that moment.
                return _connectivity.NetworkAccess == NetworkAccess.Internet
                    ? EldavoMensagens.MensagemPadrãoProdutoNãoEncontrado
                    : EldavoMensagens.MensagemPadrãoProdutoNãoEncontradoSemInternet;
            }
        }

        public string ÚltimaPáginaNavegação
        {
            get { return _últimaPáginaNavegação; }
            set
            {
                if (string.Equals(_últimaPáginaNavegação, value, StringComparison.Ordinal))
                {
                    return;
                }

                _últimaPáginaNavegação = value;
                OnPropertyChanged(nameof(ÚltimaPáginaNavegação));
            }
        }

        /// <summary>
        /// Holds the Id of the selected stock filter, or 0 when none is selected, because
        /// FirstOrDefault over ints yields 0.
        /// </summary>
        public int FiltrosSelecionadosPorEstoqueDoProduto
        {
            get { return _filtrosSelecionadosPorEstoqueDoProduto; }
            set
            {
                if (_filtrosSelecionadosPorEstoqueDoProduto == value)
                {
                    return;
                }

                _filtrosSelecionadosPorEstoqueDoProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorEstoqueDoProduto));
            }
        }

        public int FiltrosSelecionadosPorStatusDoProduto
        {
            get { return _filtrosSelecionadosPorStatusDoProduto; }
            set
            {
                if (_filtrosSelecionadosPorStatusDoProduto == value)
                {
                    return;
                }

                _filtrosSelecionadosPorStatusDoProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorStatusDoProduto));
            }
        }

        public FiltroOrdenacaoViewModel OrdenaçãoListaDeProdutos
        {
            get { return _ordenaçãoListaDeProdutos; }

            set
            {
                if (Equals(_ordenaçãoListaDeProdutos, value))
                {
                    return;
                }

                _ordenaçãoListaDeProdutos = value;
                OnPropertyChanged(nameof(OrdenaçãoListaDeProdutos));
            }
        }

        public IControladorFiltroColeção ControladorFiltroColeção
        {
            get { return _controladorFiltroColeção; }

            set
            {
                if (Equals(_controladorFiltroColeção, value))
                {
                    return;
                }

                _controladorFiltroColeção = value;
                OnPropertyChanged(nameof(ControladorFiltroColeção));
            }
        }

        public bool CatálogoEstáSelecionado
        {
            get { return _catálogoEstáSelecionado; }

            set
            {
                if (_catálogoEstáSelecionado == value)
                {
                    return;
                }

                _catálogoEstáSelecionado = value;
                OnPropertyChanged(nameof(CatálogoEstáSelecionado));
            }
        }

        public bool BuscandoProdutos
        {
            get { return _buscandoProdutos; }

            set
            {
                if (_buscandoProdutos == value)
                {
                    return;
                }

                _buscandoProdutos = value;
                OnPropertyChanged(nameof(BuscandoProdutos));
            }
        }

        /// <summary>
        /// True only when the search text is non-empty; the other filter lists play no part.
        /// PesquisarProdutos and the remaining-items command use it, with connectivity, to pick the
        /// online route.
        /// </summary>
        public bool PossuiFiltroSelecionado => !string.IsNullOrEmpty(TextoDaBusca);

        public ObservableCollection<FiltroTipoProdutoViewModel> FiltrosTipoProduto
        {
            get { return _filtrosTipoProduto; }

            set
            {
                if (Equals(_filtrosTipoProduto, value))
                {
                    return;
                }

                _filtrosTipoProduto = value;
                OnPropertyChanged(nameof(FiltrosTipoProduto));
            }
        }

        public ObservableRangeCollection<FiltroFamíliaViewModel> FiltrosFamília
        {
            get { return _filtrosFamília; }

            set
            {
                if (Equals(_filtrosFamília, value))
                {
                    return;
                }

                _filtrosFamília = value;
                OnPropertyChanged(nameof(FiltrosFamília));
            }
        }

        public ObservableRangeCollection<FiltroEstoqueViewModel> FiltrosEstoque
        {
            get { return _filtrosEstoque; }

            set
            {
                if (Equals(_filtrosEstoque, value))
                {
                    return;
                }

                _filtrosEstoque = value;
                OnPropertyChanged(nameof(FiltrosEstoque));
            }
        }

        public List<int> FiltrosSelecionadosPorFamíliaDoProduto
        {
            get { return _filtrosSelecionadosPorFamíliaDoProduto; }
            set
            {
                if (Equals(_filtrosSelecionadosPorFamíliaDoProduto, value))
                {
                    return;
                }

                _filtrosSelecionadosPorFamíliaDoProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorFamíliaDoProduto));
            }
        }

        public List<int> FiltrosSelecionadosPorCodigosProduto
        {
            get { return _filtrosSelecionadosPorCodigosProduto; }
            set
            {
                if (Equals(_filtrosSelecionadosPorCodigosProduto, value))
                {
                    return;
                }

                _filtrosSelecionadosPorCodigosProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorCodigosProduto));
            }
        }

        public List<int> FiltrosSelecionadosPorTipoDoProduto
        {
            get { return _filtrosSelecionadosPorTipoDoProduto; }
            set
            {
                if (Equals(_filtrosSelecionadosPorTipoDoProduto, value))
                {
                    return;
                }

                _filtrosSelecionadosPorTipoDoProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorTipoDoProduto));
            }
        }

        public List<int?> FiltrosSelecionadosPorEstiloDoProduto
        {
            get { return _filtrosSelecionadosPorEstiloDoProduto; }
            set
            {
                if (Equals(_filtrosSelecionadosPorEstiloDoProduto, value))
                {
                    return;
                }

                _filtrosSelecionadosPorEstiloDoProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorEstiloDoProduto));
            }
        }

        public IControladorFiltroMaisFiltros ControladorFiltroMaisFiltros
        {
            get { return _controladorFiltroMaisFiltros; }

            set
            {
                if (Equals(_controladorFiltroMaisFiltros, value))
                {
                    return;
                }

                _controladorFiltroMaisFiltros = value;
                OnPropertyChanged(nameof(ControladorFiltroMaisFiltros));
            }
        }

        public bool ExibirDadosDoEstoque
        {
            get { return _exibirDadosDoEstoque; }

            set
            {
                if (_exibirDadosDoEstoque == value)
                {
                    return;
                }

                _exibirDadosDoEstoque = value;
                OnPropertyChanged(nameof(ExibirDadosDoEstoque));
            }
        }

        #endregion BindableProperties

        #region Commands

        public Xamarin.Forms.Command FinalizarSeleçãoDeProdutosCommand { get; }

        public Xamarin.Forms.Command FecharBuscaCommand { get; }

        /// <summary>
        /// AsyncCommand, so OnNavigatedTo can await a whole search through ExecuteAsync.
        /// </summary>
        public AsyncCommand BuscarProdutosCommand { get; }

        public Xamarin.Forms.Command SelecionarProdutoCommand { get; }

        /// <summary>
        /// Bound to the list's remaining-items threshold, so scrolling near the end loads the next
        /// page.
        /// </summary>
        public Xamarin.Forms.Command RemainingItemsThresholdReachedCommand
        {
            get { return _remainingItemsThresholdReachedCommand; }
            set
            {
                if (Equals(_remainingItemsThresholdReachedCommand, value))
                {
                    return;
                }

                _remainingItemsThresholdReachedCommand = value;
                OnPropertyChanged(nameof(RemainingItemsThresholdReachedCommand));
            }
        }

        public Xamarin.Forms.Command AlterarlayoutCommand
        {
            get { return _alterarlayoutCommand; }
            set
            {
                if (Equals(_alterarlayoutCommand, value))
                {
                    return;
                }

                _alterarlayoutCommand = value;
                OnPropertyChanged(nameof(AlterarlayoutCommand));
            }
        }

        public ICommand EscanearCódigoDeBarrasCommand { get; }

        public ICommand FiltroEstoqueCommand
        {
            get { return _filtroEstoqueCommand; }
            set
            {
                if (Equals(_filtroEstoqueCommand, value))
                {
                    return;
                }

                _filtroEstoqueCommand = value;
                OnPropertyChanged(nameof(FiltroEstoqueCommand));
            }
        }

        public ICommand OrdenaçãoCommand
        {
            get { return _ordenaçãoCommand; }
            set
            {
                if (Equals(_ordenaçãoCommand, value))
                {
                    return;
                }

                _ordenaçãoCommand = value;
                OnPropertyChanged(nameof(OrdenaçãoCommand));
            }
        }

        public ICommand FiltroStatusCommand
        {
            get { return _filtroStatusCommand; }
            set
            {
                if (Equals(_filtroStatusCommand, value))
                {
                    return;
                }

                _filtroStatusCommand = value;
                OnPropertyChanged(nameof(FiltroStatusCommand));
            }
        }

        #endregion Commands

        #region Construtor

        /// <summary>
        /// Builds the commands, empty collections and default ordering. The scheduler argument is
        /// optional; without it one is taken from the current synchronization context.
        /// </summary>
        public BuscaProdutosComponenteViewModel(
            INavigationService navigationService,
            IProdutosRepositório produtosRepositório,
            IMapper mapper,
            IConnectivity connectivity,
            IDeviceService deviceService,
            IPermissions permissions,
            IBarcodeScannerService barcodeScanner,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            IDadosEstoqueService dadosEstoqueService,
            IPreferences preferences,
            IUserSession userSession,
            IControladorFiltroColeção controladorFiltroColeção,
            IControladorFiltroMaisFiltros controladorFiltroMaisFiltros,
            TaskScheduler taskScheduler = null)
        {
            _navigationService = navigationService;
            _produtosRepositório = produtosRepositório;
            _mapper = mapper;
            _connectivity = connectivity;
            _deviceService = deviceService;
            _permissions = permissions;
            _barcodeScanner = barcodeScanner;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            _dadosEstoqueService = dadosEstoqueService;

            // The field starts at 0, so this first toggle sets the grid to 2 columns.
            DefinirQuantidadeColunasGrid();

            AlterarlayoutCommand = new Xamarin.Forms.Command(() =>
            {
                DefinirQuantidadeColunasGrid();
            });

            Produtos = new ObservableRangeCollection<ProdutoViewModel>();
            // TaskScheduler.FromCurrentSynchronizationContext throws when the current thread has
            // no synchronization context, so a thread without one must pass a scheduler.
            _taskScheduler = taskScheduler ?? TaskScheduler.FromCurrentSynchronizationContext();

            ProdutosSelecionados = new List<ProdutoViewModel>();
            // Created here so that the first PesquisarProdutos can cancel it without a null check.
            _cancellationTokenSource = new CancellationTokenSource();

            FinalizarSeleçãoDeProdutosCommand = new Xamarin.Forms.Command(async () => await FinalizarSeleçãoMultipla());

            FecharBuscaCommand = new Xamarin.Forms.Command(async () => await FecharBusca());

            BuscarProdutosCommand = new AsyncCommand(async () =>
            {
                await IniciarBusca();
            });

            // The lambda ignores its argument and acts on ProdutoSelecionado, the item bound as
            // the list's current selection.
            SelecionarProdutoCommand = new Xamarin.Forms.Command<ProdutoViewModel>(async (produto) => await SelecionarProduto(ProdutoSelecionado));

            EscanearCódigoDeBarrasCommand = new Xamarin.Forms.Command(async () =>
                    await EscanearCódigoDeBarras());

            ControladorFiltroColeção = controladorFiltroColeção;
            ControladorFiltroMaisFiltros = controladorFiltroMaisFiltros;

            FiltrosSelecionadosPorFamíliaDoProduto = new List<int>();
            FiltrosSelecionadosPorEstiloDoProduto = new List<int?>();
            FiltrosSelecionadosPorTipoDoProduto = new List<int>();
            FiltrosSelecionadosPorCodigosProduto = new List<int>();
            FiltrosSelecionadosPorEstoqueDoProduto = 0;
            FiltrosSelecionadosPorStatusDoProduto = 0;

            FiltrosFamília = new ObservableRangeCollection<FiltroFamíliaViewModel>();
            FiltrosEstoque = new ObservableRangeCollection<FiltroEstoqueViewModel>();
            FiltrosStatus = new ObservableRangeCollection<FiltroStatusViewModel>();

            // Default ordering. It is the same one TentarExtrairRetornoDoPopupDeSeleção falls back
            // to when the popup returns no usable item.
            OrdenaçãoListaDeProdutos = new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha);

            ConfigurarTiposDeOrdenação();

            // Loads the next page when the list nears its end. This uses the same online-or-local
            // choice as PesquisarProdutos but appends to the list instead of replacing it.
            RemainingItemsThresholdReachedCommand = new Command(async (item) =>
            {
                // Skips the fetch after the last page and while a search is running. Otherwise a
                // scroll during a fresh search would ask for page 2 of a list that is still being
                // rebuilt.
                if (!_paginafinal && !EstáPesquisando)
                {
                    _deviceService.BeginInvokeOnMainThread(() =>
                    {
                        BuscandoMaisProdutos = true;
                    });

                    // Incremented before the fetch, so the first scroll after a search asks for
                    // page 2.
                    _páginaAtual++;

                    var networkAccess = _connectivity.NetworkAccess == NetworkAccess.Internet;
                    if (networkAccess == true && PossuiFiltroSelecionado)
                    {
                        // The online method returns a new collection, and its items are appended
                        // to the existing list here.
                        Produtos.AddRange(await BuscarProdutosOnlineComFiltros());
                    }
                    else
                    {
                        // The local search appends the new page itself, skipping product codes
                        // already listed. Stock data is then fetched only for products that still
                        // have none.
                        await BuscarProdutosNoBanco(TextoDaBusca);
                        await AtualizarEstoquesDoProduto(Produtos, _cancellationTokenSource);
                    }

                    // AddRange on the existing collection does not call the Produtos setter, so
                    // the property notification is raised by hand.
                    RaisePropertyChanged(nameof(Produtos));

                    _deviceService.BeginInvokeOnMainThread(() =>
                    {
                        BuscandoMaisProdutos = false;
                    });
                }
            });

            _preferences = preferences;
            _userSession = userSession;

            FiltroEstoqueCommand = new Xamarin.Forms.Command(async () => await NavegarParaPopupFiltroEstoque());
            OrdenaçãoCommand = new Xamarin.Forms.Command(async () => await NavegarParaPopupOpçõesOrdenação());
            FiltroStatusCommand = new Xamarin.Forms.Command(async () => await NavegarParaPopupFiltroStatus());
        }

        /// <summary>
        /// Opens the stock filter popup and passes the Id of the selected stock filter so the popup
        /// can show it as chosen. The popup name is recorded so that coming back triggers a new
        /// search.
        /// </summary>
        private async Task NavegarParaPopupFiltroEstoque()
        {
            ÚltimaPáginaNavegação = "PopupFiltroEstoquesPage";

            // Checks that some filter is selected before reading the first selected one's Id, so
            // FirstOrDefault cannot return null there.
            if (FiltrosEstoque != null && FiltrosEstoque.Any(x => x.EstáSelecionado))
            {
                await _navigationService.NavigateAsync(
                    "PopupFiltroEstoquesPage",
                    new NavigationParameters
                    {
                            {
                                "RadioButtonListEstoqueSelecionado",
                                FiltrosEstoque.FirstOrDefault(x => x.EstáSelecionado).Id
                            }
                    });
            }
            else
            {
                await _navigationService.NavigateAsync("PopupFiltroEstoquesPage");
            }
        }

        /// <summary>
        /// Sends the five ordering options and the popup type. The type is returned with the choice
        /// so TentarExtrairRetornoDoPopupDeSeleção knows how to read it.
        /// </summary>
        private async Task NavegarParaPopupOpçõesOrdenação()
        {
            ÚltimaPáginaNavegação = "PopupRadioButtonList";

            await _navigationService.NavigateAsync(
                "PopupRadioButtonList",
                new NavigationParameters
                {
                        { "RadioButtonListItemsSource", _tiposDeOrdenação },
                        { "TipoPopupLista", TipoPopupLista.Ordenação }
                });
        }

        private async Task NavegarParaPopupFiltroStatus()
        {
            ÚltimaPáginaNavegação = "PopupFiltroStatusPage";

            // Unlike the stock popup, this does not check FiltrosStatus for null. It relies on the
            // constructor's empty collection or one returned by the status popup.
            if (FiltrosStatus.Any(x => x.EstáSelecionado))
            {
                await _navigationService.NavigateAsync(
                    "PopupFiltroStatusPage",
                    new NavigationParameters
                    {
                            {
                                "RadioButtonListStatusSelecionado",
                                FiltrosStatus.FirstOrDefault(x => x.EstáSelecionado).Id
                            }
                    });
            }
            else
            {
                await _navigationService.NavigateAsync("PopupFiltroStatusPage");
            }
        }

        /// <summary>
        /// Advances the page and searches only if more pages remain. PesquisarProdutos sets the
        /// page back to 1 as its first step.
        /// </summary>
        private async Task AtualizarListaDeProdutos()
        {
            _páginaAtual++;
            EstáPesquisando = true;

            if (!_paginafinal)
            {
                await PesquisarProdutos();
            }

            EstáPesquisando = false;
        }

        /// <summary>
        /// Asks for camera permission and, once it is granted, scans a barcode into the search
        /// text. The search then runs on the main thread. If the permission is denied or the scan
        /// returns nothing, no search runs.
        /// </summary>
        private async Task EscanearCódigoDeBarras()
        {
            var status = await _permissions.RequestPermissionAsync<CameraPermission>();

            if (status == PermissionStatus.Granted)
            {
                // Assigning through the property raises the notifications for the text and
                // PossuiFiltroSelecionado, so the scanned code drives the online-or-local choice.
                TextoDaBusca = await _barcodeScanner.ReadBarcodeAsync();

                if (string.IsNullOrEmpty(TextoDaBusca))
                {
                    return;
                }

                this._deviceService.BeginInvokeOnMainThread(async () =>
                {
                    await IniciarBusca();
                });
            }
        }

        /// <summary>
        /// Returns true when offline or already logged in. Otherwise it tries one login and returns
        /// whether it worked. BuscarProdutosNoBanco drops its results when this is false.
        /// </summary>
        private async Task<bool> TokenEstáValido()
        {
            if (_connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var estáLogado = await _userSession.ObterEstáLogado();

                if (!estáLogado)
                {
                    await _userSession.TentarLogin();
                    var login = await _userSession.ObterEstáLogado();

                    if (login)
                    {
                        return true;
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Entry point for a fresh search. It resets paging and the end-of-list flag, empties the
        /// list, runs the query and then refreshes the empty-list message. FezBusca is false while
        /// the search runs and true afterwards.
        /// </summary>
        private async Task IniciarBusca()
        {
            EstáPesquisando = true;
            FezBusca = false;

            _paginafinal = false;
            _páginaAtual = 1;

            // Cleared before the query because the local route appends to the existing collection
            // rather than replacing it.
            Produtos.Clear();
            RaisePropertyChanged("Produtos");

            await PesquisarProdutos();

            RaisePropertyChanged("MensagemListaVazia");

            EstáPesquisando = false;
            FezBusca = true;
        }

        /// <summary>
        /// Runs one search of page 1. The BuscandoProdutos flag makes a call that arrives while
        /// another is running return without doing anything. BuscandoMaisProdutos is switched on
        /// the main thread for the loading indicator.
        /// </summary>
        private async Task PesquisarProdutos()
        {
            // Cancelling the old source stops any stock lookup still tied to the previous search
            // from writing into the new results.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();

            _páginaAtual = 1;
            if (!BuscandoProdutos)
            {
                BuscandoProdutos = true;

                _deviceService.BeginInvokeOnMainThread(() =>
                {
                    BuscandoMaisProdutos = true;
                });

                var networkAccess = _connectivity.NetworkAccess == NetworkAccess.Internet;
                if (networkAccess == true && PossuiFiltroSelecionado)
                {
                    // The online route replaces the whole collection through the setter. The local
                    // route below fills the existing one.
                    Produtos = await BuscarProdutosOnlineComFiltros();
                }
                else
                {
                    await BuscarProdutosNoBanco(TextoDaBusca);
                    await AtualizarEstoquesDoProduto(Produtos, _cancellationTokenSource);
                }

                BuscandoProdutos = false;

                _deviceService.BeginInvokeOnMainThread(() =>
                {
                    BuscandoMaisProdutos = false;
                });
            }
        }

        /// <summary>
        /// Marks the displayed products that are already in ProdutosSelecionados as selected.
        /// Intersect keeps the items of Produtos, so the flags are set on the instances the list
        /// shows.
        /// </summary>
        private void AtualizarEstáSelecionadoDosProdutosExibidosParaMostrarQueElesJáForamSelecionados()
        {
            var produtosSelecionadosExibidos = Produtos
                .Intersect(ProdutosSelecionados, new ComparadorProdutoViewModel()).ToList();

            if (produtosSelecionadosExibidos.Any())
            {
                produtosSelecionadosExibidos.ForEach(x => x.EstáSelecionado = true);
            }
        }

        /// <summary>
        /// Maps the tapped product and returns it to the previous page under the
        /// BuscaProdutoSelecionado key. A null product does nothing.
        /// </summary>
        private async Task FinalizarSeleçãoSimples(ProdutoViewModel produtoViewModel)
        {
            if (produtoViewModel != null)
            {
                var buscaProdutoSelecionado = _mapper.Map<BuscaProdutoSelecionado>(produtoViewModel);

                // Wrapped in a one-item list so single and multiple selection share the size rule.
                AdicionarTamanhoAosProdutosSeNecessário(new List<BuscaProdutoSelecionado>() { buscaProdutoSelecionado });

                await _navigationService.GoBackAsync(
                   new NavigationParameters
                   {
                        { "BuscaProdutoSelecionado", buscaProdutoSelecionado }
                   });
            }
        }

        /// <summary>
        /// Returns every toggled product under BuscaMúltiplosProdutosSelecionados. With an empty
        /// selection it stays on the page.
        /// </summary>
        private async Task FinalizarSeleçãoMultipla()
        {
            if (ProdutosSelecionados.Any())
            {
                var buscaProdutosSelecionados = _mapper.Map<List<BuscaProdutoSelecionado>>(ProdutosSelecionados);

                AdicionarTamanhoAosProdutosSeNecessário(buscaProdutosSelecionados);

                await _navigationService.GoBackAsync(
                    new NavigationParameters
                    {
                        { "BuscaMúltiplosProdutosSelecionados", buscaProdutosSelecionados }
                    });
            }
        }

        /// <summary>
        /// When the search text is a ten-digit code, the two digits at positions 6 and 7 become
        /// every product's Tamanho. For example, "1234567890" gives Substring(6, 2) = "78", so
        /// Tamanho is 78.
        /// </summary>
        private void AdicionarTamanhoAosProdutosSeNecessário(List<BuscaProdutoSelecionado> produtosSelecionados)
        {
            if (TextoDaBusca != null && Regex.IsMatch(TextoDaBusca, _padrãoCódigo10Dígitos, RegexOptions.Compiled))
            {
                var tamanho = int.Parse(TextoDaBusca.Substring(6, 2));
                produtosSelecionados.ForEach(produto => produto.Tamanho = tamanho);
            }
        }

        /// <summary>
        /// Toggles a product's selection and keeps ProdutosSelecionados in step.
        /// AlterarSublinhadoEvent carries true on each add, and false only when a removal empties
        /// the list.
        /// </summary>
        private void RealizarSeleçãoMúltipla(ProdutoViewModel produtoViewModel)
        {
            if (produtoViewModel != null)
            {
                produtoViewModel.EstáSelecionado = !produtoViewModel.EstáSelecionado;

                if (produtoViewModel.EstáSelecionado)
                {
                    ProdutosSelecionados.Add(produtoViewModel);
                    _eventAggregator.GetEvent<AlterarSublinhadoEvent>().Publish(true);
                }
                else
                {
                    // Removes by IdProduto rather than by instance, so a different view model for
                    // the same product, for example after the list was reloaded, is still removed.
                    ProdutosSelecionados.RemoveAll(x => x.IdProduto == produtoViewModel.IdProduto);

                    if (!ProdutosSelecionados.Any())
                    {
                        _eventAggregator.GetEvent<AlterarSublinhadoEvent>().Publish(false);
                    }
                }

                // The list was changed in place, so the setter did not run and the derived
                // properties must be raised here.
                RaisePropertyChanged(nameof(ListaProdutosSelecionadosPossuiAlgumItem));
                RaisePropertyChanged(nameof(TextoBotãoAdicionarProdutos));
            }
        }

        /// <summary>
        /// Leaves the search and tells the previous page that nothing was chosen, using the
        /// SeleçãoProdutoDaBuscaCancelada flag.
        /// </summary>
        private async Task NavegarParaTelaAnterior()
        {
            await _navigationService.GoBackAsync(
                new NavigationParameters
                {
                    { "SeleçãoProdutoDaBuscaCancelada", true }
                });
        }

        #endregion Construtor

        #region Métodos

        /// <summary>
        /// Chooses single or multiple selection from the navigation parameter. This decides what
        /// SelecionarProduto does with a tap.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            PermitirSeleçãoMultipla = parameters.GetValue<bool>("PermitirSeleçãoMúltiplaNaBuscaDeProdutos");
        }

        /// <summary>
        /// Closes without asking when nothing is selected. Otherwise it asks for confirmation
        /// first, and only the accept button (Sair) leaves the page; the cancel button keeps the
        /// selection.
        /// </summary>
        public async Task FecharBusca()
        {
            if (!ProdutosSelecionados.Any())
            {
                await NavegarParaTelaAnterior();
            }
            else
            {
                var confirmação = await _pageDialogService.DisplayAlertAsync(
                    AppResources.DesejaRealmenteSair,
                    AppResources.VoceVaiPerderOsProdutosSelecionados,
                    AppResources.Sair,
                    AppResources.Voltar);

                if (confirmação)
                {
                    await NavegarParaTelaAnterior();
                }
            }
        }

        /// <summary>
        /// In single mode, a tap returns the product and leaves the page. In multiple mode, it only
        /// toggles the product in the pending selection.
        /// </summary>
        public async Task SelecionarProduto(ProdutoViewModel produtoViewModel)
        {
            if (!PermitirSeleçãoMultipla)
            {
                await FinalizarSeleçãoSimples(produtoViewModel);
            }
            else
            {
                RealizarSeleçãoMúltipla(produtoViewModel);
            }
        }

        /// <summary>
        /// Switches between 2 and 1 columns: 2 becomes 1, and any other value, including the
        /// starting 0, becomes 2.
        /// </summary>
        private void DefinirQuantidadeColunasGrid()
        {
            //Controle para da Grid
            QuantidadeColunasLayout = QuantidadeColunasLayout == 2 ? 1 : 2;
            RaisePropertyChanged("QuantidadeColunasLayout");
        }

        /// <summary>
        /// Takes up to 50 products whose stock data is not marked as updated and requests them in
        /// one batch. The continuation in ObterDadosDoEstoqueDosProdutos calls this again, so the
        /// list is covered in batches of 50.
        /// </summary>
        private void CarregarDadosDoEstoquePendentes()
        {
            var idProdutos = Produtos.Where(x => !x.DadosDoEstoqueAtualizados)
                .Select(x => x.IdProduto)
                .Take(50)
                .ToList();

            // The flag is cleared right after the call returns. That call only starts the request
            // and does not wait for it to finish.
            if (idProdutos.Any() && !consultandoEstoque)
            {
                consultandoEstoque = true;
                ObterDadosDoEstoqueDosProdutos(idProdutos);
                consultandoEstoque = false;
            }
        }

        /// <summary>
        /// Starts a batch stock request and sets the results on the matching products in a
        /// continuation on _taskScheduler. Getting a new token cancels the one the search was
        /// using.
        /// </summary>
        private void ObterDadosDoEstoqueDosProdutos(List<long> idProdutos)
        {
            var cancellationToken = ObterCancellationToken();

            // The same token is passed to the service and to ContinueWith, so a cancelled token
            // also keeps the continuation from running.
            _dadosEstoqueService.ObterDadosDoEstoqueEmLote(
                idProdutos,
                cancellationToken,
                false)
                .ContinueWith(
                async (resultadoConsulta) =>
                {
                    // Awaiting the antecedent task brings its result out and rethrows its
                    // exception if the request failed.
                    var dadosEstoques = await resultadoConsulta;

                    if (dadosEstoques != null && dadosEstoques.Any())
                    {
                        foreach (var estoque in dadosEstoques)
                        {
                            var produto = Produtos.FirstOrDefault(x => x.IdProduto == estoque.ProdutoId);

                            if (produto != null)
                            {
                                produto.DadosEstoque = estoque;
                            }
                        }

                        // The next batch is requested only when this one returned data. An empty
                        // or null result ends the chain.
                        consultandoEstoque = false;
                        RaisePropertyChanged(nameof(Produtos));

                        //consulta (recursivamente) os estoques de outros produtos que não foram atualizados
                        CarregarDadosDoEstoquePendentes();
                    }
                },
                cancellationToken,
                TaskContinuationOptions.None,
                _taskScheduler
                );
        }

        /// <summary>
        /// Replaces the shared source after cancelling the old one and returns the new token.
        /// </summary>
        private CancellationToken ObterCancellationToken()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            return _cancellationTokenSource.Token;
        }

        /// <summary>
        /// Turns the menu gesture off while this page is shown. It then applies the search text and
        /// any filter or ordering results carried in the parameters, and reruns the search unless
        /// the view model is coming back from a details or search page.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);

            // Runs before the search at the end of this method, so a TextoBusca parameter is what
            // the search uses.
            await ValidarParametroTextoBusca(parameters);

            // The popup hands back the whole filter collection. The selected Id is pulled from it
            // into the integer sent with the online request.
            if (parameters?.ContainsKey("FiltrosEstoques") == true)
            {
                FiltrosEstoque = parameters["FiltrosEstoques"] as ObservableRangeCollection<FiltroEstoqueViewModel>;
                PreencherFiltroDeEstoqueComIdSelecionados(FiltrosEstoque);

                RaisePropertyChanged(nameof(FiltrosEstoque));
            }

            if (parameters?.ContainsKey("FiltrosStatus") == true)
            {
                FiltrosStatus = parameters["FiltrosStatus"] as ObservableRangeCollection<FiltroStatusViewModel>;
                PreencherFiltroDeStatusComIdSelecionados(FiltrosStatus);

                RaisePropertyChanged(nameof(FiltrosStatus));
            }

            TentarExtrairRetornoDoPopupDeSeleção(parameters);

            // Selecting a collection filter clears the catalogue flag that is sent in the online
            // request.
            if (ControladorFiltroColeção.PossuiFiltroSelecionado)
            {
                CatálogoEstáSelecionado = false;
            }

            // Any other value, including null on first arrival or a popup name, triggers a full
            // search with the current filters.
            if (ÚltimaPáginaNavegação != "DetalhesProdutoPage" && ÚltimaPáginaNavegação != "BuscaProdutosPage")
            {
                await BuscarProdutosCommand.ExecuteAsync(this);
            }
        }

        /// <summary>
        /// Sets the search text only when the TextoBusca key is present, so the existing text is
        /// kept otherwise.
        /// </summary>
        public async Task ValidarParametroTextoBusca(INavigationParameters parameters)
        {
            if (!parameters.ContainsKey("TextoBusca"))
            {
                return;
            }

            var textoBusca = parameters.GetValue<string>("TextoBusca");

            TextoDaBusca = textoBusca;
        }

        /// <summary>
        /// Takes the Id of the first selected stock filter, or 0 when none is selected.
        /// </summary>
        private void PreencherFiltroDeEstoqueComIdSelecionados(ObservableRangeCollection<FiltroEstoqueViewModel> listaDeEstoqueSelecionadas)
        {
            FiltrosSelecionadosPorEstoqueDoProduto = listaDeEstoqueSelecionadas.Where(x => x.EstáSelecionado)
                .Select(x => x.Id).FirstOrDefault();
        }

        private void PreencherFiltroDeStatusComIdSelecionados(ObservableRangeCollection<FiltroStatusViewModel> listaDeStatusSelecionadas)
        {
            FiltrosSelecionadosPorStatusDoProduto = listaDeStatusSelecionadas.Where(x => x.EstáSelecionado)
                .Select(x => x.Id).FirstOrDefault();
        }

        /// <summary>
        /// Reads the item chosen in the radio-button popup. Only the Ordenação popup type is
        /// handled; for it, a missing or mistyped item falls back to the default ordering.
        /// </summary>
        private void TentarExtrairRetornoDoPopupDeSeleção(INavigationParameters parameters)
        {
            if (parameters is not null && parameters.ContainsKey("RadioButtonListItemSelecionado") &&
                parameters is not null && parameters.ContainsKey("TipoPopupLista"))
            {
                // The "as" cast gives null when the value is not a boxed TipoPopupLista, and that
                // case is skipped.
                var tipoLista = parameters["TipoPopupLista"] as TipoPopupLista?;

                if (tipoLista is not null)
                {
                    switch (tipoLista)
                    {
                        case TipoPopupLista.Ordenação:
                            OrdenaçãoListaDeProdutos = (parameters["RadioButtonListItemSelecionado"] as FiltroOrdenacaoViewModel)
                                                      ?? new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the five ordering options, each pairing a TipoOrdenaçãoEnum value with its label.
        /// </summary>
        private void ConfigurarTiposDeOrdenação()
        {
            _tiposDeOrdenação = new List<FiltroOrdenacaoViewModel>
            {
                new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha, "Mais Recentes"),
                new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.PreçoCrescente, "Menor preço"),
                new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.PreçoDecrescente, "Maior preço"),
                new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.CódigoProdutoDecrescente, "De A a Z"),
                new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.CódigoProdutoCrescente, "De Z a A")
            };
        }

        /// <summary>
        /// Runs the online search with every current filter and returns the mapped page. It sets
        /// _paginafinal when fewer than 50 items come back, and returns an empty collection when
        /// nothing comes back.
        /// </summary>
        private async Task<ObservableRangeCollection<ProdutoViewModel>> BuscarProdutosOnlineComFiltros()
        {
            FezBusca = false;
            EstáPesquisando = true;

            RaisePropertyChanged("PossuiFiltroSelecionado");

            // Page size is 50 both here and in the repository call. The empty lists, null and zero
            // prices fill the DTO's remaining criteria.
            var filtros = new ProdutosRequestDTO(
                    FiltrosSelecionadosPorCodigosProduto,
                    FiltrosSelecionadosPorFamíliaDoProduto,
                    FiltrosSelecionadosPorEstoqueDoProduto,
                    null,
                    FiltrosSelecionadosPorStatusDoProduto,
                    decimal.Zero,
                    decimal.Zero,
                    FiltrosSelecionadosPorEstiloDoProduto,
                    FiltrosSelecionadosPorTipoDoProduto,
                    new List<int>(),
                    new List<int>(),
                    new List<int>(),
                    new List<int>(),
                    new List<int>(),
                    new List<int?>(),
                    ControladorFiltroMaisFiltros,
                    CatálogoEstáSelecionado,
                    OrdenaçãoListaDeProdutos.Chave,
                    ControladorFiltroColeção,
                    TextoDaBusca,
                    true,
                    _páginaAtual,
                    50);

            // The repository call is given page 1 and size 50 directly, while the DTO carries
            // _páginaAtual.
            var produtos = await _produtosRepositório.ObterProdutosOnlineFiltros(filtros, 1, 50);

            EstáPesquisando = false;
            FezBusca = true;

            if (produtos != null && produtos.Any())
            {
                var produtosViewModel = _mapper.Map<ObservableRangeCollection<ProdutoViewModel>>(produtos);

                // A short page means there is nothing more: 37 results set the flag, while exactly
                // 50 leave it clear so the next scroll asks again.
                if (produtosViewModel.Count() < 50)
                {
                    _paginafinal = true;
                }

                return produtosViewModel;
            }

            _paginafinal = true;
            return new ObservableRangeCollection<ProdutoViewModel>();
        }

        /// <summary>
        /// Local search that appends a page to Produtos. Blank or whitespace text skips the query
        /// but still refreshes the empty-list message and the search flags.
        /// </summary>
        private async Task BuscarProdutosNoBanco(string textoDaBusca)
        {
            FezBusca = false;
            EstáPesquisando = true;

            if (!string.IsNullOrWhiteSpace(textoDaBusca))
            {
                var produtos = await _produtosRepositório
                    .PesquisarProdutos(textoDaBusca, _páginaAtual, 50);

                // Checks login only after the query; if the check fails the fetched page is
                // discarded.
                if (produtos != null && await TokenEstáValido())
                {
                    if (produtos.Any())
                    {
                        // Products whose CódigoProduto is already listed are skipped, so
                        // overlapping pages do not add duplicates.
                        Produtos.AddRange(
                            _mapper.Map<ObservableRangeCollection<ProdutoViewModel>>
                                (produtos.Where(x => !Produtos.Any(y => y.CódigoProduto == x.CódigoProduto))),
                            System.Collections.Specialized.NotifyCollectionChangedAction.Add);

                        if (produtos.Count() < 50)
                        {
                            _paginafinal = true;
                        }
                    }
                    else
                    {
                        // An empty page marks the end of the list. AddRange with an empty
                        // collection changes nothing.
                        _paginafinal = true;
                        Produtos.AddRange(
                            new ObservableRangeCollection<ProdutoViewModel>(),
                            System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                    }
                }
            }

            RaisePropertyChanged("MensagemListaVazia");

            EstáPesquisando = false;
            FezBusca = true;
        }

        /// <summary>
        /// Fetches stock data only for products that have none yet and assigns it by ProdutoId. It
        /// stops as soon as the given source is cancelled, so a newer search's results are left
        /// alone.
        /// </summary>
        private async Task AtualizarEstoquesDoProduto(IEnumerable<ProdutoViewModel> produtos, CancellationTokenSource cancellationToken)
        {
            var dadosEstoques = await _dadosEstoqueService.ObterDadosDoEstoqueEmLote(
            produtos.Where(x => x.DadosEstoque == null).Select(x => x.IdProduto).ToList(),
            cancellationToken.Token,
            false);

            // Checked after the await, because the source may have been cancelled while the
            // request was running.
            if (dadosEstoques != null && dadosEstoques.Any() && !cancellationToken.IsCancellationRequested)
            {
                foreach (var estoque in dadosEstoques)
                {
                    var produto = produtos.FirstOrDefault(x => x.IdProduto == estoque.ProdutoId);

                    if (produto != null)
                    {
                        produto.DadosEstoque = estoque;
                    }

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the menu gesture back on that OnNavigatedTo turned off.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }

        /// <summary>
        /// Releases the current cancellation source when the page is torn down.
        /// </summary>
        public void Destroy()
        {
            _cancellationTokenSource?.Dispose();
        }

        /// <summary>
        /// On resume, continues fetching stock data for products still marked as not updated.
        /// </summary>
        public void OnResume()
        {
            CarregarDadosDoEstoquePendentes();
        }

        /// <summary>
        /// Cancels the current search or stock lookup while the app is in the background.
        /// </summary>
        public void OnSleep()
        {
            _cancellationTokenSource?.Cancel();
        }

        #endregion Métodos
    }
}

/*
 * Runs the product search page: it holds the search text and filter choices, loads products in
 * pages of 50, and fills in stock data for the listed products. A search goes online with the full
 * filter set when there is internet and PossuiFiltroSelecionado is true. Otherwise it queries the
 * products repository by text. The commands built in the constructor start a search, load the next
 * page, toggle the grid layout, scan a barcode, and open the filter, sort and detail pages.
 * OnNavigatedTo reads what those popups hand back and runs the search again, except when returning
 * from the detail page. Paging state (_páginaAtual, _paginafinal, EstáPesquisando) and one shared
 * CancellationTokenSource are shared by all of these paths. Each new search or stock batch
 * replaces that token source and cancels the previous one.
 */
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using Prism.AppModel;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Specialized;
using Nito.Mvvm;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class BuscaProdutosPageViewModel : BindableBase, INavigatedAware, IDestructible, IApplicationLifecycleAware
    {
        private readonly IMinhaMaletaRepositório _minhaMaletaRepositório;
        private readonly IProdutosRepositório _produtosRepositório;
        private readonly AutoMapper.IMapper _mapper;
        private readonly INavigationService _navigationService;
        private readonly IConnectivity _connectivity;
        private readonly IPermissions _permissions;
        private readonly IDeviceService _deviceService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDadosEstoqueService _dadosEstoqueService;
        /// <summary>
        /// Scheduler for the stock continuation in ObterDadosDoEstoqueDosProdutos. When none is
        /// injected, the constructor captures the current synchronization context, so it must then
        /// run on a thread that has one or TaskScheduler.FromCurrentSynchronizationContext throws.
        /// </summary>
        private readonly TaskScheduler _taskScheduler;
        private readonly BarcodeScanner.IBarcodeScannerService _barcodeScanner;
        private readonly IPageDialogService _pageDialogService;
        private readonly IPreferences _preferences;
        private readonly IUserSession _userSession;
        private readonly EldavoAppCenterLogger _logger;

        #region Propriedades
        /// <summary>
        /// Name of the last page this view model navigated to. OnNavigatedTo compares it with
        /// "DetalhesProdutoPage" and "BuscaProdutosPage" to decide whether to search again.
        /// </summary>
        private string _últimaPáginaNavegação;
        
        public string ÚltimaPáginaNavegação
        {
            get => _últimaPáginaNavegação;
            set
            {
                // Ordinal compare, so a value differing only in case or culture still counts as a
                // change and raises the notification.
                if (string.Equals(_últimaPáginaNavegação, value, StringComparison.Ordinal)) return;
                _últimaPáginaNavegação = value;
                OnPropertyChanged(nameof(ÚltimaPáginaNavegação));
            }
        }
        
        /// <summary>
        /// One-based page number sent with each search. New searches reset it to 1 and the
        /// threshold command increments it before loading more.
        /// </summary>
        private int _páginaAtual = 1;
        private int _filtrosSelecionadosPorEstoqueDoProduto;
        /// <summary>
        /// Id of the chosen stock filter, where 0 means no stock filter. The setter also raises
        /// PossuiFiltroSelecionado, because that getter reads this value.
        /// </summary>
        public int FiltrosSelecionadosPorEstoqueDoProduto
        {
            get => _filtrosSelecionadosPorEstoqueDoProduto;
            set
            {
                if (_filtrosSelecionadosPorEstoqueDoProduto == value)
                    return;

                _filtrosSelecionadosPorEstoqueDoProduto = value;
                OnPropertyChanged(nameof(PossuiFiltroSelecionado));
                OnPropertyChanged(nameof(FiltrosSelecionadosPorEstoqueDoProduto));
            }
        }

        private int _filtrosSelecionadosPorStatusDoProduto;
        /// <summary>
        /// Id of the chosen status filter, where 0 means none. Like the stock id, it feeds
        /// PossuiFiltroSelecionado, so the setter notifies both properties.
        /// </summary>
        public int FiltrosSelecionadosPorStatusDoProduto
        {
            get => _filtrosSelecionadosPorStatusDoProduto;
            set
            {
                if (_filtrosSelecionadosPorStatusDoProduto == value)
                    return;

                _filtrosSelecionadosPorStatusDoProduto = value;
                OnPropertyChanged(nameof(PossuiFiltroSelecionado));
                OnPropertyChanged(nameof(FiltrosSelecionadosPorStatusDoProduto));
            }
        }

        private ObservableRangeCollection<ProdutoViewModel> _produtos;

        /// <summary>
        /// List bound to the page. Online first-page searches replace it whole, while local
        /// searches and further pages append to it. The setter raises MensagemListaVazia because
        /// that text depends on whether the list has items.
        /// </summary>
        public ObservableRangeCollection<ProdutoViewModel> Produtos
        {
            get => _produtos;
            set
            {
                if (Equals(_produtos, value)) return;
                _produtos = value;
                OnPropertyChanged(nameof(MensagemListaVazia));
                OnPropertyChanged(nameof(Produtos));
            }
        }

        private ObservableRangeCollection<FiltroStatusViewModel> _filtrosStatus;
        public ObservableRangeCollection<FiltroStatusViewModel> FiltrosStatus
        {
            get { return _filtrosStatus; }
            set
            {
                if (Equals(_filtrosStatus, value))
                    return;
                _filtrosStatus = value;
                OnPropertyChanged(nameof(FiltrosStatus));
            }
        }

        private string _textoDaBusca;
        /// <summary>
        /// Free search text used both as keywords in the online request and as the query text for
        /// the local search; changing it can flip PossuiFiltroSelecionado.
        /// </summary>
        public string TextoDaBusca
        {
            get => _textoDaBusca;
            set
            {
                if (string.Equals(_textoDaBusca, value, StringComparison.Ordinal)) return;
                _textoDaBusca = value;
                OnPropertyChanged(nameof(PossuiFiltroSelecionado));
                OnPropertyChanged(nameof(TextoDaBusca));
            }
        }

        private bool _estáPesquisando;
        /// <summary>
        /// True while a search request is running. BuscarProdutosCommand and the threshold command
        /// skip loading while it is set, so pages are not requested twice.
        /// </summary>
        public bool EstáPesquisando
        {
            get => _estáPesquisando;
            set
            {
                if (_estáPesquisando == value) return;
                _estáPesquisando = value;
                OnPropertyChanged(nameof(EstáPesquisando));
            }
        }

        private bool _exibirBlocoLista;
        /// <summary>
        /// Controls whether the results block is shown. It starts false and is set true after a
        /// search or scan, and set false again when a scan throws.
        /// </summary>
        public bool ExibirBlocoLista
        {
            get => _exibirBlocoLista;
            set
            {
                if (_exibirBlocoLista == value) return;
                _exibirBlocoLista = value;
                OnPropertyChanged(nameof(ExibirBlocoLista));
            }
        }

        public ICommand BuscarProdutosCommand { get; }

        private ICommand _selecionarProdutoCommand;
        public ICommand SelecionarProdutoCommand
        {
            get => _selecionarProdutoCommand;
            set
            {
                if (Equals(_selecionarProdutoCommand, value)) return;
                _selecionarProdutoCommand = value;
                OnPropertyChanged(nameof(SelecionarProdutoCommand));
            }
        }
        
        private ICommand _alterarlayoutCommand;
        public ICommand AlterarlayoutCommand
        {
            get => _alterarlayoutCommand;
            set
            {
                if (Equals(_alterarlayoutCommand, value)) return;
                _alterarlayoutCommand = value;
                OnPropertyChanged(nameof(AlterarlayoutCommand));
            }
        }

        private ICommand _remainingItemsThresholdReachedCommand;
        public ICommand RemainingItemsThresholdReachedCommand
        {
            get => _remainingItemsThresholdReachedCommand;
            set
            {
                if (Equals(_remainingItemsThresholdReachedCommand, value)) return;
                _remainingItemsThresholdReachedCommand = value;
                OnPropertyChanged(nameof(RemainingItemsThresholdReachedCommand));
            }
        }

        /// <summary>
        /// Nito.Mvvm AsyncCommand wrapping EscanearCódigoDeBarras, so the scan runs as an awaited
        /// task rather than a fire-and-forget lambda.
        /// </summary>
        public AsyncCommand EscanearCodigoDeBarrasCommand { get; }

        private ICommand _filtroEstoqueCommand;
        public ICommand FiltroEstoqueCommand
        {
            get => _filtroEstoqueCommand;
            set
            {
                if (Equals(_filtroEstoqueCommand, value)) return;
                _filtroEstoqueCommand = value;
                OnPropertyChanged(nameof(FiltroEstoqueCommand));
            }
        }

        private ICommand _filtroStatusCommand;
        public ICommand FiltroStatusCommand
        {
            get => _filtroStatusCommand;
            set
            {
                if (Equals(_filtroStatusCommand, value)) return;
                _filtroStatusCommand = value;
                OnPropertyChanged(nameof(FiltroStatusCommand));
            }
        }

        private ICommand _ordenaçãoCommand;

        public ICommand OrdenaçãoCommand
        {
            get => _ordenaçãoCommand;
            set
            {
                if (Equals(_ordenaçãoCommand, value)) return;
                _ordenaçãoCommand = value;
                OnPropertyChanged(nameof(OrdenaçãoCommand));
            }
        }

        /// <summary>
        /// Current sort choice; its Chave goes into the online request as tipoOrdenacao. It is
        /// replaced when the sort popup returns a selection.
        /// </summary>
        private FiltroOrdenacaoViewModel _ordenaçãoListaDeProdutos;

        public FiltroOrdenacaoViewModel OrdenaçãoListaDeProdutos
        {
            get => _ordenaçãoListaDeProdutos;
            set
            {
                if (Equals(_ordenaçãoListaDeProdutos, value)) return;
                _ordenaçãoListaDeProdutos = value;
                OnPropertyChanged(nameof(OrdenaçãoListaDeProdutos));
            }
        }

        /// <summary>
        /// True when any of these is set: text, a style id, a family id, a stock id above 0, or a
        /// status id above 0. Product code and product type lists are not part of this check. For
        /// example, empty text and lists with status 3 gives true, which sends the search online
        /// when there is internet.
        /// </summary>
        public bool PossuiFiltroSelecionado => !string.IsNullOrEmpty(TextoDaBusca)
                                               || (FiltrosSelecionadosPorEstiloDoProduto?.Any() ?? false)
                                               || (FiltrosSelecionadosPorFamíliaDoProduto?.Any() ?? false)
                                               || FiltrosSelecionadosPorEstoqueDoProduto > 0
                                               || FiltrosSelecionadosPorStatusDoProduto > 0;

        private ObservableCollection<FiltroTipoProdutoViewModel> _filtrosTipoProduto;
        public ObservableCollection<FiltroTipoProdutoViewModel> FiltrosTipoProduto
        {
            get { return _filtrosTipoProduto; }
            set
            {
                if (Equals(_filtrosTipoProduto, value))
                    return;
                _filtrosTipoProduto = value;
                OnPropertyChanged(nameof(FiltrosTipoProduto));
            }
        }

        private ObservableRangeCollection<FiltroFamíliaViewModel> _filtrosFamília;
        public ObservableRangeCollection<FiltroFamíliaViewModel> FiltrosFamília
        {
            get { return _filtrosFamília; }
            set
            {
                if (Equals(_filtrosFamília, value))
                    return;
                _filtrosFamília = value;
                OnPropertyChanged(nameof(FiltrosFamília));
            }
        }

        private ObservableRangeCollection<FiltroEstoqueViewModel> _filtrosEstoque;
        public ObservableRangeCollection<FiltroEstoqueViewModel> FiltrosEstoque
        {
            get { return _filtrosEstoque; }
            set
            {
                if (Equals(_filtrosEstoque, value))
                    return;
                _filtrosEstoque = value;
                OnPropertyChanged(nameof(FiltrosEstoque));
            }
        }

        private List<int> _filtrosSelecionadosPorFamíliaDoProduto;
        /// <summary>
        /// Family ids sent in the online request. Equals compares references, so assigning a new
        /// list with the same contents still raises notifications.
        /// </summary>
        public List<int> FiltrosSelecionadosPorFamíliaDoProduto
        {
            get => _filtrosSelecionadosPorFamíliaDoProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorFamíliaDoProduto, value)) return;
                _filtrosSelecionadosPorFamíliaDoProduto = value;
                OnPropertyChanged(nameof(PossuiFiltroSelecionado));
                OnPropertyChanged(nameof(FiltrosSelecionadosPorFamíliaDoProduto));
            }
        }
        
        private List<int> _filtrosSelecionadosPorCodigosProduto;
        public List<int> FiltrosSelecionadosPorCodigosProduto
        {
            get => _filtrosSelecionadosPorCodigosProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorCodigosProduto, value)) return;
                _filtrosSelecionadosPorCodigosProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorCodigosProduto));
            }
        }

        private List<int> _filtrosSelecionadosPorTipoDoProduto;
        public List<int> FiltrosSelecionadosPorTipoDoProduto
        {
            get => _filtrosSelecionadosPorTipoDoProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorTipoDoProduto, value)) return;
                _filtrosSelecionadosPorTipoDoProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorTipoDoProduto));
            }
        }

        private List<int?> _filtrosSelecionadosPorEstiloDoProduto;
        /// <summary>
        /// Style ids, held as nullable ints, sent as filtroEstilo in the online request and counted
        /// by PossuiFiltroSelecionado.
        /// </summary>
        public List<int?> FiltrosSelecionadosPorEstiloDoProduto
        {
            get => _filtrosSelecionadosPorEstiloDoProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorEstiloDoProduto, value)) return;
                _filtrosSelecionadosPorEstiloDoProduto = value;
                OnPropertyChanged(nameof(PossuiFiltroSelecionado));
                OnPropertyChanged(nameof(FiltrosSelecionadosPorEstiloDoProduto));
            }
        }

        private IControladorFiltroMaisFiltros _controladorFiltroMaisFiltros;
        public IControladorFiltroMaisFiltros ControladorFiltroMaisFiltros
        {
            get => _controladorFiltroMaisFiltros;
            set
            {
                if (Equals(_controladorFiltroMaisFiltros, value)) return;
                _controladorFiltroMaisFiltros = value;
                OnPropertyChanged(nameof(ControladorFiltroMaisFiltros));
            }
        }

        private bool _catálogoEstáSelecionado;
        /// <summary>
        /// Sent as the catalogue flag in the online request. OnNavigatedTo sets it false whenever
        /// the collection filter controller reports a selected filter.
        /// </summary>
        public bool CatálogoEstáSelecionado
        {
            get => _catálogoEstáSelecionado;
            set
            {
                if (_catálogoEstáSelecionado == value) return;
                _catálogoEstáSelecionado = value;
                OnPropertyChanged(nameof(CatálogoEstáSelecionado));
            }
        }

        private IControladorFiltroColeção _controladorFiltroColeção;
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

        private ProdutoViewModel _produtoSelecionado;
        public ProdutoViewModel ProdutoSelecionado
        {
            get => _produtoSelecionado;
            set
            {
                if (Equals(_produtoSelecionado, value))
                    return;
                _produtoSelecionado = value;
                OnPropertyChanged(nameof(ProdutoSelecionado));
            }
        }

        private bool _buscandoMaisProdutos;
        /// <summary>
        /// Busy flag for the list footer. It is always written through BeginInvokeOnMainThread so
        /// the binding changes on the main thread.
        /// </summary>
        public bool BuscandoMaisProdutos
        {
            get => _buscandoMaisProdutos;
            set
            {
                if (_buscandoMaisProdutos == value) return;
                _buscandoMaisProdutos = value;
                OnPropertyChanged(nameof(BuscandoMaisProdutos));
            }
        }

        private bool _buscandoProdutos;
        /// <summary>
        /// Guards RefazerBuscaDaPáginaInicial so a first-page search does not start while another
        /// is running.
        /// </summary>
        public bool BuscandoProdutos
        {
            get => _buscandoProdutos;
            set
            {
                if (_buscandoProdutos == value) return;
                _buscandoProdutos = value;
                OnPropertyChanged(nameof(BuscandoProdutos));
            }
        }

        private bool _fezBusca;
        /// <summary>
        /// False while a search runs and true once it finishes, whether or not anything was found;
        /// only this class can set it.
        /// </summary>
        public bool FezBusca
        {
            get => _fezBusca;
            private set
            {
                if (_fezBusca == value) return;
                _fezBusca = value;
                OnPropertyChanged(nameof(FezBusca));
            }
        }

        private int _quantidadeColunasLayout;
        /// <summary>
        /// Grid column count; DefinirQuantidadeColunasGrid toggles it between 1 and 2.
        /// </summary>
        public int QuantidadeColunasLayout
        {
            get => _quantidadeColunasLayout;
            set
            {
                if (_quantidadeColunasLayout == value) return;
                _quantidadeColunasLayout = value;
                OnPropertyChanged(nameof(QuantidadeColunasLayout));
            }
        }

        private string _textoToast;
        public string TextoToast
        {
            get => _textoToast;
            set
            {
                if (string.Equals(_textoToast, value, StringComparison.Ordinal)) return;
                _textoToast = value;
                OnPropertyChanged(nameof(TextoToast));
            }
        }

        /// <summary>
        /// Sort options built once by ConfigurarTiposDeOrdenação and handed to the sort popup as
        /// its item source.
        /// </summary>
        private IEnumerable<IRadioButtonItem> _tiposDeOrdenação;

        /// <summary>
        /// Set when a page comes back with fewer than 50 items or none, which stops the threshold
        /// command from requesting more. BuscarProdutosCommand clears it.
        /// </summary>
        private bool _paginafinal;

        /// <summary>
        /// Shared token source. RefazerBuscaDaPáginaInicial and ObterCancellationToken cancel and
        /// replace it, OnSleep cancels it, and Destroy disposes it. Any work holding an older token
        /// or source stops applying results once it is replaced.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Lack of internet takes priority over an empty list. For example, offline with ten
        /// products gives the no-internet message. Online with zero products gives the not-found
        /// message, and online with products gives an empty string.
        /// </summary>
        public string MensagemListaVazia =>
            _connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet ? EldavoMensagens.MensagemPadrãoProdutoNãoEncontradoSemInternet :
            Produtos.Any() == false ? EldavoMensagens.MensagemPadrãoProdutoNãoEncontrado :
            string.Empty;

        private bool _exibirDadosDoEstoque;
        public bool ExibirDadosDoEstoque
        {
            get => _exibirDadosDoEstoque;
            set
            {
                if (_exibirDadosDoEstoque == value) return;
                _exibirDadosDoEstoque = value;
                OnPropertyChanged(nameof(ExibirDadosDoEstoque));
            }
        }

        #endregion

        public BuscaProdutosPageViewModel(
            IProdutosRepositório produtosRepositório,
            AutoMapper.IMapper mapper,
            INavigationService navigationService,
            IConnectivity connectivity,
            BarcodeScanner.IBarcodeScannerService barcodeScanner,
            IPermissions permissions,
            IDeviceService deviceService,
            IEventAggregator eventAggregator,
            IDadosEstoqueService dadosEstoqueService,
            IPageDialogService pageDialogService,
            IPreferences preferences,
            IUserSession userSession,
            IMinhaMaletaRepositório minhaMaletaRepositório,
            IControladorFiltroColeção controladorFiltroColeção,
            IControladorFiltroMaisFiltros controladorFiltroMaisFiltros,
            EldavoAppCenterLogger logger,
            TaskScheduler taskScheduler = null)
        {
            _produtosRepositório = produtosRepositório;
            _mapper = mapper;
            _navigationService = navigationService;
            _connectivity = connectivity;
            _barcodeScanner = barcodeScanner;
            _permissions = permissions;
            _deviceService = deviceService;
            _eventAggregator = eventAggregator;
            _dadosEstoqueService = dadosEstoqueService;
            // Assigned through the properties so their change notifications fire; the online
            // request reads both controllers.
            ControladorFiltroColeção = controladorFiltroColeção;
            ControladorFiltroMaisFiltros = controladorFiltroMaisFiltros;
            // Created before any command or MensagemListaVazia can read it, since both dereference
            // Produtos without a null check.
            Produtos = new ObservableRangeCollection<ProdutoViewModel>();
            _taskScheduler = taskScheduler ?? TaskScheduler.FromCurrentSynchronizationContext();
            _userSession = userSession;
            _cancellationTokenSource = new CancellationTokenSource();
            _logger = logger;

            // Starting with empty lists and zero ids makes PossuiFiltroSelecionado false, so the
            // first search uses the local repository path.
            FiltrosSelecionadosPorFamíliaDoProduto = new List<int>();
            FiltrosSelecionadosPorEstiloDoProduto = new List<int?>();
            FiltrosSelecionadosPorTipoDoProduto = new List<int>();
            FiltrosSelecionadosPorCodigosProduto = new List<int>();
            FiltrosSelecionadosPorEstoqueDoProduto = 0;
            FiltrosSelecionadosPorStatusDoProduto = 0;

            FiltrosFamília = new ObservableRangeCollection<FiltroFamíliaViewModel>();
            FiltrosEstoque = new ObservableRangeCollection<FiltroEstoqueViewModel>();
            // Default sort. It is also the fallback when the sort popup returns no usable item.
            OrdenaçãoListaDeProdutos = new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha);
            FiltrosStatus = new ObservableRangeCollection<FiltroStatusViewModel>();

            // QuantidadeColunasLayout starts at 0 here, so this first toggle sets it to 2.
            DefinirQuantidadeColunasGrid();

            // Starts a fresh search from page 1. Clearing Produtos and _paginafinal first matters
            // because the local path appends to the list rather than replacing it. If a search is
            // already running it only shows the results block.
            BuscarProdutosCommand = new Command(async () =>
            {
                if (!EstáPesquisando)
                {
                    _páginaAtual = 1;
                    _paginafinal = false;
                    Produtos.Clear();
                    RaisePropertyChanged(nameof(Produtos));
                    await RefazerBuscaDaPáginaInicial();
                }
                ExibirBlocoLista = true;
            });

            AlterarlayoutCommand = new Command(() =>
            {
                DefinirQuantidadeColunasGrid();
            });

            // The command parameter is ignored; the item comes from the bound ProdutoSelecionado.
            SelecionarProdutoCommand = new Command<ProdutoViewModel>(async produto =>
            {
                await NavegarParaDetalhes(ProdutoSelecionado);
            });
            
            // Loads the next page when the list nears its end, unless the last page was reached or
            // a search is running. Online results are appended from
            // BuscarProdutosOnlineComFiltros, whose request carries the incremented page number.
            // Local results are appended by BuscarProdutosNoBanco, followed by stock data for
            // items still missing it.
            RemainingItemsThresholdReachedCommand = new Command(async item =>
            {
                if (!_paginafinal && !EstáPesquisando)
                {
                    _deviceService.BeginInvokeOnMainThread(() => { BuscandoMaisProdutos = true; });
                    _páginaAtual++;
                    // Internet access is checked again here, so a page can come from the local
                    // repository even if earlier pages came online.
                    var netWorkState = _connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
                    if (netWorkState && PossuiFiltroSelecionado)
                    {
                        Produtos.AddRange(await BuscarProdutosOnlineComFiltros(), NotifyCollectionChangedAction.Add);
                    }
                    else
                    {
                        await BuscarProdutosNoBanco(TextoDaBusca);
                        await AtualizarEstoquesDoProduto(Produtos, _cancellationTokenSource);
                    }
                    RaisePropertyChanged(nameof(Produtos));
                    _deviceService.BeginInvokeOnMainThread(() => { BuscandoMaisProdutos = false; });
                }
                ExibirBlocoLista = true;
            });
            
            // Built before the sort command can open the popup, which passes _tiposDeOrdenação as
            // its item source.
            ConfigurarTiposDeOrdenação();

            FiltroEstoqueCommand = new Command(async () => { await NavegarParaPopupFiltroEstoque(); });
            FiltroStatusCommand = new Command(async () => { await NavegarParaPopupFiltroStatus(); });
            OrdenaçãoCommand = new Command(async () => { await NavegarParaPopupOpçõesOrdenação(); });

            EscanearCodigoDeBarrasCommand = new AsyncCommand(EscanearCódigoDeBarras);
            _pageDialogService = pageDialogService;
            _preferences = preferences;
            _minhaMaletaRepositório = minhaMaletaRepositório;
            // The results block stays hidden until a search, threshold load or scan sets it.
            ExibirBlocoLista = false;
        }

        /// <summary>
        /// Each option pairs a sort key with the label shown in the popup; the chosen one comes
        /// back through TentarExtrairRetornoDoPopupDeSeleção.
        /// </summary>
        private void ConfigurarTiposDeOrdenação()
        {
            _tiposDeOrdenação = new List<FiltroOrdenacaoViewModel>()
            {
                new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha, "Mais Recentes"),
                new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.PreçoCrescente, "Menor preço"),
                new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.PreçoDecrescente, "Maior preço"),
                new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.CódigoProdutoDecrescente, "De A a Z"),
                new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.CódigoProdutoCrescente, "De Z a A")
            };
        }

        /// <summary>
        /// Records the popup name so OnNavigatedTo searches again when it returns. When stock
        /// filters are already known, it passes the id of the first selected one so the popup can
        /// preselect it. The popup hands its list back under "FiltrosEstoques".
        /// </summary>
        private async Task NavegarParaPopupFiltroEstoque()
        {
            ÚltimaPáginaNavegação = "PopupFiltroEstoquesPage";
            if (FiltrosEstoque.Any())
            {
                var index = FiltrosEstoque.FirstOrDefault(x => x.EstáSelecionado).Id;
                await _navigationService.NavigateAsync("PopupFiltroEstoquesPage", new NavigationParameters()
                    {{"RadioButtonListEstoqueSelecionado", index}});
            }
            else
            {
                await _navigationService.NavigateAsync("PopupFiltroEstoquesPage");
            }
        }

        /// <summary>
        /// Same flow as the stock popup, for status filters. The current selection goes out under
        /// "RadioButtonListStatusSelecionado" and the list returns under "FiltrosStatus".
        /// </summary>
        private async Task NavegarParaPopupFiltroStatus()
        {
            ÚltimaPáginaNavegação = "PopupFiltroStatusPage";
            if (FiltrosStatus.Any())
            {
                var index = FiltrosStatus.FirstOrDefault(x => x.EstáSelecionado).Id;
                await _navigationService.NavigateAsync("PopupFiltroStatusPage", new NavigationParameters()
                    {{"RadioButtonListStatusSelecionado", index}});
            }
            else
            {
                await _navigationService.NavigateAsync("PopupFiltroStatusPage");
            }
        }

        /// <summary>
        /// Sends the sort options and TipoPopupLista.Ordenação. The popup returns that type with
        /// the chosen item, and TentarExtrairRetornoDoPopupDeSeleção switches on it.
        /// </summary>
        private async Task NavegarParaPopupOpçõesOrdenação()
        {
            ÚltimaPáginaNavegação = "PopupRadioButtonList";
            await _navigationService.NavigateAsync("PopupRadioButtonList", new NavigationParameters
            {
                {"RadioButtonListItemsSource", _tiposDeOrdenação},
                {"TipoPopupLista", TipoPopupLista.Ordenação}
            });

        }

        /// <summary>
        /// Cancelling the old source first stops any stock update still running for a previous
        /// search from writing into the new results. The fresh source is then passed to
        /// AtualizarEstoquesDoProduto.
        /// </summary>
        private async Task RefazerBuscaDaPáginaInicial()
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            _páginaAtual = 1;
            if (BuscandoProdutos == false)
            {
                {
                    BuscandoProdutos = true;
                    _deviceService.BeginInvokeOnMainThread(() => { BuscandoMaisProdutos = true; });
                    var netWorkState = _connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
                    // Online and filtered: the first page replaces Produtos, and the request
                    // already asks for stock. Otherwise the local search appends to the list
                    // BuscarProdutosCommand cleared, and stock is fetched for items missing it.
                    if (netWorkState && PossuiFiltroSelecionado)
                    {
                        Produtos = await BuscarProdutosOnlineComFiltros();
                    }
                    else
                    {
                        await BuscarProdutosNoBanco(TextoDaBusca);
                        await AtualizarEstoquesDoProduto(Produtos, _cancellationTokenSource);
                    }
                    BuscandoProdutos = false;
                    _deviceService.BeginInvokeOnMainThread(() => { BuscandoMaisProdutos = false; });
                }
            }
        }

        /// <summary>
        /// Builds the online request from every filter held here, with zero prices, empty lists for
        /// the unused filter kinds, stock requested, and 50 items per page. It returns the mapped
        /// page without touching Produtos, so the caller decides whether to replace or append. For
        /// example, 37 results sets _paginafinal, while exactly 50 leaves more pages open.
        /// </summary>
        private async Task<ObservableRangeCollection<ProdutoViewModel>> BuscarProdutosOnlineComFiltros()
        {
            FezBusca = false;
            EstáPesquisando = true;
            // PossuiFiltroSelecionado is computed, so it is raised here to refresh bindings before
            // the request goes out.
            RaisePropertyChanged(nameof(PossuiFiltroSelecionado));

            var filtros = new ProdutosRequestDTO(
                filtroCodigosProduto: FiltrosSelecionadosPorCodigosProduto,
                filtroFamilia: FiltrosSelecionadosPorFamíliaDoProduto,
                origemEstoque: FiltrosSelecionadosPorEstoqueDoProduto,
                infantil: null,
                status: FiltrosSelecionadosPorStatusDoProduto,
                precoInicial: 0,
                precoFinal: 0,
                filtroEstilo: FiltrosSelecionadosPorEstiloDoProduto,
                filtroTipoProduto: FiltrosSelecionadosPorTipoDoProduto,
                filtroCorProduto: new List<int>(),
                filtroCategoriaProduto: new List<int>(),
                filtroTemaProduto: new List<int>(),
                filtroAcessorioProduto: new List<int>(),
                filtroSexoProduto: new List<int>(),
                filtroTamanhos: new List<int?>(),
                maisFiltros: ControladorFiltroMaisFiltros,
                catalogo: CatálogoEstáSelecionado,
                tipoOrdenacao: OrdenaçãoListaDeProdutos.Chave,
                filtroColecao: ControladorFiltroColeção,
                keyWords: TextoDaBusca,
                obterEstoque: true,
                númeroPágina: _páginaAtual,
                quantidadePorPágina: 50);

            var produtos = await _produtosRepositório.ObterProdutosOnlineFiltros(filtros, páginaAtual: 1, quantidadePorPágina: 50);

            EstáPesquisando = false;
            FezBusca = true;

            // A null or empty response also ends paging and yields an empty collection, so callers
            // never receive null.
            if (produtos != null && produtos.Any())
            {
                var list = _mapper.Map<ObservableRangeCollection<ProdutoViewModel>>(produtos);
                if (list.Count() < 50)
                {
                    _paginafinal = true;
                }

                return list;
            }
            else
            {
                _paginafinal = true;
                return new ObservableRangeCollection<ProdutoViewModel>();
            }
        }

        /// <summary>
        /// Any value other than 2 becomes 2, and 2 becomes 1: 0 gives 2, 2 gives 1, and 1 gives 2.
        /// </summary>
        private void DefinirQuantidadeColunasGrid()
        {
            QuantidadeColunasLayout = QuantidadeColunasLayout == 2 ? 1 : 2;
            RaisePropertyChanged(nameof(QuantidadeColunasLayout));
        }

        /// <summary>
        /// Asks for camera permission and, if granted, reads one barcode. A null or empty code
        /// returns without changing the view. The code is searched locally as text on the main
        /// thread, and stock loading starts for products still missing it. That work is queued
        /// rather than awaited, so this try/catch covers only the permission request and the scan.
        /// </summary>
        private async Task EscanearCódigoDeBarras()
        {
            try
            {
                var cameraPermissionResult = await _permissions
                    .RequestPermissionAsync<CameraPermission>();
                if (cameraPermissionResult == PermissionStatus.Granted)
                {
                    var códigoDoProduto = await _barcodeScanner.ReadBarcodeAsync();
                    if(string.IsNullOrEmpty(códigoDoProduto))
                        return;
                    
                    _deviceService.BeginInvokeOnMainThread(async () =>
                    {
                        await BuscarProdutosNoBanco(códigoDoProduto);
                        CarregarDadosDoEstoquePendentes();
                    });
                }

                // Reached after the search is queued, and also when permission was not granted.
                ExibirBlocoLista = true;
            }
            catch (Exception e)
            {
                // Any failure while requesting permission or scanning hides the results block and
                // is reported to the logger.
                ExibirBlocoLista = false;
                _logger.Report(e, null);
            }
        }

        /// <summary>
        /// Offline this returns true, so local results are shown without a session. Online, if the
        /// user is not logged in, it tries one login and returns the second check. For example,
        /// online with a failed login it returns false, and BuscarProdutosNoBanco then adds
        /// nothing.
        /// </summary>
        private async Task<bool> TokenEstáValido()
        {
            if (_connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                var estaLogado = await _userSession.ObterEstáLogado();
                if (!estaLogado)
                {
                    await _userSession.TentarLogin();
                    var estaLogadoSegundaChecagem = await _userSession.ObterEstáLogado();
                    if (estaLogadoSegundaChecagem)
                        return true;
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Appends one page of local results for the given text at _páginaAtual. Blank text skips
        /// the repository but still updates the flags and the empty-list message. The session check
        /// runs after the query, so a failed login discards the rows already fetched.
        /// </summary>
        private async Task BuscarProdutosNoBanco(string textoDaBusca)
        {
            FezBusca = false;
            EstáPesquisando = true;
            
            if (!string.IsNullOrWhiteSpace(textoDaBusca))
            {
                var produtos = await _produtosRepositório.PesquisarProdutos(textoDaBusca, _páginaAtual, 50);
                if (produtos != null && await TokenEstáValido())
                {
                    if (produtos.Any())
                    {
                        // Rows whose CódigoProduto is already listed are skipped. The check only
                        // looks at items present before this page, so repeats within the same page
                        // are not removed.
                        Produtos.AddRange(_mapper.Map<ObservableRangeCollection<ProdutoViewModel>>(
                            produtos.Where(x => !Produtos.Any(y => y.CódigoProduto == x.CódigoProduto))),
                            NotifyCollectionChangedAction.Add);
                        // Counts the raw page, not the rows kept. For example, 50 rows with 3
                        // already listed adds 47 and keeps paging open.
                        if (produtos.Count() < 50)
                        {
                            _paginafinal = true;
                        }
                    }
                    else
                    {
                        _paginafinal = true;
                        Produtos.AddRange(new ObservableRangeCollection<ProdutoViewModel>(),
                            NotifyCollectionChangedAction.Add);
                    }
                }
            }

            RaisePropertyChanged(nameof(MensagemListaVazia));
            EstáPesquisando = false;
            FezBusca = true;
        }
        
        /// <summary>
        /// Copies the "TextoBusca" navigation parameter into TextoDaBusca when present. It contains
        /// no await, so it completes synchronously.
        /// </summary>
        public async Task ValidarParametroTextoBusca(INavigationParameters parameters)
        {
            if (!parameters.ContainsKey("TextoBusca"))
                return;

            var textoParaBusca = parameters.GetValue<string>("TextoBusca");
            TextoDaBusca = textoParaBusca;
        }
        
        /// <summary>
        /// Opens the detail page with the product under "ProdutoSelecionado". ÚltimaPáginaNavegação
        /// is set first so returning from details does not trigger a new search. The selection is
        /// reset to null afterwards, even when no product was given.
        /// </summary>
        private async Task NavegarParaDetalhes(ProdutoViewModel produto)
        {
            if (produto != null)
            {
                ÚltimaPáginaNavegação = "DetalhesProdutoPage";
                var parâmetros = new NavigationParameters {{"ProdutoSelecionado", produto}};

                await _navigationService.NavigateAsync("DetalhesProdutoPage", parâmetros);
            }

            ProdutoSelecionado = null;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Publishes true when leaving, paired with the false published in OnNavigatedTo, so
            // the menu gesture is off only while this page is shown.
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }
        
        /// <summary>
        /// Runs as async void, so callers cannot await it. It applies incoming parameters in order:
        /// search text, stock filters, status filters, returned sort choice, and the catalogue
        /// flag. It then searches again unless the last recorded page was details or this page. For
        /// example, coming back from PopupFiltroStatusPage re-runs the search, and so does the
        /// first visit, when the name is still null.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);
            await ValidarParametroTextoBusca(parameters);

            if (parameters?.ContainsKey("FiltrosEstoques") ?? false)
            {
                // The popup returns the whole stock list, and the selected id is derived from it
                // so PossuiFiltroSelecionado and the request see the choice.
                FiltrosEstoque =
                    parameters["FiltrosEstoques"] as
                        ObservableRangeCollection<FiltroEstoqueViewModel>;
                PreencherFiltroDeEstoqueComIdSelecionados(FiltrosEstoque);
                RaisePropertyChanged(nameof(FiltrosEstoque));
            }
            
            if (parameters?.ContainsKey("FiltrosStatus") ?? false)
            {
                FiltrosStatus =
                    parameters["FiltrosStatus"] as
                        ObservableRangeCollection<FiltroStatusViewModel>;
                PreencherFiltroDeStatusComIdSelecionados(FiltrosStatus);
                RaisePropertyChanged(nameof(FiltrosStatus));
            }

            TentarExtrairRetornoDoPopupDeSeleção(parameters);

            // A selected collection filter turns off the catalogue flag before the search request
            // is built.
            if (ControladorFiltroColeção.PossuiFiltroSelecionado)
            {
                CatálogoEstáSelecionado = false;
            }
            
            if (ÚltimaPáginaNavegação != "DetalhesProdutoPage"
                && ÚltimaPáginaNavegação != "BuscaProdutosPage")
            {
                // The argument is ignored because BuscarProdutosCommand is a parameterless
                // Command.
                BuscarProdutosCommand.Execute(this);
            }
        }

        /// <summary>
        /// Acts only when both "RadioButtonListItemSelecionado" and "TipoPopupLista" are present.
        /// Only the sort popup type is handled; if the item is not a FiltroOrdenacaoViewModel, the
        /// sort falls back to DataEntradaLinha.
        /// </summary>
        private void TentarExtrairRetornoDoPopupDeSeleção(INavigationParameters parameters)
        {
            if (parameters != null && parameters.ContainsKey("RadioButtonListItemSelecionado") &&
                parameters != null && parameters.ContainsKey("TipoPopupLista"))
            {
                var tipoPopupLista = parameters["TipoPopupLista"] as TipoPopupLista?;
                if (tipoPopupLista.HasValue)
                {
                    switch (tipoPopupLista.GetValueOrDefault())
                    {
                        case TipoPopupLista.Ordenação:
                            OrdenaçãoListaDeProdutos =
                                parameters["RadioButtonListItemSelecionado"] as
                                    FiltroOrdenacaoViewModel ??
                                new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the id of the first selected entry. With none selected FirstOrDefault gives 0,
        /// which counts as no stock filter.
        /// </summary>
        private void PreencherFiltroDeEstoqueComIdSelecionados(
            ObservableRangeCollection<FiltroEstoqueViewModel> listaDeEstoqueSelecionadas)
        {
            FiltrosSelecionadosPorEstoqueDoProduto =
                listaDeEstoqueSelecionadas.Where(x => x.EstáSelecionado == true).Select(x => x.Id).FirstOrDefault();
        }

        /// <summary>
        /// Same rule for status: the first selected id, or 0 when nothing is selected.
        /// </summary>
        private void PreencherFiltroDeStatusComIdSelecionados(
            ObservableRangeCollection<FiltroStatusViewModel> listaDeStatusSelecionadas)
        {
            FiltrosSelecionadosPorStatusDoProduto =
                listaDeStatusSelecionadas.Where(x => x.EstáSelecionado == true).Select(x => x.Id).FirstOrDefault();
        }
        
        
        /// <summary>
        /// Guards against starting overlapping stock batches. ObterDadosDoEstoqueDosProdutos
        /// returns as soon as the request is started, so the flag is true only during that
        /// synchronous start; the continuation also resets it.
        /// </summary>
        private bool consultandoEstoque;
        /// <summary>
        /// Runs only while some product lacks DadosEstoque, and requests at most 50 ids whose
        /// DadosDoEstoqueAtualizados is false, in list order. Each finished batch calls this again,
        /// so batches chain until no such ids remain or a batch returns nothing. For example, with
        /// 120 waiting products the first call asks for the first 50.
        /// </summary>
        private void CarregarDadosDoEstoquePendentes()
        {
            if (Produtos.Any(x => x.DadosEstoque == null))
            {
                var produtosSelecionados = Produtos
                    .Where(x => x.DadosDoEstoqueAtualizados == false)
                    .Select(x => x.IdProduto)
                    .Take(50)
                    .ToList();
                if (produtosSelecionados.Any())
                {
                    if (consultandoEstoque == false)
                    {
                        consultandoEstoque = true;
                        ObterDadosDoEstoqueDosProdutos(produtosSelecionados);
                        consultandoEstoque = false;
                    }
                }
            }
        }

        /// <summary>
        /// Getting a fresh token cancels the shared source, which also stops a running
        /// AtualizarEstoquesDoProduto from applying its results. The continuation runs on
        /// _taskScheduler and does not run if the token is cancelled first. It matches results to
        /// listed products by IdProduto, ignores unmatched ones, and then starts the next batch.
        /// </summary>
        private void ObterDadosDoEstoqueDosProdutos(List<long> idProdutos)
        {
            var cancellationToken = ObterCancellationToken();
            _dadosEstoqueService.ObterDadosDoEstoqueEmLote(idProdutos, cancellationToken, false)
                .ContinueWith(async (resultadoConsulta) =>
                {
                    var result = await resultadoConsulta;
                    if (result != null && result.Any())
                    {
                        foreach (var estoque in result)
                        {
                            var produto = Produtos.FirstOrDefault(x => x.IdProduto == estoque.ProdutoId);
                            if (produto != null)
                                produto.DadosEstoque = estoque;
                        }

                        consultandoEstoque = false;
                        RaisePropertyChanged(nameof(Produtos));
                        CarregarDadosDoEstoquePendentes();
                    }
                }, cancellationToken, TaskContinuationOptions.None, _taskScheduler);
        }
        
        /// <summary>
        /// Requests stock in one call for every given product that lacks DadosEstoque, with no
        /// 50-item cap. It receives the source rather than a token so it can check cancellation
        /// after the await. Results are dropped if a newer search cancelled it, and it stops midway
        /// if cancellation arrives while applying them.
        /// </summary>
        private async Task AtualizarEstoquesDoProduto(IEnumerable<ProdutoViewModel> produtos, CancellationTokenSource cancellationToken1)
        {
            var result = await _dadosEstoqueService.ObterDadosDoEstoqueEmLote(produtos.Where(x => x.DadosEstoque == null).Select(x => x.IdProduto).ToList(), cancellationToken1.Token, false);
            if (result != null && result.Any() && !cancellationToken1.IsCancellationRequested)
            {
                foreach (var estoque in result)
                {
                    var produtoAtual = produtos.FirstOrDefault(x => x.IdProduto == estoque.ProdutoId);
                    if (produtoAtual != null)
                        produtoAtual.DadosEstoque = estoque;
                    
                    if(cancellationToken1.IsCancellationRequested) return;
                }
            }
        }
        
        /// <summary>
        /// Each call cancels the current source and replaces it, so at most one token handed out
        /// here stays live.
        /// </summary>
        private CancellationToken ObterCancellationToken()
        {
            if (_cancellationTokenSource != null)
                _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();

            return _cancellationTokenSource.Token;
        }
        
        /// <summary>
        /// Disposes whatever source is current when the page is destroyed.
        /// </summary>
        public void Destroy()
        {
            _cancellationTokenSource?.Dispose();
        }

        public void OnResume()
        {
            // Restarts stock loading for products still missing it, such as a batch cancelled by
            // OnSleep.
            CarregarDadosDoEstoquePendentes();
        }

        public void OnSleep()
        {
            // Cancels the current source so pending stock continuations are skipped and running
            // updates stop applying results while the app sleeps.
            if (_cancellationTokenSource != null)
                _cancellationTokenSource.Cancel();
        }
    }
}

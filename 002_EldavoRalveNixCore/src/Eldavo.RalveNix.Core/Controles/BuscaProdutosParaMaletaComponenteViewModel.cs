/*
 * Drives a product search screen whose results can be picked one at a time or several at once. A
 * search starts from typed text, a scanned barcode or a "TextoBusca" navigation parameter.
 * IniciarBusca resets paging, clears the list and calls PesquisarProdutos. That method sends a
 * filtered online request when there is internet and search text, and otherwise searches the local
 * repository and then fills stock data. Reaching the end of the list loads further pages of 50.
 * Stock details are fetched in batches whose continuations run on _taskScheduler. Popups for
 * stock, status and ordering send their choices back through OnNavigatedTo. ÚltimaPáginaNavegação
 * decides whether returning to this screen runs the search again. Every search and every stock
 * batch replaces the shared _cancellationTokenSource and cancels the previous one, and OnSleep
 * cancels the current one.
 */
using Prism.Navigation;
using Prism.Mvvm;
using Prism.AppModel;
using Eldavo.RalveNix.Core.Repositórios;
using AutoMapper;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Prism.Services;
using System.Threading.Tasks;
using Plugin.Permissions;
using BarcodeScanner;
using Prism.Events;
using System.Windows.Input;
using Nito.Mvvm;
using Plugin.Permissions.Abstractions;
using System.Collections.Generic;
using Eldavo.RalveNix.Core.ViewModels;
using System.Linq;
using System;
using Eldavo.RalveNix.Core.Views;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Repositorios;
using System.Text.RegularExpressions;
using Eldavo.RalveNix.Core.Services;
using System.Threading;
using Eldavo.RalveNix.Core.Seguranca;
using MvvmHelpers;
using System.Collections.ObjectModel;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Resources;

namespace Eldavo.RalveNix.Core.Controles
{
    /// <summary>
    /// Prism calls Initialize with the navigation parameters when the page is created,
    /// OnNavigatedTo and OnNavigatedFrom as the page is shown and left, OnSleep and OnResume with
    /// the app lifecycle, and Destroy when the page is torn down.
    /// </summary>
    public class BuscaProdutosParaMaletaComponenteViewModel : BindableBase, INavigatedAware, IDestructible, IApplicationLifecycleAware, IInitialize
    {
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
        /// Scheduler for the stock-batch continuations. When none is injected, the constructor
        /// captures the current synchronization context, so by default continuations touch Produtos
        /// on the thread that built the view model. TaskScheduler.FromCurrentSynchronizationContext
        /// throws if that thread has no synchronization context.
        /// </summary>
        private readonly TaskScheduler _taskScheduler;

        /// <summary>
        /// Injected through the constructor and passed into the online request. If it reports
        /// PossuiFiltroSelecionado, OnNavigatedTo clears CatálogoEstáSelecionado.
        /// </summary>
        private IControladorFiltroColeção controladorFiltroColeção;
        public IControladorFiltroColeção ControladorFiltroColeção
        {
            get => controladorFiltroColeção;
            set
            {
                if (Equals(controladorFiltroColeção, value))
                    return;

                controladorFiltroColeção = value;
                OnPropertyChanged(nameof(ControladorFiltroColeção));
            }
        }

        /// <summary>
        /// Matches a search text of exactly ten digits and nothing else. Only such a text makes
        /// AdicionarTamanhoAosProdutosSeNecessário read a size from it.
        /// </summary>
        private const string _padrãoCódigo10Dígitos = @"^\d{10}$";

        /// <summary>
        /// Alternates between 1 and 2 through DefinirQuantidadeColunasGrid. It starts at 0, so the
        /// first call in the constructor produces 2 columns.
        /// </summary>
        private int quantidadeColunasLayout;
        public int QuantidadeColunasLayout
        {
            get => quantidadeColunasLayout;
            set
            {
                if (quantidadeColunasLayout == value)
                    return;

                quantidadeColunasLayout = value;
                OnPropertyChanged(nameof(QuantidadeColunasLayout));
            }
        }

        private string textoDaBusca;
        public string TextoDaBusca
        {
            get => textoDaBusca;
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as new text
                // and raises change notifications.
                if (string.Equals(textoDaBusca, value, StringComparison.Ordinal))
                    return;

                textoDaBusca = value;
                // PossuiFiltroSelecionado is computed from this text, so its notification is
                // raised here to keep bindings current.
                OnPropertyChanged(nameof(PossuiFiltroSelecionado));
                OnPropertyChanged(nameof(TextoDaBusca));
            }
        }

        /// <summary>
        /// Besides feeding the UI, this flag stops RemainingItemsThresholdReachedCommand from
        /// loading another page while a search is running.
        /// </summary>
        private bool estáPesquisando;

        public bool EstáPesquisando
        {
            get => estáPesquisando;
            set
            {
                if (estáPesquisando == value)
                    return;

                estáPesquisando = value;
                OnPropertyChanged(nameof(EstáPesquisando));
            }
        }

        /// <summary>
        /// One-based page number passed to both the local and the online search. IniciarBusca and
        /// PesquisarProdutos reset it to 1, and the threshold command increments it before each
        /// further page.
        /// </summary>
        private int _páginaAtual = 1;
        private bool fezBusca;

        public bool FezBusca
        {
            get => fezBusca;
            set
            {
                if (fezBusca == value)
                    return;

                fezBusca = value;
                // ExibirBotãoAdicionarProduto depends on this flag, so its notification is raised
                // too.
                OnPropertyChanged(nameof(ExibirBotãoAdicionarProduto));
                OnPropertyChanged(nameof(FezBusca));
            }
        }

        /// <summary>
        /// RealizarSeleçãoMúltipla adds and removes items in place. The setter only fires on a new
        /// list, so that method raises the dependent notifications itself.
        /// </summary>
        private List<ProdutoViewModel> produtosSelecionados;
        public List<ProdutoViewModel> ProdutosSelecionados
        {
            get => produtosSelecionados;
            private set
            {
                if (Equals(produtosSelecionados, value))
                    return;

                produtosSelecionados = value;
                OnPropertyChanged(nameof(ListaProdutosSelecionadosPossuiAlgumItem));
                OnPropertyChanged(nameof(TextoBotãoAdicionarProdutos));
                OnPropertyChanged(nameof(ProdutosSelecionados));
            }
        }

        /// <summary>
        /// The online first page replaces this collection with a new instance. Local searches and
        /// further pages append to the existing one.
        /// </summary>
        private ObservableRangeCollection<ProdutoViewModel> produtos;
        public ObservableRangeCollection<ProdutoViewModel> Produtos
        {
            get => produtos;
            set
            {
                if (Equals(produtos, value))
                    return;

                produtos = value;
                OnPropertyChanged(nameof(Produtos));
            }
        }

        private ObservableRangeCollection<FiltroStatusViewModel> filtrosStatus;
        public ObservableRangeCollection<FiltroStatusViewModel> FiltrosStatus
        {
            get => filtrosStatus;
            set
            {
                if (Equals(filtrosStatus, value))
                    return;

                filtrosStatus = value;
                OnPropertyChanged(nameof(FiltrosStatus));
            }
        }

        /// <summary>
        /// SelecionarProdutoCommand reads this property. FinalizarSeleçãoSimples sets it back to
        /// null, so a later tap on the same item changes the value again and is not swallowed by
        /// the equality check.
        /// </summary>
        private ProdutoViewModel produtoSelecionado;
        public ProdutoViewModel ProdutoSelecionado
        {
            get => produtoSelecionado;
            set
            {
                if (Equals(produtoSelecionado, value))
                    return;

                produtoSelecionado = value;
                OnPropertyChanged(nameof(ProdutoSelecionado));
            }
        }

        /// <summary>
        /// Drives the loading indicator. Every write goes through
        /// IDeviceService.BeginInvokeOnMainThread.
        /// </summary>
        private bool buscandoMaisProdutos;
        public bool BuscandoMaisProdutos
        {
            get => buscandoMaisProdutos;
            set
            {
                if (buscandoMaisProdutos == value)
                    return;

                buscandoMaisProdutos = value;
                OnPropertyChanged(nameof(BuscandoMaisProdutos));
            }
        }

        /// <summary>
        /// Comes from the "PermitirSeleçãoMúltiplaNaBuscaDeProdutos" parameter in Initialize.
        /// SelecionarProduto uses it to choose between navigating to the details page and toggling
        /// the item.
        /// </summary>
        private bool permitirSeleçãoMultipla;
        public bool PermitirSeleçãoMultipla
        {
            get => permitirSeleçãoMultipla;
            set
            {
                if (permitirSeleçãoMultipla == value)
                    return;

                permitirSeleçãoMultipla = value;
                OnPropertyChanged(nameof(ExibirBotãoAdicionarProduto));
                OnPropertyChanged(nameof(PermitirSeleçãoMultipla));
            }
        }

        /// <summary>
        /// Derived from ProdutosSelecionados. Because that list changes in place,
        /// RealizarSeleçãoMúltipla raises this notification by hand.
        /// </summary>
        public bool ListaProdutosSelecionadosPossuiAlgumItem => ProdutosSelecionados.Any();

        public bool ExibirBotãoAdicionarProduto => PermitirSeleçãoMultipla && FezBusca;

        /// <summary>
        /// With three items selected this returns AppResources.AdicionarProdutos followed by "
        /// (3)". With none selected it returns the singular AdicionarProduto text.
        /// </summary>
        public string TextoBotãoAdicionarProdutos
        {
            get
            {
                var possuiAlgumItemSelecionado = ProdutosSelecionados.Any();
                return possuiAlgumItemSelecionado
                    ? AppResources.AdicionarProdutos + $" ({ProdutosSelecionados.Count()})"
                    : AppResources.AdicionarProduto;
            }
        }

        /// <summary>
        /// Id of the selected stock filter, or 0 when nothing is selected, as set by
        /// PreencherFiltroDeEstoqueComIdSelecionados. It is sent in the online request.
        /// </summary>
        private int filtrosSelecionadosPorEstoqueDoProduto;
        public int FiltrosSelecionadosPorEstoqueDoProduto
        {
            get => filtrosSelecionadosPorEstoqueDoProduto;
            set
            {
                if (filtrosSelecionadosPorEstoqueDoProduto == value)
                    return;

                filtrosSelecionadosPorEstoqueDoProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorEstoqueDoProduto));
            }
        }

        /// <summary>
        /// Id of the selected status filter, or 0 when nothing is selected. It is filled from the
        /// status popup result and sent in the online request.
        /// </summary>
        private int filtrosSelecionadosPorStatusDoProduto;
        public int FiltrosSelecionadosPorStatusDoProduto
        {
            get => filtrosSelecionadosPorStatusDoProduto;
            set
            {
                if (filtrosSelecionadosPorStatusDoProduto == value)
                    return;

                filtrosSelecionadosPorStatusDoProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorStatusDoProduto));
            }
        }

        /// <summary>
        /// Name of the last page this view model opened. When the user returns from
        /// DetalhesProdutoMaletaPage or BuscaProdutosPage, OnNavigatedTo skips the search. Any
        /// other value, including null on the first arrival, runs the search again.
        /// </summary>
        private string últimaPáginaNavegação;
        public string ÚltimaPáginaNavegação
        {
            get => últimaPáginaNavegação;
            set
            {
                if (string.Equals(últimaPáginaNavegação, value, StringComparison.Ordinal))
                    return;

                últimaPáginaNavegação = value;
                OnPropertyChanged(nameof(ÚltimaPáginaNavegação));
            }
        }

        /// <summary>
        /// Sent to the online request. OnNavigatedTo sets it to false when the collection
        /// controller has a filter selected.
        /// </summary>
        private bool catálogoEstáSelecionado;
        public bool CatálogoEstáSelecionado
        {
            get => catálogoEstáSelecionado;
            set
            {
                if (catálogoEstáSelecionado == value)
                    return;

                catálogoEstáSelecionado = value;
                OnPropertyChanged(nameof(CatálogoEstáSelecionado));
            }
        }

        /// <summary>
        /// Its Chave field is the sort key in the online request. It starts as DataEntradaLinha and
        /// is replaced by the choice returned from the ordering popup.
        /// </summary>
        private FiltroOrdenacaoViewModel ordenaçãoListaDeProdutos;
        public FiltroOrdenacaoViewModel OrdenaçãoListaDeProdutos
        {
            get => ordenaçãoListaDeProdutos;
            set
            {
                if (Equals(ordenaçãoListaDeProdutos, value))
                    return;

                ordenaçãoListaDeProdutos = value;
                OnPropertyChanged(nameof(OrdenaçãoListaDeProdutos));
            }
        }
        /// <summary>
        /// True for any non-empty text, including text made only of spaces. PesquisarProdutos and
        /// the threshold command use it to choose the online path, while BuscarProdutosNoBanco
        /// treats whitespace-only text as empty.
        /// </summary>
        public bool PossuiFiltroSelecionado => !string.IsNullOrEmpty(TextoDaBusca);

        private ObservableCollection<FiltroTipoProdutoViewModel> filtrosTipoProduto;
        public ObservableCollection<FiltroTipoProdutoViewModel> FiltrosTipoProduto
        {
            get => filtrosTipoProduto;
            set
            {
                if (Equals(filtrosTipoProduto, value))
                    return;

                filtrosTipoProduto = value;
                OnPropertyChanged(nameof(FiltrosTipoProduto));
            }
        }

        private ObservableRangeCollection<FiltroFamíliaViewModel> filtrosFamília;
        public ObservableRangeCollection<FiltroFamíliaViewModel> FiltrosFamília
        {
            get => filtrosFamília;
            set
            {
                if (Equals(filtrosFamília, value))
                    return;

                filtrosFamília = value;
                OnPropertyChanged(nameof(FiltrosFamília));
            }
        }

        private ObservableRangeCollection<FiltroEstoqueViewModel> filtrosEstoque;
        public ObservableRangeCollection<FiltroEstoqueViewModel> FiltrosEstoque
        {
            get => filtrosEstoque;
            set
            {
                if (Equals(filtrosEstoque, value))
                    return;

                filtrosEstoque = value;
                OnPropertyChanged(nameof(FiltrosEstoque));
            }
        }

        /// <summary>
        /// This list and the following filter lists start empty in the constructor. They are passed
        /// as they stand into ProdutosRequestDTO on every online search.
        /// </summary>
        private List<int> filtrosSelecionadosPorFamíliaDoProduto;
        public List<int> FiltrosSelecionadosPorFamíliaDoProduto
        {
            get => filtrosSelecionadosPorFamíliaDoProduto;
            set
            {
                if (Equals(filtrosSelecionadosPorFamíliaDoProduto, value))
                    return;

                filtrosSelecionadosPorFamíliaDoProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorFamíliaDoProduto));
            }
        }

        private List<int> filtrosSelecionadosPorCodigosProduto;
        public List<int> FiltrosSelecionadosPorCodigosProduto
        {
            get => filtrosSelecionadosPorCodigosProduto;
            set
            {
                if (Equals(filtrosSelecionadosPorCodigosProduto, value))
                    return;

                filtrosSelecionadosPorCodigosProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorCodigosProduto));
            }
        }

        private List<int> filtrosSelecionadosPorTipoDoProduto;
        public List<int> FiltrosSelecionadosPorTipoDoProduto
        {
            get => filtrosSelecionadosPorTipoDoProduto;
            set
            {
                if (Equals(filtrosSelecionadosPorTipoDoProduto, value))
                    return;

                filtrosSelecionadosPorTipoDoProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorTipoDoProduto));
            }
        }

        private List<int?> filtrosSelecionadosPorEstiloDoProduto;
        public List<int?> FiltrosSelecionadosPorEstiloDoProduto
        {
            get => filtrosSelecionadosPorEstiloDoProduto;
            set
            {
                if (Equals(filtrosSelecionadosPorEstiloDoProduto, value))
                    return;

                filtrosSelecionadosPorEstiloDoProduto = value;
                OnPropertyChanged(nameof(FiltrosSelecionadosPorEstiloDoProduto));
            }
        }

        private IControladorFiltroMaisFiltros controladorFiltroMaisFiltros;
        public IControladorFiltroMaisFiltros ControladorFiltroMaisFiltros
        {
            get => controladorFiltroMaisFiltros;
            set
            {
                if (Equals(controladorFiltroMaisFiltros, value))
                    return;

                controladorFiltroMaisFiltros = value;
                OnPropertyChanged(nameof(ControladorFiltroMaisFiltros));
            }
        }

        /// <summary>
        /// The five ordering options built by ConfigurarTiposDeOrdenação. They are handed to the
        /// ordering popup as its item source.
        /// </summary>
        private IEnumerable<IRadioButtonItem> _tiposDeOrdenação;
        public Command FinalizarSeleçãoDeProdutosCommand { get; }
        public Command FecharBuscaCommand { get; }
        public AsyncCommand BuscarProdutosCommand { get; }
        public Command SelecionarProdutoCommand { get; }

        /// <summary>
        /// Meant to be bound to the list's remaining-items threshold. It loads the next page into
        /// Produtos.
        /// </summary>
        private Command remainingItemsThresholdReachedCommand;
        public Command RemainingItemsThresholdReachedCommand
        {
            get => remainingItemsThresholdReachedCommand;
            set
            {
                if (Equals(remainingItemsThresholdReachedCommand, value))
                    return;

                remainingItemsThresholdReachedCommand = value;
                OnPropertyChanged(nameof(RemainingItemsThresholdReachedCommand));
            }
        }

        /// <summary>
        /// Toggles the grid between one and two columns.
        /// </summary>
        private Command alterarlayoutCommand;
        public Command AlterarlayoutCommand
        {
            get => alterarlayoutCommand;
            set
            {
                if (Equals(alterarlayoutCommand, value))
                    return;

                alterarlayoutCommand = value;
                OnPropertyChanged(nameof(AlterarlayoutCommand));
            }
        }

        public AsyncCommand EscanearCódigoDeBarrasCommand { get; }

        private ICommand filtroEstoqueCommand;
        public ICommand FiltroEstoqueCommand
        {
            get => filtroEstoqueCommand;
            set
            {
                if (Equals(filtroEstoqueCommand, value))
                    return;

                filtroEstoqueCommand = value;
                OnPropertyChanged(nameof(FiltroEstoqueCommand));
            }
        }

        private ICommand ordenaçãoCommand;
        public ICommand OrdenaçãoCommand
        {
            get => ordenaçãoCommand;
            set
            {
                if (Equals(ordenaçãoCommand, value))
                    return;

                ordenaçãoCommand = value;
                OnPropertyChanged(nameof(OrdenaçãoCommand));
            }
        }

        private ICommand filtroStatusCommand;
        public ICommand FiltroStatusCommand
        {
            get => filtroStatusCommand;
            set
            {
                if (Equals(filtroStatusCommand, value))
                    return;

                filtroStatusCommand = value;
                OnPropertyChanged(nameof(FiltroStatusCommand));
            }
        }

        private bool exibirDadosDoEstoque;
        public bool ExibirDadosDoEstoque
        {
            get => exibirDadosDoEstoque;
            set
            {
                if (exibirDadosDoEstoque == value)
                    return;

                exibirDadosDoEstoque = value;
                OnPropertyChanged(nameof(ExibirDadosDoEstoque));
            }
        }

        /// <summary>
        /// Set to true when an online page returns fewer than 50 products or a local page comes
        /// back empty. Once set, it blocks further threshold loads. IniciarBusca resets it to
        /// false.
        /// </summary>
        private bool _paginafinal;

        public bool ExibirMensagemListaVazia
        {
            get => exibirMensagemListaVazia;
            set
            {
                if (exibirMensagemListaVazia == value)
                    return;

                exibirMensagemListaVazia = value;
                OnPropertyChanged(nameof(ExibirMensagemListaVazia));
            }
        }

        /// <summary>
        /// Starts as true, so the empty-list message can show before the first search finishes.
        /// </summary>
        private bool exibirMensagemListaVazia = true;

        /// <summary>
        /// Evaluated on every read from the current connectivity. Searches raise its notification
        /// again so the text follows the network state at that moment.
        /// </summary>
        public string MensagemListaVazia
        {
            get
            {
                if (_connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return EldavoMensagens.MensagemPadrãoProdutoNãoEncontradoSemInternet;
                }

                return EldavoMensagens.MensagemPadrãoProdutoNãoEncontrado;
            }
        }

        /// <summary>
        /// Shared by the search's stock update and the stock batch loader. PesquisarProdutos and
        /// ObterCancellationToken each cancel it and replace it, so starting either one stops stock
        /// work begun by the other. OnSleep cancels it and Destroy disposes it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Re-entrancy guard for PesquisarProdutos. While it is true, another call does not start a
        /// second query.
        /// </summary>
        private bool buscandoProdutos;

        public bool BuscandoProdutos
        {
            get => buscandoProdutos;
            set
            {
                if (buscandoProdutos == value)
                    return;

                buscandoProdutos = value;
                OnPropertyChanged(nameof(BuscandoProdutos));
            }
        }

        /// <summary>
        /// Stores the services and creates the commands. It also sets empty filter lists, empty
        /// product and selection collections, and the default ordering. The optional taskScheduler
        /// lets a caller choose where stock continuations run.
        /// </summary>
        public BuscaProdutosParaMaletaComponenteViewModel(INavigationService navigationService,
                                                          IProdutosRepositório produtosRepositório,
                                                          IMapper mapper,
                                                          IConnectivity connectivity,
                                                          IDeviceService deviceService,
                                                          IPermissions permissions,
                                                          IBarcodeScannerService barcodeScanner,
                                                          IDadosEstoqueService dadosEstoqueService,
                                                          IEventAggregator eventAggregator,
                                                          IPageDialogService pageDialogService,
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
            _cancellationTokenSource = new CancellationTokenSource();
            // QuantidadeColunasLayout is still 0 here, so this call sets it to 2.
            DefinirQuantidadeColunasGrid();



            AlterarlayoutCommand = new Command(() =>
            {
                DefinirQuantidadeColunasGrid();
            });

            _taskScheduler = taskScheduler;

            Produtos = new ObservableRangeCollection<ProdutoViewModel>();
            // Falls back to the constructing thread's synchronization context when no scheduler
            // was injected.
            _taskScheduler = taskScheduler ?? TaskScheduler.FromCurrentSynchronizationContext();
            ProdutosSelecionados = new List<ProdutoViewModel>();

            FinalizarSeleçãoDeProdutosCommand = new Command(async () =>
            {
                await FinalizarSeleçãoMultipla();
            });

            FecharBuscaCommand = new Command(async () =>
            {
                await FecharBusca();
            });

            BuscarProdutosCommand = new AsyncCommand(IniciarBusca);

            SelecionarProdutoCommand = new Command<ProdutoViewModel>(async (produto) =>
            {
                await SelecionarProduto(ProdutoSelecionado);
            });

            EscanearCódigoDeBarrasCommand = new AsyncCommand(EscanearCódigoDeBarras);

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
            // DataEntradaLinha is the sort that the ordering popup labels "Mais Recentes".
            OrdenaçãoListaDeProdutos = new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha);
            ConfigurarTiposDeOrdenação();

            // Loads the next page only when the last page has not been reached and no search is
            // running. It increments _páginaAtual first, so after page 1 the request asks for page
            // 2. The online path appends the returned page. The local path lets
            // BuscarProdutosNoBanco append, then requests stock only for products that still have
            // no DadosEstoque.
            RemainingItemsThresholdReachedCommand = new Command(async (item) =>
            {
                // Inicia o refresh sempre que o usuário chega no final e não está pesquisando
                if (!_paginafinal && !EstáPesquisando)
                {
                    _deviceService.BeginInvokeOnMainThread(() =>
                    {
                        BuscandoMaisProdutos = true;
                    });
                    _páginaAtual++;

                    var possuiInternet = _connectivity.NetworkAccess == NetworkAccess.Internet;

                    if (possuiInternet && PossuiFiltroSelecionado)
                    {
                        Produtos.AddRange(await BuscarProdutosOnlineComFiltros());
                    }
                    else
                    {
                        await BuscarProdutosNoBanco(TextoDaBusca);
                        await AtualizarEstoquesDoProduto(Produtos, _cancellationTokenSource);
                    }

                    // Raised after the append so bindings re-read Produtos.
                    RaisePropertyChanged(nameof(Produtos));

                    _deviceService.BeginInvokeOnMainThread(() =>
                    {
                        BuscandoMaisProdutos = false;
                    });
                }
            });

            _preferences = preferences;
            _userSession = userSession;
            ControladorFiltroColeção = controladorFiltroColeção;

            FiltroEstoqueCommand = new Command(async () =>
            {
                await NavegarParaPopupFiltroEstoque();
            });

            OrdenaçãoCommand = new Command(async () =>
            {
                await NavegarParaPopupOpçõesOrdenação();
            });

            FiltroStatusCommand = new Command(async () =>
            {
                await NavegarParaPopupFiltroStatus();
            });

            // Raised once at the end so the empty-list message matches the connectivity at
            // creation time.
            RaisePropertyChanged(nameof(MensagemListaVazia));
        }

        /// <summary>
        /// Builds the option list for the ordering popup. Each entry pairs a TipoOrdenaçãoEnum with
        /// the label shown to the user. The entry the user picks comes back through OnNavigatedTo,
        /// and its Chave field becomes the sort key of the online request.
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
        /// Records the popup as the last page, so returning from it runs the search again. If stock
        /// filters have already come back from this popup, the id of the selected one is passed so
        /// the popup can preselect it.
        /// </summary>
        private async Task NavegarParaPopupFiltroEstoque()
        {
            ÚltimaPáginaNavegação = nameof(PopupFiltroEstoquesPage);

            if (FiltrosEstoque.Any())
            {
                var idEstoqueSelecionado = FiltrosEstoque.FirstOrDefault(x => x.EstáSelecionado).Id;

                await _navigationService.NavigateAsync(nameof(PopupFiltroEstoquesPage), new NavigationParameters
                {
                    { "RadioButtonListEstoqueSelecionado", idEstoqueSelecionado }
                });
            }
            else
            {
                await _navigationService.NavigateAsync(nameof(PopupFiltroEstoquesPage));
            }
        }

        /// <summary>
        /// Opens the shared radio-button popup with the ordering options and marks the popup as the
        /// ordering type. TentarExtrairRetornoDoPopupDeSeleção uses that mark to recognise the
        /// result.
        /// </summary>
        private async Task NavegarParaPopupOpçõesOrdenação()
        {
            ÚltimaPáginaNavegação = nameof(PopupRadioButtonList);

            await _navigationService.NavigateAsync(nameof(PopupRadioButtonList), new NavigationParameters
                {
                    { "RadioButtonListItemsSource", _tiposDeOrdenação },
                    { "TipoPopupLista", TipoPopupLista.Ordenação }
                });
        }

        /// <summary>
        /// Same flow as the stock popup, but for status filters. The selected status id is passed
        /// when FiltrosStatus has been filled by an earlier return.
        /// </summary>
        private async Task NavegarParaPopupFiltroStatus()
        {
            ÚltimaPáginaNavegação = nameof(PopupFiltroStatusPage);

            if (FiltrosStatus.Any())
            {
                var idStatusSelecionado = FiltrosStatus.FirstOrDefault(x => x.EstáSelecionado).Id;

                await _navigationService.NavigateAsync(nameof(PopupFiltroStatusPage), new NavigationParameters
                {
                    { "RadioButtonListStatusSelecionado", idStatusSelecionado }
                });
            }
            else
            {
                await _navigationService.NavigateAsync(nameof(PopupFiltroStatusPage));
            }
        }

        /// <summary>
        /// Searches the local repository for the current page, 50 products per page. Results are
        /// kept only if TokenEstáValido agrees, which fails only when online and a login attempt
        /// does not succeed. New products are appended unless their CódigoProduto is already
        /// listed. For example, with A and B listed and a page of B and C, only C is added. An
        /// empty page marks the last page. Whitespace-only text skips the query and hides the
        /// empty-list message.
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
                        Produtos.AddRange(
                            _mapper.Map<ObservableRangeCollection<ProdutoViewModel>>(produtos.Where(x => !Produtos.Any(y => y.CódigoProduto == x.CódigoProduto)))
                        );
                    }
                    else
                    {
                        _paginafinal = true;
                        Produtos.AddRange(new ObservableRangeCollection<ProdutoViewModel>());
                    }
                }
            }
            else
            {
                ExibirMensagemListaVazia = false;
            }

            // Both notifications are raised even when the flag did not change, because the message
            // text depends on connectivity.
            RaisePropertyChanged(nameof(ExibirMensagemListaVazia));
            RaisePropertyChanged(nameof(MensagemListaVazia));

            EstáPesquisando = false;
            FezBusca = true;
        }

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
        /// Asks for camera permission first. If it is not granted, nothing happens. A null or empty
        /// barcode result leaves the search text as read and returns without searching. Otherwise
        /// the search and the follow-up stock batch load run through the main-thread dispatcher.
        /// </summary>
        private async Task EscanearCódigoDeBarras()
        {
            var status = await _permissions.RequestPermissionAsync<Plugin.Permissions.CameraPermission>();

            if (status == PermissionStatus.Granted)
            {
                TextoDaBusca = await _barcodeScanner.ReadBarcodeAsync();

                if (string.IsNullOrEmpty(TextoDaBusca))
                    return;

                _deviceService.BeginInvokeOnMainThread(async () =>
                {
                    await IniciarBusca();
                    CarregarDadosDoEstoquePendentes();
                });
            }
        }

        /// <summary>
        /// Offline, this always returns true, so local results are shown without a session check.
        /// Online with an active session, it returns true. Online without a session, it tries one
        /// login and returns whether the user is logged in afterwards.
        /// </summary>
        private async Task<bool> TokenEstáValido()
        {
            if (_connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var estáLogado = await _userSession.ObterEstáLogado();
                if (!estáLogado)
                {
                    // tenta login
                    await _userSession.TentarLogin();

                    // avalia a variavel de novo
                    var usuarioLogado = await _userSession.ObterEstáLogado();
                    if (usuarioLogado)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs a full new search. It resets the page to 1, clears the last-page flag, empties the
        /// list and notifies the UI. Then it runs PesquisarProdutos and starts batch loading stock
        /// for products still pending. The flags are set in this order so the UI shows the
        /// searching state before the list is cleared.
        /// </summary>
        private async Task IniciarBusca()
        {
            EstáPesquisando = true;
            FezBusca = false;

            _paginafinal = false;
            _páginaAtual = 1;

            Produtos.Clear();
            RaisePropertyChanged(nameof(Produtos));

            await PesquisarProdutos();

            RaisePropertyChanged(nameof(MensagemListaVazia));

            EstáPesquisando = false;
            FezBusca = true;

            CarregarDadosDoEstoquePendentes();
        }

        /// <summary>
        /// Cancels and replaces the shared token source first, so a stock update still running from
        /// an earlier search stops writing. When BuscandoProdutos is already true, the call does
        /// nothing after that cancellation. Online with search text, it replaces Produtos with the
        /// first filtered page. Otherwise it appends local results and fills their stock using the
        /// new token.
        /// </summary>
        private async Task PesquisarProdutos()
        {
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

                var possuiInternet = _connectivity.NetworkAccess == NetworkAccess.Internet;

                if (possuiInternet && PossuiFiltroSelecionado)
                {
                    // Assigning a new collection here raises the Produtos notification through the
                    // setter.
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

        private void AtualizarEstáSelecionadoDosProdutosExibidosParaMostrarQueElesJáForamSelecionados()
        {
            var produtoJáSelecionado = Produtos.Intersect(ProdutosSelecionados, new ComparadorProdutoViewModel()).ToList();

            if (produtoJáSelecionado.Any())
            {
                produtoJáSelecionado.ForEach(x => x.EstáSelecionado = true);
            }
        }

        /// <summary>
        /// Records the details page as the last page, so coming back does not repeat the search.
        /// The chosen product is passed as "ProdutoSelecionado". The selection is cleared even when
        /// the product was null.
        /// </summary>
        private async Task FinalizarSeleçãoSimples(ProdutoViewModel produto)
        {
            if (produto is not null)
            {
                ÚltimaPáginaNavegação = nameof(DetalhesProdutoMaletaPage);

                await _navigationService.NavigateAsync(nameof(DetalhesProdutoMaletaPage), new NavigationParameters
                {
                    { "ProdutoSelecionado", produto }
                });
            }

            ProdutoSelecionado = null;
        }

        /// <summary>
        /// Does nothing when no product is selected. Otherwise it maps the selection to
        /// BuscaProdutoSelecionado, applies the size read from the search text when there is one,
        /// and returns the list to the previous page under "BuscaMúltiplosProdutosSelecionados".
        /// </summary>
        private async Task FinalizarSeleçãoMultipla()
        {
            if (ProdutosSelecionados.Any())
            {
                var produtosSelecionados = _mapper.Map<List<BuscaProdutoSelecionado>>(ProdutosSelecionados);
                AdicionarTamanhoAosProdutosSeNecessário(produtosSelecionados);

                await _navigationService.GoBackAsync(new NavigationParameters
                {
                    {
                        "BuscaMúltiplosProdutosSelecionados", produtosSelecionados
                    }
                });
            }
        }

        /// <summary>
        /// Applies only when the search text is exactly ten digits. The characters at indexes 6 and
        /// 7 are parsed as an int, so "1234567890" gives 78 and "0000000050" gives 5. That same
        /// value is written to every selected product.
        /// </summary>
        private void AdicionarTamanhoAosProdutosSeNecessário(List<BuscaProdutoSelecionado> produtosSelecionados)
        {
            if (TextoDaBusca is not null && Regex.IsMatch(TextoDaBusca, _padrãoCódigo10Dígitos, RegexOptions.Compiled))
            {
                int tamanho = int.Parse(TextoDaBusca[6..8]);
                produtosSelecionados.ForEach((produto) => produto.Tamanho = tamanho);
            }
        }

        /// <summary>
        /// Flips the product's EstáSelecionado flag. Selecting adds the product and publishes
        /// AlterarSublinhadoEvent with true each time. Deselecting removes every entry with the
        /// same IdProduto and publishes false only when the list becomes empty. A null product is
        /// ignored.
        /// </summary>
        private void RealizarSeleçãoMúltipla(ProdutoViewModel produtoViewModel)
        {
            if (produtoViewModel is not null)
            {
                produtoViewModel.EstáSelecionado = !produtoViewModel.EstáSelecionado;

                if (produtoViewModel.EstáSelecionado)
                {
                    ProdutosSelecionados.Add(produtoViewModel);
                    _eventAggregator.GetEvent<AlterarSublinhadoEvent>().Publish(true);
                }
                else
                {
                    ProdutosSelecionados.RemoveAll(x => x.IdProduto == produtoViewModel.IdProduto);

                    if (!ProdutosSelecionados.Any())
                        _eventAggregator.GetEvent<AlterarSublinhadoEvent>().Publish(false);
                }

                // The list was changed in place, so these derived properties are notified by hand.
                RaisePropertyChanged(nameof(ListaProdutosSelecionadosPossuiAlgumItem));
                RaisePropertyChanged(nameof(TextoBotãoAdicionarProdutos));
            }
        }

        /// <summary>
        /// Returns to the previous page with "SeleçãoProdutoDaBuscaCancelada" set to true, so that
        /// page can tell a cancel from a completed selection.
        /// </summary>
        private async Task NavegarParaTelaAnterior()
        {
            await _navigationService.GoBackAsync(new NavigationParameters
            {
                { "SeleçãoProdutoDaBuscaCancelada", true }
            });
        }

        /// <summary>
        /// Prism's GetValue returns default(T) for a missing key, so without the parameter the
        /// screen stays in single-selection mode.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            PermitirSeleçãoMultipla = parameters.GetValue<bool>("PermitirSeleçãoMúltiplaNaBuscaDeProdutos");
        }

        /// <summary>
        /// With nothing selected, it goes back at once. Otherwise it asks for confirmation and goes
        /// back only when the user picks the Sair button, which makes DisplayAlertAsync return
        /// true.
        /// </summary>
        public async Task FecharBusca()
        {
            if (!ProdutosSelecionados.Any())
            {
                await NavegarParaTelaAnterior();
                return;
            }

            var sairDaTela = await _pageDialogService.DisplayAlertAsync(
                AppResources.DesejaRealmenteSair,
                AppResources.VoceVaiPerderOsProdutosSelecionados,
                AppResources.Sair,
                AppResources.Voltar
            );

            if (sairDaTela)
            {
                await NavegarParaTelaAnterior();
            }
        }

        /// <summary>
        /// Chooses the mode by PermitirSeleçãoMultipla. Single mode opens the details page.
        /// Multiple mode toggles the product in ProdutosSelecionados.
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
        /// Changes 2 to 1 and any other value, including the initial 0, to 2.
        /// </summary>
        private void DefinirQuantidadeColunasGrid()
        {
            var quantidadeDeColunas = QuantidadeColunasLayout == 2 ? 1 : 2;
            QuantidadeColunasLayout = quantidadeDeColunas;
            RaisePropertyChanged(nameof(QuantidadeColunasLayout));
        }

        /// <summary>
        /// Takes up to 50 ids of products whose DadosDoEstoqueAtualizados is false, in list order.
        /// With 70 pending, the first request carries the first 50. After a non-empty response, the
        /// continuation in ObterDadosDoEstoqueDosProdutos calls this method again, so further
        /// batches are requested while products remain pending.
        /// </summary>
        private void CarregarDadosDoEstoquePendentes()
        {
            var produtosId = Produtos
                .Where(x => !x.DadosDoEstoqueAtualizados)
                .Select(x => x.IdProduto)
                .Take(50).ToList();
            if (produtosId.Any() && !consultandoEstoque)
            {
                consultandoEstoque = true;
                ObterDadosDoEstoqueDosProdutos(produtosId);
                consultandoEstoque = false;
            }
        }

        private bool consultandoEstoque;

        /// <summary>
        /// Gets a fresh token, which cancels any other work tied to the shared source. It then
        /// starts the batch stock request without awaiting it. The continuation runs on
        /// _taskScheduler, matches each result to a product by IdProduto and ignores ids no longer
        /// listed. Then it notifies Produtos and asks for the next pending batch. If the token is
        /// cancelled before the request finishes, the continuation does not run.
        /// </summary>
        private void ObterDadosDoEstoqueDosProdutos(List<long> idProdutos)
        {
            var cancellationToken = ObterCancellationToken();
            _dadosEstoqueService.ObterDadosDoEstoqueEmLote(idProdutos, cancellationToken, false).ContinueWith(
                    async (resultadoConsulta) =>
                    {
                        var resposta = await resultadoConsulta;
                        if (resposta != null && resposta.Any())
                        {
                            foreach (var estoque in resposta)
                            {
                                var produto = Produtos.FirstOrDefault(x => x.IdProduto == estoque.ProdutoId);
                                if (produto != null)
                                {
                                    produto.DadosEstoque = estoque;
                                }
                            }
                            consultandoEstoque = false;
                            RaisePropertyChanged(nameof(Produtos));

                            CarregarDadosDoEstoquePendentes();
                        }
                    },
                    cancellationToken,
                    TaskContinuationOptions.None,
                    _taskScheduler);
        }

        /// <summary>
        /// Cancels whatever the current source guards and installs a new source. Each stock batch
        /// therefore supersedes the one before it.
        /// </summary>
        private CancellationToken ObterCancellationToken()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }

            _cancellationTokenSource = new CancellationTokenSource();

            return _cancellationTokenSource.Token;
        }

        /// <summary>
        /// Copies the "TextoBusca" navigation parameter into TextoDaBusca. When the key is absent,
        /// the current text is kept.
        /// </summary>
        public async Task ValidarParametroTextoBusca(INavigationParameters parameters)
        {
            if (!parameters.ContainsKey("TextoBusca"))
                return;

            var textoDaBusca = parameters.GetValue<string>("TextoBusca");

            TextoDaBusca = textoDaBusca;
        }

        /// <summary>
        /// Stores the Id of the first selected stock filter. With none selected, FirstOrDefault
        /// yields 0.
        /// </summary>
        private void PreencherFiltroDeEstoqueComIdSelecionados(ObservableRangeCollection<FiltroEstoqueViewModel> listaDeEstoqueSelecionadas)
        {
            FiltrosSelecionadosPorEstoqueDoProduto = listaDeEstoqueSelecionadas.Where(x => x.EstáSelecionado).Select(x => x.Id).FirstOrDefault();
        }
        /// <summary>
        /// Stores the Id of the first selected status filter, or 0 when none is selected.
        /// </summary>
        private void PreencherFiltroDeStatusComIdSelecionados(ObservableRangeCollection<FiltroStatusViewModel> listaDeStatusSelecionadas)
        {
            FiltrosSelecionadosPorStatusDoProduto = listaDeStatusSelecionadas.Where(x => x.EstáSelecionado).Select(x => x.Id).FirstOrDefault();
        }

        /// <summary>
        /// Acts only when the popup returned both a selected item and a popup type, and the type is
        /// Ordenação. An item that is not a FiltroOrdenacaoViewModel resets the ordering to
        /// DataEntradaLinha.
        /// </summary>
        private void TentarExtrairRetornoDoPopupDeSeleção(INavigationParameters parameters)
        {
            if (parameters is not null &&
                parameters.ContainsKey("RadioButtonListItemSelecionado") &&
                parameters != null &&
                parameters.ContainsKey("TipoPopupLista"))
            {
                if (parameters["TipoPopupLista"] is TipoPopupLista TipoPopupLista &&
                    TipoPopupLista == TipoPopupLista.Ordenação)
                {
                    OrdenaçãoListaDeProdutos = parameters["RadioButtonListItemSelecionado"] as FiltroOrdenacaoViewModel ?? new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha);
                }
            }
        }

        /// <summary>
        /// The order matters. It disables the menu gesture, applies the search text parameter,
        /// applies stock and status filters returned by their popups and applies any ordering
        /// choice. Then it clears the catalogue flag when a collection filter is set, and only
        /// after that reruns the search so the new values are used. The search is skipped when
        /// returning from the details page or BuscaProdutosPage.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);

            await ValidarParametroTextoBusca(parameters);

            // The key is "FiltrosEstoques", sent back by the stock popup. The selected id is
            // derived right after the list is replaced.
            if (parameters?.ContainsKey("FiltrosEstoques") ?? false)
            {
                FiltrosEstoque = parameters["FiltrosEstoques"] as ObservableRangeCollection<FiltroEstoqueViewModel>;
                PreencherFiltroDeEstoqueComIdSelecionados(FiltrosEstoque);
                RaisePropertyChanged(nameof(FiltrosEstoque));
            }

            if (parameters?.ContainsKey("FiltrosStatus") ?? false)
            {
                FiltrosStatus = parameters["FiltrosStatus"] as ObservableRangeCollection<FiltroStatusViewModel>;
                PreencherFiltroDeStatusComIdSelecionados(FiltrosStatus);
                RaisePropertyChanged(nameof(FiltrosStatus));
            }

            TentarExtrairRetornoDoPopupDeSeleção(parameters);

            if (ControladorFiltroColeção.PossuiFiltroSelecionado)
            {
                CatálogoEstáSelecionado = false;
            }

            if (ÚltimaPáginaNavegação is not nameof(DetalhesProdutoMaletaPage) &&
                ÚltimaPáginaNavegação is not nameof(BuscaProdutosPage))
            {
                // Running the AsyncCommand runs IniciarBusca, which resets paging before
                // searching.
                await BuscarProdutosCommand.ExecuteAsync(this);
            }
        }

        /// <summary>
        /// Builds the online request from the search text, the filter lists, the selected stock and
        /// status ids, the catalogue flag, the ordering key and both filter controllers. It asks
        /// for 50 products on the current page, with stock included. A page of fewer than 50, such
        /// as 37, marks the last page. A null or empty result also marks the last page and shows
        /// the empty-list message. An empty collection is returned instead of null.
        /// </summary>
        private async Task<ObservableRangeCollection<ProdutoViewModel>> BuscarProdutosOnlineComFiltros()
        {
            FezBusca = false;
            EstáPesquisando = true;

            RaisePropertyChanged(nameof(PossuiFiltroSelecionado));

            var filtros = new ProdutosRequestDTO(
           FiltrosSelecionadosPorCodigosProduto,
            FiltrosSelecionadosPorFamíliaDoProduto,
            FiltrosSelecionadosPorEstoqueDoProduto,
            default,
            FiltrosSelecionadosPorStatusDoProduto,
            0.00m,
            0.00m,
            FiltrosSelecionadosPorEstiloDoProduto,
            FiltrosSelecionadosPorTipoDoProduto,
            new List<int>(),
            new List<int>(),
            new List<int>(),
            new List<int>(),
            new List<int>(),
            new List<int?>(),
            controladorFiltroMaisFiltros,
            CatálogoEstáSelecionado,
            OrdenaçãoListaDeProdutos.Chave,
            ControladorFiltroColeção,
            keyWords: TextoDaBusca,
            obterEstoque: true,
            númeroPágina: _páginaAtual,
            quantidadePorPágina: 50);

            var produtos = await _produtosRepositório.ObterProdutosOnlineFiltros(filtros);

            EstáPesquisando = false;
            FezBusca = true;

            if (produtos is not null && produtos.Any())
            {
                var produtosViewModel = _mapper.Map<ObservableRangeCollection<ProdutoViewModel>>(produtos);

                if (produtosViewModel.Count() < 50)
                {
                    _paginafinal = true;
                }

                ExibirMensagemListaVazia = false;
                return produtosViewModel;
            }

            _paginafinal = true;

            ExibirMensagemListaVazia = true;

            return new ObservableRangeCollection<ProdutoViewModel>();
        }

        /// <summary>
        /// Requests stock only for products whose DadosEstoque is still null. With 60 products of
        /// which 10 already have stock, the request carries 50 ids. The token source is taken
        /// instead of its token so cancellation can be checked after the await. Nothing is written
        /// once a new search or stock batch has cancelled it, and the loop stops at the first
        /// cancellation it sees.
        /// </summary>
        private async Task AtualizarEstoquesDoProduto(IEnumerable<ProdutoViewModel> produtos, CancellationTokenSource cancellationToken)
        {
            var resultado = await _dadosEstoqueService.ObterDadosDoEstoqueEmLote(produtos.Where(x => x.DadosEstoque == null).Select(x => x.IdProduto).ToList(), cancellationToken.Token, false);
            if (resultado != null && resultado.Any() && !cancellationToken.IsCancellationRequested)
            {
                foreach (var estoque in resultado)
                {
                    var produto = produtos.FirstOrDefault(x => x.IdProduto == estoque.ProdutoId);
                    if (produto != null)
                    {
                        produto.DadosEstoque = estoque;
                    }
                    if (cancellationToken.IsCancellationRequested)
                        return;
                }
            }
        }

        /// <summary>
        /// Turns the menu gesture back on, undoing the change made in OnNavigatedTo.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }

        /// <summary>
        /// Disposes only the source currently held. Sources replaced earlier were cancelled but are
        /// not disposed here.
        /// </summary>
        public void Destroy()
        {
            _cancellationTokenSource?.Dispose();
        }

        /// <summary>
        /// Restarts stock batch loading for products still pending, picking up after the
        /// cancellation done in OnSleep.
        /// </summary>
        public void OnResume()
        {
            CarregarDadosDoEstoquePendentes();
        }

        /// <summary>
        /// Cancels any in-flight stock batch or search stock update while the app is in the
        /// background.
        /// </summary>
        public void OnSleep()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }
    }
}

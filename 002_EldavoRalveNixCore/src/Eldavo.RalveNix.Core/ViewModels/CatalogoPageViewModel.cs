/*
 * A product catalog screen's view model that keeps a paged list of products, a large set of filter
 * selections and the commands the page binds to. Products come from one of two sources. With
 * internet access and at least one filter active, they come from an online filtered query.
 * Otherwise they come from the local repository, with stock data fetched afterwards in a batch
 * that a shared CancellationTokenSource can abort. Popups opened by the commands send their
 * choices back through navigation parameters, and OnNavigatedTo maps them into the filter fields
 * before reloading page one. Scrolling near the end loads and appends the next page, with
 * BuscandoProdutos guarding against overlapping loads. On resume the app starts the scheduled sync
 * jobs and refreshes missing stock; on sleep the stock lookup is cancelled.
 */
using AutoMapper;
using MvvmHelpers;
using Prism.AppModel;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Quartz;
using Quartz.Impl.Matchers;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Controles.Accordion;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Services.Sincronizacao;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Eldavo.RalveNix.Core.ViewModels
{
    /// <summary>
    /// Implements INavigatedAware so that popup results arrive in OnNavigatedTo, and
    /// IApplicationLifecycleAware so that OnResume and OnSleep can restart or cancel background
    /// stock and sync work.
    /// </summary>
    public class CatalogoPageViewModel : BindableBase, INavigatedAware, IApplicationLifecycleAware
    {
        /// <summary>
        /// Injected services, all assigned once in the constructor. The repositories, the device
        /// service, connectivity and the scheduler are the ones the loading and sync paths below
        /// actually call.
        /// </summary>
        private readonly IConsultoraAPIService _consultoraAPIService;
        private readonly IDeviceService _deviceService;
        private readonly INavigationService _navigationService;
        private readonly ISincronizadorDeProdutos _sincronizadorDeProdutos;
        private readonly ISincronizadorCoresLetrasSantos _sincronizadorCoresLetrasSantos;
        private readonly ISincronizadorDeFamílias _sincronizadorDeFamílias;
        private readonly IProdutosRepositório _produtosRepositório;
        private readonly IMapper _mapper;
        private readonly IEventAggregator _eventAggregator;
        private readonly IScheduler _scheduler;
        private readonly IApplicationStore _applicationStore;
        private readonly InformaçõesSincronizaçõesPendentesService _informaçõesSincronizaçõesPendentesService;
        private readonly IConnectivity _connectivity;
        private readonly IDadosEstoqueService _dadosEstoqueSevice;
        private readonly IPreferences _preferences;
        private readonly IPageDialogService _pageDialogService;
        private readonly IUserSession _userSession;
        private readonly ICarrinhoCompraRepositório _carrinhoRepositório;
        private readonly TaskScheduler _taskScheduler;
        private readonly IColeçõesRepositório _coleçõesRepositório;

        /// <summary>
        /// Current product list shown by the page. Replacing the whole collection raises
        /// ListaVazia, because that value is computed from Produtos.Count. Appending through
        /// AddRange does not go through this setter, so AtualizarListaDeProdutos raises ListaVazia
        /// itself.
        /// </summary>
        private MvvmHelpers.ObservableRangeCollection<ProdutoViewModel> _produtos;
        public MvvmHelpers.ObservableRangeCollection<ProdutoViewModel> Produtos
        {
            get => _produtos;
            set
            {
                if (Equals(_produtos, value))
                    return;

                _produtos = value;

                RaisePropertyChanged(nameof(ListaVazia));
                RaisePropertyChanged(nameof(Produtos));
            }
        }

        /// <summary>
        /// Category chips built by ConfigurarFiltrosPorTipoDeProduto. Their FiltroSelecionado flags
        /// are toggled by FiltrosCategoria and reset by AdicionarFiltrosTipoProduto.
        /// </summary>
        private ObservableCollection<FiltroTipoProdutoViewModel> _filtrosTipoProduto;
        public ObservableCollection<FiltroTipoProdutoViewModel> FiltrosTipoProduto
        {
            get => _filtrosTipoProduto;
            set
            {
                if (Equals(_filtrosTipoProduto, value))
                    return;

                _filtrosTipoProduto = value;

                RaisePropertyChanged(nameof(FiltrosTipoProduto));
            }
        }

        /// <summary>
        /// Accordion groups for the "all filters" panel. OnNavigatedTo rebuilds them from the
        /// cached collections on every visit. FiltrosCategoria writes chip selections into them as
        /// Valor "True" or null, and the Preencher methods read those values back.
        /// </summary>
        private ObservableCollection<ItemAccordionControle> _filtrosTodos;
        public ObservableCollection<ItemAccordionControle> FiltrosTodos
        {
            get => _filtrosTodos;
            set
            {
                if (Equals(_filtrosTodos, value))
                    return;

                _filtrosTodos = value;

                RaisePropertyChanged(nameof(FiltrosTodos));
            }
        }

        /// <summary>
        /// Family options returned by the family popup. While it holds any item, tapping the family
        /// filter clears it instead of opening the popup again.
        /// </summary>
        private ObservableRangeCollection<FiltroFamíliaViewModel> _filtrosFamília;
        public ObservableRangeCollection<FiltroFamíliaViewModel> FiltrosFamília
        {
            get => _filtrosFamília;
            set
            {
                if (Equals(_filtrosFamília, value))
                    return;

                _filtrosFamília = value;

                RaisePropertyChanged(nameof(FiltrosFamília));
            }
        }

        /// <summary>
        /// Stock options returned by the stock popup. Only the first selected entry becomes
        /// FiltrosSelecionadosPorEstoqueDoProduto.
        /// </summary>
        private ObservableRangeCollection<FiltroEstoqueViewModel> _filtrosEstoque;
        public ObservableRangeCollection<FiltroEstoqueViewModel> FiltrosEstoque
        {
            get => _filtrosEstoque;
            set
            {
                if (Equals(_filtrosEstoque, value))
                    return;

                _filtrosEstoque = value;

                RaisePropertyChanged(nameof(FiltrosEstoque));
            }
        }

        /// <summary>
        /// Status options returned by the status popup. They are treated as single-select in the
        /// same way as the stock options.
        /// </summary>
        private ObservableRangeCollection<FiltroStatusViewModel> _filtrosStatus;
        public ObservableRangeCollection<FiltroStatusViewModel> FiltrosStatus
        {
            get => _filtrosStatus;
            set
            {
                if (Equals(_filtrosStatus, value))
                    return;

                _filtrosStatus = value;

                RaisePropertyChanged(nameof(FiltrosStatus));
            }
        }

        /// <summary>
        /// Selected family ids. Like every List-typed filter below, the setter compares by
        /// reference, so Add, AddRange or Clear on the same list raises nothing. That is why the
        /// methods that mutate these lists in place raise the notifications by hand afterwards.
        /// </summary>
        private List<int> _filtrosSelecionadosPorFamíliaDoProduto;
        public List<int> FiltrosSelecionadosPorFamíliaDoProduto
        {
            get => _filtrosSelecionadosPorFamíliaDoProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorFamíliaDoProduto, value))
                    return;

                _filtrosSelecionadosPorFamíliaDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorFamíliaDoProduto));
            }
        }

        /// <summary>
        /// Selected colour ids. OnNavigatedTo also puts the ids from the "Letra" and "Santo" roots
        /// into this list.
        /// </summary>
        private List<int> _filtrosSelecionadosPorCorDoProduto;
        public List<int> FiltrosSelecionadosPorCorDoProduto
        {
            get => _filtrosSelecionadosPorCorDoProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorCorDoProduto, value))
                    return;

                _filtrosSelecionadosPorCorDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorCorDoProduto));
            }
        }

        /// <summary>
        /// Category ids. They are sent only to the online query and are reset by
        /// LimparTodosFiltros.
        /// </summary>
        private List<int> _filtrosSelecionadosPorCategoriaDoProduto;
        public List<int> FiltrosSelecionadosPorCategoriaDoProduto
        {
            get => _filtrosSelecionadosPorCategoriaDoProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorCategoriaDoProduto, value))
                    return;

                _filtrosSelecionadosPorCategoriaDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorCategoriaDoProduto));
            }
        }

        /// <summary>
        /// Theme ids taken from the "Tema" root of the all-filters popup.
        /// </summary>
        private List<int> _filtrosSelecionadosPorTemasDoProduto;
        public List<int> FiltrosSelecionadosPorTemasDoProduto
        {
            get => _filtrosSelecionadosPorTemasDoProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorTemasDoProduto, value))
                    return;

                _filtrosSelecionadosPorTemasDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorTemasDoProduto));
            }
        }

        /// <summary>
        /// Accessory ids taken from the "Acessorio" root of the all-filters popup.
        /// </summary>
        private List<int> _filtrosSelecionadosPorAcessoriosDoProduto;
        public List<int> FiltrosSelecionadosPorAcessoriosDoProduto
        {
            get => _filtrosSelecionadosPorAcessoriosDoProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorAcessoriosDoProduto, value))
                    return;

                _filtrosSelecionadosPorAcessoriosDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorAcessoriosDoProduto));
            }
        }

        /// <summary>
        /// Gender ids from the unaccented "Genero" root. Items with the accented root "Gênero" go
        /// to the family list instead.
        /// </summary>
        private List<int> _filtrosSelecionadosPorGeneroDoProduto;
        public List<int> FiltrosSelecionadosPorGeneroDoProduto
        {
            get => _filtrosSelecionadosPorGeneroDoProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorGeneroDoProduto, value))
                    return;

                _filtrosSelecionadosPorGeneroDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorGeneroDoProduto));
            }
        }

        /// <summary>
        /// Flat list of every accordion entry currently marked as selected. It is filled by the
        /// three Preencher methods, read by OnNavigatedTo and passed to the all-filters popup. It
        /// does not feed PossuiFiltroSelecionado.
        /// </summary>
        private List<FiltroTodosViewModel> _filtrosSelecionadosPorFiltroTodos;
        public List<FiltroTodosViewModel> FiltrosSelecionadosPorFiltroTodos
        {
            get => _filtrosSelecionadosPorFiltroTodos;
            set
            {
                if (Equals(_filtrosSelecionadosPorFiltroTodos, value))
                    return;

                _filtrosSelecionadosPorFiltroTodos = value;

                RaisePropertyChanged(nameof(FiltrosSelecionadosPorFiltroTodos));
            }
        }

        /// <summary>
        /// Single stock-origin id. 0 means no stock filter; any value above 0 counts as an active
        /// filter.
        /// </summary>
        private int _filtrosSelecionadosPorEstoqueDoProduto;
        public int FiltrosSelecionadosPorEstoqueDoProduto
        {
            get => _filtrosSelecionadosPorEstoqueDoProduto;
            set
            {
                if (_filtrosSelecionadosPorEstoqueDoProduto == value)
                    return;

                _filtrosSelecionadosPorEstoqueDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorEstoqueDoProduto));
            }
        }

        /// <summary>
        /// Single status id. 0 means no status filter, following the same rule as the stock filter.
        /// </summary>
        private int _filtrosSelecionadosPorStatusDoProduto;
        public int FiltrosSelecionadosPorStatusDoProduto
        {
            get => _filtrosSelecionadosPorStatusDoProduto;
            set
            {
                if (_filtrosSelecionadosPorStatusDoProduto == value)
                    return;

                _filtrosSelecionadosPorStatusDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorStatusDoProduto));
            }
        }

        /// <summary>
        /// Lower price bound. 0 means unset, so a real bound of 0 cannot be told apart from no
        /// bound.
        /// </summary>
        private decimal _filtrosSelecionadosPorPrecoInicialDoProduto;
        public decimal FiltrosSelecionadosPorPrecoInicialDoProduto
        {
            get => _filtrosSelecionadosPorPrecoInicialDoProduto;
            set
            {
                if (_filtrosSelecionadosPorPrecoInicialDoProduto == value)
                    return;

                _filtrosSelecionadosPorPrecoInicialDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorPrecoInicialDoProduto));
            }
        }

        /// <summary>
        /// Upper price bound, where 0 again means unset. Either bound above 0 makes
        /// PossuiFiltroSelecionado true.
        /// </summary>
        private decimal _filtrosSelecionadosPorPrecoFinalDoProduto;
        public decimal FiltrosSelecionadosPorPrecoFinalDoProduto
        {
            get => _filtrosSelecionadosPorPrecoFinalDoProduto;
            set
            {
                if (_filtrosSelecionadosPorPrecoFinalDoProduto == value)
                    return;

                _filtrosSelecionadosPorPrecoFinalDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorPrecoFinalDoProduto));
            }
        }

        /// <summary>
        /// Age-range filter with three states. null means no filter, while false and true are
        /// passed to the online request as its infantil argument.
        /// </summary>
        private bool? _filtrosSelecionadosPorFaixaEtariaDoProduto;
        public bool? FiltrosSelecionadosPorFaixaEtariaDoProduto
        {
            get => _filtrosSelecionadosPorFaixaEtariaDoProduto;
            set
            {
                if (_filtrosSelecionadosPorFaixaEtariaDoProduto == value)
                    return;

                _filtrosSelecionadosPorFaixaEtariaDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorFaixaEtariaDoProduto));
            }
        }

        /// <summary>
        /// Product codes taken from a selected promotion. PossuiFiltroSelecionado calls Any() on
        /// this list without a null check, so it must always hold a list. The constructor and
        /// LimparTodosFiltros both assign fresh empty lists.
        /// </summary>
        private List<int> _filtrosSelecionadosPorCodigosProduto;
        public List<int> FiltrosSelecionadosPorCodigosProduto
        {
            get => _filtrosSelecionadosPorCodigosProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorCodigosProduto, value))
                    return;

                _filtrosSelecionadosPorCodigosProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorCodigosProduto));
            }
        }

        /// <summary>
        /// Product type codes. FiltrosCategoria rebuilds this list from the selected chips, which
        /// have no style codes.
        /// </summary>
        private List<int> _filtrosSelecionadosPorTipoDoProduto;
        public List<int> FiltrosSelecionadosPorTipoDoProduto
        {
            get => _filtrosSelecionadosPorTipoDoProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorTipoDoProduto, value))
                    return;

                _filtrosSelecionadosPorTipoDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorTipoDoProduto));
            }
        }

        /// <summary>
        /// Nullable style codes. They come from the chips that carry style codes and from "Estilo"
        /// items in the all-filters popup.
        /// </summary>
        private List<int?> _filtrosSelecionadosPorEstiloDoProduto;
        public List<int?> FiltrosSelecionadosPorEstiloDoProduto
        {
            get => _filtrosSelecionadosPorEstiloDoProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorEstiloDoProduto, value))
                    return;

                _filtrosSelecionadosPorEstiloDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorEstiloDoProduto));
            }
        }

        /// <summary>
        /// Sizes parsed from the comma-separated value of a "Tamanho" filter item.
        /// </summary>
        private List<int?> _filtrosSelecionadosPorTamanhosDoProduto;
        public List<int?> FiltrosSelecionadosPorTamanhosDoProduto
        {
            get => _filtrosSelecionadosPorTamanhosDoProduto;
            set
            {
                if (Equals(_filtrosSelecionadosPorTamanhosDoProduto, value))
                    return;

                _filtrosSelecionadosPorTamanhosDoProduto = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(FiltrosSelecionadosPorTamanhosDoProduto));
            }
        }

        /// <summary>
        /// Active sort order. Its Chave is sent to both the local query and the online query. The
        /// popup result replaces it, and a missing or wrong-typed result falls back to
        /// DataEntradaLinha.
        /// </summary>
        private FiltroOrdenacaoViewModel _ordenaçãoListaDeProdutos;
        public FiltroOrdenacaoViewModel OrdenaçãoListaDeProdutos
        {
            get => _ordenaçãoListaDeProdutos;
            set
            {
                if (Equals(_ordenaçãoListaDeProdutos, value))
                    return;

                _ordenaçãoListaDeProdutos = value;

                RaisePropertyChanged(nameof(OrdenaçãoListaDeProdutos));
            }
        }

        /// <summary>
        /// One-based page number shared by both query paths. RefazerBuscaDaPáginaInicial resets it
        /// to 1, and AtualizarListaDeProdutos increments it before each additional load.
        /// </summary>
        private int _páginaAtual = 1;

        /// <summary>
        /// Loading indicator for the view. Both load paths set it only through
        /// BeginInvokeOnMainThread, so the binding updates on the UI thread.
        /// </summary>
        private bool _buscandoMaisProdutos;
        public bool BuscandoMaisProdutos
        {
            get => _buscandoMaisProdutos;
            set
            {
                if (_buscandoMaisProdutos == value)
                    return;

                _buscandoMaisProdutos = value;

                RaisePropertyChanged(nameof(BuscandoMaisProdutos));
            }
        }

        /// <summary>
        /// Re-entrancy guard for loads. While it is true, both the scroll-threshold command and
        /// RefazerBuscaDaPáginaInicial skip fetching. It is set on the calling thread so the check
        /// and the set happen together.
        /// </summary>
        private bool _buscandoProdutos;
        public bool BuscandoProdutos
        {
            get => _buscandoProdutos;
            set
            {
                if (_buscandoProdutos == value)
                    return;

                _buscandoProdutos = value;

                RaisePropertyChanged(nameof(BuscandoProdutos));
            }
        }

        public bool ListaVazia => Produtos.Count == 0;

        /// <summary>
        /// Grid column count. It starts at 0, and the constructor's first call to
        /// DefinirQuantidadeColunasGrid turns it into 2.
        /// </summary>
        private int _quantidadeColunasLayout;
        public int QuantidadeColunasLayout
        {
            get => _quantidadeColunasLayout;
            set
            {
                if (_quantidadeColunasLayout == value)
                    return;

                _quantidadeColunasLayout = value;

                RaisePropertyChanged(nameof(QuantidadeColunasLayout));
            }
        }

        /// <summary>
        /// Progress numerator. Changing it raises ValorProgressBar because the ratio depends on it.
        /// </summary>
        private int _itemAtual;
        public int ItemAtual
        {
            get => _itemAtual;
            set
            {
                if (_itemAtual == value)
                    return;

                _itemAtual = value;

                RaisePropertyChanged(nameof(ValorProgressBar));
                RaisePropertyChanged(nameof(ItemAtual));
            }
        }

        /// <summary>
        /// Progress denominator. Changing it also raises ValorProgressBar.
        /// </summary>
        private int _totalItens;
        public int TotalItens
        {
            get => _totalItens;
            set
            {
                if (_totalItens == value)
                    return;

                _totalItens = value;

                RaisePropertyChanged(nameof(ValorProgressBar));
                RaisePropertyChanged(nameof(TotalItens));
            }
        }

        private bool _fazendoDownload;
        public bool FazendoDownload
        {
            get => _fazendoDownload;
            set
            {
                if (_fazendoDownload == value)
                    return;

                _fazendoDownload = value;

                RaisePropertyChanged(nameof(FazendoDownload));
            }
        }

        private bool _downloadPausado;
        public bool DownloadPausado
        {
            get => _downloadPausado;
            set
            {
                if (_downloadPausado == value)
                    return;

                _downloadPausado = value;

                RaisePropertyChanged(nameof(DownloadPausado));
            }
        }

        private string _mensagemErroDownload;
        public string MensagemErroDownload
        {
            get => _mensagemErroDownload;
            set
            {
                if (string.Equals(_mensagemErroDownload, value, StringComparison.Ordinal))
                    return;

                _mensagemErroDownload = value;

                RaisePropertyChanged(nameof(MensagemErroDownload));
            }
        }

        /// <summary>
        /// Fraction between ItemAtual and TotalItens. The guard returns 0 when there are no items
        /// instead of dividing by zero. For example, 30 of 120 gives 0.25.
        /// </summary>
        public double ValorProgressBar
        {
            get
            {
                if (TotalItens <= 0)
                    return 0;

                return (double)ItemAtual / TotalItens;
            }
        }

        /// <summary>
        /// Product chosen in the list. NavegarParaDetalhes sets it back to null, so that picking
        /// the same product again counts as a change and gets past the equality check in the
        /// setter.
        /// </summary>
        private ProdutoViewModel _produtoSelecionado;
        public ProdutoViewModel ProdutoSelecionado
        {
            get => _produtoSelecionado;
            set
            {
                if (Equals(_produtoSelecionado, value))
                    return;

                _produtoSelecionado = value;

                RaisePropertyChanged(nameof(ProdutoSelecionado));
            }
        }

        /// <summary>
        /// Restricts results to catalog products. Changing it raises PossuiFiltroSelecionado
        /// because it counts as a filter. It is kept exclusive with a collection selection: turning
        /// it on clears the collection controller, and a selected collection turns it off in
        /// OnNavigatedTo.
        /// </summary>
        private bool _catálogoEstáSelecionado;
        public bool CatálogoEstáSelecionado
        {
            get => _catálogoEstáSelecionado;
            set
            {
                if (_catálogoEstáSelecionado == value)
                    return;

                _catálogoEstáSelecionado = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(CatálogoEstáSelecionado));
            }
        }

        /// <summary>
        /// Name of the page this view model last navigated to, recorded just before each
        /// NavigateAsync. OnNavigatedTo reads it on return. It skips the reload after the details
        /// or search pages, and it checks for pending syncs only while the value is still null or
        /// empty, which is the first arrival.
        /// </summary>
        private string _últimaPáginaNavegação;
        public string ÚltimaPáginaNavegação
        {
            get => _últimaPáginaNavegação;
            set
            {
                if (string.Equals(_últimaPáginaNavegação, value, StringComparison.Ordinal))
                    return;

                _últimaPáginaNavegação = value;

                RaisePropertyChanged(nameof(ÚltimaPáginaNavegação));
            }
        }

        /// <summary>
        /// The commands below are assigned once in the constructor. Each one delegates to a private
        /// method further down, and none of them runs until the view invokes it.
        /// </summary>
        private ICommand _alterarlayoutCommand;
        public ICommand AlterarlayoutCommand
        {
            get => _alterarlayoutCommand;
            set
            {
                if (Equals(_alterarlayoutCommand, value))
                    return;

                _alterarlayoutCommand = value;

                RaisePropertyChanged(nameof(AlterarlayoutCommand));
            }
        }

        private ICommand _remainingItemsThresholdReachedCommand;
        public ICommand RemainingItemsThresholdReachedCommand
        {
            get => _remainingItemsThresholdReachedCommand;
            set
            {
                if (Equals(_remainingItemsThresholdReachedCommand, value))
                    return;

                _remainingItemsThresholdReachedCommand = value;

                RaisePropertyChanged(nameof(RemainingItemsThresholdReachedCommand));
            }
        }

        private ICommand _filtroFamíliaCommand;
        public ICommand FiltroFamíliaCommand
        {
            get => _filtroFamíliaCommand;
            set
            {
                if (Equals(_filtroFamíliaCommand, value))
                    return;

                _filtroFamíliaCommand = value;

                RaisePropertyChanged(nameof(FiltroFamíliaCommand));
            }
        }

        private ICommand _filtroEstoqueCommand;
        public ICommand FiltroEstoqueCommand
        {
            get => _filtroEstoqueCommand;
            set
            {
                if (Equals(_filtroEstoqueCommand, value))
                    return;

                _filtroEstoqueCommand = value;

                RaisePropertyChanged(nameof(FiltroEstoqueCommand));
            }
        }

        private ICommand _filtroStatusCommand;
        public ICommand FiltroStatusCommand
        {
            get => _filtroStatusCommand;
            set
            {
                if (Equals(_filtroStatusCommand, value))
                    return;

                _filtroStatusCommand = value;

                RaisePropertyChanged(nameof(FiltroStatusCommand));
            }
        }

        private ICommand _carrinhoComprasCommand;
        public ICommand CarrinhoComprasCommand
        {
            get => _carrinhoComprasCommand;
            set
            {
                if (Equals(_carrinhoComprasCommand, value))
                    return;

                _carrinhoComprasCommand = value;

                RaisePropertyChanged(nameof(CarrinhoComprasCommand));
            }
        }

        private ICommand _mensagensCommand;
        public ICommand MensagensCommand
        {
            get => _mensagensCommand;
            set
            {
                if (Equals(_mensagensCommand, value))
                    return;

                _mensagensCommand = value;

                RaisePropertyChanged(nameof(MensagensCommand));
            }
        }

        private ICommand _buscarProdutosCommand;
        public ICommand BuscarProdutosCommand
        {
            get => _buscarProdutosCommand;
            set
            {
                if (Equals(_buscarProdutosCommand, value))
                    return;

                _buscarProdutosCommand = value;
                RaisePropertyChanged(nameof(BuscarProdutosCommand));
            }
        }

        private ICommand _ordenaçãoCommand;
        public ICommand OrdenaçãoCommand
        {
            get => _ordenaçãoCommand;
            set
            {
                if (Equals(_ordenaçãoCommand, value))
                    return;

                _ordenaçãoCommand = value;

                RaisePropertyChanged(nameof(OrdenaçãoCommand));
            }
        }

        /// <summary>
        /// The command argument is ignored; navigation reads ProdutoSelecionado instead.
        /// </summary>
        private Command<ProdutoViewModel> _selecionarProdutoCommand;
        public Command<ProdutoViewModel> SelecionarProdutoCommand
        {
            get => _selecionarProdutoCommand;
            set
            {
                if (Equals(_selecionarProdutoCommand, value))
                    return;

                _selecionarProdutoCommand = value;

                RaisePropertyChanged(nameof(SelecionarProdutoCommand));
            }
        }
        
        private Command<TipoProdutoEnum> _filtroTipoProdutoSelecionadoCommand;
        public Command<TipoProdutoEnum> FiltroTipoProdutoSelecionadoCommand
        {
            get => _filtroTipoProdutoSelecionadoCommand;
            set
            {
                if (Equals(_filtroTipoProdutoSelecionadoCommand, value))
                    return;

                _filtroTipoProdutoSelecionadoCommand = value;

                RaisePropertyChanged(nameof(FiltroTipoProdutoSelecionadoCommand));
            }
        }

        private Command _selecionarCatálogoCommand;
        public Command SelecionarCatálogoCommand
        {
            get => _selecionarCatálogoCommand;
            set
            {
                if (Equals(_selecionarCatálogoCommand, value))
                    return;

                _selecionarCatálogoCommand = value;

                RaisePropertyChanged(nameof(SelecionarCatálogoCommand));
            }
        }

        private Command _selecionarColeçãoCommand;
        public Command SelecionarColeçãoCommand
        {
            get => _selecionarColeçãoCommand;
            set
            {
                if (Equals(_selecionarColeçãoCommand, value))
                    return;

                _selecionarColeçãoCommand = value;

                RaisePropertyChanged(nameof(SelecionarColeçãoCommand));
            }
        }

        private Command _selecionarFiltroTodosCommand;
        public Command SelecionarFiltroTodosCommand
        {
            get => _selecionarFiltroTodosCommand;
            set
            {
                if (Equals(_selecionarFiltroTodosCommand, value))
                    return;

                _selecionarFiltroTodosCommand = value;

                RaisePropertyChanged(nameof(SelecionarFiltroTodosCommand));
            }
        }

        private Command _selecionarMaisFiltrosCommand;
        public Command SelecionarMaisFiltrosCommand
        {
            get => _selecionarMaisFiltrosCommand;
            set
            {
                if (Equals(_selecionarMaisFiltrosCommand, value))
                    return;

                _selecionarMaisFiltrosCommand = value;

                RaisePropertyChanged(nameof(SelecionarMaisFiltrosCommand));
            }
        }

        private Command _fecharAlertaRegistrosPendentesCommand;
        public Command FecharAlertaRegistrosPendentesCommand
        {
            get => _fecharAlertaRegistrosPendentesCommand;
            set
            {
                if (Equals(_fecharAlertaRegistrosPendentesCommand, value))
                    return;

                _fecharAlertaRegistrosPendentesCommand = value;

                RaisePropertyChanged(nameof(FecharAlertaRegistrosPendentesCommand));
            }
        }

        /// <summary>
        /// Sort options handed to the radio-button popup. They are built once by
        /// ConfigurarTiposDeOrdenação.
        /// </summary>
        private IEnumerable<IRadioButtonItem> _tiposDeOrdenação;

        /// <summary>
        /// Token source shared by the stock lookups. RefazerBuscaDaPáginaInicial and OnSleep cancel
        /// it. A fresh search or a resume replaces it, and each stock update receives the instance
        /// current at its start.
        /// </summary>
        public CancellationTokenSource cancellationTokenEstoque;

        /// <summary>
        /// Collections loaded from the repository on the first OnNavigatedTo and reused afterwards
        /// to rebuild the accordion.
        /// </summary>
        private IEnumerable<Coleção> coleçoes;

        /// <summary>
        /// Collection selection state kept by the controller. Its setter raises
        /// PossuiFiltroSelecionado because the controller's own selection feeds that value.
        /// </summary>
        private IControladorFiltroColeção _controladorFiltroColeção;
        public IControladorFiltroColeção ControladorFiltroColeção
        {
            get => _controladorFiltroColeção;
            set
            {
                if (Equals(_controladorFiltroColeção, value))
                    return;

                _controladorFiltroColeção = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(ControladorFiltroColeção));
            }
        }

        private IControladorFiltroTodos _controladorFiltroTodos;
        public IControladorFiltroTodos ControladorFiltroTodos
        {
            get => _controladorFiltroTodos;
            set
            {
                if (Equals(_controladorFiltroTodos, value))
                    return;

                _controladorFiltroTodos = value;

                RaisePropertyChanged(nameof(ControladorFiltroTodos));
            }
        }

        /// <summary>
        /// Extra-filters controller. Its setter also raises PossuiFiltroSelecionado, since
        /// FiltrosSelecionados from it are sent to both queries.
        /// </summary>
        private IControladorFiltroMaisFiltros _controladorFiltroMaisFiltros;
        public IControladorFiltroMaisFiltros ControladorFiltroMaisFiltros
        {
            get => _controladorFiltroMaisFiltros;
            set
            {
                if (Equals(_controladorFiltroMaisFiltros, value))
                    return;

                _controladorFiltroMaisFiltros = value;

                RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
                RaisePropertyChanged(nameof(ControladorFiltroMaisFiltros));
            }
        }

        /// <summary>
        /// Decides between the online and the local query. It is true as soon as any single filter
        /// is active. For example, a final price of 50 with everything else empty gives true. Sort
        /// order and the all-filters list are not part of it, so sorting alone keeps the local
        /// database path.
        /// </summary>
        public bool PossuiFiltroSelecionado =>
            FiltrosSelecionadosPorEstiloDoProduto?.Any() == true ||
            FiltrosSelecionadosPorFamíliaDoProduto?.Any() == true ||
            FiltrosSelecionadosPorEstoqueDoProduto > 0 ||
            FiltrosSelecionadosPorStatusDoProduto > 0 ||
            FiltrosSelecionadosPorPrecoInicialDoProduto > 0 ||
            FiltrosSelecionadosPorPrecoFinalDoProduto > 0 ||
            FiltrosSelecionadosPorFaixaEtariaDoProduto != null ||
            FiltrosSelecionadosPorTipoDoProduto?.Any() == true ||
            FiltrosSelecionadosPorCorDoProduto?.Any() == true ||
            FiltrosSelecionadosPorCategoriaDoProduto?.Any() == true ||
            FiltrosSelecionadosPorTemasDoProduto?.Any() == true ||
            FiltrosSelecionadosPorAcessoriosDoProduto?.Any() == true ||
            FiltrosSelecionadosPorGeneroDoProduto?.Any() == true ||
            FiltrosSelecionadosPorTamanhosDoProduto?.Any() == true ||
            CatálogoEstáSelecionado ||
            ControladorFiltroColeção?.PossuiFiltroSelecionado == true ||
            ControladorFiltroMaisFiltros?.PossuiFiltroSelecionado == true ||
            FiltrosSelecionadosPorCodigosProduto.Any();

        /// <summary>
        /// Banner for records waiting to sync. It is set only on the first arrival while online and
        /// is hidden by FecharAlertaRegistrosPendentesCommand.
        /// </summary>
        private bool _deveExibirAlertaDeRegistrosPendentes;
        public bool DeveExibirAlertaDeRegistrosPendentes
        {
            get => _deveExibirAlertaDeRegistrosPendentes;
            set
            {
                if (_deveExibirAlertaDeRegistrosPendentes == value)
                    return;

                _deveExibirAlertaDeRegistrosPendentes = value;

                RaisePropertyChanged(nameof(DeveExibirAlertaDeRegistrosPendentes));
            }
        }

        /// <summary>
        /// Shows the cart icon when the cart repository returns at least one item.
        /// </summary>
        private bool _carrinhoÉVisivel;
        public bool CarrinhoÉVisivel
        {
            get => _carrinhoÉVisivel;
            set
            {
                if (_carrinhoÉVisivel == value)
                    return;

                _carrinhoÉVisivel = value;

                RaisePropertyChanged(nameof(CarrinhoÉVisivel));
            }
        }

        /// <summary>
        /// Shows the messages icon when there is at least one unread message.
        /// </summary>
        private bool _iconeMensagensÉVisivel;
        public bool IconeMensagensÉVisivel
        {
            get => _iconeMensagensÉVisivel;
            set
            {
                if (_iconeMensagensÉVisivel == value)
                    return;

                _iconeMensagensÉVisivel = value;

                RaisePropertyChanged(nameof(IconeMensagensÉVisivel));
            }
        }

        /// <summary>
        /// Wires the services and the three filter controllers. It then initialises every filter
        /// list to an empty list, so the in-place Add and AddRange calls elsewhere never meet null,
        /// and builds the commands, the category chips and the sort options.
        /// </summary>
        public CatalogoPageViewModel(
            IDeviceService deviceService,
            INavigationService navigationService,
            ISincronizadorDeProdutos sincronizadorDeProdutos,
            IProdutosRepositório produtosRepositório,
            IMapper mapper,
            IEventAggregator eventAggregator,
            ISincronizadorCoresLetrasSantos sincronizadorCoresLetrasSantos,
            ISincronizadorDeFamílias sincronizadorDeFamílias,
            IControladorFiltroColeção controladorFiltroColeção,
            IControladorFiltroTodos controladorFiltroTodos,
            IControladorFiltroMaisFiltros controladorFiltroMaisFiltros,
            IScheduler scheduler,
            IApplicationStore applicationStore,
            InformaçõesSincronizaçõesPendentesService informaçõesSincronizaçõesPendentesService,
            IConnectivity connectivity,
            IDadosEstoqueService dadosEstoqueSevice,
            IPreferences preferences,
            IPageDialogService pageDialogService,
            IUserSession userSession,
            ICarrinhoCompraRepositório carrinhoRepositório,
            IConsultoraAPIService consultoraAPIService,
            IColeçõesRepositório coleçõesRepositório)
        {
            _deviceService = deviceService;
            _navigationService = navigationService;
            _sincronizadorDeProdutos = sincronizadorDeProdutos;
            _produtosRepositório = produtosRepositório;
            _mapper = mapper;
            _eventAggregator = eventAggregator;
            _sincronizadorCoresLetrasSantos = sincronizadorCoresLetrasSantos;
            _sincronizadorDeFamílias = sincronizadorDeFamílias;
            _scheduler = scheduler;
            _applicationStore = applicationStore;
            _informaçõesSincronizaçõesPendentesService = informaçõesSincronizaçõesPendentesService;
            _connectivity = connectivity;
            _dadosEstoqueSevice = dadosEstoqueSevice;
            _preferences = preferences;

            ControladorFiltroColeção = controladorFiltroColeção;
            ControladorFiltroTodos = controladorFiltroTodos;
            ControladorFiltroMaisFiltros = controladorFiltroMaisFiltros;

            // The token must exist before any search, because RefazerBuscaDaPáginaInicial cancels
            // the current instance first.
            cancellationTokenEstoque = new CancellationTokenSource();

            // First toggle from 0, which leaves the grid at 2 columns.
            DefinirQuantidadeColunasGrid();
            Produtos = new MvvmHelpers.ObservableRangeCollection<ProdutoViewModel>();

            FiltrosSelecionadosPorFamíliaDoProduto = new List<int>();
            FiltrosSelecionadosPorEstiloDoProduto = new List<int?>();
            FiltrosSelecionadosPorTamanhosDoProduto = new List<int?>();
            FiltrosSelecionadosPorTipoDoProduto = new List<int>();
            FiltrosSelecionadosPorCodigosProduto = new List<int>();
            FiltrosSelecionadosPorFiltroTodos = new List<FiltroTodosViewModel>();
            FiltrosSelecionadosPorCorDoProduto = new List<int>();
            FiltrosSelecionadosPorCategoriaDoProduto = new List<int>();
            FiltrosSelecionadosPorTemasDoProduto = new List<int>();
            FiltrosSelecionadosPorAcessoriosDoProduto = new List<int>();
            FiltrosSelecionadosPorGeneroDoProduto = new List<int>();
            FiltrosSelecionadosPorEstoqueDoProduto = 0;
            FiltrosSelecionadosPorStatusDoProduto = 0;
            FiltrosSelecionadosPorFaixaEtariaDoProduto = null;
            FiltrosFamília = new MvvmHelpers.ObservableRangeCollection<FiltroFamíliaViewModel>();
            FiltrosEstoque = new MvvmHelpers.ObservableRangeCollection<FiltroEstoqueViewModel>();
            FiltrosStatus = new MvvmHelpers.ObservableRangeCollection<FiltroStatusViewModel>();
            // Default sort with no label. The labelled options are built separately by
            // ConfigurarTiposDeOrdenação.
            OrdenaçãoListaDeProdutos = new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha, null);

            // Infinite-scroll handler. The BuscandoProdutos check means a threshold hit during a
            // reload, or during another page load, is simply ignored rather than queued.
            RemainingItemsThresholdReachedCommand = new Command(async item =>
            {
                if (BuscandoProdutos == false)
                {
                    BuscandoProdutos = true;
                    _deviceService.BeginInvokeOnMainThread(() =>
                    {
                        BuscandoMaisProdutos = true;
                    });

                    // Appends the next page. The guard flag is cleared only after the load
                    // completes, so a second threshold event cannot interleave with this one.
                    await AtualizarListaDeProdutos();

                    BuscandoProdutos = false;
                    _deviceService.BeginInvokeOnMainThread(() =>
                    {
                        BuscandoMaisProdutos = false;
                    });
                }
            });

            SelecionarProdutoCommand = new Command<ProdutoViewModel>(async produto =>
            {
                await NavegarParaDetalhes(ProdutoSelecionado);
            });
            
            FiltroTipoProdutoSelecionadoCommand = new Command<TipoProdutoEnum>(async filtro =>
            {
                await FiltrosCategoria(filtro);
            });
            
            // Records the target page first. That way OnNavigatedTo knows on return that the user
            // came back from the cart, which is not one of the pages that skip the reload.
            CarrinhoComprasCommand = new Command(async () =>
            {
                ÚltimaPáginaNavegação = "CarrinhoCompraPage";
                await _navigationService.NavigateAsync("CarrinhoCompraPage");
            });

            AlterarlayoutCommand = new Command(() =>
            {
                DefinirQuantidadeColunasGrid();
            });

            MensagensCommand = new Command(async () =>
            {
                ÚltimaPáginaNavegação = "ListaMensagensPage";
                await _navigationService.NavigateAsync("ListaMensagensPage");
            });

            // The chips must exist before FiltroTipoProdutoSelecionadoCommand or
            // AdicionarFiltrosTipoProduto can run over FiltrosTipoProduto.
            ConfigurarFiltrosPorTipoDeProduto();
            ConfigurarTiposDeOrdenação();

            FiltroFamíliaCommand = new Command(async () =>
            {
                await NavegarParaPopupFiltroFamilia();
            });

            FiltroEstoqueCommand = new Command(async () =>
            {
                await NavegarParaPopupFiltroEstoque();
            });

            FiltroStatusCommand = new Command(async () =>
            {
                await NavegarParaPopupFiltroStatus();
            });

            BuscarProdutosCommand = new Command(async () =>
            {
                await NavegarParaBusca();
            });

            OrdenaçãoCommand = new Command(async () =>
            {
                await NavegarParaPopupOpçõesOrdenação();
            });

            SelecionarCatálogoCommand = new Command(async () =>
            {
                await AplicarFiltroDeCatálogo();
            });

            SelecionarColeçãoCommand = new Command(async () =>
            {
                await SelecionarColeção();
            });

            SelecionarFiltroTodosCommand = new Command(async () =>
            {
                await SelecionarFiltroTodos();
            });

            SelecionarMaisFiltrosCommand = new Command(async () =>
            {
                await SelecionarMaisFiltros();
            });

            FecharAlertaRegistrosPendentesCommand = new Command(() =>
            {
                DeveExibirAlertaDeRegistrosPendentes = false;
            });

            // Readonly fields may be assigned anywhere in the constructor. These services are used
            // only by methods that run after construction, so assigning them here is early enough.
            _pageDialogService = pageDialogService;
            _userSession = userSession;
            _carrinhoRepositório = carrinhoRepositório;
            _consultoraAPIService = consultoraAPIService;
            // Captures the scheduler current at construction time.
            _taskScheduler = TaskScheduler.Current;
            
            // Clears the "modal open" flag persisted in preferences. A true value left from an
            // earlier session would make SelecionarFiltroTodos return without opening the popup.
            Xamarin.Essentials.Preferences.Set("ModalDeFiltrosEstaVisivel", false);
            _coleçõesRepositório = coleçõesRepositório;
        }

        /// <summary>
        /// Toggles the chip whose Chave equals filtro and rebuilds the type list from all selected
        /// chips. Chips with style codes add those codes, and the others add their type codes. For
        /// example, selecting only Anéis leaves the type list as {1,6,14,19,28,34}. When filtro
        /// matches no chip, as with NãoEspecificado, nothing is toggled and the lists are simply
        /// rebuilt. Each chip's state is then mirrored into the accordion, saved to preferences,
        /// and followed by a reload from page one.
        /// </summary>
        private async Task FiltrosCategoria(TipoProdutoEnum filtro)
        {
            // Only the type list is cleared. The style list is not reset, so the style codes of
            // every selected chip are appended again on each call, and they leave the list only
            // when their own chip is tapped off.
            FiltrosSelecionadosPorTipoDoProduto.Clear();
            
            foreach (var item in FiltrosTipoProduto)
            {
                if (item.Chave == filtro)
                {
                    item.FiltroSelecionado = !item.FiltroSelecionado;
                }

                if (item.FiltroSelecionado)
                {
                    if (item.CódigoEstilo.Any())
                    {
                        FiltrosSelecionadosPorEstiloDoProduto.AddRange(item.CódigoEstilo);
                    }
                    else 
                    {
                        FiltrosSelecionadosPorTipoDoProduto.AddRange(item.CódigosTipoProduto);
                    }
                }
                else if (item.CódigoEstilo.Any() && item.Chave == filtro)
                {
                    // A style chip that was just deselected removes its codes from the style list.
                    // For Alianças that means every 2 and 51 entry goes, including repeated ones.
                    FiltrosSelecionadosPorEstiloDoProduto.RemoveAll(x => item.CódigoEstilo.Exists(e => e == x));
                }

                // Alianças and Solitários are mirrored into the "Estilos" accordion group, matched
                // by style code, only when the tapped chip is one of those two. In every other
                // case a chip is mirrored into "Categoria", matched by its enum value.
                if (item.Chave == TipoProdutoEnum.Alianças || item.Chave == TipoProdutoEnum.Solitários)
                {
                    if (filtro == TipoProdutoEnum.Alianças || filtro == TipoProdutoEnum.Solitários)
                    {
                        AdicionarAoFiltroPrincipal(item, "Estilos");
                    }
                    else 
                    {
                        AdicionarAoFiltroPrincipal(item, "Categoria");
                    }
                }
                else 
                {
                    AdicionarAoFiltroPrincipal(item, "Categoria");
                }
            }

            // Stores a JSON snapshot of the whole accordion, with the values just written, under
            // "ItensSelecionadosFiltro".
            Xamarin.Essentials.Preferences.Set("ItensSelecionadosFiltro", Newtonsoft.Json.JsonConvert.SerializeObject(FiltrosTodos));

            // The filter lists were changed in place, so their notifications are raised by hand
            // after the reload.
            await RefazerBuscaDaPáginaInicial();

            RaisePropertyChanged("FiltrosSelecionadosPorTipoDoProduto");
            RaisePropertyChanged("FiltrosSelecionadosPorEstiloDoProduto");
        }

        /// <summary>
        /// Writes a chip's state into the accordion group whose Title equals title. Matching
        /// entries get Valor "True" when the chip is selected and null otherwise, which is the same
        /// string PreencherFiltroTodosCheckComValoresSelecionados later tests for. FiltrosTodos
        /// must already contain a group with that title, because the result of FirstOrDefault is
        /// dereferenced without a check.
        /// </summary>
        private void AdicionarAoFiltroPrincipal(FiltroTipoProdutoViewModel item, string title)
        {
            if (title == "Estilos")
            {
                (FiltrosTodos.FirstOrDefault(x => x.Title == title).ListaCheckDeFiltros.Where(x => item.CódigoEstilo.Any(a => a == x.Id)))
            .ForEach(x =>
                {
                    // For "Estilos" every entry whose Id is one of the chip's style codes is
                    // updated, so a single Alianças chip sets two entries, 2 and 51.
                    if (x is not null && item.FiltroSelecionado)
                    {
                        x.Valor = "True";
                    }
                    else if (x is not null)
                    {
                        x.Valor = null;
                    }
                });
            }
            else 
            {
                // For "Categoria" the accordion entry Id must equal the chip's TipoProdutoEnum
                // value. An entry that is not found is left untouched.
                var filtroSelecionado = FiltrosTodos.FirstOrDefault(x => x.Title == title).ListaCheckDeFiltros.FirstOrDefault(x => x.Id == (int)item.Chave);
                if (filtroSelecionado is not null && item.FiltroSelecionado)
                {
                    filtroSelecionado.Valor = "True";
                }
                else if (filtroSelecionado is not null)
                {
                    filtroSelecionado.Valor = null;
                }
            }

            RaisePropertyChanged("FiltrosTodos");
        }

        /// <summary>
        /// Alternates between two columns and one: 0 or 1 gives 2, and 2 gives 1.
        /// </summary>
        private void DefinirQuantidadeColunasGrid()
        {
            QuantidadeColunasLayout = QuantidadeColunasLayout != 2 ? 2 : 1;

            RaisePropertyChanged(nameof(QuantidadeColunasLayout));
        }

        /// <summary>
        /// Returning from the search page does not reload the list, because OnNavigatedTo skips
        /// BuscaProdutosPage.
        /// </summary>
        private async Task NavegarParaBusca()
        {
            ÚltimaPáginaNavegação = "BuscaProdutosPage";
            await _navigationService.NavigateAsync("BuscaProdutosPage");
        }

        /// <summary>
        /// Toggles catalog-only mode. Turning it on clears any collection selection so the two
        /// filters never apply together, and the list is then reloaded from page one.
        /// </summary>
        private async Task AplicarFiltroDeCatálogo()
        {
            CatálogoEstáSelecionado = !CatálogoEstáSelecionado;

            if (CatálogoEstáSelecionado)
            {
                ControladorFiltroColeção.LimparSeleção();
            }

            await RefazerBuscaDaPáginaInicial();
        }

        /// <summary>
        /// Acts as a toggle. With a collection already chosen, a tap clears it and reloads.
        /// Otherwise the controller is initialised and its options are sent to the collection
        /// popup. The popup's answer comes back through
        /// ControladorFiltroColeção.AtualizarSeleção(parameters) in OnNavigatedTo.
        /// </summary>
        private async Task SelecionarColeção()
        {
            if (ControladorFiltroColeção.PossuiFiltroSelecionado)
            {
                ControladorFiltroColeção.LimparSeleção();

                await RefazerBuscaDaPáginaInicial();
            }
            else
            {
                await ControladorFiltroColeção.Inicializar();
                ÚltimaPáginaNavegação = "PopupFiltroColecaoPage";
                var parametrosPopup = new NavigationParameters();
                parametrosPopup.Add("ColecaoCheckboxListItemsSource", ControladorFiltroColeção.FiltroColeções);
                parametrosPopup.Add("TipoPopupLista", TipoPopupLista.Coleção);
                await _navigationService.NavigateAsync("PopupFiltroColecaoPage", parametrosPopup);
            }
        }

        private async Task SelecionarFiltroTodos()
        {
            // The preference "ModalDeFiltrosEstaVisivel" acts as an open-popup guard, so a
            // repeated tap while the popup is showing does nothing. It is set to true before
            // navigating and cleared to false in the constructor.
            var validandoSelecaoFiltroTodos = Xamarin.Essentials.Preferences.Get("ModalDeFiltrosEstaVisivel", false);
            if(validandoSelecaoFiltroTodos) return;

            // When selections exist, they are passed to the popup and the list is cleared once
            // NavigateAsync returns. OnNavigatedTo refills it from the accordion on the next
            // visit. ÚltimaPáginaNavegação is recorded only on this branch.
            if(FiltrosSelecionadosPorFiltroTodos.Count > 0)
            {
                ÚltimaPáginaNavegação = "PopupFiltroTodosPage";
                Xamarin.Essentials.Preferences.Set("ModalDeFiltrosEstaVisivel", true);
                var parametrosPopup = new NavigationParameters();
                parametrosPopup.Add("ListaFiltroTodosSelecionado", FiltrosSelecionadosPorFiltroTodos);
                await _navigationService.NavigateAsync("PopupFiltroTodosPage", parametrosPopup);
                FiltrosSelecionadosPorFiltroTodos.Clear();
            }
            else
            {
                Xamarin.Essentials.Preferences.Set("ModalDeFiltrosEstaVisivel", true);
                await _navigationService.NavigateAsync("PopupFiltroTodosPage");
            }
        }
        
        /// <summary>
        /// Same toggle pattern as the collections. An active extra-filter selection is cleared and
        /// the list reloaded; otherwise the popup opens with the controller's options.
        /// </summary>
        private async Task SelecionarMaisFiltros()
        {
            if (ControladorFiltroMaisFiltros.PossuiFiltroSelecionado)
            {
                ControladorFiltroMaisFiltros.LimparSeleção();

                await RefazerBuscaDaPáginaInicial();
            }
            else
            {
                ÚltimaPáginaNavegação = "PopupFiltroMaisFiltrosPage";
                var parametrosPopup = new NavigationParameters();
                parametrosPopup.Add("CheckboxListItemsSource", ControladorFiltroMaisFiltros.FiltroMaisFiltros);
                parametrosPopup.Add("TipoPopupLista", TipoPopupLista.MaisFiltros);

                await _navigationService.NavigateAsync("PopupFiltroMaisFiltrosPage", parametrosPopup);
            }
        }

        /// <summary>
        /// Each option pairs a sort key with its label, and the popup returns the chosen instance.
        /// </summary>
        private void ConfigurarTiposDeOrdenação()
        {
            _tiposDeOrdenação = new List<FiltroOrdenacaoViewModel>
            {
                new FiltroOrdenacaoViewModel (TipoOrdenaçãoEnum.DataEntradaLinha, "Mais Recentes"),
                new FiltroOrdenacaoViewModel (TipoOrdenaçãoEnum.PreçoCrescente, "Menor preço"),
                new FiltroOrdenacaoViewModel (TipoOrdenaçãoEnum.PreçoDecrescente, "Maior preço"),
                new FiltroOrdenacaoViewModel (TipoOrdenaçãoEnum.CódigoProdutoDecrescente, "De A a Z"),
                new FiltroOrdenacaoViewModel (TipoOrdenaçãoEnum.CódigoProdutoCrescente, "De Z a A"),
            };
        }

        /// <summary>
        /// Builds the category chips. Anéis, Alianças and Solitários share the same type codes.
        /// Alianças and Solitários also carry style codes, so FiltrosCategoria filters them by
        /// style instead of by type, and AdicionarEstilo looks chips up by those style codes.
        /// </summary>
        private void ConfigurarFiltrosPorTipoDeProduto()
        {
            FiltrosTipoProduto = new ObservableCollection<FiltroTipoProdutoViewModel>
            {
                new FiltroTipoProdutoViewModel { Chave = TipoProdutoEnum.Relogios, CódigosTipoProduto = new List<int> { 40 }, Ícone = "\ue839", Nome = "Relógios" },
                new FiltroTipoProdutoViewModel { Chave = TipoProdutoEnum.Anéis, CódigosTipoProduto = new List<int> { 1, 6, 14, 19, 28, 34 }, Ícone = "\ue801", Nome = "Anéis" },
                new FiltroTipoProdutoViewModel { Chave = TipoProdutoEnum.Alianças, Ícone = "\ue807", Nome = "Alianças", CódigosTipoProduto = new List<int> { 1, 6, 14, 19, 28, 34 }, CódigoEstilo = new List<int?> { 2, 51 }, FiltroSelecionado = false },
                new FiltroTipoProdutoViewModel { Chave = TipoProdutoEnum.Brincos, CódigosTipoProduto = new List<int> { 2, 7, 15, 20, 29, 35 }, Ícone = "\ue806", Nome = "Brincos" },
                new FiltroTipoProdutoViewModel { Chave = TipoProdutoEnum.ColaresECorrentes, CódigosTipoProduto = new List<int> { 3, 8, 16, 21, 30, 36 }, Ícone = "\ue805", Nome = "Colares &\nCorrentes" },
                new FiltroTipoProdutoViewModel { Chave = TipoProdutoEnum.Pingentes, CódigosTipoProduto = new List<int> { 4, 9, 17, 22, 31, 37 }, Ícone = "\ue804", Nome = "Pingentes" },
                new FiltroTipoProdutoViewModel { Chave = TipoProdutoEnum.Pulseiras, CódigosTipoProduto = new List<int> { 5, 10, 18, 23, 32, 38 }, Ícone = "\ue803", Nome = "Pulseiras" },
                new FiltroTipoProdutoViewModel { Chave = TipoProdutoEnum.Chaveiro, CódigosTipoProduto = new List<int> { 41 }, Ícone = "\ue845", Nome = "Chaveiro" },
                new FiltroTipoProdutoViewModel { Chave = TipoProdutoEnum.Pet, CódigosTipoProduto = new List<int> { 42 }, Ícone = "\ue844", Nome = "Pet" },
                new FiltroTipoProdutoViewModel { Chave = TipoProdutoEnum.Solitários, Ícone = "\ue802", CódigosTipoProduto = new List<int> { 1, 6, 14, 19, 28, 34 }, CódigoEstilo = new List<int?> { 48 }, Nome = "Solitários" }
            };
        }

        /// <summary>
        /// The popup sends its choice back with the keys "RadioButtonListItemSelecionado" and
        /// "TipoPopupLista", and TentarExtrairRetornoDoPopupDeSeleção reads them.
        /// </summary>
        private async Task NavegarParaPopupOpçõesOrdenação()
        {
            ÚltimaPáginaNavegação = "PopupRadioButtonList";
            var parametrosPopup = new NavigationParameters();
            parametrosPopup.Add("RadioButtonListItemsSource", _tiposDeOrdenação);
            parametrosPopup.Add("TipoPopupLista", TipoPopupLista.Ordenação);
            await _navigationService.NavigateAsync("PopupRadioButtonList", parametrosPopup);
        }

        /// <summary>
        /// Toggle. When a stock option is already selected, the tap clears the selection and
        /// reloads; otherwise the stock popup opens. LimparTodosFiltros(true) resets the status
        /// selection together with the stock one.
        /// </summary>
        private async Task NavegarParaPopupFiltroEstoque()
        {
            ÚltimaPáginaNavegação = "PopupFiltroEstoquesPage";

            if (FiltrosEstoque.Count(x => x.EstáSelecionado) > 0)
            {
                await LimparTodosFiltros(true);

                await RefazerBuscaDaPáginaInicial();
            }
            else
            {
                await _navigationService.NavigateAsync("PopupFiltroEstoquesPage");
            }
        }

        /// <summary>
        /// Same toggle as the stock filter. Clearing the status filter also clears the stock filter
        /// through LimparTodosFiltros(true).
        /// </summary>
        private async Task NavegarParaPopupFiltroStatus()
        {
            ÚltimaPáginaNavegação = "PopupFiltroStatusPage";

            if (FiltrosStatus.Count(x => x.EstáSelecionado) > 0)
            {
                await LimparTodosFiltros(true);

                await RefazerBuscaDaPáginaInicial();
            }
            else
            {
                await _navigationService.NavigateAsync("PopupFiltroStatusPage");
            }
        }

        /// <summary>
        /// Toggle. A non-empty family list is emptied together with its id list, and the list is
        /// reloaded. Both lists were cleared in place, so their notifications are raised by hand.
        /// </summary>
        private async Task NavegarParaPopupFiltroFamilia()
        {
            if (FiltrosFamília.Any())
            {
                FiltrosFamília.Clear();
                FiltrosSelecionadosPorFamíliaDoProduto.Clear();

                await RefazerBuscaDaPáginaInicial();

                RaisePropertyChanged("FiltrosFamília");
                RaisePropertyChanged("FiltrosSelecionadosPorFamíliaDoProduto");
            }
            else
            {
                ÚltimaPáginaNavegação = "PopupFiltroFamiliaPage";
                await _navigationService.NavigateAsync("PopupFiltroFamiliaPage");
            }
        }

        /// <summary>
        /// A null product skips navigation, but the selection is still cleared.
        /// </summary>
        private async Task NavegarParaDetalhes(ProdutoViewModel produto)
        {
            if (produto is not null)
            {
                ÚltimaPáginaNavegação = "DetalhesProdutoPage";
                var parameter = new NavigationParameters();
                parameter.Add("ProdutoSelecionado", produto);
                await _navigationService.NavigateAsync("DetalhesProdutoPage", parameter);
            }

            ProdutoSelecionado = null;
        }

        /// <summary>
        /// Applies the "Categoria" ids from the all-filters popup to the chips. First every chip
        /// without style codes is deselected. Alianças and Solitários are left alone because their
        /// selection comes from style codes through AdicionarEstilo. Each id then selects the chip
        /// whose enum value equals it, and unknown ids are ignored.
        /// FiltrosCategoria(NãoEspecificado) rebuilds the lists without toggling, since no chip has
        /// that key. With an empty id list the chips are reset but no rebuild or reload happens
        /// here.
        /// </summary>
        private async Task AdicionarFiltrosTipoProduto(List<int> ids)
        {
            FiltrosTipoProduto.Where(x => !x.CódigoEstilo.Any()).ForEach(x => x.FiltroSelecionado = false);

            if (ids.Any())
            {
                foreach (var id in ids)
                {
                    var itemTipoProduto = FiltrosTipoProduto.FirstOrDefault(x => (int)x.Chave == id);

                    if (itemTipoProduto is not null)
                    {
                        itemTipoProduto.FiltroSelecionado = true;
                    }
                }

                await FiltrosCategoria(TipoProdutoEnum.NãoEspecificado);
            }
        }

        /// <summary>
        /// Adds one style code. The codes 48, 2 and 51 are the ones carried by the Solitários and
        /// Alianças chips, so the matching chip is also marked selected to keep the chip row in
        /// step with the list. The list itself is changed in place, so its notification is raised
        /// by hand.
        /// </summary>
        private async Task AdicionarEstilo(int codigoEstilo)
        {
            if (codigoEstilo == 48 || codigoEstilo == 2 || codigoEstilo == 51)
            {
                var tipoProduto = FiltrosTipoProduto.FirstOrDefault(x => x.CódigoEstilo.Any(a => a == codigoEstilo));

                if (tipoProduto is not null)
                {
                    tipoProduto.FiltroSelecionado = true;
                }
            }

            FiltrosSelecionadosPorEstiloDoProduto.Add(codigoEstilo);

            RaisePropertyChanged("FiltrosSelecionadosPorEstiloDoProduto");
        }

        /// <summary>
        /// Runs on every arrival at the page, including returns from each popup. It first makes
        /// sure the collections are loaded and rebuilds the accordion, then copies the accordion's
        /// selected entries into FiltrosSelecionadosPorFiltroTodos. After that it applies whatever
        /// each popup returned, reloads page one unless the user came back from details or search,
        /// and refreshes the cart and message icons.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Collections are loaded once and cached for later visits.
            if (coleçoes == null)
            {
                var responseFilterRepository = await _coleçõesRepositório.ObterColeções();
                coleçoes = responseFilterRepository;
            }

            FiltrosTodos = FiltroTodosCarrgamentoDados.CarregaListaDeFiltroTodos(coleçoes.ToList(), false);

            // The three Preencher calls append to whatever FiltrosSelecionadosPorFiltroTodos
            // already holds. The list is cleared only by SelecionarFiltroTodos after its popup.
            PreencherFiltroTodosCheckComValoresSelecionados(FiltrosTodos.ToList());

            PreencherFiltroTodosRadioComValoresSelecionados(FiltrosTodos.ToList());

            PreencherFiltroTodosEntryComValoresSelecionados(FiltrosTodos.ToList());

            // Result of the all-filters popup. The list-based filters, prices, age range and
            // promotion codes are reset first. Stock and status are not reset, because
            // LimparTodosFiltros runs here with its default false. Every non-category item is then
            // routed by its RootFiltro; categories are handled afterwards through the chips.
            if (parameters?.ContainsKey("FiltroTodos") == true)
            {
                await LimparTodosFiltros();

                var lista = FiltrosSelecionadosPorFiltroTodos;

                foreach (var item in lista.Where(x => x.RootFiltro != "Categoria"))
                {
                    switch (item.RootFiltro)
                    {
                        case "StatusProduto":
                            FiltrosSelecionadosPorStatusDoProduto = item.Id;
                            break;
                        case "Estoque":
                            FiltrosSelecionadosPorEstoqueDoProduto = item.Id;
                            break;
                        case "Família":
                            FiltrosSelecionadosPorFamíliaDoProduto.Add(item.Id);
                            break;
                        case "Tema":
                            FiltrosSelecionadosPorTemasDoProduto.Add(item.Id);
                            break;
                        case "Estilo":
                            await AdicionarEstilo(item.Id);
                            break;
                        case "Acessorio":
                            FiltrosSelecionadosPorAcessoriosDoProduto.Add(item.Id);
                            break;
                        case "Genero":
                            FiltrosSelecionadosPorGeneroDoProduto.Add(item.Id);
                            break;
                        case "Campanhas":
                            var listaColecao = new List<FiltroColeçãoViewModel>();
                            listaColecao.Add(new FiltroColeçãoViewModel(item.Id, "", true));
                            ControladorFiltroColeção.AtualizarSeleção(listaColecao);
                            RaisePropertyChanged("ControladorFiltroColeção");
                            break;
                        // "Cor", "Letra" and "Santo" ids all land in the same colour list.
                        case "Cor":
                            FiltrosSelecionadosPorCorDoProduto.Add(item.Id);
                            break;
                        case "Letra":
                            FiltrosSelecionadosPorCorDoProduto.Add(item.Id);
                            break;
                        case "Santo":
                            FiltrosSelecionadosPorCorDoProduto.Add(item.Id);
                            break;
                        // Accented "Gênero" and "Faixa de Preço" ids are added to the family list,
                        // not to the gender or price fields.
                        case "Gênero":
                            FiltrosSelecionadosPorFamíliaDoProduto.Add(item.Id);
                            break;
                        case "FaixaEtaria":
                            // Ids 1 and 2 map to false and any other id maps to true; for example,
                            // Id 3 gives true.
                            FiltrosSelecionadosPorFaixaEtariaDoProduto = item.Id == 1 || item.Id == 2 ? false : true;
                            break;
                        case "Faixa de Preço":
                            FiltrosSelecionadosPorFamíliaDoProduto.Add(item.Id);
                            break;
                        case "Tamanho":
                            // Valor holds comma-separated integers; for example, "12,14" adds 12
                            // and 14. int.Parse throws on an empty or non-numeric piece, such as
                            // the trailing empty piece of "12,".
                            var tamanhos = item.Valor.Split(',').Select(item => int.Parse(item)).ToList();

                            foreach (var tamanho in tamanhos)
                            {
                                FiltrosSelecionadosPorTamanhosDoProduto.Add(tamanho);
                            }
                            break;
                        // Id 1 sets the lower price bound and Id 2 the upper one. A Valor that
                        // does not parse as a decimal is ignored.
                        case "FaixaPreco":
                            if(decimal.TryParse(item.Valor, out var valor))
                            {
                                if(item.Id == 1)
                                {
                                    FiltrosSelecionadosPorPrecoInicialDoProduto = valor;
                                }
                                else if(item.Id == 2)
                                {
                                    FiltrosSelecionadosPorPrecoFinalDoProduto = valor;
                                }
                            }
                            break;
                    }
                }
            }

            // Runs on every visit, not only after the all-filters popup, using the "Categoria"
            // entries currently in FiltrosSelecionadosPorFiltroTodos.
            await AdicionarFiltrosTipoProduto(
                FiltrosSelecionadosPorFiltroTodos.Where(x => x.RootFiltro == "Categoria").Select(x => x.Id).ToList());

            if (parameters?.ContainsKey("FiltrosFamílias") == true)
            {
                // The as-cast yields null when the value is of another type, and the Preencher
                // call would then fail on the null collection. The popup must therefore send
                // exactly this collection type.
                FiltrosFamília = parameters["FiltrosFamílias"] as ObservableRangeCollection<FiltroFamíliaViewModel>;
                PreencherFiltroDeFamíliaComIdSelecionados(FiltrosFamília);
                RaisePropertyChanged(nameof(FiltrosFamília));
            }

            if (parameters?.ContainsKey("FiltrosEstoques") == true)
            {
                FiltrosEstoque = parameters["FiltrosEstoques"] as ObservableRangeCollection<FiltroEstoqueViewModel>;
                PreencherFiltroDeEstoqueComIdSelecionados(FiltrosEstoque);
                RaisePropertyChanged("FiltrosEstoque");
            }

            if (parameters?.ContainsKey("FiltrosStatus") == true)
            {
                FiltrosStatus = parameters["FiltrosStatus"] as ObservableRangeCollection<FiltroStatusViewModel>;
                PreencherFiltroDeStatusComIdSelecionados(FiltrosStatus);
                RaisePropertyChanged("FiltrosStatus");
            }

            // Applies a returned sort order, if any.
            TentarExtrairRetornoDoPopupDeSeleção(parameters);

            // Each controller reads its own keys from the parameters.
            ControladorFiltroColeção.AtualizarSeleção(parameters);
            ControladorFiltroMaisFiltros.AtualizarSeleção(parameters);

            if (parameters?.ContainsKey("CampanhaSelecionada") == true)
            {
                // Comma-separated campaign ids; for example, "3, x,7" selects 3 and 7 and skips
                // the non-numeric piece.
                var coleções = parameters.GetValue<string>("CampanhaSelecionada").Split(',');

                if (coleções.Length > 0)
                {
                    var listaColecao = new List<FiltroColeçãoViewModel>();

                    coleções.ToList().ForEach(x =>
                    {
                        if (int.TryParse(x.Trim(), out var idCampanha))
                        {
                            listaColecao.Add(new FiltroColeçãoViewModel(idCampanha, "", true));
                        }
                    });

                    ControladorFiltroColeção.AtualizarSeleção(listaColecao);

                    RaisePropertyChanged("ControladorFiltroColeção");
                }
            }

            if (parameters?.ContainsKey("PromocaoSelecionada") == true)
            {
                
                // A value that fails to parse leaves idPromocao at 0, and the promotion is then
                // skipped.
                int.TryParse(parameters.GetValue<string>("PromocaoSelecionada"), out var idPromocao);
                if (idPromocao > 0)
                {
                    var produtosPromocao = await BuscarProdutosPromocao(idPromocao);

                    if (produtosPromocao != null)
                    {
                        // Adding promotion codes makes PossuiFiltroSelecionado true, so the reload
                        // below goes online whenever there is internet access.
                        FiltrosSelecionadosPorCodigosProduto.AddRange(produtosPromocao.Select(x => x.CodigoProduto).ToList());
                    }

                    RaisePropertyChanged("ControladorFiltroColeção");
                }
            }

            // A chosen collection switches catalog-only mode off, keeping the two filters
            // exclusive.
            if (ControladorFiltroColeção.PossuiFiltroSelecionado)
            {
                CatálogoEstáSelecionado = false;
            }

            // Returning from details or search keeps the list already loaded. Every other arrival
            // reloads page one.
            if (ÚltimaPáginaNavegação != "DetalhesProdutoPage" && ÚltimaPáginaNavegação != "BuscaProdutosPage")
            {
                await RefazerBuscaDaPáginaInicial();
            }

            // Only the first arrival, before any page has been recorded, checks for pending syncs,
            // and only when there is internet access.
            if (string.IsNullOrEmpty(ÚltimaPáginaNavegação))
            {
                DeveExibirAlertaDeRegistrosPendentes = _connectivity.NetworkAccess == NetworkAccess.Internet ? await _informaçõesSincronizaçõesPendentesService.PossuiRegistrosPendentesDeSincronização() : false;
            }

            if (_applicationStore != null || _applicationStore?.Properties != null)
            {
                // Marks in the application store that the sales-record page was not the last one
                // visited.
                _applicationStore.Properties["RegistroDeVendasFoiÚltimaAcessada"] = false;
            }

            // Neither task is awaited. Both run alongside the rest of the method, and their icon
            // flags update whenever each finishes.
            ValidarCarrinho();
            ValidarMensagens();
        }

        /// <summary>
        /// A null or empty cart hides the icon.
        /// </summary>
        private async Task ValidarCarrinho()
        {
            var dadosCarrinho = await _carrinhoRepositório.ObterCarrinho();
            CarrinhoÉVisivel =  dadosCarrinho is not null ? dadosCarrinho.Any() : false;
            RaisePropertyChanged(nameof(CarrinhoÉVisivel));
        }

        private async Task ValidarMensagens()
        {
            var quantidade = await _consultoraAPIService.ObterQuantidadeMensagensNaoVisualizadas();
            IconeMensagensÉVisivel = quantidade > 0;
            RaisePropertyChanged(nameof(IconeMensagensÉVisivel));
        }
        
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Reloads from page one. The previous stock lookup is cancelled before its token is
        /// replaced, so stock data for the list being replaced stops being written. The page is
        /// reset even when another load holds BuscandoProdutos, but in that case no fetch happens
        /// here. The online query is used only with internet access and at least one active filter.
        /// </summary>
        private async Task RefazerBuscaDaPáginaInicial()
        {
            cancellationTokenEstoque.Cancel();
            cancellationTokenEstoque = new CancellationTokenSource();
            _páginaAtual = 1;

            if (BuscandoProdutos == false)
            {
                BuscandoProdutos = true;
                _deviceService.BeginInvokeOnMainThread(() =>
                {
                    BuscandoMaisProdutos = true;
                });

                var networkAccess = _connectivity.NetworkAccess == NetworkAccess.Internet;
                if (networkAccess && PossuiFiltroSelecionado)
                {
                    // Assigning Produtos through the setter replaces the list and raises
                    // ListaVazia.
                    Produtos = await BuscarProdutosOnlineComFiltros();
                }
                else
                {
                    Produtos = await BuscarProdutosDoBanco();
                    // The stock lookup is not awaited. It fills DadosEstoque in the background
                    // with the fresh token, so a later reload or OnSleep can cancel it.
                    AtualizarEstoquesDoProduto(Produtos, cancellationTokenEstoque);
                }

                BuscandoProdutos = false;
                RaisePropertyChanged("Produtos");
                _deviceService.BeginInvokeOnMainThread(() =>
                {
                    BuscandoMaisProdutos = false;
                });
            }
        }

        /// <summary>
        /// Only an ordering popup result is applied here. Both keys must be present and
        /// TipoPopupLista must equal Ordenação. A missing or wrong-typed selection falls back to
        /// the default sort.
        /// </summary>
        private void TentarExtrairRetornoDoPopupDeSeleção(INavigationParameters parameters)
        {
            if (parameters?.ContainsKey("RadioButtonListItemSelecionado") == true)
            {
                if (parameters?.ContainsKey("TipoPopupLista") == true)
                {
                    var tipoPopupLista = parameters["TipoPopupLista"] as TipoPopupLista?;

                    if (tipoPopupLista == TipoPopupLista.Ordenação)
                    {
                        OrdenaçãoListaDeProdutos = parameters["RadioButtonListItemSelecionado"] as FiltroOrdenacaoViewModel ?? new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha, null);
                    }
                }
            }
        }

        /// <summary>
        /// Check-box entries count as selected only when Valor equals the string "True". Groups
        /// without a check list add nothing.
        /// </summary>
        private void PreencherFiltroTodosCheckComValoresSelecionados(List<ItemAccordionControle> listaFiltros)
        {
            FiltrosSelecionadosPorFiltroTodos.AddRange(listaFiltros.SelectMany(x => (x.ListaCheckDeFiltros == null ? (IEnumerable<FiltroTodosViewModel>)new List<FiltroTodosViewModel>() : x.ListaCheckDeFiltros.Where(y => y.Valor == "True"))).ToList());
        }

        private void PreencherFiltroTodosRadioComValoresSelecionados(List<ItemAccordionControle> listaFiltros)
        {
            // Radio entries use the same "True" test as the check boxes.
            FiltrosSelecionadosPorFiltroTodos.AddRange(listaFiltros.SelectMany(x => (x.ListaRadioDeFiltros == null ? (IEnumerable<FiltroTodosViewModel>)new List<FiltroTodosViewModel>() : x.ListaRadioDeFiltros.Where(y => y.Valor == "True"))).ToList());
        }

        private void PreencherFiltroTodosEntryComValoresSelecionados(List<ItemAccordionControle> listaFiltros)
        {
            // Input entries count as selected whenever Valor is not null or empty, which is how
            // price ranges and sizes arrive with their typed text.
            FiltrosSelecionadosPorFiltroTodos.AddRange(listaFiltros.SelectMany(x => (x.ListaInputDeFiltros == null ? (IEnumerable<FiltroTodosViewModel>)new List<FiltroTodosViewModel>() : x.ListaInputDeFiltros.Where(y => !string.IsNullOrEmpty(y.Valor)))).ToList());
        }

        /// <summary>
        /// Assigns a new list of the ids marked selected, so the setter raises its notifications.
        /// </summary>
        private void PreencherFiltroDeFamíliaComIdSelecionados(ObservableRangeCollection<FiltroFamíliaViewModel> listaDeFamíliasSelecionadas)
        {
            FiltrosSelecionadosPorFamíliaDoProduto = listaDeFamíliasSelecionadas
                .Where(x => x.EstáSelecionado)
                .Select(x => x.Id)
                .ToList();
        }

        /// <summary>
        /// Treats stock as single-select. The first selected id is used, or 0 (no filter) when none
        /// is selected.
        /// </summary>
        private void PreencherFiltroDeEstoqueComIdSelecionados(ObservableRangeCollection<FiltroEstoqueViewModel> listaDeEstoqueSelecionadas)
        {
            FiltrosSelecionadosPorEstoqueDoProduto = listaDeEstoqueSelecionadas
                .Where(x => x.EstáSelecionado)
                .Select(x => x.Id)
                .FirstOrDefault();
        }

        /// <summary>
        /// Same single-select rule as the stock filter.
        /// </summary>
        private void PreencherFiltroDeStatusComIdSelecionados(ObservableRangeCollection<FiltroStatusViewModel> listaDeStatusSelecionadas)
        {
            FiltrosSelecionadosPorStatusDoProduto = listaDeStatusSelecionadas
                .Where(x => x.EstáSelecionado)
                .Select(x => x.Id)
                .FirstOrDefault();
        }

        /// <summary>
        /// Loads and appends the next page. The page number is incremented before the query; for
        /// example, after a reload at page 1 the first call requests page 2 of 50. An empty or null
        /// result leaves the list unchanged, but the page number stays advanced.
        /// </summary>
        private async Task AtualizarListaDeProdutos()
        {
            _páginaAtual++;

            ObservableRangeCollection<ProdutoViewModel> produtos = null;

            var networkAccess = _connectivity.NetworkAccess == NetworkAccess.Internet;
            if (networkAccess && PossuiFiltroSelecionado)
            {
                produtos = await BuscarProdutosOnlineComFiltros();
            }
            else
            {
                produtos = await BuscarProdutosDoBanco();
                // Stock is fetched only for the new batch, using the current token. The call is
                // not awaited.
                AtualizarEstoquesDoProduto(produtos, cancellationTokenEstoque);
            }

            if (produtos != null && produtos.Any())
            {
                // AddRange appends in one notification instead of one per item. ListaVazia is
                // raised by hand because the Produtos setter is not involved.
                Produtos.AddRange(produtos, NotifyCollectionChangedAction.Add);
                RaisePropertyChanged(nameof(ListaVazia));
            }
        }

        /// <summary>
        /// Returns null when the repository response is null.
        /// </summary>
        private async Task<List<PromocaoProdutoDTO>> BuscarProdutosPromocao(int promocaoId)
        {
            var response = await _produtosRepositório.ObterProdutosPromocao(promocaoId);
            return response?.Produtos;
        }

        /// <summary>
        /// Local query for the current page, 50 products per page. It raises
        /// PossuiFiltroSelecionado so the view refreshes its filter indicator. The collection keys
        /// are passed as null when the controller has no selection. It never returns null; an empty
        /// result gives a new empty collection.
        /// </summary>
        private async Task<ObservableRangeCollection<ProdutoViewModel>> BuscarProdutosDoBanco()
        {
            RaisePropertyChanged(nameof(PossuiFiltroSelecionado));

            var produtos = await _produtosRepositório
                .ObterProdutos(
                    _páginaAtual,
                    quantidadePorPágina: 50,
                    filtroTiposProduto: FiltrosSelecionadosPorTipoDoProduto,
                    filtroEstilo: FiltrosSelecionadosPorEstiloDoProduto,
                    filtroFamílias: FiltrosSelecionadosPorFamíliaDoProduto,
                    tipoOrdenação: OrdenaçãoListaDeProdutos.Chave,
                    somenteCatálogo: CatálogoEstáSelecionado,
                    coleção: ControladorFiltroColeção.ColeçãoSelecionada?.Select(x => x.Chave).ToList(),
                    ControladorFiltroMaisFiltros.FiltrosSelecionados,
                    true);

            if (produtos is not null && produtos.Any())
            {
                return _mapper.Map<ObservableRangeCollection<ProdutoViewModel>>(produtos);
            }

            return new ObservableRangeCollection<ProdutoViewModel>();
        }

        /// <summary>
        /// Builds the online request from every filter field, the two controllers, the sort key and
        /// the current page number carried in the DTO. It also raises PossuiFiltroSelecionado and,
        /// like the local query, returns an empty collection rather than null.
        /// </summary>
        private async Task<ObservableRangeCollection<ProdutoViewModel>> BuscarProdutosOnlineComFiltros()
        {
            RaisePropertyChanged(nameof(PossuiFiltroSelecionado));

            var requestDTO = new ProdutosRequestDTO(
                    FiltrosSelecionadosPorCodigosProduto,
                    filtroFamilia: FiltrosSelecionadosPorFamíliaDoProduto,
                    origemEstoque: FiltrosSelecionadosPorEstoqueDoProduto,
                    infantil: FiltrosSelecionadosPorFaixaEtariaDoProduto, status: FiltrosSelecionadosPorStatusDoProduto,
                    precoInicial: FiltrosSelecionadosPorPrecoInicialDoProduto, precoFinal: FiltrosSelecionadosPorPrecoFinalDoProduto,
                    filtroEstilo: FiltrosSelecionadosPorEstiloDoProduto, filtroTipoProduto: FiltrosSelecionadosPorTipoDoProduto,
                    filtroCorProduto: FiltrosSelecionadosPorCorDoProduto,
                    filtroCategoriaProduto: FiltrosSelecionadosPorCategoriaDoProduto,
                    filtroTemaProduto: FiltrosSelecionadosPorTemasDoProduto, filtroAcessorioProduto: FiltrosSelecionadosPorAcessoriosDoProduto,
                    filtroSexoProduto: FiltrosSelecionadosPorGeneroDoProduto,
                    filtroTamanhos: FiltrosSelecionadosPorTamanhosDoProduto,
                    maisFiltros: ControladorFiltroMaisFiltros,
                    catalogo: CatálogoEstáSelecionado, tipoOrdenacao: OrdenaçãoListaDeProdutos.Chave,
                    filtroColecao: ControladorFiltroColeção,
                    obterEstoque: true, númeroPágina: _páginaAtual, quantidadePorPágina: 50);

            var produtos = await _produtosRepositório.ObterProdutosOnlineFiltros(requestDTO, páginaAtual: 1, quantidadePorPágina: 50);

            if (produtos is not null && produtos.Any())
            {
                return _mapper.Map<ObservableRangeCollection<ProdutoViewModel>>(produtos);
            }

            return new ObservableRangeCollection<ProdutoViewModel>();
        }

        /// <summary>
        /// Fetches stock in one batch for the products that do not have DadosEstoque yet, then
        /// assigns each result to the first product with the same IdProduto. The token is checked
        /// after the fetch and again after each assignment, so results for a list that a newer
        /// search or OnSleep has cancelled are dropped. Products with no matching result keep null
        /// and are retried on resume.
        /// </summary>
        private async Task AtualizarEstoquesDoProduto(IEnumerable<ProdutoViewModel> produtos, CancellationTokenSource cancellationToken)
        {
            var estoques = await _dadosEstoqueSevice
                .ObterDadosDoEstoqueEmLote(produtos.Where(x => x.DadosEstoque == null).Select(x => x.IdProduto).ToList(), cancellationToken.Token);

            if (estoques != null && estoques.Any() && !cancellationToken.IsCancellationRequested)
            {
                foreach (var estoque in estoques)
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
        /// Triggers at once every scheduler job whose group name starts with
        /// "SincronizadoresGrupo". A job whose key name is among the jobs currently executing is
        /// skipped so it does not run twice. The executing list is fetched again for each job so
        /// that jobs started earlier in the loop are seen.
        /// </summary>
        private async Task ExecutarSincronizadoresRecorrentes()
        {
            var sincronizadoresRecorrentes = await _scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupStartsWith("SincronizadoresGrupo"));

            foreach (var jobKey in sincronizadoresRecorrentes)
            {
                var currentlyExecutingJobs = await _scheduler.GetCurrentlyExecutingJobs();

                if (currentlyExecutingJobs.Any(x => x.JobDetail.Key.Name == jobKey.Name) is false)
                {
                    await _scheduler.TriggerJob(jobKey);
                }
            }
        }

        /// <summary>
        /// None of these calls is awaited, so the sync jobs, the product sync, the image download
        /// and the stock refresh all start without waiting for one another.
        /// </summary>
        public void OnResume()
        {
            ExecutarSincronizadoresRecorrentes();

            _sincronizadorDeProdutos.SincronizarProdutos();

            _sincronizadorDeProdutos.BaixarImagensPrincipais();

            RefazerBuscaDeDadosDoEstoque();
        }

        /// <summary>
        /// OnSleep cancelled the previous token, so a new one is created before retrying stock for
        /// the products still without DadosEstoque.
        /// </summary>
        private async void RefazerBuscaDeDadosDoEstoque()
        {
            cancellationTokenEstoque = new CancellationTokenSource();
            var produtos = Produtos.Where(x => x.DadosEstoque == null);
            await AtualizarEstoquesDoProduto(produtos, cancellationTokenEstoque);
        }

        /// <summary>
        /// Stops any stock lookup in progress while the app is in the background. OnResume creates
        /// a new token and retries.
        /// </summary>
        public void OnSleep()
        {
            cancellationTokenEstoque.Cancel();
        }

        /// <summary>
        /// Has two modes. By default it replaces the promotion codes, list filters, price bounds
        /// and age range with fresh values; since these are new references, their setters raise
        /// notifications. Stock, status, catalog mode and both controllers are left as they are.
        /// With filterexternos true, only the stock and status selections and their popup options
        /// are cleared. The method contains no await, so it completes synchronously.
        /// </summary>
        private async Task LimparTodosFiltros(bool filterexternos = false)
        {
            if (filterexternos is false)
            {
                FiltrosSelecionadosPorCodigosProduto = new List<int>();
                FiltrosSelecionadosPorFamíliaDoProduto = new List<int>();
                FiltrosSelecionadosPorFaixaEtariaDoProduto = null;
                FiltrosSelecionadosPorPrecoInicialDoProduto = 0;
                FiltrosSelecionadosPorPrecoFinalDoProduto = 0;
                FiltrosSelecionadosPorEstiloDoProduto = new List<int?>();
                FiltrosSelecionadosPorTipoDoProduto = new List<int>();
                FiltrosSelecionadosPorCorDoProduto = new List<int>();
                FiltrosSelecionadosPorCategoriaDoProduto = new List<int>();
                FiltrosSelecionadosPorTemasDoProduto = new List<int>();
                FiltrosSelecionadosPorAcessoriosDoProduto = new List<int>();
                FiltrosSelecionadosPorGeneroDoProduto = new List<int>();
                FiltrosSelecionadosPorTamanhosDoProduto = new List<int?>();
            }
            else
            {
                FiltrosSelecionadosPorEstoqueDoProduto = 0;
                FiltrosSelecionadosPorStatusDoProduto = 0;
                FiltrosStatus.ForEach(x => x.EstáSelecionado = false);
                FiltrosEstoque.ForEach(x => x.EstáSelecionado = false);
                RaisePropertyChanged("FiltrosStatus");
                RaisePropertyChanged("FiltrosEstoque");
            }
        }
    }
}

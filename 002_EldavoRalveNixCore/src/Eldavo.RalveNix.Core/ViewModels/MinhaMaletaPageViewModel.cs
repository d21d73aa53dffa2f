/*
 * Backs a page listing the products in the user's suitcase: stored suitcase rows come from the
 * repository, are enriched with online product data and are shown as MinhaMaletaViewModel items
 * with piece, reference and value totals. On each navigation to the page a Quartz sync job is
 * triggered, the list is reloaded unless the caller opts out, and change notifications are raised.
 * The increase and decrease commands edit quantities in memory and flag the list as changed.
 * Saving, cancelling, selling and catalog creation either hand the edited or selected items to
 * other pages or reload from storage. MaletaProdutos, the flags and the totals are shared state
 * that every handler rewrites.
 */
using AutoMapper;
using MvvmHelpers;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Quartz;
using Quartz.Impl.Matchers;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.ServicoEmSegundoPlano;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    /// <summary>
    /// Prism calls InitializeAsync when the page is created and OnNavigatedTo on each arrival, so a
    /// first visit can load the list twice.
    /// </summary>
    public class MinhaMaletaPageViewModel : BindableBase, INavigatedAware, IInitializeAsync
    {
        private readonly Repositórios.ICatálogoPersonalizadoProdutosRepositório _catálogoPersonalizadoProdutosRepositório;
        private readonly ICatálogoPersonalizadoRepositório _catálogoPersonalizadoRepositório;
        private readonly IProdutosRepositório _produtosRepositório;
        private readonly IMinhaMaletaRepositório _minhaMaletaRepositório;
        private readonly IPageDialogService _pageDialogService;
        private readonly IScheduler _scheduler;
        private readonly INavigationService _navigationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMapper _mapper;
        private readonly ICoresLetrasSantosRepositório _coresLetrasSantosRepositório;

        /// <summary>
        /// Holds one entry per stored suitcase row, kept ordered by CódigoCompletoProduto; the
        /// instance made in the constructor is refilled in place rather than replaced.
        /// </summary>
        private ObservableRangeCollection<MinhaMaletaViewModel> _maletaProdutos;
        public ObservableRangeCollection<MinhaMaletaViewModel> MaletaProdutos
        {
            get => _maletaProdutos;
            set
            {
                // Same-value assignments return early so bindings are not notified; every setter
                // in this class follows this pattern.
                if (Equals(_maletaProdutos, value))
                {
                    return;
                }

                _maletaProdutos = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaletaProdutos)));
            }
        }

        private MinhaMaletaViewModel _produto;
        public MinhaMaletaViewModel Produto
        {
            get => _produto;
            set
            {
                if (Equals(_produto, value))
                {
                    return;
                }

                _produto = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Produto)));
            }
        }

        private int _totalPeças;
        public int TotalPeças
        {
            get => _totalPeças;
            set
            {
                if (_totalPeças == value)
                {
                    return;
                }

                _totalPeças = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalPeças)));
            }
        }

        private int _totalReferencias;
        public int TotalReferencias
        {
            get => _totalReferencias;
            set
            {
                if (_totalReferencias == value)
                {
                    return;
                }

                _totalReferencias = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalReferencias)));
            }
        }

        private decimal _valorTotalMaleta;
        public decimal ValorTotalMaleta
        {
            get => _valorTotalMaleta;
            set
            {
                if (Equals(_valorTotalMaleta, value))
                {
                    return;
                }

                _valorTotalMaleta = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ValorTotalMaleta)));
            }
        }

        /// <summary>
        /// Cleared by the increase and decrease commands and set again by save, cancel and sell, so
        /// it also tracks whether the list is outside an edit.
        /// </summary>
        private bool _contemItens;
        public bool ContemItens
        {
            get => _contemItens;
            set
            {
                if (_contemItens == value)
                {
                    return;
                }

                _contemItens = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ContemItens)));
            }
        }

        /// <summary>
        /// True after any in-memory quantity change; reset by save, cancel, sell and every reload
        /// through BuscarProdutoCódigoProdutoDoBanco.
        /// </summary>
        private bool _alteraçõesNaLista;
        public bool AlteraçõesNaLista
        {
            get => _alteraçõesNaLista;
            set
            {
                if (_alteraçõesNaLista == value)
                {
                    return;
                }

                _alteraçõesNaLista = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AlteraçõesNaLista)));
            }
        }

        private int _páginaAtual = 1;
        private bool _visualizarTotais;
        public bool VisualizarTotais
        {
            get => _visualizarTotais;
            set
            {
                if (_visualizarTotais == value)
                {
                    return;
                }

                _visualizarTotais = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisualizarTotais)));
            }
        }

        /// <summary>
        /// Mirrors the list's current multi-selection and is what the sell command passes on;
        /// filled only by SelectedCommand.
        /// </summary>
        private ObservableCollection<MinhaMaletaViewModel> _itensSelecionadosNaMaleta;
        public ObservableCollection<MinhaMaletaViewModel> ItensSelecionadosNaMaleta
        {
            get => _itensSelecionadosNaMaleta;
            set
            {
                if (Equals(_itensSelecionadosNaMaleta, value))
                {
                    return;
                }

                _itensSelecionadosNaMaleta = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ItensSelecionadosNaMaleta)));
            }
        }

        /// <summary>
        /// When true, InitializeAsync skips starting the unsynced-movement job, so the load path
        /// can run without the background service.
        /// </summary>
        private bool _ignorarExecuçãoNosTestes;
        public bool IgnorarExecuçãoNosTestes
        {
            get => _ignorarExecuçãoNosTestes;
            set
            {
                if (_ignorarExecuçãoNosTestes == value)
                {
                    return;
                }

                _ignorarExecuçãoNosTestes = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IgnorarExecuçãoNosTestes)));
            }
        }

        private ICommand _abrirProdutoCommand;
        public ICommand AbrirProdutoCommand
        {
            get => _abrirProdutoCommand;
            set
            {
                if (Equals(_abrirProdutoCommand, value))
                {
                    return;
                }

                _abrirProdutoCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AbrirProdutoCommand)));
            }
        }

        private ICommand _criarCatálagoCommand;
        public ICommand CriarCatálagoCommand
        {
            get => _criarCatálagoCommand;
            set
            {
                if (Equals(_criarCatálagoCommand, value))
                {
                    return;
                }

                _criarCatálagoCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CriarCatálagoCommand)));
            }
        }

        private ICommand _salvarAlteracoesCommand;
        public ICommand SalvarAlteracoesCommand
        {
            get => _salvarAlteracoesCommand;
            set
            {
                if (Equals(_salvarAlteracoesCommand, value))
                {
                    return;
                }

                _salvarAlteracoesCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SalvarAlteracoesCommand)));
            }
        }

        private ICommand _abrirBuscaProdutosCommand;

        public ICommand AbrirBuscaProdutosCommand
        {
            get => _abrirBuscaProdutosCommand;
            set
            {
                if (Equals(_abrirBuscaProdutosCommand, value))
                {
                    return;
                }

                _abrirBuscaProdutosCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AbrirBuscaProdutosCommand)));
            }
        }

        public ICommand DiminuirProdutoMaMaletaCommand { get; }
        public ICommand AumentarProdutoNaMaletaCommand { get; }
        public ICommand CancelarAlteracoesCommand { get; }
        /// <summary>
        /// Expression-bodied, so each read of the property builds a new Command instance.
        /// </summary>
        public ICommand ItensVendidoCommand => new Command<IList<object>>(async (obj) => await AbirPageParaItensVendido());
        /// <summary>
        /// Replaces the selection with the items the list reports; each element is cast with as, so
        /// an element of another type is added as null.
        /// </summary>
        public ICommand SelectedCommand => new Command<IList<object>>(async (obj) =>
        {
            ItensSelecionadosNaMaleta.Clear();

            foreach (var sub in obj)
            {
                MinhaMaletaViewModel item = sub as MinhaMaletaViewModel;
                ItensSelecionadosNaMaleta.Add(item);
            }
        });

        /// <summary>
        /// Commands are wired here, and ItensSelecionadosNaMaleta must exist before SelectedCommand
        /// or InitializeAsync runs, since both call Clear on it.
        /// </summary>
        public MinhaMaletaPageViewModel(INavigationService navigationService, IScheduler scheduler, ICatálogoPersonalizadoProdutosRepositório catálogoPersonalizadoProdutosRepositório, ICatálogoPersonalizadoRepositório catálogoPersonalizadoRepositório, IEventAggregator eventAggregator, IPageDialogService pageDialogService, IProdutosRepositório produtosRepositório, IMinhaMaletaRepositório minhaMaletaRepositório, IMapper mapper, ICoresLetrasSantosRepositório coresLetrasSantosRepositório)
        {
            _scheduler = scheduler;
            _catálogoPersonalizadoProdutosRepositório = catálogoPersonalizadoProdutosRepositório;
            _catálogoPersonalizadoRepositório = catálogoPersonalizadoRepositório;
            _minhaMaletaRepositório = minhaMaletaRepositório;
            _pageDialogService = pageDialogService;
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _mapper = mapper;
            _produtosRepositório = produtosRepositório;

            MaletaProdutos = new ObservableRangeCollection<MinhaMaletaViewModel>();

            // The details page receives a ProdutoViewModel carrying only the product id, not the
            // loaded product.
            AbrirProdutoCommand = new Command<MinhaMaletaViewModel>(async (MinhaMaletaViewModel sub) => await NavegarParaDetalhes(new ProdutoViewModel() { IdProduto = sub.ProdutoId }));
            CancelarAlteracoesCommand = new Command(async () => await CancelarEdição());
            DiminuirProdutoMaMaletaCommand = new Command<MinhaMaletaViewModel>(async (MinhaMaletaViewModel sub) => await DiminuirProduto(sub));
            AumentarProdutoNaMaletaCommand = new Command<MinhaMaletaViewModel>(async (MinhaMaletaViewModel sub) => await AumentarProduto(sub));
            CriarCatálagoCommand = new Command(async () => await CriarCatálagoAsync());
            AbrirBuscaProdutosCommand = new Command(async () => await AbrirBuscaDeProdutos());
            SalvarAlteracoesCommand = new Command(async () => await SalvarAlteracoesMaleta());


            ItensSelecionadosNaMaleta = new ObservableCollection<MinhaMaletaViewModel>();
            _coresLetrasSantosRepositório = coresLetrasSantosRepositório;
        }

        /// <summary>
        /// Loads the active suitcase rows, joins them with online product data and replaces the
        /// list; an empty or null result clears the list and its flags.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            var repositorioMinhaMaleta = await _minhaMaletaRepositório.ObterMinhaMaletaAtivos();

            // The selection is cleared on every reload because the list is rebuilt with new item
            // instances.
            ItensSelecionadosNaMaleta.Clear();
            if (repositorioMinhaMaleta != null && repositorioMinhaMaleta.Count() > 0)
            {
                var maleta = await BuscarProdutoCódigoProdutoDoBanco(repositorioMinhaMaleta);
                AtualizarMaletaEDisparaPropertyChanged(maleta);
            }
            else
            {
                // This branch skips BuscarProdutoCódigoProdutoDoBanco, so it does not recompute
                // TotalPeças, ValorTotalMaleta or TotalReferencias.
                AtualizarMaletaEDisparaPropertyChanged(new List<MinhaMaletaViewModel>());
            }

            if (!IgnorarExecuçãoNosTestes)
            {
                // This call is async void, so InitializeAsync returns without waiting for the job
                // to start.
                EnviarMovimentoNaoSincronizado();
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// async void as required by INavigatedAware; any exception is not returned to Prism but
        /// surfaces after the finally block runs.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                await SincronizarMinhaMaleta();
                // With null parameters the test is null == false, which is false, so no reload
                // happens; with the key present it is also skipped; only a non-null set lacking
                // the key reloads.
                if (parameters?.ContainsKey("NaoAtualizaMaletaSalva") == false)
                {
                    await InitializeAsync(new NavigationParameters());
                }
            }
            finally
            {
                // Runs even if the sync or reload throws, so bindings always re-read the list and
                // flags.
                await CarregarProdutos();
            }
        }

        /// <summary>
        /// Builds a personal catalog from the suitcase's products and opens it; it does nothing
        /// when the list is empty or the online query returns null.
        /// </summary>
        private async Task CriarCatálagoAsync()
        {
            if (!MaletaProdutos.Any())
            {
                return;
            }

            var produtosMaleta = MaletaProdutos.Select(x => x.ProdutoId).ToList();

            // Each product code is taken from the first six characters of the id's decimal text,
            // e.g. id 1234567890 gives 123456.
            var request = new ProdutosRequestDTO(0, 400)
            {
                CodigosProduto = produtosMaleta.Select(x => int.Parse(x.ToString().Substring(0, 6))).ToList()
            };

            var produtos = await _produtosRepositório.ObterProdutosOnlineFiltros(request, 1, 50);

            if (produtos == null)
            {
                return;
            }

            // The online result is filtered back to exact suitcase ids, since the six-digit code
            // query can return other products sharing a prefix.
            List<ProdutoViewModel> produtoVM = _mapper.Map<List<ProdutoViewModel>>(produtos.Where(x => produtosMaleta.Contains(x.Id)));
            if (produtoVM?.Any() == true)
            {
                Guid idCatálogo = await _catálogoPersonalizadoRepositório.CriarCatálogoPersonalizado("Catálago Minha Maleta");

                // Clearing before inserting leaves the catalog holding exactly the mapped
                // products, whatever it held before.
                await _catálogoPersonalizadoProdutosRepositório.DeletarTodosProdutosDoCatálogo(idCatálogo);
                await _catálogoPersonalizadoProdutosRepositório.InserirOuAtualizarProdutos(produtoVM, idCatálogo);

                await NavegarParaCatálogoPersonalizado(idCatálogo);
            }
        }

        private async Task AbrirBuscaDeProdutos()
        {
            await _navigationService.NavigateAsync("BuscaProdutosParaMaletaComponente");
        }

        /// <summary>
        /// Only raises notifications so bindings re-read current values; it loads nothing despite
        /// being awaited.
        /// </summary>
        private async Task CarregarProdutos()
        {
            RaisePropertyChanged(nameof(MaletaProdutos));
            RaisePropertyChanged(nameof(ContemItens));
            RaisePropertyChanged(nameof(VisualizarTotais));
        }

        /// <summary>
        /// Looks up each distinct product id online and inner-joins it with the stored rows, so
        /// rows whose product is not returned are dropped. It also sets ContemItens,
        /// VisualizarTotais and the totals, and clears AlteraçõesNaLista, before the caller puts
        /// the result into MaletaProdutos.
        /// </summary>
        public async Task<ObservableRangeCollection<MinhaMaletaViewModel>> BuscarProdutoCódigoProdutoDoBanco(IEnumerable<MinhaMaletaProduto> itens)
        {
            ObservableRangeCollection<MinhaMaletaViewModel> novaMaleta = new ObservableRangeCollection<MinhaMaletaViewModel>();
            if (itens != null && itens.Count() > 0)
            {
                // Distinct keeps the request to one id per product even when several rows share
                // it.
                List<long> produtosMaleta = itens.Select(x => x.IdProduto).Distinct().ToList();

                if (produtosMaleta != null && produtosMaleta.Count > 0)
                {
                    var request = new ProdutosRequestDTO(0, 1000, null, true) { ProdutoIds = produtosMaleta };

                    var produtos = await _produtosRepositório.ObterProdutosOnlineFiltros(request, 1, 50);

                    if (produtos != null && produtos.Count() > 0)
                    {
                        List<ProdutoViewModel> produtoVM = _mapper.Map<List<ProdutoViewModel>>(produtos.Where(x => produtosMaleta.Contains(x.Id)));
                        // One view model is produced per stored row, not per product: two rows
                        // with IdProduto 10 and codes A and B give two entries, each with
                        // ListaCódigoSubproduto [A, B]. Quantidade and QuantidadeLimite both start
                        // at the stored quantity.
                        var maleta = itens.Join(produtoVM, i => i.IdProduto, p => p.IdProduto, (i, p) => new MinhaMaletaViewModel
                        {
                            ProdutoId = i.IdProduto,
                            CódigoCompletoProduto = i.CodigoProdutoCompleto,
                            ListaCódigoSubproduto = itens.Where(x => x.IdProduto == i.IdProduto).Select(s => s.CodigoProdutoCompleto).ToList(),
                            Produto = p,
                            Quantidade = i.QuantidadeProduto,
                            QuantidadeLimite = i.QuantidadeProduto,
                            DescricaoCorComercial = p.DescricaoCorComercial
                        }).ToList();

                        novaMaleta.AddRange(maleta);
                    }
                }
            }

            ContemItens = novaMaleta.Any();
            VisualizarTotais = novaMaleta.Any();

            AtualizarTotaisDaMinhaMaleta(novaMaleta);

            AlteraçõesNaLista = false;

            return novaMaleta;
        }

        /// <summary>
        /// Looks up the suitcase sync job by group and name and asks Quartz to run it now; the
        /// awaited call covers the trigger request, not the job's completion.
        /// </summary>
        private async Task SincronizarMinhaMaleta()
        {
            GroupMatcher<JobKey> grupoMinhaMaleta = GroupMatcher<JobKey>.GroupEquals("SincronizadoresGrupo.MinhaMaleta");
            var minhaMaleta = await _scheduler.GetJobKeys(grupoMinhaMaleta);
            await _scheduler.TriggerJob(minhaMaleta.FirstOrDefault(x => x.Name == "SincronizaçãoMinhaMaletaProdutosJob"));
        }

        /// <summary>
        /// A non-empty input replaces the contents in code order without touching ContemItens or
        /// VisualizarTotais; only the empty case sets them, to false.
        /// </summary>
        public void AtualizarMaletaEDisparaPropertyChanged(IEnumerable<MinhaMaletaViewModel> repositorio)
        {
            if (repositorio.Any())
            {
                // Callers that pass the list itself hand over a ToList snapshot, so the
                // replacement does not read from the collection it is clearing.
                MaletaProdutos.ReplaceRange(repositorio.OrderBy(x => x.CódigoCompletoProduto));
            }
            else
            {
                MaletaProdutos.Clear();
                ContemItens = MaletaProdutos.Any();
                VisualizarTotais = MaletaProdutos.Any();
            }

            // Raised explicitly so bindings that watch the property, not the collection events,
            // also refresh.
            RaisePropertyChanged(nameof(MaletaProdutos));
            RaisePropertyChanged(nameof(ContemItens));
            RaisePropertyChanged(nameof(VisualizarTotais));
        }

        /// <summary>
        /// Example: two entries of the same ProdutoId with quantities 2 and 3 and ValorTotal 10 and
        /// 15 give TotalPeças 5, ValorTotalMaleta 25 and TotalReferencias 1.
        /// </summary>
        public void AtualizarTotaisDaMinhaMaleta(IEnumerable<MinhaMaletaViewModel> repositorio)
        {
            TotalPeças = repositorio.Sum(x => x.Quantidade);
            ValorTotalMaleta = repositorio.Sum(x => x.ValorTotal);
            TotalReferencias = repositorio.GroupBy(x => x.ProdutoId).Count();
        }

        /// <summary>
        /// Decreasing stops at zero: the quantity check blocks going lower. ContemItens stays false
        /// afterwards because the non-empty update path does not restore it.
        /// </summary>
        private async Task DiminuirProduto(MinhaMaletaViewModel sub)
        {
            ContemItens = false;
            AlteraçõesNaLista = true;
            if (sub.Quantidade > 0)
            {
                // The entry is looked up in MaletaProdutos by full product code, so the change
                // lands on the instance the list holds rather than on the bound argument.
                var item = MaletaProdutos.FirstOrDefault(x => x.CódigoCompletoProduto == sub.CódigoCompletoProduto);
                item.DiminuirQuantidade();
                // Marking the entry selected puts it in the set SalvarAlteracoesMaleta sends to
                // the update page.
                item.Selecionar(true);

                // The list is re-sorted and renotified before the totals are recomputed from the
                // edited quantities.
                AtualizarMaletaEDisparaPropertyChanged(MaletaProdutos.ToList());
                AtualizarTotaisDaMinhaMaleta(MaletaProdutos);
            }
        }

        /// <summary>
        /// Same flow as DiminuirProduto but with no lower-bound check; any cap depends on
        /// AumentarQuantidade itself.
        /// </summary>
        private async Task AumentarProduto(MinhaMaletaViewModel sub)
        {
            ContemItens = false;
            AlteraçõesNaLista = true;
            var item = MaletaProdutos.FirstOrDefault(x => x.CódigoCompletoProduto == sub.CódigoCompletoProduto);
            item.AumentarQuantidade();
            item.Selecionar(true);

            AtualizarMaletaEDisparaPropertyChanged(MaletaProdutos.ToList());
            AtualizarTotaisDaMinhaMaleta(MaletaProdutos);
        }

        /// <summary>
        /// Discards in-memory quantity edits by reloading the stored suitcase, which also rebuilds
        /// totals and clears the selection.
        /// </summary>
        private async Task CancelarEdição()
        {
            ContemItens = true;
            AlteraçõesNaLista = false;
            await InitializeAsync(new NavigationParameters());
        }

        /// <summary>
        /// Only entries whose ProdutoSelecionado flag is set, which the increase and decrease
        /// commands set, go to the modal update page; an empty list opens nothing.
        /// </summary>
        private async Task SalvarAlteracoesMaleta()
        {
            ContemItens = true;
            AlteraçõesNaLista = false;
            if (MaletaProdutos != null && MaletaProdutos.Count > 0)
            {
                var maletaFiltro = MaletaProdutos.Where(x => x.ProdutoSelecionado).ToList();
                await _navigationService.NavigateAsync("MinhaMaletaAtualizacaoPage", new NavigationParameters { { "ItemMaletaSelecionado", maletaFiltro } }, useModalNavigation: true);
            }
        }

        /// <summary>
        /// Starts a fresh MinhaMaletaMovimentoService job each time the list is initialized, unless
        /// IgnorarExecuçãoNosTestes is set.
        /// </summary>
        private async void EnviarMovimentoNaoSincronizado()
        {
            await new MinhaMaletaMovimentoService().StartJob();
        }

        /// <summary>
        /// Requires at least one selected item; otherwise it shows an alert and stays on the page.
        /// </summary>
        private async Task AbirPageParaItensVendido()
        {
            ContemItens = true;
            AlteraçõesNaLista = false;

            if (ItensSelecionadosNaMaleta.Count == 0)
            {
                await _pageDialogService.DisplayAlertAsync("Atenção", "Selecione os itens que deseja vender.", "OK");
            }
            else
            {
                // ToList passes a copy, so later clears of ItensSelecionadosNaMaleta do not empty
                // what the sale page received.
                await _navigationService.NavigateAsync("MinhaMaletaVendaPage", new NavigationParameters { { "ItemMaletaSelecionado", ItensSelecionadosNaMaleta.ToList() } });
            }
        }

        private async Task NavegarParaCatálogoPersonalizado(Guid idCatálogo)
        {
            await _navigationService.NavigateAsync("CatalogoPersonalizadoPage", new NavigationParameters { { "IdCatálogoPersonalizadoSelecionado", idCatálogo } });
        }

        /// <summary>
        /// Navigates only for a non-null product, passing it under the ProdutoSelecionado key.
        /// </summary>
        private async Task NavegarParaDetalhes(ProdutoViewModel produto)
        {
            if (produto != null)
            {
                await _navigationService.NavigateAsync("DetalhesProdutoMaletaPage", new NavigationParameters { { "ProdutoSelecionado", produto } });
            }
        }
    }
}

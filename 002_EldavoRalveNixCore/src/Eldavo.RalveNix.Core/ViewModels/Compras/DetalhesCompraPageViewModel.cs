/*
 * Drives a purchase-detail screen. InitializeAsync fetches the purchase by the id passed in
 * navigation and maps it to view models. It then adds catalogue product data to each item, marks
 * whether a case movement for it is already recorded locally or through the movement service, and
 * computes totals and selection flags. The user fills ItensSelecionados through SelectedCommand or
 * SelecionarTodosCommand, and SalvarAlteracoesCommand passes a copy of the purchase holding only
 * those items to the confirmation page. CancelarAlteracoesCommand reloads from the parameters
 * saved by the last successful load, so it restores nothing unless InitializeAsync has already run
 * with an id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Quartz;
using Xamarin.Forms;
using Eldavo.RalveNix.Core.Models.Enums;
using System.Collections.Generic;
using Eldavo.RalveNix.Core.Models.Extensions;
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Utils;
using AutoMapper;

namespace Eldavo.RalveNix.Core.ViewModels
{
    /// <summary>
    /// Prism calls InitializeAsync with the navigation parameters and OnNavigatedTo when the page
    /// is shown.
    /// </summary>
    public class DetalhesCompraPageViewModel : BindableBase, INavigatedAware, IInitializeAsync
    {
        private readonly IProdutosRepositório _produtosRepositório;
        private readonly IPageDialogService _pageDialogService;
        private readonly IScheduler _scheduler;
        private readonly INavigationService _navigationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMapper _mapper;
        private readonly ICoresLetrasSantosRepositório _coresLetrasSantosRepositório;
        private readonly IDistribuidorAPIService _distribuidorService;
        private readonly IMinhaMaletaMovimentoRepositório _minhaMaletaMovimentoRepositório;
        private readonly IMinhaMaletaRepositório _minhaMaletaRepositório;
        private readonly IMinhaMaletaMovimentoCompraService<MinhaMaletaMovimento, MinhaMaletaMovimentoCompraDTO> _movimentoCompraService;
        private CompraDetalheConsultoraViewModel _detalheCompra;
        private int _totalPeças;
        private decimal _valorTotalCompra;
        private bool _contemItens;
        private bool _visualizarTotais;
        private ObservableCollection<CompraItemConsultoraViewModel> _itensSelecionados;
        private bool _ignorarExecuçãoNosTestes;
        private string _textoToast;
        private ICommand _selecionarTodosCommand;
        private ICommand _salvarAlteracoesCommand;
        /// <summary>
        /// Starts true so selection stays enabled until InitializeAsync computes the real value.
        /// </summary>
        private bool _habilitarSelecaoDeProdutos = true;
        private bool _podeAdicionarNaMaleta = true;
        /// <summary>
        /// Holds the last parameters that carried IdCompraSelecionada, so CancelarEdição can repeat
        /// the same load.
        /// </summary>
        private INavigationParameters _parametrosInicializacao;

        public CompraDetalheConsultoraViewModel DetalheCompra
        {
            get { return _detalheCompra; }
            set
            {
                if (Equals(_detalheCompra, value))
                {
                    return;
                }

                _detalheCompra = value;
                OnPropertyChanged(nameof(DetalheCompra));
            }
        }

        public int TotalPeças
        {
            get { return _totalPeças; }
            set
            {
                if (_totalPeças == value)
                {
                    return;
                }

                _totalPeças = value;
                OnPropertyChanged(nameof(TotalPeças));
            }
        }

        public decimal ValorTotalCompra
        {
            get { return _valorTotalCompra; }
            set
            {
                if (decimal.Equals(_valorTotalCompra, value))
                {
                    return;
                }

                _valorTotalCompra = value;
                OnPropertyChanged(nameof(ValorTotalCompra));
            }
        }

        public bool ContemItens
        {
            get { return _contemItens; }
            set
            {
                if (_contemItens == value)
                {
                    return;
                }

                _contemItens = value;
                OnPropertyChanged(nameof(ContemItens));
            }
        }

        public bool VisualizarTotais
        {
            get { return _visualizarTotais; }
            set
            {
                if (_visualizarTotais == value)
                {
                    return;
                }

                _visualizarTotais = value;
                OnPropertyChanged(nameof(VisualizarTotais));
            }
        }

        public ObservableCollection<CompraItemConsultoraViewModel> ItensSelecionados
        {
            get { return _itensSelecionados; }
            set
            {
                if (Equals(_itensSelecionados, value))
                {
                    return;
                }

                _itensSelecionados = value;
                OnPropertyChanged(nameof(ItensSelecionados));
            }
        }

        public bool IgnorarExecuçãoNosTestes
        {
            get { return _ignorarExecuçãoNosTestes; }
            set
            {
                if (_ignorarExecuçãoNosTestes == value)
                {
                    return;
                }

                _ignorarExecuçãoNosTestes = value;
                OnPropertyChanged(nameof(IgnorarExecuçãoNosTestes));
            }
        }

        public bool HabilitarSelecaoDeProdutos
        {
            get { return _habilitarSelecaoDeProdutos; }
            set
            {
                if (_habilitarSelecaoDeProdutos == value)
                {
                    return;
                }

                _habilitarSelecaoDeProdutos = value;
                OnPropertyChanged(nameof(HabilitarSelecaoDeProdutos));
            }
        }

        public bool PodeAdicionarNaMaleta
        {
            get { return _podeAdicionarNaMaleta; }
            set
            {
                if (_podeAdicionarNaMaleta == value)
                {
                    return;
                }

                _podeAdicionarNaMaleta = value;
                OnPropertyChanged(nameof(PodeAdicionarNaMaleta));
            }
        }

        public string TextoToast
        {
            get { return _textoToast; }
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

        public ICommand SelecionarTodosCommand
        {
            get { return _selecionarTodosCommand; }
            set
            {
                if (Equals(_selecionarTodosCommand, value))
                {
                    return;
                }

                _selecionarTodosCommand = value;
                OnPropertyChanged(nameof(SelecionarTodosCommand));
            }
        }

        public ICommand SalvarAlteracoesCommand
        {
            get { return _salvarAlteracoesCommand; }
            set
            {
                if (Equals(_salvarAlteracoesCommand, value))
                {
                    return;
                }

                _salvarAlteracoesCommand = value;
                OnPropertyChanged(nameof(SalvarAlteracoesCommand));
            }
        }

        public ICommand CancelarAlteracoesCommand { get; }

        /// <summary>
        /// A new command is built on every read. Running it replaces ItensSelecionados with the
        /// view's current selection, in the order the view gives. Each element is cast with as.
        /// </summary>
        public ICommand SelectedCommand => new Command<IList<object>>(async x => { ItensSelecionados.Clear(); foreach (var element in x) { var obj = element as CompraItemConsultoraViewModel; ItensSelecionados.Add(obj); } });

        public DetalhesCompraPageViewModel(INavigationService navigationService, IScheduler scheduler, IEventAggregator eventAggregator, IPageDialogService pageDialogService, IProdutosRepositório produtosRepositório, IMapper mapper, ICoresLetrasSantosRepositório coresLetrasSantosRepositório, IDistribuidorAPIService distribuidorService, IMinhaMaletaMovimentoRepositório minhaMaletaMovimentoRepositório, IMinhaMaletaRepositório minhaMaletaRepositório, IMinhaMaletaMovimentoCompraService<MinhaMaletaMovimento, MinhaMaletaMovimentoCompraDTO> movimentoCompraService)
        {
            _scheduler = scheduler;
            _pageDialogService = pageDialogService;
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _mapper = mapper;
            _produtosRepositório = produtosRepositório;
            _movimentoCompraService = movimentoCompraService;
            // An empty purchase gives bindings a non-null object before InitializeAsync finishes.
            DetalheCompra = new CompraDetalheConsultoraViewModel();
            CancelarAlteracoesCommand = new Command(async () => await CancelarEdição());
            SelecionarTodosCommand = new Command(async () => await SelecionarTodosItens());
            SalvarAlteracoesCommand = new Command(async () => await SalvarAlteracoesMaleta());
            ItensSelecionados = new ObservableCollection<CompraItemConsultoraViewModel>();
            _coresLetrasSantosRepositório = coresLetrasSantosRepositório;
            _distribuidorService = distribuidorService;
            _minhaMaletaMovimentoRepositório = minhaMaletaMovimentoRepositório;
            _minhaMaletaRepositório = minhaMaletaRepositório;
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // Runs only when the id key is present. Otherwise nothing changes, and that includes
            // the case where CancelarEdição falls back to empty parameters.
            if (parameters?.ContainsKey("IdCompraSelecionada") ?? false)
            {
                // The parameters are saved before any await, so a later cancel reloads this same
                // purchase.
                _parametrosInicializacao = parameters;
                var id = parameters.GetValueOrDefault<string>("IdCompraSelecionada");
                var dto = await _distribuidorService.ObterDetalhesDaCompraPeloId(id);
                var compraDetalhe = _mapper.Map<CompraDetalheConsultoraViewModel>(dto);
                DetalheCompra = compraDetalhe;
                // Any earlier selection is dropped because the item instances are about to be
                // replaced.
                ItensSelecionados.Clear();
                if (DetalheCompra != null)
                {
                    // Movements are keyed by distributor id and origin id joined by a hyphen, e.g.
                    // distributor 7 and origin 42 give "7-42".
                    var idOrigem = $"{DetalheCompra.IdDistribuidor}-{DetalheCompra.IdOrigem}";
                    var movimentosCompraDB = await _minhaMaletaMovimentoRepositório.ObterMovimentosPorIdOrigem(idOrigem, MinhaMaletaTipoMovimentoEnum.compra);
                    var movimentosCompraApi = await _movimentoCompraService.ObterDadosMaisRecentesPorIdOrigem(idOrigem);
                    var filtros = new ProdutosRequestDTO(0, 100);
                    filtros.CodigosProduto = DetalheCompra.Itens.Select(x => x.IdProduto).ToList();
                    // Only catalogue products whose codes match the purchase items are requested.
                    // An item whose product is not returned falls into the placeholder branch
                    // below.
                    var listaProdutos = _mapper.Map<List<ProdutoViewModel>>(await _produtosRepositório.ObterProdutosOnlineFiltros(filtros, 1, 50));
                    for (var i = 0; i < DetalheCompra.Itens.Count; i++)
                    {
                        var produto = listaProdutos.FirstOrDefault(x => x.CódigoProduto == DetalheCompra.Itens[i].IdProduto);
                        // Only items with a returned product that has a positive code are linked
                        // to it.
                        if (produto != null && produto.CódigoProduto > 0)
                        {
                            DetalheCompra.Itens[i].Produto = produto;
                            var produtosMovimentoCompraDB = movimentosCompraDB.Exists(x => x.CodigoProdutoCompleto == DetalheCompra.Itens[i].CódigoCompletoProduto);
                            var produtosMovimentoCompraApi = movimentosCompraApi.ToList().Exists(x => x.CodigoProdutoCompleto == DetalheCompra.Itens[i].CódigoCompletoProduto);
                            // An item counts as already sent when its full product code is found
                            // among the local movements or, if not there, among the service's most
                            // recent movements.
                            DetalheCompra.Itens[i].MovimentacaoEnviada = produtosMovimentoCompraDB ? produtosMovimentoCompraDB : produtosMovimentoCompraApi;
                            DetalheCompra.Itens[i].Produto.ImagemPrincipalEstatica = DetalheCompra.Itens[i].Produto.ImagemPrincipal;
                        }
                        else
                        {
                            // The placeholder, titled Material de apoio, is marked not selectable,
                            // so SelecionarTodosItens leaves it out and it sorts after the
                            // selectable items.
                            DetalheCompra.Itens[i].Produto = new ProdutoViewModel { Título = "Material de apoio", ImagemPrincipalEstatica = "" };
                            DetalheCompra.Itens[i].Selecionavel = false;
                        }

                    }
                    bool temItensSelecionáveis = DetalheCompra.Itens.Any(x => x.Selecionavel);
                    var itensSelecionadosPendentes = DetalheCompra.Itens.Any(x => !x.MovimentacaoEnviada);
                    // Both conditions must hold. For example, if every item is already sent,
                    // selection is disabled even though some items are selectable.
                    HabilitarSelecaoDeProdutos = temItensSelecionáveis & itensSelecionadosPendentes;
                    // Adding to the case is allowed only for purchases dated on or after a fixed
                    // cutoff. Both sides are compared by date only.
                    PodeAdicionarNaMaleta = DetalheCompra.DataDaCompra.Date >= DateTime.Parse("2023-05-01").Date;
                    // Totals are computed before AtualizarEDisparaPropertyChanged reorders the
                    // items. Reordering changes neither counts nor sums.
                    AtualizarTotais(DetalheCompra);
                    AtualizarEDisparaPropertyChanged(DetalheCompra);
                }
                else
                {
                    // A null mapping result still gives the view an empty purchase rather than
                    // null.
                    AtualizarEDisparaPropertyChanged(new CompraDetalheConsultoraViewModel());
                }
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            var exibirPopup = parameters.GetValue<bool>("ExibirPopup");
            if (exibirPopup)
            {
                await _pageDialogService.DisplayAlertAsync(
                    Resources.AppResources.Atenção,
                    Resources.AppResources.AdicionadoAMaletaComSucesso,
                    Resources.AppResources.Ok);
            }
        }

        private async Task<ProdutoViewModel> BuscarProdutoNoBanco(string codigoProdutoCompleto)
        {
            if (!string.IsNullOrWhiteSpace(codigoProdutoCompleto))
            {
                var codigoProduto = string.IsNullOrEmpty(codigoProdutoCompleto) ? 0 : int.Parse(codigoProdutoCompleto?.Substring(0, 6) + codigoProdutoCompleto?.Substring(8, 2));
                var produto = await _produtosRepositório.ObterProduto(codigoProduto);
                if (produto != null)
                {
                    return _mapper.Map<ProdutoViewModel>(produto);
                }
            }

            return new ProdutoViewModel();
        }

        /// <summary>
        /// Sets DetalheCompra and reorders its items so selectable ones come first, since
        /// descending order on a bool puts true before false. A null item list becomes an empty
        /// one. DetalheCompra and ContemItens are notified explicitly, even when the setter skipped
        /// its notification because the same reference was assigned.
        /// </summary>
        public void AtualizarEDisparaPropertyChanged(CompraDetalheConsultoraViewModel repositorio)
        {
            if (repositorio != null)
            {
                DetalheCompra = repositorio;
                DetalheCompra.Itens = DetalheCompra.Itens != null ? DetalheCompra.Itens.OrderByDescending(x => x.Selecionavel).ToList() : new List<CompraItemConsultoraViewModel>();
            }
            else
            {
                DetalheCompra = null;
            }
            this.RaisePropertyChanged(nameof(this.DetalheCompra));
            this.RaisePropertyChanged(nameof(this.ContemItens));
        }

        /// <summary>
        /// TotalPeças is the sum of item quantities, e.g. 2, 1 and 3 give 6. ValorTotalCompra
        /// copies the purchase total rather than adding up items. A null or empty item list gives 0
        /// pieces and both flags false. The argument itself must not be null.
        /// </summary>
        public void AtualizarTotais(CompraDetalheConsultoraViewModel repositorio)
        {
            TotalPeças = repositorio.Itens == null ? 0 : repositorio.Itens.Sum(x => x.Quantidade);
            ValorTotalCompra = repositorio.ValorTotal;
            ContemItens = repositorio.Itens != null && repositorio.Itens.Any();
            VisualizarTotais = repositorio.Itens != null && repositorio.Itens.Any();            
        }

        private async Task CancelarEdição()
        {
            // ContemItens is set before the reload. The reload clears the selection, because
            // InitializeAsync empties ItensSelecionados.
            ContemItens = true;
            await InitializeAsync(_parametrosInicializacao ?? new NavigationParameters());
        }

        private async Task SelecionarTodosItens()
        {
            ItensSelecionados.Clear();
            // Picks only items that are selectable and not yet sent, which skips placeholders and
            // items that already have a recorded movement.
            ItensSelecionados.AddRange(DetalheCompra.Itens.Where(x => x.Selecionavel && !x.MovimentacaoEnviada));
        }

        private async Task SalvarAlteracoesMaleta()
        {
            ContemItens = true;
            // With nothing selected, the user gets an alert and navigation does not happen.
            if (ItensSelecionados.Count == 0)
            {
                await _pageDialogService.DisplayAlertAsync("Atenção", "Selecione os itens que deseja inserir na maleta.", "OK");
            }
            else
            {
                // Only the copy's item list is replaced by the selection before it is passed under
                // the ListaItensComprasSelecionadas key.
                var detalhesCompra = (CompraDetalheConsultoraViewModel)DetalheCompra.Clone();
                detalhesCompra.Itens = ItensSelecionados.ToList();
                await _navigationService.NavigateAsync("DetalhesCompraConfirmacaoPage", new NavigationParameters { { "ListaItensComprasSelecionadas", detalhesCompra } });
            }
        }
    }
}

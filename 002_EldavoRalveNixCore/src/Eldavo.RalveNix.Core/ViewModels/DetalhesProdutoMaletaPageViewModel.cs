/*
 * Drives a product detail page where the user sets how many pieces of each size go into the maleta
 * and then saves the changes. InitializeAsync takes the product from the navigation parameters and
 * loads fuller data when needed. It also starts a background stock query and merges the quantities
 * already saved in the maleta into Produto.ItensMaletas and the ItensParaMaleta list. The increase
 * and decrease commands keep ItensParaMaleta, TotalPeças and TotalValor in step.
 * AdicionarAMaletaCommand then walks ItensParaMaleta, inserts, updates or deletes each entry in
 * the maleta repository, records a movement for it, and navigates back.
 */
using AutoMapper;
using MvvmHelpers;
using Nito.Mvvm;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.RecursosAparelho;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using DryIoc.ImTools;
using Eldavo.RalveNix.Core.Seguranca;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions.Abstractions;

namespace Eldavo.RalveNix.Core.ViewModels
{
    /// <summary>
    /// Prism calls InitializeAsync with the navigation parameters when the page is opened, and
    /// calls OnNavigatedTo and OnNavigatedFrom as the page is shown and left.
    /// </summary>
    public class DetalhesProdutoMaletaPageViewModel : BindableBase, INavigatedAware, IInitializeAsync
    {
        private readonly IMinhaMaletaRepositório _minhaMaletaRepositório;
        private readonly IProdutosRepositório _produtosRepositório;
        private readonly IProdutosResumidosRepositório _produtosResumidosRepositório;
        private readonly IMapper _mapper;
        private readonly INavigationService _navigationService;
        private readonly IGaleriaFotos _galeriaFotos;
        private readonly Plugin.Permissions.Abstractions.IPermissions _permissions;
        private readonly IPageDialogService _pageDialogService;
        private readonly IFotoDownloader _fotoDownloader;
        private readonly ICompartilhadorProduto _compartilhadorProduto;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDadosEstoqueService _dadosEstoqueService;
        private readonly IPreferences _preferences;
        private readonly IUserSession _userSession;
        /// <summary>
        /// The stock continuation in CarregarDadosDoEstoqueDoProduto runs on this scheduler, so its
        /// property changes are raised in that scheduler's context.
        /// </summary>
        private readonly TaskScheduler _taskScheduler;
        private readonly EldavoAppStoreLogger _appStoreLogger;
        private readonly IMinhaMaletaMovimentoRepositório _minhaMaletaMovimentoRepositório;

        private ProdutoViewModel produto;
        /// <summary>
        /// Notifies only when a different instance is assigned. Changes made inside the same
        /// instance, such as sizes, quantities or stock data, need an explicit
        /// RaisePropertyChanged, as InitializeAsync and the stock continuation do.
        /// </summary>
        public ProdutoViewModel Produto
        {
            get => produto;
            set
            {
                if (Equals(produto, value))
                    return;

                produto = value;
                OnPropertyChanged(nameof(Produto));
            }
        }

        private bool habilitaAnimaçãoCarousel;
        public bool HabilitaAnimaçãoCarousel
        {
            get => habilitaAnimaçãoCarousel;
            set
            {
                if (habilitaAnimaçãoCarousel == value)
                    return;

                habilitaAnimaçãoCarousel = value;
                OnPropertyChanged(nameof(HabilitaAnimaçãoCarousel));
            }
        }

        private Command fecharDetalhesCommand;
        public Command FecharDetalhesCommand
        {
            get => fecharDetalhesCommand;
            set
            {
                if (Equals(fecharDetalhesCommand, value))
                    return;

                fecharDetalhesCommand = value;
                OnPropertyChanged(nameof(FecharDetalhesCommand));
            }
        }

        private int imagemSelecionada;
        public int ImagemSelecionada
        {
            get => imagemSelecionada;
            set
            {
                if (imagemSelecionada == value)
                    return;

                imagemSelecionada = value;
                OnPropertyChanged(nameof(ImagemSelecionada));
            }
        }

        private bool carregandoDadosEstoque;
        public bool CarregandoDadosEstoque
        {
            get => carregandoDadosEstoque;
            set
            {
                if (carregandoDadosEstoque == value)
                    return;

                carregandoDadosEstoque = value;
                OnPropertyChanged(nameof(CarregandoDadosEstoque));
            }
        }

        private string textoToast;
        public string TextoToast
        {
            get => textoToast;
            set
            {
                if (string.Equals(textoToast, value, StringComparison.Ordinal))
                    return;

                textoToast = value;
                OnPropertyChanged(nameof(TextoToast));
            }
        }

        private int totalPeças;
        /// <summary>
        /// Running count of pieces across all sizes. It is seeded from the summed ItensMaletas
        /// quantities and moves by exactly one on each increase or accepted decrease.
        /// </summary>
        public int TotalPeças
        {
            get => totalPeças;
            set
            {
                if (totalPeças == value)
                    return;

                totalPeças = value;
                OnPropertyChanged(nameof(TotalPeças));
            }
        }

        private decimal totalValor;
        public decimal TotalValor
        {
            get => totalValor;
            set
            {
                if (decimal.Equals(totalValor, value))
                    return;

                totalValor = value;
                OnPropertyChanged(nameof(TotalValor));
            }
        }

        private bool eAcessoBrasil;

        /// <summary>
        /// Set at the end of InitializeAsync from the bool returned by
        /// _appStoreLogger.ObterCulturaMoeda.
        /// </summary>
        public bool EAcessoBrasil
        {
            get { return eAcessoBrasil; }
            set {
                if (eAcessoBrasil == value)
                    return;

                eAcessoBrasil = value;
                OnPropertyChanged(nameof(EAcessoBrasil));
            }
        }

        public AsyncCommand AdicionarAMaletaCommand { get; }

        private bool éProdutoResumido;
        public bool ÉProdutoResumido
        {
            get => éProdutoResumido;
            set
            {
                if (éProdutoResumido == value)
                    return;

                éProdutoResumido = value;
                this.OnPropertyChanged(nameof(ÉProdutoResumido));
            }
        }

        public ICommand DiminuirProdutoDoCarrinhoCommand { get; }

        public ICommand AumentarProdutoDoCarrinhoCommand { get; }

        private ObservableRangeCollection<ItensMaletaViewModel> itensParaMaleta;
        /// <summary>
        /// Pending changes for the maleta, one entry per full product code. InitializeAsync seeds
        /// it with the sizes already saved, and AumentarProduto adds other sizes on their first
        /// increase. AdicionarProdutoAMaleta persists every entry, including ones brought down to
        /// zero.
        /// </summary>
        public ObservableRangeCollection<ItensMaletaViewModel> ItensParaMaleta
        {
            get => itensParaMaleta;
            set
            {
                if (Equals(itensParaMaleta, value))
                    return;

                itensParaMaleta = value;
                OnPropertyChanged(nameof(ItensParaMaleta));
            }
        }

        private ObservableRangeCollection<int> contadorDeTamanhosSelecionados;
        private ObservableRangeCollection<int> ContadorDeTamanhosSelecionados
        {
            get => contadorDeTamanhosSelecionados;
            set
            {
                if (Equals(contadorDeTamanhosSelecionados, value))
                    return;

                contadorDeTamanhosSelecionados = value;
                OnPropertyChanged(nameof(ContadorDeTamanhosSelecionados));
            }
        }

        public DetalhesProdutoMaletaPageViewModel(IProdutosRepositório produtosRepositório,
            IMapper mapper,
            EldavoAppStoreLogger appStoreLogger,
            INavigationService navigationService,
            IGaleriaFotos galeriaFotos,
            Plugin.Permissions.Abstractions.IPermissions permissions,
            IPageDialogService pageDialogService,
            IFotoDownloader fotoDownloader,
            ICompartilhadorProduto compartilhadorProduto,
            IEventAggregator eventAggregator,
            IDadosEstoqueService dadosEstoqueService,
            IProdutosResumidosRepositório produtosResumidosRepositório,
            IMinhaMaletaRepositório minhaMaletaRepositório,
            IPreferences preferências,
            IMinhaMaletaMovimentoRepositório minhaMaletaMovimentoRepositório,
            IPreferences preferences,
            TaskScheduler taskScheduler = null,
            IUserSession userSession = null)
        {
            _produtosRepositório = produtosRepositório;
            _produtosResumidosRepositório = produtosResumidosRepositório;
            _mapper = mapper;
            _navigationService = navigationService;
            _galeriaFotos = galeriaFotos;
            _permissions = permissions;
            _pageDialogService = pageDialogService;
            _fotoDownloader = fotoDownloader;
            _compartilhadorProduto = compartilhadorProduto;
            _eventAggregator = eventAggregator;
            _dadosEstoqueService = dadosEstoqueService;
            // Without an injected scheduler, the synchronization context current during
            // construction is captured. TaskScheduler.FromCurrentSynchronizationContext throws
            // InvalidOperationException when there is no current context.
            _taskScheduler = taskScheduler ?? TaskScheduler.FromCurrentSynchronizationContext();
            _appStoreLogger = appStoreLogger;
            _minhaMaletaRepositório = minhaMaletaRepositório;
            _minhaMaletaMovimentoRepositório = minhaMaletaMovimentoRepositório;

            // Leaves the page without saving anything held in ItensParaMaleta.
            FecharDetalhesCommand = new Command(async () => { await _navigationService.GoBackAsync(); });

            AdicionarAMaletaCommand = new AsyncCommand(async () => { await AdicionarProdutoAMaleta(); });

            _preferences = preferences;
            _userSession = userSession;

            // Both commands receive the size row bound in the view and change its quantity. The
            // matching ItensParaMaleta entry is then kept in step by the handler.
            DiminuirProdutoDoCarrinhoCommand = new Command<ItensMaletaViewModel>(async (ItensMaletaViewModel sub) =>
            {
                await DiminuirProduto(sub);
            });

            AumentarProdutoDoCarrinhoCommand = new Command<ItensMaletaViewModel>(async (ItensMaletaViewModel sub) =>
            {
                await AumentarProduto(sub);
            });
            // Created up front so InitializeAsync and the commands can add entries without null
            // checks.
            ItensParaMaleta = new ObservableRangeCollection<ItensMaletaViewModel>();
        }

        private async Task DiminuirProduto(ItensMaletaViewModel sub)
        {
            // A size already at zero is left untouched, so TotalPeças and TotalValor only drop
            // when a piece is actually removed.
            if (sub.Quantidade > 0)
            {
                var subAuxiliar = new ItensMaletaViewModel { CódigoCompletoProduto = sub.CódigoCompletoProduto };

                sub.DiminuirQuantidadeCarrinho();

                // Copies the reduced quantity onto the ItensParaMaleta entry with the same full
                // code, so the save step sees it.
                ItensParaMaleta.FirstOrDefault(x => x.CódigoCompletoProduto == sub.CódigoCompletoProduto).Quantidade = sub.Quantidade;

                TotalPeças = TotalPeças - 1;
                // The total is recomputed from the piece count rather than adjusted. Going from 3
                // to 2 pieces with PreçoPromoção 40 gives 80. The ?? applies to the product, so a
                // promotion without a promotional price yields 0. Otherwise the result is Preço
                // times 2.
                TotalValor = Produto.ÉPromoção ? (decimal)TotalPeças * Produto.PreçoPromoção ?? 0 : Produto.Preço * TotalPeças;
            }
        }

        private async Task AumentarProduto(ItensMaletaViewModel sub)
        {
            var subAuxiliar = new ItensMaletaViewModel { CódigoCompletoProduto = sub.CódigoCompletoProduto };

            sub.AumentarQuantidade();

            // A size that already has a pending entry just gets its quantity refreshed. Otherwise
            // a new entry carrying only the code and the quantity is appended.
            if (ItensParaMaleta.Count(x => x.CódigoCompletoProduto == sub.CódigoCompletoProduto) > 0)
            {
                ItensParaMaleta.FirstOrDefault(x => x.CódigoCompletoProduto == sub.CódigoCompletoProduto).Quantidade = sub.Quantidade;

                TotalPeças = TotalPeças + 1;
                TotalValor = Produto.ÉPromoção ? (decimal)TotalPeças * Produto.PreçoPromoção ?? 0 : Produto.Preço * TotalPeças;
            }
            else
            {
                // For example, the first increase on a size at 0 leaves sub.Quantidade at 1, and a
                // new entry with quantity 1 is added.
                subAuxiliar.Quantidade = sub.Quantidade;

                ItensParaMaleta.Add(subAuxiliar);

                TotalPeças = TotalPeças + 1;
                TotalValor = Produto.ÉPromoção ? (decimal)TotalPeças * Produto.PreçoPromoção ?? 0 : Produto.Preço * TotalPeças;
            }
        }

        /// <summary>
        /// Each pending entry is handled against the maleta repository in turn. An existing line is
        /// deleted at zero or updated otherwise, and a new line is inserted only when above zero.
        /// Each change records a movement before the page goes back.
        /// </summary>
        private async Task AdicionarProdutoAMaleta()
        {
            foreach (var item in ItensParaMaleta)
            {
                var existeProdutoNaMaleta = await _minhaMaletaRepositório.ExisteProdutoNaMaleta(item.CódigoCompletoProduto);

                if (existeProdutoNaMaleta)
                {
                    // The stored quantity is read before the change, so the movement can record
                    // both the old and the new value.
                    var quantidadeAnterior = (await _minhaMaletaRepositório.ObterProdutoDaMaleta(item.CódigoCompletoProduto)).QuantidadeProduto;

                    // A quantity of zero removes the line from the maleta instead of storing zero.
                    if (item.Quantidade == 0)
                    {
                        await _minhaMaletaRepositório.ExcluirProdutoDaMinhaMaleta(item.CódigoCompletoProduto);
                        await SalvarMovimentoMaleta(item, MinhaMaletaTipoMovimentoEnum.AlterarEstoque, quantidadeAnterior);
                    }
                    else
                    {
                        _ = await _minhaMaletaRepositório.AtualizarEstoqueNoProdutoDaMaleta(item.CódigoCompletoProduto, item.Quantidade);
                        await SalvarMovimentoMaleta(item, MinhaMaletaTipoMovimentoEnum.AlterarEstoque, quantidadeAnterior);
                    }
                }
                else
                {
                    // Sizes never saved in the maleta and still at zero are skipped entirely, and
                    // no movement is written for them.
                    if (item.Quantidade > 0)
                    {
                        _ = await _minhaMaletaRepositório.AdicionarProdutoMinhaMaleta(item.ProdutoId, item.CódigoCompletoProduto, item.Quantidade);
                        // No previous quantity is passed here, so SalvarMovimentoMaleta stores the
                        // new quantity as both old and new.
                        await SalvarMovimentoMaleta(item, MinhaMaletaTipoMovimentoEnum.InserirEstoque);
                    }
                }
            }

            // Reached only after every entry is processed. An exception in any repository call
            // ends the method before navigation.
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Checks the permission first and prompts only when it is not already granted. The status
        /// returned is the result of that prompt, or the granted status.
        /// </summary>
        private async Task<Plugin.Permissions.Abstractions.PermissionStatus> SolicitarPermissãoPorPlataforma<T>() where T : Plugin.Permissions.BasePermission, new()
        {
            var status = await _permissions.CheckPermissionStatusAsync<T>();
            if (status != PermissionStatus.Granted)
                status = await _permissions.RequestPermissionAsync<T>();

            return status;
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // Without this parameter nothing is loaded and Produto stays null.
            if (!parameters.ContainsKey("ProdutoSelecionado"))
                return;

            var produtoSelecionado = parameters.GetValue<ProdutoViewModel>("ProdutoSelecionado");
            // A product with no subproducts is treated as not fully loaded and is fetched again
            // from the repository.
            if (!(produtoSelecionado.Subprodutos?.Any() ?? false))
            {
                //Essa primeira parte do código tem o intuito de carregar os dados detalhados do produto quando ele tiver sido selecionado em outras telas
                //que não carregam essa propriedade inicialmente por motivos de otimização.
                Produto = await CarregarProdutoCompleto(produtoSelecionado);
            }
            else
            {
                Produto = produtoSelecionado;
            }

            // Produto is null here when CarregarProdutoCompleto found no entity. In that case the
            // summarized product is used and the stock and size loading is skipped.
            if (Produto != null)
            {
                await CarregarEntidadesRelacionadasDoProduto();

                CarregarDadosDoEstoqueDoProduto();
            }
            else
            {
                //Carregando os mesmos dados disponíveis na tela de produtos agrupados
                var produtoResumido = await _produtosResumidosRepositório.ObterProdutoResumido(produtoSelecionado.IdProduto);
                Produto = _mapper.Map<ProdutoViewModel>(produtoResumido);
                ÉProdutoResumido = true;
            }

            // Reads the lines already saved in the maleta for this product, to merge their
            // quantities into the size rows.
            var produtosMinhaMaleta = await _minhaMaletaRepositório.ObterProdutoCompletoDaMaleta(Produto.IdProduto);

            var itens = produtosMinhaMaleta;

            // Each size row whose full code matches a saved line takes its stored quantity. A
            // matching pending entry is also added, so unchanged sizes are written back on save.
            Produto.ItensMaletas.ToList().ForEach(prod =>
            {
                var itemEmMaleta = itens.Where(x => x.CodigoProdutoCompleto == prod.CódigoCompletoProduto).FirstOrDefault();

                if (itemEmMaleta != null)
                {
                    prod.Quantidade = itemEmMaleta.QuantidadeProduto;
                    prod.CódigoCompletoProduto = itemEmMaleta.CodigoProdutoCompleto;

                    this.ItensParaMaleta.Add(new ItensMaletaViewModel
                    {
                        Quantidade = itemEmMaleta.QuantidadeProduto,
                        CódigoCompletoProduto = itemEmMaleta.CodigoProdutoCompleto
                    });
                }
            });

            // For example, saved quantities of 2 for one size and 1 for another give TotalPeças 3.
            // TotalValor is then priced as in the commands.
            TotalPeças = Produto.ItensMaletas.Sum(x => x.Quantidade);
            TotalValor = Produto.ÉPromoção ? (decimal)TotalPeças * Produto.PreçoPromoção ?? 0 : Produto.Preço * TotalPeças;

            // Needed because the quantities changed inside the same Produto instance, which the
            // setter would not announce.
            RaisePropertyChanged(nameof(Produto));
            // The carousel animation is turned on only after the product data is in place.
            HabilitaAnimaçãoCarousel = true;

            EAcessoBrasil = await _appStoreLogger.ObterCulturaMoeda();
        }

        private async Task CarregarEntidadesRelacionadasDoProduto()
        {
            // Sizes are fetched only when the product already lists some. The list is replaced
            // only when the repository returns a non-empty result, so existing sizes survive an
            // empty reply.
            if (Produto.Tamanhos.Count > 0)
            {
                var tamanhos = (await _produtosRepositório.ObterTamanhos(Produto.IdProduto)).ToList();
                if (tamanhos != null && tamanhos.Any())
                {
                    Produto.Tamanhos.ReplaceRange(tamanhos);
                }
            }

            // The size rows are rebuilt as a new collection mapped from Tamanhos. Quantities saved
            // in the maleta are merged in later by InitializeAsync.
            Produto.ItensMaletas = new ObservableRangeCollection<ItensMaletaViewModel>();
            Produto.ItensMaletas.ReplaceRange(_mapper.Map<List<ItensMaletaViewModel>>(Produto.Tamanhos));
        }

        private async Task<ProdutoViewModel> CarregarProdutoCompleto(ProdutoViewModel produtoSelecionado)
        {
            ProdutoViewModel produtoViewModel = null;
            Models.Produto produtoEntity;

            // A positive id selects the product directly. Otherwise the first product with the
            // same product code is used.
            if (produtoSelecionado?.IdProduto > 0)
                produtoEntity = await _produtosRepositório.ObterProduto(produtoSelecionado.IdProduto);
            else
                produtoEntity = await _produtosRepositório.ObterPrimeiroProdutoPorCódigo(produtoSelecionado.CódigoProduto);

            if (produtoEntity != null)
            {
                produtoViewModel = _mapper.Map<ProdutoViewModel>(produtoEntity);
                // Colors are appended to whatever the mapper already put in Cores, while related
                // sets and similar products replace their collections.
                produtoViewModel.Cores.AddRange(_mapper.Map<List<ProdutoViewModel>>(produtoEntity.Cores));
                produtoViewModel.ConjuntosRelacionados.ReplaceRange(_mapper.Map<List<ProdutoViewModel>>(produtoEntity.ConjuntosRelacionados));
                produtoViewModel.Similares.ReplaceRange(_mapper.Map<List<ProdutoViewModel>>(produtoEntity.Similares));
            }

            // Returns null when no entity was found, which makes InitializeAsync fall back to the
            // summarized product.
            return produtoViewModel;
        }

        /// <summary>
        /// Publishing true when leaving reverses the false published in OnNavigatedTo.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            _eventAggregator
                .GetEvent<HabilitarGestoMenuEvent>()
                .Publish(true);
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator
                .GetEvent<HabilitarGestoMenuEvent>()
                .Publish(false);

            if (parameters != null && parameters.ContainsKey("ProdutoAdicionadoEmCatálogosPersonalizados")
                && parameters.GetValue<bool>("ProdutoAdicionadoEmCatálogosPersonalizados"))
            {
                // The text is assigned before ExibirToastEvent is published, so whatever shows the
                // toast on that event can read the new text.
                TextoToast = AppResources.ProdutoAdicionadoComSucesso;

                _eventAggregator
                        .GetEvent<ExibirToastEvent>()
                        .Publish();
            }
        }

        /// <summary>
        /// Esse método carrega os dados de estoque do produto caso ele não tenha sido carregado
        /// previamente (na lista de produtos por exemplo).
        /// </summary>
        private void CarregarDadosDoEstoqueDoProduto()
        {
            // Does nothing when stock data is already present on the product.
            if (Produto.DadosEstoque == null)
            {
                CarregandoDadosEstoque = true;

                // The stock query is not awaited, so InitializeAsync continues while it runs. The
                // continuation later swaps in the returned product instance.
                _dadosEstoqueService.ObterDadosDoEstoque(Produto, true)
                    .ContinueWith(async (produtoVmComDadosEstoque) =>
                    {
                        try
                        {
                            // Awaiting the finished task inside the continuation rethrows its
                            // failure, which is reported to Crashes while Produto keeps its
                            // previous value.
                            Produto = await produtoVmComDadosEstoque;
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }

                        // The loading flag is cleared on both success and failure.
                        CarregandoDadosEstoque = false;

                        RaisePropertyChanged(nameof(CarregandoDadosEstoque));
                        RaisePropertyChanged(nameof(Produto));
                    }, _taskScheduler);
            }
        }

        public async Task SalvarMovimentoMaleta(ItensMaletaViewModel item, MinhaMaletaTipoMovimentoEnum tipoMovimento, int? quantidadeAnterior = null)
        {

            // The full list of stored movements is loaded, and a new list is started when the
            // repository returns none.
            var movimento = await this._minhaMaletaMovimentoRepositório.ObterMovimentos();
            if (movimento == null)
            {
                movimento = new List<MinhaMaletaMovimento>();
            }


            // A movement is skipped when one already exists for the same full code and new
            // quantity. Saving quantity 2 twice for a code records it once, while changing to 3
            // adds another record.
            var movimentoAdicionado = movimento.Exists(x => x.CodigoProdutoCompleto == item.CódigoCompletoProduto && x.QuantidadeNova == item.Quantidade);
            
            if(!movimentoAdicionado)
            {
                movimento.Add(new MinhaMaletaMovimento()
                {
                    CodigoProdutoCompleto = item.CódigoCompletoProduto,
                    QuantidadeAnterior = quantidadeAnterior ?? item.Quantidade,
                    QuantidadeNova = item.Quantidade,
                    TipoMovimento = tipoMovimento,
                    DataMovimento = DateTime.Now.ToString("yyyy-MM-dd")
                });

                // The whole list, old movements plus the new one, is handed back to the
                // repository.
                await this._minhaMaletaMovimentoRepositório.SalvarMovimento(movimento);
            }
        }
    }    
}

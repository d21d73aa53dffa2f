/*
 * A Prism/Xamarin.Forms view model for one product's detail page. Prism calls InitializeAsync with
 * the "ProdutoSelecionado" parameter; it loads the full product and its sizes, similar items,
 * colors and related sets, attaches saved cart quantities, fills the "bought also" and "bought
 * together" carousels, and starts a background stock lookup. If no full product is found, it maps
 * a summarized record instead. Commands adjust subproduct quantities, which AdicionarAoCarrinho
 * later merges into the stored cart, and they also share or download the selected photo, add the
 * product to a custom catalog, or open other products. Messages are shown by setting TextoToast
 * and then publishing ExibirToastEvent.
 */
using AutoMapper;
using MvvmHelpers;
using Nito.Mvvm;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.RecursosAparelho;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Infraestrutura;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials.Interfaces;
using System.Collections.Specialized;
using Eldavo.RalveNix.Core.Seguranca;
using Microsoft.AppCenter.Crashes;

namespace Eldavo.RalveNix.Core.ViewModels
{
    /// <summary>
    /// Implements INavigatedAware and IInitializeAsync so Prism calls InitializeAsync with the
    /// navigation parameters, and OnNavigatedTo/OnNavigatedFrom on each page transition.
    /// </summary>
    public class DetalhesProdutoPageViewModel : BindableBase, INavigatedAware, IInitializeAsync
    {
        private readonly IProdutosRepositório _produtosRepositório;
        private readonly IProdutosResumidosRepositório _produtosResumidosRepositório;
        private readonly CatálogoPersonalizadoProdutosRepositório _catálogoPersonalizadoProdutosRepositório;
        private readonly ICatálogoPersonalizadoRepositório _catálogoPersonalizadoRepositório;
        private readonly IMapper _mapper;
        private readonly INavigationService _navigationService;
        private readonly IGaleriaFotos _galeriaFotos;
        private readonly IPermissions _permissions;
        private readonly IPageDialogService _pageDialogService;
        private readonly IFotoDownloader _fotoDownloader;
        private readonly ICompartilhadorProduto _compartilhadorProduto;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDadosEstoqueService _dadosEstoqueService;
        private readonly IPreferences _preferences;
        private readonly IUserSession _userSession;

        /// <summary>
        /// Captured from the synchronization context current when the constructor runs; the stock
        /// continuations are scheduled on it so their property updates happen on that context.
        /// TaskScheduler.FromCurrentSynchronizationContext throws if no context exists at that
        /// point.
        /// </summary>
        private readonly TaskScheduler _taskScheduler;
        private readonly ICarrinhoCompraRepositório _carrinhoCompraRepositório;
        private readonly EldavoAppStoreLogger _appStoreLogger;


        /// <summary>
        /// Each property setter below skips assignment and change notification when the new value
        /// equals the current one, so only real changes reach the bindings.
        /// </summary>
        private Command<ProdutoViewModel> escolherProdutoCommand;
        public Command<ProdutoViewModel> EscolherProdutoCommand
        {
            get { return escolherProdutoCommand; }
            set
            {
                if (object.Equals(escolherProdutoCommand, value))
                    return;

                escolherProdutoCommand = value;
                OnPropertyChanged(nameof(EscolherProdutoCommand));
            }
        }

        private Command<ProdutoViewModel> escolherProdutoMaletaCommand;
        public Command<ProdutoViewModel> EscolherProdutoMaletaCommand
        {
            get { return escolherProdutoMaletaCommand; }
            set
            {
                if (object.Equals(escolherProdutoMaletaCommand, value))
                    return;

                escolherProdutoMaletaCommand = value;
                OnPropertyChanged(nameof(EscolherProdutoMaletaCommand));
            }
        }

        private Command fecharDetalhesCommand;
        public Command FecharDetalhesCommand
        {
            get { return fecharDetalhesCommand; }
            set
            {
                if (object.Equals(fecharDetalhesCommand, value))
                    return;

                fecharDetalhesCommand = value;
                OnPropertyChanged(nameof(FecharDetalhesCommand));
            }
        }

        private Command abrirOpçõesFotoCommand;
        public Command AbrirOpçõesFotoCommand
        {
            get { return abrirOpçõesFotoCommand; }
            set
            {
                if (object.Equals(abrirOpçõesFotoCommand, value))
                    return;

                abrirOpçõesFotoCommand = value;
                OnPropertyChanged(nameof(AbrirOpçõesFotoCommand));
            }
        }

        /// <summary>
        /// Created once in the constructor and reused each time AbrirOpçõesFoto shows the action
        /// sheet.
        /// </summary>
        public IActionSheetButton BotãoCompartilharFoto { get; }

        /// <summary>
        /// Both are Nito.Mvvm AsyncCommand instances wrapping the private methods
        /// AdicionarProdutoAoCatálogo and AdicionarAoCarrinho.
        /// </summary>
        public AsyncCommand AdicionarAoCatálogoCommand { get; }
        public AsyncCommand AdicionarAoCarrinhoCommand { get; }

        /// <summary>
        /// Built as Command&lt;SubprodutoViewModel&gt;, so the bound parameter is the size row
        /// whose cart quantity changes.
        /// </summary>
        public ICommand DiminuirProdutoDoCarrinhoCommand { get; }

        public ICommand AumentarProdutoDoCarrinhoCommand { get; }

        /// <summary>
        /// A non-generic Command whose object parameter is forwarded as "ProdutoSelecionado"; a
        /// null parameter does nothing.
        /// </summary>
        public ICommand ItemCompradoTambemCommand { get; }

        /// <summary>
        /// Assigned several times per page: by CarregarProdutoCompleto, by the summarized fallback,
        /// and later by the stock-data continuation.
        /// </summary>
        private ProdutoViewModel produto;
        public ProdutoViewModel Produto
        {
            get { return produto; }
            set
            {
                if (object.Equals(produto, value))
                    return;

                produto = value;
                OnPropertyChanged(nameof(Produto));
            }
        }

        /// <summary>
        /// Filled by CarregarProdutosCompradosTambem; VisualizarCaroselProdutosCompradoTambem
        /// mirrors whether it has items.
        /// </summary>
        private List<ProdutoViewModel> produtosCompradoTambem;
        public List<ProdutoViewModel> ProdutosCompradoTambem
        {
            get { return produtosCompradoTambem; }
            set
            {
                if (object.Equals(produtosCompradoTambem, value))
                    return;

                produtosCompradoTambem = value;
                OnPropertyChanged(nameof(ProdutosCompradoTambem));
            }
        }

        private List<ProdutoViewModel> produtosCompradoJunto;
        public List<ProdutoViewModel> ProdutosCompradoJunto
        {
            get { return produtosCompradoJunto; }
            set
            {
                if (object.Equals(produtosCompradoJunto, value))
                    return;

                produtosCompradoJunto = value;
                OnPropertyChanged(nameof(ProdutosCompradoJunto));
            }
        }

        /// <summary>
        /// Set to true only at the end of InitializeAsync, after Produto and its collections are in
        /// place.
        /// </summary>
        private bool habilitaAnimaçãoCarousel;
        public bool HabilitaAnimaçãoCarousel
        {
            get { return habilitaAnimaçãoCarousel; }
            set
            {
                if (habilitaAnimaçãoCarousel == value)
                    return;
                habilitaAnimaçãoCarousel = value;
                OnPropertyChanged(nameof(HabilitaAnimaçãoCarousel));
            }
        }

        /// <summary>
        /// Index of the photo shown in the carousel; passed to both the share and download calls so
        /// they act on that same photo.
        /// </summary>
        private int imagemSelecionada;
        public int ImagemSelecionada
        {
            get { return imagemSelecionada; }
            set
            {
                if (imagemSelecionada == value)
                    return;

                imagemSelecionada = value;
                OnPropertyChanged(nameof(ImagemSelecionada));
            }
        }

        /// <summary>
        /// Source for the latest batch stock request; ObterCancellationToken cancels it before
        /// creating a replacement.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// True from the start of CarregarDadosDoEstoqueDoProduto until its continuation finishes,
        /// whether it succeeds or fails.
        /// </summary>
        private bool carregandoDadosEstoque;
        public bool CarregandoDadosEstoque
        {
            get { return carregandoDadosEstoque; }
            set
            {
                if (carregandoDadosEstoque == value)
                    return;

                carregandoDadosEstoque = value;
                OnPropertyChanged(nameof(CarregandoDadosEstoque));
            }
        }


        /// <summary>
        /// ExibirToastEvent is published with no payload, so this property must hold the message
        /// before each Publish call.
        /// </summary>
        private string textoToast;
        public string TextoToast
        {
            get { return textoToast; }
            set
            {
                if (string.Equals(textoToast, value, StringComparison.Ordinal))
                    return;

                textoToast = value;
                OnPropertyChanged(nameof(TextoToast));
            }
        }

        /// <summary>
        /// Filled from _appStoreLogger.ObterCulturaMoeda as the last step of InitializeAsync.
        /// </summary>
        private bool eAcessoBrasil;
        public bool EAcessoBrasil
        {
            get { return eAcessoBrasil; }
            set
            {
                if (eAcessoBrasil == value)
                    return;
                eAcessoBrasil = value;
                OnPropertyChanged(nameof(EAcessoBrasil));
            }
        }

        /// <summary>
        /// Read from stored preferences once in the constructor and not refreshed afterwards;
        /// DistribuidorBairro follows the same pattern.
        /// </summary>
        private string distribuidorCidade;
        public string DistribuidorCidade
        {
            get { return distribuidorCidade; }
            set
            {
                if (string.Equals(distribuidorCidade, value, StringComparison.Ordinal))
                    return;

                distribuidorCidade = value;
                OnPropertyChanged(nameof(DistribuidorCidade));
            }
        }

        private string distribuidorBairro;
        public string DistribuidorBairro
        {
            get { return distribuidorBairro; }
            set
            {
                if (string.Equals(distribuidorBairro, value, StringComparison.Ordinal))
                    return;

                distribuidorBairro = value;
                OnPropertyChanged(nameof(DistribuidorBairro));
            }
        }

        public IActionSheetButton BotãoDownloadFoto { get; }

        /// <summary>
        /// True only when no full product was found and the summarized record was mapped into
        /// Produto instead.
        /// </summary>
        private bool éProdutoResumido;
        public bool ÉProdutoResumido
        {
            get { return éProdutoResumido; }
            set
            {
                if (éProdutoResumido == value)
                    return;
                éProdutoResumido = value;
                OnPropertyChanged(nameof(ÉProdutoResumido));
            }
        }

        /// <summary>
        /// Set by the increase and decrease commands, and cleared after AdicionarAoCarrinho saves;
        /// the cart is written only while it is true.
        /// </summary>
        private bool itemLojaVirtualModificado;
        public bool ItemLojaVirtualModificado
        {
            get { return itemLojaVirtualModificado; }
            set
            {
                if (itemLojaVirtualModificado == value)
                    return;

                itemLojaVirtualModificado = value;
                OnPropertyChanged(nameof(ItemLojaVirtualModificado));
            }
        }

        /// <summary>
        /// Both carousel flags are true exactly when the matching list holds at least one product.
        /// </summary>
        private bool visualizarCaroselProdutosCompradoTambem;
        public bool VisualizarCaroselProdutosCompradoTambem
        {
            get { return visualizarCaroselProdutosCompradoTambem; }
            set
            {
                if (visualizarCaroselProdutosCompradoTambem == value)
                    return;

                visualizarCaroselProdutosCompradoTambem = value;
                OnPropertyChanged(nameof(VisualizarCaroselProdutosCompradoTambem));
            }
        }

        private bool visualizarCaroselProdutosCompradoJunto;
        public bool VisualizarCaroselProdutosCompradoJunto
        {
            get { return visualizarCaroselProdutosCompradoJunto; }
            set
            {
                if (visualizarCaroselProdutosCompradoJunto == value)
                    return;

                visualizarCaroselProdutosCompradoJunto = value;
                OnPropertyChanged(nameof(VisualizarCaroselProdutosCompradoJunto));
            }
        }

        /// <summary>
        /// All dependencies arrive through the DI container; commands and action-sheet buttons are
        /// built here so they exist before the first binding reads them.
        /// </summary>
        public DetalhesProdutoPageViewModel(IProdutosRepositório produtosRepositório,
            IMapper mapper, EldavoAppStoreLogger appStoreLogger, INavigationService navigationService, IPermissions permissions, IPageDialogService pageDialogService,
            IFotoDownloader fotoDownloader, ICompartilhadorProduto compartilhadorProduto, IEventAggregator eventAggregator, IDadosEstoqueService dadosEstoqueService,
            IProdutosResumidosRepositório produtosResumidosRepositório, CatálogoPersonalizadoProdutosRepositório catálogoPersonalizadoProdutosRepositório,
            ICatálogoPersonalizadoRepositório catálogoPersonalizadoRepositório, ICarrinhoCompraRepositório carrinhoCompraRepositório,
            IPreferences preferences, IGaleriaFotos galeriaFotos, IUserSession userSession)
        {
            _produtosRepositório = produtosRepositório;
            _produtosResumidosRepositório = produtosResumidosRepositório;
            _catálogoPersonalizadoProdutosRepositório = catálogoPersonalizadoProdutosRepositório;
            _catálogoPersonalizadoRepositório = catálogoPersonalizadoRepositório;
            _mapper = mapper;
            _navigationService = navigationService;
            _galeriaFotos = galeriaFotos;
            _fotoDownloader = fotoDownloader;
            _permissions = permissions;
            _pageDialogService = pageDialogService;
            _compartilhadorProduto = compartilhadorProduto;
            _eventAggregator = eventAggregator;
            _dadosEstoqueService = dadosEstoqueService;
            _taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            _appStoreLogger = appStoreLogger;

            // Each async lambda passed to a Xamarin Command becomes an async void delegate, so
            // Execute returns before the awaited navigation or action completes.
            EscolherProdutoCommand = new Command<ProdutoViewModel>(async (produto) =>
            {
                await NavegarParaDetalhes(produto);
            });

            EscolherProdutoMaletaCommand = new Command<ProdutoViewModel>(async (produto) =>
            {
                await NavegarParaDetalhesMaleta(produto);
            });

            FecharDetalhesCommand = new Command(async () =>
            {
                await _navigationService.GoBackAsync();
            });

            AbrirOpçõesFotoCommand = new Command(async () =>
            {
                await AbrirOpçõesFoto();
            });

            AdicionarAoCatálogoCommand = new AsyncCommand(async () =>
            {
                await AdicionarProdutoAoCatálogo();
            });

            AdicionarAoCarrinhoCommand = new AsyncCommand(async () =>
            {
                await AdicionarAoCarrinho();
            });

            // The labels are fixed strings; the handlers run when the user picks the button in the
            // action sheet.
            BotãoCompartilharFoto = ActionSheetButton.CreateButton("Compartilhar", async () =>
            {
                await CompartilharProduto();
            });

            BotãoDownloadFoto = ActionSheetButton.CreateButton("Fazer Download", async () =>
            {
                await FazerDownloadFoto();
            });

            // _preferences must be assigned before the distributor city and neighbourhood are read
            // at the end of this constructor.
            _preferences = preferences;
            _userSession = userSession;

            DiminuirProdutoDoCarrinhoCommand = new Command<SubprodutoViewModel>(async (sub) =>
            {
                await DiminuirProduto(sub);
            });

            AumentarProdutoDoCarrinhoCommand = new Command<SubprodutoViewModel>(async (sub) =>
            {
                await AumentarProduto(sub);
            });


            // Opens another instance of this page, passing the tapped item under the same key that
            // InitializeAsync reads.
            ItemCompradoTambemCommand = new Command(async (produto) =>
            {
                if (produto != null)
                {
                    await _navigationService.NavigateAsync("DetalhesProdutoPage", new NavigationParameters
                    {
                        { "ProdutoSelecionado", produto }
                    });
                }
            });

            _carrinhoCompraRepositório = carrinhoCompraRepositório;

            DistribuidorCidade = _preferences.Get("DistribuidorCidade", "");
            DistribuidorBairro = _preferences.Get("DistribuidorBairro", "");
        }

        /// <summary>
        /// Merges each subproduct's pending cart item into the stored cart, matching items by
        /// CódigoSubproduto. For a stored cart {A:2, B:1} and subproducts A=0, B=3, C=1, D=0, the
        /// result is {B:3, C:1}. A is removed, B is overwritten, C is added, and D is skipped
        /// because it was never in the cart.
        /// </summary>
        private async Task AdicionarAoCarrinho()
        {
            var carrinhoProduto = Produto.Subprodutos.Select(x => x.Carrinho).ToList();
            var carrinho = await _carrinhoCompraRepositório.ObterCarrinho();
            // No stored cart yet is treated as an empty list so the merge can proceed.
            carrinho ??= new List<CarrinhoCompraItemViewModel>();

            foreach (var item in carrinhoProduto)
            {
                if (carrinho.Any(x => x.CódigoSubproduto == item.CódigoSubproduto))
                {
                    if (item.Quantidade == 0)
                        carrinho.RemoveAll(x => x.CódigoSubproduto == item.CódigoSubproduto);
                    else
                        carrinho.FirstOrDefault(x => x.CódigoSubproduto == item.CódigoSubproduto).Quantidade = item.Quantidade;
                }
                else
                {
                    if (item.Quantidade > 0)
                    {
                        // The promotional price is copied only onto newly added items, using 0
                        // when the product has none.
                        item.PreçoPromoção = Produto.PreçoPromoção ?? 0;
                        carrinho.Add(item);
                    }
                }
            }

            // Nothing is persisted unless the user changed a quantity since the last save;
            // otherwise the merged list is discarded.
            if (carrinhoProduto.Count > 0 && ItemLojaVirtualModificado)
            {
                await _carrinhoCompraRepositório.SalvarCarrinho(carrinho);

                TextoToast = "Adicionado ao carrinho com sucesso!";
                _eventAggregator.GetEvent<ExibirToastEvent>().Publish();
                ItemLojaVirtualModificado = false;
                RaisePropertyChanged(nameof(ItemLojaVirtualModificado));
            }
        }

        /// <summary>
        /// Only changes the subproduct's in-memory cart item and marks the page dirty; the stored
        /// cart is untouched until AdicionarAoCarrinho runs.
        /// </summary>
        private async Task DiminuirProduto(SubprodutoViewModel sub)
        {
            sub.DiminuirQuantidadeCarrinho(0);
            ItemLojaVirtualModificado = true;
            RaisePropertyChanged(nameof(ItemLojaVirtualModificado));
        }

        private async Task AumentarProduto(SubprodutoViewModel sub)
        {
            // Passes the product's original price, promotional price and promotion end date so the
            // subproduct can price the item it adds.
            sub.AumentarQuantidadeCarrinho(Produto.PreçoOriginal, Produto.PreçoPromoção, Produto.DataTerminoPromocao);
            ItemLojaVirtualModificado = true;
            RaisePropertyChanged(nameof(ItemLojaVirtualModificado));
        }

        private async Task AbrirOpçõesFoto()
        {
            // Shows a titleless sheet with share, download and a no-op cancel button.
            await _pageDialogService.DisplayActionSheetAsync(null, BotãoCompartilharFoto, BotãoDownloadFoto, ActionSheetButton.CreateCancelButton("Cancelar", () => { }));
        }

        private async Task CompartilharProduto()
        {
            // The image for the selected index is fetched first and then handed to the sharer
            // along with the product; the review popup follows the share.
            await _compartilhadorProduto.CompartilharImagemProduto(Produto, ImagemSelecionada, await _fotoDownloader.ObterImagemDoProduto(Produto, ImagemSelecionada));
            await _appStoreLogger.MostrarPopUpDeAvaliação();
        }

        private async Task AdicionarProdutoAoCatálogo()
        {
            // The selection popup opens only when at least one active custom catalog exists. Its
            // outcome returns through OnNavigatedTo under
            // "ProdutoAdicionadoEmCatálogosPersonalizados".
            var catálogosPersonalizados = await _catálogoPersonalizadoRepositório.ObterCatálogosPersonalizadosAtivos();
            if (catálogosPersonalizados.Any())
            {
                await _navigationService.NavigateAsync("PopupSeleçãoCatálogosPersonalizadosPage", new NavigationParameters
                {
                    { "ProdutoSelecionado", Produto }
                });
            }
            else
            {
                TextoToast = AppResources.VocêAindaNãoCriouUmCatálogoPersonalizado;
                _eventAggregator.GetEvent<ExibirToastEvent>().Publish();
            }
        }

        private async Task FazerDownloadFoto()
        {
            // The download runs only when the permission the photo gallery declares is granted.
            if (await SolicitarPermissão(_galeriaFotos.PermissãoNecessária))
            {

                // The toast text depends on the downloader's boolean result, and the review popup
                // is shown in both cases.
                if (await _fotoDownloader.BaixarFotoDoProduto(Produto, ImagemSelecionada))
                    TextoToast = "Download realizado com sucesso!";
                else
                    TextoToast = "Não foi possivel salvar a imagem";

                _eventAggregator.GetEvent<ExibirToastEvent>().Publish();
                await _appStoreLogger.MostrarPopUpDeAvaliação();
            }
        }

        /// <summary>
        /// Permission.Photos maps to PhotosPermission and any other value maps to
        /// StoragePermission. A denied status shows an explanatory alert and returns false, while
        /// an exception returns false without any alert.
        /// </summary>
        private async Task<bool> SolicitarPermissão(Permission permissão)
        {
            try
            {
                PermissionStatus status = PermissionStatus.Unknown;

                if (permissão == Permission.Photos)
                {
                    status = await SolicitarPermissãoPorPlataforma<PhotosPermission>();
                }
                else
                {
                    status = await SolicitarPermissãoPorPlataforma<StoragePermission>();
                }

                if (status == PermissionStatus.Granted)
                {
                    return true;
                }

                await _pageDialogService.DisplayAlertAsync("Permissão", "Para fazer download da foto é necessário dar permissão de acesso à galeria de fotos.", "Ok");
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the status first and asks the user only when it is not already granted, so no
        /// prompt appears on later downloads.
        /// </summary>
        private async Task<PermissionStatus> SolicitarPermissãoPorPlataforma<T>() where T : BasePermission, new()
        {
            var status = await _permissions.CheckPermissionStatusAsync<T>();
            if (status != PermissionStatus.Granted)
            {
                status = await _permissions.RequestPermissionAsync<T>();
            }

            return status;
        }

        /// <summary>
        /// Pushes a new detail page; the product travels under the key that InitializeAsync looks
        /// for.
        /// </summary>
        private async Task NavegarParaDetalhes(ProdutoViewModel produto)
        { 
            await _navigationService.NavigateAsync("DetalhesProdutoPage", new NavigationParameters
            {
                { "ProdutoSelecionado", produto }
            });
        }

        /// <summary>
        /// Same navigation to the case ("Maleta") detail page, ignoring a null selection.
        /// </summary>
        private async Task NavegarParaDetalhesMaleta(ProdutoViewModel produto)
        {
            if (produto != null)
            {
                await _navigationService.NavigateAsync("DetalhesProdutoMaletaPage", new NavigationParameters
                {
                    { "ProdutoSelecionado", produto }
                });
            }
            
        }

        /// <summary>
        /// Without "ProdutoSelecionado" the method returns at once and Produto stays unset. Related
        /// entities must load before CarregarCarrinhoAberto, because they rebuild Subprodutos from
        /// Tamanhos and the cart items are then attached to those new rows. The stock lookup is not
        /// awaited and runs alongside the remaining awaits.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (!parameters.ContainsKey("ProdutoSelecionado"))
                return;

            var produtoSelecionado = parameters.GetValue<ProdutoViewModel>("ProdutoSelecionado");

            Produto = await CarregarProdutoCompleto(produtoSelecionado);

            if (Produto is not null)
            {
                await CarregarEntidadesRelacionadasDoProduto();
                CarregarDadosDoEstoqueDoProduto();
                await CarregarCarrinhoAberto();
                await CarregarProdutosCompradosTambem();
                await CarregarObterProdutosCompradoJuntoKit();
            }
            else
            {
                // Fallback path: it attempts a login when the session is not logged in, then loads
                // the summarized product by the selected IdProduto.
                if(Produto == null)
                    await TokenEstáValido();

                var produtoResumido = await _produtosResumidosRepositório.ObterProdutoResumido(produtoSelecionado.IdProduto);


                Produto = _mapper.Map<ProdutoViewModel>(produtoResumido);

                ÉProdutoResumido = true;
            }

            // The Produto setter skips notification for the same instance, so this is raised
            // explicitly after its nested collections were changed in place.
            RaisePropertyChanged(nameof(Produto));

            HabilitaAnimaçãoCarousel = true;

            EAcessoBrasil = await _appStoreLogger.ObterCulturaMoeda();
        }

        /// <summary>
        /// For each subproduct, attaches the stored cart item with the same CódigoSubproduto so
        /// saved quantities appear. Subproducts with no match keep the Carrinho they already had.
        /// </summary>
        private async Task CarregarCarrinhoAberto()
        {
            var carrinho = await _carrinhoCompraRepositório.ObterCarrinho();
            if (carrinho != null && carrinho.Count > 0)
            {
                foreach (var item in Produto?.Subprodutos)
                {
                    var carrinhoDesteProduto = carrinho.FirstOrDefault(x => x.CódigoSubproduto == item.CódigoSubproduto);
                    if (carrinhoDesteProduto is not null)
                    {
                        item.Carrinho = carrinhoDesteProduto;
                    }
                }
            }
        }

        /// <summary>
        /// The carousel flag is derived from the mapped list's count after assignment.
        /// </summary>
        private async Task CarregarProdutosCompradosTambem()
        {
            var produtosRelacionados = await _produtosRepositório.ObterProdutosCompradosTambem(Produto.IdProduto);
            ProdutosCompradoTambem = _mapper.Map<List<ProdutoViewModel>>(produtosRelacionados);
            VisualizarCaroselProdutosCompradoTambem = ProdutosCompradoTambem.Count == 0 ? false : true;
        }

        private async Task CarregarObterProdutosCompradoJuntoKit()
        {
            var produtos = await _produtosRepositório.ObterProdutosCompradoJuntoKit(Produto.IdProduto);
            ProdutosCompradoJunto = _mapper.Map<List<ProdutoViewModel>>(produtos);
            VisualizarCaroselProdutosCompradoJunto = ProdutosCompradoJunto.Count == 0 ? false : true;
        }

        /// <summary>
        /// Returns true at once when already logged in; otherwise it calls TentarLogin and returns
        /// whatever the session reports afterwards.
        /// </summary>
        private async Task<bool> TokenEstáValido()
        {
            bool estaLogado = await _userSession.ObterEstáLogado();

            if (!estaLogado)
            {
                await _userSession.TentarLogin();
                bool recebeuLogin = await _userSession.ObterEstáLogado();

                if (recebeuLogin)
                    return true;
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each collection is replaced only when the repository returns items, so the values mapped
        /// in CarregarProdutoCompleto survive an empty result. Subprodutos, in contrast, are always
        /// rebuilt from the current Tamanhos.
        /// </summary>
        private async Task CarregarEntidadesRelacionadasDoProduto()
        {
            var tamanhos = await _produtosRepositório.ObterTamanhos(Produto.IdProduto);
            var tamanhosList = tamanhos.ToList();
            if (tamanhosList != null && tamanhosList.Any())
            {
                Produto.Tamanhos.ReplaceRange(tamanhosList);
            }

            // Yields one SubprodutoViewModel per size, produced by the AutoMapper mapping.
            Produto.Subprodutos.ReplaceRange(_mapper.Map<List<SubprodutoViewModel>>(Produto.Tamanhos));

            var produtosSimilares = await _produtosRepositório.ObterProdutosSimilares(Produto.IdProduto);
            var produtosSimilaresViewModel = _mapper.Map<ObservableRangeCollection<ProdutoViewModel>>(produtosSimilares);
            if (produtosSimilaresViewModel != null && produtosSimilaresViewModel.Any())
            {
                Produto.Similares.ReplaceRange(produtosSimilaresViewModel);
            }

            // The other-colors query takes both the numeric id and the product code.
            var coresDoProduto = await _produtosRepositório.ObterOutrasCoresDoProduto(Produto.IdProduto, Produto.CódigoProduto);
            var coresDoProdutoViewModel = _mapper.Map<ObservableRangeCollection<ProdutoViewModel>>(coresDoProduto);
            if (coresDoProdutoViewModel != null && coresDoProdutoViewModel.Any())
            {
                Produto.Cores.ReplaceRange(coresDoProdutoViewModel);
            }

            var conjuntoRelacionados = await _produtosRepositório.ObterConjuntosRelacionados(Produto.IdProduto);
            var conjuntoRelacionadosViewModel = _mapper.Map<ObservableRangeCollection<ProdutoViewModel>>(conjuntoRelacionados);
            if (conjuntoRelacionadosViewModel != null && conjuntoRelacionadosViewModel.Any())
            {
                Produto.ConjuntosRelacionados.ReplaceRange(conjuntoRelacionadosViewModel);
            }
        }

        /// <summary>
        /// A selection with IdProduto above 0 is loaded by id; otherwise the first product with its
        /// CódigoProduto is loaded. For example, IdProduto 0 goes to the code lookup. It returns
        /// null when nothing is found, which sends InitializeAsync to the summarized fallback.
        /// </summary>
        private async Task<ProdutoViewModel> CarregarProdutoCompleto(ProdutoViewModel produtoSelecionado)
        {
            ProdutoViewModel produtoViewModel = null;

            var produto = produtoSelecionado?.IdProduto > 0 ?
                await _produtosRepositório.ObterProduto(produtoSelecionado.IdProduto) :
                await _produtosRepositório.ObterPrimeiroProdutoPorCódigo(produtoSelecionado.CódigoProduto);

            if (produto != null)
            {
                produtoViewModel = _mapper.Map<ProdutoViewModel>(produto);
                // Colors are appended with an Add notification, while related sets and similar
                // products replace whatever the mapping produced.
                produtoViewModel.Cores.AddRange(_mapper.Map<List<ProdutoViewModel>>(produto.Cores), NotifyCollectionChangedAction.Add);
                produtoViewModel.ConjuntosRelacionados.ReplaceRange(_mapper.Map<List<ProdutoViewModel>>(produto.ConjuntosRelacionados));
                produtoViewModel.Similares.ReplaceRange(_mapper.Map<List<ProdutoViewModel>>(produto.Similares));
            }

            return produtoViewModel;
        }

        /// <summary>
        /// Re-enables the menu gesture that OnNavigatedTo turns off while this page is shown.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);
            // The flag comes back from the catalog selection popup; only a true value shows the
            // success toast.
            if (parameters != null && parameters.ContainsKey("ProdutoAdicionadoEmCatálogosPersonalizados") && parameters.GetValue<bool>("ProdutoAdicionadoEmCatálogosPersonalizados"))
            {
                TextoToast = AppResources.ProdutoAdicionadoComSucesso;
                _eventAggregator.GetEvent<ExibirToastEvent>().Publish();
            }
        }

        /// <summary>
        /// Sets the loading flag and starts the single-product stock query without awaiting it. The
        /// continuation runs on the captured scheduler, and awaiting the antecedent there rethrows
        /// its exception, which is reported through App Center Crashes. The loading flag is then
        /// cleared either way, and both properties are re-raised.
        /// </summary>
        private void CarregarDadosDoEstoqueDoProduto()
        {
            CarregandoDadosEstoque = true;

            _dadosEstoqueService.ObterDadosDoEstoque(Produto, true)
                .ContinueWith(async produtoVmComDadosEstoque => {
                    try
                    {
                        Produto = await produtoVmComDadosEstoque;
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                    CarregandoDadosEstoque = false;

                    RaisePropertyChanged(nameof(CarregandoDadosEstoque));
                    RaisePropertyChanged(nameof(Produto));
                }, _taskScheduler);
        }

        /// <summary>
        /// Starts a batch stock query and cancels any earlier one through ObterCancellationToken.
        /// The continuation is given the same token, so a cancellation that happens before it
        /// starts keeps it from running. Each returned entry is assigned to Produto.DadosEstoque in
        /// turn, so the last entry in the list is the one that remains.
        /// </summary>
        private void ObterDadosDoEstoqueDosProdutos(List<long> idProdutos)
        {
            var cancellationToken = ObterCancellationToken();

            _dadosEstoqueService.ObterDadosDoEstoqueEmLote(idProdutos, cancellationToken, false)
                .ContinueWith(async resultadoConsulta => {
                    var estoques = await resultadoConsulta;

                    if (estoques is not null && estoques.Any())
                    {
                        foreach (var dadosEstoque in estoques)
                        {
                            if(Produto != null)
                                Produto.DadosEstoque = dadosEstoque;
                        }

                        RaisePropertyChanged(nameof(CarregandoDadosEstoque));
                    }
                }, cancellationToken, TaskContinuationOptions.None, _taskScheduler);
        }

        /// <summary>
        /// Cancels the previous source, if any, so at most one batch request stays live, and then
        /// returns a token from a new source.
        /// </summary>
        private CancellationToken ObterCancellationToken()
        {
            if (_cancellationTokenSource != null)
                _cancellationTokenSource.Cancel();

            _cancellationTokenSource = new CancellationTokenSource();
            return _cancellationTokenSource.Token;
        }
    }
}

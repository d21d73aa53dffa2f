/*
 * Drives a page that shows one personalized catalog's products and lets the user rename it, add
 * products picked in a search, remove products and share it as a link. OnNavigatedTo is the entry
 * point: it fixes the catalog id on first arrival, reads the title from the catalog repository,
 * stores any selected products passed in the navigation parameters, then reloads Produtos for
 * display. Each local change (title, inserted or deleted products) is written to a repository
 * first and then followed by a Quartz trigger for the catalog synchronizers. EstáEnviandoCatálogo
 * acts as a busy flag during loading and sharing, and together with Produtos decides whether the
 * share button is shown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using MvvmHelpers;
using Nito.Mvvm;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Logging;
using Quartz;
using Quartz.Impl.Matchers;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class CatalogoPersonalizadoPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        private readonly ICatálogoPersonalizadoProdutosRepositório _catálogoPersonalizadoProdutosRepositório;
        private readonly CatálogoPersonalizadoService _catálogoPersonalizadoService;
        private readonly IMapper _mapper;
        private readonly EldavoAppCenterLogger _logger;
        private readonly IShare _share;
        private readonly INavigationService _navigationService;
        private readonly ICatálogoPersonalizadoRepositório _catálogoPersonalizadoRepositório;
        private readonly IScheduler _scheduler;
        private readonly IEventAggregator _eventAggregator;
        private readonly ModalComCampoDeTextoService _modalComCampoDeTextoService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IConnectivity _connectivity;
        private readonly IUserSession _userSession;
        private readonly IPreferences _preferences;
        private ObservableRangeCollection<ProdutoViewModel> _produtos;
        private AsyncCommand _compartilharCatálogoCommand;
        private AsyncCommand _removerProdutoDoCatálogoCommand;
        private AsyncCommand _abrirBuscaProdutosCommand;
        private ICommand _editarTítulodoCatálogoCommand;
        /// <summary>
        /// Guid.Empty means no catalog has been chosen yet; OnNavigatedTo reads the id from
        /// navigation parameters only in that case.
        /// </summary>
        private Guid _idCatálogoPersonalizado;
        private string _tituloCatalogoPersonalizado;
        /// <summary>
        /// Busy flag set while the page loads products and while a share is in progress.
        /// </summary>
        private bool _estaEnviandoCatalogo;

        public ObservableRangeCollection<ProdutoViewModel> Produtos
        {
            get => _produtos;
            set
            {
                if (Equals(_produtos, value))
                    return;

                _produtos = value;
                // Replacing the collection changes PodeMostrarBotãoCompartilhar, so that dependent
                // property is notified too; in-place edits to the same collection do not pass
                // through this setter.
                OnPropertyChanged(nameof(PodeMostrarBotãoCompartilhar));
                OnPropertyChanged();
            }
        }
        public AsyncCommand CompartilharCatálogoCommand
        {
            get => _compartilharCatálogoCommand;
            set
            {
                if (Equals(_compartilharCatálogoCommand, value))
                    return;

                _compartilharCatálogoCommand = value;
                OnPropertyChanged();
            }
        }
        public AsyncCommand RemoverProdutoDoCatálogoCommand
        {
            get => _removerProdutoDoCatálogoCommand;
            set
            {
                if (Equals(_removerProdutoDoCatálogoCommand, value))
                    return;

                _removerProdutoDoCatálogoCommand = value;
                OnPropertyChanged();
            }
        }
        public AsyncCommand AbrirBuscaProdutosCommand
        {
            get => _abrirBuscaProdutosCommand;
            set
            {
                if (Equals(_abrirBuscaProdutosCommand, value))
                    return;

                _abrirBuscaProdutosCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand EditarTítuloDoCatálogoCommand
        {
            get => _editarTítulodoCatálogoCommand;
            set
            {
                if (Equals(_editarTítulodoCatálogoCommand, value)) 
                    return;

                _editarTítulodoCatálogoCommand = value;
                OnPropertyChanged();
            }
        }
        public Guid IdCatálogoPersonalizado
        {
            get => _idCatálogoPersonalizado;
            set
            {
                if (_idCatálogoPersonalizado == value)
                    return;

                _idCatálogoPersonalizado = value;
                OnPropertyChanged();
            }
        }
        public string TítuloCatálogoPersonalizado
        {
            get => _tituloCatalogoPersonalizado;
            // Private setter: the title only changes through this view model, after a load or a
            // saved rename.
            private set
            {
                if (string.Equals(_tituloCatalogoPersonalizado, value))
                    return;

                _tituloCatalogoPersonalizado = value;
                OnPropertyChanged();
            }
        }
        public bool EstáEnviandoCatálogo
        {
            get => _estaEnviandoCatalogo;
            set
            {
                if (_estaEnviandoCatalogo == value)
                    return;

                _estaEnviandoCatalogo = value;
                // The share button depends on this flag, so its visibility is re-evaluated each
                // time the flag flips.
                OnPropertyChanged(nameof(PodeMostrarBotãoCompartilhar));
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// True only when at least one product is listed and no load or share is running; Produtos
        /// must never be null here, which the constructor ensures by assigning an empty collection.
        /// </summary>
        public bool PodeMostrarBotãoCompartilhar => Produtos.Any() && !EstáEnviandoCatálogo;

        public CatalogoPersonalizadoPageViewModel(CatálogoPersonalizadoService catálogoPersonalizadoService,
            ICatálogoPersonalizadoProdutosRepositório catálogoPersonalizadoProdutosRepositório, 
            ICatálogoPersonalizadoRepositório catálogoPersonalizadoRepositório, 
            IMapper mapper, 
            IPageDialogService pageDialogService, 
            EldavoAppCenterLogger logger, 
            IShare share, 
            INavigationService navigationService, 
            IScheduler scheduler, IEventAggregator eventAggregator, 
            ModalComCampoDeTextoService modalComCampoDeTextoService,
            IPreferences preferences,
            IConnectivity connectivity,
            IUserSession userSession)
        {
            _catálogoPersonalizadoProdutosRepositório = catálogoPersonalizadoProdutosRepositório;
            _catálogoPersonalizadoRepositório = catálogoPersonalizadoRepositório;
            _mapper = mapper;
            _catálogoPersonalizadoService = catálogoPersonalizadoService;
            _logger = logger;
            _share = share;
            _navigationService = navigationService;
            _scheduler = scheduler;
            _eventAggregator = eventAggregator;
            _modalComCampoDeTextoService = modalComCampoDeTextoService;
            _pageDialogService = pageDialogService;
            // Assigned before any binding can read PodeMostrarBotãoCompartilhar, which calls
            // Produtos.Any().
            Produtos = new ObservableRangeCollection<ProdutoViewModel>();
            CompartilharCatálogoCommand = new AsyncCommand(async () => await CompartilharCatálogo());
            // The command parameter is cast with as, so anything that is not a ProdutoViewModel
            // arrives as null and RemoverProduto ignores it.
            RemoverProdutoDoCatálogoCommand = new AsyncCommand(async (produto) => await RemoverProduto(produto as ProdutoViewModel));
            AbrirBuscaProdutosCommand = new AsyncCommand(async () => await AbrirBuscaDeProdutos());
            // The property is typed ICommand but holds an AsyncCommand like the others.
            EditarTítuloDoCatálogoCommand = new AsyncCommand(async () => await EditarTítuloDoCatálogo());
            _preferences = preferences;
            _connectivity = connectivity;
            _userSession = userSession;
        }

        private async Task EditarTítuloDoCatálogo()
        {
            var novoTítulo = await _modalComCampoDeTextoService.ExibirModal(AppResources.EditarTítuloDoCatálogo,
                AppResources.Salvar,
                AppResources.Voltar,
                TítuloCatálogoPersonalizado);

            // A null result from the modal ends the edit without touching the repository or the
            // displayed title.
            if (novoTítulo == null)
                return;
            
            // An empty string is stored as the SemNome resource; a whitespace-only title is not
            // caught here and is saved as typed.
            if(novoTítulo == string.Empty)
                novoTítulo = AppResources.SemNome;

            // The catalog is re-read from the repository, so only Título changes on the stored
            // record.
            var catálogoPersonalizado = await _catálogoPersonalizadoRepositório.ObterCatálogoPersonalizado(IdCatálogoPersonalizado);
            catálogoPersonalizado.Título = novoTítulo;
            
            await _catálogoPersonalizadoRepositório.AtualizarCatálogoPersonalizado(catálogoPersonalizado);
            // The bound title changes only after the repository update completes, and the sync
            // trigger runs last.
            TítuloCatálogoPersonalizado = novoTítulo;
            await _scheduler.TriggerSincronizadoresCatálogoPersonalizado();
        }

        /// <summary>
        /// Returns true when a session already exists; otherwise makes one TentarLogin attempt and
        /// reports whether the user is logged in afterwards.
        /// </summary>
        private async Task<bool> TokenEstáValido()
        {
            var estáLogado = await _userSession.ObterEstáLogado();

            if (!estáLogado)
            {
                await _userSession.TentarLogin();

                var tentativaDeLoginSucedeu = await _userSession.ObterEstáLogado();

                if (tentativaDeLoginSucedeu)
                    return true;

                return false;
            }

            return true;
        }

        private async Task CompartilharCatálogo()
        {
            EstáEnviandoCatálogo = true;
            
            // If any product is a promotion, the flow moves to PopupPrecoPromocionalPage with the
            // current products and title, and this method creates no link itself.
            if (Produtos.Any(s => s.ÉPromoção))
            {
                await _navigationService.NavigateAsync("PopupPrecoPromocionalPage", new NavigationParameters
                {
                    {"ItensCatalógoPersonalizado", Produtos},
                    {"TítuloCatálogoPersonalizado", TítuloCatálogoPersonalizado}
                });
            }
            else
            {
                EstáEnviandoCatálogo = true;
                var linkCatálogo = await CriarCatálogo();

                // A blank link covers both a service failure (CriarCatálogo logs and returns null)
                // and an empty result. When the session cannot be restored the method exits
                // without an alert; otherwise the user sees the generic share error.
                if (string.IsNullOrWhiteSpace(linkCatálogo))
                {
                    if (!await TokenEstáValido())
                    {
                        EstáEnviandoCatálogo = false;
                        return;
                    }

                    await _pageDialogService.DisplayAlertAsync(AppResources.Atenção, AppResources.ErroCompartilharCatálogo, AppResources.Ok);
                }
                else
                {
                    // Example: with link L the shared text is the VejaEsteCatálogoQueSelecionei
                    // resource, a colon, a space and then L.
                    await _share.RequestAsync($"{AppResources.VejaEsteCatálogoQueSelecionei}: {linkCatálogo}");
                }
            }
            
            // Reached by the promotion branch and both non-login branches; the login-failure
            // branch clears the flag itself before returning.
            EstáEnviandoCatálogo = false;
        }
        
        /// <summary>
        /// Exceptions from the service are reported to the logger and turned into null, which
        /// CompartilharCatálogo treats as a failed share.
        /// </summary>
        private async Task<string> CriarCatálogo()
        {
            try
            {
                return await _catálogoPersonalizadoService.CriarCatálogoPersonalizado(Produtos.ToList(), TítuloCatálogoPersonalizado);
            }
            catch (Exception e)
            {
                _logger.Report(e);
                return null;
            }
        }

        /// <summary>
        /// Re-enables the menu gesture that OnNavigatedTo disabled while this page is shown.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; the busy flag is the only visible sign
        /// that loading is still running.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);
            var produtosSelecionados = parameters.GetValueOrDefault<List<BuscaProdutoSelecionado>>("BuscaMúltiplosProdutosSelecionados");
            
            // When a search was cancelled the method returns before loading anything; the menu
            // gesture has already been disabled and the current list stays as it is.
            var seleçãoCancelada = parameters.GetValueOrDefault<bool>("SeleçãoProdutoDaBuscaCancelada");
            if (seleçãoCancelada)
                return;
            
            // The id is taken from parameters only on the first arrival; later returns to this
            // page keep the catalog already shown.
            if(IdCatálogoPersonalizado == Guid.Empty)
                IdCatálogoPersonalizado = parameters.GetValue<Guid>("IdCatálogoPersonalizadoSelecionado");
            
            EstáEnviandoCatálogo = true;
            
            var catálogoPersonalizado = await _catálogoPersonalizadoRepositório.ObterCatálogoPersonalizado(IdCatálogoPersonalizado);
            // A null title falls back to CatálogoSemTítulo for display only; the stored catalog is
            // not changed.
            TítuloCatálogoPersonalizado = catálogoPersonalizado.Título ?? AppResources.CatálogoSemTítulo;

            // The ?.Any() == true check skips both a missing parameter and an empty list.
            if (produtosSelecionados?.Any() == true)
                await AdicionarProdutosSelecionadosAoCatálogo(produtosSelecionados, catálogoPersonalizado);

            // Products are reloaded from the repository on every non-cancelled arrival, so the
            // list includes rows just inserted.
            await CarregarProdutos();

            // Clearing the flag also raises PodeMostrarBotãoCompartilhar, which is how the share
            // button picks up the freshly loaded products.
            EstáEnviandoCatálogo = false;
        }

        private async Task AdicionarProdutosSelecionadosAoCatálogo(List<BuscaProdutoSelecionado> produtos, CatálogoPersonalizado catálogo)
        {
            // A catalog with pending synchronization first has its products job fired, before the
            // new rows are written.
            if (catálogo.SincronizaçãoPendente)
                await SincronizarCatálogoPersonalizado();

            var produtosAInserir = _mapper.Map<List<CatálogoPersonalizadoProduto>>(produtos);
            // Each mapped row is stamped with the current catalog id, so the rows are written to
            // this catalog whatever the mapping filled in.
            produtosAInserir.ForEach(produto => produto.IdCatálogoPersonalizado = IdCatálogoPersonalizado);

            await _catálogoPersonalizadoProdutosRepositório.InserirOuAtualizarProdutos(produtosAInserir);
            await _scheduler.TriggerSincronizadoresCatálogoPersonalizado();
        }

        private async Task CarregarProdutos()
        {
            // The old collection is replaced by an empty one before the query, so the page shows
            // no products while they load.
            Produtos = new ObservableRangeCollection<ProdutoViewModel>();
            var produtos = await _catálogoPersonalizadoProdutosRepositório.ObterProdutosDoCatálogoParaExibição(IdCatálogoPersonalizado);
            Produtos.ReplaceRange(produtos);
            // ReplaceRange fills the collection in place, so Produtos is raised again for bindings
            // that read it through the property.
            RaisePropertyChanged(nameof(Produtos));
        }
        
        private async Task RemoverProduto(ProdutoViewModel produto)
        {
            if (produto == null)
                return;
            
            var catálogoPersonaliazdoProduto = _mapper.Map<CatálogoPersonalizadoProduto>(produto);
            // The current catalog id is set on the mapped row so the delete targets this catalog's
            // entry.
            catálogoPersonaliazdoProduto.IdCatálogoPersonalizado = IdCatálogoPersonalizado;
            
            await _catálogoPersonalizadoProdutosRepositório.DeletarProdutoDoCatálogo(catálogoPersonaliazdoProduto);
            // Deletion is local first, then the products sync job is fired; the item leaves the
            // list only after both awaits complete.
            await SincronizarCatálogoPersonalizado();
            
            Produtos.Remove(produto);
            // Remove mutates the collection in place and bypasses the Produtos setter, so the
            // share-button property is raised by hand; removing the last product hides the button.
            OnPropertyChanged(nameof(PodeMostrarBotãoCompartilhar));
        }
        
        private async Task AbrirBuscaDeProdutos()
        {
            // Opens the search modally with multiple selection enabled; OnNavigatedTo handles the
            // selection or cancellation parameters when this page is shown again.
            await _navigationService.NavigateAsync("BuscaProdutosComponente", new NavigationParameters
                {
                    {"PermitirSeleçãoMúltiplaNaBuscaDeProdutos", true}
                },useModalNavigation: true, animated: true);
        }

        private async Task SincronizarCatálogoPersonalizado()
        {
            // Looks up the job keys in the catalog synchronizer group and fires only the one named
            // CatálogoPersonalizadoProdutosJob, using the first match if several keys share that
            // name.
            var grupoSincronizadoresCatalogo = GroupMatcher<JobKey>.GroupEquals("SincronizadoresGrupo.Catálogo");
            var jobsNoGrupoCatalogo = await _scheduler.GetJobKeys(grupoSincronizadoresCatalogo);
            await _scheduler.TriggerJob(jobsNoGrupoCatalogo.FirstOrDefault(x => x.Name == "CatálogoPersonalizadoProdutosJob"));
        }
    }
}

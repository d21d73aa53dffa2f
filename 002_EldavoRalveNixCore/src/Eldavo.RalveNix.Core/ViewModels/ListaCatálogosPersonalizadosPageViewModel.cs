/*
 * Drives a page that lists, searches, sorts, creates and deletes custom catalogs, and can build a
 * new catalog from a product collection. Each search goes through PesquisarCatálogos, which reads
 * the search text and the chosen sort option and refills the bound collection in place. The sort
 * option comes back from a radio-button popup through navigation parameters, which OnNavigatedTo
 * reads before it reloads the list, so a new choice takes effect on return. Creation and deletion
 * write through the repositories, fire the scheduler's catalog sync jobs, then either navigate to
 * the catalog page or drop the item from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmHelpers;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using Quartz;
using Quartz.Impl.Matchers;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Prism.Events;
using System.Windows.Input;
using AutoMapper;
using Prism.Mvvm;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ListaCatálogosPersonalizadosPageViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Bound list of catalogs. Searches refill it in place with ReplaceRange or Clear instead
        /// of assigning a new instance, so this setter seldom fires; the code raises the change
        /// notification by hand after each change.
        /// </summary>
        public ObservableRangeCollection<CatálogoPersonalizado> CatálogosPersonalizados
        {
            get => _catálogosPersonalizados;
            set
            {
                if (Equals(_catálogosPersonalizados, value))
                    return;

                _catálogosPersonalizados = value;
                OnPropertyChanged(nameof(CatálogosPersonalizados));
            }
        }

        public ICommand CriarCatálogoPersonalizadoCommand
        {
            get => _criarCatálogoPersonalizadoCommand;
            private set
            {
                if (Equals(_criarCatálogoPersonalizadoCommand, value))
                    return;

                _criarCatálogoPersonalizadoCommand = value;
                OnPropertyChanged(nameof(CriarCatálogoPersonalizadoCommand));
            }
        }
        
        public ICommand CriarCatálogoPersonalizadoColecaoCommand
        {
            get => _criarCatálogoPersonalizadoColecaoCommand;
            private set
            {
                if (Equals(_criarCatálogoPersonalizadoColecaoCommand, value))
                    return;

                _criarCatálogoPersonalizadoColecaoCommand = value;
                OnPropertyChanged(nameof(CriarCatálogoPersonalizadoColecaoCommand));
            }
        }

        public ICommand SelecionarCatálogoCommand
        {
            get => _selecionarCatálogoCommand;
            private set
            {
                if (Equals(_selecionarCatálogoCommand, value))
                    return;

                _selecionarCatálogoCommand = value;
                OnPropertyChanged(nameof(SelecionarCatálogoCommand));
            }
        }

        public ICommand ExcluirCatálogoCommand
        {
            get => _excluirCatálogoCommand;
            private set
            {
                if (Equals(_excluirCatálogoCommand, value))
                    return;

                _excluirCatálogoCommand = value;
                OnPropertyChanged(nameof(ExcluirCatálogoCommand));
            }
        }

        public ICommand OrdenaçãoCommand
        {
            get => _ordenaçãoCommand;
            set
            {
                if (Equals(_ordenaçãoCommand, value))
                    return;

                _ordenaçãoCommand = value;
                OnPropertyChanged(nameof(OrdenaçãoCommand));
            }
        }

        public ICommand BuscarCatalogosCommand { get; }
        public ICommand LimparBuscaCatalogoCommand { get; }

        /// <summary>
        /// PossuiFiltroSelecionado is derived from this text, so the setter notifies for both
        /// properties.
        /// </summary>
        public string TextoDaBusca
        {
            get => _textoDaBusca;
            set
            {
                if (string.Equals(_textoDaBusca, value))
                    return;

                _textoDaBusca = value;
                OnPropertyChanged(nameof(PossuiFiltroSelecionado));
                OnPropertyChanged(nameof(TextoDaBusca));
            }
        }

        public string ÚltimaPáginaNavegação
        {
            get => _ÚltimaPáginaNavegação;
            set
            {
                if (string.Equals(_ÚltimaPáginaNavegação, value))
                    return;

                _ÚltimaPáginaNavegação = value;
                OnPropertyChanged(nameof(ÚltimaPáginaNavegação));
            }
        }

        /// <summary>
        /// A fixed resource string. After each search the code raises a change notification for it
        /// again so the empty-list view refreshes.
        /// </summary>
        public string MensagemListaVazia => AppResources.CrieUmCatálogoPersonalizadoCriado;

        public bool EstáPesquisando
        {
            get => _estáPesquisando;
            set
            {
                if (_estáPesquisando == value)
                    return;

                _estáPesquisando = value;
                OnPropertyChanged(nameof(EstáPesquisando));
            }
        }

        public bool FezBusca
        {
            get => _fezBusca;
            set
            {
                if (_fezBusca == value)
                    return;

                _fezBusca = value;
                OnPropertyChanged(nameof(FezBusca));
            }
        }

        /// <summary>
        /// Backed by _buscandoProdutos. PesquisarCatálogos uses it as a re-entry guard.
        /// </summary>
        public bool BuscandoCatalogos
        {
            get => _buscandoProdutos;
            set
            {
                if (_buscandoProdutos == value)
                    return;

                _buscandoProdutos = value;
                OnPropertyChanged(nameof(BuscandoCatalogos));
            }
        }

        /// <summary>
        /// Backed by _buscandoMaisProdutos. It is only written through the device service's
        /// main-thread dispatch.
        /// </summary>
        public bool BuscandoMaisCatalogos
        {
            get => _buscandoMaisProdutos;
            set
            {
                if (_buscandoMaisProdutos == value)
                    return;

                _buscandoMaisProdutos = value;
                OnPropertyChanged(nameof(BuscandoMaisCatalogos));
            }
        }

        public FiltroOrdenacaoViewModel OrdenaçãoListaDeCatalogo
        {
            get => _ordenaçãoListaDeCatalogo;
            set
            {
                if (Equals(_ordenaçãoListaDeCatalogo, value))
                    return;

                _ordenaçãoListaDeCatalogo = value;
                OnPropertyChanged(nameof(OrdenaçãoListaDeCatalogo));
            }
        }

        /// <summary>
        /// True for any non-empty text, including whitespace. For example, " " searches by title,
        /// while "" or null loads every active catalog.
        /// </summary>
        public bool PossuiFiltroSelecionado => !string.IsNullOrEmpty(TextoDaBusca);
        
        private int _páginaAtual = 1;

        public ListaCatálogosPersonalizadosPageViewModel(
            ModalComCampoDeTextoService modalComCampoDeTexto,
            ModalComListaItensService modalComListaItens,
            ICatálogoPersonalizadoRepositório catálogoPersonalizadoRepositório,
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            IScheduler scheduler,
            IDeviceService deviceService,
            IColeçõesRepositório iColeçõesRepositório, 
            ICatálogoPersonalizadoProdutosRepositório catálogoPersonalizadoProdutosRepositório,
            IProdutosRepositório produtosRepositório, 
            IMapper mapper, 
            IConnectivity connectivity)
        {
            _coleçõesRepositório = iColeçõesRepositório;
            _catálogoPersonalizadoRepositório = catálogoPersonalizadoRepositório;
            _modalComCampoDeTexto = modalComCampoDeTexto;
            _modalComListaItens = modalComListaItens;
            _navigationService = navigationService;
            _scheduler = scheduler;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            _deviceService = deviceService;
            // Builds the popup's sort options before any command can open the popup.
            ConfigurarTiposDeOrdenação();
            _cancellationTokenSource = new CancellationTokenSource();
            CatálogosPersonalizados = new ObservableRangeCollection<CatálogoPersonalizado>();
            CriarCatálogoPersonalizadoCommand = new Command(async () => await CriarCatálogoPersonalizado());
            CriarCatálogoPersonalizadoColecaoCommand = new Command(async () => await CriarCatálogoPersonalizadoColecao());
            // Commands that take a parameter receive the tapped catalog from the view; selection
            // forwards only its Id to navigation.
            SelecionarCatálogoCommand = new Command<CatálogoPersonalizado>(async (catálogoPersonalizado) => await NavegarParaCatálogoPersonalizado(catálogoPersonalizado.Id));
            ExcluirCatálogoCommand = new Command<CatálogoPersonalizado>(async (catálogoPersonalizado) => await ExcluirCatálogoPersonalizado(catálogoPersonalizado));
            _catálogoPersonalizadoProdutosRepositório = catálogoPersonalizadoProdutosRepositório;
            _produtosRepositório = produtosRepositório;
            _mapper = mapper;
            _connectivity = connectivity;
            // The default sort is DataEntradaLinha ("Mais Recentes"), which lists catalogs by
            // DataDeCriação, newest first.
            OrdenaçãoListaDeCatalogo = new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha);
            OrdenaçãoCommand = new Command(async () => await NavegarParaPopupOpçõesOrdenação());
            BuscarCatalogosCommand = new Command(async () => await IniciarBusca());
            LimparBuscaCatalogoCommand = new Command(async () => await LimparBuscaProduto());
        }
        
        
        /// <summary>
        /// Same flow as IniciarBusca, but it also empties the search text and resets the sort to
        /// the default before reloading. The result is the full list of active catalogs, newest
        /// first.
        /// </summary>
        private async Task LimparBuscaProduto()
        {
            // EstáPesquisando and FezBusca bracket the reload: while it runs, the view shows a
            // search in progress with no finished result.
            EstáPesquisando = true;
            FezBusca = false;
            
            _paginafinal = false;
            _páginaAtual = 1;
            CatálogosPersonalizados.Clear();
            RaisePropertyChanged(nameof(CatálogosPersonalizados));
            // The text must be cleared before PesquisarCatálogos runs, because the search reads
            // PossuiFiltroSelecionado to decide between a title search and the full list.
            TextoDaBusca = string.Empty;
            OrdenaçãoListaDeCatalogo = new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha);

            await PesquisarCatálogos();
            RaisePropertyChanged(nameof(MensagemListaVazia));
            EstáPesquisando = false;
            FezBusca = true;
        }

        /// <summary>
        /// Starts a fresh search with the current text and sort. The list is emptied first so old
        /// results do not show while the repository call is pending.
        /// </summary>
        private async Task IniciarBusca()
        {
            EstáPesquisando = true;
            FezBusca = false;
            
            _paginafinal = false;
            _páginaAtual = 1;
            CatálogosPersonalizados.Clear();
            RaisePropertyChanged(nameof(CatálogosPersonalizados));

            await PesquisarCatálogos();
            RaisePropertyChanged(nameof(MensagemListaVazia));
            EstáPesquisando = false;
            FezBusca = true;
        }
        
        /// <summary>
        /// Loads catalogs and orders them by the current sort key. Any search text means a title
        /// search; otherwise all active catalogs are loaded. Callers set the flags and text before
        /// calling it.
        /// </summary>
        private async Task PesquisarCatálogos()
        {
            // Cancels the previous source and replaces it, so each call starts with a new token
            // source.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            
            _páginaAtual = 1;
            // If a load is already running, for example a second tap while the repository call is
            // awaited, this call returns without touching the list.
            if (!BuscandoCatalogos)
            {
                BuscandoCatalogos = true;
                // This is queued to the main thread, so the flag may change after later lines have
                // run.
                _deviceService.BeginInvokeOnMainThread(() => BuscandoMaisCatalogos = true);
                
                if (PossuiFiltroSelecionado)
                {
                    // A null result empties the list. A non-null result replaces the list contents
                    // in the chosen order.
                    if (await _catálogoPersonalizadoRepositório.ObterListaDeCatálogosPersonalizadoPeloTitulo(TextoDaBusca) is { } catalogosPersonalizados)
                    {
                        // DataEntradaLinha sorts newest first. CódigoProdutoDecrescente is "De A a
                        // Z", ascending by Título. CódigoProdutoCrescente is "De Z a A",
                        // descending. For example, titles "B","A" under "De A a Z" become A,B. Any
                        // other key leaves the list as it was.
                        switch (OrdenaçãoListaDeCatalogo.Chave)
                        {
                            case TipoOrdenaçãoEnum.DataEntradaLinha:
                                CatálogosPersonalizados.ReplaceRange(catalogosPersonalizados.OrderByDescending(x => x.DataDeCriação));
                                break;

                            case TipoOrdenaçãoEnum.CódigoProdutoDecrescente:
                                CatálogosPersonalizados.ReplaceRange(catalogosPersonalizados.OrderBy(x => x.Título));
                                break;

                            case TipoOrdenaçãoEnum.CódigoProdutoCrescente:
                                CatálogosPersonalizados.ReplaceRange(catalogosPersonalizados.OrderByDescending(x => x.Título));
                                break;
                        }
                    }
                    else
                        CatálogosPersonalizados.Clear();
                }
                else
                {
                    if (await _catálogoPersonalizadoRepositório.ObterCatálogosPersonalizadosAtivos() is { } catalogosPersonalizados)
                    {
                        // Same key-to-order mapping as the title search above.
                        switch (OrdenaçãoListaDeCatalogo.Chave)
                        {
                            case TipoOrdenaçãoEnum.DataEntradaLinha:
                                CatálogosPersonalizados.ReplaceRange(catalogosPersonalizados.OrderByDescending(x => x.DataDeCriação));
                                break;

                            case TipoOrdenaçãoEnum.CódigoProdutoDecrescente:
                                CatálogosPersonalizados.ReplaceRange(catalogosPersonalizados.OrderBy(x => x.Título));
                                break;

                            case TipoOrdenaçãoEnum.CódigoProdutoCrescente:
                                CatálogosPersonalizados.ReplaceRange(catalogosPersonalizados.OrderByDescending(x => x.Título));
                                break;
                        }
                    }
                    else
                        CatálogosPersonalizados.Clear();
                }

                // The guard is released before the notification, so a search triggered by the
                // refreshed view is not skipped.
                BuscandoCatalogos = false;
                RaisePropertyChanged(nameof(CatálogosPersonalizados)); 
                _deviceService.BeginInvokeOnMainThread(() => BuscandoMaisCatalogos = false);
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters) {}

        /// <summary>
        /// Runs each time the page is shown, including on return from the sort popup. The popup's
        /// result is applied first so the reload uses the new order.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            TentarExtrairRetornoDoPopupDeSeleção(parameters);
            // Publishes false on HabilitarGestoMenuEvent when this page appears.
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);
            await PesquisarCatálogos();
        }

        private async Task CriarCatálogoPersonalizado()
        {
            // A null title means the modal was cancelled. Any other string, even an empty one,
            // creates a catalog.
            var tituloCatalogo = await _modalComCampoDeTexto.ExibirModal(AppResources.DeUmTítuloParaOCatalogo, AppResources.Salvar, AppResources.Cancelar);
            if (tituloCatalogo is null)
                return;
            // The repository returns the new catalog's Guid, which is used below to open its page.
            var idCatálogo = await _catálogoPersonalizadoRepositório.CriarCatálogoPersonalizado(tituloCatalogo);
            // Sync runs before navigation, so the new catalog is sent through the catalog sync
            // jobs before its page opens.
            await _scheduler.TriggerSincronizadoresCatálogoPersonalizado();
            RaisePropertyChanged(nameof(CatálogosPersonalizados));
            await NavegarParaCatálogoPersonalizado(idCatálogo);
        }
        
        /// <summary>
        /// Lets the user pick a collection by its description, then creates a catalog with that
        /// description as its title and fills it with the collection's products.
        /// </summary>
        private async Task CriarCatálogoPersonalizadoColecao()
        {
            var colecoes = await _coleçõesRepositório.ObterColeções();
            if (colecoes is null) return;

            var titulosColecoes = colecoes.Select(x => x.Descrição).ToList();

            // A null or blank answer ends the flow, and so does an answer equal to the localized
            // cancel text.
            var tituloColecaoSelecionada = await _modalComListaItens.ExibirModal(titulosColecoes, "Escolha uma Coleção", "Cancelar");
            if (string.IsNullOrWhiteSpace(tituloColecaoSelecionada))
                return;

            if (tituloColecaoSelecionada == AppResources.Cancelar)
                return;
            
            // If two collections share a description, the first match wins.
            var colecaoSelecionada = colecoes.Where(x => x.Descrição == tituloColecaoSelecionada).FirstOrDefault();
            
            if (colecaoSelecionada is null)
                return;
            
            // The catalog is created before products are fetched. If the collection yields no
            // products, an empty catalog still exists and is opened.
            var idCatálogo = await _catálogoPersonalizadoRepositório.CriarCatálogoPersonalizado(tituloColecaoSelecionada);
            var produtosSelecionados = await BuscarProdutosColecao(colecaoSelecionada.Id);
            
            if (produtosSelecionados is not null && produtosSelecionados.Any())
                 await _catálogoPersonalizadoProdutosRepositório.InserirOuAtualizarProdutos(produtosSelecionados, idCatálogo);
            await _scheduler.TriggerSincronizadoresCatálogoPersonalizado();
            RaisePropertyChanged(nameof(CatálogosPersonalizados));
            await NavegarParaCatálogoPersonalizado(idCatálogo);
        }

        /// <summary>
        /// Busca os produtos associados a uma coleção, seja no backend ou no banco de dados local.
        /// </summary>
        /// <param name="idColecao">O ID da coleção que contém os produtos associados.</param>
        /// <returns>Uma lista de produtos da coleção.</returns>
        /// <remarks>
        /// Essa função verifica se o dispositivo está online. Se estiver online, ela busca os produtos diretamente do backend,
        /// caso contrário, busca os produtos armazenados no banco de dados local.
        /// Se os produtos forem encontrados, eles são mapeados para o modelo `ProdutoViewModel` e retornados como uma lista.
        /// Caso contrário, uma lista vazia é retornada.
        /// </remarks>
        public async Task<List<ProdutoViewModel>> BuscarProdutosColecao(int idColecao)
        {
            IEnumerable<Produto> produtos;

            // Only NetworkAccess.Internet counts as online; any other access state reads from the
            // local database.
            if (_connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                produtos = await BuscarProdutosColecaoOnlineComFiltros(idColecao);
            else
                produtos = await BuscarProdutosColecaoDoBanco(idColecao);

            if (produtos != null && produtos.Any())
                return _mapper.Map<List<ProdutoViewModel>>(produtos);

            return new List<ProdutoViewModel>();
        }

        /// <summary>
        /// Opens the catalog page. The catalog Guid is passed under the key that page reads.
        /// </summary>
        private async Task NavegarParaCatálogoPersonalizado(Guid idCatálogo)
        {
            await _navigationService.NavigateAsync(
                "CatalogoPersonalizadoPage",
                new NavigationParameters
                {
                    {"IdCatálogoPersonalizadoSelecionado", idCatálogo}
                });
        }

        /// <summary>
        /// Nothing happens unless the user confirms the alert with the delete button.
        /// </summary>
        private async Task ExcluirCatálogoPersonalizado(CatálogoPersonalizado catálogo)
        {
            if (await _pageDialogService.DisplayAlertAsync(
                AppResources.DesejaExcluir,
                AppResources.EssaAçãoNãoPoderáSerDesfeita,
                AppResources.Excluir,
                AppResources.Voltar))
            {
                // The catalog is inactivated, not removed from storage. The unfiltered search
                // loads only active catalogs, so it will not come back there.
                await _catálogoPersonalizadoRepositório.InativarCatálogoPersonalizado(catálogo.Id);
                await SincronizarCatálogoPersonalizado();
                // The item is removed from the bound list directly instead of reloading; Remove
                // matches the same instance the command received.
                CatálogosPersonalizados.Remove(catálogo);
                RaisePropertyChanged(nameof(CatálogosPersonalizados));
            }
        }

        /// <summary>
        /// Triggers only the job named CatálogosPersonalizadosJob within the catalog sync group,
        /// not every job in that group.
        /// </summary>
        private async Task SincronizarCatálogoPersonalizado()
        {
            var jobKeys = await _scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals("SincronizadoresGrupo.Catálogo"));
            await _scheduler.TriggerJob(jobKeys.FirstOrDefault(x => x.Name == "CatálogosPersonalizadosJob"));
        }

        /// <summary>
        /// The repository filters by a list of collection ids, so the single id is wrapped in a
        /// one-element list. The same DataEntradaLinha order used as the page default is passed.
        /// </summary>
        private async Task<IEnumerable<Produto>> BuscarProdutosColecaoDoBanco(int idColecao)
        {
            var idsColecoes = new List<int> { idColecao };
            var produtos = await _produtosRepositório.ObterProdutos(1, 150, null, null, null, TipoOrdenaçãoEnum.DataEntradaLinha, false,idsColecoes);
            return produtos;
        }
        
        /// <summary>
        /// Builds a request whose only filter is this collection. The filter's description is left
        /// empty because only the id is set.
        /// </summary>
        private async Task<IEnumerable<Produto>> BuscarProdutosColecaoOnlineComFiltros(int idColecao)
        {
            var filtrosSolicitaçãoDTO = new ProdutosRequestDTO(0,150);

            var filtroColecao = new List<FiltroColeçãoViewModel> {new FiltroColeçãoViewModel(idColecao, "")};
            filtrosSolicitaçãoDTO.AddFiltroColecao(filtroColecao);
            
            var produtos = await _produtosRepositório.ObterProdutosOnlineFiltros(filtrosSolicitaçãoDTO, 1, 50);
            return produtos;
        }
        /// <summary>
        /// Applies a popup's selection only when both keys are present and the popup type is
        /// Ordenação. If the returned item is not a FiltroOrdenacaoViewModel, the sort falls back
        /// to DataEntradaLinha.
        /// </summary>
        private void TentarExtrairRetornoDoPopupDeSeleção(INavigationParameters parameters)
        {
            if (parameters?.ContainsKey("RadioButtonListItemSelecionado") == true)
            {
                if (parameters?.ContainsKey("TipoPopupLista") == true && parameters?["TipoPopupLista"] is TipoPopupLista tipoPopupLista && tipoPopupLista == TipoPopupLista.Ordenação)
                    OrdenaçãoListaDeCatalogo = parameters?["RadioButtonListItemSelecionado"] as FiltroOrdenacaoViewModel ?? new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha);
            }
        }

        /// <summary>
        /// These three options are what the sort popup shows. Their keys must match the cases
        /// handled in PesquisarCatálogos, or a choice would leave the list unchanged.
        /// </summary>
        private void ConfigurarTiposDeOrdenação() => _tiposDeOrdenação = new List<FiltroOrdenacaoViewModel>
        {
            new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.DataEntradaLinha, "Mais Recentes"),
            new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.CódigoProdutoDecrescente, "De A a Z"),
            new FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum.CódigoProdutoCrescente, "De Z a A")
        };
        
        /// <summary>
        /// Records the popup as the last navigation target. The popup is opened with the sort
        /// options and the Ordenação type, and its selection returns through OnNavigatedTo.
        /// </summary>
        private async Task NavegarParaPopupOpçõesOrdenação()
        {
            ÚltimaPáginaNavegação = "PopupRadioButtonList";
            await _navigationService.NavigateAsync(
                "PopupRadioButtonList",
                new NavigationParameters
                {
                    {"RadioButtonListItemsSource", _tiposDeOrdenação},
                    {"TipoPopupLista", TipoPopupLista.Ordenação}
                });
        }

        private ObservableRangeCollection<CatálogoPersonalizado> _catálogosPersonalizados;
        private ICommand _criarCatálogoPersonalizadoCommand;
        private ICommand _criarCatálogoPersonalizadoColecaoCommand;
        private ICommand _selecionarCatálogoCommand;
        private ICommand _ordenaçãoCommand;
        private ICommand _excluirCatálogoCommand;
        private string _textoDaBusca;
        private string _ÚltimaPáginaNavegação;
        private bool _estáPesquisando;
        private bool _fezBusca;
        /// <summary>
        /// Backing field of BuscandoCatalogos despite its name.
        /// </summary>
        private bool _buscandoProdutos;
        /// <summary>
        /// Backing field of BuscandoMaisCatalogos despite its name.
        /// </summary>
        private bool _buscandoMaisProdutos;
        private readonly ICatálogoPersonalizadoRepositório _catálogoPersonalizadoRepositório;
        private readonly ICatálogoPersonalizadoProdutosRepositório _catálogoPersonalizadoProdutosRepositório;
        private readonly IMapper _mapper;
        private readonly IProdutosRepositório _produtosRepositório;
        private readonly IColeçõesRepositório _coleçõesRepositório;
        private readonly INavigationService _navigationService;
        private readonly IScheduler _scheduler;
        private readonly IPageDialogService _pageDialogService;
        private readonly IConnectivity _connectivity;
        private readonly IEventAggregator _eventAggregator;
        private bool _paginafinal;
        private FiltroOrdenacaoViewModel _ordenaçãoListaDeCatalogo;
        /// <summary>
        /// Holds FiltroOrdenacaoViewModel instances typed as IRadioButtonItem so they can be passed
        /// straight to the popup as its items source.
        /// </summary>
        private IEnumerable<IRadioButtonItem> _tiposDeOrdenação;
        private readonly IDeviceService _deviceService;
        private readonly ModalComCampoDeTextoService _modalComCampoDeTexto;
        private readonly ModalComListaItensService _modalComListaItens;
        /// <summary>
        /// Replaced by PesquisarCatálogos on every call after the previous one is cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
    }
}

/*
 * Manages the list of products that have an active price configuration, and the steps to create,
 * edit and delete one. InitializeAsync merges products from two repositories into one list sorted
 * by title. Adding a product starts with a modal product search. When navigation returns with the
 * chosen product, OnNavigatedTo maps it and opens the configuration page, and a later return
 * carrying the edited product appends it unless its IdProduto is already listed. Deleting asks for
 * confirmation, inactivates the configuration, triggers the synchronization jobs and only then
 * removes the row.
 */
using AutoMapper;
using MvvmHelpers;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Quartz;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Extensions;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ListaProdutosComConfiguracaoPreçoPageViewModel : BindableBase, INavigationAware, IInitializeAsync
    {
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;
        private readonly IProdutosRepositório _produtosRepositório;
        private readonly IProdutosResumidosRepositório _produtosResumidosRepositório;
        private readonly IPageDialogService _pageDialogService;
        private readonly IConfiguraçãoPreçoProdutosRepositório _configuraçãoPreçoProdutoRepositório;
        /// <summary>
        /// Used only to trigger the price configuration synchronizers after a deletion.
        /// </summary>
        private readonly IScheduler _scheduler;
        private readonly EldavoAppCenterLogger _logger;

        private ObservableRangeCollection<ProdutoViewModel> _listaConfiguraçõesPreçoProduto;
        public ObservableRangeCollection<ProdutoViewModel> ListaConfiguraçõesPreçoProduto
        {
            get => _listaConfiguraçõesPreçoProduto;
            set
            {
                if (Equals(_listaConfiguraçõesPreçoProduto, value))
                    return;

                _listaConfiguraçõesPreçoProduto = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Opens the modal product search; the chosen product comes back through OnNavigatedTo.
        /// </summary>
        public ICommand ConfigurarPreçoCommand { get; }
        public ICommand SelecionarProdutoCommand { get; }
        public ICommand ExcluirConfiguraçãoPreçoDoProdutoCommand { get; }

        public ListaProdutosComConfiguracaoPreçoPageViewModel(
            INavigationService navigationService,
            IMapper mapper,
            IProdutosRepositório produtosRepositório,
            IProdutosResumidosRepositório produtosResumidosRepositório,
            IPageDialogService pageDialogService,
            IConfiguraçãoPreçoProdutosRepositório configuraçãoPreçoProdutoRepositório,
            IScheduler scheduler,
            EldavoAppCenterLogger logger)
        {
            _navigationService = navigationService;
            _mapper = mapper;
            _produtosRepositório = produtosRepositório;
            _produtosResumidosRepositório = produtosResumidosRepositório;
            _configuraçãoPreçoProdutoRepositório = configuraçãoPreçoProdutoRepositório;
            _pageDialogService = pageDialogService;
            _scheduler = scheduler;
            _logger = logger;

            ListaConfiguraçõesPreçoProduto = new ObservableRangeCollection<ProdutoViewModel>();
            ConfigurarPreçoCommand = new Command(async () => await NavegarParaBuscaDeProdutos());
            SelecionarProdutoCommand = new Command<ProdutoViewModel>(async (produto) => await NavegarParaConfiguraçãoPreçoProduto(produto));
            ExcluirConfiguraçãoPreçoDoProdutoCommand = new Command<ProdutoViewModel>(async (produto) => await ExcluirConfiguraçãoPreçoDoProduto(produto));
        }

        private async Task NavegarParaConfiguraçãoPreçoProduto(ProdutoViewModel produtoSelecionado)
        {
            var navigationParameters = new NavigationParameters
            {
                { "ProdutoSelecionado", produtoSelecionado }
            };
            // The configuration page receives the product under the key "ProdutoSelecionado", the
            // same key used when the product comes from the search.
            await _navigationService.NavigateAsync("ConfiguraçãoPreçoProdutoPage", navigationParameters);
        }

        public async Task NavegarParaBuscaDeProdutos()
        {
            await _navigationService.NavigateAsync("BuscaProdutosComponente", useModalNavigation: true);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Navigation without parameters changes nothing.
            if (parameters == null)
                return;

            // Return from the configuration page: the edited product is added to the list, and
            // none of the other cases is checked.
            if (parameters.ContainsKey("ProdutoComConfiguraçãoPreçoEditada"))
            {
                var produto = parameters.GetValue<ProdutoViewModel>("ProdutoComConfiguraçãoPreçoEditada");
                AdicionaProdutoNaListaListaConfiguraçõesPreçoProduto(produto);
                return;
            }

            // The search was closed without a choice, so nothing is added or opened.
            if (parameters.GetValueOrDefault<bool>("SeleçãoProdutoDaBuscaCancelada"))
            {
                return;
            }

            // A product picked in the search is mapped to ProdutoViewModel and passed straight to
            // the configuration page. That navigation is not awaited, so OnNavigatedTo returns
            // before it completes.
            var produtoSelecionado = parameters.GetValueOrDefault<BuscaProdutoSelecionado>("BuscaProdutoSelecionado");
            if (produtoSelecionado != null)
            {
                var produto = _mapper.Map<ProdutoViewModel>(produtoSelecionado);
                var navigationParameters = new NavigationParameters
                {
                    { "ProdutoSelecionado", produto }
                };
                _navigationService.NavigateAsync("ConfiguraçãoPreçoProdutoPage", navigationParameters);
            }
        }

        private void AdicionaProdutoNaListaListaConfiguraçõesPreçoProduto(ProdutoViewModel produto)
        {
            // Duplicates are detected by IdProduto; if the product is already listed, the existing
            // entry stays and the incoming instance is dropped.
            var produtoJáAdicionadoNaLista = ListaConfiguraçõesPreçoProduto.Where(p => p.IdProduto == produto.IdProduto);

            if (!produtoJáAdicionadoNaLista.Any())
            {
                ListaConfiguraçõesPreçoProduto.Add(produto);
                RaisePropertyChanged(nameof(ListaConfiguraçõesPreçoProduto));
            }
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // The two repositories are queried one after the other, and both results are mapped to
            // ProdutoViewModel so they can be merged into one sequence.
            var produtos = await _produtosRepositório.ObterProdutosComConfiguraçãoPreçoProdutoAtivos();
            var produtosResumidos = await _produtosResumidosRepositório.ObterProdutosResumidosComConfiguraçãoPreçoAtivos();

            IEnumerable<ProdutoViewModel> produtosViewModel = _mapper.Map<IEnumerable<ProdutoViewModel>>(produtos);
            produtosViewModel = produtosViewModel.Concat(_mapper.Map<IEnumerable<ProdutoViewModel>>(produtosResumidos));
            // The merged entries are reduced to one per IdProduto and then sorted by Título; for
            // example, a product returned by both repositories appears once.
            var produtosViewModelOrdenado = IEnumerableExtensions.DistinctBy(produtosViewModel, x => x.IdProduto).OrderBy(x => x.Título);

            // The items are appended to the existing collection in one range operation.
            ListaConfiguraçõesPreçoProduto.AddRange(produtosViewModelOrdenado, NotifyCollectionChangedAction.Add);

            RaisePropertyChanged(nameof(ListaConfiguraçõesPreçoProduto));
        }

        private async Task ExcluirConfiguraçãoPreçoDoProduto(ProdutoViewModel produto)
        {
            // Returns true only when the user picks the button labelled AppResources.Excluir.
            var confirmar = await _pageDialogService.DisplayAlertAsync(AppResources.ExcluirConfiguraçãoPergunta, AppResources.TodosOsDadosSerãoExcluidosENãoPoderãoSerRecuperados, AppResources.Excluir, AppResources.Voltar);
            if (confirmar)
            {
                try
                {
                    // The configuration is identified by product code and color code, not by
                    // IdProduto.
                    await _configuraçãoPreçoProdutoRepositório.InativarConfiguraçãoPreçoProduto(produto.CódigoProduto, produto.CódigoCor);
                    // The row is removed only after both awaits, so if inactivation or the sync
                    // trigger throws, the product stays listed and the exception is only logged.
                    await _scheduler.TriggerSincronizadoresConfiguraçãoPreçoProduto();
                    ListaConfiguraçõesPreçoProduto.Remove(produto);
                    RaisePropertyChanged(nameof(ListaConfiguraçõesPreçoProduto));
                }
                catch (Exception ex)
                {
                    _logger.Report(ex, null);
                }
            }
        }
    }
}

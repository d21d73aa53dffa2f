/*
 * Lists the active custom catalogs as selectable items and, on OK, adds the product received
 * through navigation to each selected catalog. InitializeAsync stores the product and fills Itens
 * in title order. OkCommand maps the product once, writes it to every selected catalog through the
 * products repository and, if every write succeeds, fires the Quartz job that synchronises catalog
 * products. It then navigates back with a flag that tells the previous page whether anything was
 * added.
 */
using AutoMapper;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Logging;
using Quartz.Impl.Matchers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Repositórios;
using Quartz;
using Eldavo.RalveNix.Core.Models;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PopupSeleçãoCatálogosPersonalizadosPageViewModel : BindableBase, IInitializeAsync
    {
        private readonly INavigationService _navigationService;
        private readonly ICatálogoPersonalizadoRepositório _catálogoPersonalizadoRepositório;
        private readonly ICatálogoPersonalizadoProdutosRepositório _catálogoPersonalizadoProdutosRepositório;
        private readonly IMapper _mapper;
        private readonly EldavoAppCenterLogger _logger;
        private readonly IScheduler _scheduler;

        private ICommand _okCommand;
        private ObservableCollection<ItemSeleçãoCatálogoPersonalizadoViewModel> _itens;

        public PopupSeleçãoCatálogosPersonalizadosPageViewModel(
            INavigationService navigationService,
            ICatálogoPersonalizadoRepositório catálogoPersonalizadoRepositório,
            ICatálogoPersonalizadoProdutosRepositório catálogoPersonalizadoProdutosRepositório,
            IMapper mapper,
            EldavoAppCenterLogger logger,
            IScheduler scheduler)
        {
            _navigationService = navigationService;
            _catálogoPersonalizadoRepositório = catálogoPersonalizadoRepositório;
            _catálogoPersonalizadoProdutosRepositório = catálogoPersonalizadoProdutosRepositório;
            _mapper = mapper;
            _logger = logger;
            _scheduler = scheduler;

            // Itens and OkCommand exist before InitializeAsync runs, so the view can bind to an
            // empty list while the catalogs load.
            Itens = new ObservableCollection<ItemSeleçãoCatálogoPersonalizadoViewModel>();
            OkCommand = new Command(async () => await NavegarParaPáginaAnterior());
        }

        public ICommand OkCommand
        {
            get => _okCommand;
            set
            {
                if (Equals(_okCommand, value)) return;
                _okCommand = value;
                OnPropertyChanged(nameof(OkCommand));
            }
        }

        public ObservableCollection<ItemSeleçãoCatálogoPersonalizadoViewModel> Itens
        {
            get => _itens;
            set
            {
                if (Equals(_itens, value)) return;
                _itens = value;
                OnPropertyChanged(nameof(Itens));
            }
        }

        /// <summary>
        /// A public field rather than a property, so assigning it raises no change notification. It
        /// stays null when the parameter is absent.
        /// </summary>
        public ProdutoViewModel Produto = null;

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // parameters is used without a null check, so this page expects a non-null parameter
            // set.
            if (parameters.ContainsKey("ProdutoSelecionado"))
                Produto = parameters.GetValue<ProdutoViewModel>("ProdutoSelecionado");

            await PopularListaComCatálogosPersonalizados();
        }

        private async Task PopularListaComCatálogosPersonalizados()
        {
            // Catalogs are sorted by title with the default string comparison and appended. Itens
            // is not cleared first, so the list holds exactly what this single call adds.
            var catálogos = await _catálogoPersonalizadoRepositório.ObterCatálogosPersonalizadosAtivos();
            catálogos = catálogos.OrderBy(x => x.Título);
            foreach (var catálogo in catálogos)
            {
                Itens.Add(new ItemSeleçãoCatálogoPersonalizadoViewModel(catálogo.Id, catálogo.Título));
            }
        }

        private async Task NavegarParaPáginaAnterior()
        {
            // Synchronisation runs only when at least one catalog was selected and every insert
            // finished without an exception.
            var adicionouProdutoCatálogos = await InserirProdutoNosCatálogosSelecionados();
            if (adicionouProdutoCatálogos)
                await SincronizarCatálogoPersonalizadoProdutos();

            // The previous page receives the boolean under this key whether or not anything was
            // added.
            await _navigationService.GoBackAsync(new NavigationParameters
                {
                    { "ProdutoAdicionadoEmCatálogosPersonalizados", adicionouProdutoCatálogos }
                }
            );
        }

        /// <summary>
        /// An empty selection returns false without touching the repository. One mapped object is
        /// reused: its catalog id is overwritten before each awaited insert, so the writes must
        /// stay sequential. If an insert throws, the exception is logged and false is returned, but
        /// catalogs written earlier keep the product. Example: three selected, second insert fails
        /// → first catalog updated, result false, no sync.
        /// </summary>
        private async Task<bool> InserirProdutoNosCatálogosSelecionados()
        {
            var itensSelecionados = Itens.Where(x => x.EstáSelecionado).ToList();

            if (itensSelecionados.Any())
            {
                try
                {
                    var catálogoPersonalizadoProduto = _mapper.Map<CatálogoPersonalizadoProduto>(Produto);

                    foreach (var itemSelecionado in itensSelecionados)
                    {
                        catálogoPersonalizadoProduto.IdCatálogoPersonalizado = itemSelecionado.IdCatálogoPersonalizado;
                        await _catálogoPersonalizadoProdutosRepositório.InserirOuAtualizarProduto(catálogoPersonalizadoProduto);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                }
            }

            return false;
        }

        private async Task SincronizarCatálogoPersonalizadoProdutos()
        {
            // Looks up the job by name inside the catalog synchroniser group and fires it
            // immediately, outside its regular schedule.
            var jobGroupMather = GroupMatcher<JobKey>.GroupEquals("SincronizadoresGrupo.Catálogo");
            var jobKey = await _scheduler.GetJobKeys(jobGroupMather);
            await _scheduler.TriggerJob(jobKey.FirstOrDefault(x => x.Name == "CatálogoPersonalizadoProdutosJob"));
        }
    }
}

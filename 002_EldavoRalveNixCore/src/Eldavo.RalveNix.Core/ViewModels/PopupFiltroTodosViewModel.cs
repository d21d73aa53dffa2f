/*
 * Drives the "all filters" accordion popup. Initialization sets the loading flag and fetches the
 * collections once per instance. About 300 ms later it builds ListaTodos from them, mirrors each
 * item's selection into its header flags, and clears the flag. OK stores the list as JSON in
 * Preferences under "ItensSelecionadosFiltro" and returns it under "FiltroTodos". Clear rebuilds
 * the list with the reset argument set to true. Cancel goes back with no parameters. The delayed
 * load and the clear command both read the cached collections, so initialization must have fetched
 * them first.
 */
using AutoMapper;
using MvvmHelpers;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Controles.Accordion;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using System.Linq;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PopupFiltroTodosViewModel : BindableBase, IInitializeAsync
    {
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;

        private bool _estaCarregando;

        /// <summary>
        /// Stays null until the first InitializeAsync. After that it is reused by the delayed load
        /// and by the clear command.
        /// </summary>
        IEnumerable<Coleção> coleções;
        private readonly IColeçõesRepositório _coleçõesRepositório;

        private string tituloPopUp;
        private ICommand okCommand;
        private ICommand cancelarCommand;
        private ICommand limparFiltrosCommand;
        private IControladorFiltroTodos controladorFiltroTodos;
        private ObservableCollection<ItemAccordionControle> listaTodos;

        #region Propriedades

        public string TituloPopUp
        {
            get => tituloPopUp;
            set
            {
                if (string.Equals(tituloPopUp, value, StringComparison.Ordinal)) return;
                tituloPopUp = value;
                RaisePropertyChanged(nameof(TituloPopUp));
            }
        }

        public ICommand OkCommand
        {
            get => okCommand;
            set
            {
                if (Equals(okCommand, value)) return;
                okCommand = value;
                RaisePropertyChanged(nameof(OkCommand));
            }
        }

        public ICommand CancelarCommand
        {
            get => cancelarCommand;
            set
            {
                if (Equals(cancelarCommand, value)) return;
                cancelarCommand = value;
                RaisePropertyChanged(nameof(CancelarCommand));
            }
        }

        public ICommand LimparFiltrosCommand
        {
            get => limparFiltrosCommand;
            set
            {
                if (Equals(limparFiltrosCommand, value)) return;
                limparFiltrosCommand = value;
                RaisePropertyChanged(nameof(LimparFiltrosCommand));
            }
        }

        public IControladorFiltroTodos ControladorFiltroTodos
        {
            get => controladorFiltroTodos;
            set
            {
                if (Equals(controladorFiltroTodos, value)) return;
                controladorFiltroTodos = value;
                RaisePropertyChanged(nameof(ControladorFiltroTodos));
            }
        }

        public bool EstaCarregando
        {
            get => _estaCarregando;
            set
            {
                if (_estaCarregando == value) return;
                _estaCarregando = value;
                RaisePropertyChanged(nameof(EstaCarregando));
            }
        }

        public ObservableCollection<ItemAccordionControle> ListaTodos
        {
            get => listaTodos;
            set
            {
                if (Equals(listaTodos, value)) return;
                listaTodos = value;
                RaisePropertyChanged(nameof(ListaTodos));
            }
        }

        #endregion

        private int _loadingCount = 1;

        public PopupFiltroTodosViewModel(
            INavigationService navigationService,
            IMapper mapper,
            IControladorFiltroTodos controladorFiltroTodos,
            IColeçõesRepositório coleçõesRepositório
            )
        {
            _navigationService = navigationService;
            _mapper = mapper;

            ControladorFiltroTodos = controladorFiltroTodos;

            // This fixed title is the only value TituloPopUp receives in this class.
            TituloPopUp = "Filtros";

            OkCommand = new Command(async () => await NavegarParaCatalogoPage());
            LimparFiltrosCommand = new Command(async () => await LimparFiltroSelecionado());
            // Cancel returns nothing, so the calling page gets no filter data and Preferences is
            // left untouched.
            CancelarCommand = new Command(async () => await _navigationService.GoBackAsync());

            ListaTodos = new ObservableCollection<ItemAccordionControle>();

            _coleçõesRepositório = coleçõesRepositório;
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            EstaCarregando = true;

            // A second initialization of the same instance reuses the collections already fetched
            // instead of querying the repository again.
            if (coleções == null)
            {
                coleções = await _coleçõesRepositório.ObterColeções();
            }

            // InitializeAsync returns while EstaCarregando is still true. The callback then runs
            // once on the UI thread, because returning false stops the timer after the first tick.
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
            {
                FazCarregamentoAtrasado();

                return false; // true para executar novamente
            });
        }

        private async void FazCarregamentoAtrasado()
        {
            // The false argument distinguishes this load from the clear command, which passes
            // true. ToList hands the builder a new list rather than the cached sequence.
            ListaTodos = FiltroTodosCarrgamentoDados.CarregaListaDeFiltroTodos(coleções.ToList(), false);

            // The setter raises the event only when the instance differs; this line raises it
            // again unconditionally.
            RaisePropertyChanged(nameof(ListaTodos));

            // DestacaOsTitulosQueTemFiltro contains no await, so it completes before the loading
            // flag is cleared.
            await DestacaOsTitulosQueTemFiltro();

            EstaCarregando = false;
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        private async Task NavegarParaCatalogoPage()
        {
            // The full list, with its selection state, overwrites the previously saved JSON on
            // every OK.
            Preferences.Set("ItensSelecionadosFiltro", JsonConvert.SerializeObject(ListaTodos));

            var parameters = new NavigationParameters
            {
                { "FiltroTodos", ListaTodos }
            };

            await _navigationService.GoBackAsync(parameters);
        }

        public async Task DestacaOsTitulosQueTemFiltro()
        {
            try
            {
                // Each item's header flags copy its own selection. For example, an item with
                // EstáSelecionado true ends with ExistemFiltrosSelecionados and Done both true,
                // and an unselected one ends with both false.
                ListaTodos.ForEach(x =>
                {
                    x.ExistemFiltrosSelecionados = false;
                    x.ExistemFiltrosSelecionados = x.EstáSelecionado;
                    x.Done = x.ExistemFiltrosSelecionados;
                });
            }
            catch (Exception ex)
            {
                // The exception is reported to App Center and not rethrown, so the caller still
                // clears EstaCarregando afterwards.
                Crashes.TrackError(ex);
            }
        }

        private async Task LimparFiltroSelecionado()
        {
            // The list is rebuilt from the cached collections with true as the second argument.
            // Header flags are not recomputed here, and Preferences changes only when OK is
            // pressed.
            ListaTodos = FiltroTodosCarrgamentoDados.CarregaListaDeFiltroTodos(coleções.ToList(), true);

            RaisePropertyChanged(nameof(ListaTodos));
        }
    }
}

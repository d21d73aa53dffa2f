/*
 * Offers a fixed status choice of three options that are built in code, not loaded from a
 * repository. On initialization the list is rebuilt. The item whose Id equals the int passed under
 * "RadioButtonListStatusSelecionado" is then marked selected. OK navigates back with the whole
 * list, selection flags included, under "FiltrosStatus".
 */
using AutoMapper;
using MvvmHelpers;
using Prism.Mvvm;
using Prism.Navigation;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PopupFiltroStatusViewModel : BindableBase, IInitializeAsync
    {
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;

        private ICommand okCommand;
        private ObservableRangeCollection<FiltroStatusViewModel> listaDeStatus;

        #region Propriedades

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

        public ObservableRangeCollection<FiltroStatusViewModel> ListaDeStatus
        {
            get => listaDeStatus;
            set
            {
                if (Equals(listaDeStatus, value)) return;
                listaDeStatus = value;
                RaisePropertyChanged(nameof(ListaDeStatus));
            }
        }

        #endregion

        public PopupFiltroStatusViewModel(
            INavigationService navigationService,
            IMapper mapper
            )
        {
            _navigationService = navigationService;
            _mapper = mapper;

            OkCommand = new Command(async () => await NavegarParaCatalogoPage());

            ListaDeStatus = new ObservableRangeCollection<FiltroStatusViewModel>();
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // The list is rebuilt first, so the preselection below always applies to fresh items
            // that all start unselected.
            await CarregaListaDeStatus();

            // The null-conditional turns null parameters into null, and ?? false then skips the
            // preselection.
            if (parameters?.ContainsKey("RadioButtonListStatusSelecionado") ?? false)
            {
                // This is an unboxing cast, so the stored value must be a boxed int; any other
                // type throws InvalidCastException.
                var FiltroStatus = ((int)parameters["RadioButtonListStatusSelecionado"]);

                // For example, a value of 2 marks "Em Linha". An Id outside 1–3 matches nothing,
                // and all three items stay unselected.
                ListaDeStatus.Where(x => x.Id == FiltroStatus)
                    .ForEach(x =>
                    {
                        // ForEach here is the extension from Xamarin.Forms.Internals; it runs the
                        // action on every matching item.
                        x.EstáSelecionado = true;
                    });
            }
        }

        private async Task NavegarParaCatalogoPage()
        {
            // The receiver must read EstáSelecionado on each item to find the chosen status.
            var parameters = new NavigationParameters
            {
                { "FiltrosStatus", ListaDeStatus }
            };

            await _navigationService.GoBackAsync(parameters);
        }

        private async Task CarregaListaDeStatus()
        {
            // Ids 1, 2 and 3 are the only values the incoming int can match.
            var statusList = new List<FiltroStatusViewModel>();

            statusList.Add(new FiltroStatusViewModel
            {
                EstáSelecionado = false,
                Id = 1,
                NomeStatus = "Fora de Linha"
            });

            statusList.Add(new FiltroStatusViewModel
            {
                EstáSelecionado = false,
                Id = 2,
                NomeStatus = "Em Linha"
            });

            statusList.Add(new FiltroStatusViewModel
            {
                EstáSelecionado = false,
                Id = 3,
                NomeStatus = "Todos"
            });

            // ReplaceRange drops the previous contents, so repeated initialization does not
            // duplicate the three options.
            ListaDeStatus.ReplaceRange(statusList);
        }

        /// <summary>
        /// The body is empty, so calling this does nothing.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
        }
    }
}

/*
 * Loads the families from the repository when Prism initializes this popup, maps them with
 * AutoMapper into filter items, and keeps those items in one bindable collection that is refilled
 * in place. OK navigates back and hands that same collection to the previous page under
 * "FiltrosFamílias". Navigation parameters passed in are not read.
 */
using AutoMapper;
using MvvmHelpers;
using Prism.Mvvm;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Repositórios;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PopupFiltroFamiliaViewModel : BindableBase, IInitializeAsync
    {
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;
        private readonly IFamíliasRepositório _famíliasRepositório;

        private ICommand okCommand;
        private ObservableRangeCollection<FiltroFamíliaViewModel> listaDeFamílias;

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

        public ObservableRangeCollection<FiltroFamíliaViewModel> ListaDeFamílias
        {
            get => listaDeFamílias;
            set
            {
                if (Equals(listaDeFamílias, value)) return;
                listaDeFamílias = value;
                RaisePropertyChanged(nameof(ListaDeFamílias));
            }
        }

        #endregion

        public PopupFiltroFamiliaViewModel(
            INavigationService navigationService,
            IMapper mapper,
            IFamíliasRepositório famíliasRepositório)
        {
            _navigationService = navigationService;
            _mapper = mapper;
            _famíliasRepositório = famíliasRepositório;

            // Command runs the async lambda without awaiting it, so Execute returns before the
            // back navigation has finished.
            OkCommand = new Command(async () => await NavegarParaCatalogoPage());

            ListaDeFamílias = new ObservableRangeCollection<FiltroFamíliaViewModel>();
        }

        /// <summary>
        /// Each call reloads the list from the repository, whatever the parameters hold.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            await CarregaListaDeFamílias();
        }

        private async Task NavegarParaCatalogoPage()
        {
            // The whole list goes back, not only the chosen items, and it is the same instance
            // this popup binds to, so the receiver sees every item.
            var parameters = new NavigationParameters
            {
                { "FiltrosFamílias", ListaDeFamílias }
            };

            await _navigationService.GoBackAsync(parameters);
        }

        private async Task CarregaListaDeFamílias()
        {
            IEnumerable<Models.Família> familias = await _famíliasRepositório.ObterFamílias();

            // The mapper builds a new collection whose items ReplaceRange copies into the existing
            // one, so bindings stay on the same instance; an empty repository result leaves the
            // list empty.
            ListaDeFamílias.ReplaceRange(_mapper.Map<ObservableRangeCollection<FiltroFamíliaViewModel>>(familias));
        }
    }
}

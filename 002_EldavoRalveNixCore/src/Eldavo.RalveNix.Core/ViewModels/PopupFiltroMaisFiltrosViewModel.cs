/*
 * Shows a checkbox list whose items the calling page supplies under "CheckboxListItemsSource".
 * Initialize copies them into the bound collection and clears every selection. OK returns only the
 * checked items under the same key, together with TipoPopupLista.MaisFiltros, which tells the
 * receiver which popup answered. If Initialize gets no such key, the list stays empty and OK
 * returns an empty list.
 */
using MvvmHelpers;
using Prism.Mvvm;
using Prism.Navigation;
using System.Threading.Tasks;
using System.Windows.Input;
using Eldavo.RalveNix.Core.Navegação;
using System.Collections.Generic;
using System.Linq;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PopupFiltroMaisFiltrosViewModel : BindableBase, IInitialize
    {
        private readonly INavigationService _navigationService;

        private ICommand okCommand;
        private ObservableRangeCollection<FiltroMaisFiltrosViewModel> listaMaisFiltros;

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

        public ObservableRangeCollection<FiltroMaisFiltrosViewModel> ListaMaisFiltros
        {
            get => listaMaisFiltros;
            set
            {
                if (Equals(listaMaisFiltros, value)) return;
                listaMaisFiltros = value;
                RaisePropertyChanged(nameof(ListaMaisFiltros));
            }
        }

        #endregion

        public PopupFiltroMaisFiltrosViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            OkCommand = new Command(async () => await NavegarParaCatalogoPage());

            ListaMaisFiltros = new ObservableRangeCollection<FiltroMaisFiltrosViewModel>();
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Null parameters or a missing key skip the load, leaving whatever the list already
            // held.
            if (parameters != null && parameters.ContainsKey("CheckboxListItemsSource"))
            {
                // The cast yields items only when the value is an enumerable of
                // FiltroMaisFiltrosViewModel.
                var items = parameters["CheckboxListItemsSource"] as IEnumerable<FiltroMaisFiltrosViewModel>;

                ListaMaisFiltros.ReplaceRange(items);

                // The loop runs after the copy and on the same objects the caller passed. Because
                // these are reference objects, the caller's items also end up unselected.
                foreach (var item in ListaMaisFiltros)
                {
                    item.EstáSelecionado = false;
                }
            }
        }

        private async Task NavegarParaCatalogoPage()
        {
            // ToList takes a snapshot of the checked items. For example, 5 items with 2 checked
            // send back a list of 2.
            var maisFiltroSelecionado = ListaMaisFiltros.Where(x => x.EstáSelecionado).ToList();

            var parameters = new NavigationParameters
            {
                { "CheckboxListItemsSource", maisFiltroSelecionado },
                { "TipoPopupLista", TipoPopupLista.MaisFiltros }
            };

            await _navigationService.GoBackAsync(parameters);
        }
    }
}

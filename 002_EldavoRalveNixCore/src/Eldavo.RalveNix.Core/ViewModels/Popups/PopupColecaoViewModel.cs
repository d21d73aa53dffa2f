/*
 * Popup for picking collections. Initialize receives the candidate list under
 * "ColecaoCheckboxListItemsSource" and clears every checkbox. The OK command goes back with only
 * the items the user ticked, tagged with TipoPopupLista.Coleção so the previous page can tell
 * which list the result belongs to. The collection is created once in the constructor and refilled
 * in place, so the view's binding stays on the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using Prism.Mvvm;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PopupColecaoViewModel : BindableBase, IInitialize
    {
        private readonly INavigationService _navigationService;

        public PopupColecaoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // The command is created in the constructor, so it is bound before Initialize runs.
            OkCommand = new Command(async () => await NavegarParaCatalogoPage());
            ListaColeções = new ObservableRangeCollection<FiltroColeçãoViewModel>();
        }

        #region Command

        private ICommand _okCommand;
        public ICommand OkCommand
        {
            get => _okCommand;
            set
            {
                if (Equals(_okCommand, value))
                    return;

                _okCommand = value;
                OnPropertyChanged(nameof(OkCommand));
            }
        }

        #endregion Command

        #region Fields

        private ObservableRangeCollection<FiltroColeçãoViewModel> _listaColeções;
        public ObservableRangeCollection<FiltroColeçãoViewModel> ListaColeções
        {
            get => _listaColeções;
            set
            {
                if (Equals(_listaColeções, value))
                    return;

                _listaColeções = value;
                OnPropertyChanged(nameof(ListaColeções));
            }
        }

        #endregion

        #region Métodos

        /// <summary>
        /// ToList takes a snapshot of the ticked items. For example, five collections with two
        /// ticked return a list of two. The whole list is never sent back.
        /// </summary>
        private async Task NavegarParaCatalogoPage()
        {
            var parameters = new NavigationParameters
            {
                { "ColecaoCheckboxListItemsSource", ListaColeções.Where(x=> x.EstáSelecionado).ToList() },
                { "TipoPopupLista", TipoPopupLista.Coleção }
            };

            await _navigationService.GoBackAsync(parameters);
        }
        
        /// <summary>
        /// With no parameters, or without the key, the list stays as it was. When the list is
        /// supplied, every item is unchecked after loading, so the popup always opens with nothing
        /// ticked, whatever state the items arrived in.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            if (parameters is not null && parameters.ContainsKey("ColecaoCheckboxListItemsSource"))
            {
                ListaColeções.ReplaceRange(parameters["ColecaoCheckboxListItemsSource"] as IEnumerable<FiltroColeçãoViewModel>);

                foreach (var item in ListaColeções)
                {
                    item.EstáSelecionado = false;
                }
            }
        }

        #endregion Métodos
    }
}

/*
 * Backs a popup that lists radio-button items received through navigation. On OK it navigates
 * back, returning the selected item together with the list type it was given, so the calling page
 * can tell which list answered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Mvvm;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Navegação;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PopupRadioButtonListViewModel : BindableBase, IInitialize
    {
        private readonly INavigationService _navigationService;
        private TipoPopupLista _tipoPopupLista;
        private List<IRadioButtonItem> _itens;

        public ICommand OkCommand { get; }

        public List<IRadioButtonItem> Itens { get => _itens; private set => SetProperty(ref _itens, value); }

        public PopupRadioButtonListViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            OkCommand = new Command(async () => await Confirmar());

            Itens = new List<IRadioButtonItem>();
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Prism's GetValue gives the enum's default value when the key is absent.
            _tipoPopupLista = parameters.GetValue<TipoPopupLista>("TipoPopupLista");
            // A missing or null source becomes an empty list, so Confirmar can query Itens without
            // a null check.
            Itens = parameters.GetValue<IEnumerable<IRadioButtonItem>>("RadioButtonListItemsSource")?.ToList() ?? new List<IRadioButtonItem>();
        }

        private async Task Confirmar()
        {
            // FirstOrDefault passes the first item marked as selected, or null when none is, so
            // the receiving page must handle null.
            await _navigationService.GoBackAsync(new NavigationParameters
            {
                { "RadioButtonListItemSelecionado", Itens.FirstOrDefault(x => x.EstáSelecionado) },
                { "TipoPopupLista", _tipoPopupLista },
            });
        }
    }
}

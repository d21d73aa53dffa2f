/*
 * Lets the user search received entries by client name and open one of them on the payment details
 * page. BuscarRecebidosCommand reads TextoDaBusca and fetches matching records from the
 * repository. The grouper turns those records into view models grouped by installment and puts
 * them into the bound Recebidos collection. The busy and searched flags change around that work.
 * SelecionarRecebidoCommand navigates with the chosen item. The navigation hooks publish
 * HabilitarGestoMenuEvent with false on arrival and true on leaving.
 */
#nullable enable
using MvvmHelpers;
using AutoMapper;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Services;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class BuscaRecebidosPageViewModel : BindableBase, INavigatedAware
    {
        #region Campos privados
        private string? _textoDaBusca;
        private bool _estáPesquisando;
        private bool _fezBusca;
        private string? _textoCabeçalhoLista;
        private ObservableRangeCollection<RecebidoViewModel>? _recebidos;
        private RecebidoViewModel? _recebidoSelecionado;
        private readonly AgrupadorDeRecebidos _agrupadorRecebidos;
        private readonly IMapper _mapper;
        private readonly INavigationService _navigationService;
        private readonly IRecebidosRepositório _recebidosRepositório;
        private readonly IEventAggregator _eventAggregator;
        #endregion

        #region Propriedades

        public ICommand BuscarRecebidosCommand { get; }
        public ICommand SelecionarRecebidoCommand { get; }

        public string? TextoDaBusca
        {
            get => _textoDaBusca;
            set
            {
                // string.Equals compares ordinally, and two nulls count as equal, so clearing an
                // already empty search text raises no event.
                if (string.Equals(_textoDaBusca, value))
                    return;

                _textoDaBusca = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TextoDaBusca)));
            }
        }

        public bool EstáPesquisando
        {
            get => _estáPesquisando;
            set
            {
                if (_estáPesquisando == value) return;
                _estáPesquisando = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EstáPesquisando)));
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
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FezBusca)));
            }
        }

        public string? TextoCabeçalhoLista
        {
            get => _textoCabeçalhoLista;
            set
            {
                if (string.Equals(_textoCabeçalhoLista, value))
                    return;

                _textoCabeçalhoLista = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TextoCabeçalhoLista)));
            }
        }

        public ObservableRangeCollection<RecebidoViewModel>? Recebidos
        {
            get => _recebidos;
            set
            {
                // A new collection changes the derived RegistrosEncontrados as well, so both
                // notifications are raised.
                if (_recebidos == value) return;

                _recebidos = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RegistrosEncontrados)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Recebidos)));
            }
        }

        /// <summary>
        /// Has no backing field and is recomputed on each read. Code that changes Recebidos'
        /// contents in place must raise this name itself, as BuscarRecebidos does.
        /// </summary>
        public bool RegistrosEncontrados => Recebidos.Any();

        public RecebidoViewModel? RecebidoSelecionado
        {
            get => _recebidoSelecionado;
            set
            {
                if (_recebidoSelecionado == value) return;

                _recebidoSelecionado = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RecebidoSelecionado)));
            }
        }

        #endregion

        #region Construtor
        public BuscaRecebidosPageViewModel(
            AgrupadorDeRecebidos agrupadorRecebidos,
            IMapper mapper,
            INavigationService navigationService,
            IRecebidosRepositório recebidosRepositório,
            IEventAggregator eventAggregator)
        {
            _agrupadorRecebidos = agrupadorRecebidos;
            _eventAggregator = eventAggregator;
            _mapper = mapper;
            _navigationService = navigationService;
            _recebidosRepositório = recebidosRepositório;

            // FezBusca starts false and becomes true only after a search completes. The empty
            // collection lets RegistrosEncontrados be read before any search.
            TextoCabeçalhoLista = AppResources.ResultadosDaPesquisa;
            FezBusca = false;
            Recebidos = new ObservableRangeCollection<RecebidoViewModel>();

            // Command runs the async lambda without awaiting it, so Execute returns before results
            // arrive; progress is visible only through EstáPesquisando and FezBusca.
            BuscarRecebidosCommand = new Command(async () =>
            {
                await BuscarRecebidos(TextoDaBusca);
            });

            // The command parameter, normally the tapped list item, is passed through and may be
            // null.
            SelecionarRecebidoCommand = new Command<RecebidoViewModel>(async (recebido) =>
            {
                await NavegarparaDetalhesRecebido(recebido);
            });
        }
        #endregion

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);
        }

        /// <summary>
        /// Raises EstáPesquisando before awaiting so the view can show it is busy. If the
        /// repository or grouper throws, the flags at the end are not reset.
        /// </summary>
        private async Task BuscarRecebidos(string? nomeCliente)
        {
            EstáPesquisando = true;

            var databasePizza = await _recebidosRepositório.ObterRecebidos(null, nomeCliente);

            var recebidos = _agrupadorRecebidos.TransformarEmViewModelAgrupandoPorParcela(databasePizza);
            // ReplaceRange swaps the contents of the same collection instance, so the Recebidos
            // setter does not run and RegistrosEncontrados needs the explicit notification below.
            Recebidos.ReplaceRange(recebidos);

            RaisePropertyChanged("RegistrosEncontrados");

            FezBusca = true;
            EstáPesquisando = false;
        }

        private async Task NavegarparaDetalhesRecebido(RecebidoViewModel? recebido)
        {
            if (recebido != null)
            {
                await _navigationService.NavigateAsync(
                    "DadosPagamentoPage",
                    new NavigationParameters
                    {
                        { "RecebidoSelecionado", recebido }
                    });
            }
            // The selection is cleared whether or not navigation happened, so the list shows no
            // selected item afterwards.
            RecebidoSelecionado = null;
        }
    }
}

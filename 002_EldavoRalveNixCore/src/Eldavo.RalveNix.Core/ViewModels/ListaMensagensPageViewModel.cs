/*
 * Shows a paged list of messages fetched from the consultant API. When the device has internet,
 * the constructor loads the first page of 10. ItemAppearingCommand then fetches the next page each
 * time the last row scrolls into view. Tapping a message stores its id and opens the detail page,
 * and when navigation comes back here OnNavigatedTo marks that message as viewed and refreshes the
 * list. _páginaAtual is the page counter shared by both loaders, and MensagemIdSelecionada carries
 * the selection across the round trip to the detail page.
 */
using MvvmHelpers;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Services;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ListaMensagensPageViewModel : BindableBase, INavigationAware
    {
        private readonly IConnectivity _connectivity;
        private readonly IDeviceService _deviceService;
        private readonly IConsultoraAPIService _consultoraAPIService;
        private readonly INavigationService _navigationService;
        private readonly IPreferences _preferências;
        /// <summary>
        /// Bound as a loading indicator; it is set true only while a next-page fetch runs.
        /// </summary>
        private bool _buscandoMaisMensagens;
        /// <summary>
        /// Last page loaded, counted from 1; only AtualizarListaDeMensagens advances it, and only
        /// when the page it receives is non-empty.
        /// </summary>
        private int _páginaAtual = 1;
        /// <summary>
        /// Id of the message opened from this list; 0 means no message is waiting to be marked as
        /// viewed.
        /// </summary>
        private int _mensagemIdSelecionada;
        private ICommand _selecionarMensagemCommand;
        private ICommand _itemAppearingCommand;

        public bool BuscandoMaisMensagens
        {
            get => _buscandoMaisMensagens;
            set
            {
                if (_buscandoMaisMensagens == value)
                    return;

                _buscandoMaisMensagens = value;
                RaisePropertyChanged();
            }
        }

        public int MensagemIdSelecionada
        {
            get => _mensagemIdSelecionada;
            set
            {
                if (_mensagemIdSelecionada == value)
                    return;

                _mensagemIdSelecionada = value;
                RaisePropertyChanged();
            }
        }

        public ICommand SelecionarMensagemCommand
        {
            get => _selecionarMensagemCommand;
            private set
            {
                if (Equals(_selecionarMensagemCommand, value))
                    return;

                _selecionarMensagemCommand = value;
                RaisePropertyChanged();
            }
        }

        public ICommand ItemAppearingCommand
        {
            get => _itemAppearingCommand;
            set
            {
                if (Equals(_itemAppearingCommand, value))
                    return;

                _itemAppearingCommand = value;
                RaisePropertyChanged();
            }
        }

        private ObservableRangeCollection<MensagemDTO> _mensagens;
        public ObservableRangeCollection<MensagemDTO> Mensagens
        {
            get => _mensagens;
            set
            {
                if (Equals(_mensagens, value))
                    return;

                _mensagens = value;
                RaisePropertyChanged();
            }
        }

        public ListaMensagensPageViewModel(
            INavigationService navigationService,
            IPreferences preferências,
            IConnectivity connectivity,
            IConsultoraAPIService consultoraAPIService,
            IDeviceService deviceService)
        {
            _connectivity = connectivity;
            _navigationService = navigationService;
            _preferências = preferências;
            Mensagens = new ObservableRangeCollection<MensagemDTO>();

            SelecionarMensagemCommand = new Command<MensagemDTO>(async mensagem =>
            {
                await NavegarParaDetalheMensagem(mensagem.Id);
            });

            _consultoraAPIService = consultoraAPIService;
            // Without internet the first page is never requested, so the list stays empty and
            // paging cannot start because no last item exists to appear.
            if (_connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Queued on the main thread, so the first load starts after the constructor
                // returns.
                Device.BeginInvokeOnMainThread(async () => await ObterListaMensagensOnline());
            }

            ItemAppearingCommand = new Command(async (item) =>
            {
                // A fetch runs only when the appearing row matches the current last item by Id; on
                // an empty list LastOrDefault gives null, which never equals an item's Id.
                var idMensagemSelecionada = Mensagens.LastOrDefault()?.Id;
                if (idMensagemSelecionada == ((MensagemDTO)item).Id)
                {
                    _deviceService.BeginInvokeOnMainThread(() => BuscandoMaisMensagens = true);

                    await AtualizarListaDeMensagens();

                    _deviceService.BeginInvokeOnMainThread(() => BuscandoMaisMensagens = false);
                }
            });
            // The command lambda reads _deviceService when it runs, not when it is created, so
            // this assignment still happens before the lambda uses it.
            _deviceService = deviceService;
        }

        public async Task ObterListaMensagensOnline()
        {
            // Requests the current page with a page size of 10 and does not change _páginaAtual.
            var listaMensagens = await _consultoraAPIService.ObterListaMensagens(_páginaAtual, 10);

            // A null response leaves the list unchanged.
            if (listaMensagens != null)
            {
                Mensagens.AddRange(listaMensagens.Messages, NotifyCollectionChangedAction.Add);
                RaisePropertyChanged(nameof(Mensagens));
            }
        }

        private async Task AtualizarListaDeMensagens()
        {
            // Asks for the page after the last one loaded; for example, page 2 when _páginaAtual
            // is 1.
            var listaMensagens = await _consultoraAPIService.ObterListaMensagens(_páginaAtual + 1, 10);

            if (listaMensagens != null)
            {
                // The counter moves only when the page has messages, so after an empty or missing
                // page 2 it stays at 1, and the next last-row appearance asks for page 2 again.
                if (listaMensagens.Messages?.Any() == true)
                {
                    _páginaAtual++;
                    Mensagens.AddRange(listaMensagens.Messages, NotifyCollectionChangedAction.Add);
                    RaisePropertyChanged(nameof(Mensagens));
                }
            }
        }

        public async Task NavegarParaDetalheMensagem(int mensagemId)
        {
            var navigationParameters = new NavigationParameters
            {
                { "MensagemIdSelecionado", mensagemId }
            };
            // Remembered so that OnNavigatedTo can mark this message as viewed when the user comes
            // back from the detail page.
            MensagemIdSelecionada = mensagemId;

            await _navigationService.NavigateAsync("MensagemPage", navigationParameters);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            if (MensagemIdSelecionada > 0)
            {
                // Sets Viewed on the opened message, found by the id stored before navigating
                // away.
                Mensagens.Where(x => x.Id == MensagemIdSelecionada).FirstOrDefault().Viewed = true;

                // Replacing the collection with a copy of its own items raises a reset
                // notification, so the bound list redraws its rows and shows the new Viewed state.
                var listaTemp = Mensagens.ToList();
                Mensagens.ReplaceRange(listaTemp);

                RaisePropertyChanged(nameof(Mensagens));
            }

            // Cleared on every arrival, so a later return without opening a message marks nothing.
            MensagemIdSelecionada = 0;
        }
    }
}

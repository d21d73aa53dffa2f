using MvvmHelpers;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class BuscaClientesPageViewModel : Prism.Mvvm.BindableBase, IInitialize, INavigationAware, INavigatedAware
    {
        private readonly INavigationService _navigationService;
        private readonly IClientesRepositório _clientesRepositório;

        private ObservableRangeCollection<Cliente> _clientes;
        public ObservableRangeCollection<Cliente> Clientes
        {
            get { return _clientes; }
            set
            {
                if (Equals(_clientes, value)) return;
                _clientes = value;
                // RegistrosEncontrados is derived from this collection, so swapping the collection
                // must also announce it.
                RaisePropertyChanged(nameof(RegistrosEncontrados));
                RaisePropertyChanged(nameof(Clientes));
            }
        }

        /// <summary>
        /// Full unfiltered list. Every filter starts from it, so clearing or widening the text
        /// restores results without another repository call.
        /// </summary>
        private IList<Cliente> _todosClientes;
        private IList<Cliente> TodosClientes
        {
            get { return _todosClientes; }
            set
            {
                if (Equals(_todosClientes, value)) return;
                _todosClientes = value;
                RaisePropertyChanged(nameof(TodosClientes));
            }
        }

        public ICommand BuscarClientesCommand { get; }
        public ICommand FecharBuscaCommand { get; }

        private ICommand _selecionarClienteCommand;
        public ICommand SelecionarClienteCommand
        {
            get { return _selecionarClienteCommand; }
            set
            {
                if (Equals(_selecionarClienteCommand, value)) return;
                _selecionarClienteCommand = value;
                RaisePropertyChanged(nameof(SelecionarClienteCommand));
            }
        }

        private ICommand _cadastrarClienteCommand;
        public ICommand CadastrarClienteCommand
        {
            get { return _cadastrarClienteCommand; }
            set
            {
                if (Equals(_cadastrarClienteCommand, value)) return;
                _cadastrarClienteCommand = value;
                RaisePropertyChanged(nameof(CadastrarClienteCommand));
            }
        }

        private Command<string> _textChangedCommand;
        public Command<string> TextChangedCommand
        {
            get { return _textChangedCommand; }
            set
            {
                if (Equals(_textChangedCommand, value)) return;
                _textChangedCommand = value;
                RaisePropertyChanged(nameof(TextChangedCommand));
            }
        }

        private string _textoDaBusca;
        public string TextoDaBusca
        {
            get { return _textoDaBusca; }
            set
            {
                // The comparison is ordinal, so a change only in letter case still counts as a
                // change and is raised.
                if (string.Equals(_textoDaBusca, value, StringComparison.Ordinal)) return;
                _textoDaBusca = value;
                RaisePropertyChanged(nameof(TextoDaBusca));
            }
        }

        private bool _estáPesquisando;
        public bool EstáPesquisando
        {
            get { return _estáPesquisando; }
            set
            {
                if (_estáPesquisando == value) return;
                _estáPesquisando = value;
                RaisePropertyChanged(nameof(EstáPesquisando));
            }
        }

        private bool _fezBusca;
        public bool FezBusca
        {
            get { return _fezBusca; }
            set
            {
                if (_fezBusca == value) return;
                _fezBusca = value;
                RaisePropertyChanged(nameof(FezBusca));
            }
        }

        /// <summary>
        /// ReplaceRange changes Clientes in place without running its setter, so the methods that
        /// refill it raise this property themselves.
        /// </summary>
        public bool RegistrosEncontrados => Clientes.Any();

        private bool _veioDaListaDeClientes;
        public bool VeioDaListaDeClientes
        {
            get { return _veioDaListaDeClientes; }
            set
            {
                if (_veioDaListaDeClientes == value) return;
                _veioDaListaDeClientes = value;
                RaisePropertyChanged(nameof(VeioDaListaDeClientes));
            }
        }

        private string _textoCabeçalhoLista;
        public string TextoCabeçalhoLista
        {
            get { return _textoCabeçalhoLista; }
            set
            {
                if (string.Equals(_textoCabeçalhoLista, value, StringComparison.Ordinal)) return;
                _textoCabeçalhoLista = value;
                RaisePropertyChanged(nameof(TextoCabeçalhoLista));
            }
        }

        #region [ Construtor ]
        public BuscaClientesPageViewModel(INavigationService navigationService, IClientesRepositório clientesRepositório)
        {
            _navigationService = navigationService;
            _clientesRepositório = clientesRepositório;

            // Both collections start empty rather than null, so RegistrosEncontrados can call Any
            // before the first load finishes.
            TextoCabeçalhoLista = AppResources.TodosClientes;
            FezBusca = false;

            Clientes = new ObservableRangeCollection<Cliente>();
            TodosClientes = new List<Cliente>();

            FecharBuscaCommand = new Command(async () => await _navigationService.GoBackAsync());
            SelecionarClienteCommand = new Command<Cliente>(async (cliente) => await SelecionarCliente(cliente));
            CadastrarClienteCommand = new Command(async () => await CadastrarCliente());
            // TextChangedCommand gets the new text from the view as its parameter, while
            // BuscarClientesCommand filters with the bound TextoDaBusca.
            TextChangedCommand = new Command<string>(FiltrarClientes);
            BuscarClientesCommand = new Command(() => FiltrarClientes(TextoDaBusca));
        }
        #endregion

        #region [ Métodos ]
        private async Task SelecionarCliente(Cliente clienteSelecionado)
        {
            // The client goes under the key "ClienteSelecionado". Coming from the list, the app
            // opens the details page. Otherwise it pops back and hands the client to the page that
            // asked for it.
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("ClienteSelecionado", clienteSelecionado);

            if (VeioDaListaDeClientes)
                await _navigationService.NavigateAsync("DetalhesClientePage", parameters);
            else
                await _navigationService.GoBackAsync(parameters);
        }

        private async Task CadastrarCliente()
        {
            // The "../" prefix makes Prism replace this page with the registration page instead of
            // stacking it on top.
            await _navigationService.NavigateAsync("../CadastroClientePage");
        }
        #endregion

        #region [ Interfaces ]
        public void Initialize(INavigationParameters parameters)
        {
            // A missing parameter yields null, which is not equal to the page name, so the default
            // is the go-back mode.
            VeioDaListaDeClientes = parameters.GetValueOrDefault<string>("PáginaAnterior") == "ListaClientesPage";
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // After the first load or filter, FezBusca stays true, so returning from a pushed page
            // keeps the current results and the current filter.
            if (FezBusca) return;

            // EstáPesquisando brackets the awaited repository call so the view can show a busy
            // state.
            EstáPesquisando = true;
            TodosClientes = (await _clientesRepositório.ObterTodosClientesDoUsuárioLogado()).ToList();
            Clientes.ReplaceRange(TodosClientes);
            FezBusca = true;
            EstáPesquisando = false;

            RaisePropertyChanged("RegistrosEncontrados");
        }

        private void FiltrarClientes(string texto)
        {
            EstáPesquisando = true;
            // Null text stays null here and, like blank text, takes the show-all branch.
            texto = texto?.Trim();
            
            if (string.IsNullOrWhiteSpace(texto))
            {
                Clientes.ReplaceRange(TodosClientes);
                TextoCabeçalhoLista = AppResources.TodosClientes;
            }
            else
            {
                // Matches a substring anywhere in the name, ignoring case and accents under the
                // invariant culture. For example, "jose" finds "José Silva", because
                // IgnoreNonSpace drops the accent mark and IndexOf returns 0.
                var c = TodosClientes.Where(x => CultureInfo.InvariantCulture.CompareInfo.IndexOf(x.Nome, texto, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0).ToList();
                Clientes.ReplaceRange(c);
                TextoCabeçalhoLista = AppResources.ResultadosDaPesquisa;
            }

            EstáPesquisando = false;
            FezBusca = true;
            RaisePropertyChanged("RegistrosEncontrados");
        }
        #endregion
    }
}

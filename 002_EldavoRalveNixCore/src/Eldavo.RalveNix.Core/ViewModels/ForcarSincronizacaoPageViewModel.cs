/*
 * Backs a page where the user forces a synchronisation: a command asks for confirmation, can clear
 * a stored preference, then calls ISincronizadorService. Progress reaches the page through the
 * Prism event aggregator; the constructor subscribes to ProgressoSincronizaçãoEvent and maps each
 * payload onto EstaSincronizando and StatusSincronizacao for binding. Each bindable setter raises
 * a change notification only when the value really changes.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Sincronizador;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ForcarSincronizacaoPageViewModel : BindableBase, IInitializeAsync, INavigatedAware
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly ISincronizadorService _sincronizador;

        private ICommand _efetuarSincronismoCommand;
        private SubscriptionToken _sincronizaçãoSubToken;
        private bool _estaSincronizando;
        private string _statusSincronizacao;
        private bool _forcaSincronizacaoCompletaDeProdutos;
        private readonly IEventAggregator _eventAggregator;

        public ICommand EfetuarSincronismoCommand
        {
            get => _efetuarSincronismoCommand;
            private set
            {
                if (Equals(_efetuarSincronismoCommand, value))
                {
                    return;
                }
                _efetuarSincronismoCommand = value;
                RaisePropertyChanged(nameof(EfetuarSincronismoCommand));
            }
        }

        public bool EstaSincronizando
        {
            get => _estaSincronizando;
            set
            {
                if (_estaSincronizando == value)
                {
                    return;
                }

                _estaSincronizando = value;
                RaisePropertyChanged(nameof(EstaSincronizando));
            }
        }

        public string StatusSincronizacao
        {
            get => _statusSincronizacao;
            set
            {
                if (string.Equals(_statusSincronizacao, value, StringComparison.Ordinal))
                {
                    return;
                }
                _statusSincronizacao = value;
                RaisePropertyChanged(nameof(StatusSincronizacao));
            }
        }

        public bool ForcaSincronizacaoCompletaDeProdutos
        {
            get => _forcaSincronizacaoCompletaDeProdutos;
            set
            {
                if (_forcaSincronizacaoCompletaDeProdutos == value)
                {
                    return;
                }
                _forcaSincronizacaoCompletaDeProdutos = value;
                RaisePropertyChanged(nameof(ForcaSincronizacaoCompletaDeProdutos));
            }
        }

        public ForcarSincronizacaoPageViewModel(
            IPageDialogService pageDialogService,
            ISincronizadorService sincronizador,
            IEventAggregator eventAggregator)
        {
            _pageDialogService = pageDialogService;
            _sincronizador = sincronizador;
            _eventAggregator = eventAggregator;

            // The Xamarin.Forms Command wraps an async void method, so executing the command
            // returns as soon as the confirmation dialog is first awaited.
            EfetuarSincronismoCommand = new Command(FazSincronizacao);

            // Text shown until the first progress event arrives.
            StatusSincronizacao = "Não iniciado";

            // ThreadOption.UIThread has Prism run the handler on the UI thread, so the bound
            // properties are set there. The subscription token is kept in _sincronizaçãoSubToken.
            _sincronizaçãoSubToken = _eventAggregator.GetEvent<ProgressoSincronizaçãoEvent>().Subscribe(async payload =>
            {
                EstaSincronizando = payload.EstáSincronizando;
                // Example: message "Produtos" with 10 synced out of 50 shows "Produtos 10/50".
                StatusSincronizacao = $"{payload.MensagemSicronizacao} {payload.ItensSincronizados}/{payload.TotalItems}";

                // On the final event the counter text is replaced by the finish time.
                if (payload.SincronnizacaoFinalizada)
                {
                    StatusSincronizacao = $"Finalizado em {DateTime.Now:dd/MM/yyyy hh:mm}";
                }
            }, ThreadOption.UIThread);
        }

        /// <summary>
        /// Nothing runs unless the user picks "Sim". Any exception from the dialog, the preference
        /// removal or the sync call ends in the empty catch, so a failure leaves the status text
        /// unchanged.
        /// </summary>
        private async void FazSincronizacao()
        {
            try
            {
                if (!await _pageDialogService.DisplayAlertAsync("Confirmação", "Deseja sincronizar agora?", "Sim", "Cancelar"))
                {
                    return;
                }
                
                if (ForcaSincronizacaoCompletaDeProdutos)
                {
                    // With the full-product switch on, the "UsuarioLogado" preference entry is
                    // deleted before the sync is requested, so anything reading it later finds it
                    // absent.
                    Preferences.Remove("UsuarioLogado");
                }

                _sincronizador.ForcaSincronizacaoDoAplicativo();

            }
            catch (Exception)
            {
            }
        }

        public Task InitializeAsync(INavigationParameters parameters)
        {
            return Task.CompletedTask;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {

        }
    }
}

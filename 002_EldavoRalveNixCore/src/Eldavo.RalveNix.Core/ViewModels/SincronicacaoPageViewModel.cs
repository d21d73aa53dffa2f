/*
 * Drives the sync screen. When the page is shown it can start a forced app-wide sync. It then
 * copies progress events from the event aggregator into bindable properties, which the page shows
 * as counts, a percentage, a status text, an error and a paused flag. When an event reports that
 * the sync has finished, it stores a first-run marker and hands off to the inherited
 * tutorial-or-catalog navigation. The subscription token is kept from OnNavigatedTo until
 * OnNavigatedFrom, so leaving the page stops updates. Separately, it exposes an
 * expired-refresh-token notice; dismissing it is saved in preferences and can log the user out.
 */
using Xamarin.Forms;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Quartz;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;
using PropertyChangingEventArgs = System.ComponentModel.PropertyChangingEventArgs;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using System.Windows.Input;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services.Sincronizacao;
using Eldavo.RalveNix.Core.Sincronizador;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class SincronicacaoPageViewModel : NavegarParaTutorialOuCatálogoViewModel, INavigationAware, IInitialize
    {
        private readonly IScheduler _scheduler;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISincronizadorDeProdutos _sincronizadorDeProdutos;
        private readonly ISincronizadorCoresLetrasSantos _sincronizadorCoresLetrasSantos;
        private readonly ISincronizadorDeFamílias _sincronizadorDeFamílias;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IPreferences _preferências;
        private readonly IConnectivity _connectivity;
        private readonly IUserSession _userSession;
        private ISincronizadorService _sincronizadorService;
        /// <summary>
        /// Handle returned by Subscribe in OnNavigatedTo. It stays null until the page has been
        /// navigated to, which is why OnNavigatedFrom checks it before unsubscribing.
        /// </summary>
        private SubscriptionToken _sincronizaçãoSubToken;

        private bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                if (isLoading == value)
                    return;

                isLoading = value;
                RaisePropertyChanged();
            }
        }

        public ICommand PularEstaEtapaCommand { get; }

        private ICommand fecharMensagemRefreshTokenExpiradoCommand;
        public ICommand FecharMensagemRefreshTokenExpiradoCommand
        {
            get => fecharMensagemRefreshTokenExpiradoCommand;
            set
            {
                if (Equals(fecharMensagemRefreshTokenExpiradoCommand, value))
                    return;

                fecharMensagemRefreshTokenExpiradoCommand = value;
                RaisePropertyChanged();
            }
        }
        private int itemAtual;
        public int ItemAtual
        {
            get
            {
                return itemAtual;
            }
            set
            {
                if (itemAtual == value)
                    return;

                itemAtual = value;
                // ValorProgressBar has no setter or backing field, so every change to one of its
                // inputs must announce it; TotalItens raises it the same way.
                RaisePropertyChanged(nameof(ValorProgressBar));
                RaisePropertyChanged("ItemAtual");
            }
        }
        private int totalItens;
        public int TotalItens
        {
            get
            {
                return totalItens;
            }
            set
            {
                if (totalItens == value)
                    return;

                totalItens = value;
                RaisePropertyChanged(nameof(ValorProgressBar));
                RaisePropertyChanged("TotalItens");
            }
        }
        private bool fazendoDownload;
        public bool FazendoDownload
        {
            get
            {
                return fazendoDownload;
            }
            set
            {
                if (fazendoDownload == value)
                    return;

                fazendoDownload = value;
                RaisePropertyChanged();
            }
        }
        private bool downloadPausado;
        public bool DownloadPausado
        {
            get
            {
                return downloadPausado;
            }
            set
            {
                if (downloadPausado == value)
                    return;

                downloadPausado = value;
                RaisePropertyChanged();
            }
        }
        private string nomeItemEmSicronizacao;
        public string NomeItemEmSicronizacao
        {
            get
            {
                return nomeItemEmSicronizacao;
            }
            set
            {
                if (string.Equals(nomeItemEmSicronizacao, value, StringComparison.Ordinal))
                    return;

                nomeItemEmSicronizacao = value;
                RaisePropertyChanged();
            }
        }
        private string mensagemErroDownload;
        public string MensagemErroDownload
        {
            get
            {
                return mensagemErroDownload;
            }
            set
            {
                if (string.Equals(mensagemErroDownload, value, StringComparison.Ordinal))
                    return;

                mensagemErroDownload = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Percentage from 0 to 100 for the progress bar. Example: ItemAtual 25 and TotalItens 200
        /// give 25.0 / 200 * 100 = 12.5. The cast to double comes before the division, so it is not
        /// integer division, which would give 0 here.
        /// </summary>
        public double ValorProgressBar
        {
            get
            {
                // A total of zero or less returns 0 instead of dividing by zero, as happens before
                // the first progress event sets TotalItens.
                if (TotalItens <= 0)
                    return 0;

                return (double)ItemAtual / TotalItens * 100;
            }
        }
        private bool sincronnizacaoFinalizada;
        public bool SincronnizacaoFinalizada
        {
            get
            {
                return sincronnizacaoFinalizada;
            }
            set
            {
                if (sincronnizacaoFinalizada == value)
                    return;

                sincronnizacaoFinalizada = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed from connectivity and preferences on every read, so nothing notifies the view
        /// by itself; FecharMensagemRefreshTokenExpirado raises the change by hand.
        /// </summary>
        public bool DeveExibirMensagemRefreshTokenExpirado
        {
            get
            {
                return VerificarSeDeveExibirMensagemRefreshTokenExpirado();
            }
        }

        /// <summary>
        /// When true, OnNavigatedTo skips forcing the sync but still subscribes to progress events.
        /// </summary>
        private bool _ignorarExecuçãoNosTestes;
        public bool IgnorarExecuçãoNosTestes{
            get
            {
                return _ignorarExecuçãoNosTestes;
            }
            set
            {
                if (_ignorarExecuçãoNosTestes == value)
                    return;

                _ignorarExecuçãoNosTestes = value;
                RaisePropertyChanged();
            }
        }

        public SincronicacaoPageViewModel(
            IScheduler scheduler
            , IEventAggregator eventAggregator
            , ISincronizadorDeProdutos sincronizadorDeProdutos
            , ISincronizadorCoresLetrasSantos sincronizadorCoresLetrasSantos
            , ISincronizadorDeFamílias sincronizadorDeFamílias
            , INavigationService navigationService
            , IPageDialogService pageDialogService
            , IPreferences preferências
            , IConnectivity connectivity
            , IPublicidadesRepositório publicidadesRepositório
            , IPaginaInicialRepositório paginaInicialRepositório
            , EldavoAppStoreLogger appStoreLogger
            , IUserSession userSession
            , ISincronizadorService sincronizadorService)
            : base(publicidadesRepositório, paginaInicialRepositório, appStoreLogger, navigationService, preferências)
        {
            _scheduler = scheduler;
            // The skip button does not skip directly; it sets a preference and opens a popup
            // through PularEstaEtapaAposPopUp.
            PularEstaEtapaCommand = new Command(async () => await PularEstaEtapaAposPopUp());
            FecharMensagemRefreshTokenExpiradoCommand = new Command(async () => await FecharMensagemRefreshTokenExpirado());
            IsLoading = true;
            _eventAggregator = eventAggregator;
            _sincronizadorDeProdutos = sincronizadorDeProdutos;
            _sincronizadorCoresLetrasSantos = sincronizadorCoresLetrasSantos;
            _sincronizadorDeFamílias = sincronizadorDeFamílias;
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _preferências = preferências;
            _connectivity = connectivity;
            _userSession = userSession;
            _sincronizadorService = sincronizadorService;
        }

        /// <summary>
        /// Runs when a progress event reports the sync finished. It stores the current day and
        /// month under "PrimeiraExecuçao" (7 March gives "0703") before navigating through the
        /// inherited NavegarParaTutorialOuCatálogo.
        /// </summary>
        private async Task PularEstaEtapa()
        {
            _preferências.Set("PrimeiraExecuçao", DateTime.Now.ToString("ddMM"));
            await NavegarParaTutorialOuCatálogo();
        }

        /// <summary>
        /// Sets "PularSincronização" to false and opens PopupComDetalhesPage in its
        /// FecharSincronização mode; this method does not navigate any further itself.
        /// </summary>
        private async Task PularEstaEtapaAposPopUp()
        {
            _preferências.Set("PularSincronização", false);
            await _navigationService.NavigateAsync("PopupComDetalhesPage",
                new NavigationParameters { { "TipoPopUpDetalhes", Navegação.TipoPopupDetalhes.FecharSincronização } });
        }

        /// <summary>
        /// Unsubscribing here stops progress events from updating this view model after the page is
        /// left. The null check covers leaving before any subscription was made.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (_sincronizaçãoSubToken != null)
                _eventAggregator.GetEvent<ProgressoSincronizaçãoEvent>().Unsubscribe(_sincronizaçãoSubToken);
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Skipped when IgnorarExecuçãoNosTestes is true; the subscription below is made either
            // way.
            if (!IgnorarExecuçãoNosTestes)
                _sincronizadorService.ForcaSincronizacaoDoAplicativo();

            // ThreadOption.UIThread makes Prism run the handler on the UI thread, so the bound
            // properties can be set directly. Each setter raises a change only when its value
            // differs.
            _sincronizaçãoSubToken = _eventAggregator.GetEvent<ProgressoSincronizaçãoEvent>().Subscribe(async payload =>
            {
                TotalItens = payload.TotalItems;
                ItemAtual = payload.ItensSincronizados;
                FazendoDownload = payload.EstáSincronizando;
                MensagemErroDownload = payload.MensagemErro;
                DownloadPausado = payload.DownloadPausado;
                NomeItemEmSicronizacao = payload.MensagemSicronizacao;
                SincronnizacaoFinalizada = payload.SincronnizacaoFinalizada;
                // Only a payload flagged as finished triggers the hand-off, and the properties
                // above are updated first so the final state is shown.
                if (payload.SincronnizacaoFinalizada)
                    await PularEstaEtapa();
            }, ThreadOption.UIThread);
        }

        /// <summary>
        /// Required by IInitialize; nothing is read from the parameters.
        /// </summary>
        public void Initialize(INavigationParameters parameters) { }

        /// <summary>
        /// True only when there is internet access, the token-expired flag is set and the notice
        /// has not yet been shown. Both preferences default to false when absent, so with neither
        /// key stored the notice stays hidden.
        /// </summary>
        private bool VerificarSeDeveExibirMensagemRefreshTokenExpirado()
        {
            if (_connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                var mensagemJaFoiExibida = _preferências.Get("MensagemRefreshTokenExpiradoJáFoiExibida", false);
                var refreshTokenExpirou = _preferências.Get("RefreshTokenEstáExpirado", false);
                return !mensagemJaFoiExibida && refreshTokenExpirou;
            }

            return false;
        }

        private async Task FecharMensagemRefreshTokenExpirado()
        {
            // The shown flag is saved and the change raised before the dialog opens, so the notice
            // disappears even if the user cancels.
            _preferências.Set("MensagemRefreshTokenExpiradoJáFoiExibida", true);
            base.RaisePropertyChanged(nameof(SincronicacaoPageViewModel.DeveExibirMensagemRefreshTokenExpirado));

            var resultado = await _pageDialogService.DisplayAlertAsync(Resources.AppResources.Atenção,
                          Resources.AppResources.TokenExpirouGerarNovoLogin,
                           Resources.AppResources.Ok,
                           Resources.AppResources.Cancelar);

            // Only confirming logs out. The leading slash makes Prism navigate by absolute URI,
            // replacing the navigation stack with LoginPage.
            if (resultado)
            {
                _userSession.Logout();
                await _navigationService.NavigateAsync("/LoginPage");
            }
        }
    }
}

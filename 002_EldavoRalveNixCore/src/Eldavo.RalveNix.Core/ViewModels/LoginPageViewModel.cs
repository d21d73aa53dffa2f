/*
 * Drives the login screen. LoginCommand checks for internet, signs in through the user session,
 * records an access event and stores the purchase-menu permission, the payment-link access and the
 * distributor's city and neighbourhood in preferences. It then either opens the sync page or
 * starts a background sync and moves on to the tutorial or catalogue. On arrival, a user with
 * stored session data is logged in automatically, or sent straight on when the device is offline.
 * Initialize subscribes to notifications, which log in and open the notified page.
 * IgnorarExecuçãoNosTestes switches off the device, analytics, version and sync calls.
 */
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Sincronizador;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class LoginPageViewModel : NavegarParaTutorialOuCatálogoViewModel, INavigationAware, IInitialize

    {
        /// <summary>
        /// While true, a login is in progress; LoginCommand observes it, so CanExecuteChanged is
        /// raised whenever it flips.
        /// </summary>
        private bool processandoLogin;
        /// <summary>
        /// Raised by ExibirToast and lowered again after five seconds.
        /// </summary>
        private bool semConexãoComInternet;
        /// <summary>
        /// Emptied while a login is processing and restored to the localized text afterwards.
        /// </summary>
        private string textoLogin = AppResources.TextoLogin;
        private readonly IConsultoraAPIService _consultoraAPIService;
        private readonly IUserSession _userSession;
        private readonly IConnectivity _connectivity;
        private readonly IDeviceService _deviceService;
        private readonly IDistribuidorAPIService _distribuidorAPIService;
        private readonly DelayedInvoker _delayedInvoker;
        private readonly IEldavoAPIService _eldavoAPIService;
        private readonly EldavoAppCenterLogger _appCenterLogger;
        private readonly IInstalacaoService _instalacaoService;
        /// <summary>
        /// Resolved through DependencyService in Initialize rather than injected, and not resolved
        /// at all when the test flag is set.
        /// </summary>
        private IGerenciadorNotificacoes _notificationManager;
        private readonly IVendasRepositório _vendasRepositório;
        private ISincronizadorService _sincronizadorService;
        /// <summary>
        /// When true, skips analytics, VersionTracking, background sync and notification
        /// subscription, so the flow can run without platform services.
        /// </summary>
        private bool ignorarExecuçãoNosTestes;

        public bool ProcessandoLogin
        {

            get => processandoLogin;
            set
            {
                if (processandoLogin == value)
                    return;

                processandoLogin = value;
                RaisePropertyChanged(nameof(ProcessandoLogin));
            }
        }

        public bool SemConexãoComInternet
        {

            get => semConexãoComInternet;
            set
            {
                if (semConexãoComInternet == value)
                    return;

                semConexãoComInternet = value;
                RaisePropertyChanged(nameof(SemConexãoComInternet));
            }
        }



        public string TextoLogin
        {
            get => textoLogin; set
            {
                if (String.Equals(textoLogin, value, StringComparison.Ordinal))
                    return;

                textoLogin = value;
                RaisePropertyChanged(nameof(TextoLogin));
            }
        }

        public bool IgnorarExecuçãoNosTestes
        {
            get => ignorarExecuçãoNosTestes; set
            {
                if (ignorarExecuçãoNosTestes == value)
                    return;

                ignorarExecuçãoNosTestes = value;
                RaisePropertyChanged(nameof(IgnorarExecuçãoNosTestes));
            }
        }
        public DelegateCommand LoginCommand { get; }

        /// <summary>
        /// Set by the notification handlers before they navigate; while it is true, TentarLogin
        /// does not navigate to the tutorial or catalogue, so that navigation does not override the
        /// notified page.
        /// </summary>
        private bool notification;

        public bool Notification
        {
            get => notification; set
            {
                if (notification == value)
                    return;

                notification = value;
                RaisePropertyChanged(nameof(Notification));
            }
        }

        public LoginPageViewModel(
            IUserSession userSession,
            INavigationService navigationService,
            IConnectivity connectivity,
            IDeviceService deviceService,
            IPreferences preferências,
            DelayedInvoker delayedInvoker,
            IEldavoAPIService eldavoAPIService,
            IPublicidadesRepositório publicidadesRepositório,
            IPaginaInicialRepositório paginaInicialRepositório,
            EldavoAppCenterLogger appCenterLogger,
            EldavoAppStoreLogger appStoreLogger,
            IConsultoraAPIService consultoraAPIService,
            IInstalacaoService instalacaoService,
            IVendasRepositório vendasRepositório,
            ISincronizadorService sincronizadorService,
            IDistribuidorAPIService distribuidorAPIService
            ) : base(publicidadesRepositório, paginaInicialRepositório, appStoreLogger, navigationService, preferências)
        {
            _userSession = userSession;
            _connectivity = connectivity;
            _deviceService = deviceService;
            _delayedInvoker = delayedInvoker;
            _eldavoAPIService = eldavoAPIService;

            // ObservesProperty ties the command's CanExecuteChanged to ProcessandoLogin.
            LoginCommand = new DelegateCommand(async () => await TentarLogin())
                                   .ObservesProperty(() => ProcessandoLogin);
            _appCenterLogger = appCenterLogger;
            _consultoraAPIService = consultoraAPIService;
            _instalacaoService = instalacaoService;
            _vendasRepositório = vendasRepositório;
            _distribuidorAPIService = distribuidorAPIService;
            _sincronizadorService = sincronizadorService;
        }
        /// <summary>
        /// The leading slash makes Prism navigate absolutely, replacing the stack with RootPage,
        /// NavigationPage and the notified page; login is attempted first.
        /// </summary>
        private async Task ShowNotificationAsync(string page)
        {
            Notification = true;
            await _userSession.TentarLogin();
            await _navigationService.NavigateAsync($"/RootPage/NavigationPage/{page}");
        }
        /// <summary>
        /// Same as ShowNotificationAsync, but the notification's Param is also passed as
        /// MensagemIdSelecionado.
        /// </summary>
        private async Task ShowNavigationMessage(NotificacaoEventArgs args) 
        {
            Notification = true;
            await _userSession.TentarLogin();
            var parameters = new NavigationParameters();
            parameters.Add("MensagemIdSelecionado", args.Param);
            await _navigationService.NavigateAsync($"/RootPage/NavigationPage/{args.Page}", parameters);
        }

        private async Task TentarLogin()
        {
            // Offline: no login is attempted, and only the no-connection toast is shown on the
            // main thread.
            if (_connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                _deviceService.BeginInvokeOnMainThread(async () => await ExibirToast());
            }
            else
            {
                TextoLogin = "";
                ProcessandoLogin = true;

                await _userSession.TentarLogin();

                // Login success is read separately after the attempt; on failure, only the busy
                // state and text are reset below.
                var estáLogado = await _userSession.ObterEstáLogado();

                if (estáLogado)
                {
                    if (!IgnorarExecuçãoNosTestes)
                    {
                        // The awaits inside the initializer run in order before TrackEvent is
                        // called.
                        _appCenterLogger.TrackEvent("ACESSO", new Dictionary<string, string>
                    {
                        {"Nome",await _userSession.ObterNome() },
                        {"Usuario", await  _userSession.ObterUserName() },
                         {"IdUsuario", await _userSession.ObterSub() },
                        {"ModeloDispositivo", DeviceInfo.Model},
                        {"PlataformaDispositivo", DeviceInfo.Platform.ToString()},
                        {"FabricanteDispositivo", DeviceInfo.Manufacturer},
                        {"VersãoDispositivo", DeviceInfo.VersionString },
                        {"DeviceId", Plugin.DeviceInfo.CrossDeviceInfo.Current.Id}
                    });
                    }

                    // Both flags are written to preferences before any navigation, so the pages
                    // that follow can read them.
                    await VerificarPermissãoNoMenuCompra();
                    await DefinirVisibilidadeDoLinkDePagamentoParaUsuário();

                    var distribuidor = await _consultoraAPIService.ObterDistribuidor();

                    if (distribuidor != null)
                    {
                        // Title-cased when present; a missing city or neighbourhood stores null.
                        _preferências.Set("DistribuidorCidade", distribuidor.Cidade?.PrimeiraLetraDeCadaPalavraParaMaiúcula());
                        _preferências.Set("DistribuidorBairro", distribuidor.Bairro?.PrimeiraLetraDeCadaPalavraParaMaiúcula());
                    }

                    // Holds a day-month stamp in ddMM form; the sync page opens unless it equals
                    // today's stamp, and because the year is not included, the same day and month
                    // in another year also match.
                    var diaDaUltimaSincronizacao = _preferências.Get("PrimeiraExecuçao", default(string));

                    var primeiraVezQueEstáSendoExecutado = false;

                    if (!IgnorarExecuçãoNosTestes)
                    {
                        // Only a real first launch of the current build forces the sync page;
                        // under tests this stays false.
                        primeiraVezQueEstáSendoExecutado = VersionTracking.IsFirstLaunchForCurrentBuild;
                    }
                    if (primeiraVezQueEstáSendoExecutado || diaDaUltimaSincronizacao == null || diaDaUltimaSincronizacao != DateTime.Now.ToString("ddMM"))
                    {
                        await _navigationService.NavigateAsync("SincronicacaoPage");
                    }
                    else
                    {

                        if (!IgnorarExecuçãoNosTestes)
                        {
                            // Started without awaiting, so navigation continues while the sync
                            // runs.
                            _sincronizadorService.ForcaSincronizacaoDoAplicativo();
                        }
                        if (Notification == false)
                        {
                            await NavegarParaTutorialOuCatálogo();
                        }
                    }

                    // Runs after navigation in both branches.
                    await VerificarSeExisteNumeroDeInstalacao();
                }

                // Reached whether or not the login succeeded.
                ProcessandoLogin = false;
                TextoLogin = AppResources.TextoLogin;
            }
        }

        /// <summary>
        /// The installation number is generated only when the preference key is absent, and sale
        /// numbering is restarted together with it.
        /// </summary>
        private async Task VerificarSeExisteNumeroDeInstalacao()
        {
            var possuiNumerodeInstalcao = _preferências.ContainsKey("NumeroInstalcaoApp");
            if (!possuiNumerodeInstalcao)
            {
                await _instalacaoService.GerarNumeroDeInstalacao();
                await _vendasRepositório.ReiniciarNumeroVenda();
            }
        }

        private async Task VerificarPermissãoNoMenuCompra()
        {
            bool PermitirVisualizar;

            // The API answer is stored directly as the purchase-menu visibility flag.
            var grupoEconomicoPermitido = await _distribuidorAPIService.GrupoEconomicoPermitido();

            PermitirVisualizar = grupoEconomicoPermitido;

            _preferências.Set("PermitirVisualizarMenuCompra", PermitirVisualizar);
        }

        /// <summary>
        /// Event handler for received notifications; the cast throws if the arguments are not
        /// NotificacaoEventArgs. MensagemPage also carries a message id, and any other page is
        /// opened without parameters.
        /// </summary>
        private async void Notificação(object sender, EventArgs eventArgs)
        {
            NotificacaoEventArgs arg = (NotificacaoEventArgs)eventArgs;
            
            if (arg.Page.Equals("MensagemPage"))
            {
                await ShowNavigationMessage(arg);
            }
            else
            {
                await ShowNotificationAsync(arg.Page);
            }

        }

        private async Task ExibirToast()
        {
            SemConexãoComInternet = true;

            // Resets the toast flag after 5000 ms.
            await _delayedInvoker.InvokeWithDelay(() => SemConexãoComInternet = false, 5000);
        }



        private async Task DefinirVisibilidadeDoLinkDePagamentoParaUsuário()
        {
            var dadosParaRequisição = await _eldavoAPIService.ObterDadosParaRequisiçãoDoLinkDePagamento();
            // A null answer counts as having no access.
            var possuiAcessoAoLinkDePagamento = dadosParaRequisição != null ? dadosParaRequisição.PossuiDadosParaRequisição() : false;

            _preferências.Set("PossuiAcessoAoLinkDePagamento", possuiAcessoAoLinkDePagamento);

        }
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            
        }

        /// <summary>
        /// Auto-login: runs only when the session holds the data needed to skip the login screen.
        /// Offline, it checks the stored token and navigates on without a network login.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            bool possuiDadosNecessáriosParaEvitarLogin = await _userSession.PossuiDadosNecessáriosParaEvitarLogin();

            if (possuiDadosNecessáriosParaEvitarLogin)
            {
                if (_connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                     _userSession.UsuárioPossuiAccessTokenVálido();
                    await NavegarParaTutorialOuCatálogo();
                }
                else
                {
                    await TentarLogin();
                }
            }
        }
        public void Initialize(INavigationParameters parameters)
        {
            // Reset on each initialization so that the expired-refresh-token message can be shown
            // again.
            _preferências.Set("MensagemRefreshTokenExpiradoJáFoiExibida", false);
            if (IgnorarExecuçãoNosTestes == false)
            {
                _notificationManager = DependencyService.Get<IGerenciadorNotificacoes>();
                _notificationManager.NotificacaoRecebida += Notificação;
            }
        }
    }
}

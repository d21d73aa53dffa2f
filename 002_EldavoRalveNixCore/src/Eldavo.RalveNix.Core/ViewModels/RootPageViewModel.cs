/*
 * Backs the app's side menu (root page) with bindable state and Prism commands. The constructor
 * reads app version and distributor details, InitializeAsync loads the user's nickname, photo,
 * culture flag and purchase-menu permission, and the menu's commands then either open external
 * sites in the system browser or rebuild the navigation stack under RootPage. Before leaving a
 * page, the page commands read flags in the application store's Properties and in preferences;
 * when a sales record or a promotion is in progress, the user must confirm losing data.
 * OnNavigatedTo and OnNavigatedFrom subscribe to and unsubscribe from the menu-gesture event, and
 * OnNavigatedTo also copies the selected-menu parameter back into PáginaSelecionada.
 */
using Prism.AppModel;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models.Config;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Seguranca;
using System;
using Prism.Commands;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Eldavo.RalveNix.Core.Resources;

namespace Eldavo.RalveNix.Core.ViewModels
{
    /// <summary>
    /// Menu view model. Prism resolves the constructor dependencies and calls InitializeAsync and
    /// the navigation callbacks.
    /// </summary>
    public class RootPageViewModel : BindableBase, INavigatedAware, IInitializeAsync
    {
        readonly IApplicationStore _applicationStore;
        readonly IPreferences _preferences;
        readonly IDeviceService _deviceService;
        readonly IUserSession _userSession;
        readonly INavigationService _navigationService;
        readonly IEventAggregator _eventAggregator;
        readonly IPageDialogService _pageDialogService;
        readonly IBrowser _browser;
        readonly IConfigFile _configFile;
        readonly EldavoAppStoreLogger _appStoreLogger;

        public RootPageViewModel(
            IDeviceService deviceService,
            IUserSession userSession,
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            IBrowser browser,
            IPreferences preferences,
            IApplicationStore applicationStore,
            EldavoAppStoreLogger appStoreLogger,
            IConfigFile configFile)
        {
            // Writes the backing field directly, so no change notification is raised for this
            // initial selection.
            _pagina = "CatalogoPage";
            _deviceService = deviceService;
            _userSession = userSession;
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            _browser = browser;
            _preferences = preferences;
            _configFile = configFile;
            _applicationStore = applicationStore;
            _appStoreLogger = appStoreLogger;
            // Starts enabled on every platform; only HabilitarGestoDoMenu changes it later, and
            // only on iOS.
            GestoDoMenuEstáHabilidado = true;

            // Xamarin.Essentials AppInfo throws on a platform with no implementation, such as
            // plain .NET test runs, so version and build fall back to empty strings.
            try
            {
                VersaoApp = AppInfo.VersionString;
                Build = AppInfo.BuildString;
            }
            catch (Exception)
            {
                VersaoApp = "";
                Build = "";
            }

            // Each preference read returns an empty string when the key was never stored, so these
            // bindings never start as null.
            DistribuidorCidade = _preferences.Get("DistribuidorCidade", "");
            DistribuidorBairro = _preferences.Get("DistribuidorBairro", "");
            DistribuidorRazaoSocial = _preferences.Get("DistribuidorRazaoSocial", "");
            DistribuidorEndereco = _preferences.Get("DistribuidorEndereco", "");
            DistribuidorNumero = _preferences.Get("DistribuidorNumero", "");

            LogoutCommand = new DelegateCommand(async () => await Logout());
            // Each browser command sets ProcessandoNavegação while the browser call is awaited.
            // ObservesProperty makes the command raise CanExecuteChanged whenever that property
            // notifies.
            AbrirAcademiaCommand = new DelegateCommand(
                async () =>
                {
                    ProcessandoNavegação = true;

                    await _browser.OpenAsync
                    (
                         "http://academia.example",
                          new BrowserLaunchOptions
                          {
                              LaunchMode = BrowserLaunchMode.SystemPreferred,
                              TitleMode = BrowserTitleMode.Show
                          }
                    );

                    ProcessandoNavegação = false;
                }
            ).ObservesProperty(() => ProcessandoNavegação);
            AbrirRalveNixWebCommand = new DelegateCommand(
                async () =>
                {
                    ProcessandoNavegação = true;

                    await _browser.OpenAsync
                    (
                         "https://ralvenixweb.example/#/perfil/edit",
                          new BrowserLaunchOptions
                          {
                              LaunchMode = BrowserLaunchMode.SystemPreferred,
                              TitleMode = BrowserTitleMode.Show
                          }
                    );

                    ProcessandoNavegação = false;
                }
            ).ObservesProperty(() => ProcessandoNavegação);
            AbrirECommerceCommand = new DelegateCommand(
                async () =>
                {
                    ProcessandoNavegação = true;
                    // EAcessoBrasil is set in InitializeAsync from the culture lookup, so this
                    // command picks the store link from that result at the time it runs.
                    var url = EAcessoBrasil ? "http://loja.example" : "https://usa-store.example";

                    await _browser.OpenAsync
                    (
                         url,
                          new BrowserLaunchOptions
                          {
                              LaunchMode = BrowserLaunchMode.SystemPreferred,
                              TitleMode = BrowserTitleMode.Show
                          }
                    );

                    ProcessandoNavegação = false;
                }
            ).ObservesProperty(() => ProcessandoNavegação);
            AbrirSiteConsultoraCommand = new DelegateCommand(
                async () =>
                {
                    ProcessandoNavegação = true;

                    await _browser.OpenAsync
                    (
                         "http://siteconsultora.example",
                          new BrowserLaunchOptions
                          {
                              LaunchMode = BrowserLaunchMode.SystemPreferred,
                              TitleMode = BrowserTitleMode.Show
                          }
                    );

                    ProcessandoNavegação = false;
                }
            ).ObservesProperty(() => ProcessandoNavegação);
            // Menu items pass a page name such as "CatalogoPage". ConfirmarNavegaçãoPágina runs
            // the exit checks before it navigates.
            NavegarPáginaCommand = new Prism.Commands.DelegateCommand<string>(async (string página) => await ConfirmarNavegaçãoPágina(página));
            // Opens the dynamic menu page under the home page and passes the menu type both in the
            // URI query and as the TipoMenuDinâmico parameter.
            NavegarParaMenuDinâmicoCommand = new DelegateCommand<string>(async (string menu) =>
            {
                var parâmetro = new NavigationParameters();
                parâmetro.Add("TipoMenuDinâmico", menu);

                // Checks ContainsKey first because Properties is indexed directly. A missing key
                // or a non-bool value skips the confirmation.
                if (_applicationStore.Properties.Keys.Contains("RegistroDeVendasFoiÚltimaAcessada") &&
                    _applicationStore.Properties["RegistroDeVendasFoiÚltimaAcessada"] as bool? == true)
                {
                    bool sairMesmoAssim = await _pageDialogService.DisplayAlertAsync(AppResources.SairMesmoAssim,
                                                       AppResources.AoSairTodosOsDadosSerãoPerdidos,
                                                       AppResources.Sair,
                                                       AppResources.Não);
                    if (sairMesmoAssim)
                    {
                        // Clears the flag only after the user accepts, so a later menu tap does
                        // not ask again.
                        _applicationStore.Properties["RegistroDeVendasFoiÚltimaAcessada"] = false;

                        // The absolute URI rebuilds the stack from RootPage. MenuSelecionado
                        // arrives in OnNavigatedTo of the new RootPage instance.
                        var resultadoNavegação = await _navigationService.NavigateAsync("/RootPage?MenuSelecionado=" + menu + "/NavigationPage/TelaInicialPage/MenuDinâmicoPage", parâmetro);
                        // On this confirmed path the selection becomes the menu name itself.
                        if (resultadoNavegação.Success)
                            PáginaSelecionada = menu;
                    }
                    else
                        MenuEstáVisível = false;
                }
                else
                {
                    var resultadoNavegação = await _navigationService.NavigateAsync("/RootPage?MenuSelecionado=" + menu + "/NavigationPage/TelaInicialPage/MenuDinâmicoPage", parâmetro);
                    if (resultadoNavegação.Success)
                        PáginaSelecionada = "TelaInicialPage";
                }


            });
        }

        #region [ atributos ]

        /// <summary>
        /// Backing field for VersaoApp. The other bindable backing fields are declared at the end
        /// of the data-bind region.
        /// </summary>
        string _versaoApp;
        /// <summary>
        /// True only while a browser command is awaiting the browser.
        /// </summary>
        bool _processandoNavegação;
        /// <summary>
        /// Opens an absolute address with the static Essentials Browser rather than the injected
        /// IBrowser. The Uri constructor throws on a relative or malformed address.
        /// </summary>
        async void AbrirNavegadorComSiteExterno(string endereço)
        {
            ProcessandoNavegação = true;

            await Browser.OpenAsync(new Uri(endereço, UriKind.Absolute), BrowserLaunchMode.SystemPreferred);

            ProcessandoNavegação = false;
        }

        /// <summary>
        /// Runs up to two guards in order: the promotion guard first, then the sales-record guard.
        /// Only after both does it call NavegarPágina. Example: a tap on "MinhaMaletaPage" while a
        /// promotion is saved shows the give-up dialog. If the user accepts and no sales record is
        /// flagged, it navigates with no second dialog.
        /// </summary>
        async Task ConfirmarNavegaçãoPágina(string página)
        {
            // The promotion guard applies only when the promotion list was the last page opened
            // from this menu.
            if (VerificarÚltimaTelaAcessada("ListaDePromoçõesFoiAÚltimoPágina").Value)
            {
                var podeNavegarParaForaDePromoções = await PodeNavegarParaForaDePromoções();
                if (!podeNavegarParaForaDePromoções) return;
            }

            // Records whether the target is the promotion list before the sales-record dialog. A
            // cancel at that dialog still leaves this flag matching the target page.
            AtualizarSeEstavaNaListaDePromoções(página);

            // VerificarÚltimaTelaAcessada returns null for a non-bool stored value, and null is
            // not equal to false, so that case also shows the confirmation dialog.
            if (VerificarÚltimaTelaAcessada("RegistroDeVendasFoiÚltimaAcessada") == false)
            {
                await NavegarPágina(página);
                return;
            }
            var sairMesmoAssim = await _pageDialogService.DisplayAlertAsync(AppResources.SairMesmoAssim,
                                                                            AppResources.AoSairTodosOsDadosSerãoPerdidos,
                                                                            AppResources.Sair,
                                                                            AppResources.Não);
            if (sairMesmoAssim)
            {
                _applicationStore.Properties["RegistroDeVendasFoiÚltimaAcessada"] = false;
                await NavegarPágina(página);
            }
            else
                MenuEstáVisível = false;
        }
        /// <summary>
        /// Reads a page flag from the application store. It returns false when the key is absent,
        /// the stored bool when there is one, and null when the key holds anything else.
        /// </summary>
        bool? VerificarÚltimaTelaAcessada(string chaveDePersistenciaDeTela)
        {
            if (!_applicationStore.Properties.Keys.Contains(chaveDePersistenciaDeTela))
            {
                return false;
            }

            if (_applicationStore?.Properties?[chaveDePersistenciaDeTela] is bool telaFoiÚltimaAberta)
                return telaFoiÚltimaAberta;
            return null;
        }
        /// <summary>
        /// Asks the user only when a promotion is saved in preferences. With none saved, leaving
        /// the promotion list is allowed at once.
        /// </summary>
        async Task<bool> PodeNavegarParaForaDePromoções()
        {
            if (ExistePromoçãoEmAndamento())
            {
                var desistirDaPromoçãoAtual = await ConfirmarDesistênciaDaPromoção();
                return desistirDaPromoçãoAtual;
            }
            else
                return true;
        }
        /// <summary>
        /// A null or empty PromoçãoEmAndamento preference counts as no promotion in progress.
        /// </summary>
        bool ExistePromoçãoEmAndamento()
        {
            var promoçãoEmAndamento = _preferences.Get("PromoçãoEmAndamento", null);
            if (String.IsNullOrEmpty(promoçãoEmAndamento))
                return false;
            return true;
        }
        /// <summary>
        /// Accepting deletes the saved promotion, so the next check sees none. Declining closes the
        /// menu and blocks the navigation.
        /// </summary>
        async Task<bool> ConfirmarDesistênciaDaPromoção()
        {
            var desistirDaPromoçãoAtual = await _pageDialogService.DisplayAlertAsync(AppResources.DesistirDaPromoção,
                                                                  AppResources.AoSairTodosOsDadosSerãoPerdidos,
                                                                  AppResources.Desistir,
                                                                  AppResources.Não);
            if (desistirDaPromoçãoAtual)
            {
                _preferences.Remove("PromoçãoEmAndamento");
                return true;
            }

            MenuEstáVisível = false;
            return false;
        }
        /// <summary>
        /// Example: "ListaPromocoesPage" stores true, and any other page name stores false. The
        /// next ConfirmarNavegaçãoPágina call reads this flag.
        /// </summary>
        void AtualizarSeEstavaNaListaDePromoções(string página)
        {
            _applicationStore.Properties["ListaDePromoçõesFoiAÚltimoPágina"] = página == "ListaPromocoesPage";
        }

        /// <summary>
        /// Builds an absolute URI, so the whole stack is replaced with RootPage, NavigationPage and
        /// the target page. Example: "CatalogoPage" becomes
        /// "/RootPage?MenuSelecionado=CatalogoPage/NavigationPage/CatalogoPage". The highlighted
        /// item changes only when Prism reports success.
        /// </summary>
        async Task NavegarPágina(string página)
        {
            // The case bag page is the only one that receives NaoAtualizaMaletaSalva = true as an
            // extra navigation parameter.
            if (página.Equals("MinhaMaletaPage"))
            {
                var resultadoNavegação = await _navigationService.NavigateAsync("/RootPage?MenuSelecionado=" + página + "/NavigationPage/" + página,
                                                                                new NavigationParameters
                                                                                {
                                                                                    { "NaoAtualizaMaletaSalva", true }
                                                                                });

                if (resultadoNavegação.Success)
                    PáginaSelecionada = página;
            }
            else
            {
                var resultadoNavegação = await _navigationService.NavigateAsync("/RootPage?MenuSelecionado=" + página + "/NavigationPage/" + página);

                if (resultadoNavegação.Success)
                    PáginaSelecionada = página;
            }
        }

        #endregion

        #region [ Data bind ]

        /// <summary>
        /// Private but still notifies, because the browser commands observe it through
        /// ObservesProperty.
        /// </summary>
        bool ProcessandoNavegação
        {
            get => _processandoNavegação;
            set
            {
                // Every setter here raises a notification only when the value changes. Assigning
                // the same value again does not trigger bindings or observing commands.
                if (_processandoNavegação != value)
                {
                    _processandoNavegação = value;
                    OnPropertyChanged(nameof(ProcessandoNavegação));
                }
            }
        }

        public bool GestoDoMenuEstáHabilidado
        {
            get => _gestoDoMenuEstáHabilidado;
            set
            {
                if (_gestoDoMenuEstáHabilidado != value)
                {
                    _gestoDoMenuEstáHabilidado = value;
                    OnPropertyChanged(nameof(GestoDoMenuEstáHabilidado));
                }
            }
        }
        public string VersaoApp
        {
            get => _versaoApp;
            set
            {
                if (_versaoApp != value)
                {
                    _versaoApp = value;
                    OnPropertyChanged(nameof(VersaoApp));
                }
            }
        }
        public string Build
        {
            get => _build;
            set
            {
                if (_build != value)
                {
                    _build = value;
                    OnPropertyChanged(nameof(Build));
                }
            }
        }
        public string UsuárioNome
        {
            get => _usuárioNome;
            set
            {
                if (_usuárioNome != value)
                {
                    _usuárioNome = value;
                    OnPropertyChanged(nameof(UsuárioNome));
                }
            }
        }
        public string FotoPerfil
        {
            get => _fotoPerfil;
            set
            {
                if (_fotoPerfil != value)
                {
                    _fotoPerfil = value;
                    OnPropertyChanged(nameof(FotoPerfil));
                }
            }
        }
        /// <summary>
        /// Backed by _pagina, which starts as "CatalogoPage". It is updated after a successful
        /// navigation and from the MenuSelecionado parameter.
        /// </summary>
        public string PáginaSelecionada
        {
            get => _pagina;
            set
            {
                if (_pagina != value)
                {
                    _pagina = value;
                    OnPropertyChanged(nameof(PáginaSelecionada));
                }
            }
        }
        /// <summary>
        /// Setting it to false closes the menu. This happens whenever the user declines a
        /// leave-page dialog.
        /// </summary>
        public bool MenuEstáVisível
        {
            get => _menuEstáVisível;
            set
            {
                if (_menuEstáVisível != value)
                {
                    _menuEstáVisível = value;
                    OnPropertyChanged(nameof(MenuEstáVisível));
                }
            }
        }
        /// <summary>
        /// Chooses which store link AbrirECommerceCommand opens.
        /// </summary>
        public bool EAcessoBrasil
        {
            get => _eAcessoBrasil;
            set
            {
                if (_eAcessoBrasil != value)
                {
                    _eAcessoBrasil = value;
                    OnPropertyChanged(nameof(EAcessoBrasil));
                }
            }
        }
        /// <summary>
        /// Loaded once in InitializeAsync from PermitirVisualizarMenuCompra, which defaults to
        /// false.
        /// </summary>
        public bool AcessoAoMenuCompra
        {
            get => _AcessoAoMenuCompra;
            set
            {
                if (_AcessoAoMenuCompra != value)
                {
                    _AcessoAoMenuCompra = value;
                    OnPropertyChanged(nameof(AcessoAoMenuCompra));
                }
            }
        }


        public string DistribuidorCidade
        {
            get => _distribuidorCidade;
            set
            {
                if (_distribuidorCidade != value)
                {
                    _distribuidorCidade = value;
                    OnPropertyChanged(nameof(DistribuidorCidade));
                }
            }
        }
        public string DistribuidorBairro
        {
            get => _distribuidorBairro;
            set
            {
                if (_distribuidorBairro != value)
                {
                    _distribuidorBairro = value;
                    OnPropertyChanged(nameof(DistribuidorBairro));
                }
            }
        }
        public string DistribuidorRazaoSocial
        {
            get => _distribuidorRazaoSocial;
            set
            {
                if (_distribuidorRazaoSocial != value)
                {
                    _distribuidorRazaoSocial = value;
                    OnPropertyChanged(nameof(DistribuidorRazaoSocial));
                }
            }
        }
        public string DistribuidorEndereco
        {
            get => _distribuidorEndereco;
            set
            {
                if (_distribuidorEndereco != value)
                {
                    _distribuidorEndereco = value;
                    OnPropertyChanged(nameof(DistribuidorEndereco));
                }
            }
        }
        public string DistribuidorNumero
        {
            get => _distribuidorNumero;
            set
            {
                if (_distribuidorNumero != value)
                {
                    _distribuidorNumero = value;
                    OnPropertyChanged(nameof(DistribuidorNumero));
                }
            }
        }

        bool _gestoDoMenuEstáHabilidado;
        /// <summary>
        /// Backing fields for the bindable properties above. _pagina backs PáginaSelecionada.
        /// </summary>
        string _build, _usuárioNome, _fotoPerfil, _pagina, _distribuidorCidade, _distribuidorBairro, _distribuidorRazaoSocial, _distribuidorEndereco, _distribuidorNumero; bool _menuEstáVisível, _eAcessoBrasil, _AcessoAoMenuCompra;
        #endregion

        #region [ Navegação ]

        public DelegateCommand AbrirAcademiaCommand { get; }
        public DelegateCommand AbrirRalveNixWebCommand { get; }
        public DelegateCommand AbrirECommerceCommand { get; }
        public DelegateCommand AbrirSiteConsultoraCommand { get; }
        public DelegateCommand LogoutCommand { get; }
        public DelegateCommand<string> NavegarPáginaCommand { get; }
        public DelegateCommand<string> NavegarParaMenuDinâmicoCommand { get; }

        /// <summary>
        /// Ends the local session first, then opens the login service's logout endpoint in the
        /// browser, then resets the stack to LoginPage. The navigation waits until the browser call
        /// has completed.
        /// </summary>
        async Task Logout()
        {
            _userSession.Logout();

            // The return address is URL-encoded so it stays one path segment.
            // HttpUtility.UrlEncode turns each ':' into %3a and each '/' into %2f.
            var urlCredenciais = string.Concat(_configFile.ConfigRoot.Api.LoginAuth, "/logout/", HttpUtility.UrlEncode("app://ralvenix.example/"));
            await _browser.OpenAsync
                    (
                         urlCredenciais,
                          new BrowserLaunchOptions
                          {
                              LaunchMode = BrowserLaunchMode.SystemPreferred,
                              TitleMode = BrowserTitleMode.Show
                          }
                    );

            await _navigationService.NavigateAsync("/LoginPage");
        }
        /// <summary>
        /// Drops the gesture subscription and clears the token, so the next OnNavigatedTo
        /// subscribes again.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Unsubscribe(TokenEvento);
            TokenEvento = null;
        }
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Subscribes only when no token is held, so repeated OnNavigatedTo calls without
            // OnNavigatedFrom add no duplicate handlers.
            if (TokenEvento == null)
                TokenEvento =
                   _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Subscribe(HabilitarGestoDoMenu);

            // MenuSelecionado comes from the query string in the navigation URIs this class
            // builds.
            if (parameters.ContainsKey("MenuSelecionado"))
            {
                PáginaSelecionada = parameters["MenuSelecionado"] as string;

                // Convert.ToBoolean(object) maps null to false and parses "true" or "false"
                // strings. Any other string throws a FormatException.
                _applicationStore.Properties["RegistroDeVendasFoiÚltimaAcessada"] =
                    Convert.ToBoolean(parameters["ExibirAlertaSaida"]);
            }
        }
        /// <summary>
        /// Held between OnNavigatedTo and OnNavigatedFrom; null means not subscribed.
        /// </summary>
        private SubscriptionToken TokenEvento;
        /// <summary>
        /// Handles HabilitarGestoMenuEvent payloads. On other platforms the gesture stays at its
        /// constructor value of true.
        /// </summary>
        void HabilitarGestoDoMenu(bool habilitar)
        {
            if (_deviceService.RuntimePlatform == RuntimePlatform.iOS)
                GestoDoMenuEstáHabilidado = habilitar;
        }

        #endregion

        #region [ Inicialização ]

        async Task ValidarAcessoAmericano()
        {
            // Sets EAcessoBrasil to true with no lookup.
            EAcessoBrasil = true;
        }

        /// <summary>
        /// Loads user and culture data. The menu's header and store link bind to the properties it
        /// sets.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            UsuárioNome = await _userSession.ObterApelido();
            FotoPerfil = await _userSession.ObterFotoPerfil();

            // A blank or whitespace photo value falls back to the bundled logo image name.
            if (string.IsNullOrWhiteSpace(FotoPerfil))
                FotoPerfil = "logoeldavo.png";

            // The store logger's currency-culture result decides which store link the e-commerce
            // command opens.
            EAcessoBrasil = await _appStoreLogger.ObterCulturaMoeda();

            AcessoAoMenuCompra = _preferences.Get("PermitirVisualizarMenuCompra", false);
        }

        #endregion

    }
}

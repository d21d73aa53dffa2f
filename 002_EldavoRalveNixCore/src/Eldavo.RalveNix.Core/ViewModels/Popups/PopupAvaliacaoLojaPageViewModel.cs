/*
 * Popup that shows one of three store prompts, chosen by the integer parameter "TipoPopUpLoja": a
 * rating request, an update notice or a survey invitation. InitializeAsync fills the texts and
 * assigns the commands for the chosen prompt. Each command then records when the prompt may appear
 * again in device preferences and closes the popup stack. Rating uses the keys
 * "JaViuPopUpDeAvaliaçãoNaLoja" and "DataDoPróximoPopUpDeAvaliaçãoNaLoja" with the interval
 * AppRating.Day, and the survey uses "DataDoPróximoPopUpDePesquisa" and "JsonPesquisaAtual" with
 * AppRating.DayForNextResearch. Until InitializeAsync runs, all commands and texts are null.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using Newtonsoft.Json;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Quartz;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models.Config;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Store.Interfaces;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PopupAvaliacaoLojaPageViewModel : BindableBase, IInitializeAsync
    {
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;
        private readonly IScheduler _scheduler;
        private readonly IPageDialogService _pageDialogService;
        private readonly IPreferences _preferences;
        private readonly IUserSession _userSession;
        private IConfigFile _configFile;
        private readonly EldavoAppCenterLogger _appCenterLogger;
        private readonly IPesquisaRepositorio _pesquisaRepositorio;

        public PopupAvaliacaoLojaPageViewModel(
            INavigationService navigationService,
            IMapper mapper, ILogger logger,
            IScheduler scheduler,
            IPageDialogService pageDialogService,
            EldavoAppCenterLogger appCenterLogger,
            IUserSession userSession,
            IPreferences preferences,
            IConfigFile configFile,
            IPesquisaRepositorio pesquisaRepositorio)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _preferences = preferences;
            _appCenterLogger = appCenterLogger;
            _userSession = userSession;
            _mapper = mapper;
            _logger = logger;
            _scheduler = scheduler;
            _configFile = configFile;
            _pesquisaRepositorio = pesquisaRepositorio;
        }

        #region Command

        /// <summary>
        /// Commands are notifying properties because they are assigned in InitializeAsync after
        /// construction, and the view must pick up the new instances.
        /// </summary>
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

        private ICommand _cancelarCommand;
        public ICommand CancelarCommand
        {
            get => _cancelarCommand;
            set
            {
                if (Equals(_cancelarCommand, value))
                    return;

                _cancelarCommand = value;
                OnPropertyChanged(nameof(CancelarCommand));
            }
        }

        private ICommand _naoMostrarNovamenteCommand;
        public ICommand NãoMostrarNovamenteCommand
        {
            get => _naoMostrarNovamenteCommand;
            set
            {
                if (Equals(_naoMostrarNovamenteCommand, value))
                    return;

                _naoMostrarNovamenteCommand = value;
                OnPropertyChanged(nameof(NãoMostrarNovamenteCommand));
            }
        }

        #endregion Command

        #region Fields

        /// <summary>
        /// The texts are compared ordinally, so a change in case alone still counts as a change and
        /// raises a notification.
        /// </summary>
        private string _titulo;
        public string Titulo
        {
            get => _titulo;
            set
            {
                if (string.Equals(_titulo, value, StringComparison.Ordinal))
                    return;

                _titulo = value;
                OnPropertyChanged(nameof(Titulo));
            }
        }

        private string _texto1;
        public string Texto1
        {
            get => _texto1;
            set
            {
                if (string.Equals(_texto1, value, StringComparison.Ordinal))
                    return;

                _texto1 = value;
                OnPropertyChanged(nameof(Texto1));
            }
        }

        private string _texto2;
        public string Texto2
        {
            get => _texto2;
            set
            {
                if (string.Equals(_texto2, value, StringComparison.Ordinal))
                    return;

                _texto2 = value;
                OnPropertyChanged(nameof(Texto2));
            }
        }

        private string _naoMostrarNovamente;
        public string NaoMostrarNovamente
        {
            get => _naoMostrarNovamente;
            set
            {
                if (string.Equals(_naoMostrarNovamente, value, StringComparison.Ordinal))
                    return;

                _naoMostrarNovamente = value;
                OnPropertyChanged(nameof(NaoMostrarNovamente));
            }
        }

        private string _textoBotãoOK;
        public string TextoBotãoOK
        {
            get => _textoBotãoOK;
            set
            {
                if (string.Equals(_textoBotãoOK, value, StringComparison.Ordinal))
                    return;

                _textoBotãoOK = value;
                OnPropertyChanged(nameof(TextoBotãoOK));
            }
        }

        private string _textoBotãoCancelar;
        public string TextoBotãoCancelar
        {
            get => _textoBotãoCancelar;
            set
            {
                if (string.Equals(_textoBotãoCancelar, value, StringComparison.Ordinal))
                    return;

                _textoBotãoCancelar = value;
                OnPropertyChanged(nameof(TextoBotãoCancelar));
            }
        }
        #endregion Fields

        #region Métodos

        /// <summary>
        /// A null parameter set, or one without "TipoPopUpLoja", leaves every text and command
        /// unset. The value is read as an int and compared with the enum cast to int, so it must
        /// have been stored as an int.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters?.ContainsKey("TipoPopUpLoja") == true)
            {
                if (parameters.GetValue<int>("TipoPopUpLoja").Equals((int)TipoPopUpLojaEnum.Avaliação))
                {
                    Titulo = "Avalie Nosso Aplicativo";
                    Texto1 = "Agora que você já conhece um pouco mais o APP RalveNix Eldavo,";
                    Texto2 = "deixe sua avaliação em nossa loja!";
                    NaoMostrarNovamente = "Já avaliei, não mostrar esta mensagem novamente.";
                    OkCommand = new Command(async () => await NavegarPeloComandoOKQuandoForAvaliação());
                    CancelarCommand = new Command(async () => await NavegarPeloComandoCancelarQuandoForAvaliação());
                    NãoMostrarNovamenteCommand = new Command(async () => await NavegarNãoMostrarNovamente());
                    TextoBotãoOK = "AVALIAR AGORA";
                    TextoBotãoCancelar = "NÃO AVALIAR";
                }
                else if (parameters.GetValue<int>("TipoPopUpLoja").Equals((int)TipoPopUpLojaEnum.Atualização))
                {
                    Titulo = "Atualize o Aplicativo";
                    Texto1 = "Já esta disponível uma nova versão do APP RalveNix Eldavo,";
                    Texto2 = "atualize na loja agora mesmo!";
                    OkCommand = new Command(async () => await NavegarPeloComandoOKQuandoForAtualização());
                    CancelarCommand = new Command(async () => await NavegarPeloComandoCancelarQuandoForAtualização());
                    TextoBotãoOK = "ATUALIZAR AGORA";
                    TextoBotãoCancelar = "NÃO ATUALIZAR";
                }
                else if (parameters.GetValue<int>("TipoPopUpLoja").Equals((int)TipoPopUpLojaEnum.Pesquisa))
                {
                    // The survey is loaded before any text is set. Its link is captured by the OK
                    // command now and is not read again later.
                    var pesquisa = await _pesquisaRepositorio.ObterPesquisaAtual();

                    Titulo = pesquisa.Titulo;
                    Texto1 = pesquisa.Descricao;
                    Texto2 = "responda agora mesmo!";
                    OkCommand = new Command(async () => await NavegarPeloComandoOKQuandoForPesquisa(pesquisa.Link));
                    CancelarCommand = new Command(async () => await NavegarPeloComandoCancelarQuandoForPesquisa());
                    // This branch sets no cancel-button text.
                    NãoMostrarNovamenteCommand = new Command(async () => await NavegarNãoMostrarNovamenteQuandoForPesquisa());
                    TextoBotãoOK = "RESPONDER AGORA";
                    NaoMostrarNovamente = "Já respondi, não mostrar esta pesquisa novamente.";
                }
            }
        }

        /// <summary>
        /// The popup stack is cleared before the store opens, and the logging and preference writes
        /// happen after the launcher returns.
        /// </summary>
        private async Task NavegarPeloComandoOKQuandoForAvaliação()
        {
            await _navigationService.ClearPopupStackAsync();

            // The target address depends on Device.RuntimePlatform. Only "Android" and "iOS"
            // assign one, so any other platform keeps the empty string.
            var uri = "";
            if (Device.RuntimePlatform == "Android")
            {
                uri = "https://play.google.com/store/apps/details?id=YOUR_APP_PACKAGE_ID";
            }

            if (Device.RuntimePlatform == "iOS")
            {
                uri = "https://apps.apple.com/br/app/ralvenix-eldavo/idYOUR_APP_STORE_ID";
            }

            await Launcher.OpenAsync(new Uri(uri));

            // Records a rating event with the user's name, user name and subject id, each awaited
            // from the session while the dictionary is built, plus the device model, platform,
            // manufacturer and OS version.
            _appCenterLogger.TrackEvent("AVALIÇÃOLOJA", new System.Collections.Generic.Dictionary<string, string>() { { "Nome", await _userSession.ObterNome() }, { "Usuario", await _userSession.ObterUserName() }, { "IdUsuario", await _userSession.ObterSub() }, { "ModeloDispositivo", DeviceInfo.Model }, { "PlataformaDispositivo", DeviceInfo.Platform.ToString() }, { "FabricanteDispositivo", DeviceInfo.Manufacturer }, { "VersãoDispositivo", DeviceInfo.VersionString } });

            _preferences.Set("JaViuPopUpDeAvaliaçãoNaLoja", true);
            // The next date is today's midnight plus the configured days. For example, with Day =
            // 30 the stored value is midnight 30 days from today.
            _preferences.Set("DataDoPróximoPopUpDeAvaliaçãoNaLoja", DateTime.Now.Date.AddDays(_configFile.ConfigRoot.AppRating.Day));

            await _navigationService.ClearPopupStackAsync();
        }

        private async Task NavegarPeloComandoCancelarQuandoForAvaliação()
        {
            _preferences.Set("JaViuPopUpDeAvaliaçãoNaLoja", true);
            // This stores DateTime.Now plus the configured days, which keeps the current time of
            // day. The OK path truncates to midnight.
            _preferences.Set("DataDoPróximoPopUpDeAvaliaçãoNaLoja", DateTime.Now.AddDays(_configFile.ConfigRoot.AppRating.Day));

            await _navigationService.ClearPopupStackAsync();
        }

        /// <summary>
        /// The update prompt writes no preferences, so nothing here postpones it. The store is
        /// opened through the platform's IStoreInfo implementation, resolved by DependencyService.
        /// </summary>
        private async Task NavegarPeloComandoOKQuandoForAtualização()
        {
            await _navigationService.ClearPopupStackAsync();

            await DependencyService.Get<IStoreInfo>().OpenAppInStore();
        }

        private async Task NavegarPeloComandoCancelarQuandoForAtualização()
        {
            await _navigationService.ClearPopupStackAsync();
        }

        /// <summary>
        /// The browser is opened first, then the next survey date is stored and the popup stack is
        /// cleared, in that order.
        /// </summary>
        private async Task NavegarPeloComandoOKQuandoForPesquisa(string uri)
        {
            await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
            _preferences.Set("DataDoPróximoPopUpDePesquisa", DateTime.Now.Date.AddDays(_configFile.ConfigRoot.AppRating.DayForNextResearch));

            await _navigationService.ClearPopupStackAsync();
        }

        /// <summary>
        /// Declining the survey postpones it by the same interval as answering it.
        /// </summary>
        private async Task NavegarPeloComandoCancelarQuandoForPesquisa()
        {
            _preferences.Set("DataDoPróximoPopUpDePesquisa", DateTime.Now.Date.AddDays(_configFile.ConfigRoot.AppRating.DayForNextResearch));
            await _navigationService.ClearPopupStackAsync();
        }

        /// <summary>
        /// The current survey is fetched again rather than reusing the instance loaded in
        /// InitializeAsync. It is then marked as answered and stored as JSON under
        /// "JsonPesquisaAtual", along with the usual next-survey date.
        /// </summary>
        private async Task NavegarNãoMostrarNovamenteQuandoForPesquisa()
        {
            var pesquisaPreferences = await _pesquisaRepositorio.ObterPesquisaAtual();
            pesquisaPreferences.JaRespondida = true;
            _preferences.Set("JsonPesquisaAtual", JsonConvert.SerializeObject(pesquisaPreferences));
            _preferences.Set("DataDoPróximoPopUpDePesquisa", DateTime.Now.Date.AddDays(_configFile.ConfigRoot.AppRating.DayForNextResearch));

            await _navigationService.ClearPopupStackAsync();
        }

        /// <summary>
        /// Storing DateTime.MaxValue as the next date means no later date can ever reach it, so a
        /// date comparison against it never comes due.
        /// </summary>
        private async Task NavegarNãoMostrarNovamente()
        {
            _preferences.Set("JaViuPopUpDeAvaliaçãoNaLoja", true);
            _preferences.Set("DataDoPróximoPopUpDeAvaliaçãoNaLoja", DateTime.MaxValue);

            await _navigationService.ClearPopupStackAsync();
        }

        #endregion Métodos
    }
}

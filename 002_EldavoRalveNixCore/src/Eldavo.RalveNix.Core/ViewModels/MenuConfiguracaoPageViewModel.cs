/*
 * Builds the settings menu and opens the chosen entry. On initialization it loads the user's name
 * and email from the session. Every time the page is navigated to, it rebuilds the list of
 * entries, adding the contact-import entry only while the stored preference says contacts were not
 * imported yet. Selecting an entry runs NavegarPáginaCommand, which either asks Prism to navigate
 * to a page name or opens an absolute URL in the system browser. ProcessandoNavegação marks the
 * navigation as in progress.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Resources;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Seguranca;
using Prism.AppModel;
using Prism.Ioc;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class MenuConfiguracaoPageViewModel : BindableBase, IInitializeAsync, INavigationAware, INavigatedAware
    {
        #region Attributes
        private readonly INavigationService _navigationService;

        private readonly IDeviceService _deviceService;
        private readonly IUserSession _userSession;
        private readonly IPreferences _preferences;
        private readonly IBrowser _browser;

        private bool _processandoNavegação;
        private string _nome;
        private string _email;
        private MenuDinâmicoItemViewModel _opçãoSelecionada;
        private ObservableCollection<MenuDinâmicoItemViewModel> _menuConfiguração;

        #endregion Attributes

        #region Properties

        public bool ProcessandoNavegação
        {
            get => _processandoNavegação;
            set
            {
                if (_processandoNavegação == value)
                    return;

                _processandoNavegação = value;
                RaisePropertyChanged(nameof(ProcessandoNavegação));
            }
        }

        public string Nome
        {
            get => _nome;
            private set
            {
                if (string.Equals(_nome, value, StringComparison.Ordinal))
                    return;

                _nome = value;
                RaisePropertyChanged(nameof(Nome));
            }
        }

        public string Email
        {
            get => _email;
            private set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal))
                    return;

                _email = value;
                RaisePropertyChanged(nameof(Email));
            }
        }

        /// <summary>
        /// Read from preferences on every access and defaults to false when the key was never
        /// written, so each rebuild of the menu reflects the current flag.
        /// </summary>
        public bool ContatosJáImportados
        {
            get => _preferences.Get("UsuáriaJáImportouContatos", false);
        }

        public MenuDinâmicoItemViewModel OpçãoSelecionada
        {
            get => _opçãoSelecionada;
            set
            {
                if (Equals(_opçãoSelecionada, value))
                    return;

                _opçãoSelecionada = value;
                RaisePropertyChanged(nameof(OpçãoSelecionada));
            }
        }

        public ObservableCollection<MenuDinâmicoItemViewModel> MenuConfiguração
        {
            get => _menuConfiguração;
            set
            {
                if (Equals(_menuConfiguração, value))
                    return;

                _menuConfiguração = value;
                RaisePropertyChanged(nameof(MenuConfiguração));
            }
        }

        public DelegateCommand<MenuDinâmicoItemViewModel> NavegarPáginaCommand { get; }

        #endregion

        #region Construtor
        public MenuConfiguracaoPageViewModel(
            INavigationService navigationService,
            IDeviceService deviceService,
            IUserSession userSession,
            IPreferences preferences,
            IBrowser browser)
        {
            _navigationService = navigationService;
            _deviceService = deviceService;
            _userSession = userSession;
            _preferences = preferences;

            _browser = browser;

            // The selection is replaced by a blank item before navigating, so the bound selection
            // no longer points at the tapped entry. ObservesProperty makes Prism re-query
            // CanExecute whenever ProcessandoNavegação changes.
            NavegarPáginaCommand = new DelegateCommand<MenuDinâmicoItemViewModel>(async opçãoEscolhida =>
                                                                                  {
                                                                                      OpçãoSelecionada = new MenuDinâmicoItemViewModel();
                                                                                      await NavegarParaOpçãoEscolhida(opçãoEscolhida);
                                                                                  })
                                         .ObservesProperty(() => ProcessandoNavegação);

            // Empty until OnNavigatedTo fills it, so the view binds to a non-null collection from
            // the start.
            MenuConfiguração = new ObservableCollection<MenuDinâmicoItemViewModel>();
        }
        #endregion

        #region Métodos INavigationAware
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // The name is awaited before the email. Both go through the private setters, which
            // raise change notifications.
            Nome = await _userSession.ObterNome();
            Email = await _userSession.ObterEmail();
        }
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            #region Atualiza o menu configuração

            // A fresh collection is assigned on each visit instead of adding to the old one, so
            // entries are not duplicated and the setter notifies the view of the new list.
            MenuConfiguração = new ObservableCollection<MenuDinâmicoItemViewModel>
            {
                new MenuDinâmicoItemViewModel { Endereço = "ForcarSincronizacaoPage", Label = "Forçar Sincronização" },

                new MenuDinâmicoItemViewModel { Endereço = "ConfiguracaoPrecoPage", Label = AppResources.ConfigurarPreçoDoAplicativo },

                new MenuDinâmicoItemViewModel { Endereço = "ListaProdutosComConfiguraçãoPreçoPage", Label = AppResources.ConfigurarPreçoDoProduto },

                new MenuDinâmicoItemViewModel { Endereço = "ConfiguracaoInternetCelularPage", Label = AppResources.InternetDoCelular },
            };

            // Example: with the preference missing or false the list has six entries; once it is
            // true it has five. The contact entry is added last in both cases.
            if (!ContatosJáImportados)
                MenuConfiguração.Add(new MenuDinâmicoItemViewModel { Endereço = "ImportarContatosPage", Label = AppResources.ImportarContatos });

            // EndereçoExterno routes this entry to the system browser instead of Prism navigation,
            // so its address must be absolute for the Uri built when it is opened.
            MenuConfiguração.Add(new MenuDinâmicoItemViewModel { Endereço = "https://atendimento.example/hc/pt-br/requests/new", Label = AppResources.EntrarEmContato, EndereçoExterno = true });

            #endregion
        }

        #endregion

        #region Métodos Privados

        /// <summary>
        /// Declared async void, so the caller cannot await it and regains control as soon as
        /// OpenAsync yields.
        /// </summary>
        private async void AbrirNavegadorComSiteExterno(MenuDinâmicoItemViewModel siteExterno)
        {
            // UriKind.Absolute makes the Uri constructor throw UriFormatException for a relative
            // address.
            await _browser.OpenAsync(new Uri(siteExterno.Endereço, UriKind.Absolute), BrowserLaunchMode.SystemPreferred);
        }

        private async Task NavegarParaOpçãoEscolhida(MenuDinâmicoItemViewModel opçãoEscolhida)
        {
            // Set around the whole operation so the command's CanExecute is re-evaluated at the
            // start and at the end.
            ProcessandoNavegação = true;
            if (opçãoEscolhida.EndereçoExterno)
            {
                // Not awaited, so the flag is reset below without waiting for the browser to open.
                AbrirNavegadorComSiteExterno(opçãoEscolhida);
            }
            else
            {
                // Here Endereço is a Prism page name such as ConfiguracaoPrecoPage, resolved by
                // the navigation service.
                await _navigationService.NavigateAsync(opçãoEscolhida.Endereço);
            }

            ProcessandoNavegação = false;
        }

        #endregion
    }
}

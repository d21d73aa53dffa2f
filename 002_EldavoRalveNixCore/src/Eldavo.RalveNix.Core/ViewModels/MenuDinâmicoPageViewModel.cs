/*
 * Shows a submenu whose entries depend on which section was requested. OnNavigatedTo reads the
 * TipoMenuDinâmico parameter, and ObterConteúdoDoMenu fills MenuDinâmico and TítuloDoMenu from it.
 * When no parameter arrives, it uses the address of the last chosen entry instead, which
 * NavegarPáginaCommand kept in MenuSelecionado, to rebuild the same section. Choosing an entry
 * records in the application store whether it was the sales-registration page. It then navigates
 * by page name or opens the address in the browser, with ProcessandoNavegação set for the
 * duration.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class MenuDinâmicoPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        #region Attributes
        private readonly IDeviceService _deviceService;
        private readonly INavigationService _navigationService;
        private readonly IBrowser _browser;
        private readonly IApplicationStore _applicationStore;

        private bool _processandoNavegação;
        private ObservableCollection<MenuDinâmicoItemViewModel> _menuDinâmico;
        private string _tituloDoMenu;
        private string _menuSelecionado;
        private MenuDinâmicoItemViewModel _opçãoSelecionada;

        #endregion Attributtes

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

        public ObservableCollection<MenuDinâmicoItemViewModel> MenuDinâmico
        {
            get => _menuDinâmico;
            set
            {
                if (Equals(_menuDinâmico, value))
                    return;

                _menuDinâmico = value;
                RaisePropertyChanged(nameof(MenuDinâmico));
            }
        }

        public string TítuloDoMenu
        {
            get => _tituloDoMenu;
            set
            {
                if (string.Equals(_tituloDoMenu, value, StringComparison.Ordinal))
                    return;

                _tituloDoMenu = value;
                RaisePropertyChanged(nameof(TítuloDoMenu));
            }
        }

        public string MenuSelecionado
        {
            get => _menuSelecionado;
            set
            {
                if (string.Equals(_menuSelecionado, value, StringComparison.Ordinal))
                    return;

                _menuSelecionado = value;
                RaisePropertyChanged(nameof(MenuSelecionado));
            }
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

        public DelegateCommand<MenuDinâmicoItemViewModel> NavegarPáginaCommand { get; }

        #endregion

        #region Construtor
        public MenuDinâmicoPageViewModel(
            IDeviceService deviceService,
            INavigationService navigationService,
            IBrowser browser,
            IApplicationStore applicationStore)
        {
            _applicationStore = applicationStore;
            _deviceService = deviceService;
            _navigationService = navigationService;
            _browser = browser;

            NavegarPáginaCommand = new DelegateCommand<MenuDinâmicoItemViewModel>(async opçãoEscolhida =>
                                                                                  {
                                                                                      // The selection is replaced by a blank item so the
                                                                                      // bound selection no longer points at the tapped
                                                                                      // entry.
                                                                                      OpçãoSelecionada = new MenuDinâmicoItemViewModel();
                                                                                      // Remembered so that a later return to this page
                                                                                      // without a TipoMenuDinâmico parameter can rebuild
                                                                                      // this section from the address; see the default
                                                                                      // branch of ObterConteúdoDoMenu.
                                                                                      MenuSelecionado = opçãoEscolhida.Endereço;
                                                                                      await NavegarParaOpçãoEscolhida(opçãoEscolhida);
                                                                                  })
                                         .ObservesProperty(() => ProcessandoNavegação);

            // Empty until a section is loaded, so the view binds to a non-null collection from the
            // start.
            MenuDinâmico = new ObservableCollection<MenuDinâmicoItemViewModel>();
        }
        #endregion

        #region Métodos INavigationAware

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // GetValueOrDefault yields null when the parameter is absent, which sends
            // ObterConteúdoDoMenu to the MenuSelecionado fallback.
            var menuDinâmicoSelecionado = parameters.GetValueOrDefault<string>("TipoMenuDinâmico");

            ObterConteúdoDoMenu(menuDinâmicoSelecionado);
        }
        #endregion

        #region Métodos Privados

        private void ObterConteúdoDoMenu(string menu)
        {
            // A named section starts from a fresh collection. With no name the current list is
            // kept, so the null case below leaves the menu as it is.
            if (!string.IsNullOrEmpty(menu))
                MenuDinâmico = new ObservableCollection<MenuDinâmicoItemViewModel>();

            // Falls back to the last chosen entry's address, or to null if nothing was chosen yet.
            if (string.IsNullOrEmpty(menu))
                menu = MenuSelecionado;

            // Exact section names and null are matched first. Any other string, such as a page
            // address taken from MenuSelecionado, goes to the substring checks in default.
            switch (menu)
            {
                case "Vendas":

                    TítuloDoMenu = "Vendas";

                    MenuDinâmico.Add(new MenuDinâmicoItemViewModel { Endereço = "RegistroVendaPage", Label = "Registro de Vendas" });
                    MenuDinâmico.Add(new MenuDinâmicoItemViewModel { Endereço = "ListaVendasPage", Label = "Lista de Vendas" });
                    MenuDinâmico.Add(new MenuDinâmicoItemViewModel { Endereço = "ListaVendasSimplificadasPage", Label = "Vendas Simplificadas" });

                    break;

                case "Meu Dinheiro":

                    TítuloDoMenu = "Meu Dinheiro";

                    MenuDinâmico.Add(new MenuDinâmicoItemViewModel { Endereço = "ContasAReceberPage", Label = "Contas a Receber" });
                    MenuDinâmico.Add(new MenuDinâmicoItemViewModel { Endereço = "ContasRecebidasPage", Label = "Contas Recebidas" });

                    break;

                // Reached only when no parameter came and nothing was selected yet; the title and
                // the existing list stay untouched.
                case null:
                    break;

                default:
                    // Ordinal, case-sensitive substring test, checked before "Conta". Example:
                    // returning from ListaVendasPage gives menu = "ListaVendasPage", which
                    // contains "Venda" and rebuilds the three sales entries. ContasRecebidasPage
                    // contains "Conta" and rebuilds Meu Dinheiro instead.
                    if (menu.Contains("Venda"))
                    {
                        TítuloDoMenu = "Vendas";

                        // A new collection is needed here because the reset at the top runs only
                        // when a parameter was supplied.
                        MenuDinâmico = new ObservableCollection<MenuDinâmicoItemViewModel>();
                        MenuDinâmico.Add(new MenuDinâmicoItemViewModel { Endereço = "RegistroVendaPage", Label = "Registro de Vendas" });
                        MenuDinâmico.Add(new MenuDinâmicoItemViewModel { Endereço = "ListaVendasPage", Label = "Lista de Vendas" });
                        MenuDinâmico.Add(new MenuDinâmicoItemViewModel { Endereço = "ListaVendasSimplificadasPage", Label = "Vendas Simplificadas" });

                    }
                    else if (menu.Contains("Conta"))
                    {
                        TítuloDoMenu = "Meu Dinheiro";

                        MenuDinâmico = new ObservableCollection<MenuDinâmicoItemViewModel>();
                        MenuDinâmico.Add(new MenuDinâmicoItemViewModel { Endereço = "ContasAReceberPage", Label = "Contas a Receber" });
                        MenuDinâmico.Add(new MenuDinâmicoItemViewModel { Endereço = "ContasRecebidasPage", Label = "Contas Recebidas" });
                    }

                    // A string matching neither substring leaves the title and the list unchanged.
                    break;
            }
        }

        private async Task NavegarParaOpçãoEscolhida(MenuDinâmicoItemViewModel opçãoEscolhida)
        {
            ProcessandoNavegação = true;

            // Written on every selection, so the flag is true only right after Registro de Vendas
            // is chosen inside the Vendas menu and false after any other choice. The test compares
            // title and label, not addresses.
            _applicationStore.Properties["RegistroDeVendasFoiÚltimaAcessada"] = TítuloDoMenu == "Vendas" && opçãoEscolhida.Label == "Registro de Vendas";

            // Awaited here, so ProcessandoNavegação stays true until the browser call completes.
            if (opçãoEscolhida.EndereçoExterno)
                await AbrirNavegadorComSiteExterno(opçãoEscolhida);
            else
                await _navigationService.NavigateAsync(opçãoEscolhida.Endereço);

            ProcessandoNavegação = false;
        }

        private async Task AbrirNavegadorComSiteExterno(MenuDinâmicoItemViewModel siteExterno)
        {
            // When DeveAbrirLogado is set, the string overload is used with options that show the
            // page title. Otherwise the address is parsed as an absolute Uri, which throws
            // UriFormatException for a relative one.
            if (siteExterno.DeveAbrirLogado)
            {
                await _browser.OpenAsync(siteExterno.Endereço, new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show
                });
            }
            else
            {
                await _browser.OpenAsync(new Uri(siteExterno.Endereço, UriKind.Absolute), BrowserLaunchMode.SystemPreferred);
            }
        }

        #endregion
    }
}

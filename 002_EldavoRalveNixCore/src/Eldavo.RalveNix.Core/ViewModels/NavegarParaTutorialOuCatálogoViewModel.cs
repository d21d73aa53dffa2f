/*
 * Decides where the app goes at start-up. It reads the tutorial and advertising flags from
 * preferences first, then loads the currency culture, the home page and the online ads, and only
 * then navigates. If the tutorial has not been shown, it goes to the tutorial page and nothing
 * else runs. Otherwise it goes to the ad page or the home page, then runs the notification job and
 * the update or survey pop-up.
 */
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Repositórios;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class NavegarParaTutorialOuCatálogoViewModel : ViewModelBase
    {
        protected readonly IPublicidadesRepositório _publicidadesRepositório;
        protected readonly IPaginaInicialRepositório _paginaInicialRepositório;
        protected readonly EldavoAppStoreLogger _appStoreLogger;
        protected readonly INavigationService _navigationService;
        protected readonly IPreferences _preferências;
        public NavegarParaTutorialOuCatálogoViewModel(
            IPublicidadesRepositório  publicidadesRepositório, 
            IPaginaInicialRepositório paginaInicialRepositório, 
            EldavoAppStoreLogger appStoreLogger, 
            INavigationService navigationService,
            IPreferences preferências) 
            :base(navigationService)
        {
            _publicidadesRepositório = publicidadesRepositório;
            _paginaInicialRepositório = paginaInicialRepositório;
            _appStoreLogger = appStoreLogger;
            _navigationService = navigationService;
            _preferências = preferências;
        }
        /// <summary>
        /// This method only reads the two flags; nothing here sets them. Both default to false when
        /// unset, so a first run goes to the tutorial.
        /// </summary>
        public async Task NavegarParaTutorialOuCatálogo()
        {
            bool tutorialJáFoiExibido = _preferências.Get("TutorialJáFoiExibido", false);
            bool PublicidadeJáFoiExibido = _preferências.Get("PublicidadeJáFoiExibido", false);

            // These three loads are awaited in sequence before any navigation, so an exception
            // from any of them stops the method before the app leaves the current page.
            await _appStoreLogger.ObterCulturaMoeda();
            await AtualizarPaginaInicial();
            await _publicidadesRepositório.ObterPublicidadesOnline();

            if (tutorialJáFoiExibido)
            {
                // Paths that start with "/" reset the navigation stack, so the home page becomes
                // the new root under RootPage with its menu parameter.
                if (PublicidadeJáFoiExibido)
                    await _navigationService.NavigateAsync("/RootPage?MenuSelecionado=TelaInicialPage/NavigationPage/TelaInicialPage");  
                else
                {
                    // Reads the ads cached by the preceding online fetch; the ad page is shown
                    // only when that list is non-empty, and otherwise the app falls through to the
                    // home page.
                    List<PublicidadeDTO> ListaPublicidades = _publicidadesRepositório.ObterPublicidades();
                    if (ListaPublicidades.Any())
                        await _navigationService.NavigateAsync("PublicidadePage");
                    else
                        await _navigationService.NavigateAsync("/RootPage?MenuSelecionado=TelaInicialPage/NavigationPage/TelaInicialPage");
                }
                // Resolved from the static container, not injected, and run only after navigation
                // on the path where the tutorial has already been shown.
                await PrismContainerExtension.Current.Resolve<IPopUpNotificacaoService>().JobMensagens();
                await _appStoreLogger.MostrarPopUpAtualizacaoOuPesquisa();
            }
            else
            {
                await _navigationService.NavigateAsync("/NavigationPage/TutorialPage");
            }
        }
        public async Task AtualizarPaginaInicial()
        {
            await _paginaInicialRepositório.ObterPaginaInicialOnline();
        }
    }
}

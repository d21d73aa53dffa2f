/*
 * Decides when to show the store rating, app update and survey popups, keeping its counters and
 * dates in device preferences. Every popup navigates to PopupAvaliacaoLojaPage, and a
 * TipoPopUpLoja parameter picks which one appears. MostrarPopUpAtualizacaoOuPesquisa shows either
 * the update popup or the survey popup, depending on whether the installed version is the latest.
 * ObterCulturaMoeda resolves and caches the currency culture and pushes it into
 * DecimalParaMoedaConverter's shared setting.
 */
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

using Eldavo.RalveNix.Core.Store.Interfaces;
using Eldavo.RalveNix.Core.Views;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Converters;
using System.Globalization;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Models.DTOs;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Infraestrutura
{
    public class EldavoAppStoreLogger
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly INavigationService _navigationService;
        private readonly IPreferences _preferences;
        private readonly IEldavoAPIService _eldavoAPIService;
        private readonly IPesquisaRepositorio _pesquisaRepositorio;

        public EldavoAppStoreLogger(INavigationService navigationService, IEldavoAPIService eldavoAPIService,
            IPageDialogService pageDialogService, IPreferences preferences, IPesquisaRepositorio pesquisaRepositorio)
        {
            _navigationService = navigationService;
            _preferences = preferences;
            _eldavoAPIService = eldavoAPIService;
            _pageDialogService = pageDialogService;
            _pesquisaRepositorio = pesquisaRepositorio;
        }

        public async Task MostrarPopUpDeAvaliação()
        {
            // The first call only records the flag, so the popup can appear from the next call on
            // once the stored date has passed. With no date stored, the default is the current
            // time, so the check passes at once.
            var jaViuPopUp = _preferences.Get("JaViuPopUpDeAvaliaçãoNaLoja", false);
            var dataProximoPopUp = _preferences.Get("DataDoPróximoPopUpDeAvaliaçãoNaLoja", DateTime.Now);

            var exibit = jaViuPopUp && dataProximoPopUp <= DateTime.Now;

            if(exibit)
            {
                await _navigationService.NavigateAsync(nameof(PopupAvaliacaoLojaPage), new NavigationParameters {
                    { "TipoPopUpLoja", TipoPopUpLojaEnum.Avaliação }
                });
            }
            else
            {
                // Any call that does not show the popup sets the flag, including calls made while
                // the stored date is still in the future.
                _preferences.Set("JaViuPopUpDeAvaliaçãoNaLoja", true);
            }
        }

        public async Task MostarPopUpDeAtualizaçãoDoApp()
        {
            // The stored value is when the update popup was last shown. With none stored, the
            // default is yesterday's date, so the popup can show today.
            var isShow = _preferences.Get("JaViuPopUpAtualizaçãoApp", DateTime.Now.AddDays(-1).Date);
            // The platform store service is reached through DependencyService, and true here means
            // the installed version is the latest.
            var jaViuPopUp = await DependencyService.Get<IStoreInfo>().IsUsingLatestVersion();

            if(!jaViuPopUp)
            {
                // Limits the update popup to once per local calendar day.
                if(isShow.Date < DateTime.Now.Date)
                    {
                    // Navigation is posted to the main thread and not awaited, so the date below
                    // is saved as soon as it is queued, before the popup appears.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await _navigationService.NavigateAsync(nameof(PopupAvaliacaoLojaPage), new NavigationParameters {
                        { "TipoPopUpLoja", TipoPopUpLojaEnum.Atualização }
                    });
                });
                    _preferences.Set("JaViuPopUpAtualizaçãoApp", DateTime.Now);
                }
            }
        }

        public async Task<bool> ObterCulturaMoeda()
        {
            string culture = "";

            // Only the first run fetches the culture from the API and caches its name; later runs
            // read the cached name and skip the API. A null API result falls back to pt-BR.
            if(!_preferences.ContainsKey("Cultura"))
            {
                var culturaMoeda = await _eldavoAPIService.ObterCulturaMoeda();

                if (culturaMoeda == null)
                    culturaMoeda = new CultureInfo("pt-BR");

                DecimalParaMoedaConverter.InformarCulture(culturaMoeda);
                _preferences.Set("Cultura", culturaMoeda.Name);
                culture = culturaMoeda.Name;
            }
            else
            {
                culture = _preferences.Get("Cultura", "pt-BR");
                // new CultureInfo throws if the cached name is not a recognised culture.
                DecimalParaMoedaConverter.InformarCulture(new CultureInfo(culture));
            }

            // Returns true only when the resolved culture name is exactly "pt-BR".
            return culture.Equals("pt-BR");
        }

        public async Task MostrarPopUpDePesquisa()
        {
            var pesquisa = await _pesquisaRepositorio.ObterPesquisaAtual();

            // Nothing is shown when there is no current survey.
            if (pesquisa == null)
                return;

            // The default of yesterday makes the popup eligible when no date is stored, and the
            // survey must also be unanswered.
            var dataProximoPopUpPesquisa = _preferences.Get("DataDoPróximoPopUpDePesquisa", DateTime.Now.AddDays(-1));
            var exibirPopUp = dataProximoPopUpPesquisa <= DateTime.Now;

            if (exibirPopUp && !pesquisa.JaRespondida)
            {
                // Posted to the main thread without awaiting, so this method returns before the
                // popup is shown.
                MainThread.BeginInvokeOnMainThread(async () => {
                    await _navigationService.NavigateAsync(nameof(PopupAvaliacaoLojaPage), new NavigationParameters
                    {
                    { "TipoPopUpLoja", TipoPopUpLojaEnum.Pesquisa }
                });
                });
            }
        }

        public async Task MostrarPopUpAtualizacaoOuPesquisa()
        {
            var jaViuPopUp = await DependencyService.Get<IStoreInfo>().IsUsingLatestVersion();

            if (!jaViuPopUp)
            {
                // The store version check runs again inside MostarPopUpDeAtualizaçãoDoApp, which
                // also enforces the once-a-day limit.
                await MostarPopUpDeAtualizaçãoDoApp();
            }
            else
            {
                // When the app is up to date, a one-second pause comes before the survey check.
                await Task.Delay(1000);
                await MostrarPopUpDePesquisa();
            }
        }
    }
}

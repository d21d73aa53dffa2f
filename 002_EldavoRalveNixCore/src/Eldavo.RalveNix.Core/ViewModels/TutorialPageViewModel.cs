/*
 * Backs the tutorial screen by exposing four image names to display and a command that skips the
 * tutorial. Skipping stores a preference flag first and then navigates to the home page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nito.Mvvm;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class TutorialPageViewModel : BindableBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPreferences _preferências;

        public AsyncCommand PularTutorialCommand { get; }

        public IReadOnlyList<string> Imagens { get; }

        public TutorialPageViewModel(INavigationService navigationService, IPreferences preferências)
        {
            _navigationService = navigationService;
            _preferências = preferências;

            PularTutorialCommand = new AsyncCommand(async () => await PularTutorial());

            Imagens = new List<string>() { "tutorial1", "tutorial2", "tutorial3", "tutorial4" };
        }

        private async Task PularTutorial()
        {
            // The flag is written before navigation starts.
            _preferências.Set("TutorialJáFoiExibido", true);

            // In Prism, a path beginning with "/" is absolute navigation, which replaces the
            // current stack with the root page and the nested pages given.
            await _navigationService.NavigateAsync("/RootPage?MenuSelecionado=TelaInicialPage/NavigationPage/TelaInicialPage");
        }
    }
}

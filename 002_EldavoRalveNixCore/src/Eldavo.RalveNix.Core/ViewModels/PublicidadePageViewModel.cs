/*
 * Shows the advertising images gathered from the repository. It then leaves for the home page,
 * either directly or after storing a preference that marks the ad as already shown. The close
 * button is shown only once the carousel index reaches the last image.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.Mvvm;
using Prism.Mvvm;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Repositórios;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PublicidadePageViewModel : BindableBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPreferences _preferências;
        private int _indexAtualImagens;

        public AsyncCommand FecharPublicidadeCommand { get; }

        public AsyncCommand BloquearPublicidadeCommand { get; }

        public IReadOnlyList<string> Imagens { get; }

        /// <summary>
        /// False when no ad has any image URL.
        /// </summary>
        public bool VisualizarImgens => Imagens.Any();

        public int IndexAtualImagens
        {
            get => _indexAtualImagens;
            // VisualizarBotaoFecharPublicidade is derived from this index, so its change is
            // announced here.
            set => SetProperty(ref _indexAtualImagens, value, () => RaisePropertyChanged(nameof(VisualizarBotaoFecharPublicidade)));
        }

        /// <summary>
        /// With three images the button shows from index 2 on. With no images, Count - 1 is -1, so
        /// the button shows at once.
        /// </summary>
        public bool VisualizarBotaoFecharPublicidade => IndexAtualImagens >= Imagens.Count - 1;

        public PublicidadePageViewModel(INavigationService navigationService, IPreferences preferências, IPublicidadesRepositório publicidadesRepositório)
        {
            _navigationService = navigationService;
            _preferências = preferências;

            FecharPublicidadeCommand = new AsyncCommand(async () => await FecharPublicidade());
            BloquearPublicidadeCommand = new AsyncCommand(async () => await BloquearPublicidade());

            // Ads whose UrlImagens is null are skipped. The rest are flattened into one list, in
            // repository order, with each ad's URLs kept in their own order.
            Imagens = publicidadesRepositório.ObterPublicidades()
                .Where(x => x.UrlImagens != null)
                .SelectMany(x => x.UrlImagens)
                .ToList();
        }

        private async Task BloquearPublicidade()
        {
            _preferências.Set("PublicidadeJáFoiExibido", true);

            await FecharPublicidade();
        }

        private async Task FecharPublicidade()
        {
            // The leading slash makes this absolute navigation, which replaces the whole stack
            // with RootPage and the home page, so Back cannot return to the ad.
            await _navigationService.NavigateAsync("/RootPage?MenuSelecionado=TelaInicialPage/NavigationPage/TelaInicialPage");
        }
    }
}

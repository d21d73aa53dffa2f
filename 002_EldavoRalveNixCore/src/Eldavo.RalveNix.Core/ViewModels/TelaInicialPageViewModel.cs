/*
 * Reloads the three banner lists from the repository on every navigation to the page, sorting each
 * by Posicao. Banner taps and the search box are turned into navigation. Both routes to a text
 * search pass through Buscar, which ignores blank text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Repositórios;
using Prism.Commands;
using Prism.Navigation;

namespace Eldavo.RalveNix.Core.ViewModels
{
    // The home page: the banners of the active home page (campaigns, licensed lines, highlights) and a text search.
    // A campaign opens the catalogue filtered by its collections, a promotion the catalogue of its products, the
    // other banners a search for their text.
    public class TelaInicialPageViewModel : ViewModelBase
    {
        private readonly IPaginaInicialRepositório _paginaInicialRepositório;
        /// <summary>
        /// The lists start empty, so bindings have a non-null source before the first
        /// OnNavigatedTo.
        /// </summary>
        private List<PaginaInicialDestaqueDTO> _campanhas = new List<PaginaInicialDestaqueDTO>();
        private List<PaginaInicialDestaqueDTO> _licenciadas = new List<PaginaInicialDestaqueDTO>();
        private List<PaginaInicialDestaqueDTO> _destaques = new List<PaginaInicialDestaqueDTO>();
        private string _textoBusca;

        public TelaInicialPageViewModel(INavigationService navigationService, IPaginaInicialRepositório paginaInicialRepositório)
            : base(navigationService)
        {
            _paginaInicialRepositório = paginaInicialRepositório;
            Title = "Início";
            AbrirDestaqueCommand = new DelegateCommand<PaginaInicialDestaqueDTO>(async destaque => await AbrirDestaque(destaque));
            BuscarCommand = new DelegateCommand(async () => await Buscar(TextoBusca));
        }

        public List<PaginaInicialDestaqueDTO> Campanhas { get => _campanhas; set => SetProperty(ref _campanhas, value); }
        public List<PaginaInicialDestaqueDTO> Licenciadas { get => _licenciadas; set => SetProperty(ref _licenciadas, value); }
        public List<PaginaInicialDestaqueDTO> Destaques { get => _destaques; set => SetProperty(ref _destaques, value); }
        public string TextoBusca { get => _textoBusca; set => SetProperty(ref _textoBusca, value); }

        public DelegateCommand<PaginaInicialDestaqueDTO> AbrirDestaqueCommand { get; }
        public DelegateCommand BuscarCommand { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // A null result is replaced by a new PaginaInicialDTO, whose lists are then read the
            // same way.
            var paginaInicial = _paginaInicialRepositório.ObterPaginaInicial() ?? new PaginaInicialDTO();
            // OrderBy is a stable sort, so banners with equal Posicao keep the order the
            // repository gave.
            Campanhas = paginaInicial.Campanhas.OrderBy(d => d.Posicao).ToList();
            Licenciadas = paginaInicial.Licenciadas.OrderBy(d => d.Posicao).ToList();
            Destaques = paginaInicial.ListaDestaques.OrderBy(d => d.Posicao).ToList();
        }

        private async Task AbrirDestaque(PaginaInicialDestaqueDTO destaque)
        {
            // A null command parameter does nothing.
            if (destaque == null)
                return;
            // A banner flagged as both promotion and campaign is treated as a promotion, because
            // the key is chosen by Promocao first. Its TextoBusca becomes the catalogue's
            // selection value.
            if (destaque.Promocao || destaque.Campanha)
            {
                var parâmetros = new NavigationParameters { { destaque.Promocao ? "PromocaoSelecionada" : "CampanhaSelecionada", destaque.TextoBusca } };
                // Absolute navigation replaces the stack with RootPage showing the catalogue, so
                // Back does not return to this page.
                await NavigationService.NavigateAsync("/RootPage?MenuSelecionado=CatalogoPage/NavigationPage/CatalogoPage", parâmetros);
            }
            else
                await Buscar(destaque.TextoBusca);
        }

        private async Task Buscar(string texto)
        {
            // Null, empty or whitespace-only text navigates nowhere.
            if (string.IsNullOrWhiteSpace(texto))
                return;
            // Relative navigation pushes the search page onto the current stack. The text is
            // trimmed, so "  bola " is searched as "bola".
            await NavigationService.NavigateAsync("BuscaProdutosPage", new NavigationParameters { { "TextoBusca", texto.Trim() } });
        }
    }
}

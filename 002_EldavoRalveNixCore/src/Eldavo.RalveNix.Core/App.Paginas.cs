/*
 * Registers the app's pages and their view models with Prism's container so that navigation can
 * resolve them by name, plus one dialog, and offers AbrirPopupPesquisaGlobal to open the product
 * search. RegisterForNavigation<TView, TViewModel> keys each page by its class name. The string
 * passed to NavigateAsync must therefore match that name exactly, character for character,
 * including accents. AbrirPopupPesquisaGlobal's "BuscaProdutosPage" resolves only through the
 * BuscaProdutosPage registration in the catalog group below; if that class is renamed, the search
 * gesture stops finding a page.
 */
using System.Threading.Tasks;
using Prism.Ioc;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Core.Views;

namespace Eldavo.RalveNix.Core
{
    // Every page the app navigates to by name, with its view model (App.RegisterTypes calls this), and the dialog it shows.
    public partial class App
    {
        // O gesto de pesquisa da lista de produtos abre a busca, o mesmo destino da busca do catálogo.
        public Task AbrirPopupPesquisaGlobal() => NavigationService.NavigateAsync("BuscaProdutosPage");

        /// <summary>
        /// Each view is paired with an explicit view model type, so this list decides which view
        /// model a page gets, not Prism's naming convention. Renaming a page class changes its
        /// navigation key. Any NavigateAsync string that uses the old name then stops resolving,
        /// and the compiler does not catch it because the names are plain strings.
        /// </summary>
        private static void RegisterPages(IContainerRegistry containerRegistry)
        {
            // entrada e menu
            containerRegistry.RegisterForNavigation<LoginPage, LoginPageViewModel>();
            containerRegistry.RegisterForNavigation<RootPage, RootPageViewModel>();
            containerRegistry.RegisterForNavigation<TelaInicialPage, TelaInicialPageViewModel>();
            containerRegistry.RegisterForNavigation<MenuDinâmicoPage, MenuDinâmicoPageViewModel>();
            containerRegistry.RegisterForNavigation<MenuConfiguracaoPage, MenuConfiguracaoPageViewModel>();
            containerRegistry.RegisterForNavigation<TutorialPage, TutorialPageViewModel>();
            containerRegistry.RegisterForNavigation<PublicidadePage, PublicidadePageViewModel>();
            containerRegistry.RegisterForNavigation<SincronicacaoPage, SincronicacaoPageViewModel>();
            containerRegistry.RegisterForNavigation<ForcarSincronizacaoPage, ForcarSincronizacaoPageViewModel>();
            containerRegistry.RegisterForNavigation<ConfiguracaoInternetCelularPage, ConfiguracaoInternetCelularPageViewModel>();
            containerRegistry.RegisterForNavigation<ImportarContatosPage, ImportarContatosPageViewModel>();

            // catálogo e produtos
            containerRegistry.RegisterForNavigation<CatalogoPage, CatalogoPageViewModel>();
            // Registered under the key "BuscaProdutosPage", the exact string
            // AbrirPopupPesquisaGlobal navigates to.
            containerRegistry.RegisterForNavigation<BuscaProdutosPage, BuscaProdutosPageViewModel>();
            containerRegistry.RegisterForNavigation<DetalhesProdutoPage, DetalhesProdutoPageViewModel>();
            containerRegistry.RegisterForNavigation<DetalhesProdutoMaletaPage, DetalhesProdutoMaletaPageViewModel>();
            // The two search components are registered for navigation the same way as pages, so
            // they too are reached by their class names.
            containerRegistry.RegisterForNavigation<BuscaProdutosComponente, BuscaProdutosComponenteViewModel>();
            containerRegistry.RegisterForNavigation<BuscaProdutosParaMaletaComponente, BuscaProdutosParaMaletaComponenteViewModel>();
            containerRegistry.RegisterForNavigation<CarrinhoCompraPage, CarrinhoCompraPageViewModel>();
            containerRegistry.RegisterForNavigation<ListaMensagensPage, ListaMensagensPageViewModel>();
            containerRegistry.RegisterForNavigation<MensagemPage, MensagemPageViewModel>();

            // compras e maleta
            containerRegistry.RegisterForNavigation<ListaComprasPage, ListaComprasPageViewModel>();
            containerRegistry.RegisterForNavigation<DetalhesCompraPage, DetalhesCompraPageViewModel>();
            containerRegistry.RegisterForNavigation<DetalhesCompraConfirmacaoPage, DetalhesCompraConfirmacaoPageViewModel>();
            containerRegistry.RegisterForNavigation<MinhaMaletaPage, MinhaMaletaPageViewModel>();
            containerRegistry.RegisterForNavigation<MinhaMaletaAtualizacaoPage, MinhaMaletaAtualizacaoPageViewModel>();
            containerRegistry.RegisterForNavigation<MinhaMaletaVendaPage, MinhaMaletaVendaPageViewModel>();

            // catálogos personalizados
            containerRegistry.RegisterForNavigation<ListaCatálogosPersonalizadosPage, ListaCatálogosPersonalizadosPageViewModel>();
            containerRegistry.RegisterForNavigation<CatalogoPersonalizadoPage, CatalogoPersonalizadoPageViewModel>();

            // vendas
            containerRegistry.RegisterForNavigation<RegistroVendaPage, RegistroVendaPageViewModel>();
            containerRegistry.RegisterForNavigation<PrecoFinalPage, PrecoFinalPageViewModel>();
            containerRegistry.RegisterForNavigation<PagamentoPage, PagamentoPageViewModel>();
            containerRegistry.RegisterForNavigation<ParcelamentoPage, ParcelamentoPageViewModel>();
            containerRegistry.RegisterForNavigation<ListaVendasPage, ListaVendasPageViewModel>();
            containerRegistry.RegisterForNavigation<DetalhesVendaPage, DetalhesVendaPageViewModel>();
            containerRegistry.RegisterForNavigation<ListaVendasSimplificadasPage, ListaVendasSimplificadasPageViewModel>();
            // The view model name drops the "Page" of its view. The pair works only because both
            // types are written out here.
            containerRegistry.RegisterForNavigation<DetalhesVendasSimplificadasPage, DetalhesVendasSimplificadasViewModel>();

            // meu dinheiro
            containerRegistry.RegisterForNavigation<ContasAReceberPage, ContasAReceberPageViewModel>();
            containerRegistry.RegisterForNavigation<FiltroContasAReceberPage, FiltroContasAReceberPageViewModel>();
            containerRegistry.RegisterForNavigation<DadosRecebimentoPage, DadosRecebimentoPageViewModel>();
            containerRegistry.RegisterForNavigation<ContasRecebidasPage, ContasRecebidasPageViewModel>();
            containerRegistry.RegisterForNavigation<BuscaRecebidosPage, BuscaRecebidosPageViewModel>();
            containerRegistry.RegisterForNavigation<DadosPagamentoPage, DadosPagamentoPageViewModel>();

            // clientes
            containerRegistry.RegisterForNavigation<ListaClientesPage, ListaClientesPageViewModel>();
            containerRegistry.RegisterForNavigation<BuscaClientesPage, BuscaClientesPageViewModel>();
            containerRegistry.RegisterForNavigation<CadastroClientePage, CadastroClientePageViewModel>();
            containerRegistry.RegisterForNavigation<DetalhesClientePage, DetalhesClientePageViewModel>();
            // A dialog, not a page. RegisterDialog makes ImportaçãoDialog reachable by name
            // through Prism's dialog service, not through NavigateAsync.
            containerRegistry.RegisterDialog<ImportaçãoDialog, ImportaçãoDialogViewModel>();

            // promoções e preços
            containerRegistry.RegisterForNavigation<ListaPromocoesPage, ListaPromocoesPageViewModel>();
            // The view and view model differ in spelling (Promocao, Promoção). The navigation key
            // stays "PromocaoPage", the view's class name.
            containerRegistry.RegisterForNavigation<PromocaoPage, PromoçãoPageViewModel>();
            containerRegistry.RegisterForNavigation<ConfiguracaoPrecoPage, ConfiguracaoPrecoPageViewModel>();
            // These two views have no "Page" suffix, and their navigation keys are their class
            // names exactly as written.
            containerRegistry.RegisterForNavigation<ConfiguracaoPrecoPageTodoAplicativo, ConfiguracaoPrecoPageTodoAplicativoViewModel>();
            containerRegistry.RegisterForNavigation<ListarGruposAlteracaoDePreco, ListarGruposAlteracaoDePrecoViewModel>();
            // The view's key is spelled with "ç" and "ã" while its view model's name is spelled
            // differently; callers must use the view's spelling.
            containerRegistry.RegisterForNavigation<ListaProdutosComConfiguraçãoPreçoPage, ListaProdutosComConfiguracaoPreçoPageViewModel>();
            containerRegistry.RegisterForNavigation<ConfiguraçãoPreçoProdutoPage, ConfiguraçãoPreçoProdutoPageViewModel>();

            // popups
            containerRegistry.RegisterForNavigation<PopupRadioButtonList, PopupRadioButtonListViewModel>();
            // Popups are registered as navigation pages. PopupFiltroColecaoPage and
            // PopupFiltroEstoquesPage take view models whose names don't mirror their views', so
            // these pairs depend on the explicit types given here.
            containerRegistry.RegisterForNavigation<PopupFiltroColecaoPage, PopupColecaoViewModel>();
            containerRegistry.RegisterForNavigation<PopupFiltroTodosPage, PopupFiltroTodosViewModel>();
            containerRegistry.RegisterForNavigation<PopupFiltroMaisFiltrosPage, PopupFiltroMaisFiltrosViewModel>();
            containerRegistry.RegisterForNavigation<PopupFiltroFamiliaPage, PopupFiltroFamiliaViewModel>();
            containerRegistry.RegisterForNavigation<PopupFiltroEstoquesPage, PopupFiltroEstoqueViewModel>();
            containerRegistry.RegisterForNavigation<PopupFiltroStatusPage, PopupFiltroStatusViewModel>();
            containerRegistry.RegisterForNavigation<PopupComDetalhesPage, PopupComDetalhesPageViewModel>();
            containerRegistry.RegisterForNavigation<PopUpExcluirItensMaletaPage, PopUpExcluirItensMaletaPageViewModel>();
            containerRegistry.RegisterForNavigation<PopupSeleçãoCatálogosPersonalizadosPage, PopupSeleçãoCatálogosPersonalizadosPageViewModel>();
            containerRegistry.RegisterForNavigation<PopupPrecoPromocionalPage, PopupPrecoPromocionalPageViewModel>();
            containerRegistry.RegisterForNavigation<PopupAvaliacaoLojaPage, PopupAvaliacaoLojaPageViewModel>();
        }
    }
}

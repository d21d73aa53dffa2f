/*
 * Product store for local listings and online queries: paged and filtered reads, text search,
 * lookups by id or code, related items such as sizes, similar products, other colors, kits and
 * bought-together lists, plus inserts, upserts, updates, truncation and the latest sync code.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IProdutosRepositório
    {
        Task<Produto> ObterProduto(long idProduto);

        Task<Produto> ObterProdutoIdProduto(long idProduto);

        /// <summary>
        /// Online query defined by a ProdutosRequestDTO, with the page defaulting to 1 and 50 items
        /// per page.
        /// </summary>
        Task<IEnumerable<Produto>> ObterProdutosOnlineFiltros(ProdutosRequestDTO produtosRequestDTO, int páginaAtual = 1, int quantidadePorPágina = 50);

        Task<Produto> ObterPrimeiroProdutoPorCódigo(int códigoProduto);

        Task InserirProduto(Produto produto);

        Task<int> ObterCódigoSyncMaisRecente();

        /// <summary>
        /// Local paged listing where each filter defaults to null, ordering to DataEntradaLinha,
        /// and the catalog-only and downloaded-image-only flags to false; calling ObterProdutos(2)
        /// passes page 2 of 50 with everything else left at its default.
        /// </summary>
        Task<IEnumerable<Produto>> ObterProdutos(
            int páginaAtual = 1,
            int quantidadePorPágina = 50,
            IEnumerable<int> filtroTiposProduto = null,
            IEnumerable<int?> filtroEstilo = null,
            IEnumerable<int> filtroFamílias = null,
            TipoOrdenaçãoEnum tipoOrdenação = TipoOrdenaçãoEnum.DataEntradaLinha,
            bool somenteCatálogo = false,
            IEnumerable<int> coleção = null,
            IEnumerable<FiltroMaisFiltrosViewModel> maisFiltros = null,
            bool exibirApenasProdutosComImagemBaixada = false);

        Task<IEnumerable<ProdutoTamanho>> ObterTamanhos(long idProduto);

        Task<IEnumerable<ProdutoSimilar>> ObterProdutosSimilares(long idProduto);

        Task<IEnumerable<Produto>> ObterOutrasCoresDoProduto(long idProdutoOriginal, int códigoProduto);

        Task<int> ObterTotalProdutos();

        Task<IEnumerable<ConjuntoRelacionado>> ObterConjuntosRelacionados(long idProduto);

        /// <summary>
        /// Search defaults page and page size to 0, unlike the 1 and 50 used by the listing
        /// methods.
        /// </summary>
        Task<IEnumerable<Produto>> PesquisarProdutos(string textoDaBusca, int página = 0, int quantidadePorPágina = 0);

        Task InserirOuAtualizarProduto(Produto produto);

        Task AtualizarProduto(Produto produto);

        Task<IEnumerable<Produto>> ObterProdutosComConfiguraçãoPreçoProdutoAtivos();

        Task<PromocaoProdutoBaseDTO> ObterProdutosPromocao(int promocaoId);

        Task<IEnumerable<Produto>> ObterProdutosCompradosTambem(long produtoId);

        Task<IEnumerable<Produto>> ObterProdutosCompradoJuntoKit(long produtoId);

        Task TruncateTable();
    }
}

/*
 * Manages MinhaMaleta stock entries, addressing a whole product by its long id and a single entry
 * by a string code. Reads cover all entries, active ones, pending-sync ones, and stock for a batch
 * of ids; writes add with a quantity, set, decrease, and delete either one code or a whole
 * product.
 */
using Eldavo.RalveNix.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IMinhaMaletaRepositório
    {
        Task<IEnumerable<MinhaMaletaProduto>> ObterMinhaMaleta();

        Task<IEnumerable<MinhaMaletaProduto>> ObterMinhaMaletaAtivos();

        Task<IEnumerable<MinhaMaletaProduto>> ObterRegistrosComSincronizaçãoPendente();

        Task<List<MinhaMaletaProduto>> ObterProdutoCompletoDaMaleta(long produtoId);

        Task<MinhaMaletaProduto> ObterProdutoDaMaleta(string codigoProdutoCompleto);

        /// <summary>
        /// Returns the created entry, built from the product id, the subproduct code and the
        /// starting quantity.
        /// </summary>
        Task<MinhaMaletaProduto> AdicionarProdutoMinhaMaleta(long idProduto, string códigoSubproduto, int quantidadeProduto);

        Task<bool> ExisteProdutoNaMaleta(string códigoSubproduto);

        Task ExcluirProdutoDaMinhaMaleta(string codigoProdutoCompleto);

        Task ExcluirProdutoCompletoDaMinhaMaleta(long produtoId);

        Task<MinhaMaletaProduto> AtualizarEstoqueNoProdutoDaMaleta(string codigoProdutoCompleto, int quantidadeProduto);

        Task<List<MinhaMaletaProduto>> ObterDadosDoEstoqueEmLote(List<long> idProdutos);

        Task<MinhaMaletaProduto> DiminuirQuantidadeDoProdutoNoEstoqueDaMaleta(string codigoProdutoCompleto, int quantidadeASerDiminuida);
    }
}

/*
 * ProdutoResumido store: latest sync code, upsert, text search, lookup by long id, entries with
 * active price settings, and truncation.
 */
using Eldavo.RalveNix.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IProdutosResumidosRepositório
    {
        Task<int> ObterCódigoSyncMaisRecente();

        Task InserirOuAtualizarProdutoResumido(ProdutoResumido produtoResumido);

        Task<IEnumerable<ProdutoResumido>> PesquisarProdutosResumidos(string textoDaBusca);

        Task<ProdutoResumido> ObterProdutoResumido(long idProduto);

        Task<IEnumerable<ProdutoResumido>> ObterProdutosResumidosComConfiguraçãoPreçoAtivos();

        Task TruncateTable();
    }
}

/*
 * Per-product price settings keyed by product code and an optional color code; upsert reports a
 * bool, inactivation uses the same key, and one overload fetches settings for a whole list of
 * product codes.
 */
using Eldavo.RalveNix.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IConfiguraçãoPreçoProdutosRepositório
    {
        Task<bool> InserirOuAtualizarConfiguraçãoPreçoProduto(ConfiguraçãoPreçoProduto configuraçãoPreçoProduto);

        Task<ConfiguraçãoPreçoProduto> ObterConfiguraçãoPreçoProduto(int códigoDoProduto, int? códigoDaCor);

        Task<IEnumerable<ConfiguraçãoPreçoProduto>> ObterConfiguraçõesPreçoProduto();

        Task InativarConfiguraçãoPreçoProduto(int códigoDoProduto, int? códigoDaCor);

        Task<IEnumerable<ConfiguraçãoPreçoProduto>> ObterConfiguraçãoPreçoProduto(List<int> códigoProdutos);
    }
}

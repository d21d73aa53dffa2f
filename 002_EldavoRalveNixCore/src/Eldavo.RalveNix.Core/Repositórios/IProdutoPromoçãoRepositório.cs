/*
 * Promotion store keyed by product code and optional color code; the upsert reports a bool.
 */
using Eldavo.RalveNix.Core.Models;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IProdutoPromoçãoRepositório
    {
        Task<bool> InserirOuAtualizarPromoção(ProdutoPromoção promoção);

        Task<ProdutoPromoção> ObterPromoção(int códigoDoProduto, int? códigoDaCor);
    }
}

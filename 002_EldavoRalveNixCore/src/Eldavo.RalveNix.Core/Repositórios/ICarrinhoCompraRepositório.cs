/*
 * Persists and reloads the purchase cart as a list of CarrinhoCompraItemViewModel items, both
 * asynchronously.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface ICarrinhoCompraRepositório
    {
        Task SalvarCarrinho(List<CarrinhoCompraItemViewModel> carrinhos);
        Task<List<CarrinhoCompraItemViewModel>> ObterCarrinho();
    }
}

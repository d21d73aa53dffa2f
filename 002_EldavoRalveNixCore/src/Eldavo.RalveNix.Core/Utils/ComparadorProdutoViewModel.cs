/*
 * Treats two ProdutoViewModel instances as equal when their IdProduto values match, so set and
 * distinct operations keep one entry per product id.
 */
using Eldavo.RalveNix.Core.ViewModels;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Utils
{
    public class ComparadorProdutoViewModel : IEqualityComparer<ProdutoViewModel>
    {
        public bool Equals(ProdutoViewModel primeiroProduto, ProdutoViewModel segundoProduto)
        {
            return primeiroProduto.IdProduto == segundoProduto.IdProduto;
        }

        public int GetHashCode(ProdutoViewModel obj)
        {
            return obj.IdProduto.GetHashCode();
        }
    }
}

/*
 * Synchronous cart storage: save one CarrinhoViewModel, load it back, and remove stored carts,
 * reporting success.
 */
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface ICarrinhoRepositório
    {
        void SalvarCarrinho(CarrinhoViewModel carrinho);
        CarrinhoViewModel ObterCarrinho();
        bool RemoverCarrinhos();
    }
}

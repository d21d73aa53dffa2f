/*
 * Shares one chosen image of a product, picked by index, built from the original bytes.
 */
using Eldavo.RalveNix.Core.ViewModels;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.RecursosAparelho
{
    public interface ICompartilhadorProduto
    {
        Task CompartilharImagemProduto(ProdutoViewModel produto, int imagemSelecionada, byte[] imagemOriginal);
    }
}

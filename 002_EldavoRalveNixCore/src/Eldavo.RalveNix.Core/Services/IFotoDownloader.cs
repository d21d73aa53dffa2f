/*
 * Product photo contract, implemented by FotoDownloader: save a photo to the gallery or return its
 * raw bytes.
 */
using Eldavo.RalveNix.Core.ViewModels;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Services
{
    public interface IFotoDownloader
    {
        Task<bool> BaixarFotoDoProduto(ProdutoViewModel produto, int imagemSelecionada);

        Task<byte[]> ObterImagemDoProduto(ProdutoViewModel produto, int imagemSelecionada);
    }
}

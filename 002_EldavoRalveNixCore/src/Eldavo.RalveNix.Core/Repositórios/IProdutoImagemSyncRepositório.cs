/*
 * Pending product-image sync entries: list and count them, persist an entry together with its
 * image bytes, and remove a pending entry.
 */
using Eldavo.RalveNix.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IProdutoImagemSyncRepositório
    {
        Task<IEnumerable<ProdutoImagemSincronização>> ObterImagensPendentes();
        Task<int> ObterTotalImagensPendentes();

        Task PersistirImagem(ProdutoImagemSincronização imagem, byte[] imagemBytes);

        Task RemoverPendentes(ProdutoImagemSincronização imagemPendente);
    }
}

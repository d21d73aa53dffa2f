/*
 * Product sync contract: run the sync, download the main images, and stop a running sync
 * synchronously.
 */
using Prism;
using Eldavo.RalveNix.Core.Services.Recorrentes;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Services.Sincronizacao
{
    public interface ISincronizadorDeProdutos
    {
        Task SincronizarProdutos();
        Task BaixarImagensPrincipais();

        void PararSincronização();
    }
}

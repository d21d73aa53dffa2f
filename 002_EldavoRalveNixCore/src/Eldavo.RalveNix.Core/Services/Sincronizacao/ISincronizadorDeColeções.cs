/*
 * Contract for syncing product collections.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Repositórios;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Services.Sincronizacao
{
    public interface ISincronizadorDeColeções
    {
        Task SincronizarColeções();
    }
}

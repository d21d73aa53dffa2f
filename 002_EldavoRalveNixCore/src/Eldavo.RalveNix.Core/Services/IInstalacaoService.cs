/*
 * Installation-number contract: fetch a new number, or return the stored one.
 */
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Services
{
    public interface IInstalacaoService
    {
        Task<int> GerarNumeroDeInstalacao();
        Task<int> BuscarNumerodeInstalacao();
    }
}

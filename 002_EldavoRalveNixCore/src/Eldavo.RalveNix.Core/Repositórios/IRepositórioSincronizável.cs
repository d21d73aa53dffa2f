/*
 * Contract for server-synced repositories: the highest row version for the logged-in user, records
 * pending sync, and merging incoming data.
 */
using Eldavo.RalveNix.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
#nullable enable

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IRepositórioSincronizável<T> where T : IEntidadeSincronizável
    {
        Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado();
        Task<IEnumerable<T>> ObterRegistrosComSincronizaçãoPendente();
        Task ConsolidarDadosSincronizáveis<T>(IEnumerable<T> dadosSincronizáveis);
    }
}

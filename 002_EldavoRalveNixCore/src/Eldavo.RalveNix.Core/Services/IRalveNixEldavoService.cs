/*
 * Generic sync contract for entities T implementing IEntidadeSincronizável: send local data and
 * get entities back, fetch the newest server data from an optional rowVersion string, or fetch one
 * entity.
 */
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Repositórios;
using System.Collections.Generic;
using System.Threading.Tasks;
#nullable enable

namespace Eldavo.RalveNix.Core.Services
{
    public interface IRalveNixEldavoService<T, W> where T : IEntidadeSincronizável
    {
        Task<IEnumerable<T>> EnviarDadosParaSincronização(IEnumerable<T> dadosParaSincronizar);

        Task<IEnumerable<T>> ObterDadosMaisRecentesDoServidor(string? rowVersion);

        Task<T> ObterDadosDeEntidadeDoServidor();
    }
}

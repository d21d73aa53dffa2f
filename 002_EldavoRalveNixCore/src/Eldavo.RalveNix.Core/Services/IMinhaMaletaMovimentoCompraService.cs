/*
 * For an origin id, returns the most recent records of the sync entity type T; the second type
 * parameter has no constraint.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Repositórios;
using System.Collections.Generic;
using System.Threading.Tasks;
#nullable enable

namespace Eldavo.RalveNix.Core.Services
{
    public interface IMinhaMaletaMovimentoCompraService<T, W> where T : IEntidadeSincronizável
    {
        Task<IEnumerable<T>> ObterDadosMaisRecentesPorIdOrigem(string idOrigem);
    }
}

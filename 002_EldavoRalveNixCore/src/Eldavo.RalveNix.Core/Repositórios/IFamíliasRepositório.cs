/*
 * Family store: bulk insert, listing as entities or as FamíliaDTO through ObterFamíliasComPreco,
 * lookup by id, and truncation.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IFamíliasRepositório
    {
        Task InserirFamílias(IEnumerable<Família> itens);

        Task<IEnumerable<Família>> ObterFamílias();

        Task<IEnumerable<FamíliaDTO>> ObterFamíliasComPreco();

        Task<Família> ObterFamília(int idFamília);

        Task TruncateTable();
    }
}

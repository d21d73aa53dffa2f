/*
 * Local store of groups: bulk insert, listing, lookup by group id or by family id, and emptying
 * the table.
 */
using Eldavo.RalveNix.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositorios
{
    public interface IGruposRepositório
    {
        Task InserirGrupos(IEnumerable<Grupo> itens);

        Task<IEnumerable<Grupo>> ObterGrupos();

        Task<Grupo> ObterGrupo(int idGrupo);

        Task<IEnumerable<Grupo>> ObterGrupoPorFamilia(int idFamilia);

        Task TruncateTable();
    }
}

/*
 * Store for CorLetraSanto items: bulk insert, listing them all, and lookup by integer id.
 */
using Eldavo.RalveNix.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface ICoresLetrasSantosRepositório
    {
        Task InserirCoresLetrasSantos(IEnumerable<CorLetraSanto> itens);

        Task<IEnumerable<CorLetraSanto>> ObterCoresLetrasSantos();

        Task<CorLetraSanto> ObterCorLetraSanto(int idCorLetraSanto);
    }
}

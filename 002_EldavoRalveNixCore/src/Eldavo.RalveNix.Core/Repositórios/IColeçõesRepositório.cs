/*
 * Collection store: bulk update, listing as entities or names only, lookup by id, and truncation.
 */
using Eldavo.RalveNix.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IColeçõesRepositório
    {
        Task AtualizarColeções(IEnumerable<Coleção> coleções);

        Task<IEnumerable<Coleção>> ObterColeções();

        Task<List<string>> ObterColeçõesNomes();

        Task<Coleção> ObterColeção(int idColeção);

        Task TruncateTable();
    }
}

/*
 * Stores Grupo rows in the local database reached through IEldavoDb and reads them back by key, by
 * CodigoFamilia or all at once. Each method asks IEldavoDb for its async connection on every call
 * rather than keeping one. InserirGrupos first loads the whole table through ObterGrupos, then
 * writes only the incoming groups whose CodigoGrupo is not stored yet, in one transaction.
 * TruncateTable empties the table.
 */
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositorios
{
    public class GruposRepositório : IGruposRepositório
    {
        private readonly IEldavoDb _eldavoDb;

        public GruposRepositório(IEldavoDb eldavoDb)
        {
            _eldavoDb = eldavoDb;
        }

        public async Task InserirGrupos(IEnumerable<Grupo> grupos)
        {
            var connection = _eldavoDb.ObterAsyncConnection();

            var gruposDoBanco = await ObterGrupos();

            // Goes on only when the table is empty or at least one incoming CodigoGrupo is missing
            // from it; for example, stored {1,2} and incoming {2,3} passes because 3 is new.
            if (!gruposDoBanco.Any() || grupos.Any(x => !gruposDoBanco.Any(y => y.CodigoGrupo == x.CodigoGrupo)))
            {
                // Encontrar novos grupos para inserir no banco
                var novosGrupos = grupos.Where(x => gruposDoBanco.All(y => y.CodigoGrupo != x.CodigoGrupo)).ToList();

                if (novosGrupos.Any())
                {
                    // Inserir na tabela
                    await connection.RunInTransactionAsync((conn) =>
                    {
                        // Only the filtered list is written, so groups whose code already exists
                        // keep their stored values and are not updated.
                        conn.InsertAll(novosGrupos, true);
                    });
                }

            }
        }

        public async Task<Grupo> ObterGrupo(int idGrupo)
        {
            var connection = _eldavoDb.ObterAsyncConnection();

            // Looks the row up by the Grupo primary key, which yields null when no row matches.
            var grupo = await connection.FindAsync<Grupo>(idGrupo);

            return grupo;
        }

        public async Task<IEnumerable<Grupo>> ObterGrupoPorFamilia(int idFamilia)
        {
            var connection = _eldavoDb.ObterAsyncConnection();

            var grupos = await connection.Table<Grupo>().Where(x => x.CodigoFamilia == idFamilia).ToListAsync();

            return grupos;
        }

        public async Task<IEnumerable<Grupo>> ObterGrupos()
        {
            var connection = _eldavoDb.ObterAsyncConnection();

            var grupos = await connection.Table<Grupo>().ToListAsync();

            return grupos;
        }

        public async Task TruncateTable()
        {
            var connection = _eldavoDb.ObterAsyncConnection();

            // Removes every Grupo row while the table itself stays in place.
            await connection.DeleteAllAsync<Grupo>();
        }
    }
}

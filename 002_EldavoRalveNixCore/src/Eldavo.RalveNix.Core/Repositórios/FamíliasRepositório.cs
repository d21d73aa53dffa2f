/*
 * Keeps the Família reference list in SQLite. It inserts only families whose Id is not stored yet,
 * reads them back, and can flag which families have an active price setting. It can also empty the
 * table.
 */
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class FamíliasRepositório : IFamíliasRepositório
    {
        private readonly IEldavoDb _eldavoDb;

        public FamíliasRepositório(IEldavoDb eldavoDb)
        {
            _eldavoDb = eldavoDb;
        }

        public async Task InserirFamílias(IEnumerable<Família> famílias)
        {
            SQLiteAsyncConnection connection = _eldavoDb.ObterAsyncConnection();
            var famíliasNoBanco = await ObterFamílias();

            // This guard only decides whether to compute the new list. Example: with Ids 1 and 2
            // stored and 2 and 3 incoming, 3 is absent, so the filter below keeps only 3.
            if (!famíliasNoBanco.Any() || famílias.Any(x => !famíliasNoBanco.Any(y => y.Id == x.Id)))
            {
                var novasFamílias = famílias
                   .Where(x => famíliasNoBanco.All(y => y.Id != x.Id))
                   .ToList();
                if (novasFamílias.Any())
                {
                    // Inserts the new families inside one transaction, so either all of them are
                    // written or none are.
                    await connection.RunInTransactionAsync(conn => { conn.InsertAll(novasFamílias, true); });
                }
            }
            
        }

        public async Task<IEnumerable<Família>> ObterFamílias()
        {
            var familias = await _eldavoDb.ObterAsyncConnection()
                .Table<Família>()
                .ToListAsync();

            return familias;
        }

        public async Task<IEnumerable<FamíliaDTO>> ObterFamíliasComPreco()
        {
            var connection = _eldavoDb.ObterAsyncConnection();
            var familias = await connection.Table<Família>().ToListAsync();
            // Starts one query per family for its active ConfiguraçãoPreço rows, all on the same
            // connection. Task.WhenAll keeps the results in the order of the families list.
            var tasks = familias.Select(async familia => new FamíliaDTO()
            {
                CódigoFamília = familia.Id,
                Descrição = familia.Descrição,
                TemConfigracaoDePreco = (await connection.Table<ConfiguraçãoPreço>().Where(c => c.CodigoFamilia == familia.Id
                && c.Ativo).ToListAsync()).Any()

            });

            var result = await Task.WhenAll(tasks);
            return result;
        }

        public async Task<Família> ObterFamília(int idFamília)
        {
            var família = await _eldavoDb.ObterAsyncConnection().FindAsync<Família>(idFamília);

            return família;
        }

        public async Task TruncateTable()
        {
            // Deletes every Família row and leaves the table in place; nothing else in this file
            // is cleared.
            await _eldavoDb.ObterAsyncConnection().DeleteAllAsync<Família>();
        }
    }
}

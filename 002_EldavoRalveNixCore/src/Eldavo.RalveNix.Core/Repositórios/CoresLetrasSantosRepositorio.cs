/*
 * Stores the CorLetraSanto reference list locally. Incoming rows are compared by Id with the rows
 * already stored, and only unseen Ids are inserted, in one transaction.
 */
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class CoresLetrasSantosRepositório : ICoresLetrasSantosRepositório
    {
        private readonly IEldavoDb _eldavoDb;

        public CoresLetrasSantosRepositório(IEldavoDb eldavoDb)
        {
            _eldavoDb = eldavoDb;
        }

        public async Task InserirCoresLetrasSantos(IEnumerable<CorLetraSanto> coresLetrasSantos)
        {
            SQLiteAsyncConnection connection = _eldavoDb.ObterAsyncConnection();
            var coresLetrasSantosNoBanco = await ObterCoresLetrasSantos();

            // The Id match runs in memory against the full stored list. An incoming Id that is
            // already stored is skipped without updating the stored row.
            var novasCoresLetrasSantos = coresLetrasSantos
                .Where(x => !coresLetrasSantosNoBanco.Any(y => y.Id == x.Id))
                .ToList();

            if (novasCoresLetrasSantos.Any())
            {
                // Only unseen Ids reach this call, and InsertAll runs inside the transaction. An
                // empty list skips the transaction entirely.
                await connection.RunInTransactionAsync(conn => { conn.InsertAll(novasCoresLetrasSantos, true); });
            }
        }

        public async Task<IEnumerable<CorLetraSanto>> ObterCoresLetrasSantos()
        {
            var coresLetrasSantos = await _eldavoDb.ObterAsyncConnection()
                .Table<CorLetraSanto>()
                .ToListAsync();

            return coresLetrasSantos;
        }

        public async Task<CorLetraSanto> ObterCorLetraSanto(int idCorLetraSanto)
        {
            // FindAsync looks the row up by primary key and gives null when no row has that Id.
            var corLetraSanto = await _eldavoDb.ObterAsyncConnection().FindAsync<CorLetraSanto>(idCorLetraSanto);

            return corLetraSanto;
        }
    }
}

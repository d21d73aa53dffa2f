/*
 * Base class for repositories of synchronisable entities. It holds the database and session
 * handles that subclasses use, bulk-writes incoming records, and reads the newest row version
 * through a query that the subclass supplies. Subclasses pass SQL ordered by RowVersion descending
 * and limited to one row, and get back that row's RowVersion.
 */
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public abstract class RepositórioSincronizável<T> where T : IEntidadeSincronizável, new()
    {
        protected readonly IUserSession _userSession;

        protected readonly IEldavoDb _eldavoDb;

        public RepositórioSincronizável(IEldavoDb eldavoDb, IUserSession userSession)
        {
            _eldavoDb = eldavoDb;
            _userSession = userSession;
        }

        /// <summary>
        /// Writes every item with InsertOrReplace in one transaction, so an item whose key already
        /// exists overwrites the stored row; an empty list commits nothing. The method declares its
        /// own T, separate from the class's.
        /// </summary>
        public virtual async Task ConsolidarDadosSincronizáveis<T>(IEnumerable<T> listaDados)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            await conn.RunInTransactionAsync(conn =>
            {
                foreach (var item in listaDados)
                {
                    conn.InsertOrReplace(item);
                }
            });
        }

        protected async Task<string> ObterMaiorRowVersionAtravesDaQuery(string queryPesquisa, params object[] parametros)
        {
            var registroComMaiorRowVersion = await _eldavoDb.ObterAsyncConnection().FindWithQueryAsync<T>(queryPesquisa, parametros);

            // No row, or an empty RowVersion, gives "0", so the result is never null or empty.
            return string.IsNullOrEmpty(registroComMaiorRowVersion?.RowVersion) ? "0" : registroComMaiorRowVersion.RowVersion;
        }
    }
}

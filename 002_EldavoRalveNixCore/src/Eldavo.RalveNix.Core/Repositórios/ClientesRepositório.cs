/*
 * Keeps the signed-in user's client records in the local SQLite database and supplies the queries
 * the inherited sync base class needs. Every write first stamps the record with the user id from
 * the session and refreshes its sync data, so later reads can filter by IdUsuario and find pending
 * rows. Reads go through Dapper.SqlBuilder templates whose where-clauses always include the user
 * id, and listings also require Ativo, except the lookup by id, which goes straight to the primary
 * key.
 */
using Dapper;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class ClientesRepositório : RepositórioSincronizável<Cliente>, IClientesRepositório, IRepositórioSincronizável<Cliente>
    {
        public ClientesRepositório(IEldavoDb eldavoDb, IUserSession userSession)
            : base(eldavoDb, userSession)
        {

        }

        public async Task InserirCliente(Cliente cliente)
        {
            // The user id is awaited before preparing, because PrepararClienteParaSalvarNoBanco
            // writes it onto the record.
            var idUsuário = await _userSession.ObterSub();
            PrepararClienteParaSalvarNoBanco(cliente, idUsuário);
            var connection = _eldavoDb.ObterAsyncConnection();

            await connection.InsertAsync(cliente);
        }

        public async Task InserirClientes(IEnumerable<Cliente> clientes)
        {
            // The user id is read once and applied to every client in the batch.
            var idUsuário = await _userSession.ObterSub();

            // The sequence is enumerated here and again by InsertAllAsync, so it must be a
            // materialized collection; a lazily generated sequence would yield new objects that
            // skipped this preparation.
            foreach (var cliente in clientes)
                PrepararClienteParaSalvarNoBanco(cliente, idUsuário);
            
            await _eldavoDb.ObterAsyncConnection().InsertAllAsync(clientes);
        }

        public async Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado()
        {
            var idUsuário = await _userSession.ObterSub();
            // Single quotes are doubled so the id can sit inside the quoted SQL literal below; for
            // example, ab'c becomes ab''c.
            var idUsuárioEscapado = idUsuário?.Replace("'", "''");

            var query = $@"SELECT * FROM Clientes
                                    WHERE IdUsuario = '{idUsuárioEscapado}'
                                    ORDER BY RowVersion DESC
                                    LIMIT(1) ";

            // The query returns at most the one row of this user with the highest RowVersion, and
            // the inherited helper turns it into the returned string.
            var maiorRowVersion = await ObterMaiorRowVersionAtravesDaQuery(query);
            return maiorRowVersion;
        }

        public async Task<IEnumerable<Cliente>> ObterRegistrosComSincronizaçãoPendente()
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();

            var builder = new Dapper.SqlBuilder();
            // SqlBuilder replaces the where marker with WHERE and the added conditions joined by
            // AND.
            var template = builder.AddTemplate("SELECT * FROM Clientes /**where**/");
            builder.Where("SincronizacaoPendente = ?", true);
            builder.Where("IdUsuario = ?", idUsuário);

            var result = await conn.QueryAsync<Cliente>(template.RawSql, template.ToSqliteNetParameters());
            return result;
        }

        public async Task<IEnumerable<Cliente>> PesquisarClientes(string textoDaPesquisa)
        {
            var idUsuário = await _userSession.ObterSub();
            // A null search text throws here; for example, "  Ana " becomes "ana" and then the
            // pattern "%ana%", which also matches Mariana.
            textoDaPesquisa = textoDaPesquisa.Trim().ToLowerInvariant();

            var connection = _eldavoDb.ObterAsyncConnection();

            var builder = new Dapper.SqlBuilder();
            // The trailing COLLATE NOCASE attaches to the ORDER BY Nome term, so names sort
            // case-insensitively; this template only works while an OrderBy call is present.
            var template = builder.AddTemplate("SELECT * FROM Clientes /**where**/ /**orderby**/ COLLATE NOCASE");
            builder.Where("IdUsuario = ?", idUsuário);
            builder.Where("Ativo = ?", true);
            builder.Where("Nome LIKE(?)", $"%{textoDaPesquisa}%");
            builder.OrderBy("Nome");

            var result = await connection.QueryAsync<Cliente>(template.RawSql, template.ToSqliteNetParameters());
            return result;
        }

        public async Task<IEnumerable<Cliente>> ObterTodosClientesDoUsuárioLogado()
        {
            var idUsuário = await _userSession.ObterSub();
            var connection = _eldavoDb.ObterAsyncConnection();

            var builder = new Dapper.SqlBuilder();
            var template = builder.AddTemplate("SELECT * FROM Clientes /**where**/ /**orderby**/ COLLATE NOCASE");
            builder.Where("IdUsuario = ?", idUsuário);
            builder.Where("Ativo = ?", true);
            builder.OrderBy("Nome");

            var result = await connection.QueryAsync<Cliente>(template.RawSql, template.ToSqliteNetParameters());
            return result;
        }

        public async Task<Cliente> ObterCliente(System.Guid idCliente)
        {
            // Looks up by primary key alone, without the user filter, and yields null when no row
            // has that id.
            var cliente = await _eldavoDb.ObterAsyncConnection().FindAsync<Cliente>(idCliente);
            return cliente;
        }

        public async Task AtualizarCliente(Cliente cliente)
        {
            // Only the sync data is refreshed; Id and IdUsuário must already be set on the record
            // being updated.
            cliente.AtualizarDadosDeSincronização();
            await _eldavoDb.ObterAsyncConnection().UpdateAsync(cliente);
        }

        /// <summary>
        /// Shared by both insert paths, so single and batch inserts prepare records the same way:
        /// fill the id, assign the owner, refresh sync data.
        /// </summary>
        private void PrepararClienteParaSalvarNoBanco(Cliente cliente, string idUsuário)
        {
            cliente.TentarPreencherId();
            cliente.IdUsuário = idUsuário;
            cliente.AtualizarDadosDeSincronização();
        }
    }
}

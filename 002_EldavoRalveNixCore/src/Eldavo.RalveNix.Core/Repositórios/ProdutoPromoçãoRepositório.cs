/*
 * Keeps the logged-in user's product promotions in the local SQLite database and flags changes for
 * synchronisation. Every read is scoped to the current user's sub. Saves, promotion reads and the
 * list of promotions catch exceptions, log them and return false or null. The two sync queries
 * below them have no try/catch. A save marks the record as pending and stamps it in UTC. It then
 * updates the user's existing active promotion for the same product and colour, or inserts a new
 * one. Raw SQL queries, one built with Dapper's SqlBuilder, return the highest RowVersion and the
 * pending records.
 */
using Dapper;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class ProdutoPromoçãoRepositório : RepositórioSincronizável<ProdutoPromoção>, IProdutoPromoçãoRepositório, IRepositórioSincronizável<ProdutoPromoção>
    {
        public ProdutoPromoçãoRepositório(IEldavoDb eldavoDb, IUserSession userSession, EldavoAppCenterLogger logger)
                                        : base(eldavoDb, userSession)
        {
            // Errors are reported through this logger, while the database and session come from
            // the base class.
            _logger = logger;
        }

        private readonly EldavoAppCenterLogger _logger;

        public async Task<bool> InserirOuAtualizarPromoção(ProdutoPromoção promoção)
        {
            try
            {
                var connection = _eldavoDb.ObterAsyncConnection();

                // These fields are overwritten on every save, whatever the caller set, so each
                // save is owned by the current user and queued for sync.
                promoção.IdUsuário = await _userSession.ObterSub();
                promoção.SincronizaçãoPendente = true;
                promoção.DataÚltimaAtualização = DateTimeOffset.UtcNow;

                // ObterPromoção also returns null on error, so a failed lookup leads to an insert.
                // Only active promotions match, so an inactive one for the same product and colour
                // also leads to a new insert.
                var promoçãoAtual = await ObterPromoção(promoção.CódigoProduto, promoção.CódigoCor);

                if(promoçãoAtual == null)
                {
                    promoção.TentarPreencherId();
                    await connection.InsertAsync(promoção);
                }
                else
                {
                    // The incoming object takes over the stored Id and RowVersion before
                    // UpdateAsync, so it replaces the record that was found instead of keeping its
                    // own values.
                    promoção.Id = promoçãoAtual.Id;
                    promoção.RowVersion = promoçãoAtual.RowVersion;
                    await connection.UpdateAsync(promoção);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
                return false;
            }
        }

        public async Task<ProdutoPromoção> ObterPromoção(int códigoDoProduto, int? códigoDaCor)
        {
            try
            {
                var idUsuário = await _userSession.ObterSub();
                // A product with several matching active rows yields just the first one returned.
                return await _eldavoDb.ObterAsyncConnection().Table<ProdutoPromoção>()
                                                               .Where(x => x.CódigoProduto == códigoDoProduto
                                                                        && x.CódigoCor == códigoDaCor
                                                                        && x.Ativo
                                                                        && x.IdUsuário == idUsuário)
                                                               .FirstOrDefaultAsync();
            }
            catch(Exception ex)
            {
                _logger.Report(ex);
                return null;
            }
        }

        public async Task<IEnumerable<ProdutoPromoção>> ObterPromoções()
        {
            try
            {
                var idUsuário = await _userSession.ObterSub();
                return await _eldavoDb.ObterAsyncConnection().Table<ProdutoPromoção>()
                                                               .Where(x => x.Ativo
                                                                        && x.IdUsuário == idUsuário)
                                                               .ToListAsync();
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
                return null;
            }
        }

        public async Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado()
        {
            var idUsuário = await _userSession.ObterSub();
            // Single quotes are doubled so the user id fits inside the SQL string literal below. A
            // null id concatenates as an empty string, giving IdUsuario = ''.
            var idUsuárioEscapado = idUsuário?.Replace("'", "''");

            // Table and column names in the raw SQL use unaccented spellings, unlike the C#
            // property names. Ordering by RowVersion descending with LIMIT 1 returns at most the
            // newest row.
            var query = @"SELECT pp.* FROM ProdutoPromocao pp
                                   WHERE IdUsuario = '" + idUsuárioEscapado + "'" + Environment.NewLine +
                                  @"ORDER BY pp.RowVersion DESC
                                   LIMIT (1)";

            return await ObterMaiorRowVersionAtravesDaQuery(query);
        }

        public async Task<IEnumerable<ProdutoPromoção>> ObterRegistrosComSincronizaçãoPendente()
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var idUsuário = await _userSession.ObterSub();

            var builder = new SqlBuilder();

            // SqlBuilder replaces the where placeholder with the added conditions joined by AND,
            // or with nothing if none were added.
            var template = builder.AddTemplate(@"SELECT pp.* FROM ProdutoPromocao pp
                                                    /**where**/");

            // The ? markers are positional SQLite parameters, filled in the same order as these
            // Where calls.
            builder.Where("pp.SincronizacaoPendente = ?", true);
            builder.Where("pp.IdUsuario = ?", idUsuário);

            var registros = await conn.QueryAsync<ProdutoPromoção>(template.RawSql, template.ToSqliteNetParameters());

            return registros;
        }
    }
}

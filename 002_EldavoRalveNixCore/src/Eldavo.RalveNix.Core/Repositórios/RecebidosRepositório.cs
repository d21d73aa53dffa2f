/*
 * Reads and updates VendaRecebido rows in the local SQLite store for the user returned by the
 * session. Queries are built with Dapper's SqlBuilder and run on the sqlite-net async connection.
 * The public list queries start from a shared template that limits rows to the user's sales and to
 * active receipts, and callers add their own Where clauses to it. The rows found are then filled
 * in place by a batch step that loads their sales, every installment of those sales and each
 * installment's active receivable. For sync, the class reports the highest RowVersion, lists rows
 * marked pending and writes updated rows back.
 */
using Dapper;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    /// <summary>
    /// The _eldavoDb and _userSession fields and ObterMaiorRowVersionAtravesDaQuery are not
    /// declared here, so they come from the base class.
    /// </summary>
    public class RecebidosRepositório : RepositórioSincronizável<VendaRecebido>, IRecebidosRepositório, IRepositórioSincronizável<VendaRecebido>
    {
        public RecebidosRepositório(IEldavoDb eldavoDb, IUserSession userSession) : base(eldavoDb, userSession)
        {
        }

        public async Task<IEnumerable<VendaRecebido>> ObterRecebidosComPagamentoTotalNoPeríodo(DateTime inícioPeríodo, DateTime fimPeríodo)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var (recebidoSqlBuilder, sqlRecebidoTemplate) = await GerarQueryTemplateDeRecebidos();

            // Both bounds drop the time of day and are compared as yyyy-MM-dd text against the
            // date made from the tick column, so whole days are included: a payment late on the
            // fimPeríodo day still matches.
            recebidoSqlBuilder.Where($"{SqliteHelpers.TicksParaDate("vr.DataRecebido")} >= ?", inícioPeríodo.Date.ToString("yyyy-MM-dd"));
            recebidoSqlBuilder.Where($"{SqliteHelpers.TicksParaDate("vr.DataRecebido")} <= ?", fimPeríodo.Date.ToString("yyyy-MM-dd"));

            // RawSql is read after the Where calls, so the template includes the date clauses
            // added above.
            var recebidosConsulta = await conn.QueryAsync<VendaRecebido>(sqlRecebidoTemplate.RawSql, sqlRecebidoTemplate.ToSqliteNetParameters());

            var recebidos = recebidosConsulta.ToList();
            if (recebidos.Any())
            {
                // The batch load must run before the filter below, because EstáPaga is read from
                // the loaded Parcela. It is skipped on an empty list because the loader builds an
                // IN list from the ids.
                await CarregarVendasEParcelasDosRecebidos(recebidos);
            }

            // Receipts with no linked installment are kept, and so are those whose installment
            // reports it is paid. This filter runs in memory after the SQL query, so unpaid rows
            // are read and then dropped.
            recebidos = recebidos.Where(x => x.Parcela == null || x.Parcela.EstáPaga).ToList();

            return recebidos;
        }

        public async Task<IEnumerable<VendaRecebido>> ObterRecebidos(VendaParcela vendaParcela = null, string nomeCliente = null)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var (recebidoSqlBuilder, sqlRecebidoTemplate) = await GerarQueryTemplateDeRecebidos(vendaParcela);

            if (!string.IsNullOrEmpty(nomeCliente))
            {
                // The name is trimmed, lowercased and wrapped in %, so it matches anywhere in
                // v.NomeCliente: " abc " becomes "%abc%".
                nomeCliente = nomeCliente.Trim().ToLowerInvariant();
                recebidoSqlBuilder.Where("v.NomeCliente LIKE(?)", "%" + nomeCliente + "%");
            }

            var recebidosConsulta = await conn.QueryAsync<VendaRecebido>(sqlRecebidoTemplate.RawSql, sqlRecebidoTemplate.ToSqliteNetParameters());

            var recebidos = recebidosConsulta.ToList();
            if(recebidos.Any())
            {
                await CarregarVendasEParcelasDosRecebidos(recebidos);
            }

            return recebidos;
        }

        public async Task<VendaRecebido> ObterRecebido(Guid idRecebido)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            // This is a primary-key lookup, so unlike the list queries it does not filter by user
            // or by Ativo. It returns null when the key is not found, and then nothing is loaded.
            var recebido = await conn.FindAsync<VendaRecebido>(idRecebido);

            if(recebido != null)
            {
                // The single receipt is wrapped in a list so it can use the same batch loader.
                await CarregarVendasEParcelasDosRecebidos(new List<VendaRecebido>() { recebido });
            }

            return recebido;
        }

        public async Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado()
        {
            var usuárioId = await _userSession.ObterSub();

            // The join goes through the installment, so a receipt without a matching VendaParcelas
            // row never counts toward the highest version. The user id is written into the SQL
            // with single quotes doubled, so it stays inside the literal.
            string sql = @"SELECT vr.* FROM VendaRecebidos vr
                                   INNER JOIN VendaParcelas vp ON vr.IdParcela = vp.Id
                                   INNER JOIN Vendas v ON v.Id = vp.IdVenda
                                   WHERE v.IdUsuario = '"+ usuárioId?.Replace("'", "''") + @"'
                                   ORDER BY vr.RowVersion DESC
                                   LIMIT(1) ";

            var maiorRowVersion = await ObterMaiorRowVersionAtravesDaQuery(sql);

            return maiorRowVersion;
        }

        public async Task<IEnumerable<VendaRecebido>> ObterRegistrosComSincronizaçãoPendente()
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var usuárioId = await _userSession.ObterSub();

            var sqlBuilder = new SqlBuilder();

            // This joins directly on IdVenda and has no Ativo filter, so inactive receipts that
            // are pending are returned as well. Parcela and Venda are not loaded here.
            var template = sqlBuilder.AddTemplate($@"SELECT vr.* FROM VendaRecebidos vr
                                                    INNER JOIN Vendas v ON v.Id = vr.IdVenda
                                                    /**where**/");

            sqlBuilder.Where($"vr.SincronizacaoPendente = ?", true);
            sqlBuilder.Where($"v.IdUsuario = ?", usuárioId);

            var recebidos = await conn.QueryAsync<VendaRecebido>(template.RawSql, template.ToSqliteNetParameters());

            return recebidos;
        }

        public async Task AtualizarRecebidos(IEnumerable<VendaRecebido> recebidos)
        {
            foreach (var item in recebidos)
            {
                // Each item's sync data is updated before the write. UpdateAllAsync with true then
                // writes all rows in one transaction.
                item.AtualizarDadosDaSincronização();
            }

            await _eldavoDb.ObterAsyncConnection().UpdateAllAsync(recebidos, true);
        }

        /// <summary>
        /// The caller passes only non-empty lists. Ids are quoted and written into the SQL, and the
        /// query has no ? parameters, so only RawSql is passed.
        /// </summary>
        private async Task<IList<VendaParcela>> CarregarParcelasDasVendas(IList<Venda> vendas)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var sqlBuilder = new SqlBuilder();
            var parcelasTemplate = sqlBuilder.AddTemplate(@"SELECT vp.* FROM VendaParcelas vp
                                                            /**where**/");

            var idsVendas = string.Join(",", vendas.Select(x => $"'{x.Id}'"));
            sqlBuilder.Where($"vp.IdVenda IN ({idsVendas})");

            var parcelas = await conn.QueryAsync<VendaParcela>(parcelasTemplate.RawSql);

            return parcelas;
        }

        private async Task<IList<VendaRecebível>> CarregarRecebíveisDasParcelas(IList<VendaParcela> parcelas)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var sqlBuilder = new SqlBuilder();
            var recebívelTemplate = sqlBuilder.AddTemplate(@"SELECT vr.* FROM VendaRecebiveis vr
                                                            /**where**/");

            // The ids are written into the SQL, but Ativo is a ? parameter, so the template's
            // parameters must be passed with the query.
            var idsParcelas = string.Join(",", parcelas.Select(x => $"'{x.Id}'"));
            sqlBuilder.Where($"vr.IdParcela IN ({idsParcelas})");
            sqlBuilder.Where($"vr.Ativo = ?", true);

            var recebíveis = await conn.QueryAsync<VendaRecebível>(recebívelTemplate.RawSql, recebívelTemplate.ToSqliteNetParameters());

            return recebíveis;
        }

        /// <summary>
        /// Fills Parcela and Venda on the given objects in place. The callers return the same list,
        /// so they rely on this.
        /// </summary>
        private async Task CarregarVendasEParcelasDosRecebidos(IList<VendaRecebido> recebidos)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var sqlBuilder = new SqlBuilder();
            // The inner query groups by v.Id, so a sale linked to several receipts comes back
            // once. For example, two receipts of one sale give one Venda, and both later point to
            // that same object.
            var vendasTemplate = sqlBuilder.AddTemplate(@"SELECT * FROM Vendas v
                                                            WHERE Id IN (SELECT v.Id FROM Vendas v
                                                            INNER JOIN VendaRecebidos vr on v.Id = vr.IdVenda
                                                            /**where**/
                                                            GROUP BY v.Id)");

            var idsRecebidos = string.Join(",", recebidos.Select(x => $"'{x.Id}'"));
            sqlBuilder.Where($"vr.Id IN ({idsRecebidos})");

            var vendas = await conn.QueryAsync<Venda>(vendasTemplate.RawSql);

            if (vendas.Any())
            {
                // This loads every installment of the sales found, not only the ones the receipts
                // refer to.
                var parcelas = await CarregarParcelasDasVendas(vendas);

                if (parcelas.Any())
                {
                    foreach (var venda in vendas)
                    {
                        var parcelasVenda = parcelas.Where(x => x.IdVenda == venda.Id).ToList();

                        if (parcelasVenda.Any())
                        {
                            // Only sales that have at least one installment are updated.
                            venda.AtualizarParcelas(parcelasVenda);
                        }
                    }

                    var recebíveis = await CarregarRecebíveisDasParcelas(parcelas);

                    foreach (var parcela in parcelas)
                    {
                        parcela.Venda = vendas.FirstOrDefault(x => x.Id == parcela.IdVenda);
                        // If several active receivables share an installment, the first one
                        // returned is used. If there are none, Recebível is null.
                        parcela.Recebível = recebíveis.FirstOrDefault(x => x.IdParcela == parcela.Id);
                    }
                }

                foreach (var recebido in recebidos)
                {
                    // If no installments were found, parcelas is empty and every receipt's Parcela
                    // is set to null. Venda is still matched by IdVenda.
                    recebido.Parcela = parcelas.FirstOrDefault(x => x.Id == recebido.IdParcela);
                    recebido.Venda = vendas.FirstOrDefault(x => x.Id == recebido.IdVenda);
                }
            }
        }

        /// <summary>
        /// The builder is returned with the template so callers can add Where clauses before they
        /// read RawSql.
        /// </summary>
        private async Task<(SqlBuilder sqlBuilder, SqlBuilder.Template sqlTemplate)> GerarQueryTemplateDeRecebidos(VendaParcela vendaParcela = null)
        {
            var usuárioId = await _userSession.ObterSub();

            var sqlBuilder = new SqlBuilder();

            // The join compares ids with COLLATE NOCASE, so ids that differ only in letter case
            // still match.
            var recebidoTemplate = sqlBuilder.AddTemplate($@"SELECT vr.* FROM VendaRecebidos vr
                                                    INNER JOIN Vendas v on vr.IdVenda = v.Id COLLATE NOCASE
                                                    /**where**/ /**orderby**/");

            sqlBuilder.Where($"v.IdUsuario = ?", usuárioId);
            sqlBuilder.Where($"vr.Ativo = ?", true);

            if (vendaParcela != null)
            {
                sqlBuilder.Where($"vr.IdParcela = ?", vendaParcela.Id);
            }

            // Results are ordered by DataInclusao, newest first.
            sqlBuilder.OrderBy("vr.DataInclusao DESC");

            return (sqlBuilder, recebidoTemplate);
        }
    }
}

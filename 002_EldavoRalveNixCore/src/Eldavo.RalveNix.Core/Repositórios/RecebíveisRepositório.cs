/*
 * Reads and updates sale receivables (VendaRecebiveis rows) for the signed-in user, and records or
 * reverses payments against them. Most queries join receivable to parcel to sale, so only rows
 * whose sale IdUsuario matches the session subject are returned. GerarQueryTemplateDeRecebíveis
 * supplies that shared base, and callers add more WHERE clauses to the returned builder before
 * reading RawSql. RegistrarRecebido and InativarRecebido are a pair: each moves a receivable's
 * open value and active flag in the opposite direction to the other, inside a transaction. The
 * row-version and pending-sync queries apply the same user filter.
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
    public class RecebíveisRepositório : RepositórioSincronizável<VendaRecebível>, IRecebíveisRepositório, IRepositórioSincronizável<VendaRecebível>
    {
        public RecebíveisRepositório(IEldavoDb eldavoDb, IUserSession userSession) : base(eldavoDb, userSession)
        {
        }

        /// <summary>
        /// Returns the builder together with its template so callers can keep adding Where clauses.
        /// Dapper's template rebuilds RawSql from the builder's clauses when it is read, so filters
        /// added later in ObterRecebíveis and ObterRecebíveisAtivosFuturos still reach the query. A
        /// null ativos returns active and inactive receivables alike; true or false adds an
        /// equality filter.
        /// </summary>
        private (SqlBuilder sqlBuilder, SqlBuilder.Template queryTemplate) GerarQueryTemplateDeRecebíveis(string idUsuário, bool? ativos = null)
        {
            var sqlBuilder = new SqlBuilder();
            var queryTemplate = sqlBuilder.AddTemplate(@"SELECT vr.* FROM VendaRecebiveis vr
                                                    INNER JOIN VendaParcelas vp on vp.Id = vr.IdParcela
                                                    INNER JOIN Vendas v on vp.IdVenda = v.Id
                                                    /**where**/");

            // Limits every query built here to sales owned by the given user id; SqlBuilder joins
            // all Where clauses with AND.
            sqlBuilder.Where("v.IdUsuario = ?", idUsuário);

            if (ativos.HasValue)
            {
                sqlBuilder.Where("vr.Ativo = ?", ativos);
            }

            return (sqlBuilder, queryTemplate);
        }

        public async Task<IEnumerable<VendaRecebível>> ObterRecebíveis(bool? ativos = null, DateTime? inicioPeríodo = null, DateTime? fimPeríodo = null)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var idUsuário = await _userSession.ObterSub();

            var (sqlBuilder, queryTemplate) = GerarQueryTemplateDeRecebíveis(idUsuário, ativos);

            // The date range applies only when both ends are given; with only one end no date
            // filter is added. Each bound is reduced to its day as yyyy-MM-dd text and compared
            // with the stored ticks after conversion by SqliteHelpers.TicksParaDate, so the time
            // of day in the arguments is ignored.
            if (inicioPeríodo.HasValue && fimPeríodo.HasValue)
            {
                sqlBuilder.Where($"{SqliteHelpers.TicksParaDate("vr.DataRecebimento")} >= ?", inicioPeríodo?.Date.ToString("yyyy-MM-dd"));
                sqlBuilder.Where($"{SqliteHelpers.TicksParaDate("vr.DataRecebimento")} <= ?", fimPeríodo?.Date.ToString("yyyy-MM-dd"));
            }

            // ToSqliteNetParameters supplies the values collected by the Where calls for the
            // positional ? placeholders.
            var listaRecebíveis = await conn.QueryAsync<VendaRecebível>(queryTemplate.RawSql, queryTemplate.ToSqliteNetParameters());

            if (listaRecebíveis.Any())
            {
                // Each receivable gets its parcel through a separate lookup by IdParcela, so the
                // number of queries grows with the result count. A parcel that is not found leaves
                // Parcela null.
                foreach (var recebível in listaRecebíveis)
                {
                    recebível.Parcela = await ObterParcelaRecebível(recebível.IdParcela);
                }
            }

            return listaRecebíveis;
        }

        /// <summary>
        /// Looks the receivable up by primary key, without the user filter the list queries use.
        /// Returns null when there is no such row, and in that case skips loading the parcel and
        /// payments.
        /// </summary>
        public async Task<VendaRecebível> ObterRecebível(Guid idRecebível)
        {
            var recebível = await _eldavoDb.ObterAsyncConnection().FindAsync<VendaRecebível>(idRecebível);

            if (recebível != null)
            {
                recebível.Parcela = await ObterParcelaRecebível(recebível.IdParcela);
                // Payments are fetched by the parcel id, not the receivable id, so every active
                // VendaRecebido of that parcel is attached.
                recebível.Recebidos = await ObterRecebidosAtivosDoRecebível(recebível.IdParcela);
            }

            return recebível;
        }

        /// <summary>
        /// Refreshes the entity's sync bookkeeping before it is written back by primary key.
        /// </summary>
        public async Task AtualizarRecebível(VendaRecebível vendaRecebível)
        {
            vendaRecebível.AtualizarDadosDeSincronização();

            await _eldavoDb.ObterAsyncConnection().UpdateAsync(vendaRecebível);
        }

        /// <summary>
        /// Records a payment and settles the receivable in one transaction. The payment is prepared
        /// before the transaction starts: its id is filled when possible, it is marked active and
        /// it is stamped with the UTC inclusion time.
        /// </summary>
        public async Task RegistrarRecebido(VendaRecebível vendaRecebível, VendaRecebido vendaRecebido, bool forçarBaixaTotal)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            vendaRecebido.TentarPreencherId();

            vendaRecebido.Ativo = true;

            vendaRecebido.DataInclusão = DateTimeOffset.UtcNow;

            vendaRecebido.AtualizarDadosDaSincronização();

            await conn.RunInTransactionAsync(conn =>
            {
                conn.Insert(vendaRecebido);

                // A full or forced settlement deactivates the receivable and leaves ValorRecebível
                // untouched; a partial payment lowers the open value instead. Example: with 100
                // open, a payment of 30 leaves 70 and the receivable stays active. A payment of
                // 120, or any payment with forçarBaixaTotal, makes it inactive with 100 kept.
                // These changes are made to the objects in memory, and a rollback undoes only the
                // database writes.
                if ((vendaRecebido.ValorRecebido >= vendaRecebível.ValorRecebível) || forçarBaixaTotal)
                {
                    vendaRecebível.Ativo = false;
                }
                else
                {
                    vendaRecebível.ValorRecebível -= vendaRecebido.ValorRecebido;
                }

                vendaRecebível.AtualizarDadosDeSincronização();

                conn.Update(vendaRecebível);
            });
        }

        /// <summary>
        /// Reverses RegistrarRecebido. An active receivable was only partly paid, so the payment
        /// amount is added back (70 + 30 = 100). An inactive one was fully settled with its value
        /// kept, so it is only reactivated. The payment row stays in the table but is marked
        /// inactive, and both updates share one transaction.
        /// </summary>
        public async Task InativarRecebido(VendaRecebível vendaRecebível, VendaRecebido vendaRecebido)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            await conn.RunInTransactionAsync(conn =>
            {
                if (vendaRecebível.Ativo)
                {
                    vendaRecebível.ValorRecebível += vendaRecebido.ValorRecebido;
                }
                else
                {
                    vendaRecebível.Ativo = true;
                }

                vendaRecebido.Ativo = false;

                vendaRecebido.AtualizarDadosDaSincronização();

                conn.Update(vendaRecebido);

                vendaRecebível.AtualizarDadosDeSincronização();

                conn.Update(vendaRecebível);
            });
        }

        /// <summary>
        /// Returns the RowVersion of the user's receivable that sorts first in descending order.
        /// When the user has no receivables, the base helper returns "0".
        /// </summary>
        public async Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado()
        {
            var idUsuário = await _userSession.ObterSub();

            var queryPesquisa = @"SELECT vr.* FROM VendaRecebiveis vr
                                   INNER JOIN VendaParcelas vp ON vp.Id = vr.IdParcela
                                   INNER JOIN Vendas v ON v.Id = vp.IdVenda
                                   WHERE v.IdUsuario = ?
                                   ORDER BY vr.RowVersion DESC
                                   LIMIT (1)";

            var rowVersion = await ObterMaiorRowVersionAtravesDaQuery(queryPesquisa, idUsuário);

            return rowVersion;
        }

        public async Task<IEnumerable<VendaRecebível>> ObterRegistrosComSincronizaçãoPendente()
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var idUsuário = await _userSession.ObterSub();

            var sqlBuilder = new SqlBuilder();

            var queryTemplate = sqlBuilder.AddTemplate(@"SELECT vr.* FROM VendaRecebiveis vr
                                                    INNER JOIN VendaParcelas vp ON vp.Id = vr.IdParcela
                                                    INNER JOIN Vendas v ON v.Id = vp.IdVenda
                                                    /**where**/");

            // Lists receivables flagged SincronizacaoPendente, limited through parcel and sale to
            // the current user's sales.
            sqlBuilder.Where("vr.SincronizacaoPendente = ?", true);

            sqlBuilder.Where("v.IdUsuario = ?", idUsuário);

            var vendaProdutosPendentes = await conn.QueryAsync<VendaRecebível>(queryTemplate.RawSql, queryTemplate.ToSqliteNetParameters());

            return vendaProdutosPendentes;
        }

        /// <summary>
        /// Returns active receivables of the current user whose DataRecebimento is later than the
        /// current UTC time. Unlike ObterRecebíveis, it compares the raw column directly with a
        /// DateTimeOffset parameter and does not load parcels.
        /// </summary>
        public async Task<IEnumerable<VendaRecebível>> ObterRecebíveisAtivosFuturos()
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var idUsuário = await _userSession.ObterSub();

            var (sqlBuilder, queryTemplate) = GerarQueryTemplateDeRecebíveis(idUsuário, ativos: true);

            sqlBuilder.Where("vr.DataRecebimento > ?", DateTimeOffset.UtcNow);

            var recebíveis = await conn.QueryAsync<VendaRecebível>(queryTemplate.RawSql, queryTemplate.ToSqliteNetParameters());

            return recebíveis;
        }

        /// <summary>
        /// Returns true when at least one receivable whose parcel joins to the given sale id uses a
        /// payment form other than credit payment link or boleto. The sale id is bound in the
        /// second join's condition. The two &lt;&gt; filters combine with AND, so both forms are
        /// excluded.
        /// </summary>
        public async Task<bool> VendaLinkDePagamentoTemRecebívelComOutraFormaDePagamento(Guid idVenda)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var sqlBuilder = new SqlBuilder();

            var queryTemplate = sqlBuilder.AddTemplate(@"SELECT vr.* FROM VendaRecebiveis vr /**innerjoin**/ /**where**/");

            sqlBuilder.InnerJoin("VendaParcelas vp on vp.Id = vr.IdParcela");

            sqlBuilder.InnerJoin("Vendas v on vp.IdVenda = ?", idVenda);

            sqlBuilder.Where("vr.FormaDePagamento <> ?", (int)Models.Enums.FormaDePagamentoEnum.LinkDePagamentoCrédito);

            sqlBuilder.Where("vr.FormaDePagamento <> ?", (int)Models.Enums.FormaDePagamentoEnum.Boleto);

            var recebíveis = await conn.QueryAsync<VendaRecebível>(queryTemplate.RawSql, queryTemplate.ToSqliteNetParameters());

            return recebíveis.Any();
        }

        /// <summary>
        /// A plain primary-key lookup that returns null when the parcel id has no row.
        /// </summary>
        private async Task<VendaParcela> ObterParcelaRecebível(Guid idParcela)
        {
            var parcela = await _eldavoDb.ObterAsyncConnection().FindAsync<VendaParcela>(idParcela);

            return parcela;

        }

        /// <summary>
        /// Returns the active payments recorded against a parcel; payments made inactive by
        /// InativarRecebido are left out.
        /// </summary>
        private async Task<IEnumerable<VendaRecebido>> ObterRecebidosAtivosDoRecebível(Guid idParcela)
        {
            var sqlBuilderVendaRecebíveis = new SqlBuilder();

            var queryTemplateVendaRecebíveis = sqlBuilderVendaRecebíveis.AddTemplate(@"SELECT * FROM VendaRecebidos
                                                    /**where**/");

            sqlBuilderVendaRecebíveis.Where("IdParcela = ?", idParcela);

            sqlBuilderVendaRecebíveis.Where("Ativo = ?", true);

            var recebidos = await _eldavoDb.ObterAsyncConnection().QueryAsync<VendaRecebido>(queryTemplateVendaRecebíveis.RawSql, queryTemplateVendaRecebíveis.ToSqliteNetParameters());

            return recebidos;
        }
    }
}

/*
 * Stores sales in the local SQLite database and reads them back, together with their products,
 * installments, receivables and received payments. Each write marks the affected rows as pending
 * synchronization and stamps them with the current UTC time, so the synchronizable base class can
 * later push them and merge server data through ConsolidarDadosSincronizáveis. Inserting a sale
 * runs in one transaction: the sale, its products, and then either a single received payment or
 * one receivable per installment, chosen by the payment condition. Loading methods first fetch the
 * sale rows, then call CarregarParcelasEProdutos per sale to attach children one query at a time.
 * Most reads are limited to the logged-in user through _userSession.ObterSub.
 */
using AutoMapper;
using Dapper;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Repositórios
{
    /// <summary>
    /// Repository for Venda that adds payment generation, per-user queries and a sale counter kept
    /// in preferences on top of the synchronizable base repository.
    /// </summary>
    public class VendasRepositório : RepositórioSincronizável<Venda>, IVendasRepositório, IRepositórioSincronizável<Venda>
    {
        /// <summary>
        /// Converts each installment into the VendaRecebível row created for it in GerarRecebíveis.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Holds the per-user sale counter read and written by ObterNumeroDeVenda and
        /// ReiniciarNumeroVenda.
        /// </summary>
        protected readonly IPreferences _preferências;

        public VendasRepositório(IEldavoDb eldavoDb, IUserSession userSession, IMapper mapper, IPreferences preferências)
            : base(eldavoDb, userSession)
        {
            _mapper = mapper;
            _preferências = preferências;
        }

        public async Task InserirVenda(Venda venda)
        {
            var connection = _eldavoDb.ObterAsyncConnection();
            // The sale's Id is filled in before the transaction so products, installments and the
            // payment rows created below can refer to venda.Id.
            venda.TentarPreencherId();

            // Any user, date, active or cancellation value set by the caller is overwritten here,
            // so a new sale always belongs to the current user and starts active and pending
            // synchronization.
            venda.IdUsuário = await _userSession.ObterSub();
            venda.DataVenda = DateTimeOffset.UtcNow;
            venda.Ativo = true;
            venda.DataCancelamento = null;
            venda.SincronizaçãoPendente = true;
            venda.DataÚltimaAtualização = DateTimeOffset.UtcNow;

            await connection.RunInTransactionAsync(conn =>
            {
                conn.Insert(venda);
                // Each product is marked pending and given an Id before the batch insert; the true
                // argument asks sqlite-net to run the batch in a transaction of its own.
                if (venda.Produtos.Any())
                {
                    venda.Produtos.ForEach(vendaProduto =>
                    {
                        vendaProduto.TentarPreencherId();
                        vendaProduto.SincronizaçãoPendente = true;
                        vendaProduto.DataÚltimaAtualização = DateTimeOffset.UtcNow;
                    });
                    conn.InsertAll(venda.Produtos, true);
                }

                // An upfront sale produces one received payment for the full total; any other
                // condition produces receivables from the installments, and a failure in either
                // step rolls back the sale and its products.
                if (venda.CondiçãoDePagamento == CondiçãoDePagamentoEnum.ÀVista)
                {
                    GerarRecebido(venda, conn);
                }
                else
                {
                    GerarRecebíveis(venda, conn);
                }
            });
        }
        
        /// <summary>
        /// Records the whole ValorTotal as received on the sale date with the sale's payment
        /// method; it relies on venda.Id and DataVenda already being set by the caller.
        /// </summary>
        private void GerarRecebido(Venda venda, SQLiteConnection conn)
        {
            var recebido = new VendaRecebido()
            {
                Ativo = true,
                DataRecebido = venda.DataVenda,
                IdVenda = venda.Id,
                ValorRecebido = venda.ValorTotal,
                FormaDePagamento = venda.FormaDePagamento,
                DataInclusão = DateTimeOffset.UtcNow
            };
            recebido.AtualizarDadosDaSincronização();

            recebido.TentarPreencherId();
            conn.Insert(recebido);
        }

        /// <summary>
        /// Only installments with a value above zero are kept. For example, installments of 100, 0
        /// and 50 give two saved installments and two receivables, while the zero one is neither
        /// saved nor given a receivable. If none remain, nothing is written.
        /// </summary>
        private void GerarRecebíveis(Venda venda, SQLiteConnection conn)
        {
            var parcelas = venda.Parcelas.Where(x => x.ValorParcela > 0).ToList();
            if (!parcelas.Any())
                return;

            foreach (var parcela in parcelas)
            {
                // The installment gets its Id and sale link before mapping, so the receivable
                // built from it carries those values; CarregarRecebíveisDasParcelas later finds
                // the receivable by the installment's Id.
                parcela.TentarPreencherId();
                parcela.IdVenda = venda.Id;
                parcela.SincronizaçãoPendente = true;
                parcela.DataÚltimaAtualização = DateTimeOffset.UtcNow;

                var recebível = _mapper.Map<VendaRecebível>(parcela);
                recebível.Ativo = true;
                recebível.AtualizarDadosDeSincronização();

                conn.Insert(recebível);

                // Linking the receivable back to the installment lets callers holding this Venda
                // see it without reloading.
                parcela.Recebível = recebível;
            }

            // Installments are inserted after all their receivables, in one batch.
            conn.InsertAll(parcelas, true);
        }

        /// <summary>
        /// Existing installments and payments are read before the transaction starts, so the check
        /// inside it uses that snapshot.
        /// </summary>
        public async Task AtualizarVenda(Venda venda, bool EstaEditando = false)
        {
            var connection = _eldavoDb.ObterAsyncConnection();

            var jaExisteParcelas =  await connection.Table<VendaParcela>()
                                                    .Where(a => a.IdVenda == venda.Id)
                                                    .ToListAsync();
            var jaExisteRecebidos = await connection.Table<VendaRecebido>()
                                                    .Where(a => a.IdVenda == venda.Id)
                                                    .ToListAsync();
            venda.SincronizaçãoPendente = true;
            venda.DataÚltimaAtualização = DateTimeOffset.UtcNow;

            await connection.RunInTransactionAsync(conn =>
            {
                conn.Update(venda);

                // Payment rows are generated only when editing and the sale has no installments
                // and no received payments yet; otherwise only the sale row is updated and
                // existing payment rows are left as they are.
                if (EstaEditando && !jaExisteParcelas.Any() && !jaExisteRecebidos.Any())
                {
                    if (venda.CondiçãoDePagamento == CondiçãoDePagamentoEnum.ÀVista)
                    {
                        GerarRecebido(venda, conn);
                    }
                    else
                    {
                        GerarRecebíveis(venda, conn);
                    }
                }
            });
        }

        /// <summary>
        /// Loads every sale of the current user with products, installments and their receivables,
        /// issuing several queries per sale; received payments are not loaded here, unlike
        /// ObterVenda.
        /// </summary>
        public async Task<IEnumerable<Venda>> ObterVendas()
        {
            var idUsuário = await _userSession.ObterSub();

            var listaVendas = await _eldavoDb.ObterAsyncConnection().Table<Venda>()
                                                                      .Where(x => x.IdUsuário == idUsuário)
                                                                      .ToListAsync();

            if (listaVendas.Any())
            {
                foreach (var venda in listaVendas)
                {
                    await CarregarParcelasEProdutos(venda);
                }
            }

            return listaVendas;
        }

        /// <summary>
        /// Looks the sale up by primary key without a user filter and returns null when missing;
        /// otherwise it attaches products, installments with receivables, and received payments.
        /// </summary>
        public async Task<Venda> ObterVenda(Guid idVenda)
        {
            var venda = await _eldavoDb.ObterAsyncConnection().FindAsync<Venda>(idVenda);
            if (venda == null)
                return null;

            await CarregarParcelasEProdutos(venda);
            venda.Recebidos = (await ObterRecebidosVenda(venda.Id)).ToList();

            return venda;
        }

        /// <summary>
        /// Products are loaded before installments, and the receivables are read only after
        /// AtualizarParcelas, since they are looked up from venda.Parcelas.
        /// </summary>
        private async Task CarregarParcelasEProdutos(Venda venda)
        {
            venda.AdicionarProdutos(await ObterProdutosVenda(venda.Id));
            venda.AtualizarParcelas(await ObterParcelasVenda(venda.Id));
            await CarregarRecebíveisDasParcelas(venda.Parcelas);
        }

        /// <summary>
        /// The sale and its children are read before the transaction opens; if it does not exist,
        /// the transaction runs with nothing to do.
        /// </summary>
        public async Task CancelarVenda(Guid vendaId)
        {
            var connection = _eldavoDb.ObterAsyncConnection();
            var venda = await ObterVenda(vendaId);

            await connection.RunInTransactionAsync(conn =>
            {
                if (venda != null)
                {
                    venda.Ativo = false;
                    venda.DataCancelamento = DateTimeOffset.UtcNow;
                    venda.SincronizaçãoPendente = true;
                    venda.DataÚltimaAtualização = DateTimeOffset.UtcNow;

                    // Only receivables still active are switched off and re-flagged for
                    // synchronization, so ones already inactive keep their sync data; received
                    // payments are left unchanged.
                    var recebíveis = venda.Parcelas.Select(x => x.Recebível)
                                                .Where(j => j.Ativo)
                                                .ToList();

                    conn.Update(venda);
                    if (recebíveis.Any())
                    {
                        recebíveis.ForEach(recebível =>
                        {
                            recebível.Ativo = false;
                            recebível.AtualizarDadosDeSincronização();
                        });

                        conn.UpdateAll(recebíveis, true);
                    }
                }
            });
        }

        private async Task<IEnumerable<VendaProduto>> ObterProdutosVenda(Guid idVenda)
        {
            return await _eldavoDb.ObterAsyncConnection().Table<VendaProduto>()
                                                           .Where(venda => venda.IdVenda == idVenda)
                                                           .ToListAsync();
        }

        private async Task<IEnumerable<VendaParcela>> ObterParcelasVenda(Guid idVenda)
        {
            return await _eldavoDb.ObterAsyncConnection().Table<VendaParcela>()
                                                           .Where(parcela => parcela.IdVenda == idVenda)
                                                           .ToListAsync();
        }

        /// <summary>
        /// Returns null when no installment has this Id.
        /// </summary>
        public async Task<VendaParcela> ObterParcelaVenda(Guid idParcela)
        {
            return await _eldavoDb.ObterAsyncConnection().Table<VendaParcela>()
                                                           .Where(parcela => parcela.Id == idParcela)
                                                           .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns the current user's installments that have a receiving date falling on the same
        /// calendar day as recebimento. The query fetches all such installments ordered newest
        /// first and the day match happens in memory, comparing only the Date part of both values.
        /// Only the four selected columns are filled in on the results. Any exception or empty
        /// result gives an empty list.
        /// </summary>
        public async Task<IEnumerable<VendaParcela>> ObterParcelasEmAberto(DateTime recebimento)
        {
            try
            {
                var conn = _eldavoDb.ObterAsyncConnection();
                var idUsuário = await _userSession.ObterSub();

                var strQuery = @"SELECT vp.IdVenda, vp.DataRecebimento, vp.ValorParcela, vp.NumeroParcela FROM VendaParcelas vp
                                       INNER JOIN Vendas v ON v.Id = vp.IdVenda
                                       WHERE v.IdUsuario = ? and DataRecebimento is not null
                                       ORDER BY vp.DataRecebimento DESC";

                var consulta = await conn.QueryAsync<VendaParcela>(strQuery, idUsuário);
                if (consulta != null && consulta.Any())
                {
                    return consulta.Where(x => x.DataRecebimento.Date == recebimento.Date);
                }
                return new List<VendaParcela>();
            }
            catch (Exception)
            {
                return new List<VendaParcela>();
            }
        }

        private async Task<IEnumerable<VendaRecebido>> ObterRecebidosVenda(Guid idVenda)
        {
            return await _eldavoDb.ObterAsyncConnection().Table<VendaRecebido>()
                                                           .Where(recebido => recebido.IdVenda == idVenda)
                                                           .ToListAsync();
        }

        /// <summary>
        /// Each installment gets its receivable by a primary key lookup using the installment's Id;
        /// a missing row leaves Recebível null.
        /// </summary>
        private async Task CarregarRecebíveisDasParcelas(IEnumerable<VendaParcela> parcelas)
        {
            foreach (var parcela in parcelas)
            {
                parcela.Recebível = await _eldavoDb.ObterAsyncConnection().FindAsync<VendaRecebível>(parcela.Id);
            }
        }

        /// <summary>
        /// Finds the sales owning the given receivables through the installment join. GROUP BY in
        /// the subquery returns each sale once even when several of its receivables are passed. An
        /// empty or null input returns an empty list without touching the database.
        /// </summary>
        public async Task<IEnumerable<Venda>> ObterVendasDosRecebíveis(IEnumerable<VendaRecebível> recebíveis)
        {
            if (recebíveis == null || !recebíveis.Any())
            {
                return new List<Venda>();
            }

            var connection = _eldavoDb.ObterAsyncConnection();
            var builder = new SqlBuilder();
            var template = builder.AddTemplate(@"SELECT * FROM Vendas v
                                                            WHERE Id IN (SELECT v.Id FROM Vendas v
                                                            INNER JOIN VendaParcelas vp on v.Id = vp.IdVenda
                                                            INNER JOIN VendaRecebiveis vr ON vp.Id = vr.IdParcela
                                                            /**where**/
                                                            GROUP BY v.Id)");

            // The installment Ids are written into the SQL as a quoted, comma-separated list
            // rather than passed as parameters, so the query runs on template.RawSql with no
            // arguments.
            var listaParcelasString = string.Join(",", recebíveis.Select(x => $"'{x.IdParcela}'"));
            builder.Where($"vr.IdParcela IN ({listaParcelasString})");
            var listaVendas = await connection.QueryAsync<Venda>(template.RawSql);

            if (listaVendas.Any())
            {
                foreach (var venda in listaVendas)
                {
                    // Only installments are attached to these sales; products, receivables and
                    // received payments are not loaded.
                    venda.AtualizarParcelas(await ObterParcelasVenda(venda.Id));
                }
            }

            return listaVendas;
        }

        /// <summary>
        /// Returns null when the receivable's installment has no matching sale.
        /// </summary>
        public async Task<Venda> ObterVendaDoRecebível(VendaRecebível vendaRecebível)
        {
            var vendas = await ObterVendasDosRecebíveis(new List<VendaRecebível> { vendaRecebível });
            return vendas.FirstOrDefault();
        }

        /// <summary>
        /// Saves the installment as given after flagging it pending, without a transaction and
        /// without touching its receivable.
        /// </summary>
        public async Task AtualizarParcela(VendaParcela vendaParcela)
        {
            var connection = _eldavoDb.ObterAsyncConnection();
            vendaParcela.SincronizaçãoPendente = true;
            vendaParcela.DataÚltimaAtualização = DateTimeOffset.UtcNow;
            await connection.UpdateAsync(vendaParcela);
        }

        public async Task ConsolidarVendas(IEnumerable<Venda> vendas)
        {
            await ConsolidarDadosSincronizáveis(vendas);
        }

        public async Task ConsolidarVendaProdutos(IEnumerable<VendaProduto> vendaProdutos)
        {
            await ConsolidarDadosSincronizáveis(vendaProdutos);
        }

        /// <summary>
        /// Single quotes in the user id are doubled before being placed inside the quoted literal;
        /// the query keeps only the user's row with the highest RowVersion, and the base class
        /// reads the value from it.
        /// </summary>
        public async Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado()
        {
            var idUsuário = await _userSession.ObterSub();

            var strQuery = $@"SELECT * FROM Vendas
                                   WHERE IdUsuario = '{idUsuário?.Replace("'", "''")}'
                                   ORDER BY RowVersion DESC
                                   LIMIT(1)";

            return await ObterMaiorRowVersionAtravesDaQuery(strQuery);
        }

        /// <summary>
        /// Returns the current user's sales flagged pending synchronization, without loading any
        /// child rows.
        /// </summary>
        public async Task<IEnumerable<Venda>> ObterRegistrosComSincronizaçãoPendente()
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();

            var builder = new SqlBuilder();
            var template = builder.AddTemplate(@"SELECT * from Vendas v
                                                    /**where**/");

            builder.Where("v.SincronizacaoPendente = ?", true)
                   .Where("v.IdUsuario = ?", idUsuário);

            var consulta = await conn.QueryAsync<Venda>(template.RawSql, template.ToSqliteNetParameters());

            return consulta;
        }

        /// <summary>
        /// Filters by user, customer and sale type, sending the enum as its integer value; no child
        /// rows are loaded.
        /// </summary>
        public async Task<IEnumerable<Venda>> ObterVendasDoCliente(Guid idCliente, TipoVendaEnum tipoVenda)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();

            var builder = new SqlBuilder();
            var template = builder.AddTemplate(@"SELECT * from Vendas v
                                                    /**where**/");

        
            builder.Where("v.IdUsuario = ?", idUsuário);
            builder.Where("v.IdCliente = ?", idCliente);
            builder.Where("v.TipoVenda = ?", (int)tipoVenda);

            var consulta = await conn.QueryAsync<Venda>(template.RawSql, template.ToSqliteNetParameters());
       
            return consulta;
        }

        /// <summary>
        /// Same as the overload above but returns sales of every type for the customer.
        /// </summary>
        public async Task<IEnumerable<Venda>> ObterVendasDoCliente(Guid idCliente)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();
            
            var builder = new SqlBuilder();
            var template = builder.AddTemplate(@"SELECT * from Vendas v
                                                    /**where**/");

            builder.Where("v.IdUsuario = ?", idUsuário);
            builder.Where("v.IdCliente = ?", idCliente);

            var consulta =  await conn.QueryAsync<Venda>(template.RawSql, template.ToSqliteNetParameters());
            
            return consulta;
        }

        public async Task<IEnumerable<Venda>> ObterVendasDosÚltimosTrintaDias()
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();

            // The cutoff is the current UTC date minus 30 days, formatted as yyyy-MM-dd and
            // compared with the expression SqliteHelpers.TicksParaDate builds from the stored
            // DataVenda.
            var details = DateTime.UtcNow;
            string diasdemes = details.Date.AddDays(-30).ToString("yyyy-MM-dd");

            var builder = new SqlBuilder();
            var template = builder.AddTemplate(@"SELECT * from Vendas v
                                                    /**where**/");

            builder.Where("v.IdUsuario = ?", idUsuário);
            builder.Where($"{SqliteHelpers.TicksParaDate("v.DataVenda")} >= ?", diasdemes);

            var consulta = await conn.QueryAsync<Venda>(template.RawSql, template.ToSqliteNetParameters());

            return consulta;
        }

        /// <summary>
        /// Both bounds keep only their date part, formatted as yyyy-MM-dd, and both comparisons are
        /// inclusive.
        /// </summary>
        public async Task<IEnumerable<Venda>> ObterVendasNoPeríodo(DateTime dataInicioPeríodo, DateTime dataFimPeríodo, TipoVendaEnum tipoVenda)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();

            string strDataInicial = dataInicioPeríodo.ToString("yyyy-MM-dd");
            string strDataFinal = dataFimPeríodo.ToString("yyyy-MM-dd");
    
            var builder = new SqlBuilder();
            var template = builder.AddTemplate(@"SELECT * from Vendas v /**where**/");

            builder.Where("v.IdUsuario = ?", idUsuário);
            builder.Where($"{SqliteHelpers.TicksParaDate("v.DataVenda")} >= ?", strDataInicial);
            builder.Where($"{SqliteHelpers.TicksParaDate("v.DataVenda")} <= ?", strDataFinal);

            // Asking for VendaCompleta also matches rows whose TipoVenda is null; any other type
            // must match exactly.
            if (tipoVenda == TipoVendaEnum.VendaCompleta)
            {
                builder.Where($"v.TipoVenda = ? OR v.TipoVenda is null", (int)tipoVenda);
            }
            else
            {
                builder.Where($"v.TipoVenda = ?", (int)tipoVenda);
            }

            var consulta = await conn.QueryAsync<Venda>(template.RawSql, template.ToSqliteNetParameters());
            return consulta;    
        }

        public async Task<IEnumerable<Venda>> ObterVendasNoPeríodo(DateTime dataInicioPeríodo, DateTime dataFimPeríodo)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();

            string strDataInicial = dataInicioPeríodo.ToString("yyyy-MM-dd");
            string strDataFinal = dataFimPeríodo.ToString("yyyy-MM-dd");

            var builder = new SqlBuilder();
            var template = builder.AddTemplate(@"SELECT * from Vendas v /**where**/");

            builder.Where("v.IdUsuario = ?", idUsuário);
            builder.Where($"{SqliteHelpers.TicksParaDate("v.DataVenda")} >= ?", strDataInicial);
            builder.Where($"{SqliteHelpers.TicksParaDate("v.DataVenda")} <= ?", strDataFinal);

            var consulta = await conn.QueryAsync<Venda>(template.RawSql, template.ToSqliteNetParameters());
            return consulta;
        }

        /// <summary>
        /// Reads the user's counter from preferences, adds one, stores it and returns it. A stored
        /// "41" returns and saves "42"; with no stored value the default "0" gives "1". int.Parse
        /// throws if the stored text is not a number.
        /// </summary>
        public async Task<string> ObterNumeroDeVenda()
        {
            var idUsuário = await _userSession.ObterSub();
            string chave = "NumeroDeVenda" + idUsuário;
           
            var numeroVenda = _preferências.Get(chave, "0");
            var numeroVendaInt = int.Parse(numeroVenda) + 1;

            _preferências.Set(chave, numeroVendaInt.ToString());
            return numeroVendaInt.ToString();
        }

        /// <summary>
        /// Setting the counter back to "0" makes the next ObterNumeroDeVenda call return "1".
        /// </summary>
        public async Task ReiniciarNumeroVenda()
        {
            var idUsuário = await _userSession.ObterSub();
            string chave = "NumeroDeVenda" + idUsuário;

            _preferências.Set(chave, "0");
        }

        /// <summary>
        /// Matches the code against the IdVenda column, not the primary key, with no user filter;
        /// the first match is loaded with the same children as ObterVenda, and null is returned
        /// when nothing matches.
        /// </summary>
        public async Task<Venda> ObterVendaPeloCodigoVenda(string codigoVenda)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var builder = new SqlBuilder();
            var template = builder.AddTemplate(@"SELECT * from Vendas v /**where**/");

            builder.Where("v.IdVenda = ?", codigoVenda);

            var venda = (await conn.QueryAsync<Venda>(template.RawSql, template.ToSqliteNetParameters()))
                            .FirstOrDefault();
            if (venda == null)
                return null;

            await CarregarParcelasEProdutos(venda);
            venda.Recebidos = (await ObterRecebidosVenda(venda.Id)).ToList();

            return venda;
        }
    }
}

/*
 * Stores and reads payment-link records tied to sales. Inserir fills the record's id when possible
 * and inserts it inside a transaction. Obter returns the record for a sale only if that sale
 * belongs to the signed-in user, by joining the link table to Vendas on IdVenda.
 */
using Dapper;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class VendaComLinkPagamentoMuxiRepositório : IVendaComLinkPagamentoMuxiRepositório
    {
        private readonly IUserSession _userSession;

        private readonly IEldavoDb _eldavoDb;

        public VendaComLinkPagamentoMuxiRepositório(IEldavoDb eldavoDb, IUserSession userSession)
        {
            _eldavoDb = eldavoDb;

            _userSession = userSession;
        }

        public async Task Inserir(VendaComLinkPagamentoMuxi vendaLinkDePagamento)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            vendaLinkDePagamento.TentarPreencherId();

            await conn.RunInTransactionAsync(conn =>
            {
                conn.Insert(vendaLinkDePagamento);
            });
        }

        public async Task<VendaComLinkPagamentoMuxi> Obter(Venda venda)
        {
            var connection = _eldavoDb.ObterAsyncConnection();

            var idUsuário = await _userSession.ObterSub();

            var sqlBuilder = new SqlBuilder();

            var queryTemplate = sqlBuilder.AddTemplate(@"SELECT vlp.* FROM VendaComLinkPagamentoMuxi vlp
                                   INNER JOIN Vendas v ON v.Id = vlp.IdVenda
                                   WHERE v.IdUsuario = ? AND vlp.IdVenda = ?
                                   LIMIT(1)");

            var resultado = await connection.FindWithQueryAsync<VendaComLinkPagamentoMuxi>(queryTemplate.RawSql, idUsuário, venda.Id.ToString());

            return resultado;
        }
    }
}

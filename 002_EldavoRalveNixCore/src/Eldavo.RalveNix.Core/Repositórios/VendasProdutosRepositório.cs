/*
 * Product-line repository for synchronisation, limited to VendaProdutos rows of sales owned by the
 * session user. One method returns the highest RowVersion among those rows, or "0" through the
 * base helper when there are none. The other lists rows flagged SincronizacaoPendente. Both first
 * get the user id from the session, then filter through a join on Vendas.IdUsuario.
 */
using Dapper;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class VendasProdutosRepositório : RepositórioSincronizável<VendaProduto>, IRepositórioSincronizável<VendaProduto>
    {
        public VendasProdutosRepositório(IEldavoDb eldavoDb, IUserSession userSession) : base(eldavoDb, userSession)
        {

        }

        public async Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado()
        {
            var idUsuário = await _userSession.ObterSub();

            // Descending order with LIMIT 1 puts the product row with the greatest RowVersion
            // first, and the base helper reads only that row.
            var queryPesquisa = @"SELECT vp.* FROM VendaProdutos vp
                                   INNER JOIN Vendas v ON v.Id = vp.IdVenda
                                   WHERE v.IdUsuario = ?
                                   ORDER BY vp.RowVersion DESC
                                   LIMIT(1)";

            var rowVersion = await ObterMaiorRowVersionAtravesDaQuery(queryPesquisa, idUsuário);

            return rowVersion;
        }

        public async Task<IEnumerable<VendaProduto>> ObterRegistrosComSincronizaçãoPendente()
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var idUsuário = await _userSession.ObterSub();

            var sqlBuilder = new SqlBuilder();

            var queryTemplate = sqlBuilder.AddTemplate(@"SELECT vp.* FROM VendaProdutos vp
                                                    INNER JOIN Vendas v on vp.IdVenda = v.Id
                                                    /**where**/");

            // The two Where calls combine with AND, so a row must be both pending and belong to
            // one of the user's sales.
            sqlBuilder.Where("vp.SincronizacaoPendente = ?", true);

            sqlBuilder.Where("v.IdUsuario = ?", idUsuário);

            var vendaProdutosPendentes = await conn.QueryAsync<VendaProduto>(queryTemplate.RawSql, queryTemplate.ToSqliteNetParameters());

            return vendaProdutosPendentes;
        }
    }
}

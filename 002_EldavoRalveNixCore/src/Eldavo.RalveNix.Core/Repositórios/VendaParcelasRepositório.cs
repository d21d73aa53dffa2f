/*
 * Parcel repository for synchronisation, limited to parcels of sales owned by the session user.
 * One method returns the highest RowVersion among those parcels, or "0" through the base helper
 * when there are none. The other lists the parcels flagged SincronizacaoPendente. Both first get
 * the user id from the session, then filter through a join on Vendas.IdUsuario.
 */
using Dapper;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class VendaParcelasRepositório : RepositórioSincronizável<VendaParcela>, IRepositórioSincronizável<VendaParcela>
    {
        public VendaParcelasRepositório(IEldavoDb eldavoDb, IUserSession userSession) : base(eldavoDb, userSession)
        {

        }

        public async Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado()
        {
            var idUsuário = await _userSession.ObterSub();

            // Descending order with LIMIT 1 puts the parcel with the greatest RowVersion first,
            // and the base helper reads only that row.
            var queryPesquisa = @"SELECT vp.* FROM VendaParcelas vp
                                   INNER JOIN Vendas v ON v.Id = vp.IdVenda
                                   WHERE v.IdUsuario = ?
                                   ORDER BY vp.RowVersion DESC
                                   LIMIT(1)";

            var rowVersion = await ObterMaiorRowVersionAtravesDaQuery(queryPesquisa, idUsuário);

            return rowVersion;
        }

        public async Task<IEnumerable<VendaParcela>> ObterRegistrosComSincronizaçãoPendente()
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var idUsuário = await _userSession.ObterSub();

            var sqlBuilder = new SqlBuilder();

            var queryTemplate = sqlBuilder.AddTemplate(@"SELECT p.* FROM VendaParcelas p
                                                    INNER JOIN Vendas v on p.IdVenda = v.Id
                                                    /**where**/");

            // The two Where calls combine with AND, so a parcel must be both pending and owned by
            // the user.
            sqlBuilder.Where("p.SincronizacaoPendente = ?", true);

            sqlBuilder.Where("v.IdUsuario = ?", idUsuário);

            var parcelasPendentes = await conn.QueryAsync<VendaParcela>(queryTemplate.RawSql, queryTemplate.ToSqliteNetParameters());

            return parcelasPendentes;
        }
    }
}

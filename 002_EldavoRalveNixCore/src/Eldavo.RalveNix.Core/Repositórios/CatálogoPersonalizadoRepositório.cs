/*
 * Reads and writes the logged-in user's custom catalogs in the local SQLite database, scoping
 * every query by the session's sub, which is compared with IdUsuario. Creation is idempotent by
 * title among active catalogs, updates refresh sync data before writing, and inactivation replaces
 * deletion. Two methods feed synchronization: one finds the highest RowVersion of the user's
 * catalogs and the other lists catalogs whose sync is pending.
 */
using Dapper;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using System;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class CatálogoPersonalizadoRepositório : RepositórioSincronizável<CatálogoPersonalizado>, ICatálogoPersonalizadoRepositório, IRepositórioSincronizável<CatálogoPersonalizado>
    {
        public CatálogoPersonalizadoRepositório(IEldavoDb eldavoDb, IUserSession userSession) : base(eldavoDb, userSession)
        {
        }

        /// <summary>
        /// Only catalogs with Ativo set and owned by the current user are returned.
        /// </summary>
        public async Task<System.Collections.Generic.IEnumerable<CatálogoPersonalizado>> ObterCatálogosPersonalizadosAtivos()
        {
            var idUsuário = await _userSession.ObterSub();

            var catálogosPersonalizados = await _eldavoDb.ObterAsyncConnection()
                                                           .Table<CatálogoPersonalizado>()
                                                           .Where(x => x.IdUsuário == idUsuário && x.Ativo == true)
                                                           .ToListAsync();

            return catálogosPersonalizados;
        }

        /// <summary>
        /// Filters by owner but not by Ativo, so an inactive catalog is still returned. When the id
        /// belongs to another user, the result is null.
        /// </summary>
        public async Task<CatálogoPersonalizado> ObterCatálogoPersonalizado(Guid idCatálotoPersonalizado)
        {
            var connection = _eldavoDb.ObterAsyncConnection();

            var idUsuário = await _userSession.ObterSub();

            var catálogoPersonalizado = await connection.Table<CatálogoPersonalizado>()
                                                        .Where(x => x.IdUsuário == idUsuário && x.Id == idCatálotoPersonalizado)
                                                        .FirstOrDefaultAsync();
            return catálogoPersonalizado;
        }

        /// <summary>
        /// Exact title match among the user's active catalogs, returning the first hit.
        /// </summary>
        public async Task<CatálogoPersonalizado> ObterCatálogoPersonalizadoPeloTitulo(string titulo)
        {
            var connection = _eldavoDb.ObterAsyncConnection();

            var idUsuário = await _userSession.ObterSub();

            var catálogoPersonalizado = await connection.Table<CatálogoPersonalizado>()
                                                        .Where(x => x.IdUsuário == idUsuário && x.Título == titulo && x.Ativo == true)
                                                        .FirstOrDefaultAsync();
            return catálogoPersonalizado;
        }

        public async Task<System.Collections.Generic.IEnumerable<CatálogoPersonalizado>> ObterListaDeCatálogosPersonalizadoPeloTitulo(string titulo)
        {
            var connection = _eldavoDb.ObterAsyncConnection();

            var idUsuário = await _userSession.ObterSub();

            // Contains performs a substring search on the title, restricted to the user's active
            // catalogs.
            var catálogosPersonalizados = await connection.Table<CatálogoPersonalizado>().Where(x => x.IdUsuário == idUsuário && x.Título.Contains(titulo) && x.Ativo)
                                                        .ToListAsync();
            return catálogosPersonalizados;
        }

        /// <summary>
        /// Returns the Id of an existing active catalog with the same exact title instead of
        /// creating a duplicate. Otherwise it inserts a new catalog stamped with the local time and
        /// returns its new Id.
        /// </summary>
        public async Task<Guid> CriarCatálogoPersonalizado(string título)
        {
            var connection = _eldavoDb.ObterAsyncConnection();

            var idUsuário = await _userSession.ObterSub();

            var catalogoSalvo = await ObterCatálogoPersonalizadoPeloTitulo(título);

            if (catalogoSalvo is not null)
                return catalogoSalvo.Id;
            
            CatálogoPersonalizado catálogo = new CatálogoPersonalizado
            {
                Título = título,
                IdUsuário = idUsuário,
                DataDeCriação = DateTime.Now
            };
            // The Id and sync data must be set before InsertAsync, because the returned Id is read
            // from this object.
            catálogo.TentarPreencherId();
            catálogo.AtualizarDadosDeSincronização();
            await connection.InsertAsync(catálogo);

            return catálogo.Id;
        }

        public async Task AtualizarCatálogoPersonalizado(CatálogoPersonalizado catálogoPersonalizado)
        {
            catálogoPersonalizado.AtualizarDadosDeSincronização();
            await _eldavoDb.ObterAsyncConnection().UpdateAsync(catálogoPersonalizado);
        }

        /// <summary>
        /// Quotes in the user id are doubled to keep it inside the SQL literal, and a null id
        /// becomes ''. The query selects the user's catalog with the highest RowVersion.
        /// </summary>
        public async Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado()
        {
            var sub = await _userSession.ObterSub();

            var query = $@"SELECT * FROM CatalogosPersonalizados
                                    WHERE IdUsuario = '{sub?.Replace("'", "''")}'
                                    ORDER BY RowVersion DESC
                                    LIMIT(1) ";

            var maiorRowVersion = await ObterMaiorRowVersionAtravesDaQuery(query);

            return maiorRowVersion;
        }

        public async Task<System.Collections.Generic.IEnumerable<CatálogoPersonalizado>> ObterRegistrosComSincronizaçãoPendente()
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var sub = await _userSession.ObterSub();

            var query = new SqlBuilder();
            var template = query.AddTemplate("SELECT * FROM CatalogosPersonalizados /**where**/");

            query.Where("SincronizacaoPendente = ?", true);
            query.Where("IdUsuario = ?", sub);

            var produtos = await conn.QueryAsync<CatálogoPersonalizado>(template.RawSql, template.ToSqliteNetParameters());

            return produtos;
        }

        /// <summary>
        /// The catalog must exist and belong to the logged-in user, since
        /// ObterCatálogoPersonalizado returns null otherwise. Inactive catalogs are still found and
        /// written again.
        /// </summary>
        public async Task InativarCatálogoPersonalizado(Guid idCatálogoPersonalizado)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            var catáloboParaInativar = await ObterCatálogoPersonalizado(idCatálogoPersonalizado);
            catáloboParaInativar.Inativar();

            await conn.UpdateAsync(catáloboParaInativar);
        }
    }
}

/*
 * Stores the signed-in user's price configurations, each keyed by a product code and an optional
 * color code, and exposes the queries the inherited sync base class uses. Saving reuses the Id and
 * RowVersion of the active stored configuration for the same product and color, so the
 * insert-or-replace overwrites that row instead of adding a second one. Deactivation marks the
 * found record and updates it. Most methods catch exceptions, report them to the logger and return
 * false or null. Callers therefore cannot tell a failure from a missing record.
 */
using Dapper;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class ConfiguraçãoPreçoProdutosRepositório : RepositórioSincronizável<ConfiguraçãoPreçoProduto>, IConfiguraçãoPreçoProdutosRepositório, IRepositórioSincronizável<ConfiguraçãoPreçoProduto>
    {
        /// <summary>
        /// Receives every exception caught in this class before the method returns its fallback
        /// value.
        /// </summary>
        private readonly EldavoAppCenterLogger _logger;

        public ConfiguraçãoPreçoProdutosRepositório(IEldavoDb eldavoDb, IUserSession userSession, EldavoAppCenterLogger logger)
            : base(eldavoDb, userSession)
        {
            _logger = logger;
        }

        public async Task<bool> InserirOuAtualizarConfiguraçãoPreçoProduto(ConfiguraçãoPreçoProduto configuraçãoPreçoProduto)
        {
            try
            {
                var connection = _eldavoDb.ObterAsyncConnection();
                configuraçãoPreçoProduto.IdUsuário = await _userSession.ObterSub();
                // Sync data is refreshed before the lookup. The Id and RowVersion copied
                // afterwards are the only fields taken from the stored row.
                configuraçãoPreçoProduto.AtualizarDadosDaSincronização();

                // The lookup only finds active rows, and it returns null on error too. In either
                // case the record goes down the new-id path.
                var configuraçãoDoBanco = await ObterConfiguraçãoPreçoProduto(configuraçãoPreçoProduto.CódigoProduto, configuraçãoPreçoProduto.CódigoCor);

                if (configuraçãoDoBanco is null)
                    configuraçãoPreçoProduto.TentarPreencherId();
                else
                {
                    configuraçãoPreçoProduto.Id = configuraçãoDoBanco.Id;
                    // The stored row's RowVersion replaces whatever the caller supplied, so
                    // overwriting the row keeps its current version.
                    configuraçãoPreçoProduto.RowVersion = configuraçãoDoBanco.RowVersion;
                }

                // Replacement is decided by primary key, which is why the stored Id was copied
                // above.
                await connection.InsertOrReplaceAsync(configuraçãoPreçoProduto);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
                return false;
            }
        }

        public async Task<ConfiguraçãoPreçoProduto> ObterConfiguraçãoPreçoProduto(int códigoDoProduto, int? códigoDaCor)
        {
            try
            {
                var idUsuário = await _userSession.ObterSub();
                bool temCorEspecífica = códigoDaCor.HasValue;
                var configuraçãoPreçoProduto = new ConfiguraçãoPreçoProduto();

                // With a color, only that exact color matches. Without one, any color matches.
                // Example: product 10 stored with colors 3 and 5 returns the color-5 row for
                // códigoDaCor 5, but for null it returns whichever matching row comes first.
                if (temCorEspecífica)
                {
                    configuraçãoPreçoProduto
                        = await _eldavoDb.ObterAsyncConnection().Table<ConfiguraçãoPreçoProduto>()
                        .Where(x => x.CódigoProduto == códigoDoProduto
                        && x.CódigoCor == códigoDaCor
                        && x.IdUsuário == idUsuário
                        && x.Ativo).FirstOrDefaultAsync();
                }
                else
                {
                    configuraçãoPreçoProduto
                        = await _eldavoDb.ObterAsyncConnection().Table<ConfiguraçãoPreçoProduto>()
                        .Where(x => x.CódigoProduto == códigoDoProduto
                        && x.IdUsuário == idUsuário
                        && x.Ativo).FirstOrDefaultAsync();
                }

                // Null when no active row matches.
                return configuraçãoPreçoProduto;
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
                return null;
            }
        }

        public async Task<IEnumerable<ConfiguraçãoPreçoProduto>> ObterConfiguraçõesPreçoProduto()
        {
            try
            {
                var idUsuário = await _userSession.ObterSub();

                var configurações = await _eldavoDb.ObterAsyncConnection()
                    .Table<ConfiguraçãoPreçoProduto>()
                    .Where(x => x.Ativo && x.IdUsuário == idUsuário).ToListAsync();

                return configurações;
            }
            catch(Exception ex)
            {
                _logger.Report(ex);
                return null;
            }
        }

        public async Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado()
        {
            var idUsuário = await _userSession.ObterSub();
            // Quotes are doubled exactly as in the clients repository, so the id can be embedded
            // in the literal.
            var idUsuárioEscapado = idUsuário?.Replace("'", "''");

            var query = $@"SELECT cpp.* FROM ConfiguracaoPrecoProdutos cpp
                                   WHERE IdUsuario = '{idUsuárioEscapado}'
                                   ORDER BY cpp.RowVersion DESC
                                   LIMIT (1)";

            var maiorRowVersion = await ObterMaiorRowVersionAtravesDaQuery(query);
            return maiorRowVersion;
        }

        /// <summary>
        /// There is no Ativo filter, so configurations that were deactivated but not yet synced are
        /// returned as well.
        /// </summary>
        public async Task<IEnumerable<ConfiguraçãoPreçoProduto>> ObterRegistrosComSincronizaçãoPendente()
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();

            var builder = new Dapper.SqlBuilder();
            var template = builder.AddTemplate(@"SELECT cpp.* FROM ConfiguracaoPrecoProdutos cpp
                                                    /**where**/");
            builder.Where("cpp.SincronizacaoPendente = ?", true);
            builder.Where("cpp.IdUsuario = ?", idUsuário);

            var result = await conn.QueryAsync<ConfiguraçãoPreçoProduto>(template.RawSql, template.ToSqliteNetParameters());
            return result;
        }

        /// <summary>
        /// Uses the same lookup as the single read, so a null color deactivates the first active
        /// configuration of the product. The method does nothing when none is found or the lookup
        /// fails.
        /// </summary>
        public async Task InativarConfiguraçãoPreçoProduto(int códigoDoProduto, int? códigoDaCor)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var configuraçãoPreçoProduto = await ObterConfiguraçãoPreçoProduto(códigoDoProduto, códigoDaCor);
            if (configuraçãoPreçoProduto is null)
                return;
            configuraçãoPreçoProduto.Inativar();
            await conn.UpdateAsync(configuraçãoPreçoProduto);
        }

        /// <summary>
        /// Returns the active configurations of the user whose product code is in the given list.
        /// Matching ignores color, so a product can contribute several rows.
        /// </summary>
        public async Task<IEnumerable<ConfiguraçãoPreçoProduto>> ObterConfiguraçãoPreçoProduto(List<int> códigoProdutos)
        {
            try
            {
                var idUsuário = await _userSession.ObterSub();

                var configurações = await _eldavoDb.ObterAsyncConnection().Table<ConfiguraçãoPreçoProduto>()
                    .Where(x => x.Ativo
                        && x.IdUsuário == idUsuário
                        && códigoProdutos.Contains(x.CódigoProduto)).ToListAsync();

                return configurações;
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
                return null;
            }
        }
    }
}

/*
 * Reads and writes price-adjustment settings (ConfiguraçãoPreço rows) in the local SQLite database
 * through the connection supplied by the base sync repository. A setting is scoped to a group and
 * family pair, or is global when both codes are null. Lookups return only active rows, except the
 * family lookup, which returns every row for the family. Saving first looks for an existing row
 * with the same scope and updates it in place, or inserts one. Every write sets
 * SincronizaçãoPendente, and ObterRegistrosComSincronizaçãoPendente later collects those rows for
 * the current user.
 */
using AutoMapper;
using Dapper;
using Prism.Logging;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class ConfiguraçõesRepositório : RepositórioSincronizável<ConfiguraçãoPreço>, IConfiguraçõesRepositório, IRepositórioSincronizável<ConfiguraçãoPreço>
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Used only to turn a ProdutoResumido into a Produto when the full product row is missing.
        /// </summary>
        private readonly IMapper _mapper;

        public ConfiguraçõesRepositório(IEldavoDb eldavoDb, IUserSession userSession, ILogger logger, IMapper mapper) : base(eldavoDb, userSession)
        {
            _logger = logger;
            _mapper = mapper;
        }

        

        /// <summary>
        /// Reads the first row for the group with no ordering, so if several rows share the group,
        /// which one is returned is not defined.
        /// </summary>
        public async Task<ConfiguraçãoPreço> ObterConfiguraçãoDePreços(int IdGrupo)
        {
            try
            {
                ConfiguraçãoPreço? configuracao = await _eldavoDb.ObterAsyncConnection()
                .Table<ConfiguraçãoPreço>()
                .Where(a => a.CodigoGrupo == IdGrupo)
                .FirstOrDefaultAsync();

 
                // A row that exists but is inactive gives null, the same as no row at all.
                return configuracao != null && configuracao.Ativo ? configuracao : null;
            }
            catch
            {
                // Any database exception gives a default-constructed instance rather than null, so
                // callers cannot tell a failure from a real row by a null check.
                return new ConfiguraçãoPreço();
            }
            

          
        }
        public async Task<ConfiguraçãoPreço> ObterConfiguraçãoDePreçosPorProduto(int IdProduto)
        {
            // The product's CódigoTipo is used as the group code to match against CodigoGrupo.
            var produto = await _eldavoDb.ObterAsyncConnection()
                                   .Table<Produto>()
                                   .Where(a => a.Id == IdProduto)
                                   .FirstOrDefaultAsync();

            // Falls back to the summary product table when the full product table has no row with
            // this Id.
            if (produto is null)
            {
                var produtoResumido = await _eldavoDb.ObterAsyncConnection()
                                   .Table<ProdutoResumido>()
                                   .Where(a => a.Id == IdProduto)
                                   .FirstOrDefaultAsync();

                produto = _mapper.Map<Produto>(produtoResumido);
                           
            }


            var configuracao = await _eldavoDb.ObterAsyncConnection()
                .Table<ConfiguraçãoPreço>().Where(a => a.CodigoGrupo == produto.CódigoTipo && a.Ativo)
                .FirstOrDefaultAsync();

            return  configuracao != null && configuracao.Ativo ? configuracao : null;
            

            
        }

        /// <summary>
        /// Returns the global setting: the first active row whose group and family codes are both
        /// null.
        /// </summary>
        public async Task<ConfiguraçãoPreço> ObtemConfiguracaoDePrecoParaTodosProdutos()
        {
            try
            {
                var configs = await _eldavoDb.ObterAsyncConnection()
                  .Table<ConfiguraçãoPreço>().ToListAsync();

                
                return configs is not null 
                    ? configs.FirstOrDefault(x => x.CodigoGrupo is null
                                               && x.CodigoFamilia is null
                                               && x.Ativo) 
                    : null;
            }
            catch
            {
                // As with the group lookup, a failure gives an empty instance and not null.
                return new ConfiguraçãoPreço();
            }
            

           
        }

        /// <summary>
        /// Upserts one setting; the scope is a specific group and family only when both are given,
        /// and otherwise the global row.
        /// </summary>
        public async Task SalvarConfiguraçãoDePreços(decimal valorReajuste, decimal percentualReajuste, decimal valorAnterior,
                                                     decimal percentualAnterior, int? familia, int? grupo)
        {
            // The session's subject id is stored as IdUsuário, and the sync queries below filter
            // on this same value.
            var idUsuário = await _userSession.ObterSub();
            if (familia is not null  && grupo is not null)
            {
                // Loads every row for the family, active or not, and then picks the one for this
                // group, so an inactive row is reactivated instead of a duplicate being added.
                var configs = await ObterConfiguraçãoDePreçosPorFamília(familia.Value);

                // The null-conditional handles the null that the family lookup returns when it
                // throws.
                var config = configs?
                    .FirstOrDefault(a => a.CodigoGrupo == grupo && a.CodigoFamilia == familia.Value);

                if (config is null)
                {
                    await _eldavoDb.ObterAsyncConnection().InsertAsync(new ConfiguraçãoPreço()
                        {
                            PercentualReajuste = percentualReajuste,
                            ValorReajuste = valorReajuste,
                            DataReajuste = DateTime.UtcNow,
                            PercentualAnterior = percentualAnterior,
                            ValorAnterior = valorAnterior,
                            IdUsuário = idUsuário,
                            CodigoGrupo = grupo,
                            CodigoFamilia = familia,
                            Ativo = true,
                            SincronizaçãoPendente = true,
                            DataÚltimaAtualização = DateTimeOffset.Now
                        }
                    );
                }
                else
                {
                    config.DataReajuste = DateTime.UtcNow;
                    config.ValorReajuste = valorReajuste;
                    config.PercentualReajuste = percentualReajuste;
                    config.IdUsuário = idUsuário;
                    config.CodigoGrupo = grupo;
                    config.CodigoFamilia = familia;
                    config.PercentualAnterior = percentualAnterior;
                    config.ValorAnterior = valorAnterior;
                    config.SincronizaçãoPendente = true;
                    config.DataÚltimaAtualização = DateTimeOffset.Now;
                    config.Ativo = true;
                    
                    // Applies the base class's sync bookkeeping to the row just before it is
                    // written.
                    config.AtualizarDadosDaSincronização();
                    await _eldavoDb.ObterAsyncConnection().UpdateAsync(config);
                }
            }
            else
            {
                // Only an active global row is found here, so an inactive global row is not reused
                // and a new one is inserted.
                var config = await ObtemConfiguracaoDePrecoParaTodosProdutos();

                if (config is null)
                {
                    await _eldavoDb.ObterAsyncConnection().InsertAsync(new ConfiguraçãoPreço()
                    {
                        PercentualReajuste = percentualReajuste,
                        ValorReajuste = valorReajuste,
                        DataReajuste = DateTime.UtcNow,
                        PercentualAnterior = percentualAnterior,
                        ValorAnterior = valorAnterior,
                        IdUsuário = idUsuário,
                        CodigoGrupo = grupo,
                        CodigoFamilia = familia,
                        Ativo = true,
                        SincronizaçãoPendente = true,
                        DataÚltimaAtualização = DateTimeOffset.Now
                    });
                }
                else
                {
                    config.DataReajuste = DateTime.UtcNow;
                    config.ValorReajuste = valorReajuste;
                    config.PercentualReajuste = percentualReajuste;
                    config.IdUsuário = idUsuário;
                    // Both codes are cleared so the updated row stays global.
                    config.CodigoGrupo = null;
                    config.CodigoFamilia = null;
                    config.PercentualAnterior = percentualAnterior;
                    config.ValorAnterior = valorAnterior;
                    config.SincronizaçãoPendente = true;
                    config.DataÚltimaAtualização = DateTimeOffset.Now;
                    config.Ativo = true;

                    config.AtualizarDadosDaSincronização();

                    await _eldavoDb.ObterAsyncConnection().UpdateAsync(config);
                }
            }

            
        }

        /// <summary>
        /// Resets every row, active or not, to zero value and zero percentage, then inactivates it.
        /// Each row is written with its own UpdateAsync call and no transaction, so a failure
        /// partway leaves the earlier rows already changed.
        /// </summary>
        public async Task LimparConfiguraçãoDePreços()
        {
            var configs = await _eldavoDb.ObterAsyncConnection().Table<ConfiguraçãoPreço>().ToListAsync();

            

            foreach (var x in configs)
            {
                x.ValorReajuste = 0;
                x.PercentualReajuste = 0;
                x.Inativar();
                await _eldavoDb.ObterAsyncConnection().UpdateAsync(x);
                
            }
        }

        public async Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado()
        {
            // Single quotes in the user id are doubled before it is put into the SQL text, so that
            // it stays inside one string literal.
            string idUsuario = await _userSession.ObterSub();

            string query = $@"SELECT cpp.* FROM ConfiguracaoPreco cpp
                                   WHERE IdUsuario = '{idUsuario?.Replace("'", "''")}'
                                   ORDER BY cpp.RowVersion DESC
                                   LIMIT (1)";

            string maiorVersãoSincronizada = await ObterMaiorRowVersionAtravesDaQuery(query);

            return maiorVersãoSincronizada;
        }

        public async Task<IEnumerable<ConfiguraçãoPreço>> ObterRegistrosComSincronizaçãoPendente()
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            string idUsuário = await _userSession.ObterSub();

            var builder = new Dapper.SqlBuilder();
            var template = builder.AddTemplate(@"SELECT cpp.* FROM ConfiguracaoPreco cpp
                                                    /**where**/");
            // The ? markers are positional, so the order of these two Where calls must match the
            // order in which their values are passed as parameters.
            builder.Where("cpp.SincronizacaoPendente = ?", true);
            builder.Where("cpp.IdUsuario = ?", idUsuário);

            var registrosComSincronizaçãoPendente = await conn.QueryAsync<ConfiguraçãoPreço>(template.RawSql, template.ToSqliteNetParameters());

            return registrosComSincronizaçãoPendente;
        }
        public async Task<List<ConfiguraçãoPreço>> ObterConfiguraçãoDePreçosPorFamília(int IdFamilia)
        {
            try
            {
                var configuracao = await _eldavoDb.ObterAsyncConnection()
                .Table<ConfiguraçãoPreço>()
                .Where(a => a.CodigoFamilia == IdFamilia)
                .ToListAsync();

                // Sorted by Id descending so the most recently inserted row for the family comes
                // first.
                return configuracao.OrderByDescending(x => x.Id).ToList();
            }
            catch
            {
                // Returns null on failure, unlike the single-row lookups, which return an empty
                // instance.
                return null;
            }
           

            
        }

        /// <summary>
        /// Zeroes and inactivates every row for the family across all its groups, each row written
        /// separately.
        /// </summary>
        public async Task InativarConfiguraçãoPreçoPorFamilia(int IdFamilia)
        {
            SQLiteAsyncConnection conexao = _eldavoDb.ObterAsyncConnection();

            var configuracoes = await conexao
                .Table<ConfiguraçãoPreço>()
                .Where(a => a.CodigoFamilia == IdFamilia)
                .ToListAsync();

            foreach (var x in configuracoes)
            {
                x.ValorReajuste = 0;
                x.PercentualReajuste = 0;
                x.Inativar();
                await conexao.UpdateAsync(x);

            }
        }

        /// <summary>
        /// Same reset as above, limited to rows matching both the group and the family.
        /// </summary>
        public async Task InativarConfiguraçãoPreçoPorGrupoEFamilia(int IdGrupo, int idFamilia)
        {
            SQLiteAsyncConnection conexao = _eldavoDb.ObterAsyncConnection();

            var configuracoes = await conexao
                .Table<ConfiguraçãoPreço>()
                .Where(a => a.CodigoGrupo == IdGrupo && a.CodigoFamilia == idFamilia)
                .ToListAsync();

            foreach (var x in configuracoes)
            {
                x.ValorReajuste = 0;
                x.PercentualReajuste = 0;
                x.Inativar();
                await conexao.UpdateAsync(x);

            }
        }

        /// <summary>
        /// In spite of the name, only active rows are returned; any exception gives null.
        /// </summary>
        public async Task<List<ConfiguraçãoPreço>> ObterConfiguraçãoDePreçosSemFiltro()
        {
            try
            {
                var conexao = _eldavoDb.ObterAsyncConnection();

                var configuracoes = await conexao
                    .Table<ConfiguraçãoPreço>()
                    .Where(a => a.Ativo)
                    .ToListAsync();

                return configuracoes;
            }
            catch (Exception)
            {

                return null;
            }
        }
    }
}

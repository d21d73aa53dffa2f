/*
 * Keeps the links between custom catalogs and products in the local SQLite database and prepares
 * those products for display. Writes are upserts keyed by the pair of catalog id and product id:
 * the stored link is looked up first and its Id and RowVersion are copied onto the incoming
 * object, or a new comb Guid is generated, and sync data is refreshed before InsertOrReplace. Both
 * removal methods inactivate rows and mark them for sync instead of deleting them. Reads attach
 * price configurations from the two injected configuration repositories, and the last public
 * methods feed synchronization by limiting links to catalogs owned by the logged-in user.
 */
using AutoMapper;
using Dapper;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Extensions;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class CatálogoPersonalizadoProdutosRepositório : RepositórioSincronizável<CatálogoPersonalizadoProduto>, ICatálogoPersonalizadoProdutosRepositório, IRepositórioSincronizável<CatálogoPersonalizadoProduto>
    {
        /// <summary>
        /// Source of the price configurations filtered by group, family or product id.
        /// </summary>
        private readonly IConfiguraçõesRepositório _configuraçõesRepositório;
        /// <summary>
        /// Source of the price configuration looked up by product code and color code.
        /// </summary>
        private readonly IConfiguraçãoPreçoProdutosRepositório _configuraçãoPreçoProdutoRepositório;
        private readonly IMapper _mapper;

        public CatálogoPersonalizadoProdutosRepositório(IEldavoDb eldavoDb, IUserSession userSession, IConfiguraçõesRepositório configuraçõesRepositório, IConfiguraçãoPreçoProdutosRepositório configuraçãoPreçoProdutoRepositório, IMapper mapper) : base(eldavoDb, userSession)
        {
            _configuraçõesRepositório = configuraçõesRepositório;
            _configuraçãoPreçoProdutoRepositório = configuraçãoPreçoProdutoRepositório;
            _mapper = mapper;
        }

        /// <summary>
        /// Batch upsert run as one transaction, so an exception from any item rolls back all of
        /// them. It uses the synchronous connection passed to the lambda and, unlike the
        /// single-item path, leaves links that are already active untouched.
        /// </summary>
        public async Task InserirOuAtualizarProdutos(System.Collections.Generic.IEnumerable<CatálogoPersonalizadoProduto> produtosDoCatálogo)
        {
            var connection = _eldavoDb.ObterAsyncConnection();

            await connection.RunInTransactionAsync((conn) =>
            {
                foreach (var produto in produtosDoCatálogo)
                {
                    var produtoCatalogoInserido = conn.Find<CatálogoPersonalizadoProduto>(x => x.IdCatálogoPersonalizado == produto.IdCatálogoPersonalizado && x.IdProduto == produto.IdProduto);
                    // An active link for the same catalog and product is skipped entirely, so its
                    // stored data is not overwritten by the incoming object.
                    if (produtoCatalogoInserido?.Ativo == true)
                        continue;

                    // An inactive stored link is replaced by the incoming object. It keeps the
                    // stored Id and RowVersion so the same row is rewritten instead of a second
                    // link being added for the pair.
                    if (produtoCatalogoInserido is not null)
                    {
                        produto.Id = produtoCatalogoInserido.Id;
                        produto.RowVersion = produtoCatalogoInserido.RowVersion;
                    }
                    else
                        produto.Id = GuidCombGenerator.Generate();

                    produto.AtualizarDadosDeSincronização();

                    conn.InsertOrReplace(produto);
                }
            });
        }

        /// <summary>
        /// Single upsert outside any transaction. Unlike the batch overload, it overwrites an
        /// existing link whether or not that link is active.
        /// </summary>
        public virtual async Task InserirOuAtualizarProduto(CatálogoPersonalizadoProduto produto)
        {
            await TentarPreencherIdCatálogoPersonalizadoProduto(produto);
            produto.AtualizarDadosDeSincronização();
            await _eldavoDb.ObterAsyncConnection().InsertOrReplaceAsync(produto);
        }

        /// <summary>
        /// Saves items one at a time, each in its own write, so a failure partway through leaves
        /// the earlier items saved.
        /// </summary>
        public virtual async Task InserirOuAtualizarProdutos(System.Collections.Generic.List<CatálogoPersonalizadoProduto> produtos)
        {
            foreach (var produto in produtos)
                await InserirOuAtualizarProduto(produto);
        }

        public virtual async Task InserirOuAtualizarProdutos(System.Collections.Generic.List<ProdutoViewModel> produtos, Guid idCatalogoPersonalizado)
        {
            var produtosParaInserir = _mapper.Map<System.Collections.Generic.List<CatálogoPersonalizadoProduto>>(produtos);

            foreach (var produto in produtosParaInserir)
            {
                // The catalog id is set after mapping, so it replaces whatever the mapper produced
                // for every item.
                produto.IdCatálogoPersonalizado = idCatalogoPersonalizado;
                await InserirOuAtualizarProduto(produto);
            }
        }

        /// <summary>
        /// Returns the catalog's links, active and inactive, each with price configurations added
        /// to its ConfiguraçãoPreço collection. When there are no links, the configurations are
        /// never loaded and an empty list is returned.
        /// </summary>
        public virtual async Task<System.Collections.Generic.IEnumerable<CatálogoPersonalizadoProduto>> ObterProdutosDoCatálogoPersonalizado(Guid idCatálogoPersonalizado)
        {
            var produtosCatálogo = await _eldavoDb.ObterAsyncConnection()
                                                    .Table<CatálogoPersonalizadoProduto>()
                                                    .Where(x => x.IdCatálogoPersonalizado == idCatálogoPersonalizado)
                                                    .ToListAsync();

            if (produtosCatálogo.Any())
            {
                var todasConfiguracoesDePreco = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosSemFiltro();
                // The global configuration is the one with neither group nor family code.
                // FirstOrDefault gives null when none exists, and that null is added as well.
                var configuracaoGlobal = todasConfiguracoesDePreco.FirstOrDefault(a => a.CodigoGrupo == null && a.CodigoFamilia == null);

                foreach (var produtoCatálogo in produtosCatálogo)
                {
                    produtoCatálogo.ConfiguraçãoPreço.Add(configuracaoGlobal);

                    // Runs one product query per link, so N links cost N extra queries.
                    var produto = await _eldavoDb.ObterAsyncConnection()
                                                          .Table<Produto>()
                                                          .FirstOrDefaultAsync(a => a.Id == produtoCatálogo.IdProduto);

                    if (produto != null)
                    {
                        // Matches the product's CódigoTipo against the configuration's
                        // CodigoGrupo. For example, a product of type 7 receives the first
                        // configuration whose group code is 7, or null if there is none.
                        var configuraçãoDoProduto = todasConfiguracoesDePreco.FirstOrDefault(a => a.CodigoGrupo == produto.CódigoTipo);
                        produtoCatálogo.ConfiguraçãoPreço.Add(configuraçãoDoProduto);
                    }
                }
            }

            return produtosCatálogo;
        }

        /// <summary>
        /// Builds display view models from active links only. It reads both the full Produtos table
        /// and the ProdutosResumidos table, applies price data to each row and merges the two sets
        /// into a single list.
        /// </summary>
        public async Task<System.Collections.Generic.IEnumerable<ProdutoViewModel>> ObterProdutosDoCatálogoParaExibição(Guid idCatálogoPersonalizado)
        {
            var query = @"SELECT p.* FROM Produtos p
                                    INNER JOIN CatalogoPersonalizadoProdutos cpp ON p.Id = cpp.IdProduto
                                    WHERE cpp.IdCatalogoPersonalizado = ? AND cpp.Ativo = 1
                                    ORDER BY p.Titulo DESC";

            // The Guid is passed as a string to match how the positional ? parameter is compared
            // against the stored catalog id.
            var produtosCompletos = await _eldavoDb.ObterAsyncConnection().QueryAsync<Produto>(query, idCatálogoPersonalizado.ToString());

            // Info: Precisei passar as configurações de preço dinâmicamente uma a uma devido ter algumas propriedades
            // ignoradas no ORM.
            var todasConfiguracoesDePreco = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosSemFiltro();
            var configuracaoDePrecoParaTodosProdutos = todasConfiguracoesDePreco.FirstOrDefault(a => a.CodigoGrupo == null && a.CodigoFamilia == null);

            foreach (var produto in produtosCompletos)
            {
                // Each product costs two repository calls, one for its own price configuration and
                // one for the product and color configuration.
                var configuraçãoDePreço = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosPorProduto((int)produto.Id);
                // The global configuration is applied first and the product-specific one second.
                // Keep this order the same for both tables.
                produto.DefinirConfiguraçãoPreço(configuracaoDePrecoParaTodosProdutos);
                produto.DefinirConfiguraçãoPreço(configuraçãoDePreço);

                var configuraçãoPreçoProduto = await _configuraçãoPreçoProdutoRepositório.ObterConfiguraçãoPreçoProduto(produto.CódigoProduto, produto.CódigoCor);
                produto.DefinirConfiguraçãoPreçoProduto(configuraçãoPreçoProduto);
            }

            query = @"SELECT pr.* FROM ProdutosResumidos pr
                                INNER JOIN CatalogoPersonalizadoProdutos cpp ON pr.Id = cpp.IdProduto
                                WHERE cpp.IdCatalogoPersonalizado = ? AND cpp.Ativo = 1
                                ORDER BY pr.Titulo DESC";

            var produtosResumidos = await _eldavoDb.ObterAsyncConnection().QueryAsync<ProdutoResumido>(query, idCatálogoPersonalizado.ToString());

            foreach (var produto in produtosResumidos)
            {
                produto.DefinirConfiguraçãoPreço(configuracaoDePrecoParaTodosProdutos);

                var configuraçãoDePreço = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosPorProduto((int)produto.Id);
                produto.DefinirConfiguraçãoPreço(configuraçãoDePreço);

                var configuraçãoPreçoProduto = await _configuraçãoPreçoProdutoRepositório.ObterConfiguraçãoPreçoProduto(produto.CódigoProduto, produto.CódigoCor);
                produto.DefinirConfiguraçãoPreçoProduto(configuraçãoPreçoProduto);
            }

            // Full products come first in the concatenation and summarized ones after, before
            // duplicates are removed by IdProduto.
            var produtosVm = _mapper.Map<System.Collections.Generic.IEnumerable<ProdutoViewModel>>(produtosCompletos);

            produtosVm = produtosVm.Concat(_mapper.Map<System.Collections.Generic.IEnumerable<ProdutoViewModel>>(produtosResumidos));

            // The final sort by CódigoProduto replaces the Titulo DESC order from the SQL. Because
            // OrderBy is stable, rows with equal codes keep their earlier relative order.
            return IEnumerableExtensions.DistinctBy(produtosVm, x => x.IdProduto).OrderBy(x => x.CódigoProduto).ToList();
        }

        /// <summary>
        /// Soft-deletes every link of the catalog in one transactional update. A catalog with no
        /// links leads to no write.
        /// </summary>
        public async Task DeletarTodosProdutosDoCatálogo(Guid idCatálogoPersonalizado)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var produtosDoCatalogo = await conn.Table<CatálogoPersonalizadoProduto>().Where(x => x.IdCatálogoPersonalizado == idCatálogoPersonalizado).ToListAsync();

            if (produtosDoCatalogo.Any())
            {
                produtosDoCatalogo.ForEach(x =>
                {
                    x.Inativar();
                    x.AtualizarDadosDeSincronização();
                });
                await conn.UpdateAllAsync(produtosDoCatalogo, runInTransaction: true);
            }
        }

        /// <summary>
        /// Soft-deletes the single link found by catalog id and product id. Only those two fields
        /// of the argument are used, and when no link matches, nothing is written.
        /// </summary>
        public async Task DeletarProdutoDoCatálogo(CatálogoPersonalizadoProduto produtoDoCatálogo)
        {
            var produtoCatalogoParaDeletarNoBanco = await _eldavoDb.ObterAsyncConnection()
                                                                     .Table<CatálogoPersonalizadoProduto>()
                                                                     .Where(x => x.IdProduto == produtoDoCatálogo.IdProduto &&
                                                                                 x.IdCatálogoPersonalizado == produtoDoCatálogo.IdCatálogoPersonalizado)
                                                                     .FirstOrDefaultAsync();

            if (produtoCatalogoParaDeletarNoBanco is not null)
            {
                produtoCatalogoParaDeletarNoBanco.Inativar();
                produtoCatalogoParaDeletarNoBanco.AtualizarDadosDeSincronização();
                await _eldavoDb.ObterAsyncConnection().InsertOrReplaceAsync(produtoCatalogoParaDeletarNoBanco);
            }
        }

        /// <summary>
        /// Finds the highest RowVersion among links of catalogs owned by the logged-in user.
        /// </summary>
        public async Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado()
        {
            var sub = await _userSession.ObterSub();

            // Single quotes in the user id are doubled so the value stays inside the SQL string
            // literal. A null id interpolates as an empty string, so the query matches IdUsuario =
            // ''.
            var query = $@"SELECT cpp.* FROM CatalogoPersonalizadoProdutos cpp
                                    INNER JOIN CatalogosPersonalizados cp ON cp.Id = cpp.IdCatalogoPersonalizado
                                    WHERE cp.IdUsuario = '{sub?.Replace("'", "''")}'
                                    ORDER BY cpp.RowVersion DESC
                                    LIMIT(1)";

            var maiorRowVersion = await ObterMaiorRowVersionAtravesDaQuery(query);

            return maiorRowVersion;
        }

        /// <summary>
        /// Returns links with pending synchronization, limited to catalogs of the logged-in user
        /// through the join.
        /// </summary>
        public async Task<System.Collections.Generic.IEnumerable<CatálogoPersonalizadoProduto>> ObterRegistrosComSincronizaçãoPendente()
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var sub = await _userSession.ObterSub();

            var query = new SqlBuilder();
            var template = query.AddTemplate($@"SELECT cpp.* FROM CatalogoPersonalizadoProdutos cpp
                                                    INNER JOIN CatalogosPersonalizados cp ON cp.Id = cpp.IdCatalogoPersonalizado
                                                    /**where**/");

            // The ? placeholders are positional, so the parameter order follows the order of these
            // Where calls.
            query.Where("cpp.SincronizacaoPendente = ?", true);
            query.Where("cp.IdUsuario = ?", sub);

            var produtos = await conn.QueryAsync<CatálogoPersonalizadoProduto>(template.RawSql, template.ToSqliteNetParameters());

            return produtos;
        }

        /// <summary>
        /// Used only by the single-item upsert. It copies the stored Id and RowVersion when a link
        /// for the same catalog and product exists, otherwise it assigns a fresh comb Guid, so a
        /// following InsertOrReplace targets the existing row.
        /// </summary>
        private async Task TentarPreencherIdCatálogoPersonalizadoProduto(CatálogoPersonalizadoProduto produtoDoCatálogo)
        {
            var produtoDoCatalogoInserido = await _eldavoDb.ObterAsyncConnection()
                                                             .Table<CatálogoPersonalizadoProduto>()
                                                             .Where(x => x.IdProduto == produtoDoCatálogo.IdProduto &&
                                                                         x.IdCatálogoPersonalizado == produtoDoCatálogo.IdCatálogoPersonalizado)
                                                             .FirstOrDefaultAsync();

            if (produtoDoCatalogoInserido is not null)
            {
                produtoDoCatálogo.Id = produtoDoCatalogoInserido.Id;
                produtoDoCatálogo.RowVersion = produtoDoCatalogoInserido.RowVersion;
            }
            else
                produtoDoCatálogo.Id = GuidCombGenerator.Generate();
        }
    }
}

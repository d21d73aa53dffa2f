/*
 * Stores, updates and looks up products and their related rows (related sets, accessories, sizes,
 * similar items) in the local SQLite database, and also queries the remote API when the device has
 * internet access. Most read paths try one source first and fall back to the other: lookups by
 * product Id and text searches go online first and then local, while the lookup by product code
 * goes local first and then online. Each returned product is then filled with its color entry and
 * its price settings through a shared loader. Online failures are logged and turned into empty
 * lists or nulls rather than exceptions. The connection is fetched from the database wrapper on
 * each call rather than kept in a field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Dapper;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class ProdutosRepositório : IProdutosRepositório
    {
        private readonly IEldavoDb _eldavoDb;
        private readonly IConfiguraçõesRepositório _configuraçõesRepositório;
        private readonly IConfiguraçãoPreçoProdutosRepositório _configuraçãoPreçoProdutosRepositório;
        private readonly IEldavoAPIService _eldavoApiService;
        private readonly IConnectivity _connectivity;
        private readonly IMapper _mapper;
        private readonly IProdutosResumidosRepositório _produtosResumidosRepositório;
        private readonly IUserSession _userSession;
        private readonly EldavoAppCenterLogger _logger;
        /// <summary>
        /// Matches a search text made only of eight digits; the first six are read as the product
        /// code.
        /// </summary>
        private const string _padrãoCódigo8Dígitos = "^\\d{8}$";
        /// <summary>
        /// Matches a search text made only of ten digits; digits one to six and nine to ten are
        /// joined into a product Id.
        /// </summary>
        private const string _padrãoCódigo10Dígitos = "^\\d{10}$";

        public ProdutosRepositório(IEldavoDb eldavoDb, IConfiguraçõesRepositório configuraçõesRepositório,
            IConfiguraçãoPreçoProdutosRepositório configuraçãoPreçoProdutosRepositório, IEldavoAPIService eldavoApiService,
            IConnectivity connectivity, IMapper mapper, IProdutosResumidosRepositório produtosResumidosRepositório, IUserSession userSession,
            EldavoAppCenterLogger logger)
        {
            _eldavoDb = eldavoDb;
            _configuraçõesRepositório = configuraçõesRepositório;
            _configuraçãoPreçoProdutosRepositório = configuraçãoPreçoProdutosRepositório;
            _eldavoApiService = eldavoApiService;
            _connectivity = connectivity;
            _mapper = mapper;
            _produtosResumidosRepositório = produtosResumidosRepositório;
            _userSession = userSession;
            _logger = logger;
        }

        /// <summary>
        /// Writes the product, its child rows and one image-sync row in a single transaction, so a
        /// failure anywhere rolls back every row. Each InsertAll asks for its own transaction,
        /// which sqlite-net nests as a savepoint inside the outer one. Child collections that are
        /// null or empty are skipped.
        /// </summary>
        public async Task InserirProduto(Produto produto)
        {
            var sqliteConnection = _eldavoDb.ObterAsyncConnection();

            await sqliteConnection.RunInTransactionAsync(conn =>
            {
                conn.Insert(produto);
                if (produto.ConjuntosRelacionados?.Any() == true)
                {
                    conn.InsertAll(produto.ConjuntosRelacionados, runInTransaction: true);
                }

                if (produto.Acessórios?.Any() == true)
                {
                    conn.InsertAll(produto.Acessórios, runInTransaction: true);
                }

                if (produto.Tamanhos?.Any() == true)
                {
                    conn.InsertAll(produto.Tamanhos, runInTransaction: true);
                }

                if (produto.Similares?.Any() == true)
                {
                    conn.InsertAll(produto.Similares, runInTransaction: true);
                }

                conn.Insert(new ProdutoImagemSincronização { IdProduto = produto.Id });
            });
        }

        /// <summary>
        /// Tries a plain insert and switches to an update only when SQLite reports a constraint
        /// violation, for example a key that already exists. Because the insert runs in one
        /// transaction, a constraint failure on any child row also rolls back the product row
        /// before the update runs. Any other SQLiteException is caught here and not rethrown.
        /// </summary>
        public async Task InserirOuAtualizarProduto(Produto produto)
        {
            try
            {
                await InserirProduto(produto);
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Constraint)
                {
                    await AtualizarProduto(produto);
                }
            }
        }

        /// <summary>
        /// Updates the product row, then replaces each related set: every stored row for the
        /// product is deleted and the given rows are inserted. This all happens in one transaction,
        /// so the related sets are never left half-replaced. Related sets are found by
        /// IdProdutoRelacionado and similar items by IdProdutoSimilar, while accessories and sizes
        /// are found by IdProduto.
        /// </summary>
        public async Task AtualizarProduto(Produto produto)
        {
            var sqliteConnection = _eldavoDb.ObterAsyncConnection();

            await sqliteConnection.RunInTransactionAsync(conn =>
            {
                conn.Update(produto);

                //Atualiza conjuntos relacionados
                var conjuntosRelacionados = conn
                    .Table<ConjuntoRelacionado>()
                    .Where(x => x.IdProdutoRelacionado == produto.Id)
                    .ToList();

                AtualizarEntidadesRelacionadasDoProduto(conn, conjuntosRelacionados, produto.ConjuntosRelacionados);

                var acessórios = conn
                    .Table<ProdutoAcessório>()
                    .Where(x => x.IdProduto == produto.Id)
                    .ToList();

                AtualizarEntidadesRelacionadasDoProduto(conn, acessórios, produto.Acessórios);

                var produtosTamanhos = conn
                    .Table<ProdutoTamanho>()
                    .Where(x => x.IdProduto == produto.Id)
                    .ToList();

                AtualizarEntidadesRelacionadasDoProduto(conn, produtosTamanhos, produto.Tamanhos);

                var produtosSimilares = conn
                    .Table<ProdutoSimilar>()
                    .Where(x => x.IdProdutoSimilar == produto.Id)
                    .ToList();

                AtualizarEntidadesRelacionadasDoProduto(conn, produtosSimilares, produto.Similares);

                // A new image-sync row is added on every update, the same as on insert.
                conn.Insert(new ProdutoImagemSincronização { IdProduto = produto.Id });
            });
        }

        /// <summary>
        /// Deletes every stored row, not just the ones that were dropped, and then inserts the full
        /// new set, so the result matches the given collection exactly. A null or empty collection
        /// leaves no rows. Delete works through the primary key of T, so T must have one mapped.
        /// </summary>
        private void AtualizarEntidadesRelacionadasDoProduto<T>(SQLiteConnection conn, IList<T> itensNoBanco, IEnumerable<T> itens)
        {
            //Apaga os itens que existiam no banco e foram retirados na atualização
            if (itensNoBanco is not null && itensNoBanco.Any())
            {
                foreach (var item in itensNoBanco)
                {
                    conn.Delete(item);
                }
            }

            //Adiciona os itens que foram passado para atualizar
            if (itens is not null && itens.Any())
            {
                conn.InsertAll(itens, runInTransaction: true);
            }
        }

        /// <summary>
        /// Returns the highest CódigoSync among stored products, or 0 when the table is empty.
        /// </summary>
        public async Task<int> ObterCódigoSyncMaisRecente()
        {
            var sqliteConnection = _eldavoDb.ObterAsyncConnection();

            var produto = await sqliteConnection.Table<Produto>().OrderByDescending(x => x.CódigoSync).FirstOrDefaultAsync();

            return produto?.CódigoSync ?? 0;
        }

        /// <summary>
        /// Returns an empty list when there is no internet or the API call fails, so callers cannot
        /// tell an offline state from an empty result. Related entities are loaded only when the
        /// mapped list has items.
        /// </summary>
        public async Task<IEnumerable<Produto>> ObterProdutosOnlineFiltros(ProdutosRequestDTO produtosRequestDTO, int páginaAtual = 1, int quantidadePorPágina = 50)
        {
            if (_connectivity.NetworkAccess is NetworkAccess.Internet)
            {
                try
                {
                    var result = await _eldavoApiService.ObterProdutosResumidoFiltros(produtosRequestDTO);
                    var produtos = _mapper.Map<IList<Produto>>(result.Produtos);

                    if (produtos.Any())
                    {
                        await CarregarEntidadesRelacionadasDaListaDeProdutos(produtos);
                    }

                    return produtos;
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                }
            }

            return new List<Produto>();
        }

        /// <summary>
        /// Returns null when offline, when the call fails, or when the API returns nothing.
        /// </summary>
        public async Task<PromocaoProdutoBaseDTO> ObterProdutosPromocao(int promocaoId)
        {
            if (_connectivity.NetworkAccess is NetworkAccess.Internet)
            {
                try
                {
                    var result = await _eldavoApiService.ObterProdutosPromocao(promocaoId);

                    if (result is not null)
                    {
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the SQL from optional filters. Each filter that is null or empty adds no clause.
        /// Paging is one-based: page 3 with 50 items per page gives LIMIT 50 OFFSET 100.
        /// </summary>
        public async Task<IEnumerable<Produto>> ObterProdutos(
            int páginaAtual = 1,
            int quantidadePorPágina = 50
            , IEnumerable<int> filtroTiposProduto = null
            , IEnumerable<int?> filtroEstilo = null
            , IEnumerable<int> filtroFamílias = null
            , TipoOrdenaçãoEnum tipoOrdenação = TipoOrdenaçãoEnum.DataEntradaLinha
            , bool somenteCatálogo = false
            , IEnumerable<int> coleção = null
            , IEnumerable<FiltroMaisFiltrosViewModel> maisFiltros = null
            , bool exibirApenasProdutosComImagemBaixada = false)
        {
            var sqliteConnection = _eldavoDb.ObterAsyncConnection();

            var sb = new SqlBuilder();

            // The template reads the builder's clauses only when RawSql is read, so the Where and
            // OrderBy calls made below still reach the query as long as they run before that
            // point.
            var template = sb.AddTemplate(@$"SELECT * FROM Produtos p
                                                /**where**/
                                                /**orderby**/
                                                LIMIT {quantidadePorPágina} OFFSET {(páginaAtual - 1) * (quantidadePorPágina)}");

            // Keeps only products with no row in ProdutoImagemSync. InserirProduto and
            // AtualizarProduto add a ProdutoImagemSincronização row for every product they write.
            if (exibirApenasProdutosComImagemBaixada)
                sb.Where($"p.Id not in (SELECT s.IdProduto from ProdutoImagemSync s)");

            if (filtroTiposProduto?.Any() == true)
            {
                // When both type and style filters are given, the two OrWhere clauses are grouped
                // with OR, so a product matches by type or by style. The other filters are still
                // combined with AND.
                if (filtroEstilo?.Any() == true)
                {
                    var tipoProdutos = string.Join(",", filtroTiposProduto);
                    var estilos = string.Join(",", filtroEstilo);

                    sb.OrWhere($"p.CodigoTipo IN ({tipoProdutos})");
                    sb.OrWhere($"p.CodigoEstilo IN ({estilos})");
                }
                else
                {
                    var tipoProdutos = string.Join(",", filtroTiposProduto);

                    sb.Where($"p.CodigoTipo IN ({tipoProdutos})");
                }
            }
            else
            {
                if (filtroEstilo?.Any() == true)
                {
                    var estilos = string.Join(",", filtroEstilo);

                    sb.Where($"p.CodigoEstilo IN ({estilos})");
                }
            }

            if (filtroFamílias?.Any() == true)
            {
                var familias = string.Join(",", filtroFamílias);
                sb.Where($"p.CodigoFamilia IN ({familias})");
            }

            if (somenteCatálogo)
            {
                sb.Where($"p.Catalogo IN ({1})");
            }

            if (coleção?.Count() > 0)
            {
                sb.Where($"p.CodigoCampanha IN ({string.Join(",", coleção)})");
            }

            // The three extra filters are each checked on their own, so choosing several of them
            // narrows the result with AND.
            if (maisFiltros?.Any(x => x.Chave == TipoMaisFiltros.Masculino) == true)
            {
                sb.Where($"p.Sexo IN ({2},{3})");
            }

            if (maisFiltros?.Any(x => x.Chave == TipoMaisFiltros.Religioso) == true)
            {
                sb.Where($"p.CodigoTema IN ({3})");
            }

            if (maisFiltros?.Any(x => x.Chave == TipoMaisFiltros.Infantil) == true)
            {
                sb.Where($"p.Infantil IN ({1})");
            }

            // The builder is changed in place, and the returned reference is the same object.
            sb = AplicaOrdenação(tipoOrdenação, sb);

            // The values in the filters are written straight into the SQL text, so this query
            // passes no parameters.
            var listaProdutos = await sqliteConnection.QueryAsync<Produto>(template.RawSql);

            if (listaProdutos.Any())
            {
                await CarregarEntidadesRelacionadasDaListaDeProdutos(listaProdutos);
            }

            return listaProdutos;
        }

        /// <summary>
        /// Adds the chosen sort and, for every sort other than DataEntradaLinha, a second sort by
        /// DataEntradaLinha descending. Ties are then broken by the newest entry. For example,
        /// PreçoCrescente gives "p.Preco asc, p.DataEntradaLinha desc". A value not handled by the
        /// switch ends up sorted only by DataEntradaLinha descending.
        /// </summary>
        private SqlBuilder AplicaOrdenação(TipoOrdenaçãoEnum tipoOrdenação, SqlBuilder sqlBuilder)
        {
            switch (tipoOrdenação)
            {
                case TipoOrdenaçãoEnum.DataEntradaLinha:
                    sqlBuilder.OrderBy("p.DataEntradaLinha desc");
                    break;
                case TipoOrdenaçãoEnum.CódigoProdutoCrescente:
                    sqlBuilder.OrderBy("p.CodigoProduto asc");
                    break;
                case TipoOrdenaçãoEnum.CódigoProdutoDecrescente:
                    sqlBuilder.OrderBy("p.CodigoProduto desc");
                    break;
                case TipoOrdenaçãoEnum.PreçoCrescente:
                    sqlBuilder.OrderBy("p.Preco asc");
                    break;
                case TipoOrdenaçãoEnum.PreçoDecrescente:
                    sqlBuilder.OrderBy("p.Preco desc");
                    break;
                default:
                    break;
            }

            if (tipoOrdenação is not TipoOrdenaçãoEnum.DataEntradaLinha)
            {
                sqlBuilder.OrderBy("p.DataEntradaLinha desc");
            }

            return sqlBuilder;
        }

        /// <summary>
        /// Null or empty text returns an empty list at once. Otherwise the trimmed text is searched
        /// online. An empty online result is replaced by the local search, and when offline the
        /// list is extended with summarized products.
        /// </summary>
        public async Task<IEnumerable<Produto>> PesquisarProdutos(string textoDaBusca, int página = 0, int quantidadePorPágina = 0)
        {
            if (string.IsNullOrEmpty(textoDaBusca))
                return new List<Produto>(); 

            textoDaBusca = textoDaBusca.Trim();

            //Tentar pesquisar primero online
            var listaProdutos = await TentarPesquisarProdutosOnline(textoDaBusca, página, quantidadePorPágina);

            // Also reached when online but the API found nothing, so local data can still answer
            // in that case.
            if (listaProdutos == null || !listaProdutos.Any())
            {
                listaProdutos = await PesquisarProdutosOffline(textoDaBusca);
            }

            //Se estiver offline pesquisa, tenta completar pelos produto resumidos
            if (_connectivity.NetworkAccess is not NetworkAccess.Internet)
            {
                // The merge only happens offline. When an online search returns results,
                // summarized products are never added.
                var produtosResumidos = await _produtosResumidosRepositório.PesquisarProdutosResumidos(textoDaBusca);

                if (produtosResumidos.Any())
                {
                    //Adicona produtos resumidos no retorno da busca offline
                    var produtos = _mapper.Map<List<Produto>>(produtosResumidos);

                    // Adds a summarized product only when no product with the same Id is already
                    // in the list, so each Id appears once.
                    foreach (var produtoResumido in produtos)
                    {
                        if (!listaProdutos.Any(x => x.Id == produtoResumido.Id))
                        {
                            listaProdutos.Add(produtoResumido);
                        }
                    }
                }
            }

            // Related entities are loaded once for the merged list, covering the online, local and
            // summarized results together.
            if (listaProdutos.Any())
            {
                await CarregarEntidadesRelacionadasDaListaDeProdutos(listaProdutos);
            }

            return listaProdutos;
        }

        /// <summary>
        /// Asks the API for products that match the keywords, along with their stock. The request
        /// is always built with (0, 50), whatever página and quantidadePorPágina are given. When
        /// offline or on any exception it returns an empty list, which makes PesquisarProdutos try
        /// the local search.
        /// </summary>
        private async Task<IList<Produto>> TentarPesquisarProdutosOnline(string textoDaBusca, int página = 0, int quantidadePorPágina = 0)
        {
            if (_connectivity.NetworkAccess is NetworkAccess.Internet)
            {
                try
                {
                    ProdutosRequestDTO produtosDTO = new ProdutosRequestDTO(0, 50)
                    {
                        keyWords = textoDaBusca,
                        obterEstoque = true
                    };

                    var result = await _eldavoApiService.ObterProdutosResumidoFiltros(produtosDTO);
                    var produtos = _mapper.Map<IList<Produto>>(result.Produtos);

                    return produtos;
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                }
            }

            return new List<Produto>();
        }

        /// <summary>
        /// Picks one of three local searches from the shape of the text. Eight digits search by
        /// product code. Ten digits search by Id. Anything else runs a keyword search.
        /// </summary>
        private async Task<IList<Produto>> PesquisarProdutosOffline(string textoDaBusca)
        {
            var sqliteConnection = _eldavoDb.ObterAsyncConnection();

            if (System.Text.RegularExpressions.Regex.IsMatch(textoDaBusca, _padrãoCódigo8Dígitos))
            {
                // For "12345678" the first six characters give code 123456. The last two digits
                // are not used.
                var código6Dígitos = int.Parse(textoDaBusca.Substring(0, 6));

                var produtos = await sqliteConnection
                    .Table<Produto>()
                    .Where(x => x.CódigoProduto == código6Dígitos)
                    .ToListAsync();

                return produtos;
            }

            if (System.Text.RegularExpressions.Regex.IsMatch(textoDaBusca, _padrãoCódigo10Dígitos))
            {
                // For "1234567890", characters 0 to 5 give "123456" and characters 8 to 9 give
                // "90", so the search is for Id 12345690. Characters 6 and 7 are skipped. This
                // matches the Id layout used elsewhere in this class: six code digits followed by
                // two color digits.
                var parteCódigoProdutoCodigoCorTexto = textoDaBusca.Substring(0, 6);
                var parteCodigoCorTexto = textoDaBusca.Substring(8, 2);

                var códigoBusca = int.Parse(parteCódigoProdutoCodigoCorTexto + parteCodigoCorTexto);

                var produtos = await sqliteConnection
                    .Table<Produto>()
                    .Where(x => x.Id == códigoBusca)
                    .ToListAsync();

                return produtos;
            }

            // Splitting on single spaces can give empty pieces when there are repeated spaces;
            // those pieces are removed here.
            var termosDePesquisa = textoDaBusca.Split(' ').Where(x => !string.IsNullOrWhiteSpace(x));

            var sb = new SqlBuilder();

            // TituloCompleto joins the title, the description, the color description and the
            // product code. Coalesce keeps a missing title, description or unmatched color from
            // turning the whole string into NULL.
            var templateProdutos = sb.AddTemplate("SELECT p.*, (coalesce(p.Titulo,'')  || ' ' || coalesce(p.Descricao, '') || ' ' || coalesce(c.Descricao, '') || ' ' || p.CodigoProduto) as TituloCompleto FROM Produtos p /**leftjoin**/ /**where**/");

            // A left join keeps products whose CodigoCor has no matching color row.
            sb.LeftJoin("CoresLetrasSantos c on c.Id = p.CodigoCor");

            foreach (var termo in termosDePesquisa)
            {
                // Each term becomes its own AND clause, so a product must contain every term
                // somewhere in TituloCompleto. The terms are bound as parameters.
                sb.Where("TituloCompleto LIKE ?", $"%{termo}%");
            }

            var listaProdutos = await sqliteConnection.QueryAsync<Produto>(templateProdutos.RawSql, templateProdutos.ToSqliteNetParameters());

            return listaProdutos;
        }

        public async Task<IEnumerable<ProdutoTamanho>> ObterTamanhos(long idProduto)
        {
            var sqliteConnection = _eldavoDb.ObterAsyncConnection();

            var produtoTamanhos = await sqliteConnection.Table<ProdutoTamanho>()
                .Where(x => x.IdProduto == idProduto)
                .ToListAsync();

            return produtoTamanhos;
        }

        public async Task<IEnumerable<ProdutoSimilar>> ObterProdutosSimilares(long idProduto)
        {
            var sqliteConnection = _eldavoDb.ObterAsyncConnection();

            var produtosSimilares = await sqliteConnection.Table<ProdutoSimilar>()
                .Where(x => x.IdProdutoSimilar == idProduto)
                .ToListAsync();

            return produtosSimilares;
        }

        public async Task<int> ObterTotalProdutos()
        {
            return await _eldavoDb.ObterAsyncConnection().Table<Produto>().CountAsync();
        }

        /// <summary>
        /// Returns the other local products that share the code, leaving out the given Id.
        /// </summary>
        public async Task<IEnumerable<Produto>> ObterOutrasCoresDoProduto(long idProdutoOriginal, int códigoProduto)
        {
            var outrasCoresDoProduto = await _eldavoDb.ObterAsyncConnection().Table<Produto>()
                .Where(x => x.CódigoProduto == códigoProduto && x.Id != idProdutoOriginal)
                .ToListAsync();

            return outrasCoresDoProduto;
        }

        /// <summary>
        /// Tries the API first. If that gives no product, it reads the product locally by primary
        /// key. FindAsync gives null when the Id is not stored, and the loader below does nothing
        /// for a null product, so the method then returns null.
        /// </summary>
        public async Task<Produto> ObterProduto(long idProduto)
        {
            var produto = await TentarObterProdutoOnline(idProduto);

            if (produto is null)
            {
                produto = await _eldavoDb.ObterAsyncConnection().FindAsync<Produto>(idProduto);

                var todasConfiguracoesDePrecoSemFiltro = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosSemFiltro();

                await CarregarEntidadesRelacionadasDoProduto(produto, todasConfiguracoesDePrecoSemFiltro, tentarRecarregarEntidadesRelacionadas: true, buscaPreco: true);
            }

            return produto;
        }

        /// <summary>
        /// Same fallback as ObterProduto, but the online step searches the API using the Id as text
        /// instead of requesting by product code.
        /// </summary>
        public async Task<Produto> ObterProdutoIdProduto(long idProduto)
        {
            var produto = await TentarObterProdutoOnlineIdProduto(idProduto);

            if (produto is null)
            {
                produto = await _eldavoDb.ObterAsyncConnection().FindAsync<Produto>(idProduto);

                var todasConfiguracoesDePrecoSemFiltro = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosSemFiltro();

                await CarregarEntidadesRelacionadasDoProduto(produto, todasConfiguracoesDePrecoSemFiltro, tentarRecarregarEntidadesRelacionadas: true, buscaPreco: true);
            }

            return produto;
        }

        /// <summary>
        /// Lists local products that have an active per-product price setting for the user returned
        /// by ObterSub. They are sorted by title from Z to A.
        /// </summary>
        public async Task<IEnumerable<Produto>> ObterProdutosComConfiguraçãoPreçoProdutoAtivos()
        {
            var userSub = await _userSession.ObterSub();

            var sb = new SqlBuilder();

            var templateProdutosComConfiguraçãoPreço = sb.AddTemplate("SELECT p.* FROM Produtos p /**innerjoin**/ /**where**/ /**orderby**/");

            // Matches the first six characters of the Id to CodigoProduto and the next two
            // characters, read as a number, to CodigoCor. A null CodigoCor counts as 0. For
            // example, Id 12345690 matches code "123456" with color 90.
            sb.InnerJoin($"ConfiguracaoPrecoProdutos cpp ON {"substr(p.Id,1,6)"}=cpp.CodigoProduto AND {"CAST(substr(p.Id,7,2) AS INTEGER)"}=ifnull(cpp.CodigoCor, 0)");
            sb.Where($"cpp.Ativo == 1");
            sb.Where($"cpp.IdUsuario == ?", userSub);
            sb.OrderBy($"p.Titulo DESC");

            var produtosComConfiguraçãoPreço = await _eldavoDb.ObterAsyncConnection().QueryAsync<Produto>(templateProdutosComConfiguraçãoPreço.RawSql, templateProdutosComConfiguraçãoPreço.ToSqliteNetParameters());

            await CarregarEntidadesRelacionadasDaListaDeProdutos(produtosComConfiguraçãoPreço);

            return produtosComConfiguraçãoPreço;
        }

        /// <summary>
        /// Derives the product code by integer division. For example, 12345690 / 100 gives 123456.
        /// It then requests up to 50 products with that code and keeps the one with the exact Id.
        /// The others are attached as its other colors. Returns null when offline, when no product
        /// has that Id, or on any exception, which tells the caller to fall back to local data.
        /// </summary>
        private async Task<Produto> TentarObterProdutoOnline(long idProduto)
        {
            if (this._connectivity.NetworkAccess is NetworkAccess.Internet)
            {
                try
                {
                    var codigoProduto = idProduto / 100;

                    var result = await this._eldavoApiService.ObterProdutos(1, 50, default, default, codigoProduto, default, true, true);
                    var produtosCor = _mapper.Map<IList<Produto>>(result.Produtos);

                    var produto = produtosCor.FirstOrDefault(x => x.Id == idProduto);

                    if (produto is not null)
                    {
                        var outrasCores = produtosCor.Where(x => x.Id != idProduto);
                        produto.AdicionarOutrasCores(outrasCores);

                        var todasConfiguracoesDePrecoSemFiltro = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosSemFiltro();

                        await CarregarEntidadesRelacionadasDoProduto(produto, todasConfiguracoesDePrecoSemFiltro, tentarRecarregarEntidadesRelacionadas: true, buscaPreco: true);
                    }

                    return produto;
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Searches the API with the Id as text. It then keeps the exact match and attaches the
        /// rest as other colors, the same way TentarObterProdutoOnline does.
        /// </summary>
        private async Task<Produto> TentarObterProdutoOnlineIdProduto(long idProduto)
        {
            if (this._connectivity.NetworkAccess is NetworkAccess.Internet)
            {
                try
                {
                    var result = await this._eldavoApiService.PesquisarProdutos(idProduto.ToString(), 0, 0);
                    var produtosCor = _mapper.Map<IList<Produto>>(result.Produtos);

                    var produto = produtosCor.FirstOrDefault(x => x.Id == idProduto);

                    if (produto is not null)
                    {
                        var outrasCores = produtosCor.Where(x => x.Id != idProduto);
                        produto.AdicionarOutrasCores(outrasCores);

                        var todasConfiguracoesDePrecoSemFiltro = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosSemFiltro();

                        await CarregarEntidadesRelacionadasDoProduto(produto, todasConfiguracoesDePrecoSemFiltro, tentarRecarregarEntidadesRelacionadas: true, buscaPreco: true);
                    }

                    return produto;
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the first product returned for the code and attaches the remaining ones as its
        /// other colors. When offline or on any exception it returns null.
        /// </summary>
        private async Task<Produto> TentarObterPrimeiroProdutoOnline(int códigoProduto)
        {
            if (this._connectivity.NetworkAccess is NetworkAccess.Internet)
            {
                try
                {
                    var result = await this._eldavoApiService.ObterProdutos(1, 50, default, default, códigoProduto, default, true, true);
                    var produtosCor = _mapper.Map<IList<Produto>>(result.Produtos);

                    var produto = produtosCor.FirstOrDefault();

                    var outrasCores = produtosCor.Where(x => x.Id != produto.Id);
                    produto.AdicionarOutrasCores(outrasCores);

                    var todasConfiguracoesDePrecoSemFiltro = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosSemFiltro();

                    await CarregarEntidadesRelacionadasDoProduto(produto, todasConfiguracoesDePrecoSemFiltro, tentarRecarregarEntidadesRelacionadas: true, buscaPreco: true);

                    return produto;
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Checks local data first and takes the product with the lowest Id for the code. It goes
        /// online only when nothing is stored locally. A product found online has its related
        /// entities loaded inside TentarObterPrimeiroProdutoOnline, so only the local branch loads
        /// them here.
        /// </summary>
        public async Task<Produto> ObterPrimeiroProdutoPorCódigo(int códigoProduto)
        {
            var produto = await _eldavoDb.ObterAsyncConnection().Table<Produto>()
                .Where(x => x.CódigoProduto == códigoProduto)
                .OrderBy(x => x.Id)
                .FirstOrDefaultAsync();

            if (produto is null)
            {
                produto = await TentarObterPrimeiroProdutoOnline(códigoProduto);
            }
            else
            {
                var todasConfiguracoesDePrecoSemFiltro = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosSemFiltro();

                await CarregarEntidadesRelacionadasDoProduto(produto, todasConfiguracoesDePrecoSemFiltro, tentarRecarregarEntidadesRelacionadas: true, buscaPreco: true);
            }

            return produto;
        }

        /// <summary>
        /// Loads the whole color table, the per-product price settings for all the codes, and the
        /// general price settings once for the batch. Each product is then matched in memory, which
        /// avoids a query per product. buscaPreco is false so the loader uses the preloaded
        /// per-product setting.
        /// </summary>
        private async Task CarregarEntidadesRelacionadasDaListaDeProdutos(IList<Produto> listaProdutos)
        {
            var coresLetrasSantos = await _eldavoDb.ObterAsyncConnection().Table<CorLetraSanto>().ToListAsync();

            var códigosProduto = listaProdutos.Select(x => x.CódigoProduto).ToList();

            var configuraçãoPreçoProduto = await _configuraçãoPreçoProdutosRepositório.ObterConfiguraçãoPreçoProduto(códigosProduto);

            var configuracoesDePreco = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosSemFiltro();

            foreach (var produto in listaProdutos)
            {
                await CarregarEntidadesRelacionadasDoProduto(
                    produto,
                    configuracoesDePreco,
                    coresLetrasSantos.FirstOrDefault(x => x.Id == produto.CódigoCor),
                    configuraçãoPreçoProduto.FirstOrDefault(x => x.CódigoProduto == produto.CódigoProduto && x.CódigoCor == produto.CódigoCor),
                    buscaPreco: false);
            }
        }

        /// <summary>
        /// Fills the color entry and the price settings of one product. Every step checks for a
        /// null product, so a null product simply passes through. The color is reloaded from the
        /// database only when none was supplied and tentarRecarregarEntidadesRelacionadas is set.
        /// With buscaPreco set, the per-product price setting is always queried again and the
        /// configuraçãoPreçoProduto argument is ignored.
        /// </summary>
        private async Task CarregarEntidadesRelacionadasDoProduto(Produto produto, List<ConfiguraçãoPreço> todasConfiguracoesDePrecoSemFiltro,
            CorLetraSanto corLetraSantoPréCarregada = null, ConfiguraçãoPreçoProduto configuraçãoPreçoProduto = null,
            bool tentarRecarregarEntidadesRelacionadas = false, bool buscaPreco = true)
        {
            if (produto?.CódigoCor is not null)
            {
                var corLetraSanto = corLetraSantoPréCarregada;

                if (corLetraSanto is null && tentarRecarregarEntidadesRelacionadas)
                {
                    corLetraSanto = await _eldavoDb.ObterAsyncConnection()
                    .Table<CorLetraSanto>()
                    .FirstOrDefaultAsync(x => x.Id == produto.CódigoCor);
                }

                // When the product has a color code, CorLetraSanto is assigned even if no color
                // was found, which leaves it null.
                produto.CorLetraSanto = corLetraSanto;
            }

            // The base setting is the first one with neither CodigoGrupo nor CodigoFamilia.
            // Settings that have only CodigoFamilia are never picked by either lookup in this
            // method.
            var configuraçãoPreçoBase = todasConfiguracoesDePrecoSemFiltro?.FirstOrDefault(a =>
                            !(a.CodigoGrupo.HasValue || a.CodigoFamilia.HasValue));

            if (produto is not null && todasConfiguracoesDePrecoSemFiltro is not null)
            {
                // Applies the base setting first and then the setting whose CodigoGrupo equals the
                // product's CódigoTipo. Either one may be null when no setting matches.
                produto.DefinirConfiguraçãoPreço(configuraçãoPreçoBase);

                produto.DefinirConfiguraçãoPreço(todasConfiguracoesDePrecoSemFiltro.FirstOrDefault(a => a.CodigoGrupo == produto.CódigoTipo));
            }

            if (produto is not null)
            {
                if (buscaPreco)
                {
                    configuraçãoPreçoProduto =
                        await _configuraçãoPreçoProdutosRepositório.ObterConfiguraçãoPreçoProduto(produto.CódigoProduto, produto.CódigoCor);

                    produto.DefinirConfiguraçãoPreçoProduto(configuraçãoPreçoProduto);
                }
                else
                {
                    produto.DefinirConfiguraçãoPreçoProduto(configuraçãoPreçoProduto);
                }
            }
        }

        public async Task<IEnumerable<ConjuntoRelacionado>> ObterConjuntosRelacionados(long idProduto)
        {
            var sqliteConnection = _eldavoDb.ObterAsyncConnection();

            var conjuntosRelacionados = await sqliteConnection.Table<ConjuntoRelacionado>()
                .Where(x => x.IdProdutoRelacionado == idProduto)
                .ToListAsync();

            return conjuntosRelacionados;
        }

        /// <summary>
        /// Returns at most five products. When offline, on failure, or when the API returns null,
        /// it returns null rather than an empty list, so callers must check for null.
        /// </summary>
        public async Task<IEnumerable<Produto>> ObterProdutosCompradosTambem(long produtoId)
        {
            if (this._connectivity.NetworkAccess is NetworkAccess.Internet)
            {
                try
                {
                    var produtosDTO = await _eldavoApiService.ObterProdutosCompradosTambem(produtoId);

                    if (produtosDTO is not null)
                    {
                        return _mapper.Map<IList<Produto>>(produtosDTO.Take(5));
                    }
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Same rules as ObterProdutosCompradosTambem: at most five products, and null when
        /// offline, on failure or with no data.
        /// </summary>
        public async Task<IEnumerable<Produto>> ObterProdutosCompradoJuntoKit(long produtoId)
        {
            if (this._connectivity.NetworkAccess is NetworkAccess.Internet)
            {
                try
                {
                    var produtosDTO = await _eldavoApiService.ObterProdutosCompradoJuntoKit(produtoId);

                    if (produtosDTO is not null)
                    {
                        return _mapper.Map<IList<Produto>>(produtosDTO.Take(5));
                    }
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Empties the product table and four child tables with separate calls, not in one
        /// transaction. Image-sync rows and price settings are not cleared here.
        /// </summary>
        public async Task TruncateTable()
        {
            await _eldavoDb.ObterAsyncConnection().DeleteAllAsync<Produto>();
            await _eldavoDb.ObterAsyncConnection().DeleteAllAsync<ProdutoAcessório>();
            await _eldavoDb.ObterAsyncConnection().DeleteAllAsync<ProdutoTamanho>();
            await _eldavoDb.ObterAsyncConnection().DeleteAllAsync<ProdutoSimilar>();
            await _eldavoDb.ObterAsyncConnection().DeleteAllAsync<ConjuntoRelacionado>();
        }
    }
}

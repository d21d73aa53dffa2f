/*
 * Keeps a local SQLite table of summarized products and answers the searches and lookups run
 * against it. Writes are upserts: an insert is tried first and falls back to an update when SQLite
 * reports a constraint violation. Search text is sent to one of two paths: an exact Id lookup when
 * it is all digits, or an AND of LIKE filters otherwise. Single-product and price-configured
 * lookups then call CarregarEntidadesRelacionadasDoProduto, which fills in the colour entity and
 * the two price configurations from the injected repositories.
 */
using System.Linq;
using Dapper;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using SQLite;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class ProdutosResumidosRepositório : IProdutosResumidosRepositório
    {
        private readonly IEldavoDb _eldavoDb;
        private readonly IConfiguraçõesRepositório _configuraçõesRepositório;
        private readonly IConfiguraçãoPreçoProdutosRepositório _configuraçãoPreçoProdutosRepositório;
        private readonly IUserSession _userSession;
        /// <summary>
        /// Whole-string patterns: only exactly 8 or exactly 10 digits match, so "1012690" or
        /// "10126909 " (untrimmed) fall through to the partial-term search.
        /// </summary>
        private const string _padrãoCódigo8Dígitos = "^\\d{8}$";
        private const string _padrãoCódigo10Dígitos = "^\\d{10}$";

        public ProdutosResumidosRepositório(IEldavoDb eldavoDb,
                                            IConfiguraçõesRepositório configuraçõesRepositório,
                                            IConfiguraçãoPreçoProdutosRepositório configuraçãoPreçoProdutosRepositório,
                                            IUserSession userSession)
        {
            _eldavoDb = eldavoDb;
            _configuraçõesRepositório = configuraçõesRepositório;
            _configuraçãoPreçoProdutosRepositório = configuraçãoPreçoProdutosRepositório;
            _userSession = userSession;
        }

        /// <summary>
        /// Returns the highest CódigoSync stored, or 0 when the table is empty, so callers can ask
        /// the server for anything newer.
        /// </summary>
        public async Task<int> ObterCódigoSyncMaisRecente()
        {
            var ultimoProdutoResumido = await _eldavoDb.ObterAsyncConnection()
                                                         .Table<ProdutoResumido>()
                                                         .OrderByDescending(x => x.CódigoSync)
                                                         .FirstOrDefaultAsync();

            return ultimoProdutoResumido?.CódigoSync ?? 0;
        }

        /// <summary>
        /// A Constraint result, such as a duplicate primary key, turns the failed insert into an
        /// update of the same row; any other SQLite error is rethrown unchanged.
        /// </summary>
        public async Task InserirOuAtualizarProdutoResumido(ProdutoResumido produtoResumido)
        {
            try
            {
                await this.InserirProdutoResumido(produtoResumido);
            }
            catch (SQLiteException e)
            {
                if (e.Result == SQLite3.Result.Constraint)//Error of Primary Key Constraint
                {
                    await this.AtualizarProdutoResumido(produtoResumido);
                }
                else
                {
                    throw;
                }
            }
        }

        private async Task InserirProdutoResumido(ProdutoResumido produto)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            await conn.InsertAsync(produto);
        }

        private async Task AtualizarProdutoResumido(ProdutoResumido produto)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            await conn.UpdateAsync(produto);
        }

        public async Task<IEnumerable<ProdutoResumido>> PesquisarProdutosResumidos(string textoDaBusca)
        {
            // Null, empty or whitespace-only text returns an empty list without touching the
            // database.
            if (string.IsNullOrWhiteSpace(textoDaBusca))
            {
                return new List<ProdutoResumido>();
            }

            // Trimming must happen before the regex test, because the patterns are anchored and
            // would reject surrounding spaces.
            textoDaBusca = textoDaBusca.Trim();
            var conn = _eldavoDb.ObterAsyncConnection();

            List<ProdutoResumido> produtos = null;
            bool ehCódigoDigitado = Regex.IsMatch(textoDaBusca, _padrãoCódigo8Dígitos)
                                    ||
                                    Regex.IsMatch(textoDaBusca, _padrãoCódigo10Dígitos);

            if (ehCódigoDigitado)
            {
                produtos = await PesquisarPorCódigo(conn, textoDaBusca);
            }
            else
            {
                produtos = await PesquisarPorTermoParcial(conn, textoDaBusca);
            }

            return produtos;
        }

        private static async Task<List<ProdutoResumido>> PesquisarPorCódigo(SQLiteAsyncConnection conn, string textoDaBusca)
        {
            // Both accepted lengths are cut to their first 8 digits, e.g. "1012690912" becomes
            // "10126909", which is parsed as the Id 10126909; an 8-digit input is unchanged.
            textoDaBusca = textoDaBusca.Substring(0, 8);
            var idProduto = long.Parse(textoDaBusca);

            var produtosConsultados = await conn.Table<ProdutoResumido>()
                                      .Where(x => x.Id == idProduto)
                                      .ToListAsync();

            return produtosConsultados;
        }

        private static async Task<List<ProdutoResumido>> PesquisarPorTermoParcial(SQLiteAsyncConnection conn, string textoDaBusca)
        {
            // Splitting on single spaces and dropping blanks means "blusa  10126" yields two
            // terms; a non-blank input always gives at least one.
            var termos = textoDaBusca.Split(' ').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            var builder = new SqlBuilder();
            // TituloCompleto appends the Id to the title, with coalesce turning a null title into
            // an empty string, so a term can match either the title text or part of the Id.
            var template = builder.AddTemplate("SELECT p.*, (coalesce(p.Titulo,'')  || ' ' || p.Id) as TituloCompleto FROM ProdutosResumidos p /**where**/");
            foreach (var termo in termos)
            {
                // Each term adds its own condition, and SqlBuilder joins them with AND, so every
                // term must appear somewhere in TituloCompleto.
                builder.Where("TituloCompleto LIKE ?", $"%{termo}%");
            }

            var produtosConsultados = await conn.QueryAsync<ProdutoResumido>(template.RawSql, template.ToSqliteNetParameters());

            return produtosConsultados;
        }

        public async Task<ProdutoResumido> ObterProdutoResumido(long idProduto)
        {
            // FindAsync gives null for an unknown Id; the loader below tolerates null, so null is
            // what the caller receives.
            var produto = await _eldavoDb.ObterAsyncConnection().FindAsync<ProdutoResumido>(idProduto);
            await CarregarEntidadesRelacionadasDoProduto(produto);
            return produto;
        }

        public async Task<IEnumerable<ProdutoResumido>> ObterProdutosResumidosComConfiguraçãoPreçoAtivos()
        {
            // The session subject limits the join to price configurations belonging to the current
            // user.
            var idUsuario = await _userSession.ObterSub();

            var builder = new SqlBuilder();
            var template = builder.AddTemplate(@"SELECT pr.* FROM ProdutosResumidos pr /**innerjoin**/ /**where**/ /**orderby**/");
            // The product Id is split by digit position: for Id 10126909, substr(1,6) gives
            // "101269" as the product code and substr(7,2) gives "09", cast to the colour code 9.
            const string codigoProdutoResumido = "substr(pr.Id,1,6)";
            const string codigoCorProdutoResumido = "CAST(substr(pr.Id,7,2) AS INTEGER)";

            //Usado ifnull porque qdo o código cor é 0 (ou seja, o produto é da cor branco gelo) não exitem registros na tabela ConfiguraçãoPreçoProdutos,
            //a única forma de fazer o relacionamento é ifnull(cpp.CodigoCor, 0) e pr.Id
            //Ex do Id de ProdutoResumido: 101269 09
            //Ex do Id da tabela ConfiguraçãoPreçoProdutos: 101269 0 09
            //A outra alternativa seria criar outra coluna na tabela ConfiguraçãoPreçoProdutos chamada IdProduto que é a concatenação dos dois campos

            builder.InnerJoin(@$"ConfiguracaoPrecoProdutos cpp ON {codigoProdutoResumido}=cpp.CodigoProduto AND {codigoCorProdutoResumido}=ifnull(cpp.CodigoCor, 0)");
            builder.Where("cpp.Ativo = ?", true);
            builder.Where("cpp.IdUsuario = ?", idUsuario);
            builder.OrderBy("pr.Titulo DESC");
            var produtosComConfiguraçãoPreço = await _eldavoDb.ObterAsyncConnection().QueryAsync<ProdutoResumido>(template.RawSql, template.ToSqliteNetParameters());

            // Related entities are loaded one product at a time, each awaiting its own queries
            // before the next starts.
            foreach (var produto in produtosComConfiguraçãoPreço)
            {
                await CarregarEntidadesRelacionadasDoProduto(produto);
            }
            return produtosComConfiguraçãoPreço;
        }

        /// <summary>
        /// Does nothing for a null product; the colour lookup is skipped when CódigoCor is null,
        /// but both price configurations are still fetched.
        /// </summary>
        private async Task CarregarEntidadesRelacionadasDoProduto(ProdutoResumido produto)
        {
            if (produto?.CódigoCor != null)
            {
                produto.CorLetraSanto = await _eldavoDb.ObterAsyncConnection()
                                                                   .FindAsync<CorLetraSanto>(produto.CódigoCor);
            }

            if (produto != null)
            {
                // The long Id is cast to int for the price-configuration lookup.
                var configuraçãoPreço = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosPorProduto((int)produto.Id);
                produto.DefinirConfiguraçãoPreço(configuraçãoPreço);
                var configuraçãoPreçoProduto = await _configuraçãoPreçoProdutosRepositório.ObterConfiguraçãoPreçoProduto(produto.CódigoProduto, produto.CódigoCor);
                produto.DefinirConfiguraçãoPreçoProduto(configuraçãoPreçoProduto);
            }
        }

        public async Task TruncateTable()
        {
            // Deletes every row of the table.
            await _eldavoDb.ObterAsyncConnection().DeleteAllAsync<ProdutoResumido>();
        }
    }
}

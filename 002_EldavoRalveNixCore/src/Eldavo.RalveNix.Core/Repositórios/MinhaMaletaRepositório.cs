/*
 * Stores each user's maleta products as MinhaMaletaProduto rows in the local SQLite database
 * reached through the base class's _eldavoDb. Every query filters by the id returned from
 * _userSession.ObterSub(). Writes load the row with ObterProdutoDaMaleta, change it through the
 * entity's own methods and save it back with sqlite-net. Deletion is soft: rows are inactivated
 * and rewritten, not removed. The sync methods find rows flagged SincronizacaoPendente and the row
 * with the highest RowVersion, the latter through the base's ObterMaiorRowVersionAtravesDaQuery.
 */
using AutoMapper;
using Dapper;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class MinhaMaletaRepositório : RepositórioSincronizável<MinhaMaletaProduto>, IMinhaMaletaRepositório, IRepositórioSincronizável<MinhaMaletaProduto>
    {
        private readonly IConfiguraçõesRepositório _configuraçõesRepositório;
        private readonly IConfiguraçãoPreçoProdutosRepositório _configuraçãoPreçoProdutosRepositório;
        private readonly IEldavoAPIService _eldavoApiService;
        private readonly IConnectivity _connectivity;
        private readonly IMapper _mapper;
        private readonly IProdutosResumidosRepositório _produtosResumidosRepositório;
        private readonly Prism.Logging.ILogger _logger;

        public MinhaMaletaRepositório(IEldavoDb eldavoDb, IConfiguraçõesRepositório configuraçõesRepositório, IConfiguraçãoPreçoProdutosRepositório configuraçãoPreçoProdutosRepositório, IEldavoAPIService eldavoApiService, IConnectivity connectivity, IMapper mapper, IProdutosResumidosRepositório produtosResumidosRepositório, IUserSession userSession, Prism.Logging.ILogger logger)
            : base(eldavoDb, userSession)
        {
            _configuraçõesRepositório = configuraçõesRepositório;
            _configuraçãoPreçoProdutosRepositório = configuraçãoPreçoProdutosRepositório;
            _eldavoApiService = eldavoApiService;
            _connectivity = connectivity;
            _mapper = mapper;
            _produtosResumidosRepositório = produtosResumidosRepositório;
            _logger = logger;
        }

        public async Task<IEnumerable<MinhaMaletaProduto>> ObterMinhaMaleta()
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();
            // The count covers every user's rows and is read by blocking on .Result. When the
            // table is empty, an empty list returns without a second query; otherwise the user
            // filter can still give an empty result.
            if (conn.Table<MinhaMaletaProduto>().CountAsync().Result > 0)
            {
                var listaProdutosMaleta = await conn.Table<MinhaMaletaProduto>().Where(x => x.IdUsuário == idUsuário).ToListAsync();
                return listaProdutosMaleta;
            }

            return new List<MinhaMaletaProduto>();
        }

        public async Task<IEnumerable<MinhaMaletaProduto>> ObterMinhaMaletaAtivos()
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();
            if (conn.Table<MinhaMaletaProduto>().CountAsync().Result > 0)
            {
                // Only active rows are returned, sorted by CodigoProdutoCompleto.
                var listaProdutosMaleta = await conn.Table<MinhaMaletaProduto>().Where(x => x.IdUsuário == idUsuário && x.Ativo == true).OrderBy(x => x.CodigoProdutoCompleto).ToListAsync();
                return listaProdutosMaleta;
            }

            return new List<MinhaMaletaProduto>();
        }


        public async Task<MinhaMaletaProduto> ObterProdutoDaMaleta(string codigoProdutoCompleto)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();
            // Returns the first row for the code whether active or inactive, or null when none
            // exists. The write methods below use this lookup, so they also act on inactivated
            // rows.
            MinhaMaletaProduto produto = await conn.Table<MinhaMaletaProduto>().Where(x => x.IdUsuário == idUsuário && x.CodigoProdutoCompleto.Equals(codigoProdutoCompleto)).FirstOrDefaultAsync();
            return produto;
        }


        public async Task<List<MinhaMaletaProduto>> ObterProdutoCompletoDaMaleta(long produtoId)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();
            // Returns all of the user's rows with this IdProduto, whatever their
            // CodigoProdutoCompleto or Ativo value.
            List<MinhaMaletaProduto> produto = await conn.Table<MinhaMaletaProduto>().Where(x => x.IdUsuário == idUsuário && x.IdProduto.Equals(produtoId)).ToListAsync();
            return produto;
        }




        public async Task<MinhaMaletaProduto> AdicionarProdutoMinhaMaleta(long idProduto, string codigoProdutoCompleto, int quantidadeProduto)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();
            MinhaMaletaProduto produto = await ObterProdutoDaMaleta(codigoProdutoCompleto);

            // An existing row for the code, including an inactivated one, is reused:
            // RetornarProdutoMaleta receives the quantity, the row is updated and idProduto is
            // ignored. Only when no row exists is a new one inserted.
            if (produto != null)
            {
                produto.RetornarProdutoMaleta(quantidadeProduto);
                await conn.UpdateAsync(produto);
                return produto;
            }

            MinhaMaletaProduto maleta = new MinhaMaletaProduto(idProduto, codigoProdutoCompleto, quantidadeProduto, idUsuário);
            await conn.InsertAsync(maleta);
            return maleta;
        }


        public async Task<MinhaMaletaProduto> AtualizarEstoqueNoProdutoDaMaleta(string codigoProdutoCompleto, int quantidadeProduto)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            // Precondition: a row for the code must exist for the current user. Otherwise
            // ObterProdutoDaMaleta returns null and the next call throws NullReferenceException.
            // The same holds for DiminuirQuantidadeDoProdutoNoEstoqueDaMaleta.
            var maleta = await ObterProdutoDaMaleta(codigoProdutoCompleto);
            maleta.AtualizarEstoqueMaleta(quantidadeProduto);

            await conn.UpdateAsync(maleta);
            return maleta;
        }

        public async Task<MinhaMaletaProduto> DiminuirQuantidadeDoProdutoNoEstoqueDaMaleta(string codigoProdutoCompleto, int quantidadeASerDiminuida)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var maleta = await ObterProdutoDaMaleta(codigoProdutoCompleto);

            maleta.DiminuirEstoqueMaleta(quantidadeASerDiminuida);
            await conn.UpdateAsync(maleta);
            return maleta;
        }

        public async Task ExcluirProdutoDaMinhaMaleta(string codigoProdutoCompleto)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var produtoMinhaMaleta = await ObterProdutoDaMaleta(codigoProdutoCompleto);
            if (produtoMinhaMaleta != null)
            {
                // Soft delete: the row goes through Inativar and InsertOrReplaceAsync writes it
                // back by primary key. A missing row is skipped without error.
                produtoMinhaMaleta.Inativar();
                await conn.InsertOrReplaceAsync(produtoMinhaMaleta);
            }
        }


        public async Task ExcluirProdutoCompletoDaMinhaMaleta(long produtoId)
        {
            var conn = _eldavoDb.ObterAsyncConnection();

            List<MinhaMaletaProduto> produto = await ObterProdutoCompletoDaMaleta(produtoId);
            // Each row is inactivated and written separately, with no transaction. A failure
            // midway therefore leaves earlier rows inactive and later ones unchanged.
            foreach (var item in produto)
            {
                item.Inativar();
                await conn.InsertOrReplaceAsync(item);
            }
        }

        public async Task<bool> ExisteProdutoNaMaleta(string códigoSubproduto)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();
            // Only active rows count, so a product removed through ExcluirProdutoDaMinhaMaleta
            // reports false even though its row remains.
            var quantidadeSubproduto = await conn.Table<MinhaMaletaProduto>().Where(x => x.IdUsuário == idUsuário && x.CodigoProdutoCompleto.Equals(códigoSubproduto) && x.Ativo == true).ToListAsync();
            if (quantidadeSubproduto.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public async Task<IEnumerable<MinhaMaletaProduto>> ObterRegistrosComSincronizaçãoPendente()
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();
            var queryBuilder = new SqlBuilder();
            var template = queryBuilder
               .AddTemplate("SELECT * FROM MinhaMaletaProduto /**where**/");

            queryBuilder.Where("SincronizacaoPendente = ?", true);
            queryBuilder.Where("IdUsuario = ?", idUsuário);
            var resultado = await conn.QueryAsync<MinhaMaletaProduto>(template.RawSql, template.ToSqliteNetParameters());
            return resultado;
        }

        public async Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado()
        {
            var idUsuário = await _userSession.ObterSub();
            // The user id is embedded as a literal with each single quote doubled, so an id like
            // ab'c becomes 'ab''c' and stays one string. Sorting by RowVersion descending with
            // LIMIT 1 picks the user's row with the highest RowVersion.
            string query = @"SELECT m.* FROM MinhaMaletaProduto m
                                    WHERE m.IdUsuario = '" + idUsuário?.Replace("'", "''") + @"'
                                    ORDER BY m.RowVersion DESC
                                    LIMIT(1)";


            string rvEntidade = await ObterMaiorRowVersionAtravesDaQuery(query);
            return rvEntidade;
        }
        public async Task<List<MinhaMaletaProduto>> ObterDadosDoEstoqueEmLote(List<long> idProdutos)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            var idUsuário = await _userSession.ObterSub();
            // idProdutos.Contains lets sqlite-net filter all the ids in one query. Rows need
            // QuantidadeProduto above zero, and Ativo is not checked, so inactive rows with stock
            // are returned too.
            List<MinhaMaletaProduto> produto = await conn.Table<MinhaMaletaProduto>().Where(x => x.IdUsuário == idUsuário && idProdutos.Contains(x.IdProduto) && x.QuantidadeProduto > 0).ToListAsync();
            return produto;
        }

    }
}

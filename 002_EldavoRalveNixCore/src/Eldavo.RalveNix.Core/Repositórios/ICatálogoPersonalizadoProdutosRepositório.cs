/*
 * Keeps custom-catalog products keyed by catalog Guid: upserts, deletion per product or per
 * catalog, and reads as entities or as display view models, plus sync helpers for the user's
 * highest RowVersion and for rows still pending.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface ICatálogoPersonalizadoProdutosRepositório
    {
        Task InserirOuAtualizarProduto(CatálogoPersonalizadoProduto produto);
        Task InserirOuAtualizarProdutos(List<CatálogoPersonalizadoProduto> produtos);

        Task<IEnumerable<CatálogoPersonalizadoProduto>> ObterProdutosDoCatálogoPersonalizado(Guid idCatálogoPersonalizado);
        Task<IEnumerable<ProdutoViewModel>> ObterProdutosDoCatálogoParaExibição(Guid idCatálogoPersonalizado);

        Task DeletarTodosProdutosDoCatálogo(Guid idCatálogoPersonalizado);
        Task DeletarProdutoDoCatálogo(CatálogoPersonalizadoProduto produto);

        Task<string> ObterMaiorRowVersionDaEntidadeParaUsuárioLogado();
        Task<IEnumerable<CatálogoPersonalizadoProduto>> ObterRegistrosComSincronizaçãoPendente();
        /// <summary>
        /// Bulk upsert overload that takes view models plus the catalog id instead of
        /// catalog-product entities.
        /// </summary>
        Task InserirOuAtualizarProdutos(List<ProdutoViewModel> produtos, Guid idCatalogoPersonalizado);
    }
}

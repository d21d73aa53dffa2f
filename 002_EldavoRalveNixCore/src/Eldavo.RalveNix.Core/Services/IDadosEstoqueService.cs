using System.Collections.Generic;
using System.Threading.Tasks;
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Services
{
    /// <summary>
    /// Stock lookups for view models. The batch call can be cancelled through its token; the single
    /// call cannot.
    /// </summary>
    public interface IDadosEstoqueService
    {
        /// <summary>
        /// Obtém o estoque de produto especificado informado pelo seu id, 
        /// sendo que opcionalmente junto com os dados do seu subproduto, 
        /// obter o estoque do seu subproduto.
        /// </summary>
        Task<ProdutoViewModel> ObterDadosDoEstoque(ProdutoViewModel produto, bool carregarDadosSubprodutos = false);

        /// <summary>
        /// Obtém o estoque de uma lista de produtos especificados informado pelos seus respectivos ids, 
        /// sendo que opcionalmente junto com os dados do seu subproduto, 
        /// obter o estoque dos seus respectivos subprodutos.
        /// </summary>
        Task<List<DadosEstoqueViewModel>> ObterDadosDoEstoqueEmLote(List<long> idProdutos,
           System.Threading.CancellationToken cancellationToken, bool carregarDadosSubprodutos = false);
    }
}

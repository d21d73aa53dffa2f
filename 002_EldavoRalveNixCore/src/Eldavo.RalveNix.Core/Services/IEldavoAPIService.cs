/*
 * Declares the asynchronous calls the app makes to the Eldavo API, each returning a Task: home
 * page, advertising, product lists with filters, search and summaries, colours, families,
 * collections, single and batch stock, payment-link request data, reservations, currency culture,
 * promotions, distributor, related products, pesquisas and groups. Optional parameters give
 * callers the defaults noted below.
 */
using Matcha.BackgroundService;
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Utils;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Flurl;

namespace Eldavo.RalveNix.Core.Services
{
    public interface IEldavoAPIService
    {
        Task<PaginaInicialDTO> ObterPaginaInicialAtiva();

        Task<List<PublicidadeDTO>> ObterPublicidades();

        Task<DadosProdutoDTO> ObterProdutosFiltros(ProdutosRequestDTO produtoDto);

        /// <summary>
        /// Omitted arguments ask for page 1 of 50 items with catálogo true, no stock and no
        /// subproducts, and leave códigoSync, listaColeções and códigoProduto null.
        /// </summary>
        Task<DadosProdutoDTO> ObterProdutos(
            int página = 1,
            int quantidadePorPágina = 50,
            int? códigoSync = null,
            IEnumerable<int> listaColeções = null,
            long? códigoProduto = null,
            bool? catálogo = true,
            bool obterEstoque = false,
            bool carregarSubproduto = false);

        Task<List<CorLetraSantoDTO>> ObterCoresLetrasSantos();

        Task<List<FamíliaDTO>> ObterFamílias();

        Task<List<ColeçãoDTO>> ObterColeções();

        /// <summary>
        /// Page and page size default to 0 here, while ObterProdutos and ObterProdutosResumidos
        /// default to page 1.
        /// </summary>
        Task<DadosProdutoDTO> PesquisarProdutos(string textoPesquisa, int página = 0, int quantidadePorPágina = 0);

        /// <summary>
        /// The default page size is 500, ten times the default of ObterProdutos.
        /// </summary>
        Task<DadosProdutoDTO> ObterProdutosResumidos(int página = 1, int quantidadePorPágina = 500, int? códigoSync = null);

        Task<EstoqueDistribuidorDTO> ObterDadosEstoqueDoProdutoESubProdutos(long produtoId, bool carregarDadosSubprodutos = false);
        /// <summary>
        /// Batch form of the call above; only this one takes a CancellationToken, so a long list
        /// lookup can be stopped.
        /// </summary>
        Task<List<EstoqueDistribuidorDTO>> ObterDadosEstoqueDosProdutosESubProdutosEmLote(List<long> produtosIds,
            System.Threading.CancellationToken cancelationToken, bool carregarDadosSubprodutos = false);
        Task<DadosParaRequisiçãoMuxiDTO> ObterDadosParaRequisiçãoDoLinkDePagamento();
        Task<bool> ObterPermissãoPedidoReserva();
        Task<bool> CriarPedidoReserva(List<PedidoReserva> pedidoReservas);
        /// <summary>
        /// Takes a single PedidoReserva, unlike CriarPedidoReserva, which takes a list.
        /// </summary>
        Task<bool> CriarPedidoReservaConsultora(PedidoReserva pedidoReservas);
        Task<CultureInfo> ObterCulturaMoeda();
        Task<PromocaoProdutoBaseDTO> ObterProdutosPromocao(int promocaoId);
        Task<DistribuidorDTO> ObterDistribuidor(int CodigoCliente);

        Task<IEnumerable<ProdutoDTO>> ObterProdutosCompradosTambem(long produtoId);
        Task<IEnumerable<ProdutoDTO>> ObterProdutosCompradoJuntoKit(long produtoId);
        Task<DadosProdutoDTO> ObterProdutosResumidoFiltros(ProdutosRequestDTO produtosRequestDTO);
        Task<List<PesquisaDTO>> ObterPesquisas();
        Task<List<GrupoDTO>> ObterGrupos();
    }
}

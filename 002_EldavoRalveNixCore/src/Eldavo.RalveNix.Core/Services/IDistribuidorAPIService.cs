/*
 * Distributor sales API contract, implemented by DistribuidorAPIService: a paged purchase list
 * returned as the named tuple (Compras, Paginacao), purchase details by id, and the economic-group
 * permission flag.
 */
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Seguranca;
using System.Collections.Generic;
using System.Threading.Tasks;
using Flurl;

namespace Eldavo.RalveNix.Core.Services
{
    public interface IDistribuidorAPIService
    {

        Task<(List<CompraConsultoraDTO> Compras, PaginacaoDTO Paginacao)> ObterListaCompras(
            string initDate, string endDate, int? page = 1, int? qtyPerPage = 10, int saleTransaction = 0);

        Task<CompraDetalheConsultoraDTO> ObterDetalhesDaCompraPeloId(string idCompra);

        Task<bool> GrupoEconomicoPermitido();

    }
}

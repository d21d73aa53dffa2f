/*
 * Queries the distributor sales API for purchase lists, purchase details and an economic-group
 * permission flag. Each public call first checks for a valid access token. It then gets a client
 * with a Bearer header, composes the URL under the fixed distributor route with Flurl, and unwraps
 * the Dados field of an ApiResponseDTO envelope. Errors are reported to the App Center logger and
 * do not escape: callers get an empty list with a default paginator, null or false instead.
 */
using Flurl;
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Factories;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Seguranca;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Url = Flurl.Url;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.Services
{
    public class DistribuidorAPIService : IDistribuidorAPIService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IUserSession _userSession;
        private readonly EldavoAppCenterLogger _logger;

        /// <summary>
        /// Path prefix placed after the client's base address by ConstruirUrl for every request in
        /// this class.
        /// </summary>
        private readonly string _rotaPadrão = "distribuidor/sale";

        public DistribuidorAPIService(IHttpClientFactory httpClientFactory,
            IUserSession userSession,
            EldavoAppCenterLogger logger)
        {
            _httpClientFactory = httpClientFactory;
            _userSession = userSession;
            _logger = logger;
        }

        public async Task<(List<CompraConsultoraDTO>, PaginacaoDTO)> ObterListaCompras(string initDate, string endDate, int? page = 1, int? qtyPerPage = 10, int saleTransaction = 0)
        {
            try
            {
                // Missing dates return before any token or network work. The result has the same
                // shape as a failed call: an empty list and a new PaginacaoDTO.
                if (string.IsNullOrEmpty(initDate) || string.IsNullOrEmpty(endDate))
                {
                    return (new List<CompraConsultoraDTO>(), new PaginacaoDTO());
                }

                var usuárioPossuiTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiTokenVálido)
                {
                    return (new List<CompraConsultoraDTO>(), new PaginacaoDTO());
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                // With base B and default arguments the request is
                // B/distribuidor/sale/consultant?initDate=…&endDate=…&saleTransaction=0&page=1&qtyPerPage=10.
                var url = ConstruirUrl(httpClient.BaseAddress, "consultant");
                url.SetQueryParam("initDate", initDate);
                url.SetQueryParam("endDate", endDate);
                url.SetQueryParam("saleTransaction", saleTransaction);
                url.SetQueryParam("page", page);
                url.SetQueryParam("qtyPerPage", qtyPerPage);

                var resposta = await httpClient.GetAsync(url);

                if (resposta.IsSuccessStatusCode)
                {
                    var conteudo = await resposta.Content.ReadAsStringAsync();
                    var retornoAPI = JsonConvert.DeserializeObject<ApiResponseDTO<ListaCompraConsultoraDTO>>(conteudo);

                    // A successful status with null Dados falls through to the empty result at the
                    // end. A null envelope throws here and ends in the same place through the
                    // catch.
                    if (retornoAPI.Dados != null)
                    {
                        return (retornoAPI.Dados.Purchases, retornoAPI.Dados.Paginator);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Report(ex);                
            }

            return (new List<CompraConsultoraDTO>(), new PaginacaoDTO());
        }

        /// <summary>
        /// Returns the bool carried in Dados for a successful response. No token, a non-success
        /// status or an exception all give false.
        /// </summary>
        public async Task<bool> GrupoEconomicoPermitido()
        {
            try
            {
                var usuárioPossuiTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiTokenVálido)
                {
                    return false;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();
                var url = ConstruirUrl(httpClient.BaseAddress, "consultant/IsEconomicGroupAllowed");

                var resposta = await httpClient.GetAsync(url);

                if (resposta.IsSuccessStatusCode)
                {
                    var conteudo = await resposta.Content.ReadAsStringAsync();
                    var retornoAPI = JsonConvert.DeserializeObject<ApiResponseDTO<bool>>(conteudo);

                    return retornoAPI.Dados;
                }
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
            }

            return false;
        }

        public async Task<CompraDetalheConsultoraDTO> ObterDetalhesDaCompraPeloId(string idCompra)
        {
            try
            {
                var usuárioPossuiTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiTokenVálido)
                {
                    return null;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                // Only this method adds an Origin header to the client it obtains.
                httpClient.DefaultRequestHeaders.Add("Origin", "https://catalogo-web.example");
                var url = ConstruirUrl(httpClient.BaseAddress, $"consultant/{idCompra}");
                var resposta = await httpClient.GetAsync(url);

                if (resposta.IsSuccessStatusCode)
                {
                    var conteudo = await resposta.Content.ReadAsStringAsync();
                    var retornoAPI = JsonConvert.DeserializeObject<ApiResponseDTO<CompraDetalheConsultoraDTO>>(conteudo);
                    return retornoAPI.Dados;
                }
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
            }

            return null;
        }

        /// <summary>
        /// Gets a client from the factory and sets its default Authorization header to Bearer plus
        /// the session's current access token. The base address that ConstruirUrl builds on comes
        /// from this client.
        /// </summary>
        private async Task<System.Net.Http.HttpClient> CriarHttpClientComAuthorizationHeader()
        {
            var httpClient = _httpClientFactory.CriarHttpClientParaAPIManager();
            httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", await _userSession.ObterAccessToken());

            return httpClient;
        }

        /// <summary>
        /// Appends the fixed route, then each resource, as path segments. For example
        /// "consultant/IsEconomicGroupAllowed" gives
        /// B/distribuidor/sale/consultant/IsEconomicGroupAllowed.
        /// </summary>
        private Url ConstruirUrl(Uri urlBase, params object[] recursos)
        {
            return new Url(urlBase)
                .AppendPathSegment(_rotaPadrão, false)
                .AppendPathSegments(recursos);
        }
    }
}

/*
 * Client for the catalogue API under the eldavo/api route. It covers products (paged, filtered,
 * summarized, searched, promotions, related), collections, colours, families, groups, stock and
 * payment-link request data. It also covers distributor data, reservation orders, ads, the home
 * page, the currency culture and survey links. Nearly every call checks the session token, gets a
 * client with a Bearer header, sometimes sets a timeout, sends a GET or JSON POST, and unwraps the
 * response's Dados. Methods differ in what failure returns: an empty DTO or list, null, false, a
 * fallback object, or a propagated exception, so each caller must follow that method's own
 * convention.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using NullValueHandling = Flurl.NullValueHandling;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Factories;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.DTOs.Converters;
using Eldavo.RalveNix.Core.Seguranca;

namespace Eldavo.RalveNix.Core.Services
{
    public class EldavoAPIService : IEldavoAPIService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IUserSession _userSession;
        /// <summary>
        /// Every URL built by ConstruirUrl starts with this route after the client's base address.
        /// </summary>
        private readonly string _rotaPadrão = "eldavo/api";
        private readonly EldavoAppCenterLogger _logger;

        public EldavoAPIService(IHttpClientFactory httpClientFactory, IUserSession userSession, EldavoAppCenterLogger logger)
        {
            _httpClientFactory = httpClientFactory;
            _userSession = userSession;
            _logger = logger;
        }

        /// <summary>
        /// Builds the product query from the arguments and posts it as JSON to Produtos. No token
        /// or a non-success status returns an empty DadosProdutoDTO. There is no try block, so a
        /// timeout, network error or unreadable body propagates to the caller.
        /// </summary>
        public async Task<DadosProdutoDTO> ObterProdutos(int página = 1, int quantidadePorPágina = 50, int? códigoSync = null, IEnumerable<int> listaColeções = null, long? códigoProduto = null, bool? catálogo = true, bool obterEstoque = false, bool carregarSubproduto = false)
        {
            var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

            if (!usuárioPossuiAccessTokenVálido)
            {
                return new DadosProdutoDTO();
            }

            var httpClient = await CriarHttpClientComAuthorizationHeader();

            // HttpClient accepts Timeout changes only before it sends its first request, so this
            // assignment must stay ahead of the call. The same holds for every timeout set below.
            httpClient.Timeout = TimeSpan.FromSeconds(20);

            // The constructor receives obterEstoque false, but the property is overwritten from
            // the argument a few lines later, so the caller's flag is what gets sent.
            var produtosRequestDTO = new ProdutosRequestDTO(página, quantidadePorPágina, códigoSync: códigoSync,
                obterEstoque: false);
            produtosRequestDTO.CódigoProduto = códigoProduto;
            produtosRequestDTO.ListaDeColeções = listaColeções;
            produtosRequestDTO.Catálogo = catálogo;

            produtosRequestDTO.obterEstoque = obterEstoque;
            produtosRequestDTO.carregarSubproduto = carregarSubproduto;

            // ProdutoCatalogoConverter.Settings is used both to write the request and to read the
            // reply, so changes to that converter affect both directions.
            var produtosRequestDTOToPost = new StringContent(JsonConvert.SerializeObject(produtosRequestDTO, ProdutoCatalogoConverter.Settings), Encoding.UTF8, "application/json");

            var response = await httpClient.PostAsync(ConstruirUrl(httpClient.BaseAddress, "Produtos"), produtosRequestDTOToPost);

            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();

                var responseDto = JsonConvert.DeserializeObject<ProdutosResponseDTO>(json, ProdutoCatalogoConverter.Settings);

                // A body that deserializes to null makes this line throw, and with no catch the
                // exception reaches the caller.
                return responseDto.Dados;
            }

            return new DadosProdutoDTO();
        }

        /// <summary>
        /// Same request, return and error behaviour as ObterProdutos, but the caller supplies the
        /// whole ProdutosRequestDTO.
        /// </summary>
        public async Task<DadosProdutoDTO> ObterProdutosFiltros(ProdutosRequestDTO produtosRequestDTO)
        {
            var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

            if (!usuárioPossuiAccessTokenVálido)
            {
                return new DadosProdutoDTO();
            }

            var httpClient = await CriarHttpClientComAuthorizationHeader();

            httpClient.Timeout = TimeSpan.FromSeconds(20);

            var produtosRequestDTOToPost = new StringContent(JsonConvert.SerializeObject(produtosRequestDTO, ProdutoCatalogoConverter.Settings), Encoding.UTF8, "application/json");

            var response = await httpClient.PostAsync(ConstruirUrl(httpClient.BaseAddress, "Produtos"), produtosRequestDTOToPost);

            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();

                var responseDto = JsonConvert.DeserializeObject<ProdutosResponseDTO>(json, ProdutoCatalogoConverter.Settings);

                return responseDto.Dados;
            }

            return new DadosProdutoDTO();
        }

        /// <summary>
        /// Posts a caller-built query to Produtos/resumido and follows the same return and error
        /// rules as ObterProdutos.
        /// </summary>
        public async Task<DadosProdutoDTO> ObterProdutosResumidoFiltros(ProdutosRequestDTO produtosRequestDTO)
        {
            var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

            if (!usuárioPossuiAccessTokenVálido)
            {
                return new DadosProdutoDTO();
            }

            var httpClient = await CriarHttpClientComAuthorizationHeader();

            httpClient.Timeout = TimeSpan.FromSeconds(20);

            var produtosRequestDTOToPost = new StringContent(JsonConvert.SerializeObject(produtosRequestDTO, ProdutoCatalogoConverter.Settings), Encoding.UTF8, "application/json");

            var response = await httpClient.PostAsync(ConstruirUrl(httpClient.BaseAddress, "Produtos", "resumido"), produtosRequestDTOToPost);

            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();

                var responseDto = JsonConvert.DeserializeObject<ProdutosResponseDTO>(json, ProdutoCatalogoConverter.Settings);

                return responseDto.Dados;
            }

            return new DadosProdutoDTO();
        }

        /// <summary>
        /// Reads one promotion's products by id with a 5-second cap. No token, a non-success status
        /// or any exception all give null. Exceptions go to App Center Crashes directly rather than
        /// through the logger.
        /// </summary>
        public async Task<PromocaoProdutoBaseDTO> ObterProdutosPromocao(int promocaoId)
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return null;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                httpClient.Timeout = TimeSpan.FromSeconds(5);

                // With base B and id 7 the request is B/eldavo/api/Produtos/promocoes/7.
                var response = await httpClient.GetAsync(ConstruirUrl(httpClient.BaseAddress, $"Produtos/promocoes/{promocaoId}"));

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var responseDto = JsonConvert.DeserializeObject<ApiResponseDTO<PromocaoProdutoBaseDTO>>(json, ProdutoCatalogoConverter.Settings);

                    return responseDto.Dados;
                }


                return null;

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }

        /// <summary>
        /// Paged summary listing, 100 per page by default, with stock loading off. It keeps the
        /// client's existing timeout and lets exceptions propagate.
        /// </summary>
        public async Task<DadosProdutoDTO> ObterProdutosResumidos(int página = 1, int quantidadePorPágina = 100, int? códigoSync = null)
        {
            var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

            if (!usuárioPossuiAccessTokenVálido)
            {
                return new DadosProdutoDTO();
            }

            // No timeout is set here, unlike the other product queries.
            var httpClient = await CriarHttpClientComAuthorizationHeader();

            var produtosRequestDTO = new ProdutosRequestDTO(página, quantidadePorPágina, códigoSync: códigoSync,
                obterEstoque: false);

            var produtosRequestDTOToPost = new StringContent(JsonConvert.SerializeObject(produtosRequestDTO, ProdutoCatalogoConverter.Settings), Encoding.UTF8, "application/json");

            var response = await httpClient.PostAsync(ConstruirUrl(httpClient.BaseAddress, "Produtos", "resumido"), produtosRequestDTOToPost);

            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();

                var responseDto = JsonConvert.DeserializeObject<ProdutosResponseDTO>(json, ProdutoCatalogoConverter.Settings);

                return responseDto.Dados;
            }

            return new DadosProdutoDTO();
        }

        /// <summary>
        /// Reads active collections from Produtos/campanhas?ativo=true. Unlike most methods it
        /// sends the request without checking the token first and has no catch, so failures reach
        /// the caller. A non-success status gives an empty list.
        /// </summary>
        public async Task<List<ColeçãoDTO>> ObterColeções()
        {
            var httpClient = await CriarHttpClientComAuthorizationHeader();

            var response = await httpClient.GetAsync(ConstruirUrl(httpClient.BaseAddress, "Produtos", "campanhas")
                .SetQueryParam("ativo", "true", false, NullValueHandling.Remove));

            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();

                var responseDto = JsonConvert.DeserializeObject<APIListaResponseDTO<ColeçãoDTO>>(json);

                return responseDto.Dados;
            }

            return new List<ColeçãoDTO>();
        }

        /// <summary>
        /// Text search posted to Produtos/pesquisa with a 30-second cap. página and
        /// quantidadePorPágina default to 0 and are sent as given. No token or a non-success status
        /// returns an empty DTO.
        /// </summary>
        public async Task<DadosProdutoDTO> PesquisarProdutos(string textoPesquisa, int página = 0, int quantidadePorPágina = 0)
        {
            var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

            if (!usuárioPossuiAccessTokenVálido)
            {
                return new DadosProdutoDTO();
            }

            var httpClient = await CriarHttpClientComAuthorizationHeader();

            httpClient.Timeout = TimeSpan.FromSeconds(30);

            var pesquisaProdutosRequestDTO =
                new PesquisaProdutosRequestDTO(textoPesquisa, página, quantidadePorPágina);
            var pesquisaProdutosRequestDTOToPost = new StringContent(JsonConvert.SerializeObject(pesquisaProdutosRequestDTO, ProdutoCatalogoConverter.Settings), Encoding.UTF8, "application/json");

            // Both catch blocks rethrow with throw;, so any exception from the post or from
            // parsing reaches the caller with its original stack trace.
            try
            {
                var response = await httpClient.PostAsync(ConstruirUrl(httpClient.BaseAddress, "Produtos", "pesquisa"), pesquisaProdutosRequestDTOToPost);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var responseDto = JsonConvert.DeserializeObject<PesquisaProdutosResponseDTO>(json, ProdutoCatalogoConverter.Settings);

                    return responseDto.Dados;
                }
            }
            catch (WebException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }

            return new DadosProdutoDTO();
        }

        /// <summary>
        /// Colour list from Produtos/cores, requested without a token check. A non-success status
        /// or any exception returns an empty list, never null.
        /// </summary>
        public async Task<List<CorLetraSantoDTO>> ObterCoresLetrasSantos()
        {
            try
            {

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                var response = await httpClient.GetAsync(ConstruirUrl(httpClient.BaseAddress, "Produtos", "cores"));

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var responseDto = JsonConvert.DeserializeObject<APIListaResponseDTO<CorLetraSantoDTO>>(json);

                    return responseDto.Dados;
                }

                return new List<CorLetraSantoDTO>();

            }
            catch (Exception)
            {
                return new List<CorLetraSantoDTO>();
            }

        }

        /// <summary>
        /// Family list from Produtos/familias. It returns null when there is no valid token, but an
        /// empty list on a non-success status or an exception, so callers must handle both.
        /// </summary>
        public async Task<List<FamíliaDTO>> ObterFamílias()
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return null;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                var response = await httpClient.GetAsync(ConstruirUrl(httpClient.BaseAddress, "Produtos", "familias"));

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var responseDto = JsonConvert.DeserializeObject<APIListaResponseDTO<FamíliaDTO>>(json);

                    return responseDto.Dados;
                }
            }
            catch (Exception)
            {
                return new List<FamíliaDTO>();
            }

            return new List<FamíliaDTO>();
        }

        /// <summary>
        /// Stock for one product, posted as a one-element JSON array of ids to EstoqueDistribuidor
        /// with carregarSubproduto in the query. Each failure path returns a DTO built from the
        /// product id alone, so callers still get an object offline or on errors.
        /// </summary>
        public async Task<EstoqueDistribuidorDTO> ObterDadosEstoqueDoProdutoESubProdutos(long produtoId, bool carregarDadosSubprodutos = false)
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return EstoqueDistribuidorDTO.CriarApenasComProdutoId(produtoId);
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                var detalharEstoqueProdutoDTOToPost = new StringContent(JsonConvert.SerializeObject(new List<long>() { produtoId }, ProdutoCatalogoConverter.Settings), Encoding.UTF8, "application/json");

                var urlChamadaEstoqueProduto = ConstruirUrl(httpClient.BaseAddress, "EstoqueDistribuidor")
                    .SetQueryParam("carregarSubproduto", carregarDadosSubprodutos, NullValueHandling.Remove);

                httpClient.Timeout = TimeSpan.FromSeconds(20);

                var response = await httpClient.PostAsync(urlChamadaEstoqueProduto, detalharEstoqueProdutoDTOToPost);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var responseDto = JsonConvert.DeserializeObject<DetalhesEstoqueResponseDTO>(json, ProdutoCatalogoConverter.Settings);

                    // FirstOrDefault gives null when the server returns an empty list. This is the
                    // only case in which this method returns null.
                    return responseDto.Dados.FirstOrDefault();
                }

                return EstoqueDistribuidorDTO.CriarApenasComProdutoId(produtoId);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return EstoqueDistribuidorDTO.CriarApenasComProdutoId(produtoId);
            }
        }

        /// <summary>
        /// Batch variant that posts all ids at once with a 40-second cap and the caller's
        /// cancellation token. No token or a non-success status gives an empty list. Exceptions,
        /// cancellation included, are tracked in Crashes and then rethrown.
        /// </summary>
        public async Task<List<EstoqueDistribuidorDTO>> ObterDadosEstoqueDosProdutosESubProdutosEmLote(List<long> produtosIds, CancellationToken cancellationToken, bool carregarDadosSubprodutos = false)
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return new List<EstoqueDistribuidorDTO>();
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                // The id list is serialized with default settings here, whereas the single-product
                // call uses the catalogue converter settings.
                var detalharEstoqueProdutoDTOToPost = new StringContent(JsonConvert.SerializeObject(produtosIds), Encoding.UTF8, "application/json");

                var urlChamadaEstoqueProduto = ConstruirUrl(httpClient.BaseAddress, "EstoqueDistribuidor")
                    .SetQueryParam("carregarSubproduto", carregarDadosSubprodutos, NullValueHandling.Remove);

                httpClient.Timeout = TimeSpan.FromSeconds(40);

                var response = await httpClient.PostAsync(urlChamadaEstoqueProduto, detalharEstoqueProdutoDTOToPost,
                    cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var responseDto = JsonConvert.DeserializeObject<DetalhesEstoqueResponseDTO>(json, ProdutoCatalogoConverter.Settings);

                    return responseDto.Dados;
                }

                return new List<EstoqueDistribuidorDTO>();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        /// <summary>
        /// Fetches the data needed to create a payment link. It returns the payload on success, a
        /// new empty DTO on 403, and null for no token, any other status or an exception.
        /// LinkDePagamentoService treats null and an unusable DTO alike and creates no link.
        /// </summary>
        public async Task<DadosParaRequisiçãoMuxiDTO> ObterDadosParaRequisiçãoDoLinkDePagamento()
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return null;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                var url = this.ConstruirUrl(httpClient.BaseAddress, "Pagamento/muxi");

                var response = await httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var responseDto = JsonConvert.DeserializeObject<ApiResponseDTO<DadosParaRequisiçãoMuxiDTO>>(json);

                    return responseDto.Dados;
                }

                // A 403 is set apart from other failures by returning an empty object instead of
                // null.
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    return new DadosParaRequisiçãoMuxiDTO();
                }

                return null;
            }
            catch (Exception e)
            {
                _logger.Report(e, null);
                return null;
            }
        }

        /// <summary>
        /// Distributor lookup with the client code appended as a path segment: code 123 gives
        /// B/eldavo/api/consultora/Distribuidor/123. It returns null on any failure, and exceptions
        /// are logged.
        /// </summary>
        public async Task<DistribuidorDTO> ObterDistribuidor(int CodigoCliente)
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return null;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                var url = ConstruirUrl(httpClient.BaseAddress, "consultora/Distribuidor", CodigoCliente);

                var response = await httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var resultado = JsonConvert.DeserializeObject<ApiResponseDTO<DistribuidorDTO>>(json);

                    return resultado.Dados;
                }

                return null;
            }
            catch (Exception e)
            {
                _logger.Report(e, null);
                return null;
            }
        }

        /// <summary>
        /// Gets a client from the factory and sets its default Authorization header to Bearer plus
        /// the session's current access token. ConstruirUrl builds on this client's base address.
        /// </summary>
        private async Task<HttpClient> CriarHttpClientComAuthorizationHeader()
        {
            var httpClient = _httpClientFactory.CriarHttpClientParaAPIManager();

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _userSession.ObterAccessToken());

            return httpClient;
        }

        /// <summary>
        /// Appends the fixed route, then each resource, as path segments. For example ("Produtos",
        /// "resumido") gives B/eldavo/api/Produtos/resumido.
        /// </summary>
        private Url ConstruirUrl(Uri urlBase, params object[] recursos)
        {
            return new Url(urlBase)
                .AppendPathSegment(_rotaPadrão, false)
                .AppendPathSegments(recursos);
        }
        /// <summary>
        /// The answer comes from the status alone: success means permitted. A 404 gives false
        /// without logging, while any other failing status is reported with its body before
        /// returning false.
        /// </summary>
        public async Task<bool> ObterPermissãoPedidoReserva()
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return false;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                var url = ConstruirUrl(httpClient.BaseAddress, "pedidoreserva/GrupoEconomico");

                var response = await httpClient.GetAsync(url);

                if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NotFound)
                {
                    _logger.Report(new Exception($"Erro ao Consumir a api pedidoreserva/GrupoEconomico. Status : {response.StatusCode} Erro : {await response.Content.ReadAsStringAsync()} "), null);
                }

                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                _logger.Report(e, null);
                return false;
            }

        }
        /// <summary>
        /// Posts the reservation list with default serialization and returns the Sucesso flag of
        /// the reply, read with the converter settings. A non-success status is reported with its
        /// body and exceptions are tracked; both give false.
        /// </summary>
        public async Task<bool> CriarPedidoReserva(List<PedidoReserva> pedidoReservas)
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return false;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                var json = JsonConvert.SerializeObject(pedidoReservas);

                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");

                var url = ConstruirUrl(httpClient.BaseAddress, "PedidoReserva");

                var response = await httpClient.PostAsync(url, httpContent);

                if (response.IsSuccessStatusCode)
                {
                    var resultado = await response.Content.ReadAsStringAsync();

                    var responsereservaPedidoResponseDTO = JsonConvert.DeserializeObject<ReservaPedidoResponseDTO>(resultado, ProdutoCatalogoConverter.Settings);

                    return responsereservaPedidoResponseDTO.Sucesso;
                }

                var erro = await response.Content.ReadAsStringAsync();

                _logger.Report(new Exception($"Erro ao enviar a reserva. Status : {response.StatusCode} Erro : {erro} "), new Dictionary<string, string>() { { "Pedido Reserva", "Pedido Reserva" } });

                return false;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }

        }
        /// <summary>
        /// Same flow as CriarPedidoReserva for a single reservation posted to
        /// PedidoReserva/Consultora.
        /// </summary>
        public async Task<bool> CriarPedidoReservaConsultora(PedidoReserva pedidoReservas)
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return false;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                var json = JsonConvert.SerializeObject(pedidoReservas);

                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");

                var url = ConstruirUrl(httpClient.BaseAddress, "PedidoReserva/Consultora");

                var response = await httpClient.PostAsync(url, httpContent);

                if (response.IsSuccessStatusCode)
                {
                    var resultado = await response.Content.ReadAsStringAsync();

                    var responsereservaPedidoResponseDTO = JsonConvert.DeserializeObject<ReservaPedidoResponseDTO>(resultado, ProdutoCatalogoConverter.Settings);

                    return responsereservaPedidoResponseDTO.Sucesso;
                }

                var erro = await response.Content.ReadAsStringAsync();

                _logger.Report(new Exception($"Erro ao enviar a reserva. Status : {response.StatusCode} Erro : {erro} "), new Dictionary<string, string>() { { "Pedido Reserva", "Pedido Reserva" } });

                return false;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }

        }

        /// <summary>
        /// Advertising list with a 5-second cap; no token, a non-success status and any exception
        /// all yield an empty list.
        /// </summary>
        public async Task<List<PublicidadeDTO>> ObterPublicidades()
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return new List<PublicidadeDTO>();
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                httpClient.Timeout = TimeSpan.FromSeconds(5);

                var response = await httpClient.GetAsync(ConstruirUrl(httpClient.BaseAddress, "Publicidade"));

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var publicidadeListResponseDTO = JsonConvert.DeserializeObject<PublicidadeResponseDTO>(json, ProdutoCatalogoConverter.Settings);

                    return publicidadeListResponseDTO.Dados;
                }

                return new List<PublicidadeDTO>();

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                return new List<PublicidadeDTO>();
            }
        }
        /// <summary>
        /// Active home page with a 20-second cap. No token, a non-success status or any exception
        /// gives null, and exceptions are swallowed without being logged.
        /// </summary>
        public async Task<PaginaInicialDTO> ObterPaginaInicialAtiva()
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return null;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                httpClient.Timeout = TimeSpan.FromSeconds(20);

                var response = await httpClient.GetAsync(ConstruirUrl(httpClient.BaseAddress, "PaginaInicial/Ativa"));

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var paginaInicialResponseDTO = JsonConvert.DeserializeObject<ApiResponseDTO<PaginaInicialDTO>>(json, ProdutoCatalogoConverter.Settings);

                    return paginaInicialResponseDTO.Dados;
                }

            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns the culture for the distributor's currency, and pt-BR whenever it cannot get
        /// one.
        /// </summary>
        public async Task<CultureInfo> ObterCulturaMoeda()
        {
            var culturaBrasil = new CultureInfo("pt-BR");

            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return culturaBrasil;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                httpClient.Timeout = TimeSpan.FromSeconds(20);

                var response = await httpClient.GetAsync(ConstruirUrl(httpClient.BaseAddress, "Distribuidor/Moeda"));

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var result = JsonConvert.DeserializeObject<ApiResponseDTO<object>>(json, ProdutoCatalogoConverter.Settings);

                    // Dados is read as object, cast to string and used as a culture name, so
                    // "en-US" yields that culture. A non-string, null or unknown name throws, and
                    // the catch falls back to pt-BR.
                    return new CultureInfo(((string)result.Dados));
                }

                return culturaBrasil;
            }
            catch (Exception)
            {
                return culturaBrasil;
            }
        }


        /// <summary>
        /// Products also bought together with the given one, from
        /// Produtos/compradoTambem?produtoId=N with a 5-second cap. It returns Dados.Produtos, or
        /// null on every failure path.
        /// </summary>
        public async Task<IEnumerable<ProdutoDTO>> ObterProdutosCompradosTambem(long produtoId)
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return null;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                httpClient.Timeout = TimeSpan.FromSeconds(5);

                var url = this.ConstruirUrl(httpClient.BaseAddress, "Produtos/compradoTambem").SetQueryParam("produtoId", produtoId, NullValueHandling.Remove);

                var response = await httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var responseDto = JsonConvert.DeserializeObject<ApiResponseDTO<DadosProdutoDTO>>(json, ProdutoCatalogoConverter.Settings);

                    var produtos = responseDto.Dados.Produtos;

                    return produtos;
                }
                return null;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }

        }

        /// <summary>
        /// Same shape and failure rules as ObterProdutosCompradosTambem, against
        /// Produtos/compradoJuntoKit.
        /// </summary>
        public async Task<IEnumerable<ProdutoDTO>> ObterProdutosCompradoJuntoKit(long produtoId)
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return null;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                httpClient.Timeout = TimeSpan.FromSeconds(5);

                var url = this.ConstruirUrl(httpClient.BaseAddress, "Produtos/compradoJuntoKit").SetQueryParam("produtoId", produtoId, NullValueHandling.Remove);

                var response = await httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var responseDto = JsonConvert.DeserializeObject<ApiResponseDTO<DadosProdutoDTO>>(json, ProdutoCatalogoConverter.Settings);

                    var produtos = responseDto.Dados.Produtos;

                    return produtos;
                }
                return null;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }

        }
        /// <summary>
        /// Links from the Midia/Links resource, returned from Dados.Links. A non-success status
        /// gives an empty list, but no token or an exception gives null.
        /// </summary>
        public async Task<List<PesquisaDTO>> ObterPesquisas()
        {
            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return null;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                httpClient.Timeout = TimeSpan.FromSeconds(5);

                var url = this.ConstruirUrl(httpClient.BaseAddress, "/Midia/Links");

                var response = await httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var responseDto = JsonConvert.DeserializeObject<ApiResponseDTO<LinksDTO>>(json);

                    var pesquisas = responseDto.Dados.Links;

                    return pesquisas;
                }

                return new List<PesquisaDTO>();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }

        }
        /// <summary>
        /// Group list from Produtos/grupos: null without a valid token, and an empty list on a
        /// non-success status or an exception.
        /// </summary>
        public async Task<List<GrupoDTO>> ObterGrupos()
        {

            try
            {
                var usuárioPossuiAccessTokenVálido = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiAccessTokenVálido)
                {
                    return null;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                var response = await httpClient.GetAsync(ConstruirUrl(httpClient.BaseAddress, "Produtos", "grupos"));

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var responseDto = JsonConvert.DeserializeObject<APIListaResponseDTO<GrupoDTO>>(json);

                    return responseDto.Dados;
                }

            }
            catch (Exception)
            {
                return new List<GrupoDTO>();
            }

            return new List<GrupoDTO>();
        }
    }
}

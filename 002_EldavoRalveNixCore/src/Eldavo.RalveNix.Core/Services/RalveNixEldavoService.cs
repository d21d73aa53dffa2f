/*
 * Generic client that moves sync entities between the device and the server. T is the local entity
 * and W the transfer type: W picks the route from a static type-to-route table, and AutoMapper
 * converts between T and W in both directions. Uploads post a RequestDTO envelope and map the
 * server's reply back to T, downloads send a row version and map the returned items, and a
 * single-entity fetch maps one object. Every request needs a valid token. Callers must tell null
 * (no token or exception) from an empty list (non-success status).
 */
using AutoMapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Eldavo.RalveNix.Core.Factories;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.Services
{
    public class RalveNixEldavoService<T, W> : IRalveNixEldavoService<T, W>
        where T : IEntidadeSincronizável
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IUserSession _userSession;
        private readonly IMapper _mapper;
        /// <summary>
        /// Camel-case names and explicit nulls for outgoing JSON only; replies are read with
        /// default settings.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver(), NullValueHandling = NullValueHandling.Include };
        /// <summary>
        /// Relative routes keyed by transfer type, resolved against the client's base address. All
        /// but the installation route sit under api/sincronizacao. A W missing from this table
        /// makes the public methods throw KeyNotFoundException before any request is sent.
        /// </summary>
        private static readonly IDictionary<Type, string> _mapeamentoDtoParaEndPoint
            = new Dictionary<Type, string>
            {
                { typeof(VendaDTO), "api/sincronizacao/vendas" },
                { typeof(VendaProdutoDTO), "api/sincronizacao/vendaProdutos" },
                { typeof(VendaParcelaDTO), "api/sincronizacao/vendaParcelas" },
                { typeof(VendaRecebívelDTO), "api/sincronizacao/vendaRecebiveis" },
                { typeof(VendaRecebidoDTO), "api/sincronizacao/vendaRecebidos" },
                { typeof(ProdutoPromoçãoDTO), "api/sincronizacao/produtoPromocoes" },
                { typeof(ClienteDTO), "api/sincronizacao/clientes" },
                { typeof(CatálogoPersonalizadoDTO), "api/sincronizacao/catalogospersonalizados" },
                { typeof(CatálogoPersonalizadoProdutoDTO), "api/sincronizacao/catalogoPersonalizadoProdutos" },
                { typeof(ConfiguraçãoPreçoProdutoDTO), "api/sincronizacao/configuracoesPrecoProdutos" },
                { typeof(MinhaMaletaProdutoDTO), "api/sincronizacao/minhaMaleta" },
                { typeof(MinhaMaletaMovimentoDTO), "api/sincronizacao/minhaMaletaMovimento" },
                { typeof(InstalacaoDTO), "api/instalacao" },
                { typeof(ConfiguraçãoPreçoDTO), "api/sincronizacao/configuracoesPreco" },
            };

        private readonly EldavoAppCenterLogger _logger;

        public RalveNixEldavoService(IHttpClientFactory httpClientFactory,
                IUserSession userSession,
                IMapper mapper,
                EldavoAppCenterLogger logger)
        {
            _httpClientFactory = httpClientFactory;
            _userSession = userSession;
            _mapper = mapper;
            _logger = logger;
        }

        public async Task<IEnumerable<T>> EnviarDadosParaSincronização(IEnumerable<T> dadosParaSincronizar)
        {
            // The lookup is outside any try, so an unmapped W throws straight to the caller.
            var endpoint = _mapeamentoDtoParaEndPoint[typeof(W)];

            var requestDTO = new RequestDTO<W>
            {
                Dados = _mapper.Map<IEnumerable<W>>(dadosParaSincronizar)
            };

            // Passes W as the method's first type argument and T as its return type; see the
            // type-parameter note below.
            var dados = await EnviarDadosParaSincronizaçãoEObterResposta<W, T>(requestDTO, endpoint);

            return dados;
        }

        public async Task<IEnumerable<T>> ObterDadosMaisRecentesDoServidor(string rowVersion)
        {
            var endpoint = _mapeamentoDtoParaEndPoint[typeof(W)];
            // The row version is appended without URL encoding: route api/sincronizacao/vendas and
            // version 123 give api/sincronizacao/vendas?rowVersion=123.
            var endPointComParametros = endpoint + "?rowVersion=" + rowVersion;

            var dados = await ObterDadosSincronizadosDoEndpoint<W, T>(endPointComParametros);
            return dados;
        }

        /// <summary>
        /// The method's own T hides the class's T. Callers pass W then T, so inside this method T
        /// is the transfer type and TReturn the entity.
        /// </summary>
        private async Task<IEnumerable<TReturn>> EnviarDadosParaSincronizaçãoEObterResposta<T, TReturn>(RequestDTO<T> dadosParaSincronizar, string endpoint)
        {
            try
            {
                var usuárioPossuiToken = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiToken)
                {
                    // Null here means nothing was sent; an empty list further down means the
                    // server refused.
                    return null;
                }

                var logCompleto = JsonConvert.SerializeObject(dadosParaSincronizar);

                var httpClient = await CriarHttpClientComAuthorizationHeader();
                var stringContent = new StringContent(JsonConvert.SerializeObject(dadosParaSincronizar, _jsonSettings), Encoding.UTF8, "application/json");
                var retorno = await httpClient.PostAsync(endpoint, stringContent);

                if (retorno.IsSuccessStatusCode)
                {
                    // The reply is read as the same RequestDTO envelope and its Dados mapped back
                    // to entities.
                    var respostaDTO = JsonConvert.DeserializeObject<RequestDTO<T>>(await retorno.Content.ReadAsStringAsync());

                    IEnumerable<TReturn> dadosDTO = _mapper.Map<IEnumerable<TReturn>>(respostaDTO.Dados);

                    // Writes the route, the whole indented payload and the status code to the
                    // console on every successful upload.
                    Console.WriteLine("ENVIO API: " + endpoint + "\n\n\n" + JsonConvert.SerializeObject(dadosParaSincronizar, Formatting.Indented) + " \n\n " + retorno.StatusCode);
                    return dadosDTO;
                }
                else
                {
                    return new List<TReturn>();
                }
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
                return null;
            }
        }

        private async Task<IEnumerable<TReturn>> ObterDadosSincronizadosDoEndpoint<T, TReturn>(string endpoint)
        {
            try
            {
                var usuárioPossuiToken = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiToken)
                {
                    return null;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                var response = await httpClient.GetAsync(endpoint);

                if (response.IsSuccessStatusCode)
                {
                    // As in the upload, the generic T here is the transfer type; the whole reply
                    // is also written to the console.
                    var retornoServidor = JsonConvert.DeserializeObject<RequestDTO<T>>(await response.Content.ReadAsStringAsync());
                    Console.WriteLine("RETORNO API:" + endpoint + " \n\n " + JsonConvert.SerializeObject(retornoServidor, Formatting.Indented));

                    IEnumerable<TReturn> dadosDTO = _mapper.Map<IEnumerable<TReturn>>(retornoServidor.Dados);

                    return dadosDTO;
                }
                else
                {
                    return new List<TReturn>();
                }
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
                return null;
            }
        }

        private async Task<HttpClient> CriarHttpClientComAuthorizationHeader()
        {
            var httpClient = _httpClientFactory.CriarHttpClientParaAPIManager();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _userSession.ObterAccessToken());

            return httpClient;
        }

        /// <summary>
        /// Fetches one object from W's route with no query and maps it to T. InstalacaoService uses
        /// this path to obtain the installation entity.
        /// </summary>
        public async Task<T> ObterDadosDeEntidadeDoServidor()
        {
            var endpoint = _mapeamentoDtoParaEndPoint[typeof(W)];

            var dados = await ObterEntidadeDoServidor<W, T>(endpoint);
            return dados;
        }

        /// <summary>
        /// Unlike the list methods, the body is deserialized directly as T, with no RequestDTO
        /// envelope.
        /// </summary>
        public async Task<TReturn> ObterEntidadeDoServidor<T, TReturn>(string endpoint)
        {
            try
            {
                var usuárioPossuiToken = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiToken)
                {
                    // new List<TReturn>().FirstOrDefault() is simply default(TReturn): null for
                    // reference types, zero-like for value types. The same value is returned on a
                    // bad status and on an exception.
                    return new List<TReturn>().FirstOrDefault();
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                var response = await httpClient.GetAsync(endpoint);

                if (response.IsSuccessStatusCode)
                {
                    var retornoServidor = JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());

                    var dados = _mapper.Map<TReturn>(retornoServidor);

                    return dados;
                }
                else
                {
                    return new List<TReturn>().FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
                return new List<TReturn>().FirstOrDefault();
            }
        }
    }
}

/*
 * Fetches the most recent synchronized records for one origin id from the server API and returns
 * them mapped to the entity type T. The DTO type W picks the endpoint path from a static table,
 * and the origin id is added as a query parameter. The private fetch checks the session token,
 * builds a client with a bearer header, sends a GET, deserializes the response wrapper and maps
 * its Dados list with AutoMapper. Callers get null when there is no valid token or an exception
 * was logged, and an empty list when the server answers with a non-success status.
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
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.Services
{
    public class MinhaMaletaMovimentoCompraService<T, W> : IMinhaMaletaMovimentoCompraService<T, W>
        where T : IEntidadeSincronizável
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IUserSession _userSession;
        private readonly IMapper _mapper;
        private readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver(), NullValueHandling = NullValueHandling.Include };
        /// <summary>
        /// Only MinhaMaletaMovimentoCompraDTO has a path here, so any other W makes the lookup in
        /// ObterDadosMaisRecentesPorIdOrigem throw KeyNotFoundException; that lookup sits outside
        /// the try block, so the exception reaches the caller.
        /// </summary>
        private static readonly IDictionary<Type, string> _mapeamentoDtoParaEndPoint
            = new Dictionary<Type, string>
            {
                { typeof(MinhaMaletaMovimentoCompraDTO), "api/sincronizacao/minhaMaletaMovimentoCompra" },
            };

        private readonly EldavoAppCenterLogger _logger;

        public MinhaMaletaMovimentoCompraService(IHttpClientFactory httpClientFactory,
                IUserSession userSession,
                IMapper mapper,
                EldavoAppCenterLogger logger)
        {
            _httpClientFactory = httpClientFactory;
            _userSession = userSession;
            _mapper = mapper;
            _logger = logger;
        }

        public async Task<IEnumerable<T>> ObterDadosMaisRecentesPorIdOrigem(string idOrigem)
        {
            var endpoint = _mapeamentoDtoParaEndPoint[typeof(W)];
            // For example, idOrigem "abc" produces
            // "api/sincronizacao/minhaMaletaMovimentoCompra?idOrigem=abc", which the factory-made
            // client resolves as a relative URI.
            var endPointComParametros = endpoint + "?idOrigem=" + idOrigem;

            var dados = await ObterDadosSincronizadosDoEndpoint<W, T>(endPointComParametros);
            return dados;
        }

        /// <summary>
        /// The method's own T shadows the class's T: the public caller passes the DTO type W as T
        /// and the entity type as TReturn, so the JSON is read as DTOs and then mapped to entities.
        /// </summary>
        private async Task<IEnumerable<TReturn>> ObterDadosSincronizadosDoEndpoint<T, TReturn>(string endpoint)
        {
            try
            {
                // Without a valid token the request is not attempted, and null is returned instead
                // of an empty list.
                var usuárioPossuiToken = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiToken)
                {
                    return null;
                }

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                var response = await httpClient.GetAsync(endpoint);

                if (response.IsSuccessStatusCode)
                {
                    var retornoServidor = JsonConvert.DeserializeObject<RequestDTO<T>>(await response.Content.ReadAsStringAsync());

                    // Mapping goes through the injected AutoMapper configuration, which must hold
                    // a map from the DTO type to the entity type.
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
                // Network, deserialization and mapping errors all end here, logged and turned into
                // null.
                _logger.Report(ex);
                return null;
            }
        }

        /// <summary>
        /// A new client is created for every request, and the access token is read again each time.
        /// </summary>
        private async Task<HttpClient> CriarHttpClientComAuthorizationHeader()
        {
            var httpClient = _httpClientFactory.CriarHttpClientParaAPIManager();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _userSession.ObterAccessToken());

            return httpClient;
        }
    }
}

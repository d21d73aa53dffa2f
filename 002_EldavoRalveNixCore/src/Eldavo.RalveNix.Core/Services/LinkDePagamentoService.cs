/*
 * Finds or creates an external payment link for a sale and records it locally.
 * ObterLinkDePagamentoNoParceiroExterno first asks the partner for a pending link named after the
 * sale id. If one exists, it is mapped, given the configured link base URL, inserted into the link
 * repository and returned; otherwise a new link is requested using credentials fetched from the
 * catalogue API. A separate check decides whether a user may see a sale's link, based on a
 * preference flag, the sale's payment method and its receivables. Failures in the partner calls
 * are logged and surface as null.
 */
using AutoMapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Eldavo.RalveNix.Core.Factories;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Config;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.Services
{
    public class LinkDePagamentoService : ILinkDePagamentoService
    {
        // Configurações de Requisição
        private const string RotaPadrão = "muxi/api/payment_links";

        // Repositórios
        private readonly IVendasRepositório _vendaRepositório;
        private readonly IVendaComLinkPagamentoMuxiRepositório _vendaLinksDePagamentoRepositório;

        // Dependências
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IUserSession _userSession;
        private readonly IRecebíveisRepositório _recebíveisRepositório;
        private readonly IEldavoAPIService _eldavoAPIService;
        private readonly EldavoAppCenterLogger _logger;
        private readonly IMapper _mapper;
        private readonly IPreferences _preferences;
        private readonly IConfigFile _configFile;

        public LinkDePagamentoService(IHttpClientFactory httpClientFactory,
           IMapper mapper,
           IVendaComLinkPagamentoMuxiRepositório vendaLinksDePagamentoRepositório,
           IVendasRepositório vendaRepositório,
           IRecebíveisRepositório recebíveisRepositório,
           IUserSession userSession,
           IEldavoAPIService eldavoAPIService,
           EldavoAppCenterLogger logger,
           IPreferences preferences,
           IConfigFile configFile)
        {
            _httpClientFactory = httpClientFactory;
            _mapper = mapper;
            _logger = logger;
            _recebíveisRepositório = recebíveisRepositório;
            _eldavoAPIService = eldavoAPIService;
            _vendaRepositório = vendaRepositório;
            _vendaLinksDePagamentoRepositório = vendaLinksDePagamentoRepositório;
            _userSession = userSession;
            _preferences = preferences;
            _configFile = configFile;
        }

        /// <summary>
        /// The search result decides the path: a non-empty list reuses the found link, while null
        /// or empty leads to creation.
        /// </summary>
        public async Task<VendaComLinkPagamentoMuxi> ObterLinkDePagamentoNoParceiroExterno(Venda venda)
        {
            var linksDePagamentoDaVenda = await BuscarLinkDePagamentoPendenteNoParceiro(venda);

            if (linksDePagamentoDaVenda != null && linksDePagamentoDaVenda.Any())
            {
                // Only the first returned link is used.
                var vendaLinkDePagamento = _mapper.Map<VendaComLinkPagamentoMuxi>(linksDePagamentoDaVenda.First());

                // The mapped record receives the link base URL from the config's API section
                // before it is stored. Links made by CriarLinkDePagamentoComParceiro skip this
                // step.
                vendaLinkDePagamento.AdicionarLinkMuxConfiguração(_configFile.ConfigRoot.Api.MuxUrl);

                await _vendaLinksDePagamentoRepositório.Inserir(vendaLinkDePagamento);

                return vendaLinkDePagamento;
            }
            else
            {
                var vendaLinkDePagamento = await CriarLinkDePagamentoComParceiro(venda);
                return vendaLinkDePagamento;
            }
        }

        /// <summary>
        /// Three gates must all pass, checked in order, and the first failing gate returns false.
        /// Repository errors are not caught here and reach the caller.
        /// </summary>
        public async Task<bool> UsuárioPodeVisualizarLinkDePagamentoDaVenda(Guid idVenda)
        {
            // First gate: a preference flag that defaults to false, so without it no sale's link
            // is visible.
            bool vendedorPossuiAcessoAoLinkDePagamento = _preferences.Get("PossuiAcessoAoLinkDePagamento", false);
            if (!vendedorPossuiAcessoAoLinkDePagamento)
            {
                return false;
            }

            var venda = await _vendaRepositório.ObterVenda(idVenda);
            // Second gate: the sale must have been paid by payment link, as
            // Venda.FoiPagaComLinkPagamento reports.
            var vendaFoiPagaComLinkDePagamento = venda.FoiPagaComLinkPagamento();

            if (!vendaFoiPagaComLinkDePagamento)
            {
                return false;
            }

            var recebíveisPossuiOutraFormaDePagamento =
                    await _recebíveisRepositório.VendaLinkDePagamentoTemRecebívelComOutraFormaDePagamento(idVenda);

            // Third gate: the link is visible only when no receivable of the sale uses another
            // payment method.
            return !recebíveisPossuiOutraFormaDePagamento;
        }

        private async Task<IEnumerable<InformaçõesLinkPagamentoDaMuxi>> BuscarLinkDePagamentoPendenteNoParceiro(Venda venda)
        {
            try
            {
                var httpClient = await CriarHttpClientComAuthorizationHeader();
                // Relative path, resolved against the client's base address. It asks for at most
                // one PENDING link whose name is the sale's Guid: …?limit=1&linkName=<sale
                // id>&paymentLinkStatus=PENDING.
                var response =
                    await httpClient.GetAsync($"{RotaPadrão}?limit=1&linkName={venda.Id}&paymentLinkStatus=PENDING");

                if (response.IsSuccessStatusCode)
                {
                    var requisiçãoLinkPagamentoMuxiResponse =
                                JsonConvert.DeserializeObject<RequisiçãoLinkPagamentoMuxiResponseDTO>(await response.Content.ReadAsStringAsync());

                    // A null body or null Objects gives null, which the caller treats like an
                    // empty result and goes on to create a link.
                    return requisiçãoLinkPagamentoMuxiResponse?.Objects;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
                return null;
            }
        }

        private async Task<VendaComLinkPagamentoMuxi> CriarLinkDePagamentoComParceiro(Venda venda)
        {
            var dadosParaRequisiçãoNoParceiro = await _eldavoAPIService.ObterDadosParaRequisiçãoDoLinkDePagamento();

            // Both null (no token, error, other status) and an empty DTO (the API answered 403)
            // stop here. PossuiDadosParaRequisição decides whether the credentials are usable.
            if (dadosParaRequisiçãoNoParceiro == null || !dadosParaRequisiçãoNoParceiro.PossuiDadosParaRequisição())
            {
                return null;
            }

            try
            {
                // This token check runs after the credentials call, which makes its own check.
                var usuárioPossuiToken = await _userSession.UsuárioPossuiAccessTokenVálido();

                if (!usuárioPossuiToken)
                {
                    return null;
                }

                var requisiçãoLinkPagamentoMuxi = new RequisiçãoLinkPagamentoMuxiRequestDTO(dadosParaRequisiçãoNoParceiro, venda);

                // Camel-case names and explicit nulls are sent, while the reply is read with
                // Newtonsoft's default settings.
                var objetoParaEnvio = new StringContent(JsonConvert.SerializeObject(requisiçãoLinkPagamentoMuxi,
                    new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver(), NullValueHandling = NullValueHandling.Include }),
                    Encoding.UTF8, "application/json");

                var httpClient = await CriarHttpClientComAuthorizationHeader();

                // A POST to the same relative route creates the link. The reply is a single link
                // object, not the list envelope returned by the search.
                var response = await httpClient.PostAsync(RotaPadrão, objetoParaEnvio);
                if (response.IsSuccessStatusCode)
                {
                    var informaçõesLinkPagamentoDaMuxi =
                      JsonConvert.DeserializeObject<InformaçõesLinkPagamentoDaMuxi>(await response.Content.ReadAsStringAsync());

                    var vendaLinkDePagamento = _mapper.Map<VendaComLinkPagamentoMuxi>(informaçõesLinkPagamentoDaMuxi);

                    // A link whose mapped IdVenda is Guid.Empty is not stored, and the caller gets
                    // null as if creation had failed.
                    if (vendaLinkDePagamento.IdVenda == Guid.Empty)
                    {
                        return null;
                    }

                    await _vendaLinksDePagamentoRepositório.Inserir(vendaLinkDePagamento);
                    return vendaLinkDePagamento;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
                return null;
            }
        }

        /// <summary>
        /// Gets a client from the factory and sets its default Authorization header to Bearer plus
        /// the session's current access token.
        /// </summary>
        private async Task<HttpClient> CriarHttpClientComAuthorizationHeader()
        {
            var httpClient = _httpClientFactory.CriarHttpClientParaAPIManager();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _userSession.ObterAccessToken());

            return httpClient;
        }
    }
}

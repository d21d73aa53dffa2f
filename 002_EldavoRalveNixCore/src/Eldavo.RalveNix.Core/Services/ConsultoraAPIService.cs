/*
 * Wraps the consultant endpoints of the API manager: the distributor lookup, the unread-message
 * count, the paged message list, a single message, and marking a message as read. Each public
 * method follows the same path. It confirms the session token is valid, gets a
 * Bearer-authenticated client from the private helper, adds an Origin header, builds a URL from
 * the client's BaseAddress plus the fixed "consultora" route, sends the request and unwraps the
 * Dados field of the ApiResponseDTO envelope. An invalid token, a non-success status or an
 * exception returns null, 0 or false, and exceptions go to the logger.
 */
using Flurl;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Factories;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.DTOs.Converters;
using Eldavo.RalveNix.Core.Seguranca;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.Services
{
	public class ConsultoraAPIService : IConsultoraAPIService
	{
		#region Construtor

		private readonly IHttpClientFactory _httpClientFactory;
		private readonly IUserSession _userSession;
		/// <summary>
		/// This fixed segment is the first path segment that ConstruirUrl places before every
		/// resource path in this class.
		/// </summary>
		private readonly string _rotaPadrão = "consultora";
		private readonly EldavoAppCenterLogger _logger;

		public ConsultoraAPIService(IHttpClientFactory httpClientFactory, IUserSession userSession, EldavoAppCenterLogger logger)
		{
			_httpClientFactory = httpClientFactory;
			_userSession = userSession;
			_logger = logger;
		}

		#endregion

		public async Task<DistribuidorDTO> ObterDistribuidor()
		{
			try
			{
				if ((await _userSession.UsuárioPossuiAccessTokenVálido()) is false)
				{
					return null;
				}

				// The TryParse result is not checked. A client code that is not a whole number
				// leaves codigoCliente at 0, so the request goes to consultora/Distribuidor/0.
				int.TryParse(await _userSession.ObterCódigoDoCliente(), out int codigoCliente);

				var httpClient = await CriarHttpClientComAuthorizationHeader();
				var url = ConstruirUrl(httpClient.BaseAddress, "Distribuidor", codigoCliente);

				// The Origin header is added after the Authorization header and before the request
				// is sent. All five public methods set the same value.
				httpClient.DefaultRequestHeaders.Add("Origin", "https://portal-web.example");
				HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

				if (httpResponseMessage.IsSuccessStatusCode)
				{
					var stringResult = await httpResponseMessage.Content.ReadAsStringAsync();
					string json = stringResult;
					ApiResponseDTO<DistribuidorDTO> apiResponse = JsonConvert.DeserializeObject<ApiResponseDTO<DistribuidorDTO>>(json);
					// Only the Dados payload is returned. If the body deserializes to null, the
					// access throws inside the try block, and the caller gets null.
					return apiResponse.Dados;
				}
				else
				{
					return null;
				}
			}
			catch (Exception exception)
			{
				_logger.Report(exception);
				return null;
			}
		}

		public async Task<int> ObterQuantidadeMensagensNaoVisualizadas()
		{
			try
			{
				if ((await _userSession.UsuárioPossuiAccessTokenVálido()) is false)
				{
					// Zero is returned for an invalid token, an error status or an exception. It
					// is the same value as a real count of no unread messages.
					return 0;
				}

				var httpClient = await CriarHttpClientComAuthorizationHeader();
				httpClient.DefaultRequestHeaders.Add("Origin", "https://portal-web.example");

				var url = ConstruirUrl(httpClient.BaseAddress, "message/consultora/quantidadeNaoVisualizada");
				// Flurl's SetQueryParam changes this Url in place, which is why its return value
				// is not kept. The fixed value 2 is always sent for "sistema".
				url.SetQueryParam("sistema", 2, Flurl.NullValueHandling.Remove);
				
				HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

				if (httpResponseMessage.IsSuccessStatusCode)
				{
					var stringResult = await httpResponseMessage.Content.ReadAsStringAsync();
					string json = stringResult;
					ApiResponseDTO<int> apiResponse = JsonConvert.DeserializeObject<ApiResponseDTO<int>>(json);
					return apiResponse.Dados;
				}
				else
				{
					return 0;
				}
			}
			catch (Exception exception)
			{
				_logger.Report(exception);
				return 0;
			}
		}

		public async Task<ListaMensagensDTO> ObterListaMensagens(int? page = 1, int? qtyPerPage = 10)
		{
			try
			{
				if ((await _userSession.UsuárioPossuiAccessTokenVálido()) is false)
				{
					return null;
				}

				var httpClient = await CriarHttpClientComAuthorizationHeader();
				httpClient.DefaultRequestHeaders.Add("Origin", "https://portal-web.example");

				var url = ConstruirUrl(httpClient.BaseAddress, "message/consultora");
				url.SetQueryParam("sistema", 2, Flurl.NullValueHandling.Remove);
				// With NullValueHandling.Remove, a null page or qtyPerPage is left out of the
				// query. For example, page null and qtyPerPage 10 give ?sistema=2&qtyPerPage=10.
				// The defaults are 1 and 10.
				url.SetQueryParam("page", page, Flurl.NullValueHandling.Remove);
				url.SetQueryParam("qtyPerPage", qtyPerPage, Flurl.NullValueHandling.Remove);

				HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

				if (httpResponseMessage.IsSuccessStatusCode)
				{
					var stringResult = await httpResponseMessage.Content.ReadAsStringAsync();
					string json = stringResult;
					ApiResponseDTO<ListaMensagensDTO> apiResponse = JsonConvert.DeserializeObject<ApiResponseDTO<ListaMensagensDTO>>(json);

					return apiResponse.Dados;
				}
				else
				{
					return null;
				}
			}
			catch (Exception exception)
			{
				_logger.Report(exception);
				return null;
			}
		}

		public async Task<MensagemDTO> ObterMensagemPeloId(int id)
		{
			try
			{
				if ((await _userSession.UsuárioPossuiAccessTokenVálido()) is false)
				{
					return null;
				}

				var httpClient = await CriarHttpClientComAuthorizationHeader();
				httpClient.DefaultRequestHeaders.Add("Origin", "https://portal-web.example");

				// The id is interpolated into a single segment string, and the slash inside it
				// stays a path separator, giving consultora/Message/{id}.
				var url = ConstruirUrl(httpClient.BaseAddress, $"Message/{id}");

				HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

				if (httpResponseMessage.IsSuccessStatusCode)
				{
					var stringResult = await httpResponseMessage.Content.ReadAsStringAsync();
					string json = stringResult;
					ApiResponseDTO<MensagemDTO> apiResponse = JsonConvert.DeserializeObject<ApiResponseDTO<MensagemDTO>>(json);
					return apiResponse.Dados;
				}
				else
				{
					return null;
				}
			}
			catch (Exception exception)
			{
				_logger.Report(exception);
				return null;
			}
		}
		public async Task<bool> GravarMensagemLida(int mensagemId)
		{
			try
			{
				if ((await _userSession.UsuárioPossuiAccessTokenVálido()) is false)
				{
					return false;
				}

				var httpClient = await CriarHttpClientComAuthorizationHeader();
				httpClient.DefaultRequestHeaders.Add("Origin", "https://portal-web.example");

				var url = ConstruirUrl(httpClient.BaseAddress, "Message/Consultora/Visualizada");

				// The body is only the serialized integer, using the shared
				// ProdutoCatalogoConverter settings. For example, the id 57 becomes the JSON text
				// 57.
				var stringContent = new StringContent(JsonConvert.SerializeObject(mensagemId, ProdutoCatalogoConverter.Settings), System.Text.Encoding.UTF8, "application/json");

				HttpResponseMessage httpResponseMessage = await httpClient.PostAsync(url, stringContent);

				if (httpResponseMessage.IsSuccessStatusCode)
				{
					var stringResult = await httpResponseMessage.Content.ReadAsStringAsync();
					string json = stringResult;
					ApiResponseDTO<bool> apiResponse = JsonConvert.DeserializeObject<ApiResponseDTO<bool>>(json);

					// The API's own Dados flag becomes the result, so a successful HTTP status can
					// still produce false.
					return apiResponse.Dados;
				}
				else
				{
					return false;
				}
			}
			catch (Exception exception)
			{
				_logger.Report(exception);
				return false;
			}
		}

		private async Task<HttpClient> CriarHttpClientComAuthorizationHeader()
		{
			var httpClient = _httpClientFactory.CriarHttpClientParaAPIManager();
			httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _userSession.ObterAccessToken());

			return httpClient;
		}

		/// <summary>
		/// Appends "consultora" and then each resource as further segments to the base address. For
		/// example, "Distribuidor" and 42 give BaseAddress/consultora/Distribuidor/42. The false
		/// argument keeps the route segment from being fully encoded.
		/// </summary>
		private Url ConstruirUrl(Uri urlBase, params object[] recursos)
		{
			return new Url(urlBase)
				.AppendPathSegment(_rotaPadrão, false)
				.AppendPathSegments(recursos);
		}
	}
}

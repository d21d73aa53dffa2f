/*
 * Sends the given products, a title and the stored price-adjustment settings to the API to create
 * a shared custom catalog, then turns the id the API returns into a catalog link. The public
 * method checks connectivity, the input and the session token before it builds an authenticated
 * client through the private helper. Every failure path, including any thrown exception, ends in
 * null rather than an error, so callers only need a null check.
 */
using AutoMapper;
using Flurl;
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Factories;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Config;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.Services
{

	public class CatálogoPersonalizadoService
	{

		private readonly IHttpClientFactory _httpClientFactory;
		private readonly IUserSession _userSession;
		private readonly EldavoAppCenterLogger _logger;
		private readonly IMapper _mapper;
		private readonly IConfigFile _configFile;
		private readonly IConnectivity _connectivity;
		private readonly IProdutosRepositório _produtosRepositório;
		private readonly IProdutosResumidosRepositório _produtosResumidosRepositório;
		private readonly IConfiguraçõesRepositório _configuraçõesRepositório;

		public CatálogoPersonalizadoService(IHttpClientFactory httpClientFactory, IUserSession userSession, EldavoAppCenterLogger logger, 
			IMapper mapper, IConnectivity connectivity, IProdutosRepositório produtosRepositório, IProdutosResumidosRepositório produtosResumidosRepositório, 
			IConfiguraçõesRepositório configuraçõesRepositório, IConfigFile configFile)
		{
			_httpClientFactory = httpClientFactory;
			_userSession = userSession;
			_logger = logger;
			_mapper = mapper;
			_configFile = configFile;
			_connectivity = connectivity;
			_produtosRepositório = produtosRepositório;
			_produtosResumidosRepositório = produtosResumidosRepositório;
			_configuraçõesRepositório = configuraçõesRepositório;
		}

		public virtual async Task<string> CriarCatálogoPersonalizado(IEnumerable<ProdutoViewModel> produtos, string título)
		{
			// Connectivity is checked first, so without internet access no token lookup or
			// repository read takes place.
			if (_connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
			{
				return null;
			}

			// A null or empty sequence also yields null, so the API is never asked to create an
			// empty catalog.
			if (produtos is null || produtos.Any() is false)
			{
				return null;
			}

			try
			{
				if ((await _userSession.UsuárioPossuiAccessTokenVálido()) is false)
				{
					return null;
				}

				var httpClient = await CriarHttpClientComAuthorizationHeader();
				// HttpClient rejects a Timeout change after it has sent a request, so this line
				// must stay before PostAsync.
				httpClient.Timeout = TimeSpan.FromSeconds(10);

				var configuracaoDePreco = await _configuraçõesRepositório.ObtemConfiguracaoDePrecoParaTodosProdutos();
				var configuracaoPreco = configuracaoDePreco;

				var catalogoPersonalizado = _mapper.Map<IEnumerable<CatálogoPersonalizadoProdutoCompartilhadoDTO>>(produtos);

				// Because of the ?. operator, when no price configuration is stored both
				// adjustment values are sent as null instead of throwing.
				CatálogoPersonalizadoRequestDTO catalogoPersonalizadoRequestDTO = new CatálogoPersonalizadoRequestDTO(
					título, catalogoPersonalizado, configuracaoPreco?.ValorReajuste, configuracaoPreco?.PercentualReajuste);

				var stringContent = new StringContent(JsonConvert.SerializeObject(catalogoPersonalizadoRequestDTO), Encoding.UTF8, "application/json");

				// The relative path is resolved against the BaseAddress of the client that the
				// factory returns.
				HttpResponseMessage httpResponseMessage = await httpClient.PostAsync("api/catalogo-personalizado", stringContent);

				if (httpResponseMessage.IsSuccessStatusCode)
				{
					var stringResult = await httpResponseMessage.Content.ReadAsStringAsync();
					var response = JsonConvert.DeserializeObject<CatálogoPersonalizadoResponseDTO>(stringResult);

					// The link is built from the configured catalog URL, not from the API host. If
					// the response body or its Id is null, the last segment falls back to
					// Guid.Empty, so a link string is still returned. Flurl's Url converts
					// implicitly to the string result.
					return new Url(_configFile.ConfigRoot.Api.CatálogoUrl)
						.AppendPathSegment("catalogopersonalizado", false)
						.AppendPathSegment(response?.Id ?? Guid.Empty, false);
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

		/// <summary>
		/// Attaches the session access token as a Bearer header. This method only reads the token,
		/// so callers check that it is valid first.
		/// </summary>
		private async Task<HttpClient> CriarHttpClientComAuthorizationHeader()
		{
			var httpClient = _httpClientFactory.CriarHttpClientParaAPIManager();
			httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await _userSession.ObterAccessToken());

			return httpClient;
		}
	}
}

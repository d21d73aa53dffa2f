/*
 * Caches advertisements as a JSON list under the key "PublicidadesChave" in the application
 * store's Properties, and fetches advertisements and surveys from the API. ObterPublicidadesOnline
 * compares the fetched list with the cached one: when they differ it stores the new list and
 * clears the "PublicidadeJáFoiExibido" preference, otherwise it rewrites the cache to drop
 * inactive entries. Saving always keeps only entries whose PublicidadeAtiva() is true, so the
 * cache holds active advertisements only. The survey methods query the API only when the device
 * reports internet access and answer null otherwise or on error; the current survey comes from a
 * JSON preference instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Prism.AppModel;
using Prism.Logging;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class PublicidadesRepositório : IPublicidadesRepositório
    {
        private readonly IApplicationStore _applicationStore;
        private readonly IEldavoDb _eldavoDb;
        private readonly IEldavoAPIService _eldavoApiService;
        private readonly IConnectivity _connectivity;
        private readonly IMapper _mapper;
        private readonly IUserSession _userSession;
        private readonly ILogger _logger;
        private readonly IPreferences _preferências;

        public PublicidadesRepositório(
            IEldavoDb eldavoDb,
            IEldavoAPIService eldavoApiService,
            IConnectivity connectivity,
            IMapper mapper,
            IUserSession userSession,
            Prism.Logging.ILogger logger,
            IApplicationStore applicationStore,
            IPreferences preferências)
        {
            _eldavoDb = eldavoDb;
            _eldavoApiService = eldavoApiService;
            _connectivity = connectivity;
            _mapper = mapper;
            _userSession = userSession;
            _logger = logger;
            _applicationStore = applicationStore;
            _preferências = preferências;
        }

        public async Task SalvarPublicidades(List<PublicidadeDTO> publicidades)
        {
            // A null or empty input leaves the stored list untouched instead of clearing it.
            if (_applicationStore == null ||
                _applicationStore.Properties == null ||
                publicidades == null ||
                publicidades.IsNullOrEmpty())
            {
                return;
            }

            var listaPublicidadesAtiva = publicidades.Where(x => x.PublicidadeAtiva()).ToList();
            var listaSalvar = JsonConvert.SerializeObject(listaPublicidadesAtiva);

            _applicationStore.Properties["PublicidadesChave"] = listaSalvar;

            // Properties changes are persisted only by this call.
            await _applicationStore.SavePropertiesAsync();
        }

        public List<PublicidadeDTO> ObterPublicidades()
        {
            try
            {
                if (this._applicationStore == null ||
                    this._applicationStore.Properties == null ||
                    this._applicationStore.Properties.IsNullOrEmpty())
                {
                    // Any read or deserialization failure also ends in an empty list, so callers
                    // never see an exception from here.
                    return new List<PublicidadeDTO>();
                }

                var contemKeyPublicidades = this._applicationStore.Properties.ContainsKey("PublicidadesChave");
                if (contemKeyPublicidades)
                {
                    var publicidadesSalvasEmJson = this._applicationStore.Properties["PublicidadesChave"] as string;
                    var lista = JsonConvert.DeserializeObject<List<PublicidadeDTO>>(publicidadesSalvasEmJson);

                    // Sorted by Id descending so the order matches the list
                    // ObterPublicidadesOnline builds for comparison.
                    return lista.OrderByDescending(x => x.Id).ToList();
                }
            }
            catch (Exception)
            {
                return new List<PublicidadeDTO>();
            }
            return new List<PublicidadeDTO>();
        }

        /// <summary>
        /// Returns whether the key existed; only the in-memory Properties dictionary changes, as
        /// SavePropertiesAsync is not called here.
        /// </summary>
        public bool RemoverPublicidades()
        {
            if (this._applicationStore == null ||
                this._applicationStore.Properties == null)
            {
                return false;
            }
            return this._applicationStore.Properties.Remove("PublicidadesChave");
        }

        public async Task RemoverPublicidadesInativas()
        {
            try
            {
                if (_applicationStore != null &&
                    _applicationStore.Properties != null &&
                    _applicationStore.Properties.ContainsKey("PublicidadesChave"))
                {
                    var publicidadesSalvasEmJson = _applicationStore.Properties["PublicidadesChave"] as string;
                    List<PublicidadeDTO> lista = JsonConvert.DeserializeObject<List<PublicidadeDTO>>(publicidadesSalvasEmJson);

                    // Re-saving the cached list passes it through SalvarPublicidades, which
                    // filters out entries that are no longer active; if all are inactive the
                    // stored value becomes an empty JSON list.
                    await this.SalvarPublicidades(lista);
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task ObterPublicidadesOnline()
        {
            var publicidadesOnline = await _eldavoApiService.ObterPublicidades();

            // An empty API result changes nothing, leaving the cache and the display flag as they
            // were.
            if (publicidadesOnline.Any())
            {
                var existePublicidadeNova = this.ExistePublicidadeNova(
                    publicidadesOnline.OrderByDescending(x => x.Id).ToList(),
                    this.ObterPublicidades());
                if (existePublicidadeNova)
                {
                    // Clearing this flag lets the newly saved advertisements be shown again.
                    _preferências.Set("PublicidadeJáFoiExibido", false);
                    await SalvarPublicidades(publicidadesOnline);
                }
                else
                {
                    await RemoverPublicidadesInativas();
                }
            }
        }

        /// <summary>
        /// Null on either side counts as new; otherwise the lists must match in length and order,
        /// element by element using PublicidadeDTO's Equals, to count as unchanged.
        /// </summary>
        public bool ExistePublicidadeNova(List<PublicidadeDTO> publicidadesOnline, List<PublicidadeDTO> publicidadesLocais)
        {
            if (publicidadesOnline == null || publicidadesLocais == null)
            {
                return true;
            }

            return !publicidadesOnline.SequenceEqual(publicidadesLocais);
        }

        public async Task<List<PesquisaDTO>> ObterPesquisas()
        {
            if (_connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    var pesquisas = await _eldavoApiService.ObterPesquisas();
                    // Null comes back when the API returns null, when offline, or after an error
                    // that is logged.
                    return pesquisas?.ToList();
                }
                catch (Exception e)
                {
                    _logger.Report(e);
                }
            }

            return null;
        }

        public async Task<PesquisaDTO> ObterPesquisaMaisRecente()
        {
            if (_connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    var pesquisas = await _eldavoApiService.ObterPesquisas();
                    var pesquisa = new PesquisaDTO();
                    if (pesquisas != null)
                    {
                        // Picks the first survey in API order whose end date is today or later,
                        // ignoring time of day; null if none qualifies.
                        pesquisa = pesquisas.FirstOrDefault(x => x.DataFim.Date >= DateTime.Now.Date);
                        return pesquisa;
                    }
                }
                catch (Exception e)
                {
                    _logger.Report(e);
                }
            }

            return null;
        }

        /// <summary>
        /// Contains no await, so it completes synchronously and returns whatever the
        /// "JsonPesquisaAtual" preference deserializes to.
        /// </summary>
        public async Task<PesquisaDTO> ObterPesquisaAtual()
        {
            string pesquisaAtualJson = _preferências.Get("JsonPesquisaAtual", "");
            var pesquisa = JsonConvert.DeserializeObject<PesquisaDTO>(pesquisaAtualJson);

            return pesquisa;
        }
    }
}

/*
 * Fetches surveys from the remote API and reads a locally stored current survey. The two network
 * methods first check that the device reports internet access. They return null, rather than
 * throwing, when offline, when the API gives null, or when the call fails; a failure is logged
 * first. The current survey comes from a JSON string kept in preferences and needs no network.
 */
using Microsoft.IdentityModel.Tokens;
using Prism.Logging;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class PesquisaRepositorio : IPesquisaRepositorio
    {
        private readonly IEldavoAPIService _eldavoApiService;
        private readonly ILogger _logger;
        private readonly IConnectivity _connectivity;
        private readonly IPreferences _preferences;
        public PesquisaRepositorio(IEldavoAPIService eldavoApiService, ILogger logger, IConnectivity Connectivity, IPreferences preferences)
        {
            _eldavoApiService = eldavoApiService;
            _logger = logger;
            _connectivity = Connectivity;
            _preferences = preferences;
        }

        public async Task<List<PesquisaDTO>> ObterPesquisas()
        {
            // Only full internet access counts; any other NetworkAccess state skips the API and
            // falls through to the null return.
            if (_connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    var pesquisasDtoData = await _eldavoApiService.ObterPesquisas();

                    // A null API result is not turned into an empty list, so callers must tell "no
                    // data" (null) from "no surveys" (empty list).
                    if (pesquisasDtoData != null)
                        return pesquisasDtoData.ToList();
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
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
                    var pesquisasDtoData = await _eldavoApiService.ObterPesquisas();
                    var pesquisaDTO = new PesquisaDTO();

                    if (pesquisasDtoData != null)
                    {
                        // Takes the first survey, in API order, whose end date is today or later;
                        // only the date parts are compared. For example, DataFim today at 08:00
                        // still matches at 23:00. If none matches, the result is null.
                        pesquisaDTO = pesquisasDtoData.FirstOrDefault(x => x.DataFim.Date >= DateTime.Now.Date);

                        return pesquisaDTO;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                }
            }

            return null;
        }

        public async Task<PesquisaDTO> ObterPesquisaAtual()
        {
            // Missing or empty preference values both lead to the null return below.
            var jsonAtual = _preferences.Get("JsonPesquisaAtual", string.Empty);

            if(jsonAtual.IsNullOrEmpty())
                return null;

            // This call is not inside a try/catch, so a deserialization exception propagates to
            // the caller.
            var objAtual = Newtonsoft.Json.JsonConvert.DeserializeObject<PesquisaDTO>(jsonAtual);

            return objAtual;
        }
    }
}

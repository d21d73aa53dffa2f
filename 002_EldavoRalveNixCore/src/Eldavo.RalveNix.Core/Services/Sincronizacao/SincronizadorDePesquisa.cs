/*
 * Keeps a serialized copy of the most recent locally stored search in the preference key
 * JsonPesquisaAtual, without any network traffic. When there is no local search, the key is
 * cleared. Otherwise the key is written when it is empty or when it holds a search with a
 * different Id.
 */
using AutoMapper;
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Repositórios;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Services.Sincronizacao
{
    public class SincronizadorDePesquisa : ISincronizadorDePesquisa
    {
        private readonly IPesquisaRepositorio _pesquisaRepositorio;
        private readonly IEldavoAPIService _eldavoAPIService;
        private readonly IMapper _mapper;
        private readonly IPreferences _preferences;

        public SincronizadorDePesquisa(IEldavoAPIService eldavoAPIService, IConnectivity connectivity, IPesquisaRepositorio pesquisaRepositorio, IPreferences preferences, IMapper mapper)
        {
            _eldavoAPIService = eldavoAPIService;
            _mapper = mapper;
            _pesquisaRepositorio = pesquisaRepositorio;
            _preferences = preferences;
        }

        public async Task SincronizarPesquisas()
        {
            var pesquisaMaisRecenteDoBancoDeDados = await _pesquisaRepositorio.ObterPesquisaMaisRecente();

            if (pesquisaMaisRecenteDoBancoDeDados is null)
            {
                _preferences.Remove("JsonPesquisaAtual");
                return;
            }

            // A missing key returns the empty default, which falls through to the first-time write
            // below.
            var jsonPesquisaAtual = _preferences.Get("JsonPesquisaAtual", "");

            if (!string.IsNullOrEmpty(jsonPesquisaAtual))
            {
                // The stored JSON is read as PesquisaDTO and only its Id is compared, so a changed
                // record with the same Id keeps the old JSON.
                var pesquisaJaSincronizada = JsonConvert.DeserializeObject<PesquisaDTO>(jsonPesquisaAtual);

                if (pesquisaMaisRecenteDoBancoDeDados.Id != pesquisaJaSincronizada.Id)
                {
                    var pesquisaFormatadaParaJson = JsonConvert.SerializeObject(pesquisaMaisRecenteDoBancoDeDados);
                    _preferences.Set("JsonPesquisaAtual", pesquisaFormatadaParaJson);
                }
                return;
            }

            // This is the first-time case: nothing was stored yet, so the current record is saved.
            var pesquisaAtualObtidaDoBancoLocal = JsonConvert.SerializeObject(pesquisaMaisRecenteDoBancoDeDados);
            _preferences.Set("JsonPesquisaAtual", pesquisaAtualObtidaDoBancoLocal);
        }
    }
}

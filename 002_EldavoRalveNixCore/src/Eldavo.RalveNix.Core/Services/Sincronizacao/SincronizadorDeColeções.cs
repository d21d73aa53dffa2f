/*
 * Downloads collections from the API when internet access is reported, maps them to Models.Coleção
 * and hands them to the repository's update method. Unlike the sibling synchronizers here, it
 * publishes no progress event and does not require Wi-Fi.
 */
using AutoMapper;
using Eldavo.RalveNix.Core.Repositórios;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Services.Sincronizacao
{
    public class SincronizadorDeColeções : ISincronizadorDeColeções
    {
        private readonly IEldavoAPIService _eldavoApiService;
        private readonly IConnectivity _connectivity;
        private readonly IMapper _mapper;
        private readonly IColeçõesRepositório _coleçõesRepositório;

        public SincronizadorDeColeções(IEldavoAPIService eldavoApiService, IConnectivity connectivity, IMapper mapper, IColeçõesRepositório coleçõesRepositório)
        {
            _eldavoApiService = eldavoApiService;
            _connectivity = connectivity;
            _mapper = mapper;
            _coleçõesRepositório = coleçõesRepositório;
        }

        public async Task SincronizarColeções()
        {
            if (_connectivity.NetworkAccess != NetworkAccess.Internet)
                return;

            var coleçõesAPI = await _eldavoApiService.ObterColeções();

            // There is no emptiness check, so an empty API result is still passed to
            // AtualizarColeções.
            var coleções = _mapper.Map<IEnumerable<Models.Coleção>>(coleçõesAPI);

            await _coleçõesRepositório.AtualizarColeções(coleções);
        }
    }
}

/*
 * Pulls one reference list from the remote API and stores it locally, but only when the device has
 * internet access and a Wi-Fi connection profile. Before the download starts, a progress payload
 * is published on the Prism event aggregator. The API result is then mapped with AutoMapper into
 * Models.CorLetraSanto and passed to the repository's insert method.
 */
using AutoMapper;
using Prism.Events;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Services.Sincronizacao
{
    public class SincronizadorCoresLetrasSantos : ISincronizadorCoresLetrasSantos
    {
        private readonly IEldavoAPIService _eldavoAPIService;
        private readonly IConnectivity _connectivity;
        private readonly IMapper _mapper;
        private readonly ICoresLetrasSantosRepositório _coresLetrasSantosRepositório;
        private readonly IEventAggregator _eventAggregator;

        public SincronizadorCoresLetrasSantos(IEldavoAPIService eldavoAPIService, IConnectivity connectivity, IMapper mapper, ICoresLetrasSantosRepositório coresLetrasSantosRepositório, IEventAggregator eventAggregator)
        {
            _eldavoAPIService = eldavoAPIService;
            _connectivity = connectivity;
            _mapper = mapper;
            _coresLetrasSantosRepositório = coresLetrasSantosRepositório;
            _eventAggregator = eventAggregator;
        }

        public async Task SincronizarCoresLetrasSantos()
        {
            // Both conditions must hold, so a cellular-only connection returns early. If
            // ConnectionProfiles is null, the null-conditional call yields null, which is not
            // true, so the method also returns.
            if(_connectivity.NetworkAccess != NetworkAccess.Internet || _connectivity.ConnectionProfiles?.Contains(ConnectionProfile.WiFi) != true)
                return;

            var messageProgress = new ProgressoSincronizaçãoPayload()
            {
                MensagemSicronizacao = "Catálogo personalizado",
                EstáSincronizando = true,
                SincronnizacaoFinalizada = false,
                TotalItems = 20
            };

            // This is published before the API call, so listeners see the step begin even if the
            // download later throws. This method sends no completion payload.
            _eventAggregator.GetEvent<ProgressoSincronizaçãoEvent>()
                .Publish(messageProgress);

            var coresLetrasSantosAPI = await _eldavoAPIService.ObterCoresLetrasSantos();

            var coresLetrasSantos = _mapper.Map<IEnumerable<Models.CorLetraSanto>>(coresLetrasSantosAPI);
            await _coresLetrasSantosRepositório.InserirCoresLetrasSantos(coresLetrasSantos);
        }
    }
}

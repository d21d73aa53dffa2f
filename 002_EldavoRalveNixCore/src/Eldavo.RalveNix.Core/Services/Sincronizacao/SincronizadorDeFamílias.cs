/*
 * Downloads families from the API when internet access is reported, after announcing progress on
 * the Prism event aggregator. The families are mapped and inserted locally only when the result is
 * not empty.
 */
using AutoMapper;
using Prism.Events;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Services.Sincronizacao
{
    public class SincronizadorDeFamílias : ISincronizadorDeFamílias
    {
        private readonly IEldavoAPIService _eldavoAPIService;
        private readonly IConnectivity _connectivity;
        private readonly IMapper _mapper;
        private readonly IFamíliasRepositório _famíliasRepositório;
        private readonly IEventAggregator _eventAggregator;

        public SincronizadorDeFamílias(IEldavoAPIService eldavoAPIService, IConnectivity connectivity, IMapper mapper, IFamíliasRepositório famíliasRepositório, IEventAggregator eventAggregator)
        {
            _eldavoAPIService = eldavoAPIService;
            _connectivity = connectivity;
            _mapper = mapper;
            _famíliasRepositório = famíliasRepositório;
            _eventAggregator = eventAggregator;
        }

        public async Task SincronizarFamílias()
        {
            if (_connectivity.NetworkAccess != NetworkAccess.Internet)
                return;

            // The payload marks the step as in progress with a TotalItems of 30. This method
            // publishes no later payload to mark the step finished.
            var messageProgress = new ProgressoSincronizaçãoPayload()
            {
                MensagemSicronizacao = "Registro de Vendas",
                EstáSincronizando = true,
                SincronnizacaoFinalizada = false,
                TotalItems = 30
            };

            _eventAggregator.GetEvent<ProgressoSincronizaçãoEvent>()
                .Publish(messageProgress);

            var famíliasDto = await _eldavoAPIService.ObterFamílias();

            // An empty API result skips mapping and insertion, leaving the repository untouched.
            if (famíliasDto.Any())
            {
                // AutoMapper converts the DTO sequence into Models.Família before insertion.
                var famílias = _mapper.Map<IEnumerable<Models.Família>>(famíliasDto);
                await _famíliasRepositório.InserirFamílias(famílias);
            }
        }
    }
}

/*
 * Follows the same flow as the family synchronizer, but for groups. With internet access it
 * publishes a progress payload and downloads groups. When any groups arrive, it maps them to
 * Models.Grupo and inserts them through the groups repository.
 */
using AutoMapper;
using Prism.Events;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositorios;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Services.Sincronizacao
{
    public class SincronizadorDeGrupos : ISincronizadorDeGrupos
    {
        private readonly IEldavoAPIService _eldavoAPIService;
        private readonly IConnectivity _connectivity;
        private readonly IMapper _mapper;
        private readonly IGruposRepositório _gruposRepositório;
        private readonly IEventAggregator _eventAggregator;

        public SincronizadorDeGrupos(IEldavoAPIService eldavoAPIService, IConnectivity Connectivity, IMapper mapper, IGruposRepositório grupoRepositorio, IEventAggregator eventAggregator)
        {
            _eldavoAPIService = eldavoAPIService;
            _connectivity = Connectivity;
            _mapper = mapper;
            _gruposRepositório = grupoRepositorio;
            _eventAggregator = eventAggregator;
        }

        public async Task SincronizarGrupos()
        {
            // There is no Wi-Fi requirement here; any connection that reports internet access
            // proceeds.
            if (_connectivity.NetworkAccess != NetworkAccess.Internet)
                return;

            var messageProgress = new ProgressoSincronizaçãoPayload()
            {
                MensagemSicronizacao = "Registro de Grupos",
                EstáSincronizando = true,
                SincronnizacaoFinalizada = false,
                TotalItems = 30
            };

            // This is published before the download, so subscribers see the step start regardless
            // of how the fetch ends.
            _eventAggregator.GetEvent<ProgressoSincronizaçãoEvent>()
                .Publish(messageProgress);

            var GruposDTO = await _eldavoAPIService.ObterGrupos();

            // Mapping and insertion happen only for a non-empty result. An empty list leaves the
            // stored groups as they are.
            if (GruposDTO.Any())
            {
                var coleções = _mapper.Map<IEnumerable<Models.Grupo>>(GruposDTO);
                await _gruposRepositório.InserirGrupos(coleções);
            }
        }
    }
}

/*
 * Synchronizes receivable sale records through the generic entity synchronizer and adds one step.
 * After the base class's extra processing of the synchronized records, each record is published as
 * a RecebívelInseridoEvent so subscribers learn of it.
 */
using Prism.Events;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Services.Sincronizacao
{

    public class SincronizadorDeRecebíveis : SincronizadorDeEntidades<VendaRecebível, VendaRecebívelDTO>
    {
        private readonly IEventAggregator _eventAggregator;

        public SincronizadorDeRecebíveis(IRepositórioSincronizável<VendaRecebível> repositórioSincronizável, 
            IRalveNixEldavoService<VendaRecebível, VendaRecebívelDTO> ralveNixEldavoService, 
            IConnectivity connectivity, 
            EldavoAppCenterLogger logger,
            IUserSession userSession,
            IEventAggregator eventAggregator) 
            : base
            (repositórioSincronizável, 
            ralveNixEldavoService, 
            connectivity, 
            logger,
            userSession)
        {
            _eventAggregator = eventAggregator;
        }

        protected override async Task FazerOperaçõesExtrasNosDadosSincronizados(IList<VendaRecebível> dadosSincronizados)
        {
            // The base step is awaited first, so events go out only after it completes, one per
            // record in list order. An empty list publishes nothing.
            await base.FazerOperaçõesExtrasNosDadosSincronizados(dadosSincronizados);
            foreach (var venda in dadosSincronizados)
            {
                _eventAggregator.GetEvent<RecebívelInseridoEvent>().Publish(venda);
            }
        }

    }

}

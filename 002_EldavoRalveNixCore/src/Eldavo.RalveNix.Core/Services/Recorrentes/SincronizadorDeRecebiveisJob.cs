/*
 * Quartz job that synchronizes VendaRecebível entities with VendaRecebívelDTO through the generic
 * SincronizadorDeEntidadeJob base, giving it a SincronizadorDeRecebíveis.
 * DisallowConcurrentExecution stops Quartz from running two instances of this job definition at
 * the same time.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Services.Sincronizacao;
using Quartz;

namespace Eldavo.RalveNix.Core.Services.Recorrentes
{
    [DisallowConcurrentExecution]
    public class SincronizadorDeRecebíveisJob : SincronizadorDeEntidadeJob<VendaRecebível, VendaRecebívelDTO>
    {
        readonly SincronizadorDeRecebíveis _sincronizadorDeRecebíveis;

        public SincronizadorDeRecebíveisJob(SincronizadorDeRecebíveis sincronizadorDeEntidades) : base(sincronizadorDeEntidades)
        {
            _sincronizadorDeRecebíveis = sincronizadorDeEntidades;
        }
    }
}

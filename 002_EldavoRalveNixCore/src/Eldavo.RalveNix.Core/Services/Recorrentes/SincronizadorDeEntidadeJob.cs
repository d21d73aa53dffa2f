/*
 * Runs a generic entity synchronizer as a Quartz job. Each execution awaits one
 * SincronizarEntidade call on the injected synchronizer. Quartz does not start a second run of the
 * same job detail while one is still in progress.
 */
using Quartz;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Services.Sincronizacao;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Services.Recorrentes
{

    [DisallowConcurrentExecution]
    public class SincronizadorDeEntidadeJob<T, W> : IJob
        where T : IEntidadeSincronizável
    {
        private readonly SincronizadorDeEntidades<T, W> _sincronizadorDeEntidades;

        public SincronizadorDeEntidadeJob(
            SincronizadorDeEntidades<T, W> sincronizadorDeEntidades
            )
        {
            _sincronizadorDeEntidades = sincronizadorDeEntidades;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            await _sincronizadorDeEntidades.SincronizarEntidade();
        }
    }

}

/*
 * Periodic background task that runs the full catalog sync in a fixed order. First it triggers
 * each Quartz job whose group starts with "SincronizadoresGrupo" and publishes a progress event
 * per job. Then it awaits, in turn, the groups, CoresLetrasSantos, families and products
 * synchronizers, and finally the main product image download. Triggered Quartz jobs are handed to
 * the scheduler rather than run inline. Dependencies come from the Prism container because the
 * task is built with a parameterless constructor.
 */
using Matcha.BackgroundService;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Quartz;
using Quartz.Impl.Matchers;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Services.Sincronizacao;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.ServicoEmSegundoPlano
{
    class SincronizacaoService : IPeriodicTask
    {
        public TimeSpan Interval { get; }

        private readonly IScheduler _scheduler;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISincronizadorDeProdutos _sincronizadorDeProdutos;
        private readonly ISincronizadorCoresLetrasSantos _sincronizadorCoresLetrasSantos;
        private readonly ISincronizadorDeFamílias _sincronizadorDeFamílias;
        private readonly ISincronizadorDeGrupos _sincronizadorDeGrupos;

        public SincronizacaoService()
        {
            _scheduler = PrismContainerExtension.Current.Resolve<IScheduler>();
            _eventAggregator = PrismContainerExtension.Current.Resolve<IEventAggregator>();
            _sincronizadorDeProdutos = PrismContainerExtension.Current.Resolve<ISincronizadorDeProdutos>();
            _sincronizadorCoresLetrasSantos = PrismContainerExtension.Current.Resolve<ISincronizadorCoresLetrasSantos>();
            _sincronizadorDeFamílias = PrismContainerExtension.Current.Resolve<ISincronizadorDeFamílias>();
            _sincronizadorDeGrupos = PrismContainerExtension.Current.Resolve<ISincronizadorDeGrupos>();
        }
        public async Task<bool> StartJob()
        {
            await JobSincronizacao();
            return false;
        }

        private async Task JobSincronizacao()
        {
            await ExecutarSincronizadoresRecorrentes();
            await _sincronizadorDeGrupos.SincronizarGrupos();
            await _sincronizadorCoresLetrasSantos.SincronizarCoresLetrasSantos();
            await _sincronizadorDeFamílias.SincronizarFamílias();
            await _sincronizadorDeProdutos.SincronizarProdutos();
            // Images are fetched only after SincronizarProdutos has completed.
            await _sincronizadorDeProdutos.BaixarImagensPrincipais();
        }

        private async Task ExecutarSincronizadoresRecorrentes()
        {
            // A prefix match, so it covers every group such as "SincronizadoresGrupo.Venda" and
            // "SincronizadoresGrupo.Cliente".
            var jobKeyCondition = GroupMatcher<JobKey>.GroupStartsWith("SincronizadoresGrupo");
            var jobKeys = await _scheduler.GetJobKeys(jobKeyCondition);

            // Progress is 1-based: with three job keys the events carry ItensSincronizados 1, 2
            // and 3 against TotalItems 3.
            var contador = 1;
            foreach (var jobKey in jobKeys)
            {
                // Fetched again for each key, so the check sees jobs started since the previous
                // iteration.
                var jobsEmExecucao = await _scheduler.GetCurrentlyExecutingJobs();
                _eventAggregator.GetEvent<ProgressoSincronizaçãoEvent>().Publish(new ProgressoSincronizaçãoPayload()
                {
                    MensagemSicronizacao = jobKey.Name,
                    EstáSincronizando = false,
                    SincronnizacaoFinalizada = false,
                    TotalItems = jobKeys.Count,
                    ItensSincronizados = contador
                });

                // Jobs are compared by name only. A job that is already executing is skipped, but
                // it still counts toward the progress event published above.
                if (!jobsEmExecucao.Any(x => x.JobDetail.Key.Name == jobKey.Name))
                {
                    await _scheduler.TriggerJob(jobKey);
                }
                contador++;
            }
        }
    }
}

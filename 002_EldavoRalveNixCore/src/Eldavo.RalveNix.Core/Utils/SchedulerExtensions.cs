/*
 * Extension methods on a Quartz IScheduler, one per fixed group name. Each method triggers, one
 * after another, every job whose group exactly equals that name.
 */
using Quartz;
using Quartz.Impl.Matchers;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Utils
{
    public static class SchedulerExtensions
    {
        public static async Task TriggerSincronizadoresVenda(this IScheduler scheduler)
        {
            await TriggerJobKeysParaOGrupo(scheduler, "SincronizadoresGrupo.Venda");
        }

        public static async Task TriggerSincronizadoresCliente(this IScheduler scheduler)
        {
            await TriggerJobKeysParaOGrupo(scheduler, "SincronizadoresGrupo.Cliente");
        }

        public static async Task TriggerSincronizadoresCatálogoPersonalizado(this IScheduler scheduler)
        {
            await TriggerJobKeysParaOGrupo(scheduler, "SincronizadoresGrupo.Catálogo");
        }

        public static async Task TriggerSincronizadoresConfiguraçãoPreçoProduto(this IScheduler scheduler)
        {
            await TriggerJobKeysParaOGrupo(scheduler, "SincronizadoresGrupo.Configuração");
        }

        public static async Task TriggerSincronizadoresConfiguraçãoPreço(this IScheduler scheduler)
        {
            await TriggerJobKeysParaOGrupo(scheduler, "SincronizadoresGrupo.ConfiguraçãoPreço");
        }

        private static async Task TriggerJobKeysParaOGrupo(IScheduler scheduler, string chaveGrupo)
        {
            // Exact matching, unlike SincronizacaoService's prefix match, so
            // "SincronizadoresGrupo.Configuração" does not pick up jobs in
            // "SincronizadoresGrupo.ConfiguraçãoPreço".
            var chaveGrupoExata = GroupMatcher<JobKey>.GroupEquals(chaveGrupo);
            var jobKeys = await scheduler.GetJobKeys(chaveGrupoExata);

            // A group with no jobs yields no keys, and nothing is triggered.
            foreach (var chaveJob in jobKeys)
            {
                await scheduler.TriggerJob(chaveJob);
            }
        }
    }
}

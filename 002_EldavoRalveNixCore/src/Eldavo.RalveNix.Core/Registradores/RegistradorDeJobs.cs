/*
 * Registers the synchronization jobs with a Quartz scheduler, then starts the scheduler. Most
 * entity types share one generic job class, closed over an entity and DTO type pair, while
 * receivables and summarized products use their own job classes. Each job is stored durably under
 * a name and group key with replace enabled. No triggers are attached here, so a job runs only
 * when something fires it by that key.
 */
using Quartz;

using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Services.Recorrentes;

using System;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Registradores
{
    public static class RegistradorDeJobs
    {
        public static async Task RegistrarJobsSincronização(IScheduler scheduler)
        {

            await AdicionarJobGenérico<Venda, VendaDTO>(scheduler, "VendasJob", "SincronizadoresGrupo.Venda");
            await AdicionarJobGenérico<VendaProduto, VendaProdutoDTO>(scheduler, "VendaProdutosJob", "SincronizadoresGrupo.Venda");
            await AdicionarJobGenérico<VendaParcela, VendaParcelaDTO>(scheduler, "VendaParcelasJob", "SincronizadoresGrupo.Venda");

            var sincronizadorDeRecebíveisJob = JobBuilder.Create<SincronizadorDeRecebíveisJob>()
                .WithIdentity("VendaRecebíveisJob", "SincronizadoresGrupo.Venda")
                .StoreDurably()
                .Build();
            // Passing true replaces any stored job with the same name and group, so running this
            // method again does not fail on existing keys.
            await scheduler.AddJob(sincronizadorDeRecebíveisJob, true);

            await AdicionarJobGenérico<VendaRecebido, VendaRecebidoDTO>(scheduler, "VendaRecebidosJob", "SincronizadoresGrupo.Venda");

            await AdicionarJobGenérico<Cliente, ClienteDTO>(scheduler, "ClientesJob", "SincronizadoresGrupo.Cliente");
            await AdicionarJobGenérico<ProdutoPromoção, ProdutoPromoçãoDTO>(scheduler, "SincronizaçãoProdutoPromoçãoJob", "SincronizadoresGrupo.ProdutoPromoção");
            await AdicionarJobGenérico<CatálogoPersonalizado, CatálogoPersonalizadoDTO>(scheduler, "CatálogosPersonalizadosJob", "SincronizadoresGrupo.Catálogo");
            await AdicionarJobGenérico<MinhaMaletaProduto, MinhaMaletaProdutoDTO>(scheduler, "SincronizaçãoMinhaMaletaProdutosJob", "SincronizadoresGrupo.MinhaMaleta");
            await AdicionarJobGenérico<CatálogoPersonalizadoProduto, CatálogoPersonalizadoProdutoDTO>(scheduler, "CatálogoPersonalizadoProdutosJob", "SincronizadoresGrupo.Catálogo");
            await AdicionarJobGenérico<ConfiguraçãoPreçoProduto, ConfiguraçãoPreçoProdutoDTO>(scheduler, "ConfiguraçãoPreçoProdutosJob", "SincronizadoresGrupo.Configuração");
            await AdicionarJobGenérico<ConfiguraçãoPreço, ConfiguraçãoPreçoDTO>(scheduler, "ConfiguraçãoPreçoJob", "SincronizadoresGrupo.ConfiguraçãoPreço");

            var sincronizadorDeProdutosResumidosJob = JobBuilder.Create<SincronizadorDeProdutosResumidosJob>()
                .WithIdentity("ProdutosResumidosJob", "SincronizadoresGrupo.Eldavo")
                .StoreDurably()
                .Build();
            await scheduler.AddJob(sincronizadorDeProdutosResumidosJob, true);

            // Start is called only after every AddJob has completed, so the scheduler begins with
            // the full set of jobs.
            await scheduler.Start();
        }

        /// <summary>
        /// Builds a job whose type is the generic synchronizer closed over TEntidade and TDTO.
        /// TEntidade must implement IEntidadeSincronizável, and TDTO has no constraint.
        /// StoreDurably is required because Quartz rejects adding a job with no trigger unless the
        /// job is durable.
        /// </summary>
        private static async Task AdicionarJobGenérico<TEntidade, TDTO>(IScheduler scheduler, string nomeJob, string grupo) where TEntidade : IEntidadeSincronizável
        {
            var job = JobBuilder.Create<SincronizadorDeEntidadeJob<TEntidade, TDTO>>()
                .WithIdentity(nomeJob, grupo)
                .StoreDurably()
                .Build();
            await scheduler.AddJob(job, true);
        }
    }
}

/*
 * Recurring Quartz job that copies summarized products into local storage while the device has
 * internet access. Each run asks the API for up to 500 items newer than the newest stored sync
 * code and upserts them one at a time. If the batch was not empty, the run triggers its own job
 * key again, so the next batch is fetched in a fresh run. Any exception is reported to the logger
 * and ends the run.
 */
using AutoMapper;
using Quartz;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Repositórios;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using DTO = Eldavo.RalveNix.Core.Models.DTOs;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.Services.Recorrentes
{
    /// <summary>
    /// Because concurrent execution is disallowed, the run triggered at the end of Execute waits
    /// until the current run has finished.
    /// </summary>
    [DisallowConcurrentExecution]
    public class SincronizadorDeProdutosResumidosJob : IJob
    {
        private readonly IProdutosResumidosRepositório _produtosResumidosRepositório;
        private readonly IEldavoAPIService _eldavoApiService;
        private readonly IConnectivity _connectivity;
        private readonly IMapper _mapper;
        private readonly EldavoAppCenterLogger _logger;

        public SincronizadorDeProdutosResumidosJob(
            IProdutosResumidosRepositório produtosResumidosRepositório,
            IEldavoAPIService eldavoApiService,
            IConnectivity connectivity,
            IMapper mapper,
            EldavoAppCenterLogger logger)
        {
            _produtosResumidosRepositório = produtosResumidosRepositório;
            _eldavoApiService = eldavoApiService;
            _connectivity = connectivity;
            _mapper = mapper;
            _logger = logger;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                if (_connectivity.NetworkAccess != NetworkAccess.Internet)
                    return;

                var produtos = await ObterProdutosResumidos();

                // A null or empty batch ends the chain, with no upserts and no new trigger.
                if (produtos != null && produtos.Produtos?.Any() == true)
                {
                    var produtosResumidos = _mapper.Map<IEnumerable<Models.ProdutoResumido>>(produtos.Produtos);

                    foreach (var produto in produtosResumidos)
                    {
                        await _produtosResumidosRepositório.InserirOuAtualizarProdutoResumido(produto);
                    }

                    await context.Scheduler.TriggerJob(context.JobDetail.Key);
                }
            }
            catch (System.Exception e)
            {
                _logger.Report(e);
            }
        }

        private async Task<DTO.DadosProdutoDTO> ObterProdutosResumidos()
        {
            var códigoSyncMaisRecente = await _produtosResumidosRepositório.ObterCódigoSyncMaisRecente();
            // Always requests page 1 of 500 items. The newest stored sync code, read after the
            // previous run's upserts, decides which items come back.
            var resultadoSync = await _eldavoApiService.ObterProdutosResumidos(1, 500, códigoSyncMaisRecente);

            return resultadoSync;
        }
    }
}

/*
 * Sends locally stored case movements to the API on a periodic schedule and removes the accepted
 * ones from local storage. The job reads every stored movement and passes them to the sync
 * service. It then re-reads storage, keeps the entries the API did not accept, clears storage and
 * writes those entries back.
 */
using Matcha.BackgroundService;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Services;
using System;
using System.Threading.Tasks;
using AutoMapper;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.ServicoEmSegundoPlano
{
    public class MinhaMaletaMovimentoService : IPeriodicTask
    {
        private readonly IMinhaMaletaMovimentoRepositório _minhaMaletaMovimentoRepositório;
        private readonly IEldavoAPIService _eldavoAPIService;
        private readonly IRalveNixEldavoService<MinhaMaletaMovimento, MinhaMaletaMovimentoDTO> _ralveNixEldavoService;
        private readonly IMapper _mapper;

        public TimeSpan Interval { get; }

        /// <summary>
        /// Dependencies come from the Prism container's current instance, so that container must be
        /// set up before this task is created.
        /// </summary>
        public MinhaMaletaMovimentoService()
        {
            _minhaMaletaMovimentoRepositório = PrismContainerExtension.Current.Resolve<IMinhaMaletaMovimentoRepositório>();
            _eldavoAPIService = PrismContainerExtension.Current.Resolve<IEldavoAPIService>();
            _mapper = PrismContainerExtension.Current.Resolve<IMapper>();
            _ralveNixEldavoService = PrismContainerExtension.Current.Resolve<IRalveNixEldavoService<MinhaMaletaMovimento, MinhaMaletaMovimentoDTO>>();
        }
        /// <summary>
        /// Runs one sync pass and always reports false.
        /// </summary>
        public async Task<bool> StartJob()
        {
            await JobSincronizacaoMovimento();
            return false;
        }

        private async Task JobSincronizacaoMovimento()
        {
            var movimentos = await _minhaMaletaMovimentoRepositório.ObterMovimentos();
            // An empty list is not caught here and is still sent.
            if (movimentos == null)
                return;

            var movimentosEnviadosAPI = await _ralveNixEldavoService.EnviarDadosParaSincronização(movimentos);
            // A null or empty reply leaves storage untouched, so every movement stays pending.
            if (movimentosEnviadosAPI != null && movimentosEnviadosAPI.Any())
            {
                // Só os movimentos que a API aceitou saem; os gravados durante o envio continuam pendentes.
                var enviados = _mapper.Map<List<MinhaMaletaMovimentoDTO>>(movimentosEnviadosAPI).Select(m => JsonConvert.SerializeObject(m)).ToList();
                // Entries are matched by their JSON form, and each Remove uses up one accepted
                // copy. With stored A, A, B and accepted A, the first A is dropped and A, B
                // remain.
                var pendentes = (await _minhaMaletaMovimentoRepositório.ObterMovimentos()).Where(m => !enviados.Remove(JsonConvert.SerializeObject(_mapper.Map<MinhaMaletaMovimentoDTO>(m)))).ToList();
                // Storage is cleared first so that rewriting the pending entries does not
                // duplicate them.
                _minhaMaletaMovimentoRepositório.RemoverMovimentos();
                await _minhaMaletaMovimentoRepositório.SalvarMovimento(pendentes);
            }
        }
    }
}

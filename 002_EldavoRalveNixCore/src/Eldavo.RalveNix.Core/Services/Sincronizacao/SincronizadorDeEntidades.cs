/*
 * Synchronizes one entity type T in both directions between a local repository and a remote
 * service. SincronizarEntidade first pulls server records newer than the highest local row
 * version, then pushes locally pending records. Both directions fill IdUsuário when T carries a
 * user, then merge the results through ConsolidarDadosSincronizáveis. Subclasses can override the
 * entry point or the post-receive hook. Any exception is reported to the logger and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Models;

namespace Eldavo.RalveNix.Core.Services.Sincronizacao
{
    public class SincronizadorDeEntidades<T, W> where T : IEntidadeSincronizável
    {
        private readonly IRepositórioSincronizável<T> _repositórioSincronizável;
        private readonly IRalveNixEldavoService<T, W> _ralveNixEldavoService;
        private readonly IConnectivity _connectivity;
        private readonly EldavoAppCenterLogger _logger;
        private readonly IUserSession _userSession;

        public SincronizadorDeEntidades(IRepositórioSincronizável<T> repositórioSincronizável,
            IRalveNixEldavoService<T, W> ralveNixEldavoService,
            IConnectivity connectivity,
            EldavoAppCenterLogger logger,
            IUserSession userSession)
        {
            _repositórioSincronizável = repositórioSincronizável;
            _ralveNixEldavoService = ralveNixEldavoService;
            _connectivity = connectivity;
            _logger = logger;
            _userSession = userSession;
        }

        virtual public async Task SincronizarEntidade()
        {
            try
            {
                // Receiving runs before sending, so the send step is skipped if receiving throws.
                // The VendaComLinkPagamentoMuxi type is excluded from this path entirely.
                if (_connectivity.NetworkAccess == NetworkAccess.Internet && typeof(T) != typeof(VendaComLinkPagamentoMuxi))
                {
                    await ReceberSincronização();

                    await EnviarSincronização();
                }
            }
            catch (Exception ex)
            {
                // Exceptions stop here, so callers of SincronizarEntidade never observe a failure.
                _logger.Report(ex, null);
            }
        }

        private async Task EnviarSincronização()
        {
            var dadosParaEnvioDeSincronização = await _repositórioSincronizável.ObterRegistrosComSincronizaçãoPendente();

            if (dadosParaEnvioDeSincronização is null || !dadosParaEnvioDeSincronização.Any())
                return;

            // The service returns the sent entities with their server row versions. A null or
            // empty reply leaves the pending local records untouched.
            var entidadesComRowVersion = await _ralveNixEldavoService.EnviarDadosParaSincronização(dadosParaEnvioDeSincronização);

            if (entidadesComRowVersion is null || !entidadesComRowVersion.Any())
                return;

            await PreencherIdUsuárioCasoNecessário(entidadesComRowVersion);

            await _repositórioSincronizável.ConsolidarDadosSincronizáveis<T>(entidadesComRowVersion);
        }

        private async Task ReceberSincronização()
        {
            var maiorRowVersion = await _repositórioSincronizável.ObterMaiorRowVersionDaEntidadeParaUsuárioLogado();

            // A null or empty row version stops the pull, so nothing is requested from the server
            // in that case.
            if (maiorRowVersion is null || !maiorRowVersion.Any())
                return;

            var dadosDoServidor = await _ralveNixEldavoService.ObterDadosMaisRecentesDoServidor(maiorRowVersion);

            if (dadosDoServidor is null || !dadosDoServidor.Any())
                return;

            await PreencherIdUsuárioCasoNecessário(dadosDoServidor);

            await _repositórioSincronizável.ConsolidarDadosSincronizáveis<T>(dadosDoServidor);

            // The hook runs only for received data, after consolidation, and it receives a
            // materialized list.
            await FazerOperaçõesExtrasNosDadosSincronizados(dadosDoServidor.ToList());
        }

        private async Task PreencherIdUsuárioCasoNecessário(IEnumerable<T> dadosDoServidor)
        {
            // The type test succeeds when the runtime element type of the sequence implements
            // IEntidadeComUsuário, through IEnumerable<> covariance for reference types. Otherwise
            // the entities are left as they are.
            if(dadosDoServidor is IEnumerable<IEntidadeComUsuário> entidadesComUsuário)
            {
                // The session's sub value is fetched once per batch and written into every entity.
                var idUsuário = await _userSession.ObterSub();

                foreach (var entidade in entidadesComUsuário)
                {
                    entidade.IdUsuário = idUsuário;
                }
            }
        }

        /// <summary>
        /// This is empty by default. Subclasses override it to post-process freshly received
        /// entities.
        /// </summary>
        protected virtual async Task FazerOperaçõesExtrasNosDadosSincronizados(IList<T> dadosSincronizados)
        {
            
        }
    }
}

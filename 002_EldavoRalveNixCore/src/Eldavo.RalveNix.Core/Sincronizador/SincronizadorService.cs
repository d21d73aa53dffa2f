/*
 * Resets and restarts background synchronization. ForcaSincronizacaoDoAplicativo compares the
 * current user id with the one saved under "UsuarioLogado". When they differ, or this build is
 * launching for the first time, it truncates the product, summarized product, family, group and
 * collection tables. It then saves the current user, clears and stops the background service,
 * registers the three periodic tasks again and restarts it. Any exception is reported to App
 * Center Crashes instead of propagating. SincronizaSeForNovaVersao has an empty body.
 */
using Microsoft.AppCenter.Crashes;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.ServicoEmSegundoPlano;
using System;
using Xamarin.Essentials;
using Matcha.BackgroundService;

namespace Eldavo.RalveNix.Core.Sincronizador
{
    public class SincronizadorService : ISincronizadorService
    {
        private IProdutosRepositório _produtosRepositorio;
        private IProdutosResumidosRepositório _produtosResumidosRepositorio;
        private IFamíliasRepositório _familiaRepositorio;
        private Repositorios.IGruposRepositório _gruposRepositorio;
        private IColeçõesRepositório _colecoesRepositorio;
        private readonly IUserSession _userSession;

        public SincronizadorService(IProdutosRepositório produtosRepositorio,
                                   IProdutosResumidosRepositório produtosResumidosRepositorio,
                                   IFamíliasRepositório familiaRepositorio,
                                   Repositorios.IGruposRepositório gruposRepositorio,
                                   IColeçõesRepositório colecoesRepositorio,
                                   IUserSession userSession)
        {
            _produtosRepositorio = produtosRepositorio;
            _produtosResumidosRepositorio = produtosResumidosRepositorio;
            _familiaRepositorio = familiaRepositorio;
            _colecoesRepositorio = colecoesRepositorio;
            _gruposRepositorio = gruposRepositorio;
            _userSession = userSession;
        }

        /// <summary>
        /// Being async void, callers cannot await the restart, and errors reach only the catch
        /// below.
        /// </summary>
        public async void ForcaSincronizacaoDoAplicativo()
        {
            try
            {
                var primeiraExecucaoDaVersao = VersionTracking.IsFirstLaunchForCurrentBuild;
                var usuario = await _userSession.ObterIdUsuario();

                // With nothing saved, the default is returned, and any user id that differs from
                // it counts as a user change.
                var usuarioAnterior = Preferences.Get("UsuarioLogado", string.Empty);
                var usuarioAnteriorDiferente = !usuarioAnterior.Equals(usuario);

                if (usuarioAnteriorDiferente || primeiraExecucaoDaVersao)
                {
                    await _produtosRepositorio.TruncateTable();
                    await _produtosResumidosRepositorio.TruncateTable();
                    await _familiaRepositorio.TruncateTable();
                    await _gruposRepositorio.TruncateTable();
                    await _colecoesRepositorio.TruncateTable();
                }

                // Saved only after truncation succeeds, so if truncation throws, the previous user
                // stays stored and the next call truncates again.
                Preferences.Set("UsuarioLogado", usuario);

                // The service is cleared and stopped before the tasks are added back. Each factory
                // builds a fresh task that resolves its own dependencies.
                BackgroundAggregatorService.Instance.Clear();

                BackgroundAggregatorService.Instance.Stop();
                BackgroundAggregatorService.StopBackgroundService();
                BackgroundAggregatorService.Add<SincronizacaoService>(() => new SincronizacaoService());
                BackgroundAggregatorService.Add<MinhaMaletaMovimentoService>(() => new MinhaMaletaMovimentoService());
                BackgroundAggregatorService.Add<PesquisaService>(()=> new PesquisaService());
                BackgroundAggregatorService.StartBackgroundService();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void SincronizaSeForNovaVersao()
        {
        }
    }
}

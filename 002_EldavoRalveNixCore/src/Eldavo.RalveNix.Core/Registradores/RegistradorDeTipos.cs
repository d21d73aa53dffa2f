/*
 * Wires up the app's services, repositories, validators, job scheduler and loggers in a Prism
 * container backed by DryIoc. RegistrarTipos is the only public entry and does everything in one
 * synchronous pass. It registers most services directly, then blocks while a Quartz scheduler is
 * built and registered. Next it replaces the container's logger registrations with
 * EldavoAppCenterLogger, and last it registers validators and repositories. Register gives a new
 * instance on each resolve, and RegisterSingleton shares one instance; every repository here uses
 * Register.
 */
using System;
using System.Threading.Tasks;
using CarrinhoCompraRepositório = Eldavo.RalveNix.Core.Repositórios.CarrinhoCompraRepositório;
using IVendasRepositório = Eldavo.RalveNix.Core.Repositórios.IVendasRepositório;
using BarcodeScanner;
using DryIoc;
using FluentValidation;
using Plugin.ContactService;
using Plugin.Permissions;
using Prism.DryIoc.Extensions;
using Prism.Ioc;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Eldavo.RalveNix.Core.Adapters;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Factories;
using Eldavo.RalveNix.Core.Factories.Opções;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Migrations;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Mappings;
using Eldavo.RalveNix.Core.RecursosAparelho;
using Eldavo.RalveNix.Core.Repositorios;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Services.Sincronizacao;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using Xamarin.Essentials.Implementation;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Registradores
{
    public static class RegistradorDeTipos
    {
        /// <summary>
        /// Order matters here. The call to RegistrarAgendador resolves DryIoCJobFactory from this
        /// container, so whatever that factory needs must be registered before that call. The
        /// logger step after it replaces registrations, so anything registered earlier under the
        /// logger's service types is overridden.
        /// </summary>
        public static void RegistrarTipos(IContainerExtension container)
        {
            container.RegisterSingleton<IEldavoAuthenticatorFactory, EldavoAuthenticatorFactory>();
            container.RegisterSingleton<IInstalacaoService, InstalacaoService>();
            
            container.RegisterSingleton<IEldavoWebAuthenticator, EldavoWebAuthenticator>();
            container.RegisterSingleton<IHttpClientFactory, HttpClientFactory>();
            container.RegisterSingleton<IFileSystem, FileSystemImplementation>();
            container.RegisterSingleton<IEldavoDb, EldavoDb>();
            container.Register<IBrowser, BrowserImplementation>();

            container.Register<ISecureStorage, SecureStorageImplementation>();

            container.Register<IEldavoAPIService, EldavoAPIService>();
            container.Register<IConsultoraAPIService, ConsultoraAPIService>();
            container.Register<IDistribuidorAPIService, DistribuidorAPIService>();

            container.RegisterSingleton<IConnectivity, ConnectivityImplementation>();
            container.Register<IFileAdapter, FileAdapter>();

            // The mapper is built once, on the first resolve, from a provider that holds the
            // container. Its service type is inferred from what ObterMapper returns.
            container.RegisterInstanceAsSingleton(f => new AutoMapperProvider(container).ObterMapper());

            // Exposes the plugin's static shared instance through the container, so consumers can
            // take it as a constructor dependency instead of reading Current.
            container.RegisterInstanceAsSingleton(f => CrossPermissions.Current);

            container.RegisterInstanceAsSingleton(f => CrossContactService.Current);

            container.RegisterSingleton<IFotoDownloader, FotoDownloader>();

            container.RegisterSingleton<ISkiaSharpHelpers, SkiaSharpHelpers>();
            container.RegisterSingleton<ICompartilhadorProduto, CompartilhadorProduto>();
            container.RegisterSingleton<IShare, ShareImplementation>();
            
            container.Register<IControladorFiltroColeção, ControladorFiltroColeção>();
            container.Register<IControladorFiltroTodos, ControladorFiltroTodos>();
            container.Register<IControladorFiltroMaisFiltros, ControladorFiltroMaisFiltros>();

            container.RegisterSingleton<IControladorSeleçãoÚnicaFactory, ControladorSeleçãoÚnicaFactory>();

            // These are open generic registrations. DryIoc closes them for each pair of type
            // arguments requested, and each closed type gets its own singleton.
            container.RegisterSingleton(typeof(IRalveNixEldavoService<,>), typeof(RalveNixEldavoService<,>));
            container.RegisterSingleton(typeof(IMinhaMaletaMovimentoCompraService<,>), typeof(MinhaMaletaMovimentoCompraService<,>));
            // Registered only as its concrete open generic type, so consumers must depend on
            // SincronizadorDeEntidades<,> itself.
            container.RegisterSingleton(typeof(SincronizadorDeEntidades<,>));

            container.RegisterSingleton<ICompartilhadorCobrança, CompartilhadorCobrança>();
            container.RegisterSingleton<SincronizadorDeRecebíveis>();
            container.Register<IPreferences, PreferencesImplementation>();
            container.Register<NotificadorRecebíveis>();
            container.Register<IBarcodeScannerService, BarcodeScannerService>();

            container.RegisterSingleton<CompartilhadorVenda>();

            container.RegisterSingleton<IDadosEstoqueService, DadosEstoqueService>();

            container.RegisterSingleton<AgrupadorDeRecebidos>();

            container.RegisterSingleton<ModalComCampoDeTextoService>();
            container.RegisterSingleton<ModalComListaItensService>();

            container.Register<IPopUpNotificacaoService, PopUpNotificacaoService>();

            container.RegisterSingleton<IUserSession, UserSession>();

            container.RegisterSingleton<ISincronizadorDeProdutos, SincronizadorDeProdutos>();
            container.RegisterSingleton<ISincronizadorDeFamílias, SincronizadorDeFamílias>();
            container.RegisterSingleton<ISincronizadorDeColeções, SincronizadorDeColeções>();
            container.RegisterSingleton<ISincronizadorDePesquisa, SincronizadorDePesquisa>();
            container.RegisterSingleton<ISincronizadorCoresLetrasSantos, SincronizadorCoresLetrasSantos>();
            container.RegisterSingleton<ISincronizadorDeGrupos, SincronizadorDeGrupos>();
            // Transient, unlike the entity synchronizers above. Each resolve builds a new service,
            // but all of them share the same singleton synchronizers.
            container.Register<Sincronizador.ISincronizadorService, Sincronizador.SincronizadorService>();

            container.RegisterSingleton<Utils.IGeradorDeImagensDoProduto, Utils.GeradorDeImagensDoProduto>();
            container.RegisterSingleton<GeradorDeGruposRecebíveisViewModel>();

            container.RegisterSingleton<DelayedInvoker>();
            container.RegisterSingleton<InformaçõesSincronizaçõesPendentesService>();

            container.RegisterSingleton<ExecutadorDeMigrations>();
            container.RegisterSingleton<IVersionTracking, VersionTrackingImplementation>();

            container.RegisterSingleton<CatálogoPersonalizadoService>();
            container.RegisterSingleton<ImportadorDeContatos>();

            container.RegisterSingleton<ILinkDePagamentoService, LinkDePagamentoService>();

            container.RegisterSingleton<IUserSession, UserSession>();

            // RegistrarTipos is synchronous, so it blocks here until the scheduler is created and
            // registered. Inside, the await uses ConfigureAwait(false), so its continuation does
            // not have to return to the blocked caller's context.
            RegistrarAgendador(container).GetAwaiter().GetResult();

            var containerProvider = container.GetContainer();
            // Works on the underlying DryIoc container, because RegisterMany is not exposed by the
            // Prism wrapper. It registers one shared EldavoAppCenterLogger under every service
            // type that class implements. IfAlreadyRegistered.Replace overwrites any existing
            // registration for those types instead of adding a second one.
            containerProvider.RegisterMany<EldavoAppCenterLogger>(Reuse.Singleton,
                ifAlreadyRegistered: IfAlreadyRegistered.Replace,
                serviceTypeCondition: t => typeof(EldavoAppCenterLogger).ImplementsServiceType(t));
                
            // Registered only as its own concrete type, so it does not take part in the
            // replacement above.
            container.RegisterSingleton<EldavoAppStoreLogger>();

            RegistrarValidadores(container);
            RegistrarRepositórios(container);
        }

        /// <summary>
        /// Creates the Quartz scheduler but does not start it. It hands the scheduler a job factory
        /// taken from the container, so jobs can be built with their dependencies injected. It then
        /// registers both objects so other code resolves these same instances.
        /// </summary>
        private static async Task RegistrarAgendador(IContainerExtension container)
        {
            // This must run before GetScheduler, because the factory reads its configuration when
            // the scheduler is first requested.
            ResetarArquivoDeConfiguraçãoParaAndroid();

            var factory = new StdSchedulerFactory();
            var scheduler = await factory.GetScheduler().ConfigureAwait(false);
            // This is resolved while registration is still in progress, so it sees only what was
            // registered before RegistrarAgendador was called.
            var jobFactory = container.Resolve<DryIoCJobFactory>();
            scheduler.JobFactory = jobFactory;

            // The lambdas capture the already-built objects, so every resolve returns the same job
            // factory and scheduler that were just linked together.
            container.RegisterInstanceAsSingleton<IJobFactory>(f => jobFactory);
            container.RegisterInstanceAsSingleton<IScheduler>(f => scheduler);
        }

        private static void ResetarArquivoDeConfiguraçãoParaAndroid()
        {
            // Quartz checks the quartz.config environment variable to decide which configuration
            // file to load. The value set here overrides any file name Quartz would otherwise use.
            Environment.SetEnvironmentVariable("quartz.config", "naoexistente");
        }

        /// <summary>
        /// The sale validator is registered under FluentValidation's IValidator&lt;Venda&gt;, so
        /// consumers must request that interface rather than VendaValidador. All four validators
        /// are shared singletons.
        /// </summary>
        private static void RegistrarValidadores(IContainerExtension container)
        {
            container.RegisterSingleton<IValidator<Core.Models.Venda>, Validadores.VendaValidador>();
            container.RegisterSingleton<Validadores.IFormatoValidador, Validadores.FormatoValidador>();
            container.RegisterSingleton<Validadores.ICpfValidador, Validadores.CpfValidador>();
            container.RegisterSingleton<Validadores.IDataValidador, Validadores.DataValidador>();
        }

        /// <summary>
        /// Every repository is transient, so each consumer gets its own instance.
        /// </summary>
        private static void RegistrarRepositórios(IContainerExtension container)
        {
            container.Register<IPaginaInicialRepositório, PaginaInicialRepositório>();
            container.Register<IPublicidadesRepositório, PublicidadesRepositório>();
            container.Register<IProdutosRepositório, ProdutosRepositório>();
            container.Register<IProdutoImagemSyncRepositório, ProdutoImagemSyncRepositório>();
            container.Register<ICoresLetrasSantosRepositório, CoresLetrasSantosRepositório>();
            container.Register<IFamíliasRepositório, FamíliasRepositório>();
            container.Register<IColeçõesRepositório, ColeçõesRepositório>();
            container.Register<IVendasRepositório, VendasRepositório>();
            container.Register<ICarrinhoRepositório, CarrinhoRepositório>();
            container.Register<ICarrinhoCompraRepositório, CarrinhoCompraRepositório>();
            container.Register<IConfiguraçõesRepositório, ConfiguraçõesRepositório>();
            container.Register<IRecebíveisRepositório, RecebíveisRepositório>();
            container.Register<IRecebidosRepositório, RecebidosRepositório>();
            container.Register<IClientesRepositório, ClientesRepositório>();
            container.Register<IProdutosResumidosRepositório, ProdutosResumidosRepositório>();
            // Registered as its concrete type here and also, further down, as
            // IRepositórioSincronizável<VendaParcela>. These are separate transient registrations,
            // so the two lookups return different instances.
            container.Register<VendaParcelasRepositório>();
            container.Register<ICatálogoPersonalizadoRepositório, CatálogoPersonalizadoRepositório>();
            container.Register<ICatálogoPersonalizadoProdutosRepositório, CatálogoPersonalizadoProdutosRepositório>();
            container.Register<IProdutoPromoçãoRepositório, ProdutoPromoçãoRepositório>();
            container.Register<IConfiguraçãoPreçoProdutosRepositório, ConfiguraçãoPreçoProdutosRepositório>();
            // Several concrete repositories also appear under their own interfaces above. Those
            // registrations are independent, so a consumer of IRepositórioSincronizável<Venda> and
            // a consumer of IVendasRepositório each get a separate VendasRepositório.
            container.Register(typeof(IRepositórioSincronizável<Venda>), typeof(VendasRepositório));
            container.Register(typeof(IRepositórioSincronizável<VendaProduto>), typeof(VendasProdutosRepositório)); 
            container.Register(typeof(IRepositórioSincronizável<VendaParcela>), typeof(VendaParcelasRepositório));
            container.Register(typeof(IRepositórioSincronizável<VendaRecebível>), typeof(RecebíveisRepositório));
            container.Register(typeof(IRepositórioSincronizável<VendaRecebido>), typeof(RecebidosRepositório));
            container.Register(typeof(IRepositórioSincronizável<Cliente>), typeof(ClientesRepositório));
            container.Register(typeof(IRepositórioSincronizável<ProdutoPromoção>), typeof(ProdutoPromoçãoRepositório));
            container.Register(typeof(IRepositórioSincronizável<CatálogoPersonalizado>), typeof(CatálogoPersonalizadoRepositório));
            container.Register(typeof(IRepositórioSincronizável<CatálogoPersonalizadoProduto>), typeof(CatálogoPersonalizadoProdutosRepositório));
            // MinhaMaletaRepositório is used here for the synchronizable interface and again below
            // for IMinhaMaletaRepositório, with a new instance on each resolve.
            container.Register(typeof(IRepositórioSincronizável<MinhaMaletaProduto>), typeof(MinhaMaletaRepositório));
            container.Register(typeof(IVendaComLinkPagamentoMuxiRepositório), typeof(VendaComLinkPagamentoMuxiRepositório));
            container.Register(typeof(IRepositórioSincronizável<ConfiguraçãoPreçoProduto>), typeof(ConfiguraçãoPreçoProdutosRepositório));
            container.Register(typeof(IRepositórioSincronizável<ConfiguraçãoPreço>), typeof(ConfiguraçõesRepositório));
            container.Register<IMinhaMaletaRepositório, MinhaMaletaRepositório>();
            container.Register<IMinhaMaletaMovimentoRepositório, MinhaMaletaMovimentoRepositório>();
            
            container.Register<IPesquisaRepositorio, PesquisaRepositorio>();
            container.Register<IGruposRepositório, GruposRepositório>();
        }
    }
}

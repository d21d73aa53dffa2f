/*
 * Starts a Prism application on a DryIoc container and ties its lifecycle to a Quartz scheduler
 * and a SQLite store. During container setup, RegisterTypes registers services, creates the tables
 * and registers pages. OnInitialized then sets the pt-BR culture, starts App Center, initializes
 * notifications, registers the sync jobs and navigates to the login page. OnStart runs migrations,
 * clears a temporary filter preference, subscribes to receivable events and registers the jobs
 * again. OnSleep puts the scheduler in standby and OnResume restarts it. Services are resolved
 * from the shared PrismContainerExtension.Current container, and scheduler errors are logged
 * rather than thrown.
 */
using DryIoc;
using Prism;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Navigation;
using Prism.Plugin.Popups;
using Quartz;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Migrations;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Registradores;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Services;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using AppCenter = Microsoft.AppCenter.AppCenter;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Each token is kept so that SubscribeEventosRecebíveis subscribes to its event at most
        /// once, even if it is called again. A null token means there is no subscription yet.
        /// </summary>
        private SubscriptionToken _tokenRecebívelInserido;
        private SubscriptionToken _tokenRecebívelAtualizado;

        public App(IPlatformInitializer platformInitializer) : base(platformInitializer)
        {
        }

        protected override async void OnInitialized()
        {
            // Resources is replaced before InitializeComponent so the XAML loads into a new
            // dictionary. The culture makes AppResources lookups return the pt-BR strings.
            Resources = new ResourceDictionary();
            AppResources.Culture = new CultureInfo("pt-BR");

            InitializeComponent();

            ExperimentalFeatures.Enable("ShareFileRequest_Experimental");
            VersionTracking.Track();

            var configFile = PrismContainerExtension.Current.Resolve<Models.Config.IConfigFile>();

            // The key from the config file starts App Center with both Analytics and Crashes
            // enabled.
            AppCenter.Start(configFile.ConfigRoot.AppCenter.Key,
                typeof(Microsoft.AppCenter.Analytics.Analytics),
                typeof(Microsoft.AppCenter.Crashes.Crashes));

            // This comes from Xamarin's DependencyService, not the Prism container, so the
            // implementation comes from the platform side.
            DependencyService.Get<IGerenciadorNotificacoes>().Initialize();

            // Jobs are registered before navigation. Because InicializarServiçosRecorrentes
            // swallows its errors, the login page opens even if the scheduler fails.
            await InicializarServiçosRecorrentes();

            await NavigationService.NavigateAsync("NavigationPage/LoginPage");
        }

        /// <summary>
        /// Registers the sync jobs on the container's scheduler. Any exception goes to
        /// EldavoAppCenterLogger and is not rethrown, so the caller always continues.
        /// </summary>
        private async Task InicializarServiçosRecorrentes()
        {
            try
            {
                var scheduler = PrismContainerExtension.Current.Resolve<IScheduler>();
                await RegistradorDeJobs.RegistrarJobsSincronização(scheduler);
            }
            catch (Exception ex)
            {
                var eldavoLogger = PrismContainerExtension.Current.Resolve<EldavoAppCenterLogger>();
                eldavoLogger.Report(ex);
            }
        }

        /// <summary>
        /// Quartz Start also resumes a scheduler that PausarServiçosRecorrentes put in standby.
        /// Errors are logged, not thrown.
        /// </summary>
        private async Task ReiniciarServiçosRecorrentes()
        {
            try
            {
                var scheduler = PrismContainerExtension.Current.Resolve<IScheduler>();

                await scheduler.Start();
            }
            catch (Exception ex)
            {
                var eldavoLogger = PrismContainerExtension.Current.Resolve<EldavoAppCenterLogger>();
                eldavoLogger.Report(ex);
            }
        }

        /// <summary>
        /// Standby stops triggers from firing but keeps the registered jobs, so
        /// ReiniciarServiçosRecorrentes can bring them back with Start.
        /// </summary>
        private async Task PausarServiçosRecorrentes()
        {
            try
            {
                var scheduler = PrismContainerExtension.Current.Resolve<IScheduler>();

                await scheduler.Standby();
            }
            catch (Exception ex)
            {
                var eldavoLogger = PrismContainerExtension.Current.Resolve<EldavoAppCenterLogger>();
                eldavoLogger.Report(ex);
            }
        }

        protected override async void OnStart()
        {
            base.OnStart();

            // Migrations run first so the data is up to date before the subscriptions and jobs
            // below can touch it.
            await ExecutarMigrations();

            RemovePreferenciasTemporaria();

            // Subscribing before the jobs are registered means receivable events published after
            // this point get handled.
            SubscribeEventosRecebíveis();

            await InicializarServiçosRecorrentes();
        }

        protected override async void OnResume()
        {
            base.OnResume();
            await ReiniciarServiçosRecorrentes();
        }

        protected override async void OnSleep()
        {
            base.OnSleep();
            await PausarServiçosRecorrentes();
        }

        private void RemovePreferenciasTemporaria()
        {
            // Drops the saved filter selection, so each start begins without the previous filter.
            Preferences.Remove("ItensSelecionadosFiltro");
        }

        private void SubscribeEventosRecebíveis()
        {
            var eventAggregator = PrismContainerExtension.Current.Resolve<IEventAggregator>();

            // With no aggregator, nothing subscribes and no receivable notification is produced.
            if (eventAggregator == null)
                return;

            if (_tokenRecebívelInserido == null)
            {
                _tokenRecebívelInserido = eventAggregator.GetEvent<RecebívelInseridoEvent>().Subscribe(x =>
                {
                    FazerTratamentoDeVendaRecebívelInseridoOuAtualizado(x);
                });
            }

            if (_tokenRecebívelAtualizado == null)
            {
                _tokenRecebívelAtualizado = eventAggregator.GetEvent<RecebívelAtualizadoEvent>().Subscribe(x =>
                {
                    FazerTratamentoDeVendaRecebívelInseridoOuAtualizado(x);
                });
            }
        }

        /// <summary>
        /// Both the inserted and updated events end up here. Exceptions from resolving the notifier
        /// or generating the notification are caught and dropped, so nothing escapes this async
        /// void handler.
        /// </summary>
        private async void FazerTratamentoDeVendaRecebívelInseridoOuAtualizado(Models.VendaRecebível vendaRecebível)
        {
            try
            {
                var notificadorRecebíveis = PrismContainerExtension.Current.Resolve<NotificadorRecebíveis>();
                await notificadorRecebíveis.GerarNotificaçãoParaRecebível(vendaRecebível);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Prism calls this while it builds the container. The project's registrations go directly
        /// onto PrismContainerExtension.Current, and table creation comes after them because it
        /// resolves IEldavoDb.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            RegistradorDeTipos.RegistrarTipos(PrismContainerExtension.Current);
            containerRegistry.RegisterPopupNavigationService();

            CriarBancoDeDados();
            RegisterPages(containerRegistry);
        }

        /// <summary>
        /// Creates one table per listed model, so a new model type needs a line here before rows of
        /// it can be stored.
        /// </summary>
        private void CriarBancoDeDados()
        {
            var sqliteConnection = PrismContainerExtension.Current
                .Resolve<IEldavoDb>()
                .ObterConnection();

            sqliteConnection.CreateTable<Models.Produto>();
            sqliteConnection.CreateTable<Models.ProdutoTamanho>();
            sqliteConnection.CreateTable<Models.ProdutoAcessório>();
            sqliteConnection.CreateTable<Models.ConjuntoRelacionado>();
            sqliteConnection.CreateTable<Models.ProdutoSimilar>();
            sqliteConnection.CreateTable<Models.ProdutoImagemSincronização>();
            sqliteConnection.CreateTable<Models.ProdutoPromoção>();
            sqliteConnection.CreateTable<Models.CorLetraSanto>();
            sqliteConnection.CreateTable<Models.Família>();
            sqliteConnection.CreateTable<Models.Grupo>();
            sqliteConnection.CreateTable<Models.ConfiguraçãoPreço>();
            sqliteConnection.CreateTable<Models.Coleção>();
            sqliteConnection.CreateTable<Models.Venda>();
            sqliteConnection.CreateTable<Models.VendaProduto>();
            sqliteConnection.CreateTable<Models.VendaParcela>();
            sqliteConnection.CreateTable<Models.VendaRecebível>();
            sqliteConnection.CreateTable<Models.VendaRecebido>();
            sqliteConnection.CreateTable<Models.VendaComLinkPagamentoMuxi>();
            sqliteConnection.CreateTable<Models.Cliente>();
            sqliteConnection.CreateTable<Models.HistóricoMigration>();
            sqliteConnection.CreateTable<Models.ProdutoResumido>();
            sqliteConnection.CreateTable<Models.CatálogoPersonalizado>();
            sqliteConnection.CreateTable<Models.CatálogoPersonalizadoProduto>();
            sqliteConnection.CreateTable<Models.ConfiguraçãoPreçoProduto>();
            sqliteConnection.CreateTable<Models.MinhaMaleta>();
            sqliteConnection.CreateTable<Models.MinhaMaletaProduto>();
        }

        private async Task ExecutarMigrations()
        {
            // Runs each migration the executor has loaded. This is called from OnStart, so the
            // tables from CriarBancoDeDados already exist.
            var executadorDeMigrations = PrismContainerExtension.Current.Resolve<ExecutadorDeMigrations>();

            await executadorDeMigrations.ExecutarTodasMigrations(executadorDeMigrations.MigrationsCarregadas);
        }

        protected override Rules CreateContainerRules()
        {
            // Unregistered concrete types resolve as transient. The constructor chosen is one
            // whose arguments can all be resolved. Func and Lazy wrappers work without
            // registration, and disposable transients are tracked. When a service has several
            // registrations, the last one wins.
            return Rules.Default.WithConcreteTypeDynamicRegistrations(null, Reuse.Transient)
                .With(Made.Of(FactoryMethod.ConstructorWithResolvableArguments))
                .WithFuncAndLazyWithoutRegistration()
                .WithTrackingDisposableTransients()
                .WithoutFastExpressionCompiler()
                .WithFactorySelector(Rules.SelectLastRegisteredFactory());
        }
    }
}

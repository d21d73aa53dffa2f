using System;
using System.IO;
using System.Linq;
using Eldavo.RalveNix.Core;
using Eldavo.RalveNix.Core.Migrations;
using Eldavo.RalveNix.Droid;
using SQLite;
using Xamarin.Forms.Platform.ConsoleScreen;
using Xunit;

// The pages share Forms' static state (current application, main thread, popups): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Eldavo.RalveNix.Tests
{
    public class InicioTests
    {
        // Como num celular: o Android cria a MainActivity e chama OnCreate; o app abre no login, com o banco criado.
        [Fact]
        public void App_inicia_na_tela_de_login()
        {
            // A fresh directory, so the database and all migrations are created from nothing.
            var dados = Directory.CreateTempSubdirectory("eldavo-").FullName;
            Environment.SetEnvironmentVariable("ELDAVO_DADOS", dados);
            var activity = new MainActivity();
            activity.Launch();
            var screen = new Screen();
            screen.RunUntilIdle();
            var tela = screen.Render();
            // Finished and run to idle so errors raised while closing also land in screen.Errors.
            activity.Finish();
            screen.RunUntilIdle();

            Assert.Empty(screen.Errors);
            Assert.StartsWith("== Eldavo RalveNix ==", tela);
            Assert.Contains("[Entrar]", tela);
            using var db = new SQLiteConnection(Path.Combine(dados, "EldavoDb.db"));
            var tabelas = db.QueryScalars<string>("select name from sqlite_master where type = 'table'");
            // These tables must all exist; others may as well.
            Assert.Subset(tabelas.ToHashSet(), new[] { "Produtos", "Vendas", "VendaRecebiveis", "Clientes", "CatalogosPersonalizados", "MinhaMaletaProduto" }.ToHashSet());
            // Counts direct Migration subclasses; each must be recorded once.
            var migrations = typeof(App).Assembly.GetTypes().Count(t => t.BaseType == typeof(Migration));
            Assert.Equal(migrations, db.ExecuteScalar<int>("select count(*) from HistoricoMigrations"));
        }
    }
}

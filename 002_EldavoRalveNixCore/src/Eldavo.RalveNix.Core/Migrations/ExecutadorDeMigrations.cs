/*
 * Finds migrations and runs each of them once. The constructor builds MigrationsCarregadas by
 * reflection. ExecutarTodasMigrations runs a given set in timestamp order inside one transaction,
 * skipping any whose Id already has a HistóricoMigration row and adding a row after each success.
 * A migration that throws is reported through the logger with its Id and the previous and current
 * builds. It gets no history row, so it is tried again on the next call, and the remaining
 * migrations still run.
 */
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Migrations
{
    public class ExecutadorDeMigrations
    {
        private readonly IEldavoDb _eldavoDb;
        private readonly IVersionTracking _versionTracking;
        private readonly EldavoAppCenterLogger _logger;
        private readonly IUserSession _userSession;

        public IEnumerable<Migration> MigrationsCarregadas { get; }

        public ExecutadorDeMigrations(IEldavoDb eldavoDb, IVersionTracking versionTracking, EldavoAppCenterLogger logger, IUserSession userSession)
        {
            _eldavoDb = eldavoDb;
            _versionTracking = versionTracking;
            _logger = logger;
            _userSession = userSession;
            // Only classes in App's assembly whose direct base type is Migration are picked up, so
            // a class deriving from another subclass is ignored; each needs a parameterless
            // constructor for Activator.CreateInstance.
            MigrationsCarregadas = Assembly.GetAssembly(typeof(App)).GetTypes()
                .Where(myType => myType.IsClass && myType.BaseType == typeof(Migration))
                .Select(x => (Migration)Activator.CreateInstance(x)).ToList();
        }

        public async Task ExecutarTodasMigrations(IEnumerable<Migration> migrations)
        {
            // Sorting by Timestamp fixes the run order regardless of reflection order; for
            // example, 20200327102513 runs before 20200713102909.
            var migrationsOrdenadas = migrations.OrderBy(x => x.Timestamp).ToList();

            var conn = _eldavoDb.ObterAsyncConnection();

            await conn.RunInTransactionAsync((conn) =>
            {
                var migrationsAplicadas = conn.Table<HistóricoMigration>().ToList();

                foreach (var migration in migrationsOrdenadas)
                {
                    try
                    {
                        // Matching is on Id, which includes the class name, so renaming a
                        // migration class makes it run again.
                        var jáAplicada = migrationsAplicadas.FirstOrDefault(x => x.Id == migration.Id);
                        if (jáAplicada != null) continue;

                        migration.ExecutarMigration(conn, _userSession);

                        conn.Insert(new HistóricoMigration()
                        {
                            Id = migration.Id,
                            VersãoAtualDoApp = _versionTracking.CurrentBuild
                        });
                    }
                    catch (Exception ex)
                    {
                        _logger.Report(ex, new Dictionary<string, string>
                        {
                            {"Migration", migration.Id },
                            {"Versão Anterior", _versionTracking.PreviousBuild },
                            {"Versão Atual", _versionTracking.CurrentBuild },
                        });
                    }
                }
            });
        }
    }
}

/*
 * Base for every migration: a subclass passes a timestamp that must have exactly 14 decimal
 * digits, and its Id joins that timestamp and the class name, e.g.
 * "20200327102513_ClientesAtivos".
 */
using Eldavo.RalveNix.Core.Seguranca;
using SQLite;
using System;

namespace Eldavo.RalveNix.Core.Migrations
{
    public abstract class Migration
    {
        public Migration(ulong timestamp)
        {
            if (timestamp.ToString().Length != 14)
            {
                throw new ArgumentException("Timestamp precisa estar no formato YYYY_MM_dd__HH_mm_ss");
            }
            Timestamp = timestamp;
        }

        public ulong Timestamp { get; }
        public string Nome => GetType().Name;
        public string Id => $"{Timestamp}_{Nome}";
        public abstract void ExecutarMigration(SQLiteConnection connection, IUserSession userSession);
    }
}

/*
 * Sets Ativo to 1 on every row of the Clientes table, applied once under its 14-digit timestamp.
 */
using Eldavo.RalveNix.Core.Seguranca;
using SQLite;

namespace Eldavo.RalveNix.Core.Migrations
{
    public class ClientesAtivos : Migration
    {
        public ClientesAtivos() : base(20200327102513) { }

        public override void ExecutarMigration(SQLiteConnection connection, IUserSession userSession)
        {
            connection.Execute("UPDATE Clientes SET Ativo = 1");
        }
    }
}

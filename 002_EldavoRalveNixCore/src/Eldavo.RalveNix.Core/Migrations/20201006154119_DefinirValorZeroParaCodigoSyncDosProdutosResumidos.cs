/*
 * Resets CodigoSync to 0 on every row of ProdutosResumidos, with no condition and no check that
 * the table exists.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using SQLite;

namespace Eldavo.RalveNix.Core.Migrations
{
    //20201006154119
    internal class DefinirValorZeroParaCodigoSyncDosProdutosResumidos : Migration
    {
        public DefinirValorZeroParaCodigoSyncDosProdutosResumidos() : base(20201006154119) { }

        public override void ExecutarMigration(SQLiteConnection connection, IUserSession userSession)
        {
            connection.Execute($"UPDATE ProdutosResumidos SET CodigoSync = 0");
        }
    }
}

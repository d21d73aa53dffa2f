/*
 * Copies each MinhaMaleta row into a MinhaMaletaProduto built from its product id, subproduct
 * code, quantity and the current user's id. It then bulk-inserts the copies and drops MinhaMaleta.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.Migrations
{
    //20220721132000
    public class RemoverMinhaMaleta : Migration
    {
        public RemoverMinhaMaleta() : base(20220721132000) { }

        public override void ExecutarMigration(SQLiteConnection connection, IUserSession userSession)
        {
            var usuário = userSession.ObterSub().GetAwaiter().GetResult();
            var colunas = connection.GetTableInfo("MinhaMaleta");
            // Skips when the MinhaMaleta table does not exist; an empty table returns at the next
            // check and stays in place.
            if (!colunas.Any()) return;

            var maleta = connection.Table<MinhaMaleta>().ToList();
            if (maleta.Count == 0) return;

            var produtos = new List<MinhaMaletaProduto>();

            foreach (var p in maleta)
            {
                var produto = new MinhaMaletaProduto(p.IdProduto, p.CódigoSubproduto, p.QuantidadeProduto, usuário);
                produtos.Add(produto);
            }

            connection.InsertAll(produtos, true);
            connection.DropTable<MinhaMaleta>();
        }
    }
}

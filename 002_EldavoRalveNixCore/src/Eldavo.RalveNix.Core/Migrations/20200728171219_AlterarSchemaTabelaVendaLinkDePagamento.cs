/*
 * When it exists, the table named by VendaLinkDePagamento's [Table] attribute is dropped and a
 * table for VendaComLinkPagamentoMuxi is created; its rows are not carried over.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using SQLite;
using System.Linq;

namespace Eldavo.RalveNix.Core.Migrations
{
    //20200728171219
    internal class AlterarSchemaTabelaVendaLinkDePagamento : Migration
    {
        public AlterarSchemaTabelaVendaLinkDePagamento() : base(20200728171219) { }

        public async override void ExecutarMigration(SQLiteConnection connection, IUserSession userSession)
        {
            // The table name comes from the attribute, not from the class name, so the attribute
            // must be present.
            var tabelaInfo = typeof(VendaLinkDePagamento).GetCustomAttributes(typeof(TableAttribute), true).FirstOrDefault() as TableAttribute;
            var colunas = connection.GetTableInfo(tabelaInfo.Name);
            if (!colunas.Any()) return;

            connection.Execute($"DROP Table '{tabelaInfo.Name}'");
            connection.CreateTable<VendaComLinkPagamentoMuxi>();
        }
    }
}

/*
 * Moves the rows of the CatalogoPersonalizadoUnicoProdutos table into one new
 * CatálogoPersonalizado titled "Sem nome" and owned by the current user. Each old row becomes a
 * CatálogoPersonalizadoProduto pointing at that catalog, and then the old table is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Utils;
using SQLite;

namespace Eldavo.RalveNix.Core.Migrations
{
    public class ListaCatalogosPersonalizados : Migration
    {
        public ListaCatalogosPersonalizados() : base(20200713102909) { }

        public override void ExecutarMigration(SQLiteConnection connection, IUserSession userSession)
        {
            // Blocks on the async user lookup because ExecutarMigration is synchronous and runs
            // inside the runner's transaction callback.
            var usuário = userSession.ObterSub().GetAwaiter().GetResult();
            var colunas = connection.GetTableInfo("CatalogoPersonalizadoUnicoProdutos");
            // GetTableInfo returns no columns when the table does not exist, so installs without
            // the old table skip this migration.
            if (!colunas.Any()) return;

            var catálogo = connection.Table<CatálogoPersonalizadoÚnicoProduto>().ToList();
            // An existing but empty table returns here and is not dropped.
            if (catálogo.Count == 0) return;

            var catalogoModel = new CatálogoPersonalizado
            {
                Id = GuidCombGenerator.Generate(),
                Título = "Sem nome",
                IdUsuário = usuário,
                DataDeCriação = DateTime.Now,
                DataÚltimaAtualização = DateTime.UtcNow,
                SincronizaçãoPendente = true
            };

            var produtos = new List<CatálogoPersonalizadoProduto>();

            foreach (var p in catálogo)
            {
                var produto = new CatálogoPersonalizadoProduto
                {
                    Id = GuidCombGenerator.Generate(),
                    IdCatálogoPersonalizado = catalogoModel.Id,
                    IdProduto = p.IdProduto,
                    CódigoProduto = p.CódigoProduto,
                    CódigoCor = p.CódigoCor,
                    SincronizaçãoPendente = true
                };

                produtos.Add(produto);
            }

            // The catalog is inserted before the products that reference its Id, and the old table
            // is dropped last, so the source rows go only after the copies are written.
            connection.Insert(catalogoModel);
            connection.InsertAll(produtos, true);
            connection.DropTable<CatálogoPersonalizadoÚnicoProduto>();
        }
    }
}

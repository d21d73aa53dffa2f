/*
 * Mirrors a supplied list of collections into the local Coleção table and reads collections back.
 * The update runs in one transaction against a snapshot taken just before it. Ids already stored
 * are updated and new ids are inserted. Stored collections missing from the list are deleted
 * together with their products, the rows in the product-related tables and their image files.
 */
using Eldavo.RalveNix.Core.Adapters;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class ColeçõesRepositório : IColeçõesRepositório
    {
        private readonly IEldavoDb _eldavoDb;
        private readonly IFileAdapter _fileAdapter;
        private readonly IFileSystem _fileSystem;

        public ColeçõesRepositório(IEldavoDb eldavoDb, IFileAdapter fileAdapter, IFileSystem fileSystem)
        {
            _eldavoDb = eldavoDb;
            _fileAdapter = fileAdapter;
            _fileSystem = fileSystem;
        }

        public async Task AtualizarColeções(IEnumerable<Coleção> coleções)
        {
            var connection = _eldavoDb.ObterAsyncConnection();
            // This snapshot, taken before the transaction, decides for each item whether it is an
            // update or an insert, and which stored collections to remove.
            var coleçõesNoBanco = await ObterColeções();

            await connection.RunInTransactionAsync((conn) =>
            {
                foreach(var coleçãoApi in coleções)
                {                    
                    // Example: stored ids {1, 2} and supplied ids {2, 3} give an update of 2, an
                    // insert of 3 and, in the loop below, the deletion of 1.
                    var atualizarColeção = coleçõesNoBanco?.Any(x => x.Id == coleçãoApi.Id) ?? false;

                    if (atualizarColeção)
                    {
                        conn.Update(coleçãoApi);
                    }else
                    {
                        conn.Insert(coleçãoApi);
                    }
                }

                if(coleçõesNoBanco.Any())
                {
                    foreach (var coleçãoNoBanco in coleçõesNoBanco)
                    {
                        var deletarColeção = coleções?.Any(x => x.Id == coleçãoNoBanco.Id) == false;

                        if(deletarColeção)
                        {
                            conn.Delete(coleçãoNoBanco);
                            // Children are removed through the same transaction connection, so
                            // they are rolled back with the collection row if a later step throws.
                            RemoverProdutosDaColeção(conn, coleçãoNoBanco);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The related tables are emptied first because their subqueries find products by
        /// CodigoCampanha; deleting Produtos earlier would leave those rows behind. The image files
        /// are deleted through the file adapter, outside the database transaction.
        /// </summary>
        private void RemoverProdutosDaColeção(SQLite.SQLiteConnection conn, Coleção coleçãoNoBanco)
        {
            conn.Execute(GerarQueryDeRemoçãoDeEntidadesRelacionadas("ProdutoSimilares", "IdProdutoSimilar"), coleçãoNoBanco.Id);
            conn.Execute(GerarQueryDeRemoçãoDeEntidadesRelacionadas("ProdutoTamanhos", "IdProduto"), coleçãoNoBanco.Id);
            conn.Execute(GerarQueryDeRemoçãoDeEntidadesRelacionadas("ProdutoAcessorios", "IdProduto"), coleçãoNoBanco.Id);
            conn.Execute(GerarQueryDeRemoçãoDeEntidadesRelacionadas("ProdutoConjuntosRelacionados", "IdProdutoRelacionado"), coleçãoNoBanco.Id);
            conn.Execute(GerarQueryDeRemoçãoDeEntidadesRelacionadas("ProdutoImagemSync", "IdProduto"), coleçãoNoBanco.Id);

            _fileAdapter.ApagarImagensDaColeção(_fileSystem, coleçãoNoBanco.Id);

            // Products belong to a collection through CódigoCampanha, which holds the collection's
            // Id.
            conn.Table<Produto>().Delete(x => x.CódigoCampanha == coleçãoNoBanco.Id);
        }

        private string GerarQueryDeRemoçãoDeEntidadesRelacionadas(string nomeTabela, string nomeFk)
        {
            // For ("ProdutoTamanhos", "IdProduto") this gives DELETE FROM ProdutoTamanhos WHERE
            // IdProduto IN (SELECT Id FROM Produtos WHERE CodigoCampanha = ?). The collection id
            // is bound to the ? placeholder.
            return $"DELETE FROM {nomeTabela} WHERE {nomeFk} IN (SELECT Id FROM Produtos WHERE CodigoCampanha = ?)";
        }
    

        public async Task<IEnumerable<Coleção>> ObterColeções()
        {
            var queryResult = await _eldavoDb.ObterAsyncConnection().Table<Coleção>().ToListAsync();
            return queryResult;
        }

        public async Task<Coleção> ObterColeção(int idColeção)
        {
            // Yields null when no collection has that id.
            var queryResult = await _eldavoDb.ObterAsyncConnection().FindAsync<Coleção>(idColeção);
            return queryResult;
        }

        public async Task<List<string>> ObterColeçõesNomes()
        {
            var coleções = await ObterColeções();
            // The names come from Descrição, in the order the table returns the rows.
            return coleções.Select(s => s.Descrição).ToList();
        }

        public async Task TruncateTable()
        {
            // Only Coleção rows are removed; products and their related rows are not touched.
            await _eldavoDb.ObterAsyncConnection().DeleteAllAsync<Coleção>();
        }
    }
}

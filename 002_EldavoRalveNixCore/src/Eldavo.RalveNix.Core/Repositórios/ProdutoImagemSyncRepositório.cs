/*
 * Manages a local queue of product images waiting to be saved. ObterImagensPendentes reads up to
 * 15 queued rows and attaches each row's Produto. PersistirImagem needs that Produto to build a
 * folder and file name under the app data directory. It writes the bytes there and then removes
 * the queue row. The row is deleted only after the write completes, so a failed write leaves it
 * queued for a later pass.
 */
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class ProdutoImagemSyncRepositório : IProdutoImagemSyncRepositório
    {
        private readonly IEldavoDb _eldavoDb;
        private readonly IFileSystem _fileSystem;

        public ProdutoImagemSyncRepositório(IEldavoDb eldavoDb, IFileSystem fileSystem)
        {
            _eldavoDb = eldavoDb;
            _fileSystem = fileSystem;
        }

        public async Task<IEnumerable<ProdutoImagemSincronização>> ObterImagensPendentes()
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            // Ordering by IdProduto before Take(15) keeps each batch deterministic; the remaining
            // rows stay queued for later calls.
            var imagensPendentes = await conn.Table<ProdutoImagemSincronização>()
                                             .OrderBy(x => x.IdProduto)
                                             .Take(15)
                                             .ToListAsync();
            var idsProdutos = imagensPendentes.Select(x => x.IdProduto).ToList();

            // One query loads every referenced product instead of one lookup per image.
            var produtos = await conn.Table<Produto>()
                                     .Where(x => idsProdutos.Contains(x.Id))
                                     .ToListAsync();

            foreach (var item in imagensPendentes)
                item.Produto = produtos.FirstOrDefault(x => x.Id == item.IdProduto);

            return imagensPendentes;
        }

        public async Task PersistirImagem(ProdutoImagemSincronização imagem, byte[] imagemBytes)
        {
            var diretórioImagens = ObterDiretórioDaImagem(imagem);

            if (!Directory.Exists(diretórioImagens))
                Directory.CreateDirectory(diretórioImagens);

            var caminhoImagem = ObterCaminhoDaImagem(imagem, diretórioImagens);

            // FileMode.Create overwrites an existing file at the same path, so saving the same
            // image twice replaces it.
            using (var sourceStream = new FileStream(caminhoImagem, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, bufferSize: imagemBytes.Length, useAsync: true))
                await sourceStream.WriteAsync(imagemBytes, 0, imagemBytes.Length);

            var conn = _eldavoDb.ObterAsyncConnection();
            // Removing the row only after the write succeeds keeps a failed image in the queue.
            await conn.DeleteAsync(imagem);
        }

        private string ObterDiretórioDaImagem(ProdutoImagemSincronização imagem)
        {
            // Catalogue products share one folder. Other products go into a per-campaign folder,
            // and a null campaign code becomes 0, for example "campanha_0".
            var diretório = imagem.Produto.Catálogo ? "catalogo" : $"campanha_{imagem.Produto.CódigoCampanha.GetValueOrDefault()}";

            return Path.Combine(_fileSystem.AppDataDirectory, "Imagens", diretório);
        }

        private string ObterCaminhoDaImagem(ProdutoImagemSincronização imagem, string diretórioImagens)
        {
            // Only the first entry of the comma-separated sequence is used, with "1" when it is
            // empty. For example, "3,4" gives "3".
            var sequencia = string.IsNullOrEmpty(imagem.Produto.ImagensSequência) ? "1" : imagem.Produto.ImagensSequência.Split(',').FirstOrDefault();
            // For example, product 123, sequence "3" and a null colour code give "123_3_0.jpg".
            var nomeImagem = $"{imagem.Produto.CódigoProduto}_" + sequencia + "_" + $"{imagem.Produto.CódigoCor.GetValueOrDefault()}.jpg";

            return Path.Combine(diretórioImagens, nomeImagem);
        }

        public async Task<int> ObterTotalImagensPendentes()
        {
            var total = await _eldavoDb.ObterAsyncConnection().Table<ProdutoImagemSincronização>().CountAsync();
            return total;
        }

        /// <summary>
        /// Drops a queued row without writing any file.
        /// </summary>
        public async Task RemoverPendentes(ProdutoImagemSincronização imagemPendente)
        {
            var conn = _eldavoDb.ObterAsyncConnection();
            await conn.DeleteAsync(imagemPendente);
        }
    }
}

/*
 * Wraps the file work the core needs: existence checks and whole-file reads, writing share images
 * under AppDataDirectory/Compartilhamento, and finding or deleting image folders under
 * AppDataDirectory/Imagens. Both share-image methods go through one private writer, which creates
 * the folder if needed and returns the full path it wrote.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Adapters
{
    public class FileAdapter : IFileAdapter
    {
        public bool Exists(string path)
            => File.Exists(path);

        public byte[] LerTodosBytes(string path)
            => File.ReadAllBytes(path);

        /// <summary>
        /// The file is named after the product code and the image index, so product 1234 with image
        /// 2 becomes 1234_2.png. Calling again with the same pair overwrites that file.
        /// </summary>
        public Task<string> CriarArquivoDeImagemDeCompartilhamentoDoProduto(IFileSystem fileSystem, int códigoProduto, int imagemSelecionada, byte[] imagemByteArray)
            => CriarArquivoDeCompartilhamento(fileSystem, $"{códigoProduto}_{imagemSelecionada}.png", imagemByteArray);

        public Task<string> CriarArquivoDeImagemDeCompartilhamentoDaVenda(IFileSystem fileSystem, Guid idVenda, byte[] buffer)
            => CriarArquivoDeCompartilhamento(fileSystem, $"venda_{idVenda}.png", buffer);

        public string ObterDiretórioParaImagemDoProduto(IFileSystem fileSystem, int? códigoCampanha, bool catálogo)
        {
            // A catalogue ignores the code. A null campaign code becomes 0, so it maps to the
            // campanha_0 folder.
            var diretório = catálogo ? "catalogo" : $"campanha_{códigoCampanha.GetValueOrDefault()}";

            return Path.Combine(fileSystem.AppDataDirectory, "Imagens", diretório);
        }

        public void ApagarImagensDaColeção(IFileSystem fileSystem, int códigoColeção)
        {
            // Only the campaign folder is targeted, because catálogo is false here. It is deleted
            // recursively with everything in it, and nothing happens if it does not exist.
            var diretório = ObterDiretórioParaImagemDoProduto(fileSystem, códigoColeção, false);

            if (Directory.Exists(diretório))
                Directory.Delete(diretório, true);
        }

        private async Task<string> CriarArquivoDeCompartilhamento(IFileSystem fileSystem, string nomeArquivo, byte[] conteúdo)
        {
            var diretório = Path.Combine(fileSystem.AppDataDirectory, "Compartilhamento");
            // CreateDirectory does nothing when the folder already exists, so repeated shares
            // reuse it.
            Directory.CreateDirectory(diretório);

            var caminhoArquivo = Path.Combine(diretório, nomeArquivo);
            await File.WriteAllBytesAsync(caminhoArquivo, conteúdo);

            return caminhoArquivo;
        }
    }
}

/*
 * Abstracts file work: path existence checks and whole-file reads, writing share images for a
 * product or a sale from byte arrays, and locating or clearing product-image folders, each image
 * method taking a Xamarin.Essentials IFileSystem.
 */
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Adapters
{
    public interface IFileAdapter
    {
        bool Exists(string path);
        byte[] LerTodosBytes(string path);
        public Task<string> CriarArquivoDeImagemDeCompartilhamentoDoProduto(IFileSystem fileSystem, int códigoProduto, int imagemSelecionada, byte[] imagemByteArray);
        public string ObterDiretórioParaImagemDoProduto(IFileSystem fileSystem, int? códigoCampanha, bool catálogo);
        public Task<string> CriarArquivoDeImagemDeCompartilhamentoDaVenda(IFileSystem fileSystem, System.Guid idVenda, byte[] buffer);
        void ApagarImagensDaColeção(IFileSystem fileSystem, int códigoColeção);
    }
}

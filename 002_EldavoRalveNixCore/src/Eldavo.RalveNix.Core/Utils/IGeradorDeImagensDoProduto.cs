using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Utils
{
    public interface IGeradorDeImagensDoProduto
    {
        /// <summary>
        /// Constrói a url para obter as imagens no site.
        /// Caso tenha algum código errado, retorna null
        /// altaResolução padrão false mantém as imagens com a resolução menor. 
        /// true obtém a imagem em alta resolção
        /// </summary>
        string ConstruirUrlOnline(
            long códigoDoProduto, 
            int? códigoCor = null, 
            string sequência = "1", 
            bool altaResolução = false,
            bool imagemSeisDigitos = false);

        /// <summary>
        /// Returns the device path when the file exists, otherwise a low-resolution online URL.
        /// </summary>
        public string ObterEndereçoDaImagem(
            int? códigoCampanha,
            bool catálogo,
            long códigoProduto,
            int? códigoCor,
            string imagemSequência,
            bool imagemSeisDigitos = false);

        /// <summary>
        /// Always online; the name carries no colour code, e.g. "123_1.jpg".
        /// </summary>
        public string ObterEndereçoDaImagem(long produtoId, string imagemSequência, bool altaResolução = false);
    }
}

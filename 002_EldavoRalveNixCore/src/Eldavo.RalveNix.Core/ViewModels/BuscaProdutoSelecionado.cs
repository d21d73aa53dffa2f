/*
 * Carries the fields of a product picked in a search: its ids and codes, three prices, optional
 * colour, campaign and size, and the image sequence text.
 */
namespace Eldavo.RalveNix.Core.ViewModels
{
    public class BuscaProdutoSelecionado
    {
        public long IdProduto { get; set; }
        public string Título { get; set; }
        public int CódigoProduto { get; set; }
        public decimal Preço { get; set; }
        public decimal PreçoOriginal { get; set; }
        public decimal PreçoComConfiguraçãoGeral { get; set; }
        public int? CódigoCor { get; set; }
        public int? CódigoCampanha { get; set; }
        public bool Catálogo { get; set; }
        public string CorLetraSantoDescrição { get; set; }
        /// <summary>
        /// A null description concatenates as empty, leaving the title followed by one space.
        /// </summary>
        public string TítuloCompleto => Título + " " + CorLetraSantoDescrição;
        public string ImagensSequência { get; set; }
        public int? Tamanho { get; set; }
    }
}

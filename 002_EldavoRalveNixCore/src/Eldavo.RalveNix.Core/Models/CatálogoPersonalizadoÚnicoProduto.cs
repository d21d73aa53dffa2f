using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    /// <summary>
    /// IdProduto is the primary key and is not generated by SQLite, so callers must supply it.
    /// </summary>
    [Table("CatalogoPersonalizadoUnicoProdutos")]
    public class CatálogoPersonalizadoÚnicoProduto
    {
        [PrimaryKey]
        public long IdProduto { get; set; }

        [Column("CodigoProduto"), NotNull]
        public int CódigoProduto { get; set; }

        [Column("CodigoCor")]
        public int? CódigoCor { get; set; }

        [Column("Titulo"), NotNull]
        public string Título { get; set; }

        [Column("PrecoOriginal")]
        public decimal? PreçoOriginal { get; set; }

        /// <summary>
        /// Calcula o preço que será exibido ao cliente
        /// </summary>
        [Ignore]
        public decimal? PreçoFinalCalculado
        {
            // Without a price configuration the original price is returned, and a null original
            // yields null. Example: original 100 with 10 percent and ValorReajuste 5 gives 115.
            get
            {
                return this.ConfiguraçãoPreço?.AjustarPreço(this.PreçoOriginal)
                    ?? PreçoOriginal;
            }
        }

        /// <summary>
        /// Guarda temporariamente uma configuração de preço de um produto para os descontos.
        /// Não é salvo no banco.
        /// </summary>
        [Ignore]
        public ConfiguraçãoPreço ConfiguraçãoPreço { get; set; }

        /// <summary>
        /// Lista de códigos do produto, exemplo "123456,123457,123458...." do produto não agrupado (exemplo com cor e tamanho). Utilizado para exibir a imagem principal do catálogo e também as imagens do gal
        /// </summary>
        public string ImagensSequência { get; set; }
    }
}

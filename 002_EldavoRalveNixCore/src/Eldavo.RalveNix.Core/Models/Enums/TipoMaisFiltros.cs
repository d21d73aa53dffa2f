namespace Eldavo.RalveNix.Core.Models.Enums
{
    /// <summary>
    /// Representa a lista de filtros de Mais Filtros que aparecem em Produtos.
    /// A ordem dos valores do enum representa a ordem em que eles aparecem. Pode não ser a ordem alfabética dos nomes.
    /// </summary>
    public enum TipoMaisFiltros
    {
        /// <summary>
        /// The numbers are explicit, so the display order the summary describes follows these
        /// values, not the line order.
        /// </summary>
        Infantil = 0,
        Masculino = 1,
        Religioso = 2
    }
}

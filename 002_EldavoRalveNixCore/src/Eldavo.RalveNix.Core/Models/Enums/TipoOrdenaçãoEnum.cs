/*
 * Product sort orders; DataEntradaLinha comes first, so it is the zero default.
 */
namespace Eldavo.RalveNix.Core.Models.Enums
{
    public enum TipoOrdenaçãoEnum
    {
        DataEntradaLinha,
        PreçoCrescente,
        PreçoDecrescente,
        CódigoProdutoDecrescente,
        CódigoProdutoCrescente
    }
}

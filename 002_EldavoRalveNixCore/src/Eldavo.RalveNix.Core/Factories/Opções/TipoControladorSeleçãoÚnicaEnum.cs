/*
 * Kinds of single-selection controller: payment method, payment condition, installment.
 */
namespace Eldavo.RalveNix.Core.Factories.Opções
{
    public enum TipoControladorSeleçãoÚnicaEnum
    {
        FormaPagamento,
        CondiçãoPagamento,
        ParcelaPagamento
    }
}

/*
 * Payment methods with Inválida as the zero default; Description attributes give display labels to
 * the multi-word members only, while the rest carry none.
 */
using System.ComponentModel;

namespace Eldavo.RalveNix.Core.Models.Enums
{
    public enum FormaDePagamentoEnum
    {
        Inválida,
        Dinheiro,
        [Description("Cartão de Débito")]
        CartãoDébito,
        [Description("Cartão de Crédito")]
        CartãoCrédito,
        Cheque,
        Caderneta,
        Boleto,
        [Description("Link de Pagamento Crédito")]
        LinkDePagamentoCrédito,
        [Description("Link de Pagamento Débito")]
        LinkDePagamentoDébito,
    }
}

/*
 * Payment condition; Description attributes hold display text, and Inválida is the zero default.
 */
using System.ComponentModel;

namespace Eldavo.RalveNix.Core.Models.Enums
{
    public enum CondiçãoDePagamentoEnum
    {
        Inválida,
        [Description("À Vista")]
        ÀVista,
        [Description("A Prazo")]
        APrazo
    }
}

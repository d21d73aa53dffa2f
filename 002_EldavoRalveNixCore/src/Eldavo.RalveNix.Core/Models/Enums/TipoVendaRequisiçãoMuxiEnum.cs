/*
 * Request transaction types whose member names are the uppercase DEBIT and CREDIT.
 */
namespace Eldavo.RalveNix.Core.Models.Enums
{
    public enum TipoVendaRequisiçãoMuxiEnum
    {
        DEBIT,
        CREDIT,
    }
}

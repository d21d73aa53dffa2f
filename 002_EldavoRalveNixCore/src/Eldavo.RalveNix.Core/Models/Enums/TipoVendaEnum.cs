/*
 * Sale modes, full or simplified, with VendaCompleta as the default.
 */
namespace Eldavo.RalveNix.Core.Models.Enums
{
    public enum TipoVendaEnum
    {
        VendaCompleta,
        VendaSimplificada
    }
}

/*
 * Selects the start or the end bound of a filter period.
 */
namespace Eldavo.RalveNix.Core.Models.Enums
{
    public enum PeríodoFiltroEnum
    {
        Inicio,
        Fim
    }
}

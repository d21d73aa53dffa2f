/*
 * Kinds of store popup, with Avaliação as the zero default.
 */
namespace Eldavo.RalveNix.Core.Models.Enums
{
    public enum TipoPopUpLojaEnum
    {                
        Avaliação,
        Atualização,
        Pesquisa
    }
}

/*
 * Shared key name; the field is static but not readonly.
 */
namespace Eldavo.RalveNix.Core.Navegação
{
    public static class NomesParâmetrosConhecidos
    {
        public static string ItemMaletaExcluido = "ItemMaletaExcluido";
    }
}

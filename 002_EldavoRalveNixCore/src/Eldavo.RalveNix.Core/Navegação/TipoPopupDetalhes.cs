/*
 * Detail popup kinds, numbered from 1, so zero is unnamed.
 */
namespace Eldavo.RalveNix.Core.Navegação
{
    public enum TipoPopupDetalhes
    {        
        ItemMaleta = 1,         
        FecharSincronização,
        ExcluirEAtualizar
    }
}

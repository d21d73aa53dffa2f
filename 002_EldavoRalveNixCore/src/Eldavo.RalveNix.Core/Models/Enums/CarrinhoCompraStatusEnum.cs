/*
 * Cart states numbered from 1, so default 0 matches no member.
 */
namespace Eldavo.RalveNix.Core.Models.Enums
{
    public enum CarrinhoCompraStatusEnum
    {        
        Digitação = 1,
        EnviadoVtex,
    }
}

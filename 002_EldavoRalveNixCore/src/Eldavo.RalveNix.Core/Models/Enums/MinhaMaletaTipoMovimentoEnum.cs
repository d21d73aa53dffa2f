/*
 * MinhaMaleta movement kinds fixed at values 1 through 4; zero is unnamed.
 */
namespace Eldavo.RalveNix.Core.Models.Enums
{
    public enum MinhaMaletaTipoMovimentoEnum
    {        
        InserirEstoque = 1,
        AlterarEstoque = 2,
        venda = 3,
        compra = 4
    }
}

/*
 * Product types with explicit codes; declaration order differs from numeric order, and 9 is
 * unused.
 */
namespace Eldavo.RalveNix.Core.Models.Enums
{
    public enum TipoProdutoEnum
    {
        NãoEspecificado = 0,
        Anéis = 1,
        Alianças = 11,
        Brincos = 2,
        ColaresECorrentes = 3,
        Pingentes = 4,
        Pulseiras = 5,
        Relogios = 6,
        Chaveiro = 7,
        Pet = 8,
        Solitários = 10
    }
}

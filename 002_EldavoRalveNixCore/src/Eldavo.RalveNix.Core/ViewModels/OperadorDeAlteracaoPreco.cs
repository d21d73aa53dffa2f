/*
 * Sign of a price change, with explicit values 0 for positive and 1 for negative.
 */
namespace Eldavo.RalveNix.Core.ViewModels
{
    public enum OperadorDeAlteracaoPreco
    {
        Positivo = 0,
        Negativo = 1
    }
}

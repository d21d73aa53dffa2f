/*
 * Contract for checking a day and month given as strings.
 */
namespace Eldavo.RalveNix.Core.Validadores
{
    public interface IDataValidador
    {
        bool DiaEMêsEstãoVálidos(string dia, string mês);
    }
}

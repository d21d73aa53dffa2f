/*
 * Contract for checking whether a CPF string is valid.
 */
namespace Eldavo.RalveNix.Core.Validadores
{
    public interface ICpfValidador
    {
        bool CpfVálido(string cpf);
    }
}

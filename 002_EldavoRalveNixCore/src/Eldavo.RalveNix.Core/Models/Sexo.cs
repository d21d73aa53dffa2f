/*
 * Sex classification, with Inválido as the zero default.
 */
namespace Eldavo.RalveNix.Core.Models
{
    public enum Sexo
    {
        Inválido,
        Feminino,
        Masculino,
        Unissex
    }
}

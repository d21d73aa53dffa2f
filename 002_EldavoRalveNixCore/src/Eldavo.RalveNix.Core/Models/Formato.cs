/*
 * Shape categories; NãoEspecificado is the zero default, and Outros comes last after the named
 * shapes.
 */
namespace Eldavo.RalveNix.Core.Models
{
    public enum Formato
    {
        NãoEspecificado,
        CírculoBola,
        Coração,
        Estrela,
        Flor,
        Quadrado,
        Retângulo,
        Oval,
        Cruz,
        Infinito,
        Letras,
        Triângulo,
        Gota,
        DiversosGeométricos,
        Lua,
        Ondas,
        Outros
    }
}

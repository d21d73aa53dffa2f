/*
 * Theme categories, with NãoEspecificado as the zero default.
 */
namespace Eldavo.RalveNix.Core.Models
{
    public enum Tema
    {
        NãoEspecificado,
        MãeFamília,
        Místico,
        Religioso,
        Animais,
        AmorLove,
        Festa,
        FormaturaProfissões,
        DocesEFrtuas,
        Hobby
    }
}

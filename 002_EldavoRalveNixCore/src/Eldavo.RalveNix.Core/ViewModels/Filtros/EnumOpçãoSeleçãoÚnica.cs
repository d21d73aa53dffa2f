/*
 * Builds a single-choice option from a struct key, with display text produced by
 * EnumParaStringHelper.
 */
using Eldavo.RalveNix.Core.Utils;

namespace Eldavo.RalveNix.Core.ViewModels.Filtros
{
    public class EnumOpçãoSeleçãoÚnica<T> : OpçãoSeleçãoÚnica<T>
        where T : struct
    {
        public EnumOpçãoSeleçãoÚnica(T chave)
            : base(chave, EnumParaStringHelper.ParaTexto<T>(chave))
        {
        }
    }
}

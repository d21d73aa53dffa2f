/*
 * Extension methods on TipoOrdenaçãoEnum. One turns a value into a text name and one lists every
 * defined value of the enum as an int.
 */
using System;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.Enums
{
    public static class EStatusEntradaProdutoExtension
    {
        /// <summary>
        /// Only DataEntradaLinha and PreçoCrescente have their own text; any other value, including
        /// an undefined one, gives "Nenhum".
        /// </summary>
        public static string ToText(this TipoOrdenaçãoEnum request)
        {
            string retorno = "Nenhum";

            switch (request)
            {
                case TipoOrdenaçãoEnum.DataEntradaLinha:
                    retorno = "DataEntradaLinha";
                    break;
                case TipoOrdenaçãoEnum.PreçoCrescente:
                    retorno = "PreçoCrescente";
                    break;
            }

            return retorno;
        }

        /// <summary>
        /// The receiver is ignored: every call returns every value TipoOrdenaçãoEnum defines, as
        /// ints, in the order Enum.GetValues gives them.
        /// </summary>
        public static IEnumerable<int> EnumToSelectList(this TipoOrdenaçãoEnum request)
        {
            var lista = (int[])Enum.GetValues(typeof(TipoOrdenaçãoEnum));

            return lista;
        }
    }
}

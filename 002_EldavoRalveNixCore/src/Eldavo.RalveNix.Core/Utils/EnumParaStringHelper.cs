/*
 * Extension that returns an enum value's Description attribute text, or the value's name when the
 * attribute is missing.
 */
using System;
namespace Eldavo.RalveNix.Core.Utils
{
    public static class EnumParaStringHelper
    {
        public static string ParaTexto<T>(this T valorEnum) where T : struct
        {
            Type type = valorEnum.GetType();
            // The struct constraint still admits non-enum structs such as int, so this runtime
            // check rejects them.
            if (!type.IsEnum)
                throw new ArgumentException("Item deve ser um Enum", nameof(valorEnum));

            // For a combined flags value or an undefined number, ToString gives a name that
            // matches no member, so no attribute is found and the ToString text is returned.
            var memInfo = type.GetMember(valorEnum.ToString());

            var attr = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.SelectMany(memInfo, m => m.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false)));

            if (attr is System.ComponentModel.DescriptionAttribute descriptionAttribute)
                return descriptionAttribute.Description;
            else
                return valorEnum.ToString();
        }
    }
}

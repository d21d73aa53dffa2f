/*
 * Turns an enum value into display text, preferring its DescriptionAttribute text and falling back
 * to the member name. Null or non-enum values give an empty string, and ConvertBack returns null.
 */
using Eldavo.RalveNix.Core.Models.Enums;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class EnumParaStringConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "";

            var tipo = value.GetType();

            if (!tipo.IsEnum)
                return "";

            // The member is looked up by the value's ToString name, so a combined flags value or
            // an undefined number finds no member and falls back to ToString.
            var membro = tipo.GetMember(value.ToString());
            var atributos = membro.SelectMany(m => m.GetCustomAttributes(typeof(DescriptionAttribute), false));
            var nomeDoEnum = atributos.FirstOrDefault() as DescriptionAttribute;

            return nomeDoEnum != null ? nomeDoEnum.Description : value.ToString();
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

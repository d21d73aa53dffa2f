using System;
using System.Globalization;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    // Verdadeiro quando o texto é o esperado (o tipo de um filtro: "RadioButton", "Checkbox", "Entry").
    public abstract class TextoParaBooleanoConverter : IValueConverter
    {
        private readonly string _textoEsperado;

        protected TextoParaBooleanoConverter(string textoEsperado)
        {
            _textoEsperado = textoEsperado;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Equals(value as string, _textoEsperado);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

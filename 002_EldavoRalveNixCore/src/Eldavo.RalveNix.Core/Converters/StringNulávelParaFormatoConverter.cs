/*
 * Applies a mask, given as the converter parameter, to a string. Each mask character other than
 * 'X' is inserted at its index when the value does not already have it there. Convert rebuilds the
 * position map into an instance field before reading it, so that call order matters. ConvertBack
 * returns null.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class StringNulávelParaFormatoConverter: IValueConverter
    {
        /// <summary>
        /// Maps each mask index to its literal character, and is overwritten by every Convert call.
        /// </summary>
        IDictionary<int, char> _posições;

        private void DefinirPosições(string máscara)
        {
            Dictionary<int, char> posicoes = new Dictionary<int, char>();

            for (int i = 0; i < máscara.Length; i++)
            {
                if (máscara[i] != 'X')
                {
                    posicoes.Add(i, máscara[i]);
                }
            }

            _posições = posicoes;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is string))
                return "";

            var valorString = value as string;
            var máscara = parameter as string;

            if (string.IsNullOrEmpty(valorString) || string.IsNullOrWhiteSpace(máscara))
                return "";

            DefinirPosições(máscara);

            // Values longer than the mask are returned unchanged.
            if (valorString.Length > máscara.Length)
                return valorString;

            // For mask "XXX-XX" and value "12345", index 3 holds '4' rather than '-', so the dash
            // is inserted and the result is "123-45".
            foreach (KeyValuePair<int, char> posição in _posições)
            {
                // Literals past the current end of the value are skipped, so a partial entry only
                // gets the separators it has reached: "123" stays "123" under the mask above.
                if (valorString.Length >= posição.Key + 1)
                {
                    var valorAInserir = posição.Value.ToString();

                    if (valorString.Substring(posição.Key, 1) != valorAInserir)
                    {
                        valorString = valorString.Insert(posição.Key, valorAInserir);
                    }
                }
            }

            return valorString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

    }
}

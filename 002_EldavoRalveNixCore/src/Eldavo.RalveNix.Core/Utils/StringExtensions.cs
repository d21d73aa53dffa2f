/*
 * String helpers. One strips every non-digit character with a regex. The others title-case text
 * word by word, giving each space-separated word an upper-case first letter and a lower-case rest.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Eldavo.RalveNix.Core.Utils
{
    public static class StringExtensions
    {
        public static string RemoverCaracteresNãoNuméricos(this string input)
        {
            // \D matches any non-digit, so "12.345-678" becomes "12345678".
            return Regex.Replace(input, "\\D", string.Empty, RegexOptions.Compiled);
        }

        public static string PrimeiraLetraDeCadaPalavraParaMaiúcula(this string input)
        {
            // Splitting on single spaces keeps empty words, so "ana  maria" becomes "Ana  Maria"
            // with both spaces kept.
            var cada = input.Split(' ');
            var builder = new StringBuilder();

            foreach (var item in cada)
            {
                if (builder.Length == 0)
                    builder.Append(PrimeiraLetraParaMaiúcula(item));

                else
                {
                    builder.Append(" ");
                    builder.Append(PrimeiraLetraParaMaiúcula(item));
                }
            }
            return builder.ToString();
        }

        public static string PrimeiraLetraParaMaiúcula(this string input)
        {
            // Null throws, empty is returned as is, and a single character is only upper-cased.
            // "mARIA" becomes "Maria".
            switch (input)
            {
                case null: throw new ArgumentNullException(nameof(input));
                case "": return input;
                default:
                    if (input.Length > 1)
                        return input[0].ToString().ToUpper() + input.Substring(1).ToLower();
                    else return input.ToString().ToUpper();
            }
        }
    }
}

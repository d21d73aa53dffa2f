/*
 * Normalizes phone numbers from a device contact before import. Each number is first passed
 * through ExtrairNúmeroCNPhoneNumber and then through RemoverCaracteresNãoNuméricos from
 * Core.Utils. The result has one entry per original number, in the same order.
 */
using Plugin.ContactService.Shared;
using Eldavo.RalveNix.Core.Utils;
using System.Linq;
using System.Text.RegularExpressions;

namespace Eldavo.RalveNix.Core.Models.Extensions
{
    public static class ContactExtensions
    {
        /// <summary>
        /// Matches any single character that is not a digit; used to strip everything except
        /// digits.
        /// </summary>
        const string RegexTextoDiferenteDeDígitos = @"[^\d]";

        public static System.Collections.Generic.List<string> NormalizarNúmerosParaImportação(this Contact contato)
        {
            // A null or empty list is returned as it is, so callers can get null back.
            if (contato.Numbers is null || !contato.Numbers.Any())
                return contato.Numbers;

            return contato.Numbers.Select(x =>
            {
                var númeroDerivado = x.ExtrairNúmeroCNPhoneNumber();

                // A number that yields no digits stays as a null entry instead of being dropped,
                // so the list length is unchanged.
                if (númeroDerivado == null)
                    return null;

                return númeroDerivado.RemoverCaracteresNãoNuméricos();
            }).ToList();
        }

        /// <summary>
        /// Only inputs that contain "cnphonenumber" in any letter case are rewritten; any other
        /// input, including null, is returned unchanged.
        /// </summary>
        static string ExtrairNúmeroCNPhoneNumber(this string input)
        {
            //IOS - Parecem estar vindo em um formato estranho, tentar converter
            //1. Tentativa - iOS retorna números no formato - CNPhoneNumber: 0000000000, isso onde zeros são números.
            if (input?.ToLower().Contains("cnphonenumber") == true)
            {
                // Keeps the text before the first comma, then the part after its last colon. For
                // example, "CNPhoneNumber: 123-45, x" gives " 123-45". The null-conditional
                // operators make a missing part null instead of throwing.
                var números = input?.Split(',')?.FirstOrDefault()?.Split(':')?.LastOrDefault();
                números = números ?? "";

                // Removes every non-digit character, so " 123-45" becomes "12345".
                var númerosTratado = Regex.Replace(números, RegexTextoDiferenteDeDígitos, "", RegexOptions.Compiled);

                if (!string.IsNullOrWhiteSpace(númerosTratado))
                    return númerosTratado;

                // Returns null when no digits remain, which the caller keeps as a null entry.
                return null;
            }

            return input;
        }
    }
}

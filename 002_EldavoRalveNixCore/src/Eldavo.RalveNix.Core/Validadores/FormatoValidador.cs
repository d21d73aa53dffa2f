/*
 * Regex checks for fixed text formats. A landline is exactly (NN)NNNN-NNNN and a mobile
 * (NN)NNNNN-NNNN, with no spaces, and a CEP is NNNNN-NNN. Every method throws on null input.
 */
using System.Text.RegularExpressions;

namespace Eldavo.RalveNix.Core.Validadores
{
    public class FormatoValidador : IFormatoValidador
    {
        public bool TelefoneResidencialVálido(string texto)
        {
            var padrão = new Regex("^\\(\\d{2}\\)\\d{4}-\\d{4}$");

            return padrão.IsMatch(texto);
        }
        public bool TelefoneCelularVálido(string texto)
        {
            var padrão = new Regex("^\\(\\d{2}\\)\\d{5}-\\d{4}$");

            return padrão.IsMatch(texto);
        }
        public bool EmailVálido(string texto)
        {
            // The email check only requires an @ somewhere and no space, so any text meeting those
            // two conditions passes.
            var padrão = new Regex("^.*@.*");
            var emailPossuiEspaços = texto.Contains(" ");

            return !emailPossuiEspaços && padrão.IsMatch(texto);
        }
        public bool CEPVálido(string texto)
        {
            var padrão = new Regex("^\\d{5}-\\d{3}$");

            return padrão.IsMatch(texto);
        }
    }
}

/*
 * Validates CPF numbers. It strips whitespace, dots, dashes and other non-digits, then rejects
 * anything that is not exactly 11 digits or is a single repeated digit. It then recomputes both
 * check digits with mod-11 weighted sums and compares them with the last two digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Eldavo.RalveNix.Core.Validadores
{
    public class CpfValidador : ICpfValidador
    {

        public bool CpfVálido(string cpf)
        {
            if (string.IsNullOrEmpty(cpf))
                return false;

            var cpfSemFormatação = RemoverFormatação(cpf);
            var cpfLimpo = RemoverCaracteresNãoNuméricos(cpfSemFormatação);

            // Repeated digits are rejected here because some pass the check-digit math. For
            // 11111111111 the first sum is 54 and 54 % 11 = 10, giving digit 1. The second sum is
            // 65 and 65 % 11 = 10, also giving 1, so the number would otherwise be accepted.
            if (cpfLimpo.Length != 11 || CpfPossuiMesmoDigitoRepetidoNVezes(cpfLimpo))
                return false;

            return DígitosDeVerificaçãoEstãoCorretos(cpfLimpo);
        }
        private string RemoverFormatação(string cpf)
        {
            return cpf.Trim().Replace(".", "").Replace("-", "");
        }
        private string RemoverCaracteresNãoNuméricos(string cpf)
        {
            // This pattern keeps dots, but RemoverFormatação has already removed them, so only
            // digits remain.
            return Regex.Replace(cpf, "[^0-9.]", string.Empty);
        }
        private bool CpfPossuiMesmoDigitoRepetidoNVezes(string cpf)
        {
            var igualdades = new List<string>() { "00000000000", "11111111111", "22222222222", "33333333333", "44444444444", "55555555555", "66666666666", "77777777777", "88888888888", "99999999999" };

            return igualdades.Any(x => x.Equals(cpf));
        }

        private bool DígitosDeVerificaçãoEstãoCorretos(string cpf)
        {
            var primeiroDigito = ObterPrimeiroDigitoDeVerificação(cpf);
            // The second digit uses the nine base digits plus the computed first digit, weighted
            // 11 down to 2.
            var segundoDigito = ObterSegundoDigitoDeVerificação(cpf + primeiroDigito);

            // The two computed digits are joined as text and must equal the last two characters.
            return cpf.EndsWith(primeiroDigito + segundoDigito);
        }
        private string ObterPrimeiroDigitoDeVerificação(string cpf)
        {
            var multiplicadores = new int[9] { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            var cpfSemDígitos = cpf.Substring(0, 9);

            return ObterDigitoDeVerificação(cpfSemDígitos, multiplicadores);
        }
        private string ObterSegundoDigitoDeVerificação(string cpf)
        {
            var multiplicadores = new int[10] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };

            return ObterDigitoDeVerificação(cpf, multiplicadores);
        }

        private string ObterDigitoDeVerificação(string cpf, int[] multiplicadores)
        {
            var soma = 0;

            for (var i = 0; i < multiplicadores.Length; i++)
            {
                soma += Int32.Parse(cpf[i].ToString()) * multiplicadores[i];
            }

            // A remainder of 0 or 1 gives digit 0, and otherwise the digit is 11 minus the
            // remainder. For example, remainder 10 gives 1.
            var resto = soma % 11;

            if (resto >= 2)
                return (11 - resto).ToString();

            return 0.ToString();
        }
    }
}

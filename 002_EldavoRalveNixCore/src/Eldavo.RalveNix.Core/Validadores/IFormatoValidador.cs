namespace Eldavo.RalveNix.Core.Validadores
{
    /// <summary>
    /// Format checks for contact and address fields typed by the user. The rule for each check is
    /// described on its member.
    /// </summary>
    public interface IFormatoValidador
    {
        /// <summary>
        /// Verifica se o texto informado foi digitado como telefone residencial
        /// O resultado será verdadeiro se o último caractere for número
        /// </summary>
        bool TelefoneResidencialVálido(string texto);

        /// <summary>
        /// Verifica se o texto informado foi digitado como telefone celular
        /// O resultado será verdadeiro se o último caractere for número
        /// </summary>
        bool TelefoneCelularVálido(string texto);

        /// <summary>
        /// Verifica o padrão da string enviada.
        /// Somente verdadeiro se for um email válido
        /// </summary>
        bool EmailVálido(string texto);

        /// <summary>
        /// Verifica se o CEP é válido.
        /// Somente CEPs que possuem a estrutura numérica 00000000
        /// serão considerados válidos
        /// </summary>
        bool CEPVálido(string texto);
    }
}

/*
 * Builds a Portuguese message about a receivable's amount and due date and hands it to the
 * platform share sheet through IShare. The date and amount are formatted with one shared pt-BR
 * culture. Any failure is reported to the logger and does not reach the caller.
 */
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.RecursosAparelho
{
    public class CompartilhadorCobrança : ICompartilhadorCobrança
    {
        private readonly IShare _share;
        private readonly EldavoAppCenterLogger _logger;
        private static readonly CultureInfo _ptBrCulture = new CultureInfo("pt-BR");

        public CompartilhadorCobrança(IShare share, EldavoAppCenterLogger logger)
        {
            _share = share;
            _logger = logger;
        }

        public async Task CompartilharCobrança(RecebívelViewModel recebível)
        {
            try
            {
                string dataDeVencimento = recebível.DataRecebimento.ToString("dd/MM/yyyy", _ptBrCulture);
                // N2 under pt-BR uses a comma for decimals and dots for thousands, so 1234.5
                // becomes "1.234,50".
                string valorRecebível = recebível.ValorRecebível.ToString("N2", _ptBrCulture);

                string mensagemDoDispositivo = $"Olá {recebível.NomeCliente}, tudo bem?\n\n" +
                    $"Quero te mostrar as novidades da Eldavo! Podemos marcar para nos encontrar? " +
                    $"Assim, aproveitamos a oportunidade e acertamos a parcela no valor de R${valorRecebível} que vence no próximo dia {dataDeVencimento}. " +
                    $"O que acha?";

                await _share.RequestAsync(mensagemDoDispositivo);
            }
            catch (Exception ex)
            {
                // Nothing is rethrown after reporting, so the returned task completes normally
                // even when sharing fails.
                _logger.Report(ex);
            }
        }
    }
}

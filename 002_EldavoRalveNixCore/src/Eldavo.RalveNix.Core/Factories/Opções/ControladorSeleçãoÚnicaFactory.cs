/*
 * Builds single-choice option controllers for payment screens: payment methods, payment terms, and
 * installment choices for a given total. The payment-method list reads a stored preference to
 * decide whether two payment-link methods are appended after the six fixed ones. Every call
 * returns a new controller with a new option list, and an unlisted controller kind yields null.
 */
using Prism.Navigation;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Factories.Opções
{
    public class ControladorSeleçãoÚnicaFactory : IControladorSeleçãoÚnicaFactory
    {
        /// <summary>
        /// Installment amounts are always formatted as pt-BR currency, whatever the device culture
        /// is.
        /// </summary>
        private static CultureInfo ptBrCultureInfo = new CultureInfo("pt-BR");
        private readonly IPreferences _preferências;

        public ControladorSeleçãoÚnicaFactory(IPreferences preferências)
        {
            _preferências = preferências;
        }

        public ControladorSeleçãoÚnica CriarControlador(TipoControladorSeleçãoÚnicaEnum tipoControlador)
        {
            switch (tipoControlador)
            {
                case TipoControladorSeleçãoÚnicaEnum.FormaPagamento:
                    return new ControladorSeleçãoÚnica
                    {
                        Opções = DefinirOpçõesDeFormaDePagamento(),
                    };
                case TipoControladorSeleçãoÚnicaEnum.CondiçãoPagamento:
                    return new ControladorSeleçãoÚnica
                    {
                        Opções = new List<IRadioButtonItem>
                        {
                            new EnumOpçãoSeleçãoÚnica<CondiçãoDePagamentoEnum>(CondiçãoDePagamentoEnum.ÀVista),
                            new EnumOpçãoSeleçãoÚnica<CondiçãoDePagamentoEnum>(CondiçãoDePagamentoEnum.APrazo),
                        },
                    };

                default:
                    // Callers must handle null for any controller kind not handled above.
                    return null;
            }
        } 
        
        public ControladorSeleçãoÚnica CriarControladorDeParcelamento(decimal valorTotalAParcelar)
        {
            var opçõesDeParcelamento = new List<IRadioButtonItem>();

            // Offers 1 to 12 installments, each labelled with the amount per installment and its
            // due date.
            for (int i = 1; i <= 12; i++)
            {
                // The per-installment amount is floored to cents rather than rounded. For example,
                // 100 over 3 is 33.3333, which becomes 33.33 and is formatted as pt-BR currency.
                var valorParcela = (Math.Floor((valorTotalAParcelar / i) * 100) / 100).ToString("C2", ptBrCultureInfo);
                // The due date is i months after the current UTC time. Without a format provider,
                // the slashes in the pattern become the current culture's date separator.
                var vencimentoParcela = String.Format("{0:dd/MM/yyyy}",DateTime.UtcNow.AddMonths(i));

                // Each option's value is the installment count i, so the selection yields the
                // number of installments.
                opçõesDeParcelamento.Add(new OpçãoSeleçãoÚnica<int>(i, $"{i}x de {valorParcela} ({vencimentoParcela})"));
            }

            return new ControladorSeleçãoÚnica
            {
                Opções = opçõesDeParcelamento,
            };
        }

        private List<IRadioButtonItem> DefinirOpçõesDeFormaDePagamento()
        {
            // A missing preference reads as false, so the link options stay hidden until the flag
            // is stored as true.
            var podeExibirPagamentoPorLink = _preferências.Get("PossuiAcessoAoLinkDePagamento", false);

            var opções = new List<IRadioButtonItem>
            {
                new EnumOpçãoSeleçãoÚnica<FormaDePagamentoEnum>(FormaDePagamentoEnum.Dinheiro),
                new EnumOpçãoSeleçãoÚnica<FormaDePagamentoEnum>(FormaDePagamentoEnum.CartãoDébito),
                new EnumOpçãoSeleçãoÚnica<FormaDePagamentoEnum>(FormaDePagamentoEnum.CartãoCrédito),
                new EnumOpçãoSeleçãoÚnica<FormaDePagamentoEnum>(FormaDePagamentoEnum.Cheque),
                new EnumOpçãoSeleçãoÚnica<FormaDePagamentoEnum>(FormaDePagamentoEnum.Caderneta),
                new EnumOpçãoSeleçãoÚnica<FormaDePagamentoEnum>(FormaDePagamentoEnum.Boleto),
            };

            var opçõesDeFormaDePagamentoPorLink = new List<IRadioButtonItem>
            {
                new EnumOpçãoSeleçãoÚnica<FormaDePagamentoEnum>(FormaDePagamentoEnum.LinkDePagamentoCrédito),
                new EnumOpçãoSeleçãoÚnica<FormaDePagamentoEnum>(FormaDePagamentoEnum.LinkDePagamentoDébito),
            };

            // When shown, the link options always come after the six fixed methods.
            if (podeExibirPagamentoPorLink)
                opções.AddRange(opçõesDeFormaDePagamentoPorLink);

            return opções;
        }
    }
}

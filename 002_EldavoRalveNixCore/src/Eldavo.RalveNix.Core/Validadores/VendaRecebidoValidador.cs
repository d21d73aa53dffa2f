/*
 * FluentValidation rules for a received payment. It needs a non-empty sale id and date, an amount
 * above zero, and a payment method that is set and is not Caderneta.
 */
using FluentValidation;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;

namespace Eldavo.RalveNix.Core.Validadores
{
    public class VendaRecebidoValidador : AbstractValidator<VendaRecebido>
    {
        public VendaRecebidoValidador()
        {
            RuleFor(x => x.IdVenda).NotEmpty();
            RuleFor(x => x.DataRecebido).NotEmpty();
            RuleFor(x => x.ValorRecebido).GreaterThan(decimal.Zero);
            RuleFor(x => x.FormaDePagamento).NotEmpty().NotEqual(FormaDePagamentoEnum.Caderneta);
        }
    }
}

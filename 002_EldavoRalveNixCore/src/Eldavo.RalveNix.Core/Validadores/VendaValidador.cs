/*
 * FluentValidation rules for a sale. Customer name, products, payment method and payment condition
 * must all be non-empty.
 */
using FluentValidation;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;

namespace Eldavo.RalveNix.Core.Validadores
{
    public class VendaValidador : AbstractValidator<Venda>
    {
        public VendaValidador()
        {
            RuleFor(x => x.NomeCliente).NotEmpty();
            RuleFor(x => x.Produtos).NotEmpty();
            RuleFor(x => x.FormaDePagamento).NotEmpty();
            RuleFor(x => x.CondiçãoDePagamento).NotEmpty();
            // Installments are required only for APrazo sales; any other condition allows an empty
            // Parcelas.
            When(x => x.CondiçãoDePagamento == CondiçãoDePagamentoEnum.APrazo, () =>
            {
                RuleFor(x => x.Parcelas).NotEmpty();
            }
            );
        }
    }
}

/*
 * Unit tests of the validators behind client registration and sales, run without a device: CPF
 * check digits, birthday day and month, phone, email and CEP formats, and the rules for Venda and
 * VendaRecebido. The sale tests start from the valid cash sale built by VendaÀVista and break one
 * field per copy, so each failure points at a single property name.
 */
using System;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Validadores;
using Xunit;

namespace Eldavo.RalveNix.Tests
{
    // Regras do cadastro de cliente e do registro de venda.
    public class ValidadoresTests
    {
        /// <summary>
        /// Cases: the same valid number with and without punctuation, a wrong last check digit, all
        /// digits equal, ten digits, and empty.
        /// </summary>
        [Theory]
        [InlineData("529.982.247-25", true)]
        [InlineData("52998224725", true)]
        [InlineData("529.982.247-26", false)]
        [InlineData("111.111.111-11", false)]
        [InlineData("5299822472", false)]
        [InlineData("", false)]
        public void CpfVálido_confere_tamanho_repetição_e_dígitos(string cpf, bool esperado)
        {
            Assert.Equal(esperado, new CpfValidador().CpfVálido(cpf));
        }

        /// <summary>
        /// No year is given, so 29/02 is accepted. Day 31 in April and month 13 are rejected.
        /// </summary>
        [Theory]
        [InlineData("29", "02", true)]
        [InlineData("31", "04", false)]
        [InlineData("12", "13", false)]
        public void DiaEMês_do_aniversário_aceita_29_de_fevereiro(string dia, string mês, bool esperado)
        {
            Assert.Equal(esperado, new DataValidador().DiaEMêsEstãoVálidos(dia, mês));
        }

        [Fact]
        public void Formatos_de_telefone_email_e_cep()
        {
            // Residential phones take 8 digits after "(DD)" and mobiles take 9, both with a
            // hyphen, and bare digits fail. Email fails with a space or without @, and the CEP
            // needs its hyphen.
            var validador = new FormatoValidador();

            Assert.True(validador.TelefoneResidencialVálido("(11)3456-7890"));
            Assert.False(validador.TelefoneResidencialVálido("(11)93456-7890"));
            Assert.True(validador.TelefoneCelularVálido("(11)93456-7890"));
            Assert.False(validador.TelefoneCelularVálido("11934567890"));
            Assert.True(validador.EmailVálido("ana@eldavo.com.br"));
            Assert.False(validador.EmailVálido("ana @eldavo.com.br"));
            Assert.False(validador.EmailVálido("ana.eldavo.com.br"));
            Assert.True(validador.CEPVálido("01310-100"));
            Assert.False(validador.CEPVálido("01310100"));
        }

        /// <summary>
        /// One product of 50, paid in cash à vista: the baseline that passes VendaValidador.
        /// </summary>
        private static Venda VendaÀVista()
        {
            var venda = new Venda
            {
                NomeCliente = "Maria",
                FormaDePagamento = FormaDePagamentoEnum.Dinheiro,
                CondiçãoDePagamento = CondiçãoDePagamentoEnum.ÀVista
            };
            venda.AdicionarProdutos(new[] { new VendaProduto { CódigoProduto = 10, Quantidade = 1, ValorProduto = 50m } });
            return venda;
        }

        [Fact]
        public void Venda_exige_cliente_produtos_forma_e_condição()
        {
            var validador = new VendaValidador();
            Assert.True(validador.Validate(VendaÀVista()).IsValid);

            // Each copy breaks one rule. The asserts look for an error on that property, not for a
            // single error.
            var semCliente = VendaÀVista();
            semCliente.NomeCliente = "";
            var semForma = VendaÀVista();
            semForma.FormaDePagamento = FormaDePagamentoEnum.Inválida;
            var semProdutos = VendaÀVista();
            semProdutos.Produtos.Clear();

            Assert.Contains(validador.Validate(semCliente).Errors, e => e.PropertyName == nameof(Venda.NomeCliente));
            Assert.Contains(validador.Validate(semForma).Errors, e => e.PropertyName == nameof(Venda.FormaDePagamento));
            Assert.Contains(validador.Validate(semProdutos).Errors, e => e.PropertyName == nameof(Venda.Produtos));
        }

        [Fact]
        public void Venda_a_prazo_exige_parcelas()
        {
            var validador = new VendaValidador();
            var venda = VendaÀVista();
            // Switching to a prazo with no parcels fails on Parcelas. One parcel of 50, matching
            // the 50 product and due in 30 days, makes the sale valid again.
            venda.CondiçãoDePagamento = CondiçãoDePagamentoEnum.APrazo;

            Assert.Contains(validador.Validate(venda).Errors, e => e.PropertyName == nameof(Venda.Parcelas));

            venda.AtualizarParcelas(new[] { new VendaParcela { NúmeroParcela = 1, ValorParcela = 50m, DataRecebimento = DateTimeOffset.Now.AddDays(30) } });
            Assert.True(validador.Validate(venda).IsValid);
        }

        [Fact]
        public void Recebido_não_aceita_caderneta_nem_valor_zero()
        {
            var validador = new VendaRecebidoValidador();
            var recebido = new VendaRecebido { IdVenda = Guid.NewGuid(), DataRecebido = DateTimeOffset.Now, ValorRecebido = 20m, FormaDePagamento = FormaDePagamentoEnum.Dinheiro };
            Assert.True(validador.Validate(recebido).IsValid);

            // The method is reset to Dinheiro before the value is zeroed, so each invalid check
            // breaks one rule only.
            recebido.FormaDePagamento = FormaDePagamentoEnum.Caderneta;
            Assert.False(validador.Validate(recebido).IsValid);
            recebido.FormaDePagamento = FormaDePagamentoEnum.Dinheiro;
            recebido.ValorRecebido = 0m;
            Assert.False(validador.Validate(recebido).IsValid);
        }
    }
}

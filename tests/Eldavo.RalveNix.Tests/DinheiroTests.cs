/*
 * Exercises receivables from end to end. Sales on credit are written through the sales repository
 * and synced; the tests then drive the app by tapping labels and reading rendered text, and
 * finally check the local database and the fake server's copy. Helpers build a sale from (due
 * date, amount) tuples, record a received amount against one instalment the way the receipt screen
 * does, and open a screen under the money menu. Every date is an offset from the shared static
 * Hoje.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Repositórios;
using EldavoApi;
using Xamarin.Forms;
using Xunit;
using static Eldavo.RalveNix.Tests.VendasTests;

namespace Eldavo.RalveNix.Tests
{
    // Contas a receber, recebimento de uma parcela, contas recebidas, e as regras em que se apoiam.
    public class DinheiroTests
    {
        /// <summary>
        /// Taken once, when the class is initialized, as the UTC date. Rendered dates are compared
        /// against offsets from it, such as Hoje.AddDays(40).
        /// </summary>
        static readonly DateTime Hoje = DateTime.UtcNow.Date;

        /// <summary>
        /// Day/month/year, the form in which dates appear in the rendered rows.
        /// </summary>
        static string Dia(DateTime data) => data.ToString("dd/MM/yyyy");

        // Uma venda a prazo gravada como o pagamento da venda a grava (o Registro de Vendas está em VendasTests).
        static Venda VendaAPrazo(string cliente, string código, FormaDePagamentoEnum forma, params (DateTime Data, decimal Valor)[] parcelas)
        {
            // ValorTotal is the sum of the instalments; for example, 30 + 40 + 50 gives 120.
            var venda = new Venda { NomeCliente = cliente, IdVenda = código, TipoVenda = TipoVendaEnum.VendaCompleta, ValorTotal = parcelas.Sum(p => p.Valor), CondiçãoDePagamento = CondiçãoDePagamentoEnum.APrazo, FormaDePagamento = forma };
            // Instalments are numbered from 1 in argument order and all carry the sale's payment
            // form, so the first tuple is the one rendered as "Boleto 1/3".
            venda.AtualizarParcelas(parcelas.Select((p, i) => new VendaParcela { NúmeroParcela = i + 1, ValorParcela = p.Valor, DataRecebimento = p.Data, FormaDePagamento = forma }).ToList());
            // Blocks until the insert, run on the thread pool, finishes, so the sale is stored
            // before SincronizarVendas runs.
            Task.Run(() => Resolver<IVendasRepositório>().InserirVenda(venda)).Wait();
            SincronizarVendas();
            return venda;
        }

        // Como DadosRecebimentoPageViewModel registra o que foi recebido de uma parcela.
        static void Receber(Venda venda, int parcela, decimal valor, bool forçarBaixaTotal = false) => Task.Run(async () =>
        {
            var recebíveis = Resolver<IRecebíveisRepositório>();
            // parcela is 1-based. The receivable is looked up by the instalment's Id, the same key
            // the tests use to find VendaRecebível rows in the database.
            var recebível = await recebíveis.ObterRecebível(venda.Parcelas[parcela - 1].Id);
            // The received row copies the sale's payment form and the current UTC time, and
            // forçarBaixaTotal is passed to RegistrarRecebido unchanged.
            await recebíveis.RegistrarRecebido(recebível, new VendaRecebido { IdVenda = venda.Id, IdParcela = recebível.IdParcela, ValorRecebido = valor, FormaDePagamento = venda.FormaDePagamento, DataRecebido = DateTimeOffset.UtcNow }, forçarBaixaTotal);
        }).Wait();

        /// <summary>
        /// Each tap acts on the screen left by the previous one, so the menu, then the money entry,
        /// then the target screen must come in this order.
        /// </summary>
        static void AbrirMeuDinheiro(Aparelho aparelho, string tela)
        {
            aparelho.Tocar("menu");
            aparelho.Tocar("Meu dinheiro");
            aparelho.Tocar(tela);
        }

        [Fact]
        public void Contas_a_receber_agrupadas_por_data_filtradas_por_período_e_lembrete_perguntado_uma_vez()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            // The instalments fall yesterday (30), today (40) and 40 days ahead (50). A date 40
            // days out always lies past the end of the current month, so each instalment belongs
            // to a different tab.
            VendaAPrazo("Fernanda Costa", "00011", FormaDePagamentoEnum.Boleto, (Hoje.AddDays(-1), 30m), (Hoje, 40m), (Hoje.AddDays(40), 50m));
            // Registered as a singleton before the screen opens, so the reminder scheduling
            // triggered there reaches this instance and its Enviadas list can be checked at the
            // end.
            var notificações = new MenuTests.GerenciadorQueGuarda();
            DependencyService.RegisterSingleton<IGerenciadorNotificacoes>(notificações);
            AbrirMeuDinheiro(aparelho, "Contas a Receber");
            // The first opening shows the receipt reminder question; answering "Sim" shows today's
            // list.
            var pergunta = aparelho.Tela.Render();
            var hoje = aparelho.Tocar("Sim");
            // The overdue tab holds only yesterday's instalment. The month tab holds today's
            // instalment but not the one 40 days out.
            var vencidos = aparelho.Tocar("VENCIDOS");
            var mês = aparelho.Tocar("ESSE MÊS");
            var filtro = aparelho.Tocar("Abrir filtro");
            // With the end of the range at day 39, the 40-day instalment is hidden; at day 40 it
            // appears, so the end date is inclusive.
            Data(aparelho, "até", Hoje.AddDays(39));
            var antes = aparelho.Tela.Render();
            Data(aparelho, "até", Hoje.AddDays(40));
            var noLimite = aparelho.Tela.Render();
            aparelho.Tela.Back();
            aparelho.Tela.RunUntilIdle();

            Assert.Contains("Lembrete de recebimento", pergunta);
            Assert.Contains("- Fernanda Costa | Boleto 2/3 | R$ 40,00 | " + Dia(Hoje), hoje);
            Assert.DoesNotContain("Boleto 1/3", hoje);
            Assert.Contains("- Fernanda Costa | Boleto 1/3 | R$ 30,00 | " + Dia(Hoje.AddDays(-1)), vencidos);
            Assert.DoesNotContain("Boleto 2/3", vencidos);
            Assert.Contains("Boleto 2/3", mês);
            Assert.DoesNotContain("Boleto 3/3", mês);
            Assert.Contains("- Fernanda Costa | Boleto 3/3 | R$ 50,00 | " + Dia(Hoje.AddDays(40)), filtro);
            // The filter covers today onward: 40 + 50 = 90.00, with the overdue instalment left
            // out.
            Assert.Contains("R$ 90,00", filtro);
            Assert.DoesNotContain("Boleto 1/3", filtro);
            Assert.DoesNotContain("Boleto 3/3", antes);
            Assert.Contains("Boleto 3/3", noLimite);
            Assert.DoesNotContain("Lembrete de recebimento", aparelho.Tela.Render());
            // Distinct collapses repeated scheduling. The single reminder expected is for the
            // receivables page, at noon local time on the day before the instalment due in 40
            // days.
            Assert.Equal(new[] { ("ContasAReceberPage", Hoje.AddDays(39).AddHours(12)) }, notificações.Enviadas.Select(n => (n.Item1, n.Item2.ToLocalTime())).Distinct());
            Assert.Empty(aparelho.Tela.Errors);
        }

        // Um valor acima da parcela não é pagamento parcial: dá baixa nela como recebimento total.
        [Fact]
        public void Parcela_cobrada_reagendada_recebida_em_parte_com_baixa_forçada_recebida_acima_e_link_compartilhado()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            var vencimento = Hoje.AddMonths(1);
            // Instalment 1 of 1234.50 falls a month ahead, together with a second 29.90 instalment
            // and a separate sale paid by link.
            var venda = VendaAPrazo("Fernanda Costa", "00011", FormaDePagamentoEnum.Boleto, (vencimento, 1234.5m), (Hoje.AddMonths(2), 29.9m));
            VendaAPrazo("Fernanda Costa", "00012", FormaDePagamentoEnum.LinkDePagamentoCrédito, (Hoje.AddMonths(2), 64.95m));
            AbrirMeuDinheiro(aparelho, "Contas a Receber");
            aparelho.Tocar("Abrir filtro");
            aparelho.Tocar("Boleto 1/2");
            // The printed share text quotes the amount and the original due date. It is read
            // before the due date moves 5 days later and the form switches from Boleto to
            // Dinheiro.
            var cobrança = aparelho.Impresso("Enviar cobrança");
            Data(aparelho, "Vencimento", vencimento.AddDays(5));
            aparelho.Tocar("Boleto");
            aparelho.Tocar("Dinheiro");
            aparelho.Tocar("OK");
            var reagendada = aparelho.Tocar("Salvar");
            aparelho.Tocar("Dinheiro 1/2");
            // Paying 34.5 against the 1234.50 instalment and confirming it as partial leaves
            // 1200.00 owed, which the detail shows after the saves.
            aparelho.Tela.Type("Valor recebido", "34.5");
            aparelho.Tocar("Sim");
            aparelho.Tocar("Salvar");
            var parcial = aparelho.Tocar("Salvar");
            // Switching the toggle off and saving asks whether to write the instalment off; saving
            // again closes it, so "Dinheiro 1/2" leaves the list.
            aparelho.Tocar("off");
            var baixa = aparelho.Tocar("Salvar");
            var semAPrimeira = aparelho.Tocar("Salvar");
            aparelho.Tocar("Boleto 2/2");
            // Receiving 40 against the 29.90 instalment raises no partial-payment question and
            // closes the instalment.
            aparelho.Tela.Type("Valor recebido", "40");
            var acima = aparelho.Tela.Render();
            var semASegunda = aparelho.Tocar("Salvar");
            aparelho.Tocar("Link de Pagamento Crédito 1/1");
            var link = aparelho.Impresso("Compartilhar link de pagamento");

            Assert.Contains($"[compartilhar] Olá Fernanda Costa, tudo bem?\n\nQuero te mostrar as novidades da Eldavo! Podemos marcar para nos encontrar? Assim, aproveitamos a oportunidade e acertamos a parcela no valor de R$1.234,50 que vence no próximo dia {Dia(vencimento)}. O que acha?", cobrança);
            Assert.Contains("- Fernanda Costa | Dinheiro 1/2 | R$ 1.234,50 | " + Dia(vencimento.AddDays(5)), reagendada);
            Assert.Contains("Parcela 1/2 de R$ 1.200,00", parcial);
            Assert.Contains("- Pagamento parcial - 1 | Forma de pagamento | Dinheiro | Data de pagamento | " + Dia(Hoje) + " | Valor recebido | R$ 34,50", parcial);
            Assert.Contains("Dar baixa na parcela?", baixa);
            Assert.DoesNotContain("Dinheiro 1/2", semAPrimeira);
            Assert.DoesNotContain("Pagamento parcial?", acima);
            Assert.DoesNotContain("Boleto 2/2", semASegunda);
            Assert.Contains(aparelho.DadosDoServidor.LinksMuxi.Single().Valor<string>("linkUrl"), link);
            using var banco = aparelho.Banco();
            var (primeira, segunda) = (banco.Find<VendaRecebível>(venda.Parcelas[0].Id), banco.Find<VendaRecebível>(venda.Parcelas[1].Id));
            // The first receivable keeps 1200, the balance left when it was written off, and the
            // form Dinheiro chosen when rescheduling. The second keeps its 29.90 even though 40
            // was received.
            Assert.Equal((false, 1200m, FormaDePagamentoEnum.Dinheiro, false, 29.9m), (primeira.Ativo, primeira.ValorRecebível, primeira.FormaDePagamento, segunda.Ativo, segunda.ValorRecebível));
            // The received rows are 34.50 (the partial payment), 40 (the second instalment) and
            // one zero row from the write-off step.
            Assert.Equal(new[] { 0m, 34.5m, 40m }, banco.Table<VendaRecebido>().ToList().Select(r => r.ValorRecebido).OrderBy(v => v));
            Assert.Equal(vencimento.AddDays(5), banco.Find<VendaParcela>(venda.Parcelas[0].Id).DataRecebimento.Date);
            // Server writes arrive asynchronously, so the test waits until the server holds three
            // received rows and two inactive receivables.
            ClientesTests.Até(aparelho, () => NoServidor(aparelho, "vendaRecebidos").Count == 3 && NoServidor(aparelho, "vendaRecebiveis").Values.Count(r => !r.Valor("ativo", true)) == 2);
            Assert.Equal(3, NoServidor(aparelho, "vendaRecebidos").Count);
            // The server keeps the rescheduled due date; only its date prefix is compared.
            Assert.StartsWith(vencimento.AddDays(5).ToString("yyyy-MM-dd"), NoServidor(aparelho, "vendaParcelas")[venda.Parcelas[0].Id.ToString()].Valor<string>("dataRecebimento"));
            Assert.Empty(aparelho.Tela.Errors);
        }

        // Excluir o pagamento de uma parcela paga em duas vezes (a segunda com baixa forçada) inativa os dois e reabre a parcela pelo seu valor.
        [Fact]
        public void Contas_recebidas_no_período_buscadas_por_cliente_detalhadas_e_pagamento_excluído_reabre_a_parcela()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            var venda = VendaAPrazo("Fernanda Costa", "00011", FormaDePagamentoEnum.Boleto, (Hoje.AddMonths(1), 100m), (Hoje.AddMonths(2), 29.9m));
            // Instalment 1 of 100 is paid 30, then 20 with a forced write-off, so it closes with
            // 50 received. The other client pays 50 in full, so the list shows two 50.00 rows
            // totalling 100.00.
            Receber(venda, 1, 30m);
            Receber(venda, 1, 20m, forçarBaixaTotal: true);
            Receber(VendaAPrazo("Gabriela Nunes", "00012", FormaDePagamentoEnum.Dinheiro, (Hoje.AddMonths(1), 50m)), 1, 50m);
            AbrirMeuDinheiro(aparelho, "Contas Recebidas");
            var lista = aparelho.Tela.Render();
            // Every receipt is dated today, so a range ending yesterday shows the empty-period
            // message. Restoring today brings the rows back for the search.
            Data(aparelho, "até", Hoje.AddDays(-1));
            var antes = aparelho.Tela.Render();
            Data(aparelho, "até", Hoje);
            aparelho.Tocar("Buscar recebidos");
            // The lowercase query matches the capitalized name, and the other client's row drops
            // out.
            aparelho.Tela.Type("Procure pelo nome da pessoa", "gab");
            var busca = aparelho.Tela.Render();
            aparelho.Tela.Back();
            var detalhes = aparelho.Tocar("Fernanda Costa");
            var daVenda = aparelho.Tocar("Ver venda");
            aparelho.Tela.Back();
            aparelho.Tocar("Excluir pagamento");
            var depois = aparelho.Tocar("Excluir");

            Assert.Contains("- Fernanda Costa | Boleto | 1/2 | R$ 50,00 | " + Dia(Hoje), lista);
            Assert.Contains("- Gabriela Nunes | Dinheiro | 1/1 | R$ 50,00 | " + Dia(Hoje), lista);
            Assert.Contains("R$ 100,00", lista);
            Assert.Contains("Não há registros para o período.", antes);
            Assert.Contains("Gabriela Nunes", busca);
            Assert.DoesNotContain("Fernanda Costa", busca);
            Assert.Contains("Parcela 1/2 de R$ 100,00", detalhes);
            Assert.Contains("R$ 50,00", detalhes);
            // The 20.00 payment, recorded second, is listed as the 1st and the 30.00 payment as
            // the 2nd. The header still shows the instalment's original 100.00.
            Assert.Contains("- 1º pagamento | Boleto | " + Dia(Hoje) + " | R$ 20,00", detalhes);
            Assert.Contains("- 2º pagamento | Boleto | " + Dia(Hoje) + " | R$ 30,00", detalhes);
            Assert.Contains("Detalhes da venda", daVenda);
            Assert.Contains("- 2x - " + Dia(Hoje.AddMonths(2)), daVenda);
            Assert.DoesNotContain("Fernanda Costa", depois);
            Assert.Contains("Gabriela Nunes", depois);
            using var banco = aparelho.Banco();
            var reaberta = banco.Find<VendaRecebível>(venda.Parcelas[0].Id);
            // Deleting the payment reactivates the receivable at its full 100 and inactivates
            // every received row of that sale.
            Assert.Equal((true, 100m), (reaberta.Ativo, reaberta.ValorRecebível));
            Assert.All(banco.Table<VendaRecebido>().Where(r => r.IdVenda == venda.Id).ToList(), r => Assert.False(r.Ativo));
            ClientesTests.Até(aparelho, () => NoServidor(aparelho, "vendaRecebidos").Values.Count(r => !r.Valor("ativo", true)) == 2);
            Assert.True(NoServidor(aparelho, "vendaRecebiveis")[venda.Parcelas[0].Id.ToString()].Valor("ativo", false));
            Assert.Empty(aparelho.Tela.Errors);
        }

        // O resto exato de uma parcela dá baixa nela (e o recebível guarda o que faltava); cancelar um pagamento parcial
        // devolve o valor ao recebível.
        [Fact]
        public void Resto_exato_dá_baixa_e_pagamento_parcial_cancelado_volta_ao_recebível()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            var venda = VendaAPrazo("Fernanda Costa", "00011", FormaDePagamentoEnum.Boleto, (Hoje.AddMonths(1), 100m), (Hoje.AddMonths(2), 80m));
            // Paying 40, then 60, settles exactly the 100 owed and closes instalment 1 without
            // forcing; its receivable keeps 60, the amount that remained before the last payment.
            // Instalment 2 (80) gets only a partial 25.
            Receber(venda, 1, 40m);
            Receber(venda, 1, 60m);
            Receber(venda, 2, 25m);
            var recebíveis = Resolver<IRecebíveisRepositório>();
            Task.Run(async () =>
            {
                var segunda = await recebíveis.ObterRecebível(venda.Parcelas[1].Id);
                // Cancels the only received row of instalment 2 directly through the repository,
                // without any screen.
                await recebíveis.InativarRecebido(segunda, segunda.Recebidos.Single());
            }).Wait();

            using var banco = aparelho.Banco();
            var (primeira, segunda) = (banco.Find<VendaRecebível>(venda.Parcelas[0].Id), banco.Find<VendaRecebível>(venda.Parcelas[1].Id));
            // Instalment 2 is active again at its full 80. Its 25 row is inactive, while the 40
            // and 60 rows stay active.
            Assert.Equal((false, 60m, true, 80m), (primeira.Ativo, primeira.ValorRecebível, segunda.Ativo, segunda.ValorRecebível));
            var recebidos = banco.Table<VendaRecebido>().ToList().OrderBy(r => r.ValorRecebido).Select(r => (r.ValorRecebido, r.Ativo));
            Assert.Equal(new[] { (25m, false), (40m, true), (60m, true) }, recebidos);
        }
    }
}

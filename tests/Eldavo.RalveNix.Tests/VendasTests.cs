/*
 * Exercises sales: recording them through the cart screens, listing them by period, showing
 * details, exporting, receiving, editing and cancelling, simplified sales, the cart's price and
 * installment arithmetic, and payment link reuse. UI tests drive an Aparelho by tapping labels.
 * Other tests build Venda objects and store them through Registrar, which inserts each sale
 * through IVendasRepositório and then runs the sale sync jobs and waits for them, so the server
 * copies exist before the screens are used. Results are read from a database connection and from
 * the server's per-consultant tables through NoServidor. Two tests use CarrinhoViewModel alone,
 * with no device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using EldavoApi;
using Prism.DryIoc;
using Prism.Ioc;
using Quartz;
using Quartz.Impl.Matchers;
using Xunit;

namespace Eldavo.RalveNix.Tests
{
    // Registro de venda, lista e gestão das vendas, vendas simplificadas, e as regras em que se apoiam.
    public class VendasTests
    {
        /// <summary>
        /// Fixed client id reused as IdCliente by the sales built in code below.
        /// </summary>
        static readonly Guid Fernanda = Guid.Parse("3b0c5e1a-7d2f-4c8e-9a61-2f4d8b7c1e90");

        internal static T Resolver<T>() => PrismContainerExtension.Current.Resolve<T>();

        // Como o pagamento faz depois de gravar a venda: dispara a sincronização das vendas, e espera os seus jobs terminarem
        // (o envio grava por cima o que o servidor devolve, e o que o teste fizer depois pela tela não deve cruzar com ele).
        internal static void SincronizarVendas() => Task.Run(async () =>
        {
            var scheduler = Resolver<IScheduler>();
            // Fires the sale synchronizers, then lists the jobs of the sale sync group so their
            // completion can be watched.
            await scheduler.TriggerSincronizadoresVenda();
            var jobs = await scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals("SincronizadoresGrupo.Venda"));
            // Polls every 50 ms for up to 30 seconds and returns as soon as no job of the group is
            // running and none has a trigger left; once the deadline passes it returns silently,
            // leaving any failure to the test's own assertions.
            for (var fim = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < fim; await Task.Delay(50))
                if (!(await scheduler.GetCurrentlyExecutingJobs()).Any(j => jobs.Contains(j.JobDetail.Key))
                    && (await Task.WhenAll(jobs.Select(j => scheduler.GetTriggersOfJob(j)))).All(t => t.Count == 0))
                    return;
        }).Wait();

        /// <summary>
        /// Gives the server rows of one resource for the logged-in consultant, keyed by id in text
        /// form, which is why the tests look them up with Id.ToString().
        /// </summary>
        internal static Dictionary<string, JsonObject> NoServidor(Aparelho aparelho, string recurso) =>
            aparelho.DadosDoServidor.Linhas((string)aparelho.DadosDoServidor.Consultora["sub"], recurso);

        /// <summary>
        /// Reaches a sales screen through the side menu: menu, then Vendas, then the named entry.
        /// </summary>
        static void AbrirVendas(Aparelho aparelho, string tela)
        {
            aparelho.Tocar("menu");
            aparelho.Tocar("Vendas");
            aparelho.Tocar(tela);
        }

        /// <summary>
        /// Opens the product search, types the code and taps the result whose label reads Cód.
        /// followed by that code.
        /// </summary>
        static void AdicionarProduto(Aparelho aparelho, string código)
        {
            aparelho.Tocar("Quais produtos você está vendendo? | Procure por código ou nome");
            aparelho.Tela.Type("Procure por nome ou código", código);
            aparelho.Tocar("Cód. " + código);
        }

        // Uma opção do popup de forma de pagamento ou de parcelas, confirmada.
        static void Escolher(Aparelho aparelho, string lista, string opção)
        {
            aparelho.Tocar(lista);
            aparelho.Tocar(opção);
            aparelho.Tocar("OK");
        }

        /// <summary>
        /// Taps the field labelled campo, then types the date as dd/MM/yyyy into input 1 of what
        /// opens.
        /// </summary>
        internal static void Data(Aparelho aparelho, string campo, DateTime data)
        {
            aparelho.Tocar(campo);
            aparelho.Tela.Type(1, data.ToString("dd/MM/yyyy"));
        }

        /// <summary>
        /// Adds the products, inserts the sale on a pool thread and waits for the sale sync, so the
        /// sale exists locally and has been sent before the caller continues; returns the same
        /// instance.
        /// </summary>
        static Venda Registrar(Venda venda, params VendaProduto[] produtos)
        {
            venda.AdicionarProdutos(produtos);
            Task.Run(() => Resolver<IVendasRepositório>().InserirVenda(venda)).Wait();
            SincronizarVendas();
            return venda;
        }

        /// <summary>
        /// Installment number n falls due n months after today's UTC date, always with Link de
        /// Pagamento Crédito as its form.
        /// </summary>
        static VendaParcela Parcela(int número, decimal valor) =>
            new VendaParcela { NúmeroParcela = número, ValorParcela = valor, DataRecebimento = DateTimeOffset.UtcNow.Date.AddMonths(número), FormaDePagamento = FormaDePagamentoEnum.LinkDePagamentoCrédito };

        [Fact]
        public void Venda_a_prazo_com_parcelas_editadas_e_venda_com_link_de_pagamento_chegam_ao_servidor()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            AbrirVendas(aparelho, "Registro de Vendas");
            AdicionarProduto(aparelho, "101002");
            AdicionarProduto(aparelho, "103001");
            // The quantity step brings the cart to R$ 299,70, which is stored later as two units
            // of 101002 and one of 103001.
            var carrinho = aparelho.Tocar("Aumentar produto do carrinho");
            aparelho.Tocar("Próximo");
            // Field 4 takes the percentage discount and field 8 the addition: 299.70 less 10% is
            // 269.73, and adding 5.50 gives 275.23.
            aparelho.Tela.Type(4, "10");
            aparelho.Tela.Type(8, "5.5");
            var preçoFinal = aparelho.Tela.Render();
            aparelho.Tocar("Continuar");
            Escolher(aparelho, "Selecione um", "Cartão de Crédito");
            // 275.23 split three ways is 91.743…, shown as 3x of R$ 91,74; the leftover cent goes
            // to the first installment, so the row tapped below reads R$ 91,75.
            Escolher(aparelho, "Selecione um", "3x de R$ 91,74 (" + DateTime.UtcNow.AddMonths(3).ToString("dd/MM/yyyy") + ")");
            // Captured before a client is chosen, while Finalizar venda is still disabled.
            var semCliente = aparelho.Tela.Render();
            aparelho.Tocar("Selecione a pessoa");
            aparelho.Tela.Type("Procure por nome da pessoa", "fer");
            aparelho.Tocar("Fernanda Costa");
            aparelho.Tocar("Personalizar parcelamento");
            // The first installment becomes 100,00, and the other two share the remaining 175.23
            // as 87.62 and 87.61.
            aparelho.Tocar("R$ 91,75");
            aparelho.Tela.Type(6, "100,00");
            // Moves the second installment's date, found by its label, five days later.
            Data(aparelho, DateTime.UtcNow.Date.AddMonths(2).ToString("dd/MM/yyyy"), DateTime.UtcNow.Date.AddMonths(2).AddDays(5));
            var parcelas = aparelho.Tela.Render();
            // Back closes the installment customization before the sale is finished.
            aparelho.Tela.Back();
            aparelho.Tocar("Finalizar venda");
            aparelho.Tocar("Finalizar");
            var primeira = aparelho.Esperar("Cód: 00011");
            AbrirVendas(aparelho, "Registro de Vendas");
            AdicionarProduto(aparelho, "101005");
            aparelho.Tocar("Próximo");
            aparelho.Tocar("Continuar");
            aparelho.Tocar("Selecione a pessoa");
            // A new client is created from the client picker and used for this sale.
            aparelho.Tocar("Adicionar cliente");
            aparelho.Tela.Type(4, "Gabriela Nunes");
            aparelho.Tocar("Salvar");
            Escolher(aparelho, "Selecione um", "Link de Pagamento Crédito");
            // 129.90 over two installments is exactly 64.95 each.
            Escolher(aparelho, "Selecione um", "2x de R$ 64,95 (" + DateTime.UtcNow.AddMonths(2).ToString("dd/MM/yyyy") + ")");
            aparelho.Tocar("Finalizar venda");
            aparelho.Tocar("Finalizar");
            var segunda = aparelho.Esperar("Cód: 00012");
            // Captures what the share action prints, which must contain the URL of the payment
            // link the server created.
            var link = aparelho.Impresso("Compartilhar");

            Assert.Contains("R$ 299,70", carrinho);
            Assert.Contains("R$ 275,23", preçoFinal);
            Assert.Contains("[Finalizar venda] (desativado)", semCliente);
            Assert.Contains("[R$ 100,00]", parcelas);
            Assert.Equal(2, Regex.Matches(parcelas, @"\[R\$ 87,6[12]\]").Count);
            Assert.Contains("- Fernanda Costa | Cód: 00011 | Qtde: 3 | R$ 275,23", primeira);
            Assert.Contains("- Gabriela Nunes | Cód: 00012 | Qtde: 1 | R$ 129,90", segunda);
            Assert.Contains("Link de pagamento gerado", segunda);
            using var banco = aparelho.Banco();
            var venda = banco.Table<Venda>().Single(v => v.IdVenda == "00011");
            Assert.Equal((275.23m, 10m, 5.5m, CondiçãoDePagamentoEnum.APrazo), (venda.ValorTotal, venda.PercentualDesconto, venda.ValorAcréscimo, venda.CondiçãoDePagamento));
            Assert.Equal(new[] { (101002, 2), (103001, 1) }, banco.Table<VendaProduto>().Where(p => p.IdVenda == venda.Id).OrderBy(p => p.CódigoProduto).Select(p => (p.CódigoProduto, p.Quantidade)));
            var parcelasNoBanco = banco.Table<VendaParcela>().Where(p => p.IdVenda == venda.Id).OrderBy(p => p.NúmeroParcela).ToList();
            Assert.Equal(new[] { 100m, 87.62m, 87.61m }, parcelasNoBanco.Select(p => p.ValorParcela));
            Assert.Equal(DateTime.UtcNow.Date.AddMonths(2).AddDays(5), parcelasNoBanco[1].DataRecebimento.Date);
            // Each installment's receivable is found by the installment's own Id, points back to
            // it through IdParcela and carries the same value.
            Assert.Equal(parcelasNoBanco.Select(p => (p.Id, p.ValorParcela)), parcelasNoBanco.Select(p => banco.Find<VendaRecebível>(p.Id)).Select(r => (r.IdParcela, r.ValorRecebível)));
            var comLink = banco.Table<Venda>().Single(v => v.IdVenda == "00012");
            // Single holds because only the link sale creates a payment link; the credit card sale
            // creates none.
            var linkNoServidor = aparelho.DadosDoServidor.LinksMuxi.Single();
            Assert.Equal((comLink.Id.ToString(), 129.9m, 2), (linkNoServidor.Valor<string>("linkName"), linkNoServidor.Valor<decimal>("totalAmount"), linkNoServidor.Valor<int>("installments")));
            Assert.Contains(linkNoServidor.Valor<string>("linkUrl"), link);
            // Five receivables in all, three from the first sale and two from the second; the wait
            // lets the upload finish before the counts are read.
            ClientesTests.Até(aparelho, () => NoServidor(aparelho, "vendaRecebiveis").Count == 5);
            Assert.Equal(new[] { "00011", "00012" }, NoServidor(aparelho, "vendas").Values.Select(v => v.Valor<string>("idVenda")).OrderBy(x => x));
            // Three product rows: two for the first sale and one for the second.
            Assert.Equal(3, NoServidor(aparelho, "vendaProdutos").Count);
            Assert.Equal(5, NoServidor(aparelho, "vendaParcelas").Count);
            Assert.Empty(aparelho.Tela.Errors);
        }

        [Fact]
        public void Venda_listada_no_período_detalhada_exportada_recebida_editada_e_cancelada()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            var venda = new Venda
            {
                IdCliente = Fernanda, NomeCliente = "Fernanda Costa", IdVenda = "00011", TipoVenda = TipoVendaEnum.VendaCompleta, QuantidadeProdutos = 1, ValorTotal = 129.9m,
                CondiçãoDePagamento = CondiçãoDePagamentoEnum.APrazo, FormaDePagamento = FormaDePagamentoEnum.LinkDePagamentoCrédito,
            };
            // 100 plus 29.90 makes up the 129.90 total.
            venda.AtualizarParcelas(new[] { Parcela(1, 100m), Parcela(2, 29.9m) });
            Registrar(venda, new VendaProduto { CódigoProduto = 101005, CódigoCor = 4, Catálogo = true, TítuloProduto = "Anel Masculino Quadrado", Quantidade = 1, ValorProduto = 129.9m });
            AbrirVendas(aparelho, "Lista de Vendas");
            // An end date of yesterday drops today's sale from the list, and setting today brings
            // it back.
            Data(aparelho, "até", DateTime.UtcNow.Date.AddDays(-1));
            var antes = aparelho.Tela.Render();
            Data(aparelho, "até", DateTime.UtcNow.Date);
            aparelho.Tocar("Cód: 00011");
            var detalhes = aparelho.Tela.Render();
            // The export writes a PNG named after the sale id under the device's Compartilhamento
            // folder and shares its path.
            var imagem = aparelho.Impresso("Exportar imagem");
            var link = aparelho.Impresso("Compartilhar link de pagamento");
            // Tapping the first installment row, due one month ahead, opens its receipt screen.
            var recebimento = aparelho.Tocar("1x - " + DateTime.UtcNow.Date.AddMonths(1).ToString("dd/MM/yyyy"));
            aparelho.Tela.Type("Valor recebido", "100.00");
            aparelho.Tocar("Salvar");
            // Reopening the same row now shows the recorded payment.
            var pagamento = aparelho.Tocar("1x - " + DateTime.UtcNow.Date.AddMonths(1).ToString("dd/MM/yyyy"));
            aparelho.Tela.Back();
            aparelho.Tocar("Editar venda");
            // Field 7 of the edit screen takes a discount in reais: 129.90 less 9.90 gives the
            // 120,00 checked below.
            aparelho.Tela.Type(7, "9.90");
            aparelho.Tocar("Continuar");
            aparelho.Tocar("Finalizar venda");
            var editada = aparelho.Tocar("Alterar");
            // Waits until the edited total reaches the server, so the value read next is the
            // edited one.
            ClientesTests.Até(aparelho, () => NoServidor(aparelho, "vendas").TryGetValue(venda.Id.ToString(), out var v) && v.Valor<decimal>("valorTotal") == 120m);
            var editadaNoServidor = NoServidor(aparelho, "vendas")[venda.Id.ToString()].Valor<decimal>("valorTotal");
            aparelho.Tocar("Cód: 00011");
            aparelho.Tocar("Cancelar venda");
            var cancelada = aparelho.Tocar("Confirmar");

            Assert.DoesNotContain("00011", antes);
            Assert.Contains("- Anel Masculino Quadrado | Cód. 101005 | 1x | R$ 129,90", detalhes);
            Assert.Contains("- 2x - " + DateTime.UtcNow.Date.AddMonths(2).ToString("dd/MM/yyyy"), detalhes);
            var arquivo = Regex.Match(imagem, @"\[compartilhar\] (\S+\.png)").Groups[1].Value;
            Assert.Equal(Path.Combine(aparelho.Pasta, "Compartilhamento", $"venda_{venda.Id}.png"), arquivo);
            Assert.True(new FileInfo(arquivo).Length > 0);
            Assert.Contains(aparelho.DadosDoServidor.LinksMuxi.Single().Valor<string>("linkUrl"), link);
            Assert.Contains("Parcela 1/2 de R$ 100,00", recebimento);
            Assert.Contains("1º pagamento | Link de Pagamento Crédito", pagamento);
            Assert.Contains("- Fernanda Costa | Cód: 00011 | Qtde: 1 | R$ 120,00", editada);
            Assert.Contains("R$ 120,00 | " + DateTime.UtcNow.ToString("dd/MM/yyyy") + " | Cancelada", cancelada);
            // The cancellation reaches the server as ativo false; after that, every receivable
            // there is inactive, while the 100,00 received stays recorded.
            ClientesTests.Até(aparelho, () => NoServidor(aparelho, "vendas").TryGetValue(venda.Id.ToString(), out var v) && !v.Valor("ativo", true));
            Assert.Equal(120m, editadaNoServidor);
            Assert.All(NoServidor(aparelho, "vendaRecebiveis").Values, r => Assert.False(r.Valor("ativo", true)));
            Assert.Equal(100m, NoServidor(aparelho, "vendaRecebidos").Values.Single().Valor<decimal>("valorRecebido"));
            Assert.Empty(aparelho.Tela.Errors);
        }

        // Como a maleta registra uma venda simplificada (MinhaMaletaVendaPageViewModel.CriarVendaSimplificada).
        [Fact]
        public void Vendas_simplificadas_listam_só_as_da_maleta_com_detalhes()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            // A complete sale, which the simplified list must leave out.
            Registrar(new Venda { IdCliente = Fernanda, NomeCliente = "Fernanda Costa", IdVenda = "00011", TipoVenda = TipoVendaEnum.VendaCompleta, ValorTotal = 129.9m, CondiçãoDePagamento = CondiçãoDePagamentoEnum.ÀVista, FormaDePagamento = FormaDePagamentoEnum.Dinheiro },
                new VendaProduto { CódigoProduto = 101005, TítuloProduto = "Anel Masculino Quadrado", Quantidade = 1, ValorProduto = 129.9m });
            // Two units at 89.90 make the 179,80 total, while QuantidadeProdutos 1 is what the
            // list shows as Qtde.
            Registrar(new Venda { NomeCliente = "Venda Simplificada", IdVenda = "00012", TipoVenda = TipoVendaEnum.VendaSimplificada, ValorTotal = 179.8m, QuantidadeProdutos = 1 },
                new VendaProduto { CódigoProduto = 101001, Tamanho = 16, CódigoCor = 1, TítuloProduto = "Anel Solitário Zircônia", Quantidade = 2, ValorProduto = 89.9m });
            AbrirVendas(aparelho, "Vendas Simplificadas");
            var lista = aparelho.Esperar("Cód: 00012");
            // With yesterday as the end date, the list is empty and the totals line is hidden.
            Data(aparelho, "até", DateTime.UtcNow.Date.AddDays(-1));
            var semVendas = aparelho.Tela.Render();
            Data(aparelho, "até", DateTime.UtcNow.Date);
            var detalhes = aparelho.Tocar("Cód: 00012");
            // The first edit picks Dinheiro as payment; the second edit, below, passes through
            // without choosing anything.
            aparelho.Tocar("Editar venda");
            aparelho.Tocar("Continuar");
            Escolher(aparelho, "Selecione um", "Dinheiro");
            aparelho.Tocar("Finalizar venda");
            aparelho.Tocar("Alterar");
            AbrirVendas(aparelho, "Vendas Simplificadas");
            var editada = aparelho.Esperar("Cód: 00012");
            aparelho.Tocar("Cód: 00012");
            aparelho.Tocar("Editar venda");
            aparelho.Tocar("Continuar");
            aparelho.Tocar("Finalizar venda");
            aparelho.Tocar("Alterar");
            // Uma venda simplificada já a prazo e com desconto em reais volta à edição com o seu desconto e as suas parcelas.
            var aPrazo = new Venda { NomeCliente = "Venda Simplificada", IdVenda = "00013", TipoVenda = TipoVendaEnum.VendaSimplificada, ValorDesconto = 9.9m, ValorTotal = 80m, QuantidadeProdutos = 1, CondiçãoDePagamento = CondiçãoDePagamentoEnum.APrazo, FormaDePagamento = FormaDePagamentoEnum.CartãoCrédito };
            aPrazo.AtualizarParcelas(new[] { Parcela(1, 40m), Parcela(2, 40m) });
            // 89.90 less the 9.90 discount in reais gives 80, split into two installments of 40.
            Registrar(aPrazo, new VendaProduto { CódigoProduto = 101001, Tamanho = 14, CódigoCor = 1, TítuloProduto = "Anel Solitário Zircônia", Quantidade = 1, ValorProduto = 89.9m });
            AbrirVendas(aparelho, "Vendas Simplificadas");
            aparelho.Esperar("Cód: 00013");
            aparelho.Tocar("Cód: 00013");
            // Opening the edit shows the final price of 80 with the discount applied, and the
            // payment step that follows lists the stored installments.
            var preçoFinal = aparelho.Tocar("Editar venda");
            var pagamento = aparelho.Tocar("Continuar");

            Assert.Contains("- Cód: 00012 | Qtde: 1 | R$ 179,80", lista);
            Assert.DoesNotContain("00011", lista);
            Assert.Contains("Venda Simplificada", detalhes);
            Assert.Contains("- Anel Solitário Zircônia | Cód. 101001 | 2x | R$ 89,90", detalhes);
            Assert.Contains("Total R$ 179,80", detalhes);
            Assert.Contains("R$ 80,00", preçoFinal);
            Assert.Contains("[2x de R$ 40,00", pagamento);
            Assert.Contains("Nenhuma venda encontrada", semVendas);
            Assert.DoesNotContain("Total vendas", semVendas);
            Assert.Contains("- Cód: 00012", editada);
            using var banco = aparelho.Banco();
            var simplificada = banco.Table<Venda>().Single(v => v.IdVenda == "00012");
            Assert.Equal(TipoVendaEnum.VendaSimplificada, simplificada.TipoVenda);
            Assert.Equal(179.8m, banco.Table<VendaRecebido>().Where(r => r.IdVenda == simplificada.Id).ToList().Single().ValorRecebido); // editada duas vezes, recebida uma
            Assert.Empty(aparelho.Tela.Errors);
        }

        // O resto da divisão vai à primeira parcela; editada uma, as seguintes dividem o que falta e a primeira delas leva o resto.
        [Fact]
        public void Parcelas_dividem_o_total_final_e_o_resto_fica_na_primeira()
        {
            var carrinho = new CarrinhoViewModel { FormaDePagamentoSelecionada = new OpçãoSeleçãoÚnica<FormaDePagamentoEnum>(FormaDePagamentoEnum.Boleto, "Boleto") };
            carrinho.Produtos.Add(new VendaProdutoViewModel { Preço = 100m, Quantidade = 1 });
            // 100 split three ways is 33.333…, so each installment gets 33.33 and the leftover
            // cent makes the first 33.34.
            carrinho.CalcularParcelas(3);
            var divididas = carrinho.Parcelas.Select(p => p.Valor).ToList();
            // With the first installment set to 50, the other two split the remaining 50 as 25
            // each.
            carrinho.Parcelas[0].Valor = 50m;
            carrinho.RecalcularParcelas(2);
            var recalculadas = carrinho.Parcelas.Select(p => p.Valor).ToList();
            // With the third set to 40 and the installments recalculated, the first two share the
            // remaining 60 as 30 each, and the earlier 50 is not kept.
            carrinho.Parcelas[2].Valor = 40m;
            carrinho.RecalcularParcelas(4);

            Assert.Equal(new[] { 33.34m, 33.33m, 33.33m }, divididas);
            Assert.Equal(new[] { 50m, 25m, 25m }, recalculadas);
            Assert.Equal(new[] { 30m, 30m, 40m }, carrinho.Parcelas.Select(p => p.Valor));
            // The due dates stay one, two and three months after today's UTC date.
            Assert.Equal(new[] { 1, 2, 3 }.Select(i => DateTime.UtcNow.Date.AddMonths(i)), carrinho.Parcelas.Select(p => p.DataRecebimento));
        }

        // O desconto em % vem antes do desconto em reais; o acréscimo soma no fim; o total fica com duas casas.
        [Fact]
        public void Preço_final_aplica_desconto_percentual_depois_em_reais_e_soma_o_acréscimo()
        {
            var carrinho = new CarrinhoViewModel();
            carrinho.Produtos.Add(new VendaProdutoViewModel { Preço = 74.9m, Quantidade = 2 });
            carrinho.Produtos.Add(new VendaProdutoViewModel { Preço = 149.9m, Quantidade = 1 });
            // Read before any modification, when the final value equals the original: 74.90 × 2 +
            // 149.90 = 299.70.
            var original = carrinho.ValorFinalVenda;
            // Here 10 acts as the percentage and 20.5 as the amount in reais: 299.70 less 10% is
            // 269.73, less 20.50 is 249.23, and plus 5.50 is 254.73.
            carrinho.AtualizarModificaçõesNoPreço(20.5m, 10m, 5.5m);

            // The original value is not changed by the modifications.
            Assert.Equal((299.7m, 299.7m), (carrinho.ValorOriginalVenda, original));
            Assert.Equal(254.73m, carrinho.ValorFinalVenda);
        }

        // À vista grava um recebido; a prazo, parcelas e recebíveis. Cancelar inativa a venda e os recebíveis em aberto
        // (para sincronizar) e guarda o que já foi recebido.
        [Fact]
        public void Venda_gravada_à_vista_ou_a_prazo_e_cancelada_depois_de_uma_parcela_recebida()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            var produto = new VendaProduto { CódigoProduto = 101005, TítuloProduto = "Anel Masculino Quadrado", Quantidade = 1, ValorProduto = 129.9m };
            // Cash sale: one received record for the whole 129.90 and no installments.
            var àVista = Registrar(new Venda { NomeCliente = "Fernanda Costa", IdVenda = "00011", ValorTotal = 129.9m, CondiçãoDePagamento = CondiçãoDePagamentoEnum.ÀVista, FormaDePagamento = FormaDePagamentoEnum.Dinheiro }, produto);
            var aPrazo = new Venda { NomeCliente = "Fernanda Costa", IdVenda = "00012", ValorTotal = 129.9m, CondiçãoDePagamento = CondiçãoDePagamentoEnum.APrazo, FormaDePagamento = FormaDePagamentoEnum.Boleto };
            // Boleto sale in two installments of 100 and 29.90.
            aPrazo.AtualizarParcelas(new[] { Parcela(1, 100m), Parcela(2, 29.9m) });
            Registrar(aPrazo, new VendaProduto { CódigoProduto = 101005, TítuloProduto = "Anel Masculino Quadrado", Quantidade = 1, ValorProduto = 129.9m });
            var recebíveis = Resolver<IRecebíveisRepositório>();
            Task.Run(async () =>
            {
                // The receivable is looked up by its installment's Id.
                var primeira = await recebíveis.ObterRecebível(aPrazo.Parcelas[0].Id);
                await recebíveis.RegistrarRecebido(primeira, new VendaRecebido { IdVenda = aPrazo.Id, IdParcela = primeira.IdParcela, ValorRecebido = 100m, FormaDePagamento = FormaDePagamentoEnum.Boleto, DataRecebido = DateTimeOffset.UtcNow }, false);
                // No sync runs after the cancellation, so the sale and its open receivable are
                // still expected to be pending.
                await Resolver<IVendasRepositório>().CancelarVenda(aPrazo.Id);
            }).Wait();

            using var banco = aparelho.Banco();
            Assert.Equal((129.9m, FormaDePagamentoEnum.Dinheiro), banco.Table<VendaRecebido>().Where(r => r.IdVenda == àVista.Id).ToList().Select(r => (r.ValorRecebido, r.FormaDePagamento)).Single());
            Assert.Empty(banco.Table<VendaParcela>().Where(p => p.IdVenda == àVista.Id).ToList());
            var cancelada = banco.Find<Venda>(aPrazo.Id);
            Assert.Equal((false, true, true), (cancelada.Ativo, cancelada.DataCancelamento.HasValue, cancelada.SincronizaçãoPendente));
            var segunda = banco.Find<VendaRecebível>(aPrazo.Parcelas[1].Id);
            Assert.Equal((false, true), (segunda.Ativo, segunda.SincronizaçãoPendente));
            // Among the sale's received records, the active one is still the 100 recorded before
            // cancelling.
            Assert.Equal(100m, banco.Table<VendaRecebido>().Where(r => r.IdVenda == aPrazo.Id).ToList().Single(r => r.Ativo).ValorRecebido);
        }

        // Um link pendente na Muxi para a venda é o que se compartilha de novo; pago, um novo é criado.
        [Fact]
        public void Link_de_pagamento_pendente_é_reaproveitado_e_pago_é_refeito()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            // The sale is not inserted in this test; the link service is called with the object
            // directly.
            var venda = new Venda { Id = Guid.NewGuid(), ValorTotal = 129.9m, FormaDePagamento = FormaDePagamentoEnum.LinkDePagamentoCrédito };
            venda.AtualizarParcelas(new[] { Parcela(1, 64.95m), Parcela(2, 64.95m) });
            var serviço = Resolver<ILinkDePagamentoService>();
            var primeiro = Task.Run(() => serviço.ObterLinkDePagamentoNoParceiroExterno(venda)).Result;
            // A second request while the first link is still pending returns the same link without
            // creating another.
            var denovo = Task.Run(() => serviço.ObterLinkDePagamentoNoParceiroExterno(venda)).Result;
            // Marks the server's only link as paid, so the next request creates a new one.
            aparelho.DadosDoServidor.LinksMuxi.Single()["paymentLinkStatus"] = "PAID";
            var depoisDePago = Task.Run(() => serviço.ObterLinkDePagamentoNoParceiroExterno(venda)).Result;

            Assert.Equal(primeiro.LinkDePagamento, denovo.LinkDePagamento);
            Assert.NotEqual(primeiro.LinkDePagamento, depoisDePago.LinkDePagamento);
            // Two links in total, both named after the sale id.
            Assert.Equal(2, aparelho.DadosDoServidor.LinksMuxi.Count);
            Assert.All(aparelho.DadosDoServidor.LinksMuxi, l => Assert.Equal(venda.Id.ToString(), l.Valor<string>("linkName")));
        }
    }
}

/*
 * End-to-end tests for the cart, the reservation sent to the distributor, the web-store checkout
 * and the message list, each run on a fresh Aparelho. NoCatálogo optionally edits the server's
 * data before login, so the first sync already sees the change, and then leaves the app on the
 * catalog. PôrNoCarrinho and TocarNaLinha drive the app only through the rendered text, finding
 * numbered rows and buttons by regex. Assertions compare that text, the console output and what
 * the server recorded in DadosDoServidor.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using EldavoApi;
using Xunit;

namespace Eldavo.RalveNix.Tests
{
    // Carrinho e pedido ao distribuidor, mensagens, e as regras em que se apoiam.
    public class CarrinhoEMensagensTests
    {
        // Toca no botão `botão` da linha que mostra `linha` (os botões da linha vêm logo abaixo dela, em ordem).
        static string TocarNaLinha(Aparelho aparelho, string linha, string botão)
        {
            // The screen is read again here because the caller may have changed it since its last
            // Tocar.
            var tela = aparelho.Tela.Render();
            // n is the item number of the first row whose text contains linha. If nothing matches,
            // Groups[1].Value is empty and int.Parse throws, so a missing row fails the test here.
            var n = int.Parse(Regex.Match(tela, $@"(?m)^(\d+)\. - [^\n]*{Regex.Escape(linha)}").Groups[1].Value);
            // Takes the first button labelled botão whose number is above n. For a row "7. - …
            // Tamanho 12 …" followed by "  8. [Aumentar produto do carrinho]", the tap goes to 8,
            // so a row's buttons must be listed after it.
            var m = int.Parse(Regex.Matches(tela, $@"(?m)^\s+(\d+)\. \[{botão}\]").Select(x => x.Groups[1].Value).First(x => int.Parse(x) > n));
            aparelho.Tela.Tap(m);
            aparelho.Tela.RunUntilIdle();
            return aparelho.Tela.Render();
        }

        // Do catálogo, abre o produto pelo código e põe no carrinho as quantidades por tamanho.
        static void PôrNoCarrinho(Aparelho aparelho, string código, params (string tamanho, int vezes)[] tamanhos)
        {
            aparelho.Tocar("Buscar produtos");
            aparelho.Tela.Type("Procure por código ou nome", código);
            aparelho.Tela.RunUntilIdle();
            // Results show only the first six digits of the code, so 10100101 is tapped as "Cód.
            // 101001".
            aparelho.Tocar("Cód. " + código.Substring(0, 6));
            foreach (var (tamanho, vezes) in tamanhos)
                for (int i = 0; i < vezes; i++)
                    TocarNaLinha(aparelho, "Tamanho " + tamanho + " ", "Aumentar produto do carrinho");
            aparelho.Tocar("Adicionar ao carrinho");
            // Two Backs leave the product details and then the search, returning to the catalog
            // for the next call.
            aparelho.Tela.Back();
            aparelho.Tela.Back();
        }

        /// <summary>
        /// prepararDados runs before Entrar, so its edits reach the app in the first sync.
        /// </summary>
        static Aparelho NoCatálogo(Action<Dados> prepararDados = null)
        {
            var aparelho = new Aparelho();
            prepararDados?.Invoke(aparelho.DadosDoServidor);
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            aparelho.Tocar("menu");
            aparelho.Tocar("Catálogo");
            return aparelho;
        }

        [Fact]
        public void Carrinho_com_dois_produtos_vira_reserva_no_distribuidor()
        {
            using var aparelho = NoCatálogo();
            // Four pieces in three references: 2 of size 12, 1 of size 14 and 1 of 10200202 size
            // 0. The total of 304,60 is 3 × 89,90 plus 34,90 for the last item.
            PôrNoCarrinho(aparelho, "10100101", ("12", 2), ("14", 1));
            PôrNoCarrinho(aparelho, "10200202", ("0", 1));
            var carrinho = aparelho.Tocar("Carrinho compras");
            // Full codes put the size between the six-digit code and the last two digits: 10100101
            // size 12 becomes 1010011201.
            TocarNaLinha(aparelho, "1010011201", "Aumentar produto do carrinho");
            // The assertion below expects size 14 still at 1, so decreasing on the cart screen
            // stops at one unit. After the removal: 3 + 1 = 4 pieces, 4 × 89,90 = 359,60.
            TocarNaLinha(aparelho, "1010011401", "Diminuir produto do carrinho");
            var alterado = TocarNaLinha(aparelho, "1020020002", "Remover produto do carrinho");
            aparelho.Tocar("Reservar pedido");
            aparelho.Tocar("Sim");
            // The first text field is the note, which reaches the server as Observacao.
            aparelho.Tela.Type(1, "Entregar na loja do Centro");
            var enviado = aparelho.Tocar("OK");
            // Confirming the reservation empties the cart, so the cart button no longer appears in
            // the catalog.
            var catálogo = aparelho.Tocar("Ok");

            Assert.Contains("Referências: 3 - Peças: 4", carrinho);
            Assert.Contains("R$ 304,60", carrinho);
            Assert.Contains("- 1010011201 | Disponível | Tamanho 12 | R$ 89,90 | 3", alterado);
            Assert.Contains("- 1010011401 | Disponível | Tamanho 14 | R$ 89,90 | 1", alterado);
            Assert.DoesNotContain("1020020002", alterado);
            Assert.Contains("Referências: 2 - Peças: 4", alterado);
            Assert.Contains("R$ 359,60", alterado);
            Assert.Contains("mariana.alves@exemplo.com.br", enviado);
            Assert.StartsWith("== Produtos e preços ==", catálogo);
            Assert.DoesNotContain("[Carrinho compras]", catálogo);
            // Exactly one reservation must reach the server, holding only the two remaining lines
            // at the suggested price.
            var reserva = Assert.Single(aparelho.DadosDoServidor.Reservas);
            Assert.Equal("Entregar na loja do Centro", (string)reserva["Observacao"]);
            Assert.Equal(new[] { (1010011201L, 3, 89.9m), (1010011401L, 1, 89.9m) },
                reserva["Itens"].AsArray().Select(i => ((long)i["CodigoProdutoCompleto"], (int)i["Quantidade"], (decimal)i["PrecoSugerido"])));
            Assert.Empty(aparelho.Tela.Errors);
        }

        // Sem reserva permitida, o carrinho vai para o checkout da loja virtual com os itens (subproduto-quantidade).
        [Fact]
        public void Sem_reserva_permitida_o_carrinho_vai_para_o_checkout_da_loja()
        {
            // The flag is turned off before login, so the app never offers "Reservar pedido".
            using var aparelho = NoCatálogo(dados => dados.Raiz["distribuidor"]["pedidoReservaPermitido"] = false);
            PôrNoCarrinho(aparelho, "10100101", ("16", 2));
            var carrinho = aparelho.Tocar("Carrinho compras");
            var impresso = aparelho.Impresso("Finalizar compra");

            Assert.DoesNotContain("Reservar pedido", carrinho);
            // The cc parameter is the subproduct code and the quantity joined by a hyphen:
            // 1010011601-2 for two units of size 16.
            Assert.Contains("[navegador] http://loja.example/Sistema/401?cc=1010011601-2&utm_campaign=ralvenix-eldavo&utm_medium=app&cl=1", impresso);
        }

        // Diminuir até zero nos detalhes e confirmar tira o tamanho do carrinho; o limite é o estoque do tamanho.
        [Fact]
        public void Quantidade_do_carrinho_vai_ate_o_estoque_e_zero_tira_o_tamanho()
        {
            using var aparelho = NoCatálogo();
            // Five taps on size 12. The assertions expect the cart to hold exactly the server's
            // stock, so this passes while that stock is at most 5.
            PôrNoCarrinho(aparelho, "10100101", ("12", 5), ("14", 1));
            aparelho.Tocar("Buscar produtos");
            aparelho.Tela.Type("Procure por código ou nome", "10100101");
            aparelho.Tela.RunUntilIdle();
            aparelho.Tocar("Cód. 101001");
            // Reopened details show, at the end of each size row, the quantity already in the
            // cart.
            var detalhes = aparelho.Tela.Render();
            // Unlike the cart screen, decreasing here goes from 1 to 0, and confirming removes
            // size 14.
            TocarNaLinha(aparelho, "Tamanho 14 ", "Diminuir produto do carrinho");
            aparelho.Tocar("Adicionar ao carrinho");
            aparelho.Tela.Back();
            aparelho.Tela.Back();
            var carrinho = aparelho.Tocar("Carrinho compras");

            var estoque = (int)aparelho.DadosDoServidor.Produtos.First(p => (long)p["produtoId"] == 10100101)["subProdutos"].AsArray().First(s => (int)s["tamanho"] == 12)["estoque"];
            Assert.Contains($"- Tamanho 12 - Disponível | {estoque}", detalhes);
            Assert.Contains($"- 1010011201 | Disponível | Tamanho 12 | R$ 89,90 | {estoque}", carrinho);
            Assert.DoesNotContain("1010011401", carrinho);
        }

        [Fact]
        public void Mensagens_atuais_da_mais_nova_abrem_e_ficam_lidas()
        {
            using var aparelho = NoCatálogo();
            var lista = aparelho.Tocar("Mensagens");
            var mensagem = aparelho.Tocar("Semana das Pérolas");
            var link = aparelho.Impresso("Veja as peças");
            aparelho.Tela.Back();
            aparelho.Tocar("Novo prazo de pedidos");
            aparelho.Tela.Back();
            aparelho.Tocar("Bem-vinda à Coleção Primavera");
            aparelho.Tela.Back();
            var lidas = aparelho.Tela.Render();
            aparelho.Tela.Back();
            var catálogo = aparelho.Tela.Render();

            Assert.Equal(new[] { "Semana das Pérolas", "Novo prazo de pedidos", "Bem-vinda à Coleção Primavera" },
                Regex.Matches(lista, @"(?m)^\d+\. - (.+?) \| ").Select(m => m.Groups[1].Value));
            // All three seeded messages start unread.
            Assert.Equal(3, Regex.Matches(lista, "Viewed: False").Count);
            Assert.StartsWith("== Semana das Pérolas ==", mensagem);
            Assert.Contains("Peças de pérola com preço especial enquanto durar a promoção.", mensagem);
            Assert.Contains("[navegador] https://www.eldavo.example/semana-das-perolas", link);
            // After each message is opened once, all three show as read when the list is shown
            // again.
            Assert.Equal(3, Regex.Matches(lidas, "Viewed: True").Count);
            Assert.DoesNotContain("[Mensagens]", catálogo);
            Assert.Empty(aparelho.Tela.Errors);
        }

        // A lista vem em páginas de 10: a seguinte chega quando a última linha aparece.
        [Fact]
        public void Mensagens_em_paginas_de_10()
        {
            // Twelve clones of the first message, with ids 100 to 111, make 15 messages with the
            // original three.
            using var aparelho = NoCatálogo(dados =>
            {
                var mensagens = dados.Raiz["mensagens"].AsArray();
                for (int i = 0; i < 12; i++)
                {
                    var nova = mensagens[0].DeepClone();
                    nova["id"] = 100 + i;
                    nova["title"] = "Aviso " + i;
                    mensagens.Add(nova);
                }
            });
            var primeira = aparelho.Tocar("Mensagens");
            // Scrolling to the last row loads the second page, which brings in the remaining 5.
            aparelho.Tela.Scroll();
            var todas = aparelho.Tela.Render();

            // Counts item rows whether they carry "-" or "*".
            Assert.Equal(10, Regex.Matches(primeira, @"(?m)^\d+\. [-*] ").Count);
            Assert.Equal(15, Regex.Matches(todas, @"(?m)^\d+\. [-*] ").Count);
        }
    }
}

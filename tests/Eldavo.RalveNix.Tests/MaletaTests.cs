/*
 * Tests the maleta flows: importing distributor purchases into it, adjusting quantities, adding
 * items from search and catalog, simplified sales that take pieces out, catalogs built from it,
 * its totals, the purchase-date cutoff, sale code numbering and the upload of maleta movements.
 * Most tests seed the fake server before signing in, drive screens by tapping rendered labels or
 * line numbers, then compare local database rows with what the server received. A movement is read
 * back as full product code, previous quantity, new quantity, movement type and origin id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.ServicoEmSegundoPlano;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.ViewModels;
using EldavoApi;
using Microsoft.AspNetCore.Builder;
using Prism.DryIoc;
using Prism.Ioc;
using Xunit;

namespace Eldavo.RalveNix.Tests
{
    // Compras do distribuidor, minha maleta, e as regras em que se apoiam.
    public class MaletaTests
    {
        /// <summary>
        /// The "sub" value of the server's Consultora object keys the signed-in user's rows, so
        /// both seeding and reading the maleta go through it.
        /// </summary>
        static string Sub(Aparelho aparelho) => (string)aparelho.DadosDoServidor.Consultora["sub"];

        // A maleta que a consultora já tem no servidor (a primeira sincronização a traz): código completo, produto, quantidade.
        static Aparelho NaMaleta(params (string código, long produto, int quantidade)[] itens)
        {
            var aparelho = new Aparelho();
            // Seeds each item under its full code before Entrar, so the first sync after sign-in
            // brings it down; each row takes a fresh row version from the server.
            foreach (var (código, produto, quantidade) in itens)
                aparelho.DadosDoServidor.Linhas(Sub(aparelho), "minhaMaleta")[código] = new JsonObject
                {
                    ["codigoProdutoCompleto"] = código, ["idProduto"] = produto, ["quantidadeProduto"] = quantidade, ["ativo"] = true,
                    ["rowVersion"] = aparelho.DadosDoServidor.ProximaRowVersion(),
                };
            // The returned Aparelho is left on the maleta screen, and the caller disposes it.
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            aparelho.Tocar("menu");
            aparelho.Tocar("Minha maleta");
            return aparelho;
        }

        // Toca no que fica `abaixo` linhas depois da linha com o texto (os botões de quantidade de um item).
        static string TocarAbaixo(Aparelho aparelho, string texto, int abaixo)
        {
            var linha = Regex.Match(aparelho.Tela.Render(), $@"(?m)^\s*(\d+)\. .*{Regex.Escape(texto)}").Groups[1].Value;
            aparelho.Tela.Tap(int.Parse(linha) + abaixo);
            return aparelho.Tela.Render();
        }

        static List<MinhaMaletaProduto> MaletaNoBanco(Aparelho aparelho)
        {
            using var banco = aparelho.Banco();
            // Ordering by full code keeps the comparisons independent of insertion order.
            return banco.Table<MinhaMaletaProduto>().OrderBy(p => p.CodigoProdutoCompleto).ToList();
        }

        // Os movimentos que chegaram ao servidor: código, quantidade anterior e nova, tipo, origem.
        static List<(string, int, int, MinhaMaletaTipoMovimentoEnum, string)> Movimentos(Aparelho aparelho, int quantos)
        {
            var servidor = aparelho.DadosDoServidor;
            // Waits, reading under the server's lock, until at least quantos movements have
            // arrived, then copies them while holding the lock. Every movement is returned, so the
            // list can be longer than quantos.
            ClientesTests.Até(aparelho, () => { lock (servidor.Trava) return servidor.Movimentos.Count >= quantos; });
            lock (servidor.Trava)
                return servidor.Movimentos.Select(m => (m.Valor<string>("codigoProdutoCompleto"), m.Valor<int>("quantidadeAnterior"), m.Valor<int>("quantidadeNova"),
                    (MinhaMaletaTipoMovimentoEnum)m.Valor<int>("tipoMovimento"), m.Valor<string>("idOrigem"))).ToList();
        }

        static Dictionary<string, JsonObject> MaletaNoServidor(Aparelho aparelho) => aparelho.DadosDoServidor.Linhas(Sub(aparelho), "minhaMaleta");

        [Fact]
        public void Compra_do_periodo_levada_para_a_maleta_fica_marcada_como_incluida()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            aparelho.Tocar("menu");
            var semCompras = aparelho.Tocar("Compras");
            aparelho.Tela.Type("De", "01/08/2025");
            var compras = aparelho.Tela.Render();
            aparelho.Tocar("Nº 45872");
            TocarAbaixo(aparelho, "Selecionar Todos", 1);
            aparelho.Tocar("Adicionar à sua maleta");
            TocarAbaixo(aparelho, "1010011401", 1);
            var confirmação = TocarAbaixo(aparelho, "1030020002", 3);
            var alerta = aparelho.Tocar("Confirmar");
            var incluídos = aparelho.Tocar("Ok");
            aparelho.Tocar("menu");
            aparelho.Tocar("Minha maleta");
            var movimentos = Movimentos(aparelho, 2);
            aparelho.Tocar("menu");
            aparelho.Tocar("Compras");
            aparelho.Tela.Type("De", "01/08/2025");
            var segundaVisita = aparelho.Tocar("Nº 45872");

            Assert.Contains("Nenhuma compra encontrada", semCompras);
            Assert.Contains("- Nº 45872 | R$ 307,44 | 18/11/2025 | Peças: 8", compras);
            Assert.Contains("- Nº 42561 | R$ 174,65 | 21/08/2025 | Peças: 5", compras);
            Assert.Contains("Referências: 18", compras);
            Assert.Contains("Total compras: 3", compras);
            Assert.Matches(@"1010011401 \| [^|]+ \| Qtde: \| 1 \|", confirmação);
            Assert.DoesNotContain("1030020002", confirmação);
            Assert.Contains("Adicionado a maleta com sucesso", alerta);
            // Both imported items carry the included mark right after Ok and again on a later
            // visit. The line for 1030020002, dropped before confirming, has no mark.
            Assert.Equal(2, Regex.Matches(incluídos, "Item já incluído na maleta").Count);
            Assert.Equal(2, Regex.Matches(segundaVisita, "Item já incluído na maleta").Count);
            Assert.DoesNotContain("incluído", Regex.Match(segundaVisita, "(?m)^.*1030020002.*$").Value);
            Assert.Equal(new[] { ("1010011401", 1), ("1020020002", 4) }, MaletaNoBanco(aparelho).Select(p => (p.CodigoProdutoCompleto, p.QuantidadeProduto)));
            // Purchase movements use type compra and take the purchase's id as their origin.
            Assert.Equal(new[] { ("1010011401", 2, 2, MinhaMaletaTipoMovimentoEnum.compra, "7701-PV-20931"), ("1020020002", 4, 4, MinhaMaletaTipoMovimentoEnum.compra, "7701-PV-20931") }, movimentos);
            Assert.Empty(aparelho.Tela.Errors);
        }

        [Fact]
        public void Quantidade_ajustada_na_maleta_chega_ao_servidor_e_a_zero_sai_da_maleta()
        {
            using var aparelho = NaMaleta(("1010011401", 10100101, 2), ("1020020002", 10200202, 4));
            var maleta = aparelho.Tela.Render();
            // One line below the item is a control that lowers 2 to 1. The confirmation shows both
            // quantities with values 179.80 (2 × 89.90) and 89.90.
            TocarAbaixo(aparelho, "1010011401", 1);
            var confirmar = aparelho.Tocar("Salvar alterações");
            var umAnel = aparelho.Tocar("Confirmar");
            TocarAbaixo(aparelho, "1010011401", 1);
            aparelho.Tocar("Salvar alterações");
            var semAnel = aparelho.Tocar("Confirmar");
            var movimentos = Movimentos(aparelho, 2);
            ClientesTests.Até(aparelho, () => !MaletaNoServidor(aparelho)["1010011401"].Valor("ativo", true));

            Assert.Contains("- Anel Solitário Zircônia Dourado | 1010011401 | R$ 89,90 | Qtde: | 2 |", maleta);
            Assert.Contains("Tamanho: 14", maleta);
            Assert.Contains("Referências: 2", maleta);
            Assert.Contains("Peças: 6", maleta);
            Assert.Contains("Quantidade | 2 | 1 | Valor Total | R$ 179,80 | R$ 89,90", confirmar);
            Assert.Contains("1010011401 | R$ 89,90 | Qtde: | 1 |", umAnel);
            Assert.Contains("Peças: 5", umAnel);
            Assert.DoesNotContain("1010011401", semAnel);
            Assert.Contains("Referências: 1", semAnel);
            // At zero the local row stays, inactive with quantity 0, and the server row turns
            // inactive too. Each step becomes an AlterarEstoque movement without an origin.
            Assert.Equal(new[] { ("1010011401", 0, false), ("1020020002", 4, true) }, MaletaNoBanco(aparelho).Select(p => (p.CodigoProdutoCompleto, p.QuantidadeProduto, p.Ativo)));
            Assert.Equal(0, MaletaNoServidor(aparelho)["1010011401"].Valor<int>("quantidadeProduto"));
            Assert.Equal(new[] { ("1010011401", 2, 1, MinhaMaletaTipoMovimentoEnum.AlterarEstoque, (string)null), ("1010011401", 1, 0, MinhaMaletaTipoMovimentoEnum.AlterarEstoque, null) }, movimentos);
            Assert.Empty(aparelho.Tela.Errors);
        }

        [Fact]
        public void Produtos_entram_na_maleta_pela_busca_por_codigo_e_pelos_detalhes_do_produto()
        {
            using var aparelho = NaMaleta();
            var vazia = aparelho.Tocar("Quais produtos você está vendendo?");
            aparelho.Tela.Type("Procure por nome ou código", "1010011401");
            // The search result lists every size, each starting at 0. Three taps two lines below
            // size 14 and one tap one line below leave 2, priced 2 × 89.90 = 179.80.
            var tamanhos = aparelho.Tocar("Cód. 101001");
            foreach (var vez in Enumerable.Range(0, 3))
                TocarAbaixo(aparelho, "Tamanho 14", 2);
            var umAnel = TocarAbaixo(aparelho, "Tamanho 14", 1); // três para cima, um para baixo
            aparelho.Tocar("Adicionar à maleta");
            aparelho.Tocar("menu");
            aparelho.Tocar("Catálogo");
            // From the catalog, product 102003 in size 0 is added once. It is stored as full code
            // 1020030001 with product id 10200301.
            aparelho.Tocar("Cód. 102003");
            aparelho.Tocar("Adicionar à minha maleta");
            TocarAbaixo(aparelho, "Tamanho 0", 2);
            aparelho.Tocar("Adicionar à maleta");
            aparelho.Tocar("menu");
            var maleta = aparelho.Tocar("Minha maleta");

            Assert.Contains("== Procurar ==", vazia);
            Assert.Contains("- Tamanho 12 | 0", tamanhos);
            Assert.Contains("- Tamanho 18 | 0", tamanhos);
            Assert.Contains("- Tamanho 14 | 2", umAnel);
            Assert.Contains("2 peças - R$ 179,80", umAnel);
            Assert.Contains("1010011401 | R$ 89,90 | Qtde: | 2 |", maleta);
            Assert.Contains("1020030001 | R$ 44,90 | Qtde: | 1 |", maleta);
            Assert.Equal(new[] { ("1010011401", 10100101L, 2), ("1020030001", 10200301L, 1) }, MaletaNoBanco(aparelho).Select(p => (p.CodigoProdutoCompleto, p.IdProduto, p.QuantidadeProduto)));
            // A first insert records InserirEstoque with the previous and new quantities both
            // equal to the amount added.
            Assert.Equal(new[] { ("1010011401", 2, 2, MinhaMaletaTipoMovimentoEnum.InserirEstoque, (string)null), ("1020030001", 1, 1, MinhaMaletaTipoMovimentoEnum.InserirEstoque, null) }, Movimentos(aparelho, 2));
            ClientesTests.Até(aparelho, () => MaletaNoServidor(aparelho).Count == 2);
            Assert.Equal(new[] { 2, 1 }, new[] { "1010011401", "1020030001" }.Select(c => MaletaNoServidor(aparelho)[c].Valor<int>("quantidadeProduto")));

            // Um tamanho que já está na maleta, mudado pelos detalhes: o movimento guarda a quantidade de antes e a nova.
            aparelho.Tocar("Quais produtos você está vendendo?");
            aparelho.Tela.Type("Procure por nome ou código", "1010011401");
            aparelho.Tocar("Cód. 101001");
            // Adding one more of size 14 to an item already in the maleta gives an AlterarEstoque
            // movement from 2 to 3, the third movement the server receives.
            TocarAbaixo(aparelho, "Tamanho 14", 2);
            aparelho.Tocar("Adicionar à maleta");
            aparelho.Tocar("menu");
            aparelho.Tocar("Minha maleta");
            Assert.Equal(("1010011401", 2, 3, MinhaMaletaTipoMovimentoEnum.AlterarEstoque, (string)null), Movimentos(aparelho, 3)[2]);
            Assert.Empty(aparelho.Tela.Errors);
        }

        [Fact]
        public void Venda_simplificada_da_maleta_grava_a_venda_com_seu_codigo_e_tira_as_pecas_da_maleta()
        {
            using var aparelho = NaMaleta(("1010011401", 10100101, 2), ("1020020002", 10200202, 4));
            aparelho.Tocar("1010011401");
            aparelho.Tocar("1020020002");
            var resumo = aparelho.Tocar("Itens vendidos");
            // Both selected items start at 1 in the summary; two lines below 1020020002 raises
            // that item to 2.
            TocarAbaixo(aparelho, "1020020002", 2);
            var alerta = aparelho.Tocar("Confirmar");
            var maleta = aparelho.Tocar("Ok");
            var movimentos = Movimentos(aparelho, 2);

            using var banco = aparelho.Banco();
            var venda = banco.Table<Venda>().Single(v => v.NomeCliente == "Venda Simplificada");
            var produtos = banco.Table<VendaProduto>().Where(p => p.IdVenda == venda.Id).OrderBy(p => p.CódigoProduto).ToList();
            Assert.Contains("1010011401 | R$ 89,90 | Qtde: | 1 |", resumo);
            Assert.Contains("1020020002 | R$ 34,90 | Qtde: | 1 |", resumo);
            Assert.Contains("Venda 00011, Venda simplificada registrada", alerta);
            Assert.Contains("1010011401 | R$ 89,90 | Qtde: | 1 |", maleta);
            Assert.Contains("1020020002 | R$ 34,90 | Qtde: | 2 |", maleta);
            // Total 159.70 = 89.90 + 2 × 34.90. QuantidadeProdutos is 2, the number of product
            // lines, not the 3 pieces.
            Assert.Equal(("00011", TipoVendaEnum.VendaSimplificada, 159.70m, 2), (venda.IdVenda, venda.TipoVenda, venda.ValorTotal, venda.QuantidadeProdutos));
            // Each full code splits into product, size and color: 1010011401 gives 101001, 14 and
            // 1; 1020020002 gives 102002, 0 and 2.
            Assert.Equal(new[] { (101001, 14, 1, 1), (102002, 0, 2, 2) }, produtos.Select(p => (p.CódigoProduto, p.Tamanho.Value, p.CódigoCor.Value, p.Quantidade)));
            Assert.Equal(new[] { ("1010011401", 1), ("1020020002", 2) }, MaletaNoBanco(aparelho).Select(p => (p.CodigoProdutoCompleto, p.QuantidadeProduto)));
            // Sale movements take the sale code 00011 as their origin and lower the quantities
            // from 2 to 1 and from 4 to 2.
            Assert.Equal(new[] { ("1010011401", 2, 1, MinhaMaletaTipoMovimentoEnum.venda, "00011"), ("1020020002", 4, 2, MinhaMaletaTipoMovimentoEnum.venda, "00011") }, movimentos);
            Assert.Empty(aparelho.Tela.Errors);
        }

        [Fact]
        public void Catalogo_criado_da_maleta_abre_com_os_produtos_dela()
        {
            // Two rows share product id 10100101 in sizes 14 and 16, so the catalog holds two
            // products, one per product id.
            using var aparelho = NaMaleta(("1010011401", 10100101, 1), ("1010011601", 10100101, 1), ("1020020002", 10200202, 2));
            var catálogo = aparelho.Tocar("Criar catálogo");

            using var banco = aparelho.Banco();
            var criado = banco.Table<CatálogoPersonalizado>().Single();
            Assert.Contains("== Catálago Minha Maleta ==", catálogo);
            Assert.Contains("- Anel Solitário Zircônia | Cód. 101001 | R$ 89,90", catálogo);
            Assert.Contains("- Brinco Ponto de Luz | Cód. 102002 | R$ 34,90", catálogo);
            Assert.Equal("Catálago Minha Maleta", criado.Título);
            Assert.Equal(new[] { 10100101L, 10200202L }, banco.Table<CatálogoPersonalizadoProduto>().Where(p => p.IdCatálogoPersonalizado == criado.Id).ToList().Select(p => p.IdProduto).Order());
            Assert.Empty(aparelho.Tela.Errors);
        }

        // Total sugerido ao preço de compra (o promocional enquanto vale), peças somadas, referências por produto.
        [Fact]
        public void Totais_da_maleta_somam_pecas_valor_pelo_preco_de_compra_e_referencias_por_produto()
        {
            // Computing totals uses none of the constructor's dependencies, so they are all null.
            var maleta = new MinhaMaletaPageViewModel(null, null, null, null, null, null, null, null, null, null);
            ProdutoViewModel Produto(decimal preço, decimal? promoção = null, int dias = 0) =>
                new ProdutoViewModel { PreçoOriginal = preço, PreçoPromoção = promoção, DataTerminoPromocao = promoção == null ? null : DateTime.Now.AddDays(dias) };
            var anel = Produto(89.90m);

            // Pieces: 2 + 1 + 3 + 1 = 7. References count distinct ProdutoId values, which gives
            // 3. Value: 89.90 × 3 + 49.90 × 3 (promotion ending tomorrow) + 74.90 (promotion ended
            // yesterday, so the original price) = 269.70 + 149.70 + 74.90 = 494.30.
            maleta.AtualizarTotaisDaMinhaMaleta(new[]
            {
                new MinhaMaletaViewModel { ProdutoId = 10100101, Quantidade = 2, Produto = anel },
                new MinhaMaletaViewModel { ProdutoId = 10100101, Quantidade = 1, Produto = anel },
                new MinhaMaletaViewModel { ProdutoId = 10200403, Quantidade = 3, Produto = Produto(69.90m, 49.90m, 1) },
                new MinhaMaletaViewModel { ProdutoId = 10100202, Quantidade = 1, Produto = Produto(74.90m, 59.90m, -1) },
            });

            Assert.Equal((7, 3, 494.30m), (maleta.TotalPeças, maleta.TotalReferencias, maleta.ValorTotalMaleta));
        }

        // Só compras a partir de 01/05/2023 podem ir para a maleta.
        [Fact]
        public void Compra_anterior_a_maio_de_2023_nao_vai_para_a_maleta()
        {
            using var aparelho = new Aparelho();
            // Appends two purchases to the server's list, one on the evening before the cutoff and
            // one on its morning. The note number is the id without its first three characters, so
            // PV-10001 shows as Nº 10001.
            foreach (var (id, data) in new[] { ("PV-10001", "2023-04-30T18:00:00"), ("PV-10002", "2023-05-01T08:00:00") })
                aparelho.DadosDoServidor.Raiz["compras"].AsArray().Add(JsonNode.Parse($@"{{""id"": ""{id}"", ""companyName"": ""Aurora Semijoias"", ""distributorId"": 7701,
                    ""purchaseDate"": ""{data}"", ""nfNumber"": ""{id[3..]}"", ""items"": [{{""fullProductId"": ""1020030001"", ""quantity"": 1, ""unitPrice"": 31.43}}]}}"));
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            aparelho.Tocar("menu");
            aparelho.Tocar("Compras");
            aparelho.Tela.Type("De", "01/04/2023");
            var antes = aparelho.Tocar("Nº 10001");
            aparelho.Tela.Back();
            var desde = aparelho.Tocar("Nº 10002");

            Assert.Contains("Só é possível importar compras realizadas a partir de 01/05/2023", antes);
            Assert.DoesNotContain("Adicionar à sua maleta", antes);
            Assert.Contains("[Adicionar à sua maleta]", desde);
            Assert.DoesNotContain("Só é possível importar", desde);
            Assert.Empty(aparelho.Tela.Errors);
        }

        // Código da venda: a instalação (dada pelo servidor uma vez) em quatro dígitos, seguida da sequência da consultora.
        [Fact]
        public void Codigo_de_venda_usa_a_instalacao_guardada_e_a_sequencia_que_cresce_a_cada_venda()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            var container = PrismContainerExtension.Current;
            // Fetching the installation number twice returns 1 both times, and two sale numbers
            // come back as "1" and "2".
            var (instalação, denovo, primeira, segunda) = Task.Run(async () => (
                await container.Resolve<IInstalacaoService>().BuscarNumerodeInstalacao(), await container.Resolve<IInstalacaoService>().BuscarNumerodeInstalacao(),
                await container.Resolve<IVendasRepositório>().ObterNumeroDeVenda(), await container.Resolve<IVendasRepositório>().ObterNumeroDeVenda())).Result;

            Assert.Equal((1, 1, "1", "2"), (instalação, denovo, primeira, segunda));
            // The server's next installation is still 2, so only one installation number was
            // handed out across both fetches.
            Assert.Equal(2, aparelho.DadosDoServidor.ProximaInstalacao());
        }

        // Só os movimentos que o servidor aceitou saem da lista: um gravado enquanto o envio está a caminho fica para o próximo.
        [Fact]
        public void Movimento_gravado_durante_o_envio_fica_pendente()
        {
            // Starts set, so sign-in traffic passes; resetting it holds movement uploads until Set
            // is called.
            var envioLivre = new ManualResetEventSlim(true);
            // Middleware on the fake server makes requests to the movement upload path wait on the
            // event, for at most 30 seconds, before passing them on.
            using var aparelho = new Aparelho(servidor => servidor.Use(async (contexto, próximo) =>
            {
                if (contexto.Request.Path == "/api/sincronizacao/minhaMaletaMovimento")
                    await Task.Run(() => envioLivre.Wait(TimeSpan.FromSeconds(30)));
                await próximo();
            }));
            aparelho.Entrar();
            var repositório = PrismContainerExtension.Current.Resolve<IMinhaMaletaMovimentoRepositório>();
            MinhaMaletaMovimento Movimento(string código) => new MinhaMaletaMovimento(null, código, 2, 1, "2026-12-17", MinhaMaletaTipoMovimentoEnum.AlterarEstoque, 0);
            var pendentes = Task.Run(async () =>
            {
                await repositório.SalvarMovimento(new List<MinhaMaletaMovimento> { Movimento("1010011401") });
                // The order of steps matters. The first movement is saved, uploads are held, and
                // the job starts sending. While that request waits, the stored list gains a second
                // movement and is saved whole; releasing the event then lets the job finish.
                envioLivre.Reset();
                var envio = new MinhaMaletaMovimentoService().StartJob();
                var movimentos = await repositório.ObterMovimentos();
                movimentos.Add(Movimento("1020020002"));
                await repositório.SalvarMovimento(movimentos);
                envioLivre.Set();
                await envio;
                return await repositório.ObterMovimentos();
            }).Result;

            // Only the movement the server accepted leaves the pending list. The one saved during
            // the upload stays pending, and the server received just the first.
            Assert.Equal(new[] { "1020020002" }, pendentes.Select(m => m.CodigoProdutoCompleto));
            Assert.Equal(new[] { ("1010011401", 2, 1, MinhaMaletaTipoMovimentoEnum.AlterarEstoque, (string)null) }, Movimentos(aparelho, 1));
        }
    }
}

/*
 * Catalog, search and product-detail tests that run through the screen or call the local products
 * repository directly. The expected lists are built with LINQ from the server's JSON and compared
 * with codes scraped from the rendered text. Order() is used where a test does not assert the
 * order. Offline cases change the static Connectivity.NetworkAccess and put it back in finally, so
 * later tests still run online. The last test checks the availability rules on
 * DadosEstoqueViewModel alone, with no device.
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
using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using EldavoApi;
using Prism.DryIoc;
using Prism.Ioc;
using Xamarin.Essentials;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace Eldavo.RalveNix.Tests
{
    // Catálogo, busca de produtos e detalhes do produto, e as regras em que se apoiam.
    public class CatalogoTests
    {
        /// <summary>
        /// Codes in the order they appear on screen, for tests that also check ordering.
        /// </summary>
        static List<string> Códigos(string tela) => Regex.Matches(tela, @"Cód\. (\d+)").Select(m => m.Groups[1].Value).ToList();

        /// <summary>
        /// codigoProduto as text, so it compares directly with the scraped six-digit codes.
        /// </summary>
        static List<string> Códigos(IEnumerable<JsonObject> produtos) => produtos.Select(p => p["codigoProduto"].ToString()).ToList();

        static Aparelho NoCatálogo(string dadosDoServidor = null)
        {
            var aparelho = new Aparelho(dadosDoServidor: dadosDoServidor);
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            aparelho.Tocar("menu");
            aparelho.Tocar("Catálogo");
            return aparelho;
        }

        // Fora da thread do app, como os repositórios rodam nos comandos.
        internal static T Repositório<T>(Func<IProdutosRepositório, Task<T>> consulta) =>
            Task.Run(() => consulta(PrismContainerExtension.Current.Resolve<IProdutosRepositório>())).Result;

        [Fact]
        public void Catalogo_filtrado_por_categoria_filtros_estoque_e_status_e_ordenado_por_preco()
        {
            using var aparelho = NoCatálogo();
            var servidor = aparelho.DadosDoServidor;
            var início = aparelho.Tela.Render();
            var anéis = aparelho.Tocar("Anéis");
            // A second tap on "Anéis" deselects it. The next assertion compares against all male
            // products, with no category applied.
            aparelho.Tocar("Anéis");
            aparelho.Tocar("Filtros ▾");
            aparelho.Tocar("Gênero");
            aparelho.Tocar("Masculino");
            var masculinos = aparelho.Tocar("Filtrar");
            aparelho.Tocar("Filtros ▾");
            aparelho.Tocar("Limpar");
            // Limpar followed by Filtrar removes the gender filter before the stock filter is
            // tried.
            aparelho.Tocar("Filtrar");
            aparelho.Tocar("Estoque ▾");
            aparelho.Tocar("Loja Física");
            var lojaFísica = aparelho.Tocar("OK");
            // Reopening the menu removes the stock choice, and the list is back to all products.
            var semEstoque = aparelho.Tocar("Estoque ▾");
            aparelho.Tocar("Status ▾");
            aparelho.Tocar("Fora de Linha");
            var foraDeLinha = aparelho.Tocar("OK");
            // The status choice is removed the same way, so the price order below covers every
            // product.
            aparelho.Tocar("Status ▾");
            aparelho.Tocar("Ordenar ▾");
            aparelho.Tocar("Menor preço");
            var porPreço = aparelho.Tocar("OK");

            // Groups with categoria 1 are the ones shown under "Anéis".
            var categoriaAnel = servidor.Lista("grupos").Where(g => (int)g["categoria"] == 1).Select(g => (int)g["codigoGrupo"]);
            Assert.Contains("Todos os produtos", início);
            Assert.Contains("- Cód. 102006 | Sob Consulta |", início);
            Assert.Contains("- Cód. 104003 | Indisponível |", início);
            Assert.Contains("[[x] Anéis]", anéis);
            Assert.Equal(Códigos(servidor.Produtos.Where(p => categoriaAnel.Contains((int)p["codigoGrupo"]))).Order(), Códigos(anéis).Order());
            Assert.Equal(Códigos(servidor.Produtos.Where(p => (string)p["sexo"] == "M")), Códigos(masculinos));
            // The physical-store filter keeps products whose sizes have a positive total of
            // estoqueLojaFisica.
            Assert.Equal(Códigos(servidor.Produtos.Where(p => p["subProdutos"].AsArray().Sum(s => (int)s["estoqueLojaFisica"]) > 0)).Order(), Códigos(lojaFísica).Order());
            Assert.Contains("Todos os produtos", semEstoque);
            Assert.Equal(Códigos(servidor.Produtos.Where(p => (bool)p["inativo"])), Códigos(foraDeLinha));
            // Lowest price first, and for equal prices the most recent dataEntradaLinha first.
            Assert.Equal(Códigos(servidor.Produtos.OrderBy(p => (decimal)p["preco"]).ThenByDescending(p => (DateTimeOffset)p["dataEntradaLinha"])), Códigos(porPreço));
            Assert.Empty(aparelho.Tela.Errors);
        }

        [Fact]
        public void Busca_por_nome_codigo_e_codigo_de_barras_online_e_offline()
        {
            using var aparelho = NoCatálogo();
            aparelho.Tocar("Buscar produtos");
            string Buscar(string texto)
            {
                aparelho.Tela.Type("Procure por código ou nome", texto);
                aparelho.Tela.RunUntilIdle();
                return aparelho.Tela.Render();
            }
            var porNome = Buscar("pérola");
            // Eight digits are code plus color, so 10100102 lists the product with code 101001.
            var porCódigoECor = Buscar("10100102");
            // Ten digits are code, size and color: 1010021402 is code 101002, size 14, color 02.
            var porTamanho = Buscar("1010021402");
            var nada = Buscar("xyzabc");
            // The fake scanner returns this barcode when the scan button is tapped.
            ZXingScannerView.CodeSource = () => "10200202";
            var lido = aparelho.Tocar("Escanear codigo de barras");
            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                // Offline, the name search must give the same products as online.
                var offline = Buscar("pérola");
                var nadaOffline = Buscar("xyzabc");

                Assert.Equal(new[] { "102003", "102006", "103003", "106002" }, Códigos(porNome).Order());
                Assert.Equal(Códigos(porNome).Order(), Códigos(offline).Order());
                Assert.DoesNotContain("Cód.", nadaOffline);
                // Offline, an empty result shows a message asking for a connection instead of the
                // "entre em contato" text seen online.
                Assert.Contains("Produto não encontrado, conecte-se a internet.", nadaOffline);
            }
            finally { Connectivity.NetworkAccess = NetworkAccess.Internet; }

            Assert.Equal(new[] { "101001" }, Códigos(porCódigoECor));
            Assert.Equal(new[] { "101002" }, Códigos(porTamanho));
            Assert.Contains("Produto não encontrado, entre em contato", nada);
            Assert.Equal(new[] { "102002" }, Códigos(lido));
            Assert.Empty(aparelho.Tela.Errors);
        }

        [Fact]
        public void Detalhes_mostram_tamanhos_com_estoque_do_distribuidor_e_abrem_o_similar()
        {
            using var aparelho = NoCatálogo();
            aparelho.Tocar("Buscar produtos");
            aparelho.Tela.Type("Procure por código ou nome", "10100101");
            aparelho.Tela.RunUntilIdle();
            var detalhes = aparelho.Tocar("Cód. 101001");
            aparelho.Tocar("Abrir opções foto");
            aparelho.Tocar("Compartilhar");
            aparelho.Tocar("Abrir opções foto");
            aparelho.Tocar("Fazer Download");
            // The second share-or-download is the download just made.
            aparelho.Tela.Back(); // o convite para avaliar o app, no segundo compartilhamento ou download
            var similar = aparelho.Tocar("101002");

            var produto = aparelho.DadosDoServidor.Produtos.First(p => (long)p["produtoId"] == 10100101);
            Assert.StartsWith("== Anel Solitário Zircônia ==", detalhes);
            Assert.Contains("R$ 89,90", detalhes);
            Assert.Contains("Estoque do distribuidor: Centro - Campinas", detalhes);
            foreach (var tamanho in produto["subProdutos"].AsArray())
                Assert.Contains($"- Tamanho {tamanho["tamanho"]} - {((int)tamanho["estoque"] > 0 ? "Disponível" : "Indisponível")} | 0", detalhes);
            Assert.Contains("Outras cores", detalhes);
            Assert.Contains("Anel Aparador Cravejado Ródio", similar);
            // Sharing saves image 0 of the product in Compartilhamento, named by the six-digit
            // code.
            Assert.True(File.Exists(Path.Combine(aparelho.Pasta, "Compartilhamento", "101001_0.png")));
            // Downloading saves one file in Galeria whose name starts with the product id.
            Assert.Single(Directory.GetFiles(Path.Combine(aparelho.Pasta, "Galeria"), "10100101*"));
            Assert.Empty(aparelho.Tela.Errors);
        }

        // Os filtros de categoria e estilo se somam (OR); gênero, família, ordem e página restringem o resultado.
        [Fact]
        public void Consulta_offline_combina_categoria_ou_estilo_e_filtra_familia_ordena_e_pagina()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            var servidor = aparelho.DadosDoServidor.Produtos.ToList();
            var brincos = aparelho.DadosDoServidor.Lista("grupos").Where(g => (int)g["categoria"] == 2).Select(g => (int)g["codigoGrupo"]).ToList();

            // Earring groups (categoria 2) or style 48: a product matching either is returned.
            var brincosOuSolitários = Repositório(r => r.ObterProdutos(1, 50, filtroTiposProduto: brincos, filtroEstilo: new int?[] { 48 }));
            // Group 3 or style 2, narrowed by Masculino. The expected set only excludes sexo "F",
            // so products of other genders stay in.
            var masculinos = Repositório(r => r.ObterProdutos(1, 50, filtroTiposProduto: new[] { 3 }, filtroEstilo: new int?[] { 2 },
                maisFiltros: new[] { new FiltroMaisFiltrosViewModel(TipoMaisFiltros.Masculino, "Masculino") }));
            // Family 8, three per page, price descending with ties newest first. Page 2 must match
            // Skip(3).Take(3) of the same order.
            var rhodiumPorPreço = Repositório(r => r.ObterProdutos(1, 3, filtroFamílias: new[] { 8 }, tipoOrdenação: TipoOrdenaçãoEnum.PreçoDecrescente));
            var segundaPágina = Repositório(r => r.ObterProdutos(2, 3, filtroFamílias: new[] { 8 }, tipoOrdenação: TipoOrdenaçãoEnum.PreçoDecrescente));

            Assert.Equal(servidor.Where(p => brincos.Contains((int)p["codigoGrupo"]) || (int?)p["codigoEstilo"] == 48).Select(p => (long)p["produtoId"]).Order(),
                brincosOuSolitários.Select(p => p.Id).Order());
            Assert.Equal(servidor.Where(p => ((int)p["codigoGrupo"] == 3 || (int?)p["codigoEstilo"] == 2) && (string)p["sexo"] != "F").Select(p => (long)p["produtoId"]).Order(),
                masculinos.Select(p => p.Id).Order());
            var rhodium = servidor.Where(p => (int)p["codigoFamilia"] == 8).OrderByDescending(p => (decimal)p["preco"]).ThenByDescending(p => (DateTimeOffset)p["dataEntradaLinha"])
                .Select(p => (long)p["produtoId"]).ToList();
            Assert.Equal(rhodium.Take(3), rhodiumPorPreço.Select(p => p.Id));
            Assert.Equal(rhodium.Skip(3).Take(3), segundaPágina.Select(p => p.Id));
        }

        // Sem internet: 8 dígitos = produto e cor (todas as cores do código), 10 = produto, tamanho e cor; texto = todos os termos.
        [Fact]
        public void Pesquisa_offline_por_codigo_de_8_e_10_digitos_e_por_termos()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                // Eight digits match every color of code 101001, here ids 10100101 and 10100102.
                Assert.Equal(new[] { 10100101L, 10100102 }, Repositório(r => r.PesquisarProdutos("10100101")).Select(p => p.Id).Order());
                // Ten digits fix the color: size 16, color 02 is id 10100102.
                Assert.Equal(new[] { 10100102L }, Repositório(r => r.PesquisarProdutos("1010011602")).Select(p => p.Id));
                // Each term must match. The result is narrowed to code 101001 because other
                // products may also match.
                Assert.Equal(new[] { 10100102L }, Repositório(r => r.PesquisarProdutos("anel ródio")).Select(p => p.Id).Where(id => id / 100 == 101001));
                // "xyz" matches no product, so the whole search returns nothing.
                Assert.Empty(Repositório(r => r.PesquisarProdutos("anel xyz")));
            }
            finally { Connectivity.NetworkAccess = NetworkAccess.Internet; }
        }

        // A configuração de preço do aplicativo (percentual e valor) vale para o preço listado.
        [Fact]
        public void Configuracao_de_preco_do_aplicativo_muda_o_preco_listado()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            using (var banco = aparelho.Banco())
                banco.Insert(new ConfiguraçãoPreço { PercentualReajuste = 10, ValorReajuste = 1, Ativo = true, IdUsuário = (string)aparelho.DadosDoServidor.Consultora["sub"] });

            var anel = Repositório(r => r.ObterProdutos(1, 50)).Single(p => p.Id == 10100101);

            // The percentage is applied first and the value added after: 89,90 × 1,1 = 98,89, then
            // + 1 = 99,89.
            Assert.Equal(89.90m * 1.1m + 1, anel.PreçoFinalCalculado);
        }

        // Rolar até o fim da lista traz a página seguinte do catálogo (50 por página).
        [Fact]
        public void Catalogo_rolado_ate_o_fim_carrega_a_proxima_pagina()
        {
            var dados = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "dados.json")));
            var produtos = dados["produtos"].AsArray();
            // ToList copies the array, so adding clones inside the loop does not change what is
            // iterated.
            foreach (var original in produtos.ToList())
            {
                var cópia = original.DeepClone();
                // The offsets keep each clone's id and code apart from every original.
                cópia["produtoId"] = (long)original["produtoId"] + 90000000;
                cópia["codigoProduto"] = (long)original["codigoProduto"] + 800000;
                produtos.Add(cópia);
            }
            var arquivo = Path.GetTempFileName();
            File.WriteAllText(arquivo, dados.ToJsonString());
            using var aparelho = NoCatálogo(arquivo);
            var primeira = Códigos(aparelho.Tela.Render());
            aparelho.Tela.Scroll();
            var todas = Códigos(aparelho.Tela.Render());

            // The doubled data must hold at least 50 products for the first page to be full.
            Assert.Equal(50, primeira.Count);
            Assert.Equal(produtos.Count, todas.Count);
            // The second page is appended after the first, which stays in the same order.
            Assert.Equal(primeira, todas.Take(50));
        }

        // Disponibilidade que a lista mostra a partir do estoque do distribuidor (loja física, virtual) e da maleta.
        [Theory]
        [InlineData(5, 0, 0, "Indisponível")]
        [InlineData(5, 1, 0, "Disponível")]
        [InlineData(2, 0, 0, "Sob Consulta")]
        [InlineData(2, 3, 0, "Disponível")]
        [InlineData(0, 0, 0, "Indisponível")]
        [InlineData(null, 0, 1, "Disponível")]
        public void Disponibilidade_pelo_estoque_da_loja_fisica_virtual_e_maleta(int? lojaFísica, int virtualTotal, int maleta, string esperado)
        {
            // With no virtual or case stock, a physical-store total of 2 gives "Sob Consulta",
            // while 0 or 5 give "Indisponível". Any virtual or case stock gives "Disponível", even
            // when the physical total is null.
            var estoque = new DadosEstoqueViewModel { EstoqueLojaFisicaTotal = lojaFísica, EstoqueTotal = virtualTotal, EstoqueMinhaMaletaTotal = maleta };

            Assert.Equal(esperado, estoque.DisponibilidadeDosEstoques);
        }
    }
}

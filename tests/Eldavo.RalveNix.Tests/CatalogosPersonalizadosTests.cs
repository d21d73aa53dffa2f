/*
 * Drives the app's custom-catalog screens through an Aparelho, tapping labels and checking the
 * rendered text each tap returns, then compares local database rows with the server's rows for the
 * logged-in consultora. Background sync carries screen changes to the server, so tests that check
 * the server first poll with ClientesTests.Até. Two tests skip the screens: they resolve the
 * repositories, the sharing service or the entity synchronizers from the Prism container and call
 * them on a worker thread. The helpers open the catalog list and read one server resource as a
 * dictionary keyed by row id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Services.Sincronizacao;
using EldavoApi;
using Prism.DryIoc;
using Prism.Ioc;
using Xunit;

namespace Eldavo.RalveNix.Tests
{
    // Lista de catálogos personalizados, edição e compartilhamento, e as regras em que se apoiam.
    public class CatalogosPersonalizadosTests
    {
        /// <summary>
        /// Reads the server rows of one resource for the consultora named by the "sub" claim in
        /// Consultora; the keys are row ids as strings, which is why tests index it with
        /// Id.ToString().
        /// </summary>
        static Dictionary<string, JsonObject> NoServidor(Aparelho aparelho, string recurso) =>
            aparelho.DadosDoServidor.Linhas((string)aparelho.DadosDoServidor.Consultora["sub"], recurso);

        /// <summary>
        /// Logs in, skips the intro with PULAR, then opens the menu and the custom-catalogs item;
        /// returns the rendered list, though most callers ignore it.
        /// </summary>
        static string AbrirCatálogos(Aparelho aparelho)
        {
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            aparelho.Tocar("menu");
            return aparelho.Tocar("Catálogos personalizados");
        }

        [Fact]
        public void Catálogo_criado_sem_título_e_de_uma_coleção_e_excluído_chega_ao_servidor()
        {
            using var aparelho = new Aparelho();
            AbrirCatálogos(aparelho);
            aparelho.Tocar("Criar novo catálogo");
            // Saving with no title still creates the catalog; its page header renders the empty
            // title as "==  ==", which is checked below.
            var semTítulo = aparelho.Tocar("Salvar");
            aparelho.Tela.Back();
            // Creates a second catalog from the "Linha Clássica" collection; its screen must list
            // every server product of campaign 11.
            aparelho.Tocar("Coleção");
            var coleção = aparelho.Tocar("Linha Clássica");
            aparelho.Tela.Back();
            var lista = aparelho.Tela.Render();
            // The first delete button on the list belongs to the collection catalog, the newest
            // entry, as the pattern asserted on lista shows.
            aparelho.Tocar("Excluir catálogo");
            var semColeção = aparelho.Tocar("Excluir");

            Assert.StartsWith("==  ==", semTítulo);
            // Products with campaign code 11 are the ones the collection brings in; each must
            // appear by code, with exactly one remove button per product.
            var daColeção = aparelho.DadosDoServidor.Produtos.Where(p => p.Valor<int>("codigoCampanha") == 11).ToList();
            Assert.All(daColeção, p => Assert.Contains($"Cód. {p["codigoProduto"]}", coleção));
            Assert.Equal(daColeção.Count, Regex.Matches(coleção, @"\[Remover produto do catálogo\]").Count);
            // Newest first: the collection catalog comes before the untitled one, whose line
            // starts straight with "- Criado em" because its title is empty.
            Assert.Matches(@"- Linha Clássica \| Criado em \d\d/\d\d/\d{4}\s+\d+\. \[Excluir catálogo\]\s+\d+\. - Criado em", lista);
            Assert.DoesNotContain("Linha Clássica", semColeção);
            Assert.Contains("- Criado em", semColeção);
            using var banco = aparelho.Banco();
            // Waits until the deleted catalog reaches the server inactive (a missing "ativo"
            // counts as active), no local catalog is still pending, and the server holds one
            // product row per collection product.
            ClientesTests.Até(aparelho, () => NoServidor(aparelho, "catalogospersonalizados").Values.Any(c => !c.Valor("ativo", true))
                && banco.Table<CatálogoPersonalizado>().ToList().All(c => !c.SincronizaçãoPendente)
                && NoServidor(aparelho, "catalogoPersonalizadoProdutos").Count == daColeção.Count);
            var catálogos = banco.Table<CatálogoPersonalizado>().ToList();
            // Local and server catalogs must match on id, title, active flag and RowVersion; both
            // sides are sorted by title, so the untitled catalog comes first on each.
            Assert.Equal(catálogos.OrderBy(c => c.Título).Select(c => (c.Id.ToString(), c.Título, c.Ativo, c.RowVersion)),
                NoServidor(aparelho, "catalogospersonalizados").Values.OrderBy(c => c.Valor<string>("titulo"))
                    .Select(c => (c.Valor<string>("id"), c.Valor<string>("titulo"), c.Valor<bool>("ativo"), c.Valor<string>("rowVersion"))));
            Assert.Equal(daColeção.Select(p => p.Valor<int>("codigoProduto")).OrderBy(x => x),
                NoServidor(aparelho, "catalogoPersonalizadoProdutos").Values.Select(p => p.Valor<int>("codigoProduto")).OrderBy(x => x));
            Assert.Empty(aparelho.Tela.Errors);
        }

        [Fact]
        public void Catálogo_com_produtos_da_busca_e_dos_detalhes_é_editado_e_compartilhado()
        {
            using var aparelho = new Aparelho();
            AbrirCatálogos(aparelho);
            aparelho.Tocar("Criar novo catálogo");
            // Entry 1 is the title field of the new-catalog form.
            aparelho.Tela.Type(1, "Presentes");
            aparelho.Tocar("Salvar");
            aparelho.Tocar("Procure por código ou nome");
            aparelho.Tela.Type("Procure por nome ou código", "anel");
            // Three search results are ticked, so the add button reads "Adicionar Produtos (3)".
            aparelho.Tocar("Cód. 101001");
            aparelho.Tocar("Cód. 101002");
            aparelho.Tocar("Cód. 101005");
            var escolhidos = aparelho.Tocar("Adicionar Produtos (3)");
            // The first remove button belongs to 101001, the first product listed; removing it
            // only inactivates its row, as the database check below shows.
            var semO101001 = aparelho.Tocar("Remover produto do catálogo");
            aparelho.Tocar("Editar título do catálogo");
            aparelho.Tela.Type(1, "Anéis da Mari");
            aparelho.Tocar("Salvar");
            // Sharing a catalog with promotional items asks first; Impresso answers "Sim" and
            // captures the printed share text that holds the link.
            var popup = aparelho.Tocar("Compartilhar catálogo");
            var saída = aparelho.Impresso("Sim");
            aparelho.Tela.Back();
            aparelho.Tocar("menu");
            aparelho.Tocar("Catálogo");
            aparelho.Tocar("Cód. 103005");
            var seleção = aparelho.Tocar("Adicionar aos meus catálogos");
            // Ticks the first unchecked catalog in the selection list, using the number the screen
            // gives that checkbox.
            aparelho.Tela.Tap(int.Parse(Regex.Match(seleção, @"(\d+)\. \[ \]").Groups[1].Value));
            var detalhes = aparelho.Tocar("OK");

            Assert.Contains("- Anel Solitário Zircônia | Cód. 101001", escolhidos);
            Assert.Contains("- Anel Aparador Cravejado | Cód. 101002 | De R$ 74,90 | Por R$ 59,90", escolhidos);
            Assert.Contains("- Anel Masculino Quadrado | Cód. 101005 | R$ 129,90", escolhidos);
            Assert.DoesNotContain("101001", semO101001);
            Assert.Contains("Existe um ou mais itens com valor promocional", popup);
            // The link is the first server URL, then /catalogopersonalizado/, then the id under
            // which the server stored the shared catalog body.
            var link = Regex.Match(saída.ToString(), @"\[compartilhar\] .*: (\S+)/catalogopersonalizado/(\S+)");
            Assert.Equal(aparelho.Servidor.Urls.First(), link.Groups[1].Value);
            var enviado = aparelho.DadosDoServidor.Catalogos[Guid.Parse(link.Groups[2].Value)];
            Assert.Equal("Anéis da Mari", enviado.Valor<string>("titulo"));
            // Only active products are sent, so 101001 is left out. 101002 goes with table price
            // 74.90 and promotional 59.90 because the prompt was answered yes; 101005 has no
            // promotion, so both of its prices are 129.90.
            Assert.Equal(new[] { (101002, 74.9m, 59.9m), (101005, 129.9m, 129.9m) },
                enviado.Campo("produtos").AsArray().Select(p => (p.Valor<int>("codigoProduto"), p.Valor<decimal>("preco"), p.Valor<decimal>("precoComConfiguracao"))));
            Assert.Contains("- Anéis da Mari", seleção);
            Assert.Contains("Produto adicionado com sucesso!", detalhes);
            using var banco = aparelho.Banco();
            var catálogo = banco.Table<CatálogoPersonalizado>().Single();
            Assert.Equal("Anéis da Mari", catálogo.Título);
            var produtos = banco.Table<CatálogoPersonalizadoProduto>().Where(p => p.IdCatálogoPersonalizado == catálogo.Id).ToList();
            // 101001 stays in the database as inactive; 103005, added from the product details
            // page, is active.
            Assert.Equal(new[] { (101001, false), (101002, true), (101005, true), (103005, true) },
                produtos.OrderBy(p => p.CódigoProduto).Select(p => (p.CódigoProduto, p.Ativo)));
            // All four product rows reach the server, including the inactive one, along with the
            // renamed title.
            ClientesTests.Até(aparelho, () => NoServidor(aparelho, "catalogoPersonalizadoProdutos").Count == 4
                && NoServidor(aparelho, "catalogospersonalizados").Values.Any(c => c.Valor<string>("titulo") == "Anéis da Mari"));
            Assert.Equal(produtos.Select(p => (p.Id.ToString(), p.Ativo)).OrderBy(x => x),
                NoServidor(aparelho, "catalogoPersonalizadoProdutos").Values.Select(p => (p.Valor<string>("id"), p.Valor<bool>("ativo"))).OrderBy(x => x));
            Assert.Empty(aparelho.Tela.Errors);
        }

        // O corpo enviado leva o preço de tabela e o preço da consultora (configuração de preço do aplicativo, promoção se ela quiser).
        [Fact]
        public void Catálogo_compartilhado_leva_o_preço_de_tabela_e_o_da_configuração_ou_da_promoção()
        {
            // Shares the same catalog three times: with no price setting, after saving a 10%
            // setting, and after switching each product to its promotional price.
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            var container = PrismContainerExtension.Current;
            var serviço = container.Resolve<CatálogoPersonalizadoService>();
            var produtosDoCatálogo = container.Resolve<ICatálogoPersonalizadoProdutosRepositório>();
            var links = Task.Run(async () =>
            {
                var id = await container.Resolve<ICatálogoPersonalizadoRepositório>().CriarCatálogoPersonalizado("Presentes");
                await produtosDoCatálogo.InserirOuAtualizarProdutos(new List<CatálogoPersonalizadoProduto>
                {
                    new() { IdCatálogoPersonalizado = id, IdProduto = 10100202, CódigoProduto = 101002, CódigoCor = 2 },
                    new() { IdCatálogoPersonalizado = id, IdProduto = 10100504, CódigoProduto = 101005, CódigoCor = 4 },
                });
                // This first share runs before any price setting is saved, so the consultora price
                // equals the table price and no adjustment percentage is sent.
                var semConfiguração = await serviço.CriarCatálogoPersonalizado(await produtosDoCatálogo.ObterProdutosDoCatálogoParaExibição(id), "Presentes");
                // Saves a price setting whose asserted effect is a 10% increase with a zero fixed
                // adjustment (percentualReajuste 10, valorReajuste 0).
                await container.Resolve<IConfiguraçõesRepositório>().SalvarConfiguraçãoDePreços(0, 10, 0, 0, null, null);
                // The products are reloaded after the setting is saved so their prices reflect it;
                // the same list is then reused for the promotional share.
                var produtos = (await produtosDoCatálogo.ObterProdutosDoCatálogoParaExibição(id)).ToList();
                var comConfiguração = await serviço.CriarCatálogoPersonalizado(produtos, "Presentes");
                // Switches each product to its promotional price; 101005 has none and keeps its
                // configured price.
                produtos.ForEach(p => p.TrocarPreçoParaPromoção());
                return new[] { semConfiguração, comConfiguração, await serviço.CriarCatálogoPersonalizado(produtos, "Presentes") };
            }).Result;

            // Each link ends with the catalog id, which is used to find the body the server
            // stored.
            var enviados = links.Select(l => aparelho.DadosDoServidor.Catalogos[Guid.Parse(l.Split('/').Last())]).ToList();
            (int, decimal, decimal)[] Preços(JsonObject c) => c.Campo("produtos").AsArray()
                .Select(p => (p.Valor<int>("codigoProduto"), p.Valor<decimal>("preco"), p.Valor<decimal>("precoComConfiguracao"))).ToArray();
            Assert.Equal(new[] { (101002, 74.9m, 74.9m), (101005, 129.9m, 129.9m) }, Preços(enviados[0]));
            Assert.Null(enviados[0].Valor<decimal?>("percentualReajuste"));
            // Worked example: 74.90 × 1.10 = 82.39 and 129.90 × 1.10 = 142.89, while the table
            // price stays unchanged.
            Assert.Equal(new[] { (101002, 74.9m, 82.39m), (101005, 129.9m, 142.89m) }, Preços(enviados[1]));
            Assert.Equal((10m, 0m), (enviados[1].Valor<decimal>("percentualReajuste"), enviados[1].Valor<decimal>("valorReajuste")));
            // 101002 goes at its promotional 59.90 instead of 82.39, while 101005 keeps 142.89.
            Assert.Equal(new[] { (101002, 74.9m, 59.9m), (101005, 129.9m, 142.89m) }, Preços(enviados[2]));
        }

        // A lista mostra os catálogos ativos, buscados pelo título e ordenados pela criação ou pelo título.
        [Fact]
        public void Lista_de_catálogos_é_buscada_pelo_título_e_ordenada()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            var catálogos = PrismContainerExtension.Current.Resolve<ICatálogoPersonalizadoRepositório>();
            // Catalogs are created in the order Natal, Anéis, Brincos, Natal antigo; the last one
            // is then inactivated and must not appear on any screen.
            Task.Run(async () =>
            {
                foreach (var título in new[] { "Natal", "Anéis", "Brincos", "Natal antigo" })
                    await catálogos.CriarCatálogoPersonalizado(título);
                await catálogos.InativarCatálogoPersonalizado((await catálogos.ObterCatálogoPersonalizadoPeloTitulo("Natal antigo")).Id);
            }).Wait();
            aparelho.Tocar("PULAR");
            aparelho.Tocar("menu");
            var recentes = aparelho.Tocar("Catálogos personalizados");
            // Opens the sort picker, picks the order, confirms with OK and returns the re-rendered
            // list.
            string Ordenar(string ordem) { aparelho.Tocar("Ordenar ▾"); aparelho.Tocar(ordem); return aparelho.Tocar("OK"); }
            var deAaZ = Ordenar("De A a Z");
            var deZaA = Ordenar("De Z a A");
            // Searching "Nat" matches only Natal, because the inactive Natal antigo is hidden.
            aparelho.Tela.Type("Procure por nome", "Nat");
            var busca = aparelho.Tela.Render();
            var limpa = aparelho.Tocar("Limpar busca catalogo");

            // Pulls catalog titles, in screen order, from lines shaped as "- Title | Criado em".
            string[] Títulos(string tela) => Regex.Matches(tela, @"- ([^|\n]+?) \| Criado em").Select(m => m.Groups[1].Value).ToArray();
            // The default order is newest first.
            Assert.Equal(new[] { "Brincos", "Anéis", "Natal" }, Títulos(recentes));
            Assert.Equal(new[] { "Anéis", "Brincos", "Natal" }, Títulos(deAaZ));
            Assert.Equal(new[] { "Natal", "Brincos", "Anéis" }, Títulos(deZaA));
            Assert.Equal(new[] { "Natal" }, Títulos(busca));
            // Clearing the search brings back the creation order, newest first, even though Z to A
            // was the last order picked.
            Assert.Equal(new[] { "Brincos", "Anéis", "Natal" }, Títulos(limpa));
            Assert.Empty(aparelho.Tela.Errors);
        }

        // Vão ao servidor os catálogos e produtos pendentes da consultora (os inativados também), não os de outra pessoa.
        [Fact]
        public void Sincronização_envia_os_catálogos_e_produtos_pendentes_da_consultora()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            var container = PrismContainerExtension.Current;
            var produtos = container.Resolve<ICatálogoPersonalizadoProdutosRepositório>();
            using var banco = aparelho.Banco();
            // A catalog and product of another user are written straight into the database,
            // already marked pending, to show that sync leaves them out.
            var deOutra = new CatálogoPersonalizado { Id = Guid.NewGuid(), Título = "De outra", IdUsuário = "outra", SincronizaçãoPendente = true };
            banco.Insert(deOutra);
            banco.Insert(new CatálogoPersonalizadoProduto { Id = Guid.NewGuid(), IdCatálogoPersonalizado = deOutra.Id, IdProduto = 10100101, CódigoProduto = 101001, SincronizaçãoPendente = true });
            Task.Run(async () =>
            {
                var id = await container.Resolve<ICatálogoPersonalizadoRepositório>().CriarCatálogoPersonalizado("Presentes");
                var anel = new CatálogoPersonalizadoProduto { IdCatálogoPersonalizado = id, IdProduto = 10100101, CódigoProduto = 101001, CódigoCor = 1 };
                await produtos.InserirOuAtualizarProdutos(new List<CatálogoPersonalizadoProduto>
                {
                    anel, new() { IdCatálogoPersonalizado = id, IdProduto = 10100202, CódigoProduto = 101002, CódigoCor = 2 },
                });
                // Deleting the ring only inactivates it, so it is still synced, with active set to
                // false.
                await produtos.DeletarProdutoDoCatálogo(anel);
                // Catalogs are synced before their products.
                await container.Resolve<SincronizadorDeEntidades<CatálogoPersonalizado, CatálogoPersonalizadoDTO>>().SincronizarEntidade();
                await container.Resolve<SincronizadorDeEntidades<CatálogoPersonalizadoProduto, CatálogoPersonalizadoProdutoDTO>>().SincronizarEntidade();
            }).Wait();

            var catálogo = banco.Table<CatálogoPersonalizado>().Single(c => c.Título == "Presentes");
            // Only the consultora's catalog is on the server, and locally it is no longer pending.
            Assert.Equal((false, "Presentes"), (catálogo.SincronizaçãoPendente, NoServidor(aparelho, "catalogospersonalizados").Values.Single().Valor<string>("titulo")));
            Assert.Equal(catálogo.RowVersion, NoServidor(aparelho, "catalogospersonalizados")[catálogo.Id.ToString()].Valor<string>("rowVersion"));
            var locais = banco.Table<CatálogoPersonalizadoProduto>().Where(p => p.IdCatálogoPersonalizado == catálogo.Id).ToList();
            Assert.All(locais, p => Assert.False(p.SincronizaçãoPendente));
            // Each local product must match its server row on id, code, active flag and
            // RowVersion; both sides are paired by product code.
            Assert.Equal(locais.Select(p => (p.Id.ToString(), p.CódigoProduto, p.Ativo, p.RowVersion)).OrderBy(x => x.Item2),
                NoServidor(aparelho, "catalogoPersonalizadoProdutos").Values
                    .Select(p => (p.Valor<string>("id"), p.Valor<int>("codigoProduto"), p.Valor<bool>("ativo"), p.Valor<string>("rowVersion"))).OrderBy(x => x.Item2));
            Assert.Equal(new[] { false, true }, locais.OrderBy(p => p.CódigoProduto).Select(p => p.Ativo));
            // The other user's catalog is still pending because it was never sent.
            Assert.True(banco.Find<CatálogoPersonalizado>(deOutra.Id).SincronizaçãoPendente);
        }
    }
}

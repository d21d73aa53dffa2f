/*
 * Checks price configuration both through the UI and by direct calculation: app-wide and per-group
 * adjustments, a product's own setting, promotions, and the price formula. The UI tests start with
 * NoMenu, which logs in, skips the tutorial and follows menu taps through Abrir. Digitar types
 * into a numbered field and returns the rendered screen, and BuscarAnel searches rings and opens
 * one product by code. Saves sync in the background, so tests poll server rows with
 * ClientesTests.Até before asserting. The last two tests read prices from the repository and from
 * PromoçãoPageViewModel without navigating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.ViewModels;
using EldavoApi;
using Prism.DryIoc;
using Prism.Ioc;
using Xamarin.Forms;
using Xunit;

namespace Eldavo.RalveNix.Tests
{
    // Preço do aplicativo, por família e grupo, preço de um produto, promoção própria, e as regras do preço.
    public class PrecosTests
    {
        /// <summary>
        /// Returns the rows of one server resource for the logged-in consultant as JSON objects,
        /// and callers use Count and Values.
        /// </summary>
        static Dictionary<string, JsonObject> NoServidor(Aparelho aparelho, string recurso) =>
            aparelho.DadosDoServidor.Linhas((string)aparelho.DadosDoServidor.Consultora["sub"], recurso);

        static Aparelho NoMenu(params string[] toques)
        {
            var aparelho = new Aparelho();
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            Abrir(aparelho, toques);
            return aparelho;
        }

        static string Abrir(Aparelho aparelho, params string[] toques)
        {
            var tela = aparelho.Tocar("menu");
            foreach (var toque in toques)
            {
                // Waiting for each label before tapping it keeps taps from running ahead of a page
                // that is still loading.
                aparelho.Esperar(toque);
                tela = aparelho.Tocar(toque);
            }
            return tela;
        }

        static string BuscarAnel(Aparelho aparelho, string código)
        {
            // Typing "anel" filters the search to rings. The product code is awaited and tapped,
            // which opens that product.
            aparelho.Tela.Type("Procure por nome ou código", "anel");
            aparelho.Esperar("Cód. " + código);
            return aparelho.Tocar("Cód. " + código);
        }

        static string Digitar(Aparelho aparelho, int campo, string texto)
        {
            // Fields are addressed by their position on the screen. RunUntilIdle lets the bound
            // prices recompute before the screen is rendered.
            aparelho.Tela.Type(campo, texto);
            aparelho.Tela.RunUntilIdle();
            return aparelho.Tela.Render();
        }

        /// <summary>
        /// Walks the logical tree depth-first with each element ahead of its children, so First
        /// finds the topmost matching control.
        /// </summary>
        static IEnumerable<Element> Elementos(Element e) => e.LogicalChildren.SelectMany(Elementos).Prepend(e);

        [Fact]
        public void Preço_do_aplicativo_e_do_grupo_das_famílias_unidas_muda_o_catálogo_e_volta_ao_sugerido()
        {
            using var aparelho = NoMenu("Configurações", "Configurar preço do aplicativo", "Para todo o Aplicativo");
            // An out-of-range percentage colours the first Entry with CorSecundaria, which is read
            // before the valid 10,00 replaces it.
            Digitar(aparelho, 7, "150,00");
            var corInválida = Elementos(Application.Current.MainPage).OfType<Entry>().First().TextColor;
            Digitar(aparelho, 7, "10,00");
            aparelho.Tela.Tap(9); // R$ para baixo
            Digitar(aparelho, 10, "5,00");
            aparelho.Tocar("Salvar Configuração");
            var configurados = aparelho.Tocar("Alterar");
            // This group adjustment produces the rows for family 8 group 14 and family 11 group 28
            // that the server holds alongside the app-wide row.
            aparelho.Tocar("Rhodium / Rhodium negro");
            Digitar(aparelho, 11, "10,00"); // Anéis, R$ para cima
            aparelho.Tocar("Salvar Configuração");
            aparelho.Tocar("Alterar");
            var catálogo = Abrir(aparelho, "Catálogo");
            // Returning to the suggested price deactivates all three configurations, and the wait
            // below checks the server until none is active.
            Abrir(aparelho, "Configurações", "Configurar preço do aplicativo", "Voltar ao preço sugerido Eldavo");
            var sugerido = aparelho.Tocar("Alterar");
            ClientesTests.Até(aparelho, () => NoServidor(aparelho, "configuracoesPreco").Count == 3
                && NoServidor(aparelho, "configuracoesPreco").Values.All(c => !c.Valor<bool>("ativo")));
            var catálogoSugerido = Abrir(aparelho, "Catálogo");

            Assert.Equal(Application.Current.Resources["CorSecundaria"], corInválida);
            Assert.Contains("- Para todo o Aplicativo | Preço Alterado", configurados);
            Assert.Contains("- Cód. 101001 | Disponível | R$ 93,89", catálogo); // 89,90 + 10 % - 5,00
            Assert.Contains("- Cód. 101001 | Disponível | R$ 103,89", catálogo); // ródio: + 10,00 nos anéis
            Assert.Contains("- Cód. 101005 | Disponível | R$ 147,89", catálogo); // ródio negro: 129,90 + 10 % - 5,00 + 10,00
            Assert.Contains("Você está trabalhando com os preços sugeridos pela Eldavo", sugerido);
            Assert.Contains("- Cód. 101005 | Disponível | R$ 129,90", catálogoSugerido);
            // The app-wide row has a null family and group, and OrderBy places it first.
            Assert.Equal(new (int?, int?)[] { (null, null), (8, 14), (11, 28) },
                NoServidor(aparelho, "configuracoesPreco").Values.Select(c => (c.Valor<int?>("codigoFamilia"), c.Valor<int?>("codigoGrupo"))).OrderBy(c => c.Item1));
            using var banco = aparelho.Banco();
            Assert.All(banco.Table<ConfiguraçãoPreço>().ToList(), c => Assert.False(c.Ativo || c.SincronizaçãoPendente));
            Assert.Empty(aparelho.Tela.Errors);
        }

        [Fact]
        public void Preço_de_um_produto_guardado_como_rascunho_salvo_no_catálogo_e_excluído()
        {
            using var aparelho = NoMenu("Configurações", "Configurar preço do Produto", "Configurar preço");
            BuscarAnel(aparelho, "101003");
            // Percentage and reais are typed and the page is left with Back without saving.
            // Reopening the same product must restore both as a draft.
            Digitar(aparelho, 6, "10,0");
            Digitar(aparelho, 9, "2,00");
            aparelho.Tela.Back();
            aparelho.Tocar("Configurar preço");
            var rascunho = BuscarAnel(aparelho, "101003");
            aparelho.Tocar("Salvar configuração");
            var lista = aparelho.Tocar("Salvar");
            var reaberta = aparelho.Tocar("Cód. 101003");
            var alterada = Digitar(aparelho, 9, "3,00");
            aparelho.Tocar("Salvar configuração");
            var listaAlterada = aparelho.Tocar("Salvar");
            // Polls until the server row carries the 3,00 reais before the catalog is checked.
            ClientesTests.Até(aparelho, () => NoServidor(aparelho, "configuracoesPrecoProdutos").Values.Any(c => c.Valor<decimal>("descontoEmReais") == 3));
            var catálogo = Abrir(aparelho, "Catálogo");
            // Deleting only deactivates the setting. The server still has a single row for product
            // 101003 colour 3, and the local row is inactive.
            Abrir(aparelho, "Configurações", "Configurar preço do Produto", "Excluir configuração preço do produto");
            var excluída = aparelho.Tocar("Excluir");
            ClientesTests.Até(aparelho, () => NoServidor(aparelho, "configuracoesPrecoProdutos").Values.All(c => !c.Valor<bool>("ativo")));

            Assert.Contains("<0,0: 10,0>", rascunho);
            Assert.Contains("<0,0: 2,00>", rascunho);
            Assert.Contains("R$ 56,41", rascunho); // 64,90 - 10 % - 2,00
            Assert.Contains("Cód. 101003 | De : R$ 64,90 | Por : | R$ 56,41", lista);
            Assert.Contains("R$ 64,90", reaberta); // o preço sem a configuração do produto, que a página aplica uma vez só
            Assert.Contains("R$ 56,41", reaberta);
            Assert.Contains("R$ 55,41", alterada); // 64,90 - 10 % - 3,00
            Assert.Contains("Cód. 101003 | De : R$ 64,90 | Por : | R$ 55,41", listaAlterada);
            Assert.Contains("- Cód. 101003 | Disponível | R$ 55,41", catálogo);
            Assert.Contains("Você ainda não criou nenhuma configuração de preço de produto.", excluída);
            var noServidor = NoServidor(aparelho, "configuracoesPrecoProdutos").Values.Single();
            Assert.Equal((101003, 3), (noServidor.Valor<int>("codigoProduto"), noServidor.Valor<int>("codigoCor")));
            using var banco = aparelho.Banco();
            Assert.False(banco.Table<ConfiguraçãoPreçoProduto>().Single().Ativo);
            Assert.Empty(aparelho.Tela.Errors);
        }

        [Fact]
        public void Promoção_por_terminar_pergunta_no_menu_volta_como_rascunho_e_é_salva()
        {
            using var aparelho = NoMenu("Promoções", "Criar nova promoção");
            BuscarAnel(aparelho, "101004");
            Digitar(aparelho, 6, "20,0");
            // Leaving with Back keeps the half-filled promotion in progress, so opening the
            // catalog asks first. Não declines giving up, and the promotion returns as a draft.
            aparelho.Tela.Back();
            var desistir = Abrir(aparelho, "Catálogo");
            aparelho.Tocar("Não");
            aparelho.Tocar("Criar nova promoção");
            var rascunho = BuscarAnel(aparelho, "101004");
            // Taking 5,00 reais off the 31,92 left after 20 % gives 26,92.
            var promoção = Digitar(aparelho, 9, "5,00");
            aparelho.Tocar("Salvar promoção");
            aparelho.Tocar("Salvar");
            ClientesTests.Até(aparelho, () => NoServidor(aparelho, "produtoPromocoes").Count == 1);
            var catálogo = Abrir(aparelho, "Catálogo");

            Assert.Contains("Desistir da promoção", desistir);
            Assert.Contains("<0,0: 20,0>", rascunho);
            Assert.Contains("R$ 31,92", rascunho); // 39,90 - 20 %
            Assert.Contains("R$ 26,92", promoção);
            Assert.StartsWith("== Produtos e preços ==", catálogo);
            var noServidor = NoServidor(aparelho, "produtoPromocoes").Values.Single();
            // The server row must carry product, colour, both discounts and the active flag, and
            // the local row must no longer be pending sync.
            Assert.Equal((101004, 1, 20m, 5m, true), (noServidor.Valor<int>("codigoProduto"), noServidor.Valor<int>("codigoCor"),
                noServidor.Valor<decimal>("descontoEmPercentual"), noServidor.Valor<decimal>("descontoEmReais"), noServidor.Valor<bool>("ativo")));
            using var banco = aparelho.Banco();
            Assert.False(banco.Table<ProdutoPromoção>().Single().SincronizaçãoPendente);
            Assert.Empty(aparelho.Tela.Errors);
        }

        // O preço do aplicativo (percentual, depois valor, cada um com seu sinal) e o do grupo do produto se somam; as inativas não
        // contam (nem a de um grupo zerado), o preço não fica negativo, e a configuração do produto (desconto em R$ e em % do preço já configurado) vem por último.
        [Fact]
        public void Preço_soma_aplicativo_e_grupo_e_a_configuração_do_produto_vale_por_último()
        {
            // Configurations are inserted straight into the local database after login, without
            // the UI. The product setting carries the consultant's sub as its owner.
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            var consultora = (string)aparelho.DadosDoServidor.Consultora["sub"];
            using (var banco = aparelho.Banco())
            {
                banco.InsertAll(new[]
                {
                    new ConfiguraçãoPreço { PercentualReajuste = 50, ValorReajuste = 50, Ativo = false },
                    new ConfiguraçãoPreço { PercentualReajuste = 10, ValorReajuste = -5, Ativo = true },
                    new ConfiguraçãoPreço { CodigoFamilia = 1, CodigoGrupo = 1, PercentualReajuste = 20, Ativo = true },
                    new ConfiguraçãoPreço { CodigoFamilia = 1, CodigoGrupo = 2, PercentualReajuste = 30, Ativo = false },
                    new ConfiguraçãoPreço { CodigoFamilia = 8, CodigoGrupo = 15, PercentualReajuste = -10, ValorReajuste = 1, Ativo = true },
                    new ConfiguraçãoPreço { CodigoFamilia = 11, CodigoGrupo = 28, ValorReajuste = -200, Ativo = true },
                });
                banco.Insert(new ConfiguraçãoPreçoProduto { Id = Guid.NewGuid(), CódigoProduto = 101003, CódigoCor = 3, DescontoEmPercentual = 10, DescontoEmReais = 2, Ativo = true, IdUsuário = consultora });
            }

            // Prices are read before the group is zeroed, so every assertion except zerado sees
            // all the rows above.
            var preços = CatalogoTests.Repositório(r => r.ObterProdutos(1, 50)).ToDictionary(p => p.Id, p => p.PreçoFinalCalculado);
            // Um grupo zerado na página de grupos é inativado.
            Task.Run(() => PrismContainerExtension.Current.Resolve<IConfiguraçõesRepositório>().InativarConfiguraçãoPreçoPorGrupoEFamilia(15, 8)).Wait();
            // O repositório grava as linhas depois de devolver a tarefa: espera o preço sem o grupo.
            decimal? zerado = null;
            ClientesTests.Até(aparelho, () => (zerado = CatalogoTests.Repositório(r => r.ObterProdutos(1, 50)).Single(p => p.Id == 10200202).PreçoFinalCalculado) == 34.90m * 1.1m - 5);

            // Worked: 89,90 × 1,1 = 98,89, minus 5 gives 93,89, and the +20 % of family 1 group 1
            // brings it to 112,668.
            Assert.Equal((89.90m * 1.1m - 5) * 1.2m, preços[10100101]); // aplicativo e grupo
            Assert.Equal(54.90m * 1.1m - 5, preços[10200101]); // grupo inativo
            // Worked: 34,90 × 1,1 − 5 = 33,39, then × 0,9 = 30,051, then + 1 = 31,051.
            Assert.Equal((34.90m * 1.1m - 5) * 0.9m + 1, preços[10200202]); // grupo para baixo em %, para cima em R$
            Assert.Equal(34.90m * 1.1m - 5, zerado);
            // Family 11 group 28 takes 200 off, which would go below zero, so the price stops at
            // 0.
            Assert.Equal(0, preços[10100504]); // nunca negativo
            var configurado = (64.90m * 1.1m - 5) * 1.2m;
            // The product's discount applies to the already configured price: 79,668 − 2 − 7,9668
            // = 69,7012.
            Assert.Equal(configurado - 2 - configurado * 0.1m, preços[10100303]); // o do produto por último
        }

        // A promoção tira o % e depois os R$ do preço do produto; mais de 100 % ou R$ além do que sobra não se salvam.
        [Theory]
        [InlineData(10, 5, 53.41, "")]
        [InlineData(0, 0, 64.90, "nada")]
        [InlineData(150, 0, -32.45, "%")]
        [InlineData(10, 60, -1.59, "R$")]
        public void Preço_da_promoção_tira_porcentagem_e_reais_e_recusa_desconto_além_do_preço(int porcentagem, int reais, double preço, string recusa)
        {
            // Null dependencies suffice because only computed properties are read.
            var promoção = new PromoçãoPageViewModel(null, null, null, null, null, null, null, null)
            {
                Produto = new ProdutoViewModel { PreçoOriginal = 64.90m },
                ValorDescontoEmPorcentagem = porcentagem,
                ValorDescontoEmReais = reais,
            };

            // Worked rows: 64,90 − 10 % = 58,41, then − 5 = 53,41. The 150 % row gives −32,45 and
            // the 10 % with 60 reais row gives −1,59, and both are refused.
            Assert.Equal((decimal)preço, promoção.ValorFinalPromoção);
            Assert.Equal(recusa == "", promoção.BotãoSalvarEstáHabilitado);
            // Each refusal flags only the field that caused it, so at most one flag is true per
            // row.
            Assert.Equal((recusa == "%", recusa == "R$"), (promoção.ValorDescontoPorcentagemÉInvalido, promoção.ValorDescontoReaisÉInvalido));
        }
    }
}

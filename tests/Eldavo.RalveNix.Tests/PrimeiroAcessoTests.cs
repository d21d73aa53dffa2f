/*
 * Drives the app's first-use path against a server whose data each test can inspect, and whose
 * pipeline or services a test can change through the hook passed to Aparelho. Most tests log in
 * with Entrar, move through screens by tapping labels and waiting for rendered text, then compare
 * the local database, stored values, Preferences and downloaded files with the server's data. The
 * sync tests skip the screens: they resolve repositories and synchronizers from the Prism
 * container, run them inside Task.Run(...).Wait(), and read the results through a separate
 * database connection taken with Banco.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Services.Sincronizacao;
using EldavoApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.JsonWebTokens;
using Prism.DryIoc;
using Prism.Ioc;
using Xamarin.Essentials;
using Xunit;

namespace Eldavo.RalveNix.Tests
{
    // Login, primeira sincronização, tutorial e tela inicial da primeira vez que a consultora abre o app, e as regras em que se apoiam.
    public class PrimeiroAcessoTests
    {
        [Fact]
        public void Login_guarda_a_consultora_o_distribuidor_e_o_numero_da_instalacao()
        {
            using var aparelho = new Aparelho();
            var tela = aparelho.Entrar();

            Assert.Contains("[PULAR]", tela);
            // The stored access token is a JWT, so it is parsed and its subject must equal the
            // server's consultant sub claim.
            Assert.Equal((string)aparelho.DadosDoServidor.Consultora["sub"], new JsonWebToken(aparelho.Guardado("AccessToken")).Subject);
            Assert.Contains("\"nickname\":\"Mari\"", aparelho.Guardado("UserInfo"));
            Assert.Equal("Campinas", Preferences.Get("DistribuidorCidade", ""));
            Assert.Equal(1, Preferences.Get("NumeroInstalcaoApp", 0));
            Assert.Empty(aparelho.Tela.Errors);
        }

        [Fact]
        public void Primeira_sincronizacao_baixa_o_catalogo_e_as_fotos_mostrando_o_progresso()
        {
            // Collects every image path the server is asked for; the bag is concurrent because
            // requests can arrive on several threads at once.
            var fotosPedidas = new ConcurrentBag<string>();
            // Left unset, so each image request blocks in the middleware below and the sync stays
            // at the download step long enough for the progress screen to be captured.
            var liberarFotos = new ManualResetEventSlim();
            using var aparelho = new Aparelho(servidor => servidor.Use(async (contexto, próximo) =>
            {
                if (contexto.Request.Path.StartsWithSegments("/api-imagens"))
                {
                    fotosPedidas.Add(contexto.Request.Path);
                    // The hold is capped at 30 seconds, after which the request continues anyway,
                    // so a run that never reaches Set still ends.
                    await Task.Run(() => liberarFotos.Wait(TimeSpan.FromSeconds(30)));
                }
                await próximo();
            }));
            aparelho.Tocar("Entrar");
            // With every download held, the progress text reads zero of the product count, for
            // example 0 de 12 when the server has 12 products.
            var duranteAsFotos = aparelho.Esperar("Carregando Produtos");
            liberarFotos.Set();
            // Releasing the images lets the sync finish, and the tutorial's skip button appearing
            // marks its end.
            var depois = aparelho.Esperar("[PULAR]");

            Assert.Contains("Carregando Produtos", duranteAsFotos);
            Assert.Contains("0 de " + aparelho.DadosDoServidor.Produtos.Count(), duranteAsFotos);
            Assert.Contains("[PULAR]", depois);
            var servidor = aparelho.DadosDoServidor;
            using var banco = aparelho.Banco();
            // Counts the rows of one local table; the name is interpolated because SQL parameters
            // cannot stand for table names.
            int Linhas(string tabela) => banco.ExecuteScalar<int>($"select count(*) from {tabela}");
            Assert.Equal(servidor.Produtos.Count(), Linhas("Produtos"));
            // Each element of a product's subProdutos, produtosAcessorios and produtosRelacionados
            // arrays becomes one row in the size, accessory and similar tables, so each expected
            // count is a sum over all products.
            Assert.Equal(servidor.Produtos.Sum(p => p["subProdutos"].AsArray().Count), Linhas("ProdutoTamanhos"));
            Assert.Equal(servidor.Produtos.Sum(p => p["produtosAcessorios"].AsArray().Count), Linhas("ProdutoAcessorios"));
            Assert.Equal(servidor.Produtos.Sum(p => p["produtosRelacionados"].AsArray().Count), Linhas("ProdutoSimilares"));
            // Only campaigns flagged ativo become collections.
            Assert.Equal(servidor.Lista("campanhas").Count(c => (bool)c["ativo"]), Linhas("Colecoes"));
            Assert.Equal(servidor.Lista("familias").Count(), Linhas("Familias"));
            Assert.Equal(servidor.Lista("grupos").Count(), Linhas("Grupos"));
            Assert.Equal(servidor.Lista("cores").Count(), Linhas("CoresLetrasSantos"));
            // An empty image sync table means the download queue was fully drained.
            Assert.Equal(0, Linhas("ProdutoImagemSync"));
            // Distinct counts each download path once, so every product must have had its own
            // /api-imagens/baixa/ request, and the next check expects one saved file per product.
            Assert.Equal(servidor.Produtos.Count(), fotosPedidas.Distinct().Count(f => f.StartsWith("/api-imagens/baixa/")));
            Assert.Equal(servidor.Produtos.Count(), Directory.GetFiles(Path.Combine(aparelho.Pasta, "Imagens", "catalogo")).Length);
            // The first-run marker holds today's local date as a two-digit day followed by a
            // two-digit month.
            Assert.Equal(DateTime.Now.ToString("ddMM"), Preferences.Get("PrimeiraExecuçao", ""));
        }

        // A foto que o servidor não tem (404) sai da fila: a sincronização termina com as outras.
        [Fact]
        public void Foto_que_falta_no_servidor_nao_prende_a_primeira_sincronizacao()
        {
            using var aparelho = new Aparelho(servidor => servidor.Use(async (contexto, próximo) =>
            {
                // Any download path that starts with this code gets a 404, and the request stops
                // here without reaching the rest of the pipeline.
                if (contexto.Request.Path.Value.StartsWith("/api-imagens/baixa/102002"))
                    contexto.Response.StatusCode = StatusCodes.Status404NotFound;
                else
                    await próximo();
            }));
            var tela = aparelho.Entrar();

            Assert.Contains("[PULAR]", tela);
            using var banco = aparelho.Banco();
            Assert.Equal(0, banco.ExecuteScalar<int>("select count(*) from ProdutoImagemSync"));
            // Exactly one product's file is expected to be missing, the one refused above, while
            // every other image is saved.
            Assert.Equal(aparelho.DadosDoServidor.Produtos.Count() - 1, Directory.GetFiles(Path.Combine(aparelho.Pasta, "Imagens", "catalogo")).Length);
        }

        [Fact]
        public void Tutorial_leva_a_tela_inicial_e_o_banner_abre_o_catalogo_filtrado()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            var início = aparelho.Tocar("PULAR");
            var catálogo = aparelho.Tocar("Coleção Primavera");

            Assert.StartsWith("== Início ==", início);
            foreach (var destaque in aparelho.DadosDoServidor.Raiz["paginaInicial"]["destaques"].AsArray())
                Assert.Contains("- " + destaque["texto"], início);
            Assert.True(Preferences.Get("TutorialJáFoiExibido", false));
            Assert.Contains("Resultados do filtro", catálogo);
            // The filtered catalog is expected to hold the products whose codigoCampanha is 10.
            var daCampanha = aparelho.DadosDoServidor.Produtos.Where(p => (int)p["codigoCampanha"] == 10).Select(p => p["codigoProduto"].ToString());
            // Every code shown after Cód. on the screen is extracted and both lists are sorted, so
            // the screen must show exactly the campaign's products, in any order.
            Assert.Equal(daCampanha.OrderBy(c => c), Regex.Matches(catálogo, @"Cód\. (\d+)").Select(m => m.Groups[1].Value).OrderBy(c => c));
            Assert.Empty(aparelho.Tela.Errors);
        }

        // Com o token válido o app entra sem novo login; vencido, volta ao login.
        [Fact]
        public void Token_valido_reabre_o_app_sem_login_e_token_vencido_volta_ao_login()
        {
            // The token lifetime on the server's issuer is cut to 10 seconds, so the test can wait
            // for expiry.
            using var aparelho = new Aparelho(servidor => ((EmissorDeTokens)servidor.Services.GetService(typeof(EmissorDeTokens))).Validade = TimeSpan.FromSeconds(10));
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            var token = aparelho.Guardado("AccessToken");
            aparelho.Fechar();

            aparelho.Abrir();
            // A abertura termina com a pesquisa na tela; fechar antes deixaria esse passo cair na abertura seguinte.
            var comTokenVálido = aparelho.Esperar("O que você acha do aplicativo?");
            aparelho.Fechar();
            // Sleeps until the token's expiry plus one second of margin; if the token has already
            // expired, there is no wait.
            var espera = new JsonWebToken(token).ValidTo - DateTime.UtcNow;
            if (espera > TimeSpan.Zero)
                Thread.Sleep(espera + TimeSpan.FromSeconds(1));
            aparelho.Abrir();

            // Only the first reopening, made with a valid token, stays off the login screen; the
            // second, after expiry, shows the Entrar button.
            Assert.DoesNotContain("[Entrar]", comTokenVálido);
            Assert.Contains("[Entrar]", aparelho.Tela.Render());
            // The stored token is still the one issued at login, so reopening with an expired
            // token did not replace it.
            Assert.Equal(token, aparelho.Guardado("AccessToken"));
        }

        // Primeiro recebe do servidor o que mudou depois da maior rowVersion local, depois envia os registros pendentes
        // e guarda a rowVersion que o servidor deu a cada um.
        [Fact]
        public void Sincronizacao_recebe_os_clientes_do_servidor_e_envia_os_novos_com_a_rowVersion_dada()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            var servidor = aparelho.DadosDoServidor;
            var consultora = (string)servidor.Consultora["sub"];
            var doTablet = Guid.NewGuid();
            // A client is written straight into the server's data for this consultant, as if
            // created on another device; it takes its rowVersion before the local client is sent,
            // and the ordinal comparison at the end relies on that order.
            servidor.Linhas(consultora, "clientes")[doTablet.ToString()] = JsonNode.Parse(
                $"{{\"id\":\"{doTablet}\",\"nome\":\"Cliente do tablet\",\"ativo\":true,\"rowVersion\":\"{servidor.ProximaRowVersion()}\"}}").AsObject();
            var container = PrismContainerExtension.Current;
            var doCelular = new Cliente { Nome = "Cliente do celular" };
            // doCelular.Id is read later to find the uploaded row on the server, so it has to be
            // set before the insert.
            doCelular.TentarPreencherId();
            doCelular.AtualizarDadosDeSincronização();
            // Como os jobs do Quartz: fora da thread principal do app.
            Task.Run(async () =>
            {
                await container.Resolve<IClientesRepositório>().InserirCliente(doCelular);
                await container.Resolve<SincronizadorDeEntidades<Cliente, ClienteDTO>>().SincronizarEntidade();
            }).Wait();

            using var banco = aparelho.Banco();
            // Keyed by name; the two clients have distinct names.
            var locais = banco.Table<Cliente>().ToList().ToDictionary(c => c.Nome);
            var enviado = servidor.Linhas(consultora, "clientes")[doCelular.Id.ToString()];
            Assert.Equal((string)enviado["rowVersion"], locais["Cliente do celular"].RowVersion);
            Assert.False(locais["Cliente do celular"].SincronizaçãoPendente);
            // The downloaded client is stored with the consultant's id as its IdUsuário.
            Assert.Equal(consultora, locais["Cliente do tablet"].IdUsuário);
            // Ordinal string comparison: the rowVersion given to the uploaded client sorts after
            // the one the tablet client received earlier.
            Assert.True(string.CompareOrdinal(locais["Cliente do celular"].RowVersion, locais["Cliente do tablet"].RowVersion) > 0);
        }

        // O catálogo vem em páginas de 50, cada uma depois do maior codigoSync guardado; depois, só o que mudou.
        [Fact]
        public void Sincronizacao_de_produtos_pagina_pelo_codigoSync()
        {
            var dados = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "dados.json")));
            var produtos = dados["produtos"].AsArray();
            var n = produtos.Count;
            // ToList takes a snapshot, so the copies appended to the same array are not enumerated
            // and copied again.
            foreach (var original in produtos.ToList())
            {
                var cópia = original.DeepClone();
                // The offsets keep each copy's ids and codes apart from its original's; codigoSync
                // is shifted by n, so with n = 40 an original at 7 gets a copy at 47.
                cópia["produtoId"] = (long)original["produtoId"] + 90000000;
                cópia["codigoProduto"] = (long)original["codigoProduto"] + 900000;
                cópia["codigoSync"] = (int)original["codigoSync"] + n;
                produtos.Add(cópia);
            }
            // The enlarged catalog goes to a temporary file that the server loads as its data.
            var arquivo = Path.GetTempFileName();
            File.WriteAllText(arquivo, dados.ToJsonString());
            using var aparelho = new Aparelho(dadosDoServidor: arquivo);
            aparelho.Entrar();
            using var banco = aparelho.Banco();
            var baixados = banco.ExecuteScalar<int>("select count(*) from Produtos");
            var alterado = aparelho.DadosDoServidor.Produtos.First();
            // Price and codigoSync of one product are changed on the server after the first
            // download, then the product sync runs again.
            alterado["preco"] = 95.5;
            alterado["codigoSync"] = 2 * n + 1;

            Task.Run(() => PrismContainerExtension.Current.Resolve<ISincronizadorDeProdutos>().SincronizarProdutos()).Wait();

            // All 2n products arrive on the first login, across as many pages as that takes.
            Assert.Equal(2 * n, baixados);
            // The count stays at 2n while the price changes, so the changed product updates its
            // existing row instead of adding a new one.
            Assert.Equal(2 * n, banco.ExecuteScalar<int>("select count(*) from Produtos"));
            Assert.Equal(95.5, banco.ExecuteScalar<double>("select Preco from Produtos where Id = ?", (long)alterado["produtoId"]));
        }
    }
}

/*
 * End-to-end tests of the sync options: a forced full sync from Configurações, the product sync
 * restricted to Wi-Fi, and the sync that runs on returning to the app. Each test logs in and skips
 * the tutorial, then changes data on the fake server. It triggers the sync through the screens or
 * by resolving ISincronizadorDeProdutos from the Prism container, and reads prices and client rows
 * back from the local database.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Services.Sincronizacao;
using EldavoApi;
using Microsoft.AspNetCore.Builder;
using Prism.DryIoc;
using Prism.Ioc;
using Xamarin.Essentials;
using Xunit;

namespace Eldavo.RalveNix.Tests
{
    // Forçar a sincronização, produtos só no Wi-Fi, sincronização em segundo plano.
    public class SincronizacaoTests
    {
        /// <summary>
        /// Local price of one product, read through a connection opened and disposed on each call.
        /// </summary>
        static double PreçoNoBanco(Aparelho aparelho, long id)
        {
            using var banco = aparelho.Banco();
            return banco.ExecuteScalar<double>("select Preco from Produtos where Id = ?", id);
        }

        [Fact]
        public void Forcar_sincronizacao_completa_baixa_de_novo_os_produtos_mudados_no_servidor()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            var produto = aparelho.DadosDoServidor.Produtos.First();
            produto["preco"] = 95.5; // o mesmo codigoSync: só a atualização completa o traz
            aparelho.Tocar("menu");
            aparelho.Tocar("Configurações");
            aparelho.Tocar("Forçar Sincronização");
            // Taps the toggle rendered as off, starts the sync and confirms it. Esperar then
            // returns the screen once "Finalizado em" appears.
            aparelho.Tocar("off");
            aparelho.Tocar("Sincronizar Agora");
            aparelho.Tocar("Sim");
            var fim = aparelho.Esperar("Finalizado em");

            // The completion text must carry today's date as dd/MM/yyyy. The product count must
            // equal the server's, so the full sync updated rows rather than adding them.
            Assert.Contains("Finalizado em " + DateTime.Now.ToString("dd/MM/yyyy"), fim);
            Assert.Equal(95.5, PreçoNoBanco(aparelho, (long)produto["produtoId"]));
            Assert.Equal(aparelho.DadosDoServidor.Produtos.Count(), aparelho.Banco().ExecuteScalar<int>("select count(*) from Produtos"));
        }

        [Fact]
        public void Com_so_wifi_ligado_os_produtos_nao_sincronizam_nos_dados_moveis()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            aparelho.Tocar("menu");
            aparelho.Tocar("Configurações");
            aparelho.Tocar("Internet do celular");
            // The screen after the tap is kept to check that the option now shows "(on)".
            var ligado = aparelho.Tocar("off");
            var produto = aparelho.DadosDoServidor.Produtos.First();
            produto["preco"] = 95.5;
            // codigoSync is set one above the largest on the server, so the change is newer than
            // everything already downloaded.
            produto["codigoSync"] = aparelho.DadosDoServidor.Produtos.Max(p => (int)p["codigoSync"]) + 1;
            void Sincronizar() => Task.Run(() => PrismContainerExtension.Current.Resolve<ISincronizadorDeProdutos>().SincronizarProdutos()).Wait();
            double nosDadosMóveis;
            // With only a cellular profile the sync must leave the old price. The finally restores
            // Wi-Fi even if the sync throws, because Connectivity is static and the second sync
            // below depends on it.
            try
            {
                Connectivity.ConnectionProfiles = new[] { ConnectionProfile.Cellular };
                Sincronizar();
                nosDadosMóveis = PreçoNoBanco(aparelho, (long)produto["produtoId"]);
            }
            finally { Connectivity.ConnectionProfiles = new[] { ConnectionProfile.WiFi }; }
            // The same sync on Wi-Fi must now bring the 95.5 price.
            Sincronizar();

            Assert.Contains("(on)", ligado);
            Assert.True(Preferences.Get("SincProdutosSomenteWiFi", false));
            Assert.NotEqual(95.5, nosDadosMóveis);
            Assert.Equal(95.5, PreçoNoBanco(aparelho, (long)produto["produtoId"]));
        }

        // Na volta ao app, os jobs do Quartz recebem o que outra instalação mudou e enviam o pendente; um envio
        // recusado fica pendente, e o aviso do catálogo diz isso até uma sincronização boa.
        [Fact]
        public void Na_volta_ao_app_recebe_o_que_outra_instalacao_mudou_e_o_envio_recusado_fica_pendente()
        {
            var recusar = true;
            // While recusar is true, every POST under /api/sincronizacao/clientes gets a 500
            // without reaching the handler. Setting it to false lets later sends through.
            using var aparelho = new Aparelho(servidor => servidor.Use(async (contexto, próximo) =>
            {
                if (recusar && contexto.Request.Method == "POST" && contexto.Request.Path.StartsWithSegments("/api/sincronizacao/clientes"))
                    contexto.Response.StatusCode = 500;
                else
                    await próximo();
            }));
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            var servidor = aparelho.DadosDoServidor;
            var consultora = (string)servidor.Consultora["sub"];
            aparelho.Tocar("menu");
            aparelho.Tocar("Clientes");
            aparelho.Tocar("Não");
            aparelho.Tocar("Adicionar cliente");
            // The input index comes from the rendered line "N. Nome", and the name is typed into
            // input N + 1. For example, a "4. Nome" line means typing into input 5.
            aparelho.Tela.Type(int.Parse(System.Text.RegularExpressions.Regex.Match(aparelho.Tela.Render(), @"(?m)^(\d+)\. Nome\r?$").Groups[1].Value) + 1, "Helena Prado");
            aparelho.Tocar("Salvar");
            aparelho.Tocar("menu");
            // The catalog opened while the send is refused must show the pending-records warning.
            var comAviso = aparelho.Tocar("Catálogo");
            var doTablet = Guid.NewGuid();
            servidor.Linhas(consultora, "clientes")[doTablet.ToString()] = JsonNode.Parse(
                $"{{\"id\":\"{doTablet}\",\"nome\":\"Cliente do tablet\",\"ativo\":true,\"rowVersion\":\"{servidor.ProximaRowVersion()}\"}}").AsObject();
            // Refusals stop before returning to the app, so the next send can succeed.
            recusar = false;
            aparelho.Tela.Home();
            // Runs the UI loop in 200 ms slices until the new client appears on the server or the
            // screen's Timeout passes. The assertions run either way.
            var fim = DateTime.UtcNow + aparelho.Tela.Timeout;
            while (!servidor.Linhas(consultora, "clientes").Values.Any(c => (string)c["nome"] == "Helena Prado") && DateTime.UtcNow < fim)
                aparelho.Tela.RunUntilIdle(TimeSpan.FromMilliseconds(200));
            aparelho.Tocar("menu");
            var semAviso = aparelho.Tocar("Catálogo");

            Assert.Contains("Existem registros pendentes de sincronização", comAviso);
            Assert.DoesNotContain("Existem registros pendentes de sincronização", semAviso);
            using var banco = aparelho.Banco();
            var clientes = banco.Table<Cliente>().ToList().ToDictionary(c => c.Nome);
            // After the good send, the local client is no longer pending and holds the server's
            // rowVersion, and the tablet client has arrived too.
            Assert.False(clientes["Helena Prado"].SincronizaçãoPendente);
            Assert.Equal((string)servidor.Linhas(consultora, "clientes")[clientes["Helena Prado"].Id.ToString()]["rowVersion"], clientes["Helena Prado"].RowVersion);
            Assert.True(clientes.ContainsKey("Cliente do tablet"));
        }
    }
}

/*
 * Drives the app through the Aparelho harness to check advertising, the side menu and its
 * leave-page guards, external links, server surveys, rating and update prompts, message
 * notifications, receivable reminders and the currency culture. Most tests start from
 * NaTelaInicial, then read rendered screens as text and assert on bracketed buttons and "== title
 * ==" headers. Reabrir closes and reopens the app, which is the moment advertising, surveys and
 * notifications are checked. Preferences and StoreInfo.VersãoNaLoja are process-wide state, so the
 * update test restores the store version in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Droid;
using Prism.DryIoc;
using Prism.Ioc;
using Xamarin.Essentials;
using Xamarin.Essentials.Implementation;
using Xamarin.Forms;
using Xunit;

namespace Eldavo.RalveNix.Tests
{
    // Publicidade, menu, links, avaliação/atualização/pesquisa, notificações, e as regras em que se apoiam.
    public class MenuTests
    {
        // Entra, passa o tutorial e fica na tela inicial; sem a pesquisa do servidor, salvo quando o teste a quer.
        static Aparelho NaTelaInicial(bool comPesquisa = false)
        {
            // Emptying the server's pesquisas array before login keeps a survey popup from
            // covering the home screen when a test reopens the app.
            var aparelho = new Aparelho();
            if (!comPesquisa)
                aparelho.DadosDoServidor.Raiz["pesquisas"].AsArray().Clear();
            aparelho.Entrar();
            // PULAR skips the tutorial shown right after login, leaving the app on the home
            // screen.
            aparelho.Tocar("PULAR");
            return aparelho;
        }

        static string Reabrir(Aparelho aparelho, string esperado)
        {
            // Closing and reopening runs the startup path again. Esperar then waits until the
            // expected text renders and returns that screen, so callers get the screen as it first
            // appeared.
            aparelho.Fechar();
            aparelho.Abrir();
            return aparelho.Esperar(esperado);
        }

        // Roda um método do app na thread principal, como a tela faria.
        static void NaThreadPrincipal(Aparelho aparelho, Func<Task> ação)
        {
            // BeginInvokeOnMainThread only queues the call. RunUntilIdle then pumps the simulated
            // UI so the async method and any popup it opens have run before the caller renders the
            // screen.
            Device.BeginInvokeOnMainThread(async () => await ação());
            aparelho.Tela.RunUntilIdle();
        }

        [Fact]
        public void Publicidade_aparece_ao_reabrir_fechar_leva_a_tela_inicial_e_nao_desejo_ver_a_esconde()
        {
            using var aparelho = NaTelaInicial();
            // The advertising opens as an image carousel whose first screen has no Fechar button.
            // Tapping Indicador 2 reaches the last image, which carries both Fechar and the
            // opt-out button.
            var publicidade = Reabrir(aparelho, "[Indicador 2]");
            var últimaImagem = aparelho.Tocar("Indicador 2");

            var fechada = aparelho.Tocar("Fechar");
            Reabrir(aparelho, "[Indicador 2]");
            aparelho.Tocar("Indicador 2");
            // After this opt-out, the next reopen must skip the advertising, so that reopen waits
            // for the home header instead of the indicator.
            aparelho.Tocar("Não desejo ver esta mensagem");
            var semPublicidade = Reabrir(aparelho, "== Início ==");

            Assert.DoesNotContain("[Fechar]", publicidade);
            Assert.Contains("[Não desejo ver esta mensagem]", últimaImagem);
            Assert.StartsWith("== Início ==", fechada);
            Assert.StartsWith("== Início ==", semPublicidade);
        }

        [Fact]
        public void Menu_abre_cada_pagina_pergunta_antes_de_deixar_venda_ou_promocao_e_sair_volta_ao_login()
        {
            using var aparelho = NaTelaInicial();
            var menu = aparelho.Tocar("menu");
            var páginas = new[]
            {
                ("Catálogo", "== Produtos e preços =="), ("Catálogos personalizados", "== Catálogos Personalizados =="),
                ("Minha maleta", "== Minha Maleta =="), ("Vendas", "== Vendas =="), ("Meu dinheiro", "== Meu Dinheiro =="),
                ("Compras", "== Compras Geral =="), ("Promoções", "== Promoções =="), ("Mensagens", "== Mensagens =="),
                ("Configurações", "== Configurações =="), ("Início", "== Início =="), ("Clientes", "Importar Contatos"),
            };
            // The menu tapped above serves index 0. Every later page needs the menu tapped again
            // first, because opening a page leaves the menu.
            var abertas = páginas.Select((p, i) => { if (i > 0) aparelho.Tocar("menu"); return aparelho.Tocar(p.Item1); }).ToList();
            // The Clientes entry is matched on Importar Contatos rather than a header, and Não
            // answers that screen before the menu is used again.
            aparelho.Tocar("Não");
            // Uma promoção por terminar (o que PromoçãoPage guarda ao sair dela) e a lista de promoções aberta pelo menu.
            aparelho.Tocar("menu");
            aparelho.Tocar("Promoções");
            // Any value under this key marks a promotion in progress, so "{}" is enough to make
            // leaving through the menu ask first. Choosing Desistir must delete the key, which is
            // asserted below.
            Preferences.Set("PromoçãoEmAndamento", "{}");
            aparelho.Tocar("menu");
            var deixarPromoção = aparelho.Tocar("Início");
            aparelho.Tocar("Desistir");
            aparelho.Tocar("menu");
            aparelho.Tocar("Vendas");
            // Opening Registro de Vendas starts a sale, so the next menu navigation asks before
            // leaving and offers Sair mesmo assim.
            aparelho.Tocar("Registro de Vendas");
            aparelho.Tocar("menu");
            var deixarVenda = aparelho.Tocar("Início");
            var início = aparelho.Tocar("Sair");
            aparelho.Tocar("menu");
            // Logging out opens the server's logout address in the browser, with the app's return
            // address URL-encoded. It then returns to the login screen with the access token and
            // the stored Cultura removed.
            var navegador = aparelho.Impresso("Sair");

            Assert.Contains("MARI", menu);
            Assert.Contains("Centro - Campinas", menu);
            Assert.Contains("Versão " + AppInfo.VersionString, menu);
            foreach (var (aberta, (_, título)) in abertas.Zip(páginas))
                Assert.Contains(título, aberta);
            Assert.Contains("Desistir da promoção", deixarPromoção);
            Assert.False(Preferences.ContainsKey("PromoçãoEmAndamento"));
            Assert.Contains("Sair mesmo assim", deixarVenda);
            Assert.StartsWith("== Início ==", início);
            Assert.Contains("[navegador] " + aparelho.Servidor.Urls.First() + "/login/logout/app%3a%2f%2fralvenix.example%2f", navegador);
            Assert.Contains("[Entrar]", aparelho.Tela.Render());
            Assert.Null(aparelho.Guardado("AccessToken"));
            Assert.False(Preferences.ContainsKey("Cultura"));
            // Logging in again must store a fresh token and bring back the advertising carousel.
            aparelho.Tocar("Entrar");
            Assert.Contains("[Indicador 1]", aparelho.Esperar("[Indicador 1]"));
            Assert.NotNull(aparelho.Guardado("AccessToken"));
        }

        [Fact]
        public void Links_do_menu_e_das_configuracoes_abrem_no_navegador()
        {
            using var aparelho = NaTelaInicial();
            aparelho.Tocar("menu");
            // The delegate form of Impresso captures everything printed while the taps run, so one
            // string holds one browser line per link.
            var impresso = Aparelho.Impresso(() =>
            {
                foreach (var link in new[] { "Academia", "RalveNix Web", "Loja virtual", "Site da consultora", "Configurações", "Entrar em Contato" })
                    aparelho.Tocar(link);
            });

            // There are six taps but only five URLs, because Configurações opens the settings page
            // that holds Entrar em Contato. The URLs are compared in tapping order.
            Assert.Equal(new[] { "http://academia.example/", "https://ralvenixweb.example/#/perfil/edit", "http://loja.example/",
                                 "http://siteconsultora.example/", "https://atendimento.example/hc/pt-br/requests/new" },
                Regex.Matches(impresso, @"\[navegador\] (\S+)").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void Pesquisa_do_servidor_aparece_ao_reabrir_e_responder_abre_o_link()
        {
            using var aparelho = NaTelaInicial(comPesquisa: true);
            // The first server survey supplies both the title expected in the popup and the link
            // the answer must open.
            var pesquisa = aparelho.DadosDoServidor.Lista("pesquisas").First();
            var popup = Reabrir(aparelho, "[RESPONDER AGORA]");
            var impresso = aparelho.Impresso("RESPONDER AGORA");

            Assert.StartsWith("== popup ==", popup);
            Assert.Contains((string)pesquisa["titulo"], popup);
            Assert.Contains("[navegador] " + pesquisa["link"], impresso);
            // Answering must also close the popup.
            Assert.DoesNotContain("== popup ==", aparelho.Tela.Render());
        }

        [Fact]
        public void Notificacao_de_mensagem_nao_lida_abre_a_mensagem()
        {
            using var aparelho = NaTelaInicial();
            // Reopening posts one notification for each unread message, each prefixed with the app
            // name. A message already read, such as Feriado de Carnaval, gets none.
            var notificações = Reabrir(aparelho, "[notificação]");
            aparelho.Tocar("RalveNix Eldavo: Semana das Pérolas");
            var mensagem = aparelho.Esperar("== Semana das Pérolas ==");

            foreach (var título in new[] { "Bem-vinda à Coleção Primavera", "Novo prazo de pedidos", "Semana das Pérolas" })
                Assert.Contains("[notificação] RalveNix Eldavo: " + título, notificações);
            Assert.DoesNotContain("Feriado de Carnaval", notificações);
            Assert.StartsWith("== Semana das Pérolas ==", mensagem);
            // Opening the notification must mark message 3 as read on the server for the logged-in
            // consultant's sub.
            Assert.Contains(3, aparelho.DadosDoServidor.MensagensLidas((string)aparelho.DadosDoServidor.Consultora["sub"]));
        }

        // Só fica guardada a publicidade dentro das datas; uma publicidade nova volta a aparecer.
        [Fact]
        public void Publicidade_vencida_nao_aparece_e_uma_nova_aparece()
        {
            using var aparelho = new Aparelho();
            aparelho.DadosDoServidor.Raiz["pesquisas"].AsArray().Clear();
            var publicidades = aparelho.DadosDoServidor.Raiz["publicidades"].AsArray();
            // With dataFim set to yesterday before login, the only advertising is already expired,
            // so it is not kept and the reopen lands on the home screen.
            publicidades[0]["dataFim"] = DateTime.Now.AddDays(-1);
            aparelho.Entrar();
            aparelho.Tocar("PULAR");
            var vencida = Reabrir(aparelho, "== Início ==");
            // A copy with a new id and a future end date is added while the app runs, and the next
            // reopen must fetch and show it.
            var nova = publicidades[0].DeepClone();
            nova["id"] = 2;
            nova["dataFim"] = DateTime.Now.AddDays(1);
            publicidades.Add(nova);
            var novaPublicidade = Reabrir(aparelho, "[Indicador 2]");

            Assert.StartsWith("== Início ==", vencida);
            Assert.Contains("[Indicador 2]", novaPublicidade);
        }

        // Avaliação: a primeira vez só marca, a seguinte mostra, "não avaliar" adia pelos dias da configuração.
        // Pesquisa: "já respondi" a esconde. Atualização: com versão nova na loja, uma vez por dia.
        [Fact]
        public void Datas_dos_popups_de_avaliacao_pesquisa_e_atualizacao()
        {
            using var aparelho = NaTelaInicial(comPesquisa: true);
            // The prompt service is resolved from the same container the app uses, so its popups
            // render on the harness screen.
            var loja = PrismContainerExtension.Current.Resolve<EldavoAppStoreLogger>();
            NaThreadPrincipal(aparelho, loja.MostrarPopUpDeAvaliação);
            var primeiraVez = aparelho.Tela.Render();
            NaThreadPrincipal(aparelho, loja.MostrarPopUpDeAvaliação);
            var avaliação = aparelho.Tela.Render();
            // Cancelar postpones the rating prompt, and the final assertion expects its next date
            // to be today plus 30 days.
            aparelho.Tocar("Cancelar");
            NaThreadPrincipal(aparelho, loja.MostrarPopUpDeAvaliação);
            var adiada = aparelho.Tela.Render();

            // Without a newer store version, the combined method shows the survey popup instead.
            NaThreadPrincipal(aparelho, loja.MostrarPopUpAtualizacaoOuPesquisa);
            var pesquisa = aparelho.Esperar("[RESPONDER AGORA]");
            aparelho.Tocar("Já respondi, não mostrar esta pesquisa novamente.");
            // Removing the next-survey date lifts the daily spacing, so only the "já respondi"
            // mark can keep the later call from showing the survey.
            Preferences.Remove("DataDoPróximoPopUpDePesquisa");
            NaThreadPrincipal(aparelho, loja.MostrarPopUpDePesquisa);
            var respondida = aparelho.Tela.Render();

            // Store version 99.0 is above the app's version, so the update popup takes precedence.
            // The static is reset in finally so other tests see no store version.
            StoreInfo.VersãoNaLoja = "99.0";
            try
            {
                NaThreadPrincipal(aparelho, loja.MostrarPopUpAtualizacaoOuPesquisa);
                var atualização = aparelho.Esperar("[ATUALIZAR AGORA]");
                var impresso = aparelho.Impresso("ATUALIZAR AGORA");
                // A second call on the same day must show nothing, as asserted next.
                NaThreadPrincipal(aparelho, loja.MostrarPopUpAtualizacaoOuPesquisa);

                Assert.Contains("Atualize o Aplicativo", atualização);
                Assert.Contains("[loja] https://play.google.com/store/apps/details?id=", impresso);
                Assert.DoesNotContain("== popup ==", aparelho.Tela.Render());
            }
            finally { StoreInfo.VersãoNaLoja = null; }

            Assert.DoesNotContain("== popup ==", primeiraVez);
            Assert.Contains("Avalie Nosso Aplicativo", avaliação);
            Assert.DoesNotContain("== popup ==", adiada);
            Assert.Equal(DateTime.Now.Date.AddDays(30), Preferences.Get("DataDoPróximoPopUpDeAvaliaçãoNaLoja", DateTime.MinValue).Date);
            Assert.Contains((string)aparelho.DadosDoServidor.Lista("pesquisas").First()["titulo"], pesquisa);
            Assert.DoesNotContain("== popup ==", respondida);
        }

        // O lembrete de um recebível sai ao meio-dia (hora local) da véspera do vencimento; o de um que vence hoje não sai.
        [Fact]
        public void Lembrete_do_recebivel_e_ao_meio_dia_da_vespera()
        {
            Environment.SetEnvironmentVariable("ELDAVO_DADOS", Directory.CreateTempSubdirectory("eldavo-").FullName);
            var gerenciador = new GerenciadorQueGuarda();
            // Registering GerenciadorQueGuarda as the singleton makes scheduled notifications get
            // recorded instead of shown.
            DependencyService.RegisterSingleton<IGerenciadorNotificacoes>(gerenciador);
            var preferências = new PreferencesImplementation();
            // The reminder setting is switched on in the same preferences instance the notifier
            // receives.
            preferências.Set("NotificacoesRecebiveis", true);
            var notificador = new NotificadorRecebíveis(preferências, null);
            // Worked case: the due date is three days ahead at 09:00, so the reminder is expected
            // at 12:00 local time two days from today, the eve of the due date.
            var vencimento = DateTime.Today.AddDays(3).AddHours(9);

            notificador.GerarNotificaçãoParaRecebível(new VendaRecebível { DataRecebimento = vencimento }).Wait();
            // A receivable due today at 15:00 has no eve left, so Assert.Single below also proves
            // this call sent nothing.
            notificador.GerarNotificaçãoParaRecebível(new VendaRecebível { DataRecebimento = DateTime.Today.AddHours(15) }).Wait();

            var (página, quando) = Assert.Single(gerenciador.Enviadas);
            Assert.Equal("ContasAReceberPage", página);
            // The time is handed over in UTC, and converting it back to local time must give noon.
            Assert.Equal(DateTimeKind.Utc, quando.Kind);
            Assert.Equal(DateTime.Today.AddDays(2).AddHours(12), quando.ToLocalTime());
        }

        // A loja virtual segue a moeda do distribuidor, guardada na primeira vez até o logout.
        [Fact]
        public void Cultura_da_moeda_vem_do_servidor_uma_vez_e_escolhe_a_loja_virtual()
        {
            using var aparelho = NaTelaInicial();
            var distribuidor = aparelho.DadosDoServidor.Raiz["distribuidor"];
            var loja = PrismContainerExtension.Current.Resolve<EldavoAppStoreLogger>();
            // Cultura is cleared so the next call has to read the currency from the server.
            Preferences.Remove("Cultura");
            distribuidor["moeda"] = "en-US";
            var americana = Task.Run(loja.ObterCulturaMoeda).Result;
            distribuidor["moeda"] = "pt-BR";
            // The server now says pt-BR, but the culture was already stored as en-US. Both calls
            // return false, and the preference keeps en-US.
            var guardada = Task.Run(loja.ObterCulturaMoeda).Result;
            aparelho.Tocar("menu");
            aparelho.Tocar("Início");
            aparelho.Tocar("menu");
            // With en-US stored, the Loja virtual link opens the US store address.
            var impresso = aparelho.Impresso("Loja virtual");

            Assert.False(americana);
            Assert.False(guardada);
            Assert.Equal("en-US", Preferences.Get("Cultura", ""));
            Assert.Contains("[navegador] https://usa-store.example/", impresso);
        }

        /// <summary>
        /// Test double that keeps the page and time of each scheduled notification.
        /// notifyTime.Value throws if a notification arrives without a time.
        /// </summary>
        internal sealed class GerenciadorQueGuarda : IGerenciadorNotificacoes
        {
            public System.Collections.Generic.List<(string, DateTime)> Enviadas { get; } = new();
            public event EventHandler NotificacaoRecebida;
            public void Initialize() { }
            public void EnviarNotificacao(string title, string message, string page, DateTime? notifyTime = null, string param = null) => Enviadas.Add((page, notifyTime.Value));
            public void ReceberNotificacao(string title, string message, string page, string param) => NotificacaoRecebida?.Invoke(this, EventArgs.Empty);
        }
    }
}

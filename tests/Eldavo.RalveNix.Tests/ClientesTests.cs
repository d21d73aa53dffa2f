/*
 * Runs the client screens and the contact import end to end through an Aparelho, then checks local
 * client rows against the server's rows for the logged-in consultora. Digitar finds a form field
 * by its label. Até, which the other test classes also use, waits for background sync to reach the
 * server. The last two tests skip the screens: one calls the phone normalization directly, and the
 * other edits a server row and runs the client synchronizer from the Prism container.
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
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Models.Extensions;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Services.Sincronizacao;
using EldavoApi;
using Plugin.ContactService.Shared;
using Prism.DryIoc;
using Prism.Ioc;
using Xunit;

namespace Eldavo.RalveNix.Tests
{
    // Clientes e importação de contatos, e as regras em que se apoiam.
    public class ClientesTests
    {
        // Os campos do cadastro não têm placeholder: digita no campo logo abaixo do rótulo.
        static string Digitar(Aparelho aparelho, string rótulo, string texto)
        {
            // Finds the numbered line that is exactly the label and types into the next numbered
            // element, the entry under that label; the label is placed into the pattern as it is.
            var n = int.Parse(Regex.Match(aparelho.Tela.Render(), $@"(?m)^(\d+)\. {rótulo}\r?$").Groups[1].Value);
            aparelho.Tela.Type(n + 1, texto);
            return aparelho.Tela.Render();
        }

        // A sincronização roda nos jobs do Quartz, fora da tela: espera o servidor ter o que se espera.
        internal static void Até(Aparelho aparelho, Func<bool> condição)
        {
            // Polls until the condition holds or Tela.Timeout runs out, running the screen loop in
            // 200 ms slices so background jobs can progress; on timeout it returns quietly and the
            // caller's own assertions fail.
            var fim = DateTime.UtcNow + aparelho.Tela.Timeout;
            while (!condição() && DateTime.UtcNow < fim)
                aparelho.Tela.RunUntilIdle(TimeSpan.FromMilliseconds(200));
        }

        /// <summary>
        /// Returns the logged-in consultora's client rows on the server, keyed by id string.
        /// </summary>
        static Dictionary<string, JsonObject> ClientesNoServidor(Aparelho aparelho) =>
            aparelho.DadosDoServidor.Linhas((string)aparelho.DadosDoServidor.Consultora["sub"], "clientes");

        [Fact]
        public void Cliente_cadastrado_validado_buscado_editado_e_excluído_chega_ao_servidor()
        {
            using var aparelho = new Aparelho();
            // After login the server holds a single client, Fernanda; the sale below is tied to
            // her id so that her sales history has an entry to show.
            aparelho.Entrar();
            // A venda da Fernanda, gravada como o pagamento da venda a grava (Registro de Vendas, em VendasTests).
            Task.Run(() => PrismContainerExtension.Current.Resolve<IVendasRepositório>().InserirVenda(new Venda
            {
                IdCliente = Guid.Parse(ClientesNoServidor(aparelho).Values.Single().Valor<string>("id")), NomeCliente = "Fernanda Costa", IdVenda = "00011", TipoVenda = TipoVendaEnum.VendaCompleta,
                ValorTotal = 89.9m, CondiçãoDePagamento = CondiçãoDePagamentoEnum.ÀVista, FormaDePagamento = FormaDePagamentoEnum.Dinheiro,
            })).Wait();
            aparelho.Tocar("PULAR");
            aparelho.Tocar("menu");
            aparelho.Tocar("Clientes");
            // Declines the prompt shown on opening Clientes; the list already shows Fernanda.
            var lista = aparelho.Tocar("Não");
            aparelho.Tocar("Adicionar cliente");
            Digitar(aparelho, "Celular", "(11)98765-0000");
            aparelho.Tocar("Outros dados");
            // The CPF ending in 26 and the date 31/04 must both be flagged invalid; the CPF ending
            // in 25 and the date 15/03 then clear both errors.
            Digitar(aparelho, "CPF", "529.982.247-26");
            var inválidos = Digitar(aparelho, "Data de aniversário", "31/04");
            Digitar(aparelho, "CPF", "529.982.247-25");
            // With valid data but no name, no error is shown, yet Salvar stays disabled.
            var semNome = Digitar(aparelho, "Data de aniversário", "15/03");
            Digitar(aparelho, "Nome", "Daniela Rocha");
            var comEla = aparelho.Tocar("Salvar");
            aparelho.Tocar("Buscar clientes");
            // The lowercase search "dan" finds Daniela Rocha and leaves Fernanda out.
            aparelho.Tela.Type("Procure por nome da pessoa", "dan");
            var busca = aparelho.Tela.Render();
            aparelho.Tela.Back();
            aparelho.Tocar("Fernanda Costa");
            var vendas = aparelho.Tocar("Histórico de vendas");
            aparelho.Tela.Back();
            aparelho.Tela.Back();
            aparelho.Tocar("Daniela Rocha");
            aparelho.Tocar("Editar cliente");
            Digitar(aparelho, "Nome", "Daniela Rocha Lima");
            var detalhes = aparelho.Tocar("Salvar");
            aparelho.Tocar("Excluir cadastro");
            var semEla = aparelho.Tocar("Excluir");

            Assert.Contains("- Fernanda Costa", lista);
            Assert.Contains("CPF inválido", inválidos);
            Assert.Contains("Data inválida", inválidos);
            Assert.DoesNotContain("inválid", semNome);
            Assert.Contains("[Salvar] (desativado)", semNome);
            Assert.Contains("- Daniela Rocha", comEla);
            Assert.Contains("- Daniela Rocha", busca);
            Assert.DoesNotContain("Fernanda", busca);
            Assert.Contains("Cód: 00011", vendas);
            Assert.Contains("Daniela Rocha Lima", detalhes);
            // The celular typed as (11)98765-0000 is shown reformatted, with a space after the
            // area code.
            Assert.Contains("(11) 98765-0000", detalhes);
            Assert.Contains("529.982.247-25", detalhes);
            Assert.Contains("- Fernanda Costa", semEla);
            Assert.DoesNotContain("Daniela", semEla);
            using var banco = aparelho.Banco();
            var daniela = banco.Table<Cliente>().Single(c => c.CPF == "529.982.247-25");
            // Waits until Daniela's row reaches the server inactive; a missing "ativo" counts as
            // active, so the loop keeps waiting.
            Até(aparelho, () => ClientesNoServidor(aparelho).TryGetValue(daniela.Id.ToString(), out var l) && !l.Valor("ativo", true));
            // Rereads the row, because the copy loaded before the wait still has the old
            // RowVersion and pending flag.
            daniela = banco.Find<Cliente>(daniela.Id);
            var noServidor = ClientesNoServidor(aparelho)[daniela.Id.ToString()];
            Assert.Equal(("Daniela Rocha Lima", "15/03", false, false), (daniela.Nome, daniela.DataAniversário, daniela.Ativo, daniela.SincronizaçãoPendente));
            Assert.Equal((noServidor.Valor<string>("nome"), noServidor.Valor<string>("rowVersion")), (daniela.Nome, daniela.RowVersion));
            Assert.Empty(aparelho.Tela.Errors);
        }

        [Fact]
        public void Contatos_importados_viram_clientes_com_telefones_normalizados_e_o_menu_some()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            // The import reads contatos.json from the device folder: one mobile number with
            // country code and an email, one landline, and one contact with no number.
            File.WriteAllText(Path.Combine(aparelho.Pasta, "contatos.json"), @"[
                {""Name"": ""Beatriz Souza"", ""Email"": ""bia@exemplo.com.br"", ""Numbers"": [""+55 (11) 98765-4321""]},
                {""Name"": ""Carla Dias"", ""Numbers"": [""(19) 3232-1111""]},
                {""Name"": ""Ana Lima"", ""Numbers"": []}]");
            aparelho.Tocar("PULAR");
            aparelho.Tocar("menu");
            aparelho.Tocar("Clientes");
            // Declining the import prompt imports nothing.
            var recusou = aparelho.Tocar("Não");
            aparelho.Tocar("menu");
            aparelho.Tocar("Configurações");
            aparelho.Tocar("Importar Contatos");
            aparelho.Tocar("Importar Contatos");
            var alerta = aparelho.Tocar("Importar");
            var lista = aparelho.Tocar("OK");
            aparelho.Tocar("menu");
            var configurações = aparelho.Tocar("Configurações");

            Assert.DoesNotContain("Beatriz", recusou);
            Assert.Contains("Contatos importados com sucesso", alerta);
            Assert.Contains("- Ana Lima", lista);
            Assert.Contains("- Beatriz Souza", lista);
            Assert.Contains("- Carla Dias", lista);
            // After the import, the import entry is gone from Configurações.
            Assert.DoesNotContain("Importar Contatos", configurações);
            using var banco = aparelho.Banco();
            var clientes = banco.Table<Cliente>().ToList().ToDictionary(c => c.Nome);
            // Beatriz's number, given with +55, is stored as celular 11987654321, and Carla's
            // 10-digit number goes to the home phone; Ana has neither.
            Assert.Equal(("11987654321", null, "bia@exemplo.com.br"), (clientes["Beatriz Souza"].Celular, clientes["Beatriz Souza"].TelefoneResidencial, clientes["Beatriz Souza"].Email));
            Assert.Equal((null, "1932321111"), (clientes["Carla Dias"].Celular, clientes["Carla Dias"].TelefoneResidencial));
            Assert.Equal((null, null), (clientes["Ana Lima"].Celular, clientes["Ana Lima"].TelefoneResidencial));
            // Four server rows are expected: Fernanda plus the three imported contacts.
            Até(aparelho, () => ClientesNoServidor(aparelho).Count == 4);
            Assert.Equal(clientes.Values.Select(c => c.Id.ToString()).OrderBy(x => x), ClientesNoServidor(aparelho).Keys.OrderBy(x => x));
            Assert.Empty(aparelho.Tela.Errors);
        }

        // Números como o Android e o iOS ("CNPhoneNumber: …, rótulo") os dão: só os dígitos; sem dígitos, nada.
        [Fact]
        public void Telefones_do_contato_ficam_só_com_os_dígitos()
        {
            var contato = new Contact { Numbers = new List<string> { "+55 (11) 98765-4321", "CNPhoneNumber: (19) 3232-1111, casa", "CNPhoneNumber: sem número" } };

            // There is one result per input, in the same order, and a number with no digits gives
            // null.
            Assert.Equal(new[] { "5511987654321", "1932321111", null }, contato.NormalizarNúmerosParaImportação());
        }

        // Excluir é inativar: excluído em outro aparelho, o cliente chega inativo, fica no banco e sai da lista.
        [Fact]
        public void Cliente_excluído_no_servidor_fica_inativo_no_banco_e_sai_da_lista()
        {
            using var aparelho = new Aparelho();
            aparelho.Entrar();
            var fernanda = ClientesNoServidor(aparelho).Values.Single();
            // Marks Fernanda inactive on the server with a newer RowVersion, so the sync takes the
            // server's change.
            fernanda["ativo"] = false;
            fernanda["rowVersion"] = aparelho.DadosDoServidor.ProximaRowVersion();
            var container = PrismContainerExtension.Current;
            var lista = Task.Run(async () =>
            {
                await container.Resolve<SincronizadorDeEntidades<Cliente, ClienteDTO>>().SincronizarEntidade();
                return await container.Resolve<IClientesRepositório>().ObterTodosClientesDoUsuárioLogado();
            }).Result;

            // The logged-in user's client list leaves out inactive clients, while the row itself
            // stays in the database.
            Assert.Empty(lista);
            using var banco = aparelho.Banco();
            Assert.False(banco.Find<Cliente>(Guid.Parse((string)fernanda["id"])).Ativo);
        }
    }
}

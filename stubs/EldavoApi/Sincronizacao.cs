// Stand-in for the Eldavo server (not available here): two-way sync of the consultant's data (api/sincronizacao/*):
// POST {dados:[…]} keeps each row for the signed-in user with the next rowVersion; GET ?rowVersion=x gives her newer rows.
// Also the maleta movements and the installation numbers (api/instalacao).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace EldavoApi
{
    public static class Sincronizacao
    {
        // Resource of RalveNixEldavoService → the key of its rows.
        static readonly Dictionary<string, string> Recursos = new Dictionary<string, string>
        {
            ["vendas"] = "id",
            ["vendaProdutos"] = "id",
            ["vendaParcelas"] = "id",
            ["vendaRecebiveis"] = "idParcela",
            ["vendaRecebidos"] = "id",
            ["clientes"] = "id",
            ["produtoPromocoes"] = "id",
            ["catalogospersonalizados"] = "id",
            ["catalogoPersonalizadoProdutos"] = "id",
            ["configuracoesPrecoProdutos"] = "id",
            ["configuracoesPreco"] = "id",
            ["minhaMaleta"] = "codigoProdutoCompleto",
        };

        public static void Mapear(RouteGroupBuilder api, Dados dados)
        {
            foreach (var (recurso, chave) in Recursos)
            {
                api.MapGet("/api/sincronizacao/" + recurso, (HttpContext c, string rowVersion) =>
                {
                    lock (dados.Trava)
                    {
                        var linhas = dados.Linhas(ServidorEldavo.Usuario(c), recurso).Values
                            .Where(x => string.CompareOrdinal(x.Valor<string>("rowVersion"), rowVersion ?? "") > 0)
                            .OrderBy(x => x.Valor<string>("rowVersion"), StringComparer.Ordinal);
                        return Resposta(linhas);
                    }
                });

                api.MapPost("/api/sincronizacao/" + recurso, async Task<IResult> (HttpContext c) =>
                {
                    var recebidas = Linhas(await ServidorEldavo.LerCorpo(c.Request));
                    lock (dados.Trava)
                    {
                        var linhas = dados.Linhas(ServidorEldavo.Usuario(c), recurso);
                        var gravadas = new List<JsonObject>();
                        foreach (var linha in recebidas)
                        {
                            var campo = linha.Campo(chave);
                            var id = campo?.ToString();
                            if (string.IsNullOrEmpty(id) || id == "0" || id == Guid.Empty.ToString())
                            {
                                // configuracoesPreco have the app's autoincrement ints; the others are the app's GUIDs.
                                if (campo?.GetValueKind() == JsonValueKind.Number)
                                {
                                    var proximo = linhas.Keys.Select(k => int.TryParse(k, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
                                    Definir(linha, chave, proximo);
                                    id = proximo.ToString();
                                }
                                else
                                {
                                    id = Guid.NewGuid().ToString();
                                    Definir(linha, chave, id);
                                }
                            }
                            Definir(linha, "rowVersion", dados.ProximaRowVersion());
                            linhas[id] = linha;
                            gravadas.Add(linha);
                        }
                        return Resposta(gravadas);
                    }
                });
            }

            // MinhaMaletaMovimentoService sends the maleta's movements; a non-empty answer lets it clear them.
            api.MapPost("/api/sincronizacao/minhaMaletaMovimento", async Task<IResult> (HttpContext c) =>
            {
                var recebidos = Linhas(await ServidorEldavo.LerCorpo(c.Request)).ToList();
                lock (dados.Trava)
                    foreach (var movimento in recebidos)
                    {
                        var guardado = movimento.Copia().AsObject();
                        guardado["usuario"] = ServidorEldavo.Usuario(c);
                        dados.Movimentos.Add(guardado);
                    }
                return Resposta(recebidos);
            });

            // The movements already sent for one purchase ("{distribuidor}-{compra}").
            api.MapGet("/api/sincronizacao/minhaMaletaMovimentoCompra", (HttpContext c, string idOrigem) =>
            {
                var usuario = ServidorEldavo.Usuario(c);
                lock (dados.Trava)
                    return Resposta(dados.Movimentos
                        .Where(m => m.Valor<string>("usuario") == usuario && m.Valor<string>("idOrigem") == idOrigem)
                        .Select(m => { var x = m.Copia().AsObject(); x.Remove("usuario"); return x; }));
            });

            // Each installation of the app gets the next number.
            api.MapGet("/api/instalacao", (HttpContext c) =>
            {
                lock (dados.Trava)
                    return ServidorEldavo.Json(new JsonObject
                    {
                        ["Id"] = dados.ProximaInstalacao(),
                        ["IdUsuario"] = ServidorEldavo.Usuario(c),
                        ["DataInclusao"] = DateTime.UtcNow,
                    });
            });
        }

        static IEnumerable<JsonObject> Linhas(JsonNode corpo) =>
            (corpo.Campo("dados") as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(x => x.Copia().AsObject()).ToList();

        static IResult Resposta(IEnumerable<JsonObject> linhas) =>
            ServidorEldavo.Json(new JsonObject { ["dados"] = new JsonArray(linhas.Select(x => x.Copia()).ToArray()) });

        // Sets a field whatever the case the app wrote its name in.
        static void Definir(JsonObject linha, string nome, JsonNode valor)
        {
            var existente = linha.FirstOrDefault(p => string.Equals(p.Key, nome, StringComparison.OrdinalIgnoreCase)).Key;
            linha[existente ?? nome] = valor;
        }
    }
}

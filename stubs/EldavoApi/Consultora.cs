// Stand-in for the Eldavo server (not available here): the consultant's side (consultora/…: her distributor, messages
// read and marked as read), her purchases from the distributor (distribuidor/sale/…), home page, ads, surveys, reservations.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace EldavoApi
{
    public static class Consultora
    {
        public static void Mapear(RouteGroupBuilder api, Dados dados)
        {
            var distribuidor = dados.Raiz["distribuidor"].AsObject();

            api.MapGet("/consultora/Distribuidor/{codigoCliente}", (string codigoCliente) =>
                codigoCliente == dados.Consultora.Valor<string>("CodigoCliente") ? ServidorEldavo.Resposta(Sem(distribuidor, "moeda", "grupoEconomicoPermitido", "pedidoReservaPermitido")) : Results.NotFound());

            api.MapGet("/consultora/message/consultora/quantidadeNaoVisualizada", (HttpContext c) =>
            {
                var lidas = dados.MensagensLidas(ServidorEldavo.Usuario(c));
                lock (dados.Trava)
                    return ServidorEldavo.Resposta(Mensagens(dados).Count(m => !lidas.Contains(m.Valor<int>("id"))));
            });

            api.MapGet("/consultora/message/consultora", (HttpContext c, int? page, int? qtyPerPage) =>
            {
                var mensagens = Mensagens(dados).OrderByDescending(m => m.Valor<DateTime>("startDate")).ToList();
                var (pagina, itens) = Paginar(mensagens, page, qtyPerPage);
                return ServidorEldavo.Resposta(new JsonObject
                {
                    ["messages"] = new JsonArray(itens.Select(m => (JsonNode)Mensagem(dados, c, m)).ToArray()),
                    ["paginator"] = pagina,
                });
            });

            api.MapGet("/consultora/Message/{id:int}", (HttpContext c, int id) =>
            {
                var mensagem = Mensagens(dados).FirstOrDefault(m => m.Valor<int>("id") == id);
                return mensagem == null ? Results.NotFound() : ServidorEldavo.Resposta(Mensagem(dados, c, mensagem));
            });

            api.MapPost("/consultora/Message/Consultora/Visualizada", async Task<IResult> (HttpContext c) =>
            {
                var id = (await ServidorEldavo.LerCorpo(c.Request))?.GetValue<int>() ?? 0;
                if (!Mensagens(dados).Any(m => m.Valor<int>("id") == id))
                    return ServidorEldavo.Resposta(false);
                lock (dados.Trava)
                    dados.MensagensLidas(ServidorEldavo.Usuario(c)).Add(id);
                return ServidorEldavo.Resposta(true);
            });

            api.MapGet("/distribuidor/sale/consultant/IsEconomicGroupAllowed", () =>
                ServidorEldavo.Resposta(distribuidor.Valor<bool>("grupoEconomicoPermitido")));

            api.MapGet("/distribuidor/sale/consultant", (string initDate, string endDate, int? page, int? qtyPerPage) =>
            {
                var inicio = DateTime.Parse(initDate, CultureInfo.InvariantCulture).Date;
                var fim = DateTime.Parse(endDate, CultureInfo.InvariantCulture).Date.AddDays(1);
                var compras = dados.Lista("compras")
                    .Where(x => x.Valor<DateTime>("purchaseDate") >= inicio && x.Valor<DateTime>("purchaseDate") < fim)
                    .OrderByDescending(x => x.Valor<DateTime>("purchaseDate")).ToList();
                var (pagina, itens) = Paginar(compras, page, qtyPerPage);
                return ServidorEldavo.Resposta(new JsonObject
                {
                    ["consultantPurchases"] = new JsonArray(itens.Select(x => (JsonNode)Compra(x, false)).ToArray()),
                    ["paginator"] = pagina,
                });
            });

            api.MapGet("/distribuidor/sale/consultant/{idCompra}", (string idCompra) =>
            {
                var compra = dados.Lista("compras").FirstOrDefault(x => x.Valor<string>("id") == idCompra);
                return compra == null ? Results.NotFound() : ServidorEldavo.Resposta(Compra(compra, true));
            });

            // 2xx: the consultant's economic group may reserve; 404: it may not.
            api.MapGet("/eldavo/api/pedidoreserva/GrupoEconomico", () =>
                distribuidor.Valor<bool>("pedidoReservaPermitido") ? Results.Ok() : Results.NotFound());

            api.MapPost("/eldavo/api/PedidoReserva/Consultora", async Task<IResult> (HttpContext c) =>
            {
                var pedido = (await ServidorEldavo.LerCorpo(c.Request))?.AsObject();
                var itens = pedido?.Campo("Itens") as JsonArray;
                if (itens == null || itens.Count == 0 || itens.Any(i => i.Valor<int>("Quantidade") <= 0))
                    return Results.BadRequest(new { success = false, data = 0 });
                lock (dados.Trava)
                {
                    var numero = dados.ProximaReserva();
                    pedido["numero"] = numero;
                    pedido["usuario"] = ServidorEldavo.Usuario(c);
                    pedido["data"] = DateTimeOffset.UtcNow;
                    dados.Reservas.Add(pedido);
                    return ServidorEldavo.Resposta(numero);
                }
            });

            api.MapGet("/eldavo/api/Publicidade", (HttpRequest r) => ServidorEldavo.Resposta(new JsonArray(dados.Lista("publicidades").Select(p =>
            {
                var publicidade = p.Copia();
                publicidade["urlImagens"] = new JsonArray(p["urlImagens"].AsArray().Select(u => (JsonNode)ServidorEldavo.Absoluto(r, (string)u)).ToArray());
                return publicidade;
            }).ToArray())));

            api.MapGet("/eldavo/api/PaginaInicial/Ativa", (HttpRequest r) =>
            {
                var pagina = dados.Raiz["paginaInicial"].Copia();
                foreach (var destaque in pagina["destaques"].AsArray())
                    destaque["linkImagem"] = ServidorEldavo.Absoluto(r, destaque.Valor<string>("linkImagem"));
                return ServidorEldavo.Resposta(pagina);
            });

            api.MapGet("/eldavo/api/Distribuidor/Moeda", () => ServidorEldavo.Resposta(distribuidor.Valor<string>("moeda")));

            api.MapGet("/eldavo/api/Midia/Links", () => ServidorEldavo.Resposta(new JsonObject
            {
                ["links"] = new JsonArray(dados.Lista("pesquisas").Select(x => x.Copia()).ToArray()),
            }));
        }

        static JsonObject Sem(JsonObject o, params string[] campos)
        {
            var copia = o.Copia().AsObject();
            foreach (var campo in campos)
                copia.Remove(campo);
            return copia;
        }

        // The messages in force today.
        static IEnumerable<JsonObject> Mensagens(Dados dados) => dados.Lista("mensagens")
            .Where(m => m.Valor<DateTime>("startDate") <= DateTime.Now && m.Valor<DateTime>("endDate") >= DateTime.Now);

        static JsonObject Mensagem(Dados dados, HttpContext c, JsonObject m)
        {
            var mensagem = m.Copia().AsObject();
            lock (dados.Trava)
                mensagem["viewed"] = dados.MensagensLidas(ServidorEldavo.Usuario(c)).Contains(m.Valor<int>("id"));
            return mensagem;
        }

        static JsonObject Compra(JsonObject compra, bool detalhe)
        {
            var itens = compra["items"].AsArray();
            var saida = detalhe ? Sem(compra, "id") : Sem(compra, "items");
            if (detalhe)
                saida["orderId"] = compra.Valor<string>("id");
            saida["total"] = itens.Sum(i => i.Valor<int>("quantity") * i.Valor<decimal>("unitPrice"));
            saida["totalItems"] = itens.Sum(i => i.Valor<int>("quantity"));
            return saida;
        }

        static (JsonObject, List<JsonObject>) Paginar(List<JsonObject> todos, int? page, int? qtyPerPage)
        {
            var tamanho = qtyPerPage > 0 ? qtyPerPage.Value : 10;
            var pagina = Math.Max(1, page ?? 1);
            var paginador = new JsonObject
            {
                ["qtyPerPage"] = tamanho,
                ["page"] = pagina,
                ["totalPages"] = (todos.Count + tamanho - 1) / tamanho,
                ["totalItems"] = todos.Count,
            };
            return (paginador, todos.Skip((pagina - 1) * tamanho).Take(tamanho).ToList());
        }
    }
}

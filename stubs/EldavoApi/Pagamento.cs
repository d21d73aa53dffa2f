// Stand-in for the Eldavo server (not available here): Muxi payment links (eldavo/api/Pagamento/muxi, muxi/api/payment_links)
// and shared custom catalogues (api/catalogo-personalizado), created, kept and found again; their public pages.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace EldavoApi
{
    public static class Pagamento
    {
        public static void Mapear(RouteGroupBuilder api, Dados dados)
        {
            // The consultant's Muxi account; 403 when she has none.
            api.MapGet("/eldavo/api/Pagamento/muxi", () =>
            {
                var conta = dados.Raiz["muxi"] as JsonObject;
                if (conta == null)
                    return Results.StatusCode(StatusCodes.Status403Forbidden);
                return ServidorEldavo.Resposta(new JsonObject
                {
                    ["slugCustomer"] = conta.Valor<string>("slugCustomer"),
                    ["slugMerchant"] = conta.Valor<string>("slugMerchant"),
                    ["dtExpiration"] = DateTime.Now.Date.AddDays(conta.Valor("diasParaExpirar", 3)),
                });
            });

            api.MapGet("/muxi/api/payment_links", (string linkName, string paymentLinkStatus, int? limit) =>
            {
                lock (dados.Trava)
                {
                    var links = dados.LinksMuxi.Select(Atualizado)
                        .Where(x => linkName == null || x.Valor<string>("linkName") == linkName)
                        .Where(x => paymentLinkStatus == null || x.Valor<string>("paymentLinkStatus") == paymentLinkStatus)
                        .OrderByDescending(x => x.Valor<DateTime>("dtInsert"))
                        .Take(limit ?? int.MaxValue);
                    return ServidorEldavo.Json(new JsonObject { ["objects"] = new JsonArray(links.Select(x => x.Copia()).ToArray()) });
                }
            });

            api.MapPost("/muxi/api/payment_links", async Task<IResult> (HttpContext c) =>
            {
                var pedido = await ServidorEldavo.LerCorpo(c.Request);
                var conta = dados.Raiz["muxi"] as JsonObject;
                if (conta == null || pedido.Valor<string>("slugCustomer") != conta.Valor<string>("slugCustomer")
                    || pedido.Valor<string>("slugMerchant") != conta.Valor<string>("slugMerchant")
                    || pedido.Valor<decimal>("totalAmount") <= 0 || string.IsNullOrEmpty(pedido.Valor<string>("linkName")))
                    return Results.BadRequest();
                var slug = Guid.NewGuid().ToString("N").Substring(0, 10);
                var agora = DateTime.Now;
                var link = new JsonObject
                {
                    ["slug"] = slug,
                    ["active"] = pedido.Valor("active", true),
                    ["dtInsert"] = agora,
                    ["dtUpdate"] = agora,
                    ["linkName"] = pedido.Valor<string>("linkName"),
                    ["dtExpiration"] = pedido.Valor<DateTime>("dtExpiration"),
                    ["totalAmount"] = pedido.Valor<decimal>("totalAmount"),
                    ["productType"] = pedido.Valor<string>("productType"),
                    ["installments"] = pedido.Valor<int>("installments"),
                    ["paymentLinkStatus"] = "PENDING",
                    ["linkUrl"] = ServidorEldavo.UrlBase(c.Request) + "muxi/link/" + slug,
                };
                lock (dados.Trava)
                    dados.LinksMuxi.Add(link);
                return ServidorEldavo.Json(link.Copia());
            });

            api.MapPost("/api/catalogo-personalizado", async Task<IResult> (HttpContext c) =>
            {
                var catalogo = (await ServidorEldavo.LerCorpo(c.Request))?.AsObject();
                if (catalogo == null || string.IsNullOrWhiteSpace(catalogo.Valor<string>("titulo")) || !(catalogo.Campo("produtos") is JsonArray { Count: > 0 }))
                    return Results.BadRequest();
                var id = Guid.NewGuid();
                catalogo["id"] = id;
                catalogo["usuario"] = ServidorEldavo.Usuario(c);
                catalogo["dataCriacao"] = DateTimeOffset.UtcNow;
                lock (dados.Trava)
                    dados.Catalogos[id] = catalogo;
                return ServidorEldavo.Json(new JsonObject { ["Id"] = id });
            });
        }

        // Pages the app only shares (no token): {CatalogoUrl}catalogopersonalizado/{id} and {MuxUrl}{slug}.
        public static void MapearPaginasPublicas(WebApplication app, Dados dados)
        {
            app.MapGet("/catalogopersonalizado/{id:guid}", (Guid id) =>
            {
                lock (dados.Trava)
                {
                    if (!dados.Catalogos.TryGetValue(id, out var catalogo))
                        return Results.NotFound();
                    var publico = catalogo.Copia().AsObject();
                    publico.Remove("usuario");
                    return ServidorEldavo.Json(publico);
                }
            });

            app.MapGet("/muxi/link/{slug}", (string slug) =>
            {
                lock (dados.Trava)
                {
                    var link = dados.LinksMuxi.FirstOrDefault(x => x.Valor<string>("slug") == slug);
                    return link == null ? Results.NotFound() : ServidorEldavo.Json(Atualizado(link).Copia());
                }
            });
        }

        // A pending link past its expiry date is EXPIRED.
        static JsonObject Atualizado(JsonObject link)
        {
            if (link.Valor<string>("paymentLinkStatus") == "PENDING" && link.Valor<DateTime>("dtExpiration") < DateTime.Now)
            {
                link["paymentLinkStatus"] = "EXPIRED";
                link["active"] = false;
            }
            return link;
        }
    }
}

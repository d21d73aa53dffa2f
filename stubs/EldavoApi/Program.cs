// Stand-in for the Eldavo server (not available here): start-up, bearer-token check and JSON helpers.
// `dotnet run --project stubs/EldavoApi -- --urls http://127.0.0.1:5080`; tests call ServidorEldavo.Criar(...).
using System;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace EldavoApi
{
    public static class ServidorEldavo
    {
        public static void Main(string[] args)
        {
            var app = Criar(args);
            app.Start();
            Console.WriteLine("Servidor Eldavo (stand-in) em " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }

        // args as for `dotnet run` (e.g. "--urls", "http://127.0.0.1:0"); dadosPath: another dados.json.
        public static WebApplication Criar(string[] args, string dadosPath = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            var dados = new Dados(dadosPath ?? Path.Combine(AppContext.BaseDirectory, "dados.json"));
            var emissor = new EmissorDeTokens(dados, builder.Configuration["ValidadeTokenMinutos"]);
            builder.Services.AddSingleton(dados);
            builder.Services.AddSingleton(emissor);
            var app = builder.Build();

            Login.Mapear(app, emissor);
            Produtos.MapearImagens(app);
            Pagamento.MapearPaginasPublicas(app, dados);

            var api = app.MapGroup("").AddEndpointFilter(async (ctx, next) =>
            {
                var sub = await emissor.Validar(ctx.HttpContext.Request);
                if (sub == null)
                    return Results.Unauthorized();
                ctx.HttpContext.Items["sub"] = sub;
                return await next(ctx);
            });
            Produtos.Mapear(api, dados);
            Consultora.Mapear(api, dados);
            Sincronizacao.Mapear(api, dados);
            Pagamento.Mapear(api, dados);
            return app;
        }

        public static string Usuario(HttpContext ctx) => (string)ctx.Items["sub"];

        public static string UrlBase(HttpRequest r) => $"{r.Scheme}://{r.Host}{r.PathBase}/";

        // Addresses kept relative in dados.json (images) become absolute on this server.
        public static string Absoluto(HttpRequest r, string caminho) =>
            caminho == null || caminho.Contains("://") ? caminho : UrlBase(r) + caminho.TrimStart('/');

        public static async Task<JsonNode> LerCorpo(HttpRequest r)
        {
            using var leitor = new StreamReader(r.Body);
            var texto = await leitor.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(texto) ? null : JsonNode.Parse(texto);
        }

        public static IResult Json(JsonNode no) => Results.Text(no?.ToJsonString(Saida) ?? "null", "application/json; charset=utf-8");

        static readonly JsonSerializerOptions Saida = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static IResult Resposta(JsonNode dados) => Json(new JsonObject { ["success"] = true, ["data"] = dados });

        // The app writes its JSON with several naming rules (camelCase, PascalCase, [JsonProperty]): read names ignoring case.
        public static JsonNode Campo(this JsonNode no, string nome) =>
            no is JsonObject o ? o.FirstOrDefault(p => string.Equals(p.Key, nome, StringComparison.OrdinalIgnoreCase)).Value : null;

        public static T Valor<T>(this JsonNode no, string nome, T padrao = default)
        {
            var v = no.Campo(nome);
            if (v == null)
                return padrao;
            try { return v.Deserialize<T>(Opcoes); }
            catch (Exception) { return padrao; }
        }

        static readonly JsonSerializerOptions Opcoes = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public static JsonNode Copia(this JsonNode no) => no?.DeepClone();
    }
}

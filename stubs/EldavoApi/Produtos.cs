// Stand-in for the Eldavo server (not available here): the catalogue (eldavo/api/Produtos…, EstoqueDistribuidor)
// filtered, sorted and paged from dados.json by the fields of the app's ProdutosRequestDTO; product photos.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using SkiaSharp;

namespace EldavoApi
{
    public static class Produtos
    {
        static readonly string[] CamposDeEstoque = { "estoque", "estoqueLojaFisica" };
        static readonly string[] ListasDoProduto = { "produtosAcessorios", "subProdutos", "produtosRelacionados", "conjuntosRelacionados" };

        public static void Mapear(RouteGroupBuilder api, Dados dados)
        {
            api.MapPost("/eldavo/api/Produtos", async Task<IResult> (HttpContext c) => Consultar(dados, c, await ServidorEldavo.LerCorpo(c.Request), false));
            api.MapPost("/eldavo/api/Produtos/resumido", async Task<IResult> (HttpContext c) => Consultar(dados, c, await ServidorEldavo.LerCorpo(c.Request), true));

            api.MapGet("/eldavo/api/Produtos/campanhas", (bool? ativo) =>
                Lista(dados.Lista("campanhas").Where(x => ativo == null || x.Valor<bool>("ativo") == ativo)));
            api.MapGet("/eldavo/api/Produtos/cores", () => Lista(dados.Lista("cores")));
            api.MapGet("/eldavo/api/Produtos/grupos", () => Lista(dados.Lista("grupos")));
            api.MapGet("/eldavo/api/Produtos/familias", (HttpContext c) =>
            {
                // A family "has a price configuration" when the consultant has synchronised an active one for it.
                List<JsonObject> configuracoes;
                lock (dados.Trava)
                    configuracoes = dados.Linhas(ServidorEldavo.Usuario(c), "configuracoesPreco").Values.ToList();
                return Lista(dados.Lista("familias").Select(f =>
                {
                    var familia = f.Copia();
                    familia["temConfigracaoDePreco"] = configuracoes.Any(x => x.Valor<bool>("ativo")
                        && x.Valor<int?>("codigoFamilia") == f.Valor<int>("codigoFamilia"));
                    return familia;
                }));
            });

            api.MapGet("/eldavo/api/Produtos/promocoes/{promocaoId:int}", (int promocaoId) =>
            {
                var promocao = dados.Lista("promocoes").FirstOrDefault(x => x.Valor<int>("id") == promocaoId);
                if (promocao == null)
                    return Results.NotFound();
                var itens = new JsonArray(promocao["produtos"].AsArray().Select(x => (JsonNode)new JsonObject
                {
                    ["codigoPromocao"] = promocaoId,
                    ["codigoProduto"] = x.Valor<int>("codigoProduto"),
                    ["valorPromocional"] = x.Valor<decimal>("valorPromocional"),
                }).ToArray());
                return ServidorEldavo.Resposta(new JsonObject { ["nomePromocao"] = promocao.Valor<string>("nome"), ["produtos"] = itens });
            });

            // "Who bought this also bought": the other products of the distributor's purchases that hold it.
            api.MapGet("/eldavo/api/Produtos/compradoTambem", (long produtoId) =>
            {
                var produto = PorId(dados, produtoId);
                if (produto == null)
                    return Results.NotFound();
                var codigo = produto.Valor<int>("codigoProduto").ToString();
                var codigos = dados.Lista("compras")
                    .Select(c => c["items"].AsArray().Select(i => i.Valor<string>("fullProductId").Substring(0, 6)).ToList())
                    .Where(c => c.Contains(codigo))
                    .SelectMany(c => c).Where(x => x != codigo)
                    .GroupBy(x => x).OrderByDescending(g => g.Count()).Select(g => g.Key).ToList();
                var achados = codigos.Select(x => dados.Produtos.FirstOrDefault(p => p.Valor<int>("codigoProduto").ToString() == x)).Where(x => x != null);
                return Pagina(achados.Select(p => Saida(p, true, false, false)).ToList(), 1, 0);
            });

            // The set a product belongs to (its "conjuntosRelacionados").
            api.MapGet("/eldavo/api/Produtos/compradoJuntoKit", (long produtoId) =>
            {
                var produto = PorId(dados, produtoId);
                if (produto == null)
                    return Results.NotFound();
                var codigos = (produto["conjuntosRelacionados"]?.AsArray() ?? new JsonArray()).Select(x => x.Valor<long>("codigoProduto")).ToList();
                var achados = dados.Produtos.Where(p => codigos.Contains(p.Valor<long>("codigoProduto")) && p.Valor<long>("produtoId") != produtoId);
                return Pagina(achados.Select(p => Saida(p, true, false, false)).ToList(), 1, 0);
            });

            api.MapPost("/eldavo/api/EstoqueDistribuidor", async (HttpContext c, bool? carregarSubproduto) =>
            {
                var ids = (await ServidorEldavo.LerCorpo(c.Request))?.AsArray().Select(x => x.GetValue<long>()) ?? Enumerable.Empty<long>();
                var estoques = ids.Select(id => PorId(dados, id)).Where(p => p != null).Select(p => (JsonNode)Estoque(p, carregarSubproduto == true));
                return ServidorEldavo.Resposta(new JsonArray(estoques.ToArray()));
            });
        }

        public static void MapearImagens(WebApplication app)
        {
            // GeradorDeImagensDoProduto builds {base}api-imagens/{baixa|alta}/{arquivo}.jpg: one blank photo for any of them.
            app.MapGet("/api-imagens/{**caminho}", () => Results.Bytes(Foto.Value, "image/jpeg"));
            app.MapGet("/imagens/{**caminho}", () => Results.Bytes(Foto.Value, "image/jpeg"));
        }

        static readonly Lazy<byte[]> Foto = new Lazy<byte[]>(() =>
        {
            using var bitmap = new SKBitmap(64, 64);
            bitmap.Erase(SKColors.White);
            using var imagem = SKImage.FromBitmap(bitmap);
            return imagem.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray();
        });

        static IResult Lista(IEnumerable<JsonNode> itens) => ServidorEldavo.Resposta(new JsonArray(itens.Select(x => x.Copia()).ToArray()));

        static JsonObject PorId(Dados dados, long id) => dados.Produtos.FirstOrDefault(p => p.Valor<long>("produtoId") == id);

        static IResult Consultar(Dados dados, HttpContext c, JsonNode f, bool resumido)
        {
            f ??= new JsonObject();
            var produtos = Filtrar(dados, dados.Produtos, f);
            produtos = Ordenar(produtos, f.Valor<int?>("ordenacao"));
            var tamanho = f.Valor<int>("quantidadePorPagina");
            var pagina = Math.Max(1, f.Valor<int>("numeroPagina"));
            var lista = produtos.Select(p => Saida(p, resumido, f.Valor<bool>("obterEstoque"), f.Valor<bool>("carregarSubproduto"))).ToList();
            return Pagina(lista, pagina, tamanho);
        }

        static IResult Pagina(List<JsonObject> todos, int pagina, int tamanho)
        {
            if (tamanho <= 0)
                tamanho = Math.Max(todos.Count, 1);
            var itens = todos.Skip((pagina - 1) * tamanho).Take(tamanho).Select(x => (JsonNode)x).ToArray();
            return ServidorEldavo.Resposta(new JsonObject
            {
                ["produtos"] = new JsonArray(itens),
                ["pagina"] = pagina,
                ["totalItems"] = todos.Count,
                ["quantidadeItensPorPagina"] = tamanho,
            });
        }

        static IEnumerable<JsonObject> Filtrar(Dados dados, IEnumerable<JsonObject> ps, JsonNode f)
        {
            var codigoSync = f.Valor<long?>("codigoSync");
            if (codigoSync != null)
                ps = ps.Where(p => p.Valor<long>("codigoSync") > codigoSync);
            ps = Em(ps, f, "codigoCampanha", p => p.Valor<long?>("codigoCampanha"));
            ps = Igual(ps, f, "catalogo", p => p.Valor<bool>("catalogo"));
            ps = Igual(ps, f, "inativo", p => p.Valor<bool>("inativo"));
            ps = Igual(ps, f, "infantil", p => p.Valor<bool>("infantil"));
            var codigoProduto = f.Valor<long?>("codigoProduto");
            if (codigoProduto != null)
                ps = ps.Where(p => p.Valor<long>("codigoProduto") == codigoProduto || p.Valor<long>("produtoId") == codigoProduto);
            ps = Em(ps, f, "codigosProduto", p => p.Valor<long?>("codigoProduto"));
            ps = Em(ps, f, "produtoIds", p => p.Valor<long?>("produtoId"));
            ps = Em(ps, f, "codigoFamilia", p => p.Valor<long?>("codigoFamilia"));
            ps = Em(ps, f, "codigoGrupo", p => p.Valor<long?>("codigoGrupo"));
            // The "Categoria" filter (anel, brincos…) comes as codigosGrupo: each group belongs to one category.
            ps = Em(ps, f, "codigosGrupo", p => dados.Lista("grupos").FirstOrDefault(g => g.Valor<int>("codigoGrupo") == p.Valor<int>("codigoGrupo"))?.Valor<long?>("categoria"));
            ps = Igual(ps, f, "codigoTema", p => p.Valor<int?>("codigoTema"));
            ps = Em(ps, f, "codigosTema", p => p.Valor<long?>("codigoTema"));
            ps = Em(ps, f, "codigoEstilo", p => p.Valor<long?>("codigoEstilo"));
            ps = Igual(ps, f, "codigoFormato", p => p.Valor<int?>("codigoFormato"));
            ps = Igual(ps, f, "codigoCor", p => p.Valor<int?>("codigoCor"));
            ps = Em(ps, f, "codigosCor", p => p.Valor<long?>("codigoCor"));
            ps = Em(ps, f, "sexo", p => (long?)" FMU".IndexOf(p.Valor("sexo", " ")));
            var tamanhos = f.Valor<List<long?>>("tamanhos");
            if (tamanhos?.Count > 0)
                ps = ps.Where(p => Lista(p, "subProdutos").Any(s => tamanhos.Contains(s.Valor<long>("tamanho"))));
            var acessorios = f.Valor<List<long?>>("codigosAcessorio");
            if (acessorios?.Count > 0)
                ps = ps.Where(p => Lista(p, "produtosAcessorios").Any(a => acessorios.Contains(a.Valor<long>("codigoAcessorio"))));
            var precoInicial = f.Valor<decimal?>("precoInicial");
            var precoFinal = f.Valor<decimal?>("precoFinal");
            ps = ps.Where(p => (precoInicial == null || Preco(p) >= precoInicial) && (precoFinal == null || Preco(p) <= precoFinal));
            // origemEstoque: 0 all, 1 physical shop, 2 virtual shop (the distributor's stock).
            var origem = f.Valor<int>("origemEstoque");
            if (origem == 1 || origem == 2)
                ps = ps.Where(p => Lista(p, "subProdutos").Sum(s => s.Valor<int>(origem == 1 ? "estoqueLojaFisica" : "estoque")) > 0);
            var palavras = SemAcentos(f.Valor<string>("keyWords") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (palavras.Length > 0)
                ps = ps.Where(p =>
                {
                    var familia = dados.Lista("familias").FirstOrDefault(x => x.Valor<int>("codigoFamilia") == p.Valor<int>("codigoFamilia"));
                    var grupo = dados.Lista("grupos").FirstOrDefault(x => x.Valor<int>("codigoGrupo") == p.Valor<int>("codigoGrupo"));
                    var campanha = dados.Lista("campanhas").FirstOrDefault(x => x.Valor<int>("codigoCampanha") == p.Valor<int>("codigoCampanha"));
                    var texto = SemAcentos(string.Join(" ", p.Valor<string>("titulo"), p.Valor<string>("descricao"), p.Valor<string>("descricaoCorComercial"),
                        p.Valor<long>("codigoProduto"), p.Valor<long>("produtoId"), familia.Valor<string>("descricao"), grupo.Valor<string>("descricao"), campanha.Valor<string>("descricao"),
                        string.Join(" ", Lista(p, "subProdutos").Select(s => s.Valor<string>("subProduto")))));
                    return palavras.All(texto.Contains);
                });
            return ps;
        }

        static IEnumerable<JsonObject> Em(IEnumerable<JsonObject> ps, JsonNode f, string campo, Func<JsonObject, long?> valor)
        {
            var lista = f.Valor<List<long?>>(campo);
            return lista?.Count > 0 ? ps.Where(p => lista.Contains(valor(p))) : ps;
        }

        static IEnumerable<JsonObject> Igual<T>(IEnumerable<JsonObject> ps, JsonNode f, string campo, Func<JsonObject, T> valor)
        {
            var pedido = f.Campo(campo);
            if (pedido == null)
                return ps;
            var esperado = f.Valor<T>(campo);
            return ps.Where(p => Equals(valor(p), esperado));
        }

        // TipoOrdenaçãoEnum: 0 newest first, 1 price up, 2 price down, 3 code down, 4 code up; none: the sync order.
        static IEnumerable<JsonObject> Ordenar(IEnumerable<JsonObject> ps, int? ordenacao) => ordenacao switch
        {
            0 => ps.OrderByDescending(p => p.Valor<DateTimeOffset>("dataEntradaLinha")).ThenBy(p => p.Valor<long>("produtoId")),
            1 => ps.OrderBy(Preco).ThenBy(p => p.Valor<long>("produtoId")),
            2 => ps.OrderByDescending(Preco).ThenBy(p => p.Valor<long>("produtoId")),
            3 => ps.OrderByDescending(p => p.Valor<long>("produtoId")),
            4 => ps.OrderBy(p => p.Valor<long>("produtoId")),
            _ => ps.OrderBy(p => p.Valor<long>("codigoSync")).ThenBy(p => p.Valor<long>("produtoId")),
        };

        static decimal Preco(JsonObject p)
        {
            var promocao = p.Valor<decimal?>("precoPromocao");
            var termino = p.Valor<DateTimeOffset?>("dataTerminoPromocao");
            return promocao != null && (termino == null || termino > DateTimeOffset.Now) ? promocao.Value : p.Valor<decimal>("preco");
        }

        static IEnumerable<JsonObject> Lista(JsonObject p, string nome) => p[nome]?.AsArray().Select(x => x.AsObject()) ?? Enumerable.Empty<JsonObject>();

        static string SemAcentos(string texto) =>
            new string(texto.ToLowerInvariant().Normalize(NormalizationForm.FormD)
                .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).ToArray());

        // The product as the app's ProdutoDTO: the stock kept with each size leaves, "resumido" has no lists.
        static JsonObject Saida(JsonObject p, bool resumido, bool obterEstoque, bool carregarSubproduto)
        {
            var saida = p.Copia().AsObject();
            foreach (var sub in Lista(saida, "subProdutos"))
                foreach (var campo in CamposDeEstoque)
                    sub.Remove(campo);
            if (resumido)
                foreach (var lista in ListasDoProduto)
                    saida.Remove(lista);
            if (obterEstoque)
                saida["estoque"] = Estoque(p, carregarSubproduto);
            return saida;
        }

        static JsonObject Estoque(JsonObject p, bool carregarSubproduto)
        {
            var subs = Lista(p, "subProdutos").ToList();
            return new JsonObject
            {
                ["produtoId"] = p.Valor<long>("produtoId"),
                ["estoqueDistribuidorSubproduto"] = new JsonArray(!carregarSubproduto ? new JsonNode[0] : subs.Select(s => (JsonNode)new JsonObject
                {
                    ["codigoSubproduto"] = s.Valor<long>("codigoSubproduto"),
                    ["subProduto"] = s.Valor<string>("subProduto"),
                    ["tamanho"] = s.Valor<long>("tamanho").ToString(),
                    ["estoque"] = s.Valor<int>("estoque"),
                    ["estoqueLojaFisica"] = s.Valor<int>("estoqueLojaFisica"),
                }).ToArray()),
                ["estoqueTotal"] = subs.Sum(s => s.Valor<int>("estoque")),
                ["estoqueLojaFisicaTotal"] = subs.Sum(s => s.Valor<int>("estoqueLojaFisica")),
            };
        }
    }
}

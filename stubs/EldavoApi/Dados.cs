// Stand-in for the Eldavo server (not available here): its data. dados.json (consultant, distributor, catalogue,
// home page, messages, purchases…) is read at start; what the app sends is kept in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace EldavoApi
{
    public class Dados
    {
        public Dados(string caminho)
        {
            Raiz = JsonNode.Parse(File.ReadAllText(caminho)).AsObject();
            Percorrer(Raiz);
            // What the consultant already keeps on the server (sent by an earlier install): her rows by resource.
            foreach (var (recurso, linhas) in Raiz["sincronizacao"]?.AsObject() ?? new JsonObject())
                foreach (var linha in linhas.AsArray().Select(x => x.Copia().AsObject()))
                {
                    linha["rowVersion"] = ProximaRowVersion();
                    Linhas(Consultora.Valor<string>("sub"), recurso)[linha.Valor<string>("id")] = linha;
                }
        }

        // JsonNode builds its children on first use: build them all now, so that requests only read them.
        static void Percorrer(JsonNode no)
        {
            if (no is JsonObject o)
                foreach (var filho in o)
                    Percorrer(filho.Value);
            else if (no is JsonArray a)
                foreach (var filho in a)
                    Percorrer(filho);
        }

        public JsonObject Raiz { get; }
        public JsonObject Consultora => Raiz["consultora"].AsObject();
        public IEnumerable<JsonObject> Lista(string nome) => Raiz[nome]?.AsArray().Select(x => x.AsObject()) ?? Enumerable.Empty<JsonObject>();
        public IEnumerable<JsonObject> Produtos => Lista("produtos");

        public readonly object Trava = new object();
        long _rowVersion;
        int _instalacao, _reserva;
        readonly Dictionary<string, Dictionary<string, Dictionary<string, JsonObject>>> _linhas = new();
        readonly Dictionary<string, HashSet<int>> _mensagensLidas = new();

        public List<JsonObject> Reservas { get; } = new();
        public Dictionary<Guid, JsonObject> Catalogos { get; } = new();
        public List<JsonObject> LinksMuxi { get; } = new();
        public List<JsonObject> Movimentos { get; } = new();

        // Fixed width, so that the app's `ORDER BY RowVersion DESC` on text gives the newest row.
        public string ProximaRowVersion() => (++_rowVersion).ToString("D16");
        public int ProximaInstalacao() => ++_instalacao;
        public int ProximaReserva() => ++_reserva;

        // The rows a user has synchronised for one resource (vendas, clientes…), by their key.
        public Dictionary<string, JsonObject> Linhas(string usuario, string recurso)
        {
            lock (Trava)
            {
                if (!_linhas.TryGetValue(usuario, out var recursos))
                    _linhas[usuario] = recursos = new();
                if (!recursos.TryGetValue(recurso, out var linhas))
                    recursos[recurso] = linhas = new();
                return linhas;
            }
        }

        public HashSet<int> MensagensLidas(string usuario)
        {
            lock (Trava)
            {
                if (!_mensagensLidas.TryGetValue(usuario, out var lidas))
                    _mensagensLidas[usuario] = lidas = new();
                return lidas;
            }
        }
    }
}

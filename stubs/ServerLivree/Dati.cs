// Stand-in del server delle livree: la lettura della cartella dei dati (riletta a ogni richiesta).
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServerLivree;

// Un rifiuto col suo stato HTTP e il codice d'errore del protocollo
sealed class Errore(int stato, string codice, string dettaglio) : Exception(dettaglio)
{
    public int Stato => stato;
    public string Codice => codice;
}

// Una livrea della cartella dei dati col suo manifest già serializzato
sealed record Livrea(string Sim, string Auto, JsonNode Info, byte[] Manifest, string Sha, Dictionary<string, string> File);

static class Dati
{
    public static string Cartella = "";

    public static readonly JsonSerializerOptions Opzioni =
        new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static JsonNode Leggi(string nome) => JsonNode.Parse(File.ReadAllText(Path.Combine(Cartella, nome)))!;

    public static void Scrivi(string nome, JsonNode n) =>
        File.WriteAllText(Path.Combine(Cartella, nome), n.ToJsonString(Opzioni));

    public static JsonArray Elenco(JsonNode? n, string k) => n?[k] as JsonArray ?? [];

    public static string S(JsonNode? n, string k) => n?[k]?.ToString() ?? "";

    public static bool B(JsonNode? n, string k) => n?[k] is JsonValue v && v.TryGetValue<bool>(out var b) && b;

    public static JsonNode? Trova(JsonNode? n, string k, string campo, string valore) =>
        Elenco(n, k).FirstOrDefault(x => string.Equals(S(x, campo), valore, StringComparison.OrdinalIgnoreCase));

    public static string Sha(byte[] b) => Convert.ToHexStringLower(SHA256.HashData(b));

    public static string NomeUtente(JsonNode d, string? id) => S(Trova(d, "utenti", "id", id ?? ""), "nome");

    // Il membro del server della squadra col ruolo dei piloti, null se non c'è
    public static JsonNode? Pilota(JsonNode d, JsonNode sq, string utente)
    {
        var m = Trova(Trova(d, "server", "id", S(sq, "server")), "membri", "id", utente);
        return Elenco(m, "ruoli").Any(r => r?.ToString() == S(sq, "ruolo_piloti")) ? m : null;
    }

    // I server dove l'utente è titolare o amministratore
    public static IEnumerable<JsonNode> Amministrati(JsonNode d, string? utente) =>
        Elenco(d, "server").Where(s => S(s, "titolare") == utente || B(Trova(s, "membri", "id", utente ?? ""), "admin"))!;

    // livree/<squadra>/<sim>/<auto>/livrea.json più i file sotto file/, con i percorsi dalla radice del gioco
    public static List<Livrea> Livree(string squadra)
    {
        var r = new List<Livrea>();
        var radice = Path.Combine(Cartella, "livree", squadra);
        if (!Directory.Exists(radice)) return r;
        foreach (var cartella in Directory.GetDirectories(radice).SelectMany(Directory.GetDirectories).OrderBy(x => x, StringComparer.Ordinal))
        {
            var json = Path.Combine(cartella, "livrea.json");
            if (!System.IO.File.Exists(json)) continue;
            var info = JsonNode.Parse(System.IO.File.ReadAllText(json))!;
            var file = Path.Combine(cartella, "file");
            var voci = (Directory.Exists(file) ? Directory.GetFiles(file, "*", SearchOption.AllDirectories) : [])
                .Select(f => (f, percorso: f.Substring(file.Length + 1).Replace('\\', '/'), sha: Sha(System.IO.File.ReadAllBytes(f))))
                .OrderBy(v => v.percorso, StringComparer.Ordinal).ToList();
            var (sim, auto) = (Path.GetFileName(Path.GetDirectoryName(cartella))!, Path.GetFileName(cartella));
            var m = JsonSerializer.SerializeToUtf8Bytes(new
            {
                formato = 1, sim, auto, nome = S(info, "nome"), versione = info["versione"]!.GetValue<int>(), note = S(info, "note"),
                file = voci.Select(v => new { v.percorso, sha256 = v.sha, dimensione = new FileInfo(v.f).Length })
            }, Opzioni);
            var perSha = new Dictionary<string, string>();
            foreach (var v in voci) perSha[v.sha] = v.f;
            r.Add(new(sim, auto, info, m, Sha(m), perSha));
        }
        return r;
    }
}

// Stand-in del server delle livree della squadra: risponde alle chiamate di ClientApi e Aggiornamento
// (/api/v1/...), serve le icone, l'installatore e le pagine finte di Discord, leggendo a ogni richiesta
// la cartella dei dati. Sessioni di accesso e token stanno in memoria.
// Uso: mono ServerLivree.exe <cartella dati> <porta>
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using static ServerLivree.Dati;

namespace ServerLivree;

// Un accesso in corso: chi ha firmato sulla pagina, il server scelto per il bot, la squadra del codice
sealed class Sessione
{
    public string Segreto = Program.Casuale();
    public DateTime Inizio = DateTime.UtcNow;
    public string? Utente, Server, Squadra, Token;
    public bool Annullata;
    public string Stato => Annullata ? "annullato" : Utente is null ? "attesa" : "ok";
}

static partial class Program
{
    public static string Base = "";
    static readonly Dictionary<string, Sessione> sessioni = [];
    static readonly Dictionary<string, (string Utente, string Squadra)> token = [];

    static int Main(string[] a)
    {
        if (a.Length < 2 || !int.TryParse(a[1], out var porta))
        {
            Console.Error.WriteLine("uso: ServerLivree.exe <cartella dati> <porta>");
            return 2;
        }
        Cartella = Path.GetFullPath(a[0]);
        Base = $"http://127.0.0.1:{porta}";
        var l = new HttpListener();
        l.Prefixes.Add(Base + "/");
        l.Start();
        Console.WriteLine($"ServerLivree pronto su {Base}/ (dati: {Cartella})");
        while (true)
        {
            var c = l.GetContext();
            try { Gestisci(c); }
            catch (Errore e) { Json(c, e.Stato, new { errore = e.Codice, dettaglio = e.Message }); }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { Json(c, 500, new { errore = "errore_interno", dettaglio = e.Message }); } catch (Exception) { }
            }
            Console.WriteLine($"{c.Request.HttpMethod} {c.Request.RawUrl} -> {c.Response.StatusCode}");
        }
    }

    public static string Casuale() => Sha(Guid.NewGuid().ToByteArray())[..32];

    public static void Invia(HttpListenerContext c, int stato, byte[] b, string tipo)
    {
        c.Response.StatusCode = stato;
        c.Response.ContentType = tipo;
        c.Response.ContentLength64 = b.Length;
        c.Response.OutputStream.Write(b, 0, b.Length);
        c.Response.Close();
    }

    static void Json(HttpListenerContext c, int stato, object o) =>
        Invia(c, stato, JsonSerializer.SerializeToUtf8Bytes(o, Opzioni), "application/json; charset=utf-8");

    static void Gestisci(HttpListenerContext c)
    {
        var p = c.Request.Url.AbsolutePath;
        var corpo = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
        if (p.StartsWith("/discord/")) { Pagina(c, p, corpo); return; }
        if (p.StartsWith("/icone/"))
        {
            var sq = Trova(Leggi("squadre.json"), "squadre", "id", Path.GetFileNameWithoutExtension(p));
            var f = Path.Combine(Cartella, S(sq, "icona"));
            if (sq is null || S(sq, "icona") == "" || !File.Exists(f)) throw new Errore(404, "non_trovato", p);
            Invia(c, 200, File.ReadAllBytes(f), "image/png");
            return;
        }
        if (p.StartsWith("/app/"))
        {
            var f = Installatore();
            if (Path.GetFileName(f) != Uri.UnescapeDataString(p[5..]) || !File.Exists(f)) throw new Errore(404, "non_trovato", p);
            Invia(c, 200, File.ReadAllBytes(f), "application/octet-stream");
            return;
        }
        if (!p.StartsWith("/api/v1/")) throw new Errore(404, "non_trovato", p);
        Api(c, p[8..], corpo.Trim().Length > 0 ? JsonNode.Parse(corpo) : null);
    }

    static string Installatore() => Path.GetFullPath(Path.Combine(Cartella, S(Leggi("app.json"), "file")));

    static string NuovoToken(string utente, JsonNode sq)
    {
        var t = Casuale() + Casuale();
        token[t] = (utente, S(sq, "id"));
        return t;
    }

    static Sessione NuovaSessione(out string id)
    {
        id = Casuale();
        return sessioni[id] = new Sessione();
    }

    // La sessione di id_accesso e segreto, se non è scaduta; firmata = già autorizzata sulla pagina
    static Sessione Sess(JsonNode? j, bool firmata = false)
    {
        if (!sessioni.TryGetValue(S(j, "id_accesso"), out var s) || s.Segreto != S(j, "segreto") || Scaduta(s))
            throw new Errore(410, "accesso_scaduto", "accesso sconosciuto o scaduto");
        if (firmata && s.Stato != "ok") throw new Errore(410, "accesso_scaduto", "accesso non autorizzato");
        return s;
    }

    static bool Scaduta(Sessione s) => DateTime.UtcNow - s.Inizio > TimeSpan.FromMinutes(15);

    static JsonNode Squadra(string codice) =>
        Trova(Leggi("squadre.json"), "squadre", "codice", codice) ?? throw new Errore(404, "codice_non_valido", "nessuna squadra col codice " + codice);

    static void Membro(JsonNode d, JsonNode sq, string utente)
    {
        if (Pilota(d, sq, utente) is null)
            throw new Errore(403, "non_membro", $"{NomeUtente(d, utente)} non è fra i piloti di {S(sq, "nome")}");
    }

    static object EsitoSquadra(JsonNode d, JsonNode sq, string utente, string? tk) => new
    {
        stato = "ok", token = tk, squadra = S(sq, "nome"), nome = NomeUtente(d, utente), codice = S(sq, "codice"),
        ruolo = S(Trova(Trova(d, "server", "id", S(sq, "server")), "ruoli", "id", S(sq, "ruolo_piloti")), "nome"),
        canale_url = $"{Base}/discord/canale?squadra={S(sq, "id")}"
    };

    // Il pilota del token: 401 se il token non c'è, 403 se non è più fra i piloti della squadra
    static (string Utente, JsonNode Squadra, JsonNode Discord) DelToken(HttpListenerRequest r)
    {
        var h = r.Headers["Authorization"] ?? "";
        if (!h.StartsWith("Bearer ") || !token.TryGetValue(h[7..], out var t))
            throw new Errore(401, "token_non_valido", "token sconosciuto o uscito");
        var d = Leggi("discord.json");
        var sq = Trova(Leggi("squadre.json"), "squadre", "id", t.Squadra);
        if (sq is null || Pilota(d, sq, t.Utente) is null)
            throw new Errore(403, "non_piu_nel_team", $"{NomeUtente(d, t.Utente)} non è più fra i piloti della squadra");
        return (t.Utente, sq, d);
    }

    static void Api(HttpListenerContext c, string via, JsonNode? j)
    {
        if (via.StartsWith("pilota/manifest/") || via.StartsWith("pilota/blob/"))
        {
            var (_, sq, _) = DelToken(c.Request);
            var sha = via[(via.LastIndexOf('/') + 1)..];
            var livree = Livree(S(sq, "id"));
            var m = livree.FirstOrDefault(l => l.Sha == sha);
            if (via.StartsWith("pilota/manifest/") && m is not null) Invia(c, 200, m.Manifest, "application/json");
            else if (via.StartsWith("pilota/blob/") && livree.Select(l => l.File.GetValueOrDefault(sha)).FirstOrDefault(f => f is not null) is { } f)
                Invia(c, 200, File.ReadAllBytes(f), "application/octet-stream");
            else throw new Errore(404, "non_trovato", sha);
            return;
        }
        switch (via)
        {
            case "accesso/inizia":
            {
                var s = NuovaSessione(out var id);
                Json(c, 200, new { id_accesso = id, segreto = s.Segreto, url = $"{Base}/discord/accedi?id={id}" });
                return;
            }
            case "accesso/esito":
            {
                var s = Sess(j);
                var d = Leggi("discord.json");
                Json(c, 200, new { stato = s.Stato, nome = s.Utente is null ? null : NomeUtente(d, s.Utente), server = ServerDiscord(d, s.Server) });
                return;
            }
            case "accesso/codice":
            {
                var s = Sess(j, true);
                var (sq, d) = (Squadra(S(j, "codice")), Leggi("discord.json"));
                Membro(d, sq, s.Utente!);
                Json(c, 200, EsitoSquadra(d, sq, s.Utente!, NuovoToken(s.Utente!, sq)));
                return;
            }
            case "accesso/bot":
                Sess(j, true).Server = null;
                Json(c, 200, new { url = $"{Base}/discord/bot?id={S(j, "id_accesso")}" });
                return;
            case "accesso/squadra":
                CreaSquadra(c, Sess(j, true), j!);
                return;
            case "pilota/accesso/inizia":
            {
                var sq = Squadra(S(j, "codice"));
                var s = NuovaSessione(out var id);
                s.Squadra = S(sq, "id");
                Json(c, 200, new { id_accesso = id, segreto = s.Segreto, squadra = S(sq, "nome"), url = $"{Base}/discord/accedi?id={id}" });
                return;
            }
            case "pilota/accesso/esito":
            {
                var s = Sess(j);
                var d = Leggi("discord.json");
                var sq = Trova(Leggi("squadre.json"), "squadre", "id", s.Squadra ?? "") ?? throw new Errore(410, "accesso_scaduto", "la squadra non c'è più");
                if (s.Stato == "ok" && s.Token is null)
                {
                    Membro(d, sq, s.Utente!);
                    s.Token = NuovoToken(s.Utente!, sq);
                }
                Json(c, 200, new { stato = s.Stato, token = s.Stato == "ok" ? s.Token : null, squadra = S(sq, "nome"), nome = s.Utente is null ? null : NomeUtente(d, s.Utente) });
                return;
            }
            case "pilota/aggiungi-squadra":
            {
                var (utente, _, d) = DelToken(c.Request);
                var sq = Squadra(S(j, "codice"));
                Membro(d, sq, utente);
                Json(c, 200, EsitoSquadra(d, sq, utente, NuovoToken(utente, sq)));
                return;
            }
            case "pilota/accesso-titolare":
            {
                var (utente, _, _) = DelToken(c.Request);
                var s = NuovaSessione(out var id);
                s.Utente = utente;
                Json(c, 200, new { id_accesso = id, segreto = s.Segreto, url = $"{Base}/discord/accedi?id={id}" });
                return;
            }
            case "pilota/stato":
                Stato(c);
                return;
            case "pilota/esci":
            {
                var h = c.Request.Headers["Authorization"] ?? "";
                if (!h.StartsWith("Bearer ") || !token.Remove(h[7..])) throw new Errore(401, "token_non_valido", "token sconosciuto o uscito");
                Json(c, 200, new { });
                return;
            }
            case "app/ultima":
            {
                var f = Installatore();
                if (!File.Exists(f)) throw new Errore(404, "non_trovato", "installatore assente: " + f);
                var b = File.ReadAllBytes(f);
                Json(c, 200, new { versione = S(Leggi("app.json"), "versione"), sha256 = Sha(b), dimensione = b.LongLength,
                    url = $"{Base}/app/{Uri.EscapeDataString(Path.GetFileName(f))}" });
                return;
            }
        }
        throw new Errore(404, "non_trovato", via);
    }

    static void Stato(HttpListenerContext c)
    {
        var (utente, sq, d) = DelToken(c.Request);
        if (c.Request.QueryString["numero"] is { } n) Console.WriteLine($"numero del pilota {utente}: {n}");
        var id = S(sq, "id");
        var livree = Livree(id);
        var u = Trova(d, "utenti", "id", utente);
        var icona = S(sq, "icona") != "" && File.Exists(Path.Combine(Cartella, S(sq, "icona"))) ? $"{Base}/icone/{id}.png" : null;
        Json(c, 200, new
        {
            squadra = new { id, nome = S(sq, "nome"), icona },
            pilota = S(u, "nome"),
            auto = livree.Select(l => new
            {
                sim = l.Sim, auto = l.Auto, nome = S(l.Info, "nome"), versione = l.Info["versione"]!.GetValue<int>(),
                manifest_sha256 = l.Sha, ritirata = B(l.Info, "ritirata")
            }),
            profilo_discord = u?["numero"] is null && u?["nazione"] is null ? null
                : new { numero = u?["numero"]?.GetValue<int>(), nazione = u?["nazione"]?.ToString() },
            // gli eventi già scaduti non si mandano più
            eventi = Elenco(sq, "eventi").Where(e => !DateTime.TryParse(S(e, "scade"), out var t) || t.ToUniversalTime() > DateTime.UtcNow)
                .Select(e => (e, l: livree.FirstOrDefault(l => l.Sim == S(e, "sim") && l.Auto == S(e, "auto"))))
                .Select(x => new
                {
                    id = S(x.e, "id"), titolo = S(x.e, "titolo"), sim = S(x.e, "sim"), auto = x.l?.Auto ?? "",
                    auto_nome = x.l is null ? S(x.e, "auto") : S(x.l.Info, "nome"), numero = x.e!["numero"]!.GetValue<int>(),
                    inizio = S(x.e, "inizio"), fine = S(x.e, "fine"), scade = S(x.e, "scade")
                })
        });
    }

    // Il server scelto sulla pagina del bot, coi suoi ruoli e la squadra già legata, se c'è
    static object? ServerDiscord(JsonNode d, string? id)
    {
        var srv = Trova(d, "server", "id", id ?? "");
        if (srv is null) return null;
        var sq = Trova(Leggi("squadre.json"), "squadre", "server", S(srv, "id"));
        var ruoli = Elenco(srv, "ruoli");
        var suggerito = sq is not null ? S(sq, "ruolo_piloti")
            : S(ruoli.FirstOrDefault(r => S(r, "nome").ToLowerInvariant() is var n && (n.Contains("pilot") || n.Contains("driver"))), "id");
        return new
        {
            id = S(srv, "id"), nome = S(srv, "nome"),
            ruoli = ruoli.Select(r => new { id = S(r, "id"), nome = S(r, "nome"), colore = r!["colore"]?.GetValue<int>() ?? 0 }),
            suggerito, squadra = sq is null ? null : S(sq, "nome"), ruoli_visibili = ruoli.Count > 0
        };
    }

    // Crea la squadra del server scelto (o ne cambia il ruolo dei piloti), coi rifiuti dei flag nei dati
    static void CreaSquadra(HttpListenerContext c, Sessione s, JsonNode j)
    {
        if (s.Server is null) throw new Errore(409, "bot_mancante", "il bot non è ancora in nessun server");
        var d = Leggi("discord.json");
        var srv = Trova(d, "server", "id", s.Server);
        if (!B(srv, "bot")) throw new Errore(409, "bot_fuori", "il bot non è più nel server");
        var ruolo = S(j, "ruolo");
        if (ruolo == "")
        {
            if (B(srv, "ruolo_ko")) throw new Errore(502, "ruolo_non_creato", "Discord non ha creato il ruolo");
            // The new role's id is the first eight characters of a random hex string, while
            // Discord gives roles numeric snowflake ids.
            ruolo = Casuale()[..8];
            (srv!["ruoli"] ??= new JsonArray()).AsArray().Add(new JsonObject { ["id"] = ruolo, ["nome"] = S(j, "ruolo_nome"), ["colore"] = 0 });
        }
        else if (Trova(srv, "ruoli", "id", ruolo) is null) throw new Errore(404, "non_trovato", "ruolo sconosciuto: " + ruolo);
        Console.WriteLine($"squadra per {S(srv, "nome")}, lingua {S(j, "lingua")}");
        var tutte = Leggi("squadre.json");
        var sq = Trova(tutte, "squadre", "server", s.Server);
        if (sq is null)
        {
            if (B(srv, "canale_ko")) throw new Errore(502, "canale_non_creato", "Discord non ha creato il canale");
            if (B(srv, "card_ko")) throw new Errore(502, "card_non_inviata", "il canale c'è ma il messaggio col codice non è partito");
            var id = (Elenco(tutte, "squadre").Select(x => int.TryParse(S(x, "id"), out var n) ? n : 0).DefaultIfEmpty().Max() + 1).ToString();
            var codice = Casuale().ToUpperInvariant();
            sq = new JsonObject
            {
                ["id"] = id, ["nome"] = S(srv, "nome"), ["codice"] = $"{codice[..4]}-{codice[4..10]}", ["server"] = s.Server,
                ["ruolo_piloti"] = ruolo, ["icona"] = "", ["canale"] = "livree", ["eventi"] = new JsonArray()
            };
            tutte["squadre"]!.AsArray().Add(sq);
        }
        sq["ruolo_piloti"] = ruolo;
        Scrivi("discord.json", d);
        Scrivi("squadre.json", tutte);
        Json(c, 200, EsitoSquadra(d, sq, s.Utente!, Pilota(d, sq, s.Utente!) is null ? null : NuovoToken(s.Utente!, sq)));
    }
}

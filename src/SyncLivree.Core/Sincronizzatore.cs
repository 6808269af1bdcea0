/*
 * Runs one synchronisation round for a single connected team. Giro asks the server for the team
 * state, then installs, updates or removes liveries in each sim that has a root folder, then
 * reapplies the setup profile, and finally turns the round's ACC races into copies of liveries
 * carrying the race number. GiroSquadra first collects jobs, then downloads the missing blobs into
 * the InArrivo folder sim by sim, then applies each job and saves StatoLocale after each one.
 * Removals and rewrites pass a callback that copies the old file into a timestamped Backup folder
 * first. A sim whose game is open is skipped and reported as waiting, so its work is tried again
 * on the next round.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text.Json;

namespace SyncLivree.Core;

/// <summary>Il motore: confronta, scarica, copia, disinstalla. Un giro solo.</summary>
public sealed class Sincronizzatore(Configurazione cfg, SquadraCollegata squadra, IEnumerable<ISim> sims,
    Action<string>? log = null, Func<string, ClientApi>? creaClient = null)
{
    private readonly Configurazione cfg = cfg;
    private readonly SquadraCollegata squadra = squadra;
    /// <summary>
    /// Copies the sims into a list so the sequence is enumerated once and can be searched many
    /// times.
    /// </summary>
    private readonly List<ISim> sims = [.. sims];
    /// <summary>
    /// Uses the injected factory when one is given; otherwise it builds a ClientApi for cfg.Server
    /// with the team token.
    /// </summary>
    private readonly Func<string, ClientApi> creaClient = creaClient ?? (t => new ClientApi(cfg.Server, t));
    /// <summary>
    /// Defaults to a no-op, so log can be called everywhere without null checks.
    /// </summary>
    private readonly Action<string> log = log ?? (_ => { });

    /// <summary>
    /// Builds one sim object per game, each given the root forced in the configuration under its
    /// key, or null when none is set.
    /// </summary>
    public static List<ISim> SimDelPc(Configurazione cfg) => [
        new SimAcc(cfg.RadiciForzate.GetValueOrDefault("acc")),
        new SimAc(cfg.RadiciForzate.GetValueOrDefault("ac")),
        new SimAcr(cfg.RadiciForzate.GetValueOrDefault("acr")),
        new SimEvo(cfg.RadiciForzate.GetValueOrDefault("evo")),
    ];

    /// <summary>Gli eventi del giro di adesso, arrivati con lo stato del server: li trasforma in copie di ACC.</summary>
    List<EventoServer>? eventiDelGiro;

    public async Task<RisultatoGiro> Giro(bool forza = false, CancellationToken ct = default,
        IProgress<Avanzamento>? avanzamento = null)
    {
        // Cleared first so a previous round's events are never reused; GiroSquadra sets it only
        // after the server answered, so ProcessaEventi is skipped when the server call fails.
        eventiDelGiro = null;
        var r = await GiroSquadra(forza, ct, avanzamento);
        r.Messaggi.AddRange(RiapplicaProfilo(cfg, sims, log)); // anche quando non c'è niente di nuovo: legge il file dell'impostazione
        // When the result carries no Attese list, a new empty list is passed so ProcessaEventi can
        // still add its waiting notes.
        if (eventiDelGiro != null)
            r.Messaggi.AddRange(ProcessaEventi(eventiDelGiro, r.Attese ?? []));
        return r;
    }

    /// <summary>
    /// Le gare di ACC che il server segue in questo giro. Per ognuna si cerca la livrea installata:
    /// se il suo numero non è quello della gara se ne scrive una copia col numero giusto. Le copie
    /// della squadra che non servono più si tolgono, col backup. Niente scritture se ACC è aperto:
    /// si riprova al giro dopo. Restituisce i messaggi per chi guarda.
    /// </summary>
    List<string> ProcessaEventi(List<EventoServer> eventi, List<string> attese)
    {
        var msg = new List<string>();
        var acc = sims.OfType<SimAcc>().FirstOrDefault();
        // Needs an ACC sim with a root and a known team id; GiroSquadra sets the id from the
        // server state.
        if (acc?.Radice == null || squadra.Id == null) return msg;
        var sq = squadra.Id;
        var locale = StatoLocale.Carica();
        // Read once, so every removal and write in this call sees the same open or closed state.
        var aperto = acc.GiocoAperto();
        // One timestamp per call, so all backups made here land in the same folder.
        var momento = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        // Keys are copy paths compared case-insensitively; an event that yields the same path as
        // an earlier one replaces it.
        var volute = new Dictionary<string, (EventoServer E, AutoInstallata A, string Json, byte[] Bytes, string Percorso)>(
            StringComparer.OrdinalIgnoreCase);

        foreach (var e in eventi.Where(x => x.Sim == "acc"))
        {
            if (string.IsNullOrEmpty(e.Auto)) { log($"gara «{e.Titolo}»: l'auto «{e.AutoNome}» non corrisponde a nessuna livrea della squadra, nessuna copia"); continue; }
            // The livery must be installed for this team, and SimAcc.JsonBase must return its base
            // json; otherwise no copy is made.
            if (!locale.Auto.TryGetValue(StatoLocale.Chiave(sq, "acc", e.Auto), out var a) || SimAcc.JsonBase(a) is not { } json)
            { log($"gara «{e.Titolo}»: la livrea {e.Auto} non è installata su questo PC, nessuna copia"); continue; }
            var numero = acc.NumeroDi(json);
            if (numero == null) { log($"gara «{e.Titolo}»: il file di {e.Auto} non c'è o non si legge, nessuna copia"); continue; }
            // Example: race number 12 and livery number 12 need no copy, so the race adds no
            // wanted path.
            if (numero == e.Numero) { log($"gara «{e.Titolo}»: il numero {e.Numero} è già quello della livrea {e.Auto}, nessuna copia"); continue; }
            // When PreparaCopiaEvento returns null the race is dropped with no log line.
            if (acc.PreparaCopiaEvento(json, e.Numero) is { } p)
                volute[p.percorso] = (e, a, json, p.dati, p.percorso);
        }

        // A recorded copy of this team is stale when its path is not wanted this round, which
        // includes copies for races the server no longer sends.
        var scaduti = locale.Copie.Where(c => c.Squadra == sq && !volute.ContainsKey(c.Percorso)).ToList();
        var modificato = false;
        foreach (var c in scaduti)
        {
            // While ACC is open the record is kept, so the next round tries the removal again.
            if (aperto)
            {
                attese.Add(Lingua.T("ev_attesa", acc.NomeVisibile));
                log($"copie delle gare: {acc.NomeVisibile} è aperto, si toglie {c.Percorso} al giro dopo");
            }
            else
            {
                // The callback backs up each file before TogliCopia removes it, under Backup, then
                // the timestamp, then the ACC id, then the relative path.
                acc.TogliCopia(c, (pieno, rel) => { var q = Path.Combine(Cartelle.Backup, momento, acc.Id, rel.Replace('/', Path.DirectorySeparatorChar)); FileSicuro.CopiaSicura(pieno, q); log($"copia di sicurezza: {q}"); });
                locale.Copie.Remove(c);
                modificato = true;
                msg.Add(Lingua.T("ev_tolta", acc.NomeVisibile, Path.GetFileNameWithoutExtension(c.Percorso)));
                log($"copia della gara «{c.Titolo}» tolta: {c.Percorso}");
            }
        }

        foreach (var (percorso, x) in volute)
        {
            var existing = locale.Copie.FirstOrDefault(c => c.Squadra == sq
                && string.Equals(c.Percorso, percorso, StringComparison.OrdinalIgnoreCase));
            var sha = FileSicuro.Sha256(x.Bytes);
            var dest = Path.Combine(acc.Radice!, percorso.Replace('/', Path.DirectorySeparatorChar));
            // Nothing is written when the recorded hash, the hash of the new bytes and the hash of
            // the file on disk all match; only the expiry is refreshed if it changed.
            if (existing != null && existing.Sha256 == sha && File.Exists(dest) && FileSicuro.Sha256File(dest) == sha)
            { if (existing.Scade != x.E.Scade) { existing.Scade = x.E.Scade; modificato = true; } continue; }
            if (aperto)
            {
                attese.Add(Lingua.T("ev_attesa", acc.NomeVisibile));
                log($"copie delle gare: {acc.NomeVisibile} è aperto, la copia {percorso} si fa al giro dopo");
                continue;
            }
            // ScriviCopia gets the previously recorded hash; a null result means the path holds a
            // file not written here, so nothing is recorded.
            var scritto = acc.ScriviCopia(percorso, x.Bytes, existing?.Sha256);
            if (scritto == null) { log($"gara «{x.E.Titolo}»: {percorso} esiste già e non è nostro, non si tocca"); continue; }
            // A new copy gets a record and a message for the user; an existing one only has its
            // fields refreshed below.
            if (existing == null)
            {
                existing = new CopiaEvento { Squadra = sq, Sim = "acc", Auto = x.E.Auto, Gara = x.E.Id, Titolo = x.E.Titolo ?? "", Numero = x.E.Numero, Percorso = percorso };
                locale.Copie.Add(existing);
                msg.Add(Lingua.T("ev_creata", acc.NomeVisibile, x.A.Nome, x.E.Numero, x.E.Titolo ?? ""));
                log($"copia della gara «{x.E.Titolo}»: {percorso} (numero {x.E.Numero}, da {x.Json})");
            }
            // Stores scritto, the hash returned by the write, not the locally computed sha.
            existing.Sha256 = scritto; existing.Gara = x.E.Id; existing.Titolo = x.E.Titolo ?? "";
            existing.Scade = x.E.Scade; existing.Numero = x.E.Numero;
            modificato = true;
        }
        // Saved once at the end, and only if a record was added, removed or changed.
        if (modificato) locale.Salva();
        return msg;
    }

    /// <summary>Il profilo dell'impostazione, se è cambiato: il file va tolto e riscritto in ogni auto installata del gioco.</summary>
    public static List<string> RiapplicaProfilo(Configurazione cfg, IEnumerable<ISim> sims, Action<string>? log = null)
    {
        log ??= _ => { };
        // Comparing firma with the signature stored for each sim decides whether that sim needs
        // any work.
        var firma = cfg.FirmaProfili;
        var locale = StatoLocale.Carica();
        var msg = new List<string>();
        var momento = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        var modificato = false;
        foreach (var sim in sims)
        {
            if (sim.Radice == null) continue;
            if (locale.ProfiloApplicato.GetValueOrDefault(sim.Id, "") == firma) continue;
            if (firma == "")
            { locale.ProfiloApplicato.Remove(sim.Id); modificato = true; continue; } // nessun profilo diverso dal manuale
            var installate = locale.Auto.Values.Where(a => a.Sim == sim.Id).ToList();
            // An open game blocks only when it has liveries to rewrite; with none, the signature
            // is recorded at once.
            if (installate.Count > 0 && sim.GiocoAperto())
            { msg.Add(Lingua.T("pr_attesa", sim.NomeVisibile)); log($"profilo: {sim.NomeVisibile} è aperto, si riprova al giro dopo"); continue; }
            var riscritte = 0;
            foreach (var a in installate)
            {
                // Each livery gets the profile of the team that owns it, so liveries of different
                // teams in one sim can receive different profiles.
                var nuovi = sim.RiapplicaProfilo(a, cfg.ProfiloDi(cfg.SquadraDi(a)),
                    (pieno, rel) => { var q = Path.Combine(Cartelle.Backup, momento, sim.Id, rel.Replace('/', Path.DirectorySeparatorChar)); FileSicuro.CopiaSicura(pieno, q); log($"copia di sicurezza: {q}"); });
                // The returned file keys and hashes replace the recorded ones, so later hash
                // comparisons match the rewritten files.
                foreach (var (chiave, sha) in nuovi) a.File[chiave] = sha;
                // Saves after each rewritten livery, so progress is kept if a later livery fails.
                if (nuovi.Count > 0) { riscritte++; locale.Salva(); msg.Add(Lingua.T("pr_riscritta", sim.NomeVisibile, a.Nome)); log($"profilo: {sim.NomeVisibile} {a.Nome} aggiornata"); }
            }
            // Recorded even when no file was rewritten, so this signature is not applied again to
            // this sim.
            locale.ProfiloApplicato[sim.Id] = firma;
            modificato = true;
        }
        if (modificato) locale.Salva();
        return msg;
    }

    async Task<RisultatoGiro> GiroSquadra(bool forza, CancellationToken ct, IProgress<Avanzamento>? avanzamento)
    {
        var msg = new List<string>();
        var attese = new List<string>(); // i sim «aperti»: la scelta riparte nel giro dopo
        var vetture = new List<VetturaAggiornata>();
        var conflitti = new List<string>(); // scelte impossibili: se non resta altro il giro è «nessun cambiamento»
        var token = squadra.Token;
        // Without a token the user must log in again; the server is not contacted.
        if (token == null) return new(EsitoGiro.DaAccedere, msg);
        using var api = creaClient(token);

        StatoServer stato;
        // The configured number is sent only when it lies between 1 and 998, otherwise null.
        try { stato = await api.Stato(cfg.Numero is > 0 and <= 998 ? cfg.Numero : null, ct); }
        catch (ErroreServer ex) when (ex.Codice == "non_piu_nel_team")
        {
            TogliLivreeSquadra(msg);
            return new(EsitoGiro.FuoriDalTeam, msg);
        }
        catch (ErroreServer ex) when (ex.Stato == HttpStatusCode.Unauthorized) { return new(EsitoGiro.DaAccedere, msg); }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ErroreServer)
        { log($"server non raggiungibile: {ex.Message}"); return new(EsitoGiro.ServerNonRaggiungibile, msg); }

        // The id comes from the server each round; ProcessaEventi, Occupante and the state keys
        // rely on it.
        squadra.Id = stato.Squadra.Id; squadra.Nome = stato.Squadra.Nome;
        eventiDelGiro = stato.Eventi; // si leggono dopo, finito il giro della squadra
        // The Discord number is kept only between 1 and 998; the nation becomes its ISO code, or
        // null when Nazioni.Trova finds nothing.
        if (stato.ProfiloDiscord is { } pd) { squadra.NumeroDiscord = pd.Numero is > 0 and <= 998 ? pd.Numero : null; squadra.NazioneDiscord = Nazioni.Trova(pd.Nazione)?.Iso; }
        var sq = squadra.Id;
        var locale = StatoLocale.Carica();
        // Must run before the comparison so legacy installs are found under this team's keys.
        AdottaLivree(locale);

        // A job with a manifest is an install or update; one with a null manifest is a removal,
        // and server is also null when the server no longer names the car.
        var lavori = new List<(ISim sim, AutoServer server, Manifest? nuovo, AutoInstallata? prima)>();
        var sulServer = new HashSet<string>(); // tutto quello che il server conosce, anche ritirato
        foreach (var a in stato.Auto)
        {
            var sim = sims.FirstOrDefault(s => s.Id == a.Sim);
            if (sim?.Radice == null) continue; // il PC non ha questo sim: si aspetta
            var chiave = StatoLocale.Chiave(sq, a.Sim, a.Auto);
            // Added before the retired check, so retired cars are not scheduled a second time by
            // the vanished-car loop below.
            sulServer.Add(chiave);
            locale.Auto.TryGetValue(chiave, out var prima);
            if (a.Ritirata)
            { if (prima != null) lavori.Add((sim, a, null, prima)); continue; }
            // An unchanged manifest hash means nothing to do, unless forza asks for a full
            // recheck.
            if (!forza && prima?.ManifestSha256 == a.ManifestSha256) continue;
            var (m, _) = await api.Manifest(a.ManifestSha256, ct);
            if (prima == null && !sim.VetturaInstallata(m)) // livrea nuova e vettura assente: non si mette
            {
                log($"{sim.NomeVisibile}: {m.Nome} non si mette, la vettura non è su questo PC");
                continue;
            }
            var occupante = Occupante(locale, sim, m); // file già messi da un'altra squadra: non si toccano
            if (occupante != null)
            {
                conflitti.Add(Lingua.T("l_conflitto", sim.NomeVisibile, m.Nome, occupante));
                continue;
            }
            lavori.Add((sim, a, m, prima));
        }

        // Le livree che la squadra aveva e che il server non nomina più: via.
        foreach (var (chiave, prima) in locale.Auto.ToList())
        {
            // Only this team's installs can be removed here.
            if (prima.Squadra != sq) continue;
            var sim = sims.FirstOrDefault(s => s.Id == prima.Sim);
            if (sulServer.Contains(chiave) || sim?.Radice == null) continue;
            lavori.Add((sim, null, null, prima)); // ritirata
        }

        // With no jobs, conflicts are only logged and returned, and msg stays empty.
        if (lavori.Count == 0)
        {
            foreach (var c in conflitti) log(c);
            return new(EsitoGiro.NienteDiNuovo, msg, null, null, conflitti);
        }

        var inArrivo = Cartelle.InArrivo;
        var daScaricare = new List<(ISim sim, FileManifest f, string vettura)>();
        var gia = new HashSet<string>();
        foreach (var (sim, _, m, _) in lavori)
        {
            if (m == null) continue;
            // gia holds the blobs queued so far, across all jobs: a blob shared by two sims is
            // downloaded once, counted under the first that lacks it, and not hashed again in the
            // game of the next. Blobs already waiting or already in the game are skipped.
            foreach (var f in m.File.DistinctBy(x => x.Sha256))
                if (!gia.Contains(f.Sha256) && !File.Exists(Path.Combine(inArrivo, f.Sha256)) && !sim.GiaPresente(f))
                { gia.Add(f.Sha256); daScaricare.Add((sim, f, m.Nome)); }
        }

        // Sims in order of first appearance in lavori; downloads and progress follow this order.
        var simDelGiro = lavori.Select(l => l.sim).Distinct().ToList();
        daScaricare = [.. daScaricare.OrderBy(d => simDelGiro.IndexOf(d.sim))]; //si scarica gioco per gioco
        var aperti = simDelGiro.Where(s => s.GiocoAperto()).ToList(); //il gioco aperto non si tocca
        // fatti counts downloaded bytes per sim; totali sums the sizes to fetch, e.g. blobs of 3
        // MB and 1 MB give a total of 4 MB.
        var fatti = simDelGiro.ToDictionary(s => s.Id, _ => 0L);
        var totali = simDelGiro.ToDictionary(s => s.Id, s => daScaricare.Where(d => d.sim == s).Sum(d => d.f.Dimensione));
        // Number of jobs per sim, shown in progress reports.
        var livree = simDelGiro.ToDictionary(s => s.Id, s => lavori.Count(l => l.sim == s));
        var installati = new HashSet<string>(); // i sim che il giro ha finito
        var orologio = Stopwatch.StartNew();
        // Reports with subito false are dropped until 50 ms have passed since the last report;
        // forced reports always go out and restart the clock.
        void Riporta(FaseGiro fase, ISim? attivo, bool subito = true, string? vettura = null)
        {
            if (avanzamento == null || (!subito && orologio.ElapsedMilliseconds < 50)) return;
            orologio.Restart();
            avanzamento.Report(new(fase,
                [.. simDelGiro.Select(s => new AvanzamentoSim(s.Id, s.NomeVisibile, s.Eseguibile, livree[s.Id], fatti[s.Id], totali[s.Id], installati.Contains(s.Id)))],
                attivo?.Id, aperti.Count > 0, vettura));
        }
        // When nothing is to be downloaded the default tuple has a null sim, so the first sim of
        // the round is shown; lavori is not empty here, so that sim exists.
        Riporta(FaseGiro.Scarico, daScaricare.FirstOrDefault().sim ?? simDelGiro[0], subito: true,
            vettura: daScaricare.FirstOrDefault().vettura);
        foreach (var d in daScaricare)
        {
            var (sim, f, nome) = d;
            log($"scarico {f.Percorso} ({f.Dimensione / 1024} KB)");
            // The chunk callback adds n to fatti; afterwards the count is set to the value before
            // plus the full size, so it is exact whatever the callbacks reported.
            var fattiPrima = fatti[sim.Id];
            await api.ScaricaBlob(f.Sha256, Path.Combine(inArrivo, f.Sha256), ct,
                n => { fatti[sim.Id] += n; Riporta(FaseGiro.Scarico, sim, subito: false, vettura: nome); });
            fatti[sim.Id] = fattiPrima + f.Dimensione;
            Riporta(FaseGiro.Scarico, sim, subito: true, vettura: nome);
        }
        var installate = new Dictionary<string, int>();
        // Maps each sim to the index of its last job: jobs acc, ac, acc give acc 2 and ac 1.
        for (var i = 0; i < lavori.Count; i++) installate[lavori[i].sim.Id] = i;
        var ultimo = -1;
        foreach (var (sim, server, m, prima) in lavori)
        {
            // Incremented first so it equals the current job's index when compared below.
            ultimo++;
            if (!aperti.Contains(sim)) Riporta(FaseGiro.Installazione, sim, vettura: m?.Nome ?? prima?.Nome);
            // Open sims are skipped; their downloaded blobs stay in InArrivo for a later round.
            if (aperti.Contains(sim)) { attese.Add(Lingua.T("l_pronta", sim.NomeVisibile, server?.Nome ?? prima?.Nome)); continue; }
            var momento = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            // The key uses the server car, or the installed record for cars the server no longer
            // names.
            var chiave = StatoLocale.Chiave(sq, sim.Id, server?.Auto ?? prima!.Auto);
            if (m == null)
            {
                sim.Rimuovi(prima!, (pieno, rel) => { var q = Path.Combine(Cartelle.Backup, momento, sim.Id, rel.Replace('/', Path.DirectorySeparatorChar)); FileSicuro.CopiaSicura(pieno, q); log($"copia di sicurezza: {q}"); });
                locale.Auto.Remove(chiave);
                msg.Add(Lingua.T("l_ritirata", sim.NomeVisibile, prima!.Nome));
                vetture.Add(new(sim.Id, sim.NomeVisibile, prima!.Nome, Ritirata: true));
            }
            else
            {
                // SimAcc receives the paths of all recorded race copies before it applies the
                // livery.
                if (sim is SimAcc acc) acc.CopieEvento = locale.Copie.Select(c => c.Percorso).ToList();
                // The blob comes from InArrivo when downloaded, else from the file already at its
                // manifest path in the game, which is why such blobs were not downloaded.
                string Sorgente(string sha) => File.Exists(Path.Combine(inArrivo, sha))
                    ? Path.Combine(inArrivo, sha)
                    : Path.Combine(sim.Radice!, m.File.First(x => x.Sha256 == sha).Percorso.Replace('/', Path.DirectorySeparatorChar));
                void Salva(string pieno, string rel)
                {
                    var p = Path.Combine(Cartelle.Backup, momento, sim.Id, rel.Replace('/', Path.DirectorySeparatorChar));
                    FileSicuro.CopiaSicura(pieno, p);
                    log($"copia di sicurezza: {p}");
                }
                // Applica returns the written files with their hashes; they become the record's
                // file map, compared case-insensitively.
                var scritti = sim.Applica(m, Sorgente, prima, cfg.ProfiloDi(squadra), Salva);
                locale.Auto[chiave] = new AutoInstallata
                {
                    Squadra = sq, Sim = sim.Id, Auto = m.Auto, Nome = m.Nome, Versione = m.Versione,
                    ManifestSha256 = server!.ManifestSha256,
                    File = new Dictionary<string, string>(scritti, StringComparer.OrdinalIgnoreCase),
                };
                vetture.Add(new(sim.Id, sim.NomeVisibile, m.Nome, Ritirata: false));
                msg.Add(Lingua.T("l_aggiornata", sim.NomeVisibile, m.Nome, m.Versione) +
                    (string.IsNullOrWhiteSpace(m.Note) ? "" : " - " + m.Note));
            }
            // Saved after every job, so finished jobs stay recorded if a later one throws.
            locale.Salva();
            // The sim counts as finished only after its last job, which triggers its final
            // progress report.
            if (installate[sim.Id] == ultimo) { installati.Add(sim.Id); Riporta(FaseGiro.Installazione, sim, vettura: m?.Nome ?? prima?.Nome); }
        }

        PulisciInArrivo(lavori, aperti);
        foreach (var s in msg.Concat(attese).Concat(conflitti)) log(s);
        // TuttoBloccato only when every sim of the round is open; when just some are open the
        // round is Aggiornato, with their waits listed.
        return new(aperti.Count > 0 && aperti.Count == lavori.Select(l => l.sim).Distinct().Count()
            ? EsitoGiro.TuttoBloccato : EsitoGiro.Aggiornato, msg, attese, vetture, conflitti);
    }

    /// <summary>Il nome della squadra che nello stesso sim ha già messo un file di questa vettura: null se nessuna.</summary>
    string? Occupante(StatoLocale locale, ISim sim, Manifest m)
    {
        foreach (var x in locale.Auto.Values)
        {
            // Only installs of other teams in the same sim count.
            if (x.Sim != sim.Id || x.Squadra == squadra.Id) continue;
            // One shared path, compared case-insensitively, is enough to make a conflict.
            if (!m.File.Any(f => x.File.Keys.Contains(f.Percorso, StringComparer.OrdinalIgnoreCase))) continue;
            // Name lookup: the team with that id; for an install with an empty team, another team
            // that inherits liveries; otherwise "?" for an empty team, or the raw id.
            return cfg.Squadre.FirstOrDefault(s => s.Id != null && s.Id == x.Squadra)?.Nome
                ?? (x.Squadra == "" ? cfg.Squadre.FirstOrDefault(s => s.EreditaLivree && s != squadra)?.Nome : null)
                ?? (x.Squadra == "" ? "?" : x.Squadra);
        }
        return null;
    }

    /// <summary>Le installazioni senza squadra (dalla versione precedente) passano tutte alla squadra che le eredita.</summary>
    void AdottaLivree(StatoLocale locale)
    {
        if (!squadra.EreditaLivree) return;
        // ToList takes a snapshot so entries can be removed and re-added during the loop.
        foreach (var (chiave, a) in locale.Auto.Where(x => x.Value.Squadra == "").ToList())
        {
            a.Squadra = squadra.Id;
            locale.Auto.Remove(chiave);
            // Re-keyed so the entry is found under this team's key from now on.
            locale.Auto[StatoLocale.Chiave(squadra.Id, a.Sim, a.Auto)] = a;
            log($"{squadra.Nome}: livrea {a.Nome} della versione precedente adottata");
        }
        // Cleared on this object so later rounds skip adoption; the state is saved even when
        // nothing moved.
        squadra.EreditaLivree = false;
        locale.Salva();
    }

    void PulisciInArrivo(List<(ISim sim, AutoServer? server, Manifest? nuovo, AutoInstallata? prima)> lavori, List<ISim> aperti)
    {
        if (!Directory.Exists(Cartelle.InArrivo)) return;
        // usati are hashes installed this round; attesi are hashes that open games still need.
        var usati = lavori.Where(l => l.nuovo != null && !aperti.Contains(l.sim)).SelectMany(l => l.nuovo!.File.Select(f => f.Sha256)).ToHashSet();
        var attesi = lavori.Where(l => l.nuovo != null && aperti.Contains(l.sim)).SelectMany(l => l.nuovo!.File.Select(f => f.Sha256)).ToHashSet();
        foreach (var f in Directory.GetFiles(Cartelle.InArrivo))
        {
            var sha = Path.GetFileName(f);
            if (!usati.Contains(sha) || attesi.Contains(sha)) //non usata in questo giro, oppure un gioco aperto la aspetta: si tiene una settimana
                if (File.GetLastWriteTime(f) >= DateTime.Now.AddDays(-7)) continue;
            // Example: a blob used this round and not awaited is deleted at once; an unused one
            // written 3 days ago is kept, one written 8 days ago is deleted.
            File.Delete(f);
        }
    }

    /// <summary>L'utente toglie la sua squadra: le livree dei sim che aveva addosso si ritirano.</summary>
    public static async Task<List<string>> Rimuovi(Configurazione cfg, SquadraCollegata squadra,
        IEnumerable<ISim> sims, Action<string>? log = null, CancellationToken ct = default)
    {
        var msg = new List<string>();
        // The liveries are removed before logging out, by an engine built just for this team.
        new Sincronizzatore(cfg, squadra, sims, log).TogliLivreeSquadra(msg);
        if (squadra.Token is { } tok)
        {
            // A failed logout is only logged; the team is still removed from the configuration.
            try { using var api = new ClientApi(cfg.Server, tok); await api.Esci(ct); }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ErroreServer)
            { log?.Invoke($"{squadra.Nome}: server non avvisato dell'uscita ({ex.Message})"); }
        }
        cfg.Squadre.Remove(squadra);
        cfg.Salva();
        return msg;
    }

    /// <summary>Toglie col backup le livree installate per la squadra e le sue copie per le gare.</summary>
    public void TogliLivreeSquadra(List<string> msg)
    {
        var locale = StatoLocale.Carica();
        var momento = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        foreach (var sim in sims)
        {
            if (sim.Radice == null) continue;
            // LivreeDi decides which installs belong to the team; ToList allows removing entries
            // while iterating.
            foreach (var (chiave, a) in locale.Auto.Where(x => x.Value.Sim == sim.Id && locale.LivreeDi(squadra).Contains(x.Value)).ToList())
            {
                sim.Rimuovi(a, (pieno, rel) =>
                {
                    var dest = Path.Combine(Cartelle.Backup, momento, sim.Id, rel.Replace('/', Path.DirectorySeparatorChar));
                    FileSicuro.CopiaSicura(pieno, dest);
                    log($"copia di sicurezza: {dest}");
                });
                locale.Auto.Remove(chiave);
                // Saved after each removal, so what is already removed stays recorded if a later
                // removal throws.
                locale.Salva();
                msg.Add(Lingua.T("l_tolta", sim.NomeVisibile, a.Nome));
            }
        }
        foreach (var c in locale.Copie.Where(c => c.Squadra == squadra.Id).ToList())
        {
            // Without an ACC root the record is still dropped and no file is touched.
            if (sims.OfType<SimAcc>().FirstOrDefault() is { Radice: not null } acc)
                acc.TogliCopia(c, (pieno, rel) => { var q = Path.Combine(Cartelle.Backup, momento, acc.Id, rel.Replace('/', Path.DirectorySeparatorChar)); FileSicuro.CopiaSicura(pieno, q); log($"copia di sicurezza: {q}"); });
            locale.Copie.Remove(c);
            locale.Salva();
            msg.Add(Lingua.T("ev_tolta", "ACC", Path.GetFileNameWithoutExtension(c.Percorso)));
        }
        // InArrivo is one folder for all teams, so it is emptied only when no other active team
        // remains.
        if (!cfg.Attive.Any(s => s != squadra) && Directory.Exists(Cartelle.InArrivo))
            foreach (var f in Directory.GetFiles(Cartelle.InArrivo)) File.Delete(f);
        foreach (var m in msg) log(m);
    }
}

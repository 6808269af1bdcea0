using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SyncLivree.Core;

public sealed class SimAcc : ISim
{
    public const int SteamAppId = 805550;

    private readonly string? radiceForzata;

    // Campi che restano quelli del file già installato dal pilota, se presenti
    // (oltre a tutti quelli che iniziano con "competitor").
    private static readonly string[] CampiPilota =
        { "raceNumber", "raceNumberPadding", "cupCategory", "carGuid", "teamGuid" };

    // Campi del pilota che si conservano solo se impostati (testo non vuoto o numero diverso da zero).
    private static readonly string[] CampiPilotaSeImpostati = { "nationality", "displayName" };

    public SimAcc(string? radiceForzata = null) => this.radiceForzata = radiceForzata;

    public string Id => "acc";
    public string NomeVisibile => "ACC";

    public string? Eseguibile =>
        Steam.Librerie().Select(l => Path.Combine(l, "common", "Assetto Corsa Competizione", "acc.exe"))
            .FirstOrDefault(File.Exists);

    public string? Radice =>
        radiceForzata
        ?? (Steam.Installato(SteamAppId) || Eseguibile is not null
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                           "Assetto Corsa Competizione", "Customs")
            : null);

    /// <summary>Le vetture di ACC vengono tutte col gioco.</summary>
    public bool VetturaInstallata(Manifest m) => true;

    public IReadOnlyCollection<string> CopieEvento { get; set; } = Array.Empty<string>();

    public bool GiocoAperto()
    {
        foreach (var nome in new[] { "AC2-Win64-Shipping", "acc" })
        {
            var p = Process.GetProcessesByName(nome);
            var aperto = p.Length > 0;
            // Process objects hold handles, so they are released before returning.
            foreach (var x in p) x.Dispose();
            if (aperto) return true;
        }
        return false;
    }

    // Requires a root. Every file operation goes through this check, so a path with ".."
    // cannot leave the livery folder.
    private string Pieno(string percorso) => Dentro(Radice!, percorso);

    /// <summary>Il percorso sotto la radice; un percorso che ne esce è un errore (lo usano anche AC, AC Rally e AC EVO)</summary>
    internal static string Dentro(string radice, string percorso)
    {
        var pieno = Path.Combine(radice, percorso.Replace('/', Path.DirectorySeparatorChar));
        // An empty root resolves to the current directory, so relative paths are still checked
        // against a real prefix.
        var radiceCompleta = Path.GetFullPath(radice.Length == 0 ? "." : radice);
        if (!Path.EndsInDirectorySeparator(radiceCompleta))
            radiceCompleta += Path.DirectorySeparatorChar;
        // The root ends with a separator, so a sibling folder whose name merely starts with the
        // root's name is rejected. The comparison ignores case, as Windows paths do.
        if (!Path.GetFullPath(pieno).StartsWith(radiceCompleta, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException($"Percorso fuori dalla cartella delle livree: {percorso}");
        return pieno;
    }

    /// <summary>
    /// I json delle auto (sotto "Cars/") non si confrontano per hash: vanno sempre uniti
    /// con il file del pilota.
    /// </summary>
    private static bool EJsonAuto(string percorso) =>
        percorso.StartsWith("Cars/", StringComparison.OrdinalIgnoreCase);

    public bool GiaPresente(FileManifest f)
    {
        // Car jsons always go through the merge, so they are never reported as present.
        if (EJsonAuto(f.Percorso)) return false;
        var dst = Pieno(f.Percorso);
        // Comparing size first avoids hashing files that obviously differ.
        return File.Exists(dst) && new FileInfo(dst).Length == f.Dimensione
            && FileSicuro.Sha256File(dst) == f.Sha256;
    }

    // ---------------------------------------------------------------------
    // Json di livrea di ACC.
    //
    // ACC li scrive in UTF-16 LE con BOM e fine riga a capo+avanzamento.
    // ---------------------------------------------------------------------
    public static JsonObject LeggiJsonAcc(byte[] b)
    {
        string testo;
        if (b.Length >= 2 && b[0] == 0xFF && b[1] == 0xFE)
            testo = Encoding.Unicode.GetString(b, 2, b.Length - 2);
        else if (b.Length >= 2 && b[0] == 0xFE && b[1] == 0xFF)
            testo = Encoding.BigEndianUnicode.GetString(b, 2, b.Length - 2);
        else if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
            testo = Encoding.UTF8.GetString(b, 3, b.Length - 3);
        // UTF-16 LE senza BOM: si riconosce dal secondo byte a zero
        else if (b.Length >= 2 && b[1] == 0 && b[0] != 0) testo = Encoding.Unicode.GetString(b);
        else testo = Encoding.UTF8.GetString(b);
        var opzioni = new JsonDocumentOptions { AllowTrailingCommas = true };
        // A root that is not an object makes AsObject throw InvalidOperationException, which is
        // why readers catch it alongside JsonException.
        return JsonNode.Parse(testo, null, opzioni)!.AsObject();
    }

    public static byte[] ScriviJsonAcc(JsonObject o)
    {
        var testo = o.ToJsonString(new JsonSerializerOptions { WriteIndented = true, NewLine = "\r\n" });
        var pre = Encoding.Unicode.GetPreamble();
        var dati = Encoding.Unicode.GetBytes(testo);
        var r = new byte[pre.Length + dati.Length];
        pre.CopyTo(r, 0);
        dati.CopyTo(r, pre.Length);
        return r;
    }

    /// <summary>
    /// Unisce il json del pacchetto con quello del pilota: i campi del pilota (numero, categoria,
    /// guid, "competitor...") restano i suoi; nazionalità e nome visibile solo se impostati.
    /// Infine si applica il profilo del pilota.
    /// </summary>
    public static JsonObject Unisci(JsonObject modello, JsonObject? delPilota, ProfiloPilota profilo)
    {
        // The model is cloned so the downloaded template is never mutated. Pilot values are cloned
        // too, because a node cannot belong to two objects.
        var o = modello.DeepClone().AsObject();
        if (delPilota is not null)
            foreach (var (c, v) in delPilota)
            {
                if (CampoDelPilota(c))
                    o[c] = v?.DeepClone();
                else if (CampiPilotaSeImpostati.Contains(c, StringComparer.OrdinalIgnoreCase) && Impostato(v))
                    o[c] = v!.DeepClone();
            }
        // Runs last, so the profile overrides both the package and the pilot's own values.
        profilo.ApplicaAcc(o);
        return o;
    }

    private static bool CampoDelPilota(string k) =>
        CampiPilota.Contains(k, StringComparer.OrdinalIgnoreCase) || k.StartsWith("competitor", StringComparison.OrdinalIgnoreCase);

    private static bool Impostato(JsonNode? v)
    {
        if (v is JsonValue val && val.TryGetValue<string>(out var s))
            return !string.IsNullOrWhiteSpace(s);
        if (v is JsonValue val2 && val2.TryGetValue<long>(out var n))
            return n != 0;
        // Any value that is neither a string nor an integer counts as set, unless it is a JSON
        // null.
        return v is not null;
    }

    /// <summary>Il primo json di auto fra i file installati, in ordine di percorso.</summary>
    public static string? JsonBase(AutoInstallata a) =>
        a.File.Keys.Where(p => EJsonAuto(p) && p.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
              .OrderBy(p => p, StringComparer.Ordinal).FirstOrDefault();

    /// <summary>
    /// Guid per una copia dell'evento: ricavato in modo stabile dal guid di base, dal nome della
    /// livrea e dal numero, e sempre diverso da quello di base.
    /// </summary>
    public static JsonNode? GuidCopia(JsonNode? guidBase, string skin, int numero)
    {
        // A guid that is missing or not an integer is returned unchanged, so the copy then shares
        // it with the base.
        if (guidBase is not JsonValue v || !v.TryGetValue<long>(out var guid))
            return guidBase?.DeepClone();
        var h = SHA256.HashData(Encoding.UTF8.GetBytes($"{guid}|{skin.ToLowerInvariant()}|{numero}"));
        const long tetto = 1_000_000_000;
        // The first four hash bytes taken modulo 1,000,000,000 and offset by the same amount give
        // a value from 1,000,000,000 to 1,999,999,999. For example, base guid 1234, skin "Red" and
        // number 7 hash the text "1234|red|7".
        var nuovo = tetto + (BitConverter.ToUInt32(h, 0) % tetto);
        // This guarantees the copy never keeps the base guid. The +1 case can reach 2,000,000,000.
        return JsonValue.Create(nuovo == guid ? nuovo + 1 : nuovo);
    }

    /// <summary>Legge il raceNumber di un json di assetto installato. Un file
    /// illeggibile si tratta come numero non indicato.</summary>
    public int? NumeroDi(string relBase)
    {
        var f = Pieno(relBase);
        if (!File.Exists(f)) return null;
        // A raceNumber that is not an integer throws inside GetValue and is reported as not given.
        try { return LeggiJsonAcc(File.ReadAllBytes(f))["raceNumber"]?.GetValue<int>(); }
        catch (Exception e) when (e is System.Text.Json.JsonException or InvalidOperationException
                                   or FormatException or IOException) { return null; }
    }

    /// <summary>Copia per l'evento di una livrea: lo stesso json col numero indicato e un guid
    /// proprio. null se il modello non c'è o non è leggibile.</summary>
    public (string percorso, byte[] dati)? PreparaCopiaEvento(string relBase, int numero)
    {
        var f = Pieno(relBase);
        if (!File.Exists(f)) return null;
        JsonObject o;
        try { o = LeggiJsonAcc(File.ReadAllBytes(f)); }
        catch (Exception e) when (e is JsonException or InvalidOperationException or IOException) { return null; }
        o["raceNumber"] = numero;
        // il guid della copia dipende dal guid di base, dal nome della livrea e dal numero
        if (o.ContainsKey("carGuid"))
            o["carGuid"] = GuidCopia(o["carGuid"], o["customSkinName"]?.GetValue<string>() ?? "", numero);
        // With no '/' in the path, LastIndexOf gives -1 and the folder becomes empty. For example,
        // "Cars/a.json" with number 7 gives "Cars/a_7.json".
        var cartella = relBase[..(relBase.LastIndexOf('/') + 1)];
        var nome = Path.GetFileNameWithoutExtension(relBase);
        return ($"{cartella}{nome}_{numero}.json", ScriviJsonAcc(o));
    }

    /// <summary>
    /// Scrive una copia dell'evento e ne restituisce l'hash. Se c'è già un file uguale non lo
    /// riscrive; se c'è un file diverso, lo sovrascrive solo se corrisponde all'hash registrato.
    /// null se il file presente è del pilota.
    /// </summary>
    public string? ScriviCopia(string percorso, byte[] dati, string? hashRegistrato)
    {
        var dst = Pieno(percorso);
        var hash = FileSicuro.Sha256(dati);
        if (File.Exists(dst))
        {
            var presente = FileSicuro.Sha256File(dst);
            // Identical content is not rewritten, so the file's timestamp is preserved.
            if (presente == hash) return hash;
            // A differing file not matching the recorded hash was written or changed by someone
            // else. It is left untouched.
            if (hashRegistrato is null || presente != hashRegistrato) return null;
        }
        FileSicuro.ScriviByte(dst, dati);
        return hash;
    }

    public bool TogliCopia(CopiaEvento c, Action<string, string> salvaBackup)
    {
        var f = Pieno(c.Percorso);
        if (!File.Exists(f)) return false;
        // A backup is taken only when the copy was changed after being written.
        if (FileSicuro.Sha256File(f) != c.Sha256) salvaBackup(f, c.Percorso);
        File.Delete(f);
        return true;
    }

    /// <summary>
    /// Applica il profilo del pilota ai json di auto installati e restituisce gli hash
    /// dei file riscritti.
    /// </summary>
    public Dictionary<string, string> RiapplicaProfilo(AutoInstallata a, ProfiloPilota profilo, Action<string, string> salvaBackup)
    {
        var hash = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (rel, h) in a.File)
        {
            var f = Pieno(rel);
            if (!EJsonAuto(rel) || !File.Exists(f)) continue;
            var dati = File.ReadAllBytes(f);
            JsonObject o;
            try { o = LeggiJsonAcc(dati); }
            catch (Exception e) when (e is JsonException or InvalidOperationException) { continue; }
            var nuovo = o.DeepClone().AsObject();
            profilo.ApplicaAcc(nuovo);
            // Comparing serialized text skips files the profile leaves unchanged. These files are
            // neither backed up nor included in the result.
            if (nuovo.ToJsonString() == o.ToJsonString()) continue;
            // A backup is made only when the file differs from what was last installed.
            if (FileSicuro.Sha256(dati) != h) salvaBackup(f, rel);
            var bytes = ScriviJsonAcc(nuovo);
            FileSicuro.ScriviByte(f, bytes);
            hash[rel] = FileSicuro.Sha256(bytes);
        }
        return hash;
    }

    /// <summary>Il json installato più recente con la stessa livrea e lo stesso modello di
    /// veicolo, escluse le copie per l'evento.</summary>
    private JsonObject? StessaLivreaAltroNome(JsonObject modello, string cartellaCars)
    {
        var skin = modello["customSkinName"]?.GetValue<string>();
        if (string.IsNullOrEmpty(skin) || !Directory.Exists(cartellaCars)) return null;
        // Compared as JSON text, so 5 and "5" differ, and two files both lacking the field match.
        var tipo = modello["carModelType"]?.ToJsonString();
        var escluse = CopieEvento.Select(c => Path.GetFullPath(Pieno(c)))
                                 .ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var f in new DirectoryInfo(cartellaCars).GetFiles("*.json")
                                 .OrderByDescending(x => x.LastWriteTimeUtc))
        {
            if (escluse.Contains(Path.GetFullPath(f.FullName))) continue;
            try
            {
                var o = LeggiJsonAcc(File.ReadAllBytes(f.FullName));
                if (string.Equals(o["customSkinName"]?.GetValue<string>(), skin, StringComparison.OrdinalIgnoreCase)
                    && o["carModelType"]?.ToJsonString() == tipo)
                    return o;
            }
            catch (Exception e) when (e is JsonException or InvalidOperationException or IOException) { }
        }
        return null;
    }

    // ---------------------------------------------------------------------
    // Installazione
    // ---------------------------------------------------------------------
    public Dictionary<string, string> Applica(
        Manifest m, Func<string, string> fileScaricato, AutoInstallata? prima, ProfiloPilota profilo,
        Action<string, string> salvaBackup)
    {
        var r = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var nuoveDds = new List<string>();
        var precedenti = prima?.File ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var f in m.File)
        {
            var dst = Pieno(f.Percorso);

            if (EJsonAuto(f.Percorso))
            {
                var modello = LeggiJsonAcc(File.ReadAllBytes(fileScaricato(f.Sha256)));
                JsonObject? delPilota = null;
                if (File.Exists(dst))
                {
                    var dati = File.ReadAllBytes(dst);
                    // An unreadable pilot file still gets backed up. The merge then starts from
                    // the package alone.
                    try { delPilota = LeggiJsonAcc(dati); } catch (Exception e) when (e is System.Text.Json.JsonException or InvalidOperationException) { }
                    // file cambiato rispetto all'ultima installazione: se ne fa una copia
                    if (!precedenti.TryGetValue(f.Percorso, out var h) || h != FileSicuro.Sha256(dati))
                        salvaBackup(dst, f.Percorso);
                }
                else
                {
                    // senza file del pilota si parte da un json installato della stessa livrea
                    delPilota = StessaLivreaAltroNome(modello, Path.GetDirectoryName(dst)!);
                }
                var unito = ScriviJsonAcc(Unisci(modello, delPilota, profilo));
                // Skips the write when the merged bytes already match the file.
                if (!File.Exists(dst) || FileSicuro.Sha256File(dst) != FileSicuro.Sha256(unito))
                    FileSicuro.ScriviByte(dst, unito);
                r[f.Percorso] = FileSicuro.Sha256(unito);
                continue;
            }

            // Unchanged files are not added to nuoveDds, so their dds files are kept.
            if (File.Exists(dst) && FileSicuro.Sha256File(dst) == f.Sha256) { r[f.Percorso] = f.Sha256; continue; }
            // i file modificati (tranne i dds) si salvano prima di sovrascriverli
            if (File.Exists(dst) && !f.Percorso.EndsWith(".dds", StringComparison.OrdinalIgnoreCase))
                if (!precedenti.TryGetValue(f.Percorso, out var h) || h != FileSicuro.Sha256File(dst))
                    salvaBackup(dst, f.Percorso);
            FileSicuro.CopiaSicura(fileScaricato(f.Sha256), dst);
            r[f.Percorso] = f.Sha256;
            nuoveDds.Add(f.Percorso);
        }

        // per ogni png nuovo si cancellano i dds derivati che non fanno parte del pacchetto
        var tutti = new HashSet<string>(m.File.Select(x => x.Percorso), StringComparer.OrdinalIgnoreCase);
        foreach (var png in nuoveDds.Where(p => p.EndsWith(".png", StringComparison.OrdinalIgnoreCase)))
        {
            var cartella = Path.GetDirectoryName(Pieno(png))!;
            var nome = Path.GetFileNameWithoutExtension(png);
            var relCartella = png[..png.LastIndexOf('/')];
            // Removes "<png name>_*.dds" files next to a replaced png unless the package itself
            // ships them.
            foreach (var dds in Directory.GetFiles(cartella, nome + "_*.dds"))
                if (!tutti.Contains(relCartella + "/" + Path.GetFileName(dds))) File.Delete(dds);
        }

        // tolta dal pacchetto: via anche dal pilota, ma solo se è ancora quella di prima
        foreach (var (rel, h) in precedenti)
        {
            // Files still delivered were already handled above.
            if (tutti.Contains(rel)) continue;
            var dst = Pieno(rel);
            // A file the pilot changed since the last install stays on disk.
            if (File.Exists(dst) && FileSicuro.Sha256File(dst) == h) File.Delete(dst);
        }
        return r;
    }

    public void Rimuovi(AutoInstallata prima, Action<string, string> salvaBackup)
    {
        // i json di auto si salvano e si cancellano sempre; gli altri file solo se non modificati
        foreach (var (rel, h) in prima.File)
        {
            var dst = Pieno(rel);
            if (!File.Exists(dst)) continue;
            if (EJsonAuto(rel))
                salvaBackup(dst, rel);
            // Car jsons are always deleted after their backup. Other files are deleted only when
            // they still match the installed hash.
            if (EJsonAuto(rel) || FileSicuro.Sha256File(dst) == h) File.Delete(dst);
        }
        // nelle cartelle delle livree si cancellano i dds e poi la cartella, se è vuota
        foreach (var cartella in prima.File.Keys.Where(p => !EJsonAuto(p)).Select(p => Path.GetDirectoryName(Pieno(p))!).Distinct())
        {
            if (!Directory.Exists(cartella)) continue;
            // All dds files in the folder go, including ones not listed in the install.
            foreach (var dds in Directory.GetFiles(cartella, "*.dds")) File.Delete(dds);
            // The folder is removed only if nothing else remains in it.
            if (Directory.EnumerateFileSystemEntries(cartella).Any()) continue;
            Directory.Delete(cartella);
        }
    }
}

using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SyncLivree.Core;

// Dove il programma legge e scrive
public static class Cartelle
{
    /// <summary>
    /// Settable. Every path below is recomputed from Base each time it is read.
    /// </summary>
    public static string Base { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZenleTec", "SyncLivree");
    public static string FileConfig => Path.Combine(Base, "config.json");
    public static string FileStato => Path.Combine(Base, "stato.json");
    public static string InArrivo => Path.Combine(Base, "in-arrivo");
    public static string Backup => Path.Combine(Base, "backup");
    public static string Log => Path.Combine(Base, "sync-livree.log");
}

public sealed class Configurazione
{
    public string Server { get; set; } = "https://zenletec.ai/livree";

    // Le squadre collegate: ognuna col suo token e il suo stato
    public List<SquadraCollegata> Squadre { get; set; } = new();

    public int IntervalloMinuti { get; set; } = 5;

    // Il profilo del pilota, comune a tutte le sue squadre
    public int? Numero { get; set; }
    public string? NomePilota { get; set; }
    public string? Nazione { get; set; }
    [JsonIgnore]
    public ProfiloPilota Profilo => ProfiloPilota.Da(Numero, NomePilota, Nazione);

    // Il profilo per una squadra: i valori del pilota, e dove mancano numero e
    // bandiera quelli che la squadra ha su Discord
    public ProfiloPilota ProfiloDi(SquadraCollegata? squadra)
    {
        ProfiloPilota p = Profilo;
        if (squadra is null) return p;
        ProfiloPilota suo = ProfiloPilota.Da(squadra.NumeroDiscord, null, squadra.NazioneDiscord);
        // The pilot's own number and flag win, and the team's values only fill gaps. The name is
        // always the pilot's. For example, pilot number null and team 7 give 7, while pilot 12 and
        // team 7 give 12.
        return new ProfiloPilota(p.Numero ?? suo.Numero, p.Nome, p.Nazione ?? suo.Nazione);
    }

    // La squadra di un'auto, o null se non si sa a chi appartiene. Senza id di
    // squadra, quella che eredita le livree di prima
    public SquadraCollegata? SquadraDi(AutoInstallata a)
        => Squadre.FirstOrDefault(s => s.Id is not null && s.Id == a.Squadra)
        ?? (a.Squadra == "" ? Squadre.FirstOrDefault(s => s.EreditaLivree) : null);

    // La firma dei profili: quello del pilota più numero e bandiera di ciascuna
    // squadra. Cambia quando c'è qualcosa da riapplicare
    [JsonIgnore]
    public string FirmaProfili
    {
        get
        {
            // The list is sorted by id with ordinal comparison, so the order of teams in the
            // config does not change the signature. For example, ids b then a give
            // "<pilot>#a=7/IT,b=/FR". A missing number leaves an empty slot.
            var extra = Squadre
                .Where(s => s.Id is not null && (s.NumeroDiscord is not null || s.NazioneDiscord is not null))
                .OrderBy(s => s.Id, StringComparer.Ordinal)
                .Select(s => $"{s.Id}={s.NumeroDiscord}/{s.NazioneDiscord}")
                .ToList();
            // With no team values the signature is exactly the pilot's own.
            return extra.Count == 0 ? Profilo.Firma : Profilo.Firma + "#" + string.Join(",", extra);
        }
    }

    // I campi del config vecchio a una squadra: si leggono, dopo la migrazione restano vuoti
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? TokenCifrato { get; set; }
    /// <summary>
    /// Once these are null they are left out of the saved file.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Squadra { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Pilota { get; set; }

    // Le radici indicate a mano
    public Dictionary<string, string> RadiciForzate { get; set; } = new();

    // Le squadre attive con un token leggibile
    [JsonIgnore]
    public IEnumerable<SquadraCollegata> Attive
        => Squadre.Where(s => s.Stato == StatoSquadra.Attiva && s.Token is not null);

    // La squadra con lo stesso nome viene aggiornata, altrimenti se ne aggiunge una
    public SquadraCollegata Collega(string nome, string? pilota, string token)
    {
        // Teams are matched by name, ignoring case, and not by Id. Reconnecting replaces the token
        // and makes the team active again, but does not set Id.
        SquadraCollegata? s = Squadre.FirstOrDefault(x => string.Equals(x.Nome, nome, StringComparison.OrdinalIgnoreCase));
        if (s is null)
        {
            s = new SquadraCollegata { Nome = nome };
            Squadre.Add(s);
        }
        s.Pilota = pilota;
        s.Token = token;
        s.Stato = StatoSquadra.Attiva;
        return s;
    }

    public static Configurazione Carica()
    {
        Configurazione c;
        try
        {
            // A missing file, invalid JSON or a literal null gives defaults. Other I/O errors
            // propagate.
            c = File.Exists(Cartelle.FileConfig)
                ? JsonSerializer.Deserialize<Configurazione>(File.ReadAllText(Cartelle.FileConfig)) ?? new()
                : new();
        }
        catch (JsonException) { c = new(); }
        c.Migra();
        return c;
    }

    // Il formato a una squadra diventa una voce in Squadre, col suo token cifrato
    private void Migra()
    {
        // Migration happens only when there are no teams yet, and the migrated team inherits
        // unassigned liveries. The old fields are always cleared, so a second load adds nothing.
        // If teams already exist, the old token is dropped.
        if (TokenCifrato != null && Squadre.Count == 0)
            Squadre.Add(new SquadraCollegata { Nome = Squadra ?? "", Pilota = Pilota,
                TokenCifrato = TokenCifrato, EreditaLivree = true });
        TokenCifrato = Squadra = Pilota = null;
    }

    public void Salva() => FileSicuro.ScriviTesto(Cartelle.FileConfig,
        JsonSerializer.Serialize(this, Opzioni));

    private static readonly JsonSerializerOptions Opzioni = new() { WriteIndented = true };
}

public sealed class SquadraCollegata
{
    // L'id della squadra sul server. null per i config vecchi
    public string? Id { get; set; }
    public string Nome { get; set; } = "";
    public string? Pilota { get; set; }
    // Il token cifrato col DPAPI, legato al profilo Windows
    public string? TokenCifrato { get; set; }
    public StatoSquadra Stato { get; set; }
    public DateTime? UltimoGiro { get; set; }
    // Si prende le auto senza squadra dichiarata, le installazioni di prima
    public bool EreditaLivree { get; set; }
    // L'indirizzo dell'icona già scaricata
    public string? Icona { get; set; }
    // Numero di gara e bandiera che la squadra ha su Discord. Quelli del pilota
    // valgono sopra: per chi fa più squadre ognuna ha i suoi
    public int? NumeroDiscord { get; set; }
    public string? NazioneDiscord { get; set; }

    // Il token in chiaro. null se manca o se è cifrato su un'altra macchina
    [JsonIgnore]
    public string? Token
    {
        get
        {
            // A missing token, a token that is not base64, or one that cannot be decrypted for
            // this Windows user gives null instead of throwing. Attive then skips the team.
            if (string.IsNullOrEmpty(TokenCifrato)) return null;
            try { return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(TokenCifrato),
                null, DataProtectionScope.CurrentUser)); }
            catch (CryptographicException) { return null; }
            catch (FormatException) { return null; }
        }
        // The setter encrypts with CurrentUser scope and stores base64. Setting null clears the
        // token.
        set => TokenCifrato = value is null ? null : Convert.ToBase64String(ProtectedData.Protect(
            Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
    }
}

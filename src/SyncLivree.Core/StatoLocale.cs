using System.Text.Json;

namespace SyncLivree.Core;

// Cosa c'è installato e di chi, per non riscaricare e per ripulire
public sealed class StatoLocale
{
    // La chiave include la squadra: due squadre con la stessa auto hanno
    // installazioni e pulizie distinte
    public static string Chiave(string squadraId, string sim, string auto) => $"{squadraId}/{sim}/{auto}";

    // Le installazioni di una squadra: le sue per id e, se eredita le livree,
    // quelle senza squadra di prima
    public IEnumerable<AutoInstallata> LivreeDi(SquadraCollegata s)
        => Auto.Values.Where(a => (s.Id is not null && a.Squadra == s.Id)
                                  || (s.EreditaLivree && a.Squadra == ""));

    /// <summary>
    /// The key comes from Chiave. For example, team "t1", sim "acc" and auto "x" give "t1/acc/x".
    /// </summary>
    public Dictionary<string, AutoInstallata> Auto { get; set; } = new();
    // La firma del profilo applicata, per chiave
    public Dictionary<string, string> ProfiloApplicato { get; set; } = new();
    public List<CopiaEvento> Copie { get; set; } = new();

    public static StatoLocale Carica()
    {
        // A missing or unreadable state is treated as an empty one, with nothing counted as
        // installed. Other I/O errors propagate.
        try { return File.Exists(Cartelle.FileStato)
                    ? JsonSerializer.Deserialize<StatoLocale>(File.ReadAllText(Cartelle.FileStato)) ?? new()
                    : new(); }
        catch (JsonException) { return new(); }
    }

    public void Salva() => FileSicuro.ScriviTesto(Cartelle.FileStato,
        JsonSerializer.Serialize(this, Opzioni));

    private static readonly JsonSerializerOptions Opzioni = new() { WriteIndented = true };
}

public sealed class CopiaEvento
{
    public string Squadra { get; set; } = "";
    /// <summary>
    /// "acc" is used when the JSON has no sim.
    /// </summary>
    public string Sim { get; set; } = "acc";
    public string Auto { get; set; } = "";
    public string Gara { get; set; } = "";
    public int Numero { get; set; }
    public string Titolo { get; set; } = "";
    public string? Scade { get; set; }
    public string Percorso { get; set; } = "";
    public string Sha256 { get; set; } = "";
}

public sealed class AutoInstallata
{
    /// <summary>
    /// An empty Squadra marks installs made without a team id. They go to the team that inherits
    /// liveries.
    /// </summary>
    public string Squadra { get; set; } = "";
    public string Sim { get; set; } = "";
    public string Auto { get; set; } = "";
    public string Nome { get; set; } = "";
    public int Versione { get; set; }
    public string ManifestSha256 { get; set; } = "";
    // percorso relativo → sha256
    public Dictionary<string, string> File { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

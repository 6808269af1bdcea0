using System.Diagnostics;
using System.IO;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SyncLivree.Core;

public sealed record VersioneServer(
    [property: JsonPropertyName("versione")] string Versione,
    [property: JsonPropertyName("sha256")] string Sha256,
    [property: JsonPropertyName("dimensione")] long Dimensione,
    [property: JsonPropertyName("url")] string Url);

/// <summary>
/// L'aggiornamento dell'app: il server pubblica l'ultima versione insieme
/// allo sha256 del suo installatore, che viene scaricato, controllato e
/// lanciato in modo silenzioso.
/// </summary>
public static class Aggiornamento
{
    /// <summary>Il nome della copia dell'installatore in <see cref="CartellaCopia"/>.</summary>
    public const string NomeCopia = "SyncLivree-aggiornamento.exe";

    /// <summary>
    /// With no entry assembly this is 0.0, which differs from any server version.
    /// </summary>
    public static Version Attuale =>
        Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);

    /// <summary>
    /// La forma scritta della versione: major.minor.build, senza revision.
    /// </summary>
    public static string Breve(Version v) => $"{v.Major}.{v.Minor}.{Math.Max(0, v.Build)}";

    public static string AttualeBreve => Breve(Attuale);

    /// <summary>La cartella dell'aggiornamento dell'app.</summary>
    public static string Cartella => Path.Combine(Cartelle.Base, "aggiornamento");

    /// <summary>
    /// La cartella in cui si copia l'installatore prima di lanciarlo.
    /// </summary>
    public static string CartellaCopia => Path.Combine(Cartella, "pillola");

    /// <summary>
    /// This sits inside CartellaCopia, so PulisciCopia removes it too.
    /// </summary>
    public static string FileAvanzamento =>
        Path.Combine(CartellaCopia, "avanzamento.txt");

    /// <summary>
    /// Gli argomenti dell'installatore silenzioso; con <paramref name="fileAvanzamento"/>
    /// l'installatore scrive lì la propria percentuale.
    /// </summary>
    public static string ArgomentiInstallatore(string? fileAvanzamento) =>
        OpzioniSilenziose
        + (fileAvanzamento is null ? "" : $" /AVANZAMENTO=\"{fileAvanzamento}\"");

    private const string OpzioniSilenziose = "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /NOCANCEL";

    public sealed record Tentativo(
        string Sha256,
        string Da,
        int Volte);

    private static string FileTentativi => Path.Combine(Cartelle.Base, "aggiornamento.json");

    private static Tentativo? LeggiTentativo()
    {
        try
        {
            // A missing or corrupt file reads as no attempt, which resets the count to 0.
            return JsonSerializer.Deserialize<Tentativo>(File.ReadAllText(FileTentativi));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    private static void ScriviTentativo(Tentativo t)
    {
        try
        {
            Directory.CreateDirectory(Cartelle.Base);
            // A reader never sees a half-written file: the new content is written beside it and
            // then moved over it.
            File.WriteAllText(FileTentativi + ".part", JsonSerializer.Serialize(t));
            File.Move(FileTentativi + ".part", FileTentativi, true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // senza questo l'installatore viene riprovato a ogni giro
        }
    }

    /// <summary>
    /// Quante volte è già stato provato lo stesso installatore partendo dalla
    /// stessa versione dell'app; 0 se il tentativo registrato è di un altro
    /// installatore o di un'altra versione.
    /// </summary>
    public static int VolteGiaProvate(Tentativo? prima, string sha, string da) =>
        prima is not null && prima.Sha256 == sha && prima.Da == da ? prima.Volte : 0;

    /// <summary>Quante volte lo stesso installatore viene provato al massimo.</summary>
    public const int MaxTentativi = 2;

    /// <summary>
    /// Scarica l'installatore dell'ultima versione in <see cref="Cartella"/>
    /// e ne restituisce il percorso e la versione; null se l'app è già
    /// aggiornata, l'installatore non viene dal server, è già stato provato
    /// troppe volte o è arrivato rovinato.
    /// </summary>
    public static async Task<(string exe, string versione)?> Prepara(
        string server,
        Action<string> log,
        IProgress<(long fatti, long totale)>? avanzamento = null,
        CancellationToken ct = default)
    {
        // This removes a copy left by an earlier launch before anything else is done.
        PulisciCopia();
        using var http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd($"SyncLivree/{Attuale}");
        var v = await http.GetFromJsonAsync<VersioneServer>(
            server.TrimEnd('/') + "/api/v1/app/ultima", ct);

        // Unset Build and Revision read as -1, so Normalizza makes 1.2 equal 1.2.0.0. Only
        // equality stops here, so an older server version is downloaded too.
        if (v is null
            || !Version.TryParse(v.Versione, out var nuova)
            || Normalizza(nuova) == Normalizza(Attuale))
            return null;

        // Solo un installatore di questo server si esegue.
        if (!v.Url.StartsWith(server.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
            return null;

        var da = Attuale.ToString();
        // The count is kept per installer hash and starting version, so a new installer or a
        // changed app version starts again from 0.
        var volte = VolteGiaProvate(LeggiTentativo(), v.Sha256, da);
        if (volte >= MaxTentativi)
        {
            // With MaxTentativi 2, the third run logs and writes 3, and later runs return without
            // logging.
            if (volte == MaxTentativi)
            {
                log($"aggiornamento dell'app: l'installatore della {nuova} è già stato installato {volte} volte ma l'app è ancora la {da}: non riprovo finché sul server non ne arriva un altro");
                // una volta sola: scritto con volte oltre il massimo, il messaggio non si ripete
                ScriviTentativo(new Tentativo(v.Sha256, da, volte + 1));
            }
            return null;
        }

        Directory.CreateDirectory(Cartella);
        // Old installers are cleared so only the new download stays. A file in use stays behind.
        foreach (var vecchio in Directory.GetFiles(Cartella))
            try
            {
                File.Delete(vecchio);
            }
            catch (IOException)
            {
                // file in uso: si lascia stare
            }

        var dest = Path.Combine(Cartella, $"Installa LiverySync PL {nuova}.exe");
        // Integer division: 5,500,000 bytes shows as 5 MB, and under 1 MiB shows 0.
        log($"aggiornamento dell'app: scarico la versione {nuova} ({v.Dimensione / 1048576} MB)");
        using (var r = await http.GetAsync(v.Url, HttpCompletionOption.ResponseHeadersRead, ct))
        {
            r.EnsureSuccessStatusCode();
            // The download keeps the .part name until the hash matches, so a cut-off file never
            // carries the final name.
            using var f = File.Create(dest + ".part");
            using var p = await r.Content.ReadAsStreamAsync(ct);
            // Without a Content-Length header the declared size is the total. Copia raises it to
            // the bytes read if it is smaller.
            await Copia(p, f, r.Content.Headers.ContentLength ?? v.Dimensione, avanzamento, ct);
        }

        // The comparison is exact and case-sensitive, so the server's hash must be in the same
        // form Sha256File returns.
        if (FileSicuro.Sha256File(dest + ".part") != v.Sha256)
        {
            File.Delete(dest + ".part");
            log("aggiornamento dell'app: file arrivato rovinato, riprovo più tardi");
            return null;
        }

        File.Move(dest + ".part", dest, true);
        // The attempt is counted once the hash matches, before launch, whether or not the install
        // then succeeds.
        ScriviTentativo(new Tentativo(v.Sha256, da, volte + 1));
        return (dest, nuova.ToString());
    }

    // Copia a blocchi di 81920 byte; la percentuale si riporta all'inizio,
    // al massimo ogni 100 ms durante la copia e alla fine.
    private static async Task Copia(
        Stream da,
        Stream a,
        long totale,
        IProgress<(long, long)>? avanzamento,
        CancellationToken ct)
    {
        var blocco = new byte[81920];
        long fatti = 0;
        var orologio = Stopwatch.StartNew();
        avanzamento?.Report((0, totale));
        int n;
        while ((n = await da.ReadAsync(blocco, ct)) > 0)
        {
            await a.WriteAsync(blocco.AsMemory(0, n), ct);
            fatti += n;
            // At most about ten reports a second, whatever the block rate.
            if (avanzamento is not null && orologio.ElapsedMilliseconds >= 100)
            {
                // The total is at least the bytes read, so progress never goes past 100%.
                avanzamento.Report((fatti, Math.Max(totale, fatti)));
                orologio.Restart();
            }
        }

        avanzamento?.Report((fatti, Math.Max(totale, fatti)));
    }

    /// <summary>
    /// Lancia l'installatore con gli argomenti silenziosi dell'aggiornamento.
    /// </summary>
    public static void Avvia(string installatore) =>
        Process.Start(new ProcessStartInfo(installatore, ArgomentiInstallatore(null)) { UseShellExecute = false });

    /// <summary>
    /// Come <see cref="Avvia"/> ma con l'installatore che scrive la propria
    /// percentuale in <paramref name="fileAvanzamento"/>, cancellato prima.
    /// </summary>
    public static Process AvviaConAvanzamento(string installatore, string fileAvanzamento)
    {
        // An old file would show a stale percentage before the new installer writes.
        try { File.Delete(fileAvanzamento); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }

        // Process.Start can return null, and callers need a process to wait on.
        return Process.Start(new ProcessStartInfo(installatore, ArgomentiInstallatore(fileAvanzamento))
            { UseShellExecute = false }) ?? throw new InvalidOperationException("installatore non partito");
    }

    /// <summary>
    /// La percentuale che l'installatore ha scritto nel file, null se il
    /// file non c'è ancora o non si riesce a leggere.
    /// </summary>
    public static int? LeggiAvanzamento(string file)
    {
        try
        {
            // Sharing ReadWrite and Delete lets the installer keep writing or remove the file
            // while it is read.
            using var l = new FileStream(file, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            using var r = new StreamReader(l);
            // Text that is not a number gives null, and numbers are clamped, so 150 reads as 100.
            return int.TryParse(r.ReadToEnd().Trim(), out var pct) ? Math.Clamp(pct, 0, 100) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// Copia l'installatore in <see cref="CartellaCopia"/>, che non deve stare
    /// dentro la cartella dell'app che l'installatore sostituirà.
    /// </summary>
    public static string PreparaCopia(string exe, string cartellaApp)
    {
        var dest = Path.GetFullPath(Path.Combine(CartellaCopia, NomeCopia));
        // The trailing separator keeps a folder like "App2" from counting as inside "App".
        var cartella = Path.TrimEndingDirectorySeparator(Path.GetFullPath(cartellaApp)) + Path.DirectorySeparatorChar;
        if (dest.StartsWith(cartella, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("la copia finirebbe nella cartella dell'app (" + dest + ")");
        Directory.CreateDirectory(CartellaCopia);
        File.Copy(exe, dest, true);
        return dest;
    }

    /// <summary>
    /// Cancella <see cref="CartellaCopia"/> se c'è.
    /// </summary>
    public static void PulisciCopia()
    {
        try
        {
            if (Directory.Exists(CartellaCopia)) Directory.Delete(CartellaCopia, true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            /* il tentativo successivo riparte da sé */
        }
    }

    private static Version Normalizza(Version v) => new(v.Major, v.Minor, Math.Max(0, v.Build), Math.Max(0, v.Revision));
}

using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using SyncLivree.Core;

// Cartelle.Base è statica: i test non girano in parallelo
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyncLivree.Tests;

/// <summary>Una livrea della squadra di prova: i suoi file in memoria, percorso → contenuto.</summary>
public sealed record Livrea(string Sim, string Auto, string Nome, int Versione, Dictionary<string, byte[]> File, bool Ritirata = false);

/// <summary>
/// Il server della squadra su 127.0.0.1, porta libera. Le rotte sono «METODO /percorso»; una che
/// finisce con '/' vale per tutto quello che c'è sotto. Manifest e blob stanno al loro SHA-256.
/// </summary>
public sealed class ServerProva : IDisposable
{
    readonly HttpListener ascolto = new();
    readonly Dictionary<string, byte[]> contenuti = new();
    public string Url { get; }
    public Dictionary<string, Func<HttpListenerRequest, string, (int, byte[])>> Rotte { get; } = new();
    /// <summary>Le richieste arrivate: «METODO /percorso|Authorization|corpo».</summary>
    public List<string> Chiamate { get; } = new();
    public SquadraServer Squadra { get; set; } = new("rossa", "Rossa");
    public List<Livrea> Livree { get; } = new();
    public List<EventoServer>? Eventi { get; set; }
    public ProfiloDiscord? Discord { get; set; }

    public ServerProva()
    {
        var t = new TcpListener(IPAddress.Loopback, 0);
        t.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)t.LocalEndpoint).Port}";
        t.Stop();
        ascolto.Prefixes.Add(Url + "/");
        ascolto.Start();
        Rotte["GET /api/v1/pilota/stato"] = (_, _) => Json(Stato());
        Rotte["GET /api/v1/pilota/manifest/"] = Rotte["GET /api/v1/pilota/blob/"] = (r, _) =>
            contenuti.TryGetValue(r.Url.Segments.Last(), out var b) ? (200, b) : Errore(404, "non_trovato");
        Rotte["POST /api/v1/pilota/esci"] = (_, _) => Json(new { });
        _ = Task.Run(Ascolta);
    }

    public static (int, byte[]) Json(object o) => (200, JsonSerializer.SerializeToUtf8Bytes(o));
    public static (int, byte[]) Errore(int stato, string codice) =>
        (stato, JsonSerializer.SerializeToUtf8Bytes(new { errore = codice, dettaglio = "prova" }));

    public void Pubblica(string auto, string percorso, string testo)
    {
        var i = Livree.FindIndex(l => l.Auto == auto);
        Livree[i] = Livree[i] with { Versione = Livree[i].Versione + 1, File = new(Livree[i].File) { [percorso] = Encoding.UTF8.GetBytes(testo) } };
    }

    public void Ritira(string auto) { var i = Livree.FindIndex(l => l.Auto == auto); Livree[i] = Livree[i] with { Ritirata = true }; }

    StatoServer Stato() => new(Squadra, "Mario", [.. Livree.Select(l =>
    {
        var m = new Manifest(1, l.Sim, l.Auto, l.Nome, l.Versione, "",
            [.. l.File.Select(f => new FileManifest(f.Key, Metti(f.Value), f.Value.Length))]);
        return new AutoServer(l.Sim, l.Auto, l.Nome, l.Versione, Metti(JsonSerializer.SerializeToUtf8Bytes(m)), l.Ritirata);
    })], Discord, Eventi);

    string Metti(byte[] b) { var sha = FileSicuro.Sha256(b); contenuti[sha] = b; return sha; }

    async Task Ascolta()
    {
        while (true)
        {
            HttpListenerContext c;
            try { c = await ascolto.GetContextAsync(); }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException) { return; }
            var corpo = new StreamReader(c.Request.InputStream).ReadToEnd();
            var chiave = c.Request.HttpMethod + " " + c.Request.Url.AbsolutePath;
            Chiamate.Add($"{chiave}|{c.Request.Headers["Authorization"]}|{corpo}");
            (int stato, byte[] dati) r;
            try
            {
                var rotta = Rotte.FirstOrDefault(x => x.Key == chiave || (x.Key.EndsWith("/") && chiave.StartsWith(x.Key))).Value;
                r = rotta?.Invoke(c.Request, corpo) ?? Errore(404, "non_trovato");
            }
            catch (Exception e) { r = (500, Encoding.UTF8.GetBytes(e.ToString())); }
            c.Response.StatusCode = r.stato;
            c.Response.ContentLength64 = r.dati.Length;
            c.Response.OutputStream.Write(r.dati, 0, r.dati.Length);
            c.Response.Close();
        }
    }

    public void Dispose() => ascolto.Close();
}

/// <summary>
/// Ogni test: Cartelle.Base in una cartella nuova, le radici forzate di ACC e AC (con la vettura
/// ks_ferrari), il server di prova e una squadra collegata col token «tok».
/// </summary>
public abstract class Ambiente : IDisposable
{
    // Mono manda i Post di WinForms al filo che per primo ha creato un controllo: tutti i test con finestre
    // girano su un filo STA solo, con il suo ciclo dei messaggi, che crea il primo controllo.
    static readonly Lazy<Control> filoUi = new(() =>
    {
        var c = new TaskCompletionSource<Control>();
        var t = new Thread(() => { var x = new Control(); _ = x.Handle; c.SetResult(x); Application.Run(); }) { IsBackground = true };
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        return c.Task.Result;
    });

    /// <summary>Esegue <paramref name="corpo"/> sul filo delle finestre, al più 30 secondi.</summary>
    protected static async Task SulFiloUi(Func<Task> corpo)
    {
        var esito = new TaskCompletionSource<bool>();
        filoUi.Value.BeginInvoke(new Action(async () =>
        {
            try { await corpo(); esito.SetResult(true); }
            catch (Exception e) { esito.SetException(e); }
        }));
        if (await Task.WhenAny(esito.Task, Task.Delay(30000)) != esito.Task) throw new TimeoutException();
        await esito.Task;
    }

    protected readonly string Tmp = Path.Combine(Path.GetTempPath(), "sl-" + Guid.NewGuid().ToString("N"));
    protected readonly ServerProva Server = new();
    protected readonly Configurazione Cfg;
    protected readonly SquadraCollegata Squadra;
    protected List<ISim> Sims;
    protected string Acc => Path.Combine(Tmp, "acc");
    protected string Ac => Path.Combine(Tmp, "ac");
    protected string JsonAuto => Path.Combine(Acc, "Cars", "rossa.json");
    protected const string FileAc = "content/cars/ks_ferrari/skins/rossa/livery.png";

    protected Ambiente()
    {
        Cartelle.Base = Path.Combine(Tmp, "base");
        Directory.CreateDirectory(Acc);
        Directory.CreateDirectory(Path.Combine(Ac, "content", "cars", "ks_ferrari"));
        Cfg = new Configurazione { Server = Server.Url };
        Squadra = new SquadraCollegata { Nome = "Rossa", Token = "tok" };
        Cfg.Squadre.Add(Squadra);
        Sims = [new SimAcc(Acc), new SimAc(Ac)];
    }

    protected static byte[] B(string s) => Encoding.UTF8.GetBytes(s);

    /// <summary>La squadra: una livrea di ACC (json dell'auto in UTF-8, come lo carica il titolare) e una di AC.</summary>
    protected void PubblicaSquadra()
    {
        Server.Livree.Add(new("acc", "rossa", "Rossa", 1, new()
        {
            ["Cars/rossa.json"] = B("{\"raceNumber\":5,\"carGuid\":1234,\"customSkinName\":\"rossa\",\"carModelType\":20}"),
            ["Liveries/rossa/decals.png"] = B("png1"),
        }));
        Server.Livree.Add(new("ac", "ks_ferrari", "Ferrari", 1, new() { [FileAc] = B("ac1") }));
    }

    protected Task<RisultatoGiro> Giro(SquadraCollegata? sq = null) => new Sincronizzatore(Cfg, sq ?? Squadra, Sims).Giro();

    protected static JsonObject LeggiAcc(string file) => SimAcc.LeggiJsonAcc(File.ReadAllBytes(file));

    protected static string Testo(string radice, string rel) => File.ReadAllText(Path.Combine(radice, rel));

    protected static string[] Salvati() => Directory.Exists(Cartelle.Backup)
        ? Directory.GetFiles(Cartelle.Backup, "*", SearchOption.AllDirectories) : [];

    public void Dispose()
    {
        Server.Dispose();
        try { Directory.Delete(Tmp, true); } catch (IOException) { }
    }
}

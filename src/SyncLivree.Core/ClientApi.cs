/*
 * Wraps the server's /api/v1 endpoints in typed async calls over one HttpClient that carries an
 * optional bearer token. Every call passes its response through Leggi, which deserializes JSON on
 * success and otherwise throws ErroreServer with the server's error code and detail. The access
 * calls run in two steps: an Inizia call returns an id and secret, and the matching Esito,
 * EntraConCodice, LinkBot or CreaSquadra call sends them back. Manifest and ScaricaBlob compare
 * the SHA-256 of what arrives with the requested hash before returning or keeping it.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace SyncLivree.Core;

public sealed class ClientApi : IDisposable
{
    private readonly HttpClient http;
    private readonly string baseApi;

    /// <summary>
    /// A given handler becomes the HttpClient's pipeline, and a null token sends requests with no
    /// Authorization header.
    /// </summary>
    public ClientApi(string server, string? token, HttpMessageHandler? handler = null)
    {
        http = handler is null ? new HttpClient() : new HttpClient(handler);
        http.Timeout = TimeSpan.FromMinutes(5);
        http.DefaultRequestHeaders.UserAgent.ParseAdd("SyncLivree/1.0");
        if (token is not null) http.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        baseApi = server.TrimEnd('/') + "/api/v1";
    }

    // Errore del server col suo codice, non un'eccezione generica
    private static async Task<T> Leggi<T>(HttpResponseMessage r, CancellationToken ct)
    {
        // Any non-success status always throws. If the body is not JSON, the code stays
        // errore_http and the detail stays empty.
        if (!r.IsSuccessStatusCode)
        {
            string codice = "errore_http";
            string dettaglio = "";
            try
            {
                using JsonDocument j = JsonDocument.Parse(await r.Content.ReadAsStringAsync(ct));
                if (j.RootElement.TryGetProperty("errore", out var e)) codice = e.GetString() ?? codice;
                if (j.RootElement.TryGetProperty("dettaglio", out var d)) dettaglio = d.GetString() ?? "";
            }
            catch (JsonException) { }
            throw new ErroreServer(r.StatusCode, codice, dettaglio);
        }
        return (await r.Content.ReadFromJsonAsync<T>(ct))!;
    }

    public async Task<InizioAccesso> IniziaAccesso(string codice, CancellationToken ct = default)
        => await Leggi<InizioAccesso>(await http.PostAsJsonAsync(baseApi + "/pilota/accesso/inizia",
            new { codice }, ct), ct);

    /// <summary>
    /// Sends back the id and secret from IniziaAccesso, renamed to the server's snake_case fields
    /// by the anonymous object.
    /// </summary>
    public async Task<EsitoAccesso> EsitoAccesso(InizioAccesso a, CancellationToken ct = default)
        => await Leggi<EsitoAccesso>(await http.PostAsJsonAsync(baseApi + "/pilota/accesso/esito",
            new { id_accesso = a.IdAccesso, segreto = a.Segreto }, ct), ct);

    public async Task<Sessione> IniziaSessione(CancellationToken ct = default)
        => await Leggi<Sessione>(await http.PostAsJsonAsync(baseApi + "/accesso/inizia", new { }, ct), ct);

    public async Task<EsitoSessione> EsitoSessione(Sessione s, CancellationToken ct = default)
        => await Leggi<EsitoSessione>(await http.PostAsJsonAsync(baseApi + "/accesso/esito",
            new { id_accesso = s.IdAccesso, segreto = s.Segreto }, ct), ct);

    // Entra in una squadra col suo codice
    public async Task<EsitoSquadra> EntraConCodice(Sessione s, string codice, CancellationToken ct = default)
        => await Leggi<EsitoSquadra>(await http.PostAsJsonAsync(baseApi + "/accesso/codice",
            new { id_accesso = s.IdAccesso, segreto = s.Segreto, codice }, ct), ct);

    // Un'altra squadra per il pilota già collegato, col token che c'è già
    public async Task<EsitoSquadra> AggiungiSquadra(string codice, CancellationToken ct = default)
        => await Leggi<EsitoSquadra>(await http.PostAsJsonAsync(baseApi + "/pilota/aggiungi-squadra",
            new { codice }, ct), ct);

    // L'account del pilota col token di una sua squadra, senza chiedere il codice
    public async Task<Sessione> AccessoTitolare(CancellationToken ct = default)
        => await Leggi<Sessione>(await http.PostAsJsonAsync(baseApi + "/pilota/accesso-titolare",
            new { }, ct), ct);

    public async Task<LinkBot> LinkBot(Sessione s, CancellationToken ct = default)
        => await Leggi<LinkBot>(await http.PostAsJsonAsync(baseApi + "/accesso/bot",
            new { id_accesso = s.IdAccesso, segreto = s.Segreto }, ct), ct);

    /// <summary>
    /// ruolo_nome goes out as null when not given, and the current Lingua.Codice is always sent
    /// with it.
    /// </summary>
    public async Task<EsitoSquadra> CreaSquadra(Sessione s, string ruolo, string? ruoloNome = null, CancellationToken ct = default)
        => await Leggi<EsitoSquadra>(await http.PostAsJsonAsync(baseApi + "/accesso/squadra",
            new { id_accesso = s.IdAccesso, segreto = s.Segreto, ruolo, ruolo_nome = ruoloNome, lingua = Lingua.Codice }, ct), ct);

    /// <summary>
    /// With numero 7 the request goes to /pilota/stato?numero=7. Without it, no query string is
    /// added.
    /// </summary>
    public async Task<StatoServer> Stato(int? numero = null, CancellationToken ct = default)
        => await Leggi<StatoServer>(await http.GetAsync(baseApi + "/pilota/stato"
            + (numero is null ? "" : $"?numero={numero}"), ct), ct);

    public async Task<(Manifest Manifest, byte[] Grezzo)> Manifest(string sha, CancellationToken ct = default)
    {
        using var r = await http.GetAsync(baseApi + "/pilota/manifest/" + sha, ct);
        // Leggi always throws on a failure status, so past this line the response succeeded.
        if (!r.IsSuccessStatusCode) await Leggi<object>(r, ct);
        byte[] dati = await r.Content.ReadAsByteArrayAsync(ct);
        // The hash is taken over the raw bytes before parsing, and those same bytes are returned
        // with the parsed record.
        if (FileSicuro.Sha256(dati) != sha) throw new InvalidDataException("manifest con hash sbagliato");
        return (JsonSerializer.Deserialize<Manifest>(dati)!, dati);
    }

    // In streaming: i file possono essere grandi
    public async Task ScaricaBlob(string sha, string destinazione, CancellationToken ct = default,
        Action<long>? letti = null)
    {
        // ResponseHeadersRead returns once the headers arrive, so the body is copied in 80 KB
        // chunks and not buffered whole.
        using var r = await http.GetAsync(baseApi + "/pilota/blob/" + sha,
            HttpCompletionOption.ResponseHeadersRead, ct);
        if (!r.IsSuccessStatusCode) await Leggi<object>(r, ct);

        Directory.CreateDirectory(Path.GetDirectoryName(destinazione)!);
        string tmp = destinazione + ".part";
        using (var f = File.Create(tmp))
        using (var dal = await r.Content.ReadAsStreamAsync(ct))
        {
            byte[] buf = new byte[81920];
            int n;
            while ((n = await dal.ReadAsync(buf, ct)) > 0)
            {
                await f.WriteAsync(buf.AsMemory(0, n), ct);
                // letti gets each chunk's byte count, not a running total.
                letti?.Invoke(n);
            }
        }
        // Si tiene solo se l'hash torna
        if (FileSicuro.Sha256File(tmp) != sha)
        {
            // A mismatched download is deleted, so only a verified file ever replaces the
            // destination.
            File.Delete(tmp);
            throw new InvalidDataException("file " + sha + " arrivato rovinato");
        }
        File.Move(tmp, destinazione, overwrite: true);
    }

    public async Task Esci(CancellationToken ct = default)
    {
        // Logout is best-effort: network failures are swallowed and the status code is not
        // checked.
        try { await http.PostAsync(baseApi + "/pilota/esci", null, ct); }
        catch (HttpRequestException) { }
    }

    public void Dispose() => http.Dispose();
}

/*
 * Records map the JSON of a remote access request and its outcome through snake_case property
 * names, while ErroreServer carries a server rejection as an exception.
 */
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SyncLivree.Core;

// L'accesso remoto: la richiesta di accesso e il suo esito.

public sealed record InizioAccesso(
    [property: JsonPropertyName("id_accesso")] string IdAccesso,
    [property: JsonPropertyName("segreto")] string Segreto,
    [property: JsonPropertyName("squadra")] string Squadra,
    [property: JsonPropertyName("url")] string Url);

public sealed record EsitoAccesso(
    [property: JsonPropertyName("stato")] string Stato,
    [property: JsonPropertyName("token")] string Token,
    [property: JsonPropertyName("squadra")] string Squadra,
    [property: JsonPropertyName("nome")] string Nome);

// Un rifiuto del server: codice di stato, codice d'errore e dettaglio.
public sealed class ErroreServer : Exception
{
    public HttpStatusCode Stato { get; }
    public string? Codice { get; }
    public string? Dettaglio { get; }

    /// <summary>
    /// With codice "negato" and stato 403, a null or empty dettaglio gives the message "negato
    /// (403)", while dettaglio "scaduto" gives "negato: scaduto" without the status number.
    /// </summary>
    public ErroreServer(HttpStatusCode stato, string? codice, string? dettaglio)
        : base(string.IsNullOrEmpty(dettaglio) ? $"{codice} ({(int)stato})" : $"{codice}: {dettaglio}")
        => (Stato, Codice, Dettaglio) = (stato, codice, dettaglio);
}

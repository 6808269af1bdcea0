using System.Text.Json.Serialization;

namespace SyncLivree.Core;

/// <summary>
/// Dati profilo Discord del pilota (numero auto e nazionalità). Opzionale.
/// </summary>
public sealed record ProfiloDiscord(
    [property: JsonPropertyName("numero")]   int? Numero,
    [property: JsonPropertyName("nazione")]  string? Nazione);

using System.Text.Json.Serialization;

namespace SyncLivree.Core;

/// <summary>
/// Evento pubblicato dal server nello stato del singolo pilota.
/// </summary>
public sealed record EventoServer(
    [property: JsonPropertyName("id")]        string Id,
    [property: JsonPropertyName("titolo")]    string Titolo,
    [property: JsonPropertyName("sim")]       string Sim,
    [property: JsonPropertyName("auto")]      string Auto,
    [property: JsonPropertyName("auto_nome")] string AutoNome,
    [property: JsonPropertyName("numero")]    int Numero,
    [property: JsonPropertyName("inizio")]    string Inizio,
    [property: JsonPropertyName("fine")]      string Fine,
    [property: JsonPropertyName("scade")]     string Scade);

/*
 * Team record from server JSON; Icona is optional and defaults to null.
 */
using System.Text.Json.Serialization;

namespace SyncLivree.Core;

public sealed record SquadraServer(
    [property: JsonPropertyName("id")]    string Id,
    [property: JsonPropertyName("nome")]  string Nome,
    [property: JsonPropertyName("icona")] string? Icona = null);

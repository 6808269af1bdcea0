/*
 * Immutable record of one car assigned to a pilot, read from server JSON whose keys are mapped
 * explicitly, such as manifest_sha256 onto ManifestSha256.
 */
using System.Text.Json.Serialization;

namespace SyncLivree.Core;

public sealed record AutoServer(
    [property: JsonPropertyName("sim")]               string Sim,
    [property: JsonPropertyName("auto")]              string Auto,
    [property: JsonPropertyName("nome")]              string Nome,
    [property: JsonPropertyName("versione")]          int Versione,
    [property: JsonPropertyName("manifest_sha256")]   string ManifestSha256,
    [property: JsonPropertyName("ritirata")]          bool Ritirata);

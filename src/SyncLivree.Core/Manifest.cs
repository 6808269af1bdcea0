/*
 * Maps the server's manifest JSON, whose keys are lowercase Italian names, onto an immutable
 * record of format, sim, car, name, version, notes and files.
 */
using System.Text.Json.Serialization;

namespace SyncLivree.Core;

public sealed record Manifest(
    [property: JsonPropertyName("formato")] int Formato,
    [property: JsonPropertyName("sim")] string Sim,
    [property: JsonPropertyName("auto")] string Auto,
    [property: JsonPropertyName("nome")] string Nome,
    [property: JsonPropertyName("versione")] int Versione,
    [property: JsonPropertyName("note")] string Note,
    [property: JsonPropertyName("file")] List<FileManifest> File);

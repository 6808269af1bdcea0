using System.Text.Json.Serialization;

namespace SyncLivree.Core;

/// <summary>
/// One manifest file entry; Dimensione is a long, so sizes beyond 2 GiB fit.
/// </summary>
public sealed record FileManifest(
    /// <summary>Percorso relativo del file.</summary>
    [property: JsonPropertyName("percorso")]   string Percorso,
    /// <summary>SHA-256 del file.</summary>
    [property: JsonPropertyName("sha256")]     string Sha256,
    /// <summary>Dimensione in byte.</summary>
    [property: JsonPropertyName("dimensione")] long Dimensione);

/*
 * Immutable records bind JSON objects to C# through System.Text.Json, with each JsonPropertyName
 * attribute pinning a snake_case key to a constructor parameter. EsitoSessione embeds a
 * ServerDiscord, which holds its RuoloDiscord list; the other records stand alone.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SyncLivree.Core;

public sealed record Sessione(
    [property: JsonPropertyName("id_accesso")] string IdAccesso,
    [property: JsonPropertyName("segreto")] string Segreto,
    [property: JsonPropertyName("url")] string Url
);

public sealed record RuoloDiscord(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("nome")] string Nome,
    [property: JsonPropertyName("colore")] int Colore
);

/// <summary>
/// RuoliVisibili has a null default, so a payload without "ruoli_visibili" leaves it null and
/// VedeRuoli falls back to the role list.
/// </summary>
public sealed record ServerDiscord(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("nome")] string Nome,
    [property: JsonPropertyName("ruoli")] List<RuoloDiscord> Ruoli,
    [property: JsonPropertyName("suggerito")] string Suggerito,
    [property: JsonPropertyName("squadra")] string Squadra,
    [property: JsonPropertyName("ruoli_visibili")] bool? RuoliVisibili = null
)
{
    /// <summary>
    /// An explicit flag always wins: false with three roles gives false. When the flag is null, the
    /// result depends on the list: no roles gives false, one or more gives true.
    /// </summary>
    public bool VedeRuoli => RuoliVisibili ?? Ruoli.Count > 0;
}

public sealed record EsitoSessione(
    [property: JsonPropertyName("stato")] string Stato,
    [property: JsonPropertyName("nome")] string Nome,
    [property: JsonPropertyName("server")] ServerDiscord Server
);

public sealed record EsitoSquadra(
    [property: JsonPropertyName("stato")] string Stato,
    [property: JsonPropertyName("token")] string Token,
    [property: JsonPropertyName("squadra")] string Squadra,
    [property: JsonPropertyName("nome")] string Nome,
    [property: JsonPropertyName("codice")] string Codice,
    [property: JsonPropertyName("ruolo")] string Ruolo,
    [property: JsonPropertyName("canale_url")] string CanaleUrl
);

public sealed record LinkBot(
    [property: JsonPropertyName("url")] string Url
);

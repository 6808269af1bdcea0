using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SyncLivree.Core;

/// <summary>
/// Driver's state from the server. Only ProfiloDiscord and Eventi are declared nullable; Squadra,
/// Pilota and Auto are not, though deserialization does not enforce it by default.
/// </summary>
public sealed record StatoServer(
    /// <summary>Squadra da cui proviene il pilota.</summary>
    [property: JsonPropertyName("squadra")]        SquadraServer Squadra,
    /// <summary>Nome sim del pilota.</summary>
    [property: JsonPropertyName("pilota")]         string Pilota,
    /// <summary>Elenco delle auto assegnate al pilota, per simulatore.</summary>
    [property: JsonPropertyName("auto")]           List<AutoServer> Auto,
    /// <summary>Profilo Discord (numero auto + nazionalità); null se non impostato.</summary>
    [property: JsonPropertyName("profilo_discord")] ProfiloDiscord? ProfiloDiscord = null,
    /// <summary>Eventi pubblicati dal server; null se assenti.</summary>
    [property: JsonPropertyName("eventi")]         List<EventoServer>? Eventi = null);

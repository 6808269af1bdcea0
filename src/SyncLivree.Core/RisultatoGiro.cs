/*
 * Holds one worker round's outcome and messages; the optional lists are read through properties
 * that give an empty list instead of null.
 */
namespace SyncLivree.Core;

/// <summary>Esito di un giro del worker.</summary>
public sealed record RisultatoGiro(EsitoGiro Esito, List<string> Messaggi,
                                   List<string>? Attese = null,
                                   List<VetturaAggiornata>? Vetture = null,
                                   List<string>? Contese = null)
{
    /// <summary>
    /// When Contese is null, each read returns a new empty list, so items added to it are not kept.
    /// </summary>
    public List<string> Conflitti => Contese ?? new();

    public List<VetturaAggiornata> Aggiornate => Vetture ?? new();
    public List<string> InAttesa => Attese ?? new();
}

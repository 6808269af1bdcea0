/*
 * Holds, as delegates set once when the object is built, the operations its user calls on the rest
 * of the program: a squad's state, removing and linking squads, owner sign-in, profile and country
 * data, game paths and status text. Every member but DaDiscord is required, so an object
 * initializer that leaves one out does not compile.
 */
using SyncLivree.Core;

namespace SyncLivree;

internal sealed class AzioniFinestra
{
    public required Func<SquadraCollegata, Momento> MomentoDi { get; init; }
    public required Func<SquadraCollegata, Task> Rimuovi { get; init; }
    public required Action AggiornaOra { get; init; }
    public required Action Copie { get; init; }
    public required Func<List<(string Gioco, bool Trovato, string Percorso)>> Giochi { get; init; }
    public required Func<string> TestoStato { get; init; }
    public required Action<EsitoSquadra> Collegato { get; init; }
    public required Func<string, CancellationToken, Task<EsitoSquadra>> AggiungiConCodice { get; init; }
    public required Func<CancellationToken, Task<Sessione>> AccessoTitolare { get; init; }
    public required Func<SquadraCollegata, string> Livree { get; init; }
    public required Func<SquadraCollegata, string> Conflitti { get; init; }
    public required Func<SquadraCollegata, string> Icona { get; init; }
    public required Func<(int? Numero, string Nome, string Nazione)> Profilo { get; init; }
    public required Func<List<(string Codice, string Nome)>> Nazioni { get; init; }
    public required Action<int?, string, string> SalvaProfilo { get; init; }
    /// <summary>
    /// The only optional member: if left unset it returns a new empty list, so callers never
    /// receive null.
    /// </summary>
    public Func<List<(string Squadra, int? Numero, string Nazione)>> DaDiscord { get; init; } = () => [];
}

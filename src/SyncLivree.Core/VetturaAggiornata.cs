namespace SyncLivree.Core;

/// <summary>Una vettura aggiornata, o tolta, in un sim.</summary>
public sealed record VetturaAggiornata(string Sim, string NomeSim, string Nome,
                                       bool Ritirata = false);

namespace SyncLivree.Core;

/// <summary>Avanzamento di un sim: frazione 0..1 per la barra, e lo stato.</summary>
public sealed record AvanzamentoSim(string Id, string Nome, string Eseguibile,
                                    int Livree, long Fatti, long Totali,
                                    bool Installato)
{
    /// <summary>0..1. Fino all'installazione la barra si ferma al 95%;
    /// a installato è piena.</summary>
    public float Frazione => Installato ? 1f
        : Totali > 0 ? 0.95f * Math.Min(1f, (float)Fatti / Totali) : 0f;
}

/// <summary>Lo stato della finestra di avanzamento.</summary>
public sealed record Avanzamento(FaseGiro Fase, IReadOnlyList<AvanzamentoSim> Sim,
                                 string Attivo, bool GiocoAperto,
                                 string? Vettura = null);

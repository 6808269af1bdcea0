using SyncLivree.Core;

namespace SyncLivree;

/// <summary>La pillola dell'aggiornamento del programma: lo scaricamento, poi l'installazione con la percentuale scritta dall'installatore</summary>
internal sealed class PillolaAggiornamento : FinestraPillola
{
    public void Scarico(long letti, long totale) =>
        Mostra(Lingua.T("ag_scarico", "LiverySync PL"),
               [new("", totale > 0 ? (float)letti / totale : 0), new(Lingua.T("ag_mb", Mb(letti), Mb(totale)), Tenue: true)]);

    /// <summary>Lancia una copia dell'installatore, fuori dalla cartella del programma che sostituirà, e ne segue l'avanzamento fino alla fine</summary>
    public static async Task Installa(string exe, string versione, bool mostraPillola, Action<string> scrivi)
    {
        var copia = Aggiornamento.PreparaCopia(exe, Path.GetDirectoryName(Program.ExeInstallato)!);
        using var p = Aggiornamento.AvviaConAvanzamento(copia, Aggiornamento.FileAvanzamento);
        using var pillola = mostraPillola && SiPuoMostrare() ? new PillolaAggiornamento() : null;
        while (!p.HasExited)
        {
            var pct = Aggiornamento.LeggiAvanzamento(Aggiornamento.FileAvanzamento) ?? 0;
            pillola?.Mostra(Lingua.T("ag_installo", versione), [new("", pct / 100f), new(Lingua.T("p_pct", pct), Tenue: true)]);
            await Task.Delay(200);
        }
        scrivi($"aggiornamento dell'app: l'installatore della {versione} è finito con codice {p.ExitCode}");
        if (pillola == null) return;
        pillola.Mostra(Lingua.T(p.ExitCode == 0 ? "ag_fatta" : "ag_errore", versione),
                       p.ExitCode == 0 ? [new("", 1f), new(Lingua.T("ag_riapre"), Tenue: true)] : []);
        await Task.Delay(2000);
    }

    public void Togli()
    {
        Hide();
        Dispose();
    }
}

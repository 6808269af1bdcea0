using SyncLivree.Core;

namespace SyncLivree;

/// <summary>Si accorge di un gioco o di una vettura installati: ogni pochi secondi guarda le radici dei sim e le loro vetture</summary>
internal sealed class Sorveglianza : IDisposable
{
    private readonly Func<List<ISim>> sims;
    private readonly System.Threading.Timer timer;
    private readonly object blocco = new();
    private HashSet<string>? prima;

    /// <summary>Sul thread del timer, non su quello dell'interfaccia</summary>
    public event Action? Cambiato;

    public Sorveglianza(Func<List<ISim>> sims)
    {
        this.sims = sims;
        timer = new(_ => Guarda(), null, 0, 5000);
    }

    private void Guarda()
    {
        // un giro lento non si sovrappone al successivo
        if (!Monitor.TryEnter(blocco)) return;
        try
        {
            // l'istantanea: i sim trovati e, per quelli con content/cars, le loro vetture (quelle di ACC vengono col gioco)
            var ora = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var s in sims())
            {
                if (s.Radice == null) continue;
                ora.Add(s.Id);
                var vetture = Path.Combine(s.Radice, "content", "cars");
                if (s is SimCartella && Directory.Exists(vetture))
                    foreach (var d in Directory.GetDirectories(vetture)) ora.Add(s.Id + "/" + Path.GetFileName(d));
            }
            // conta solo ciò che si aggiunge; la prima istantanea non dice niente
            if (prima != null && !ora.IsSubsetOf(prima)) Cambiato?.Invoke();
            prima = ora;
        }
        catch (Exception) { /* una cartella che sparisce a metà: si riguarda al prossimo giro */ }
        finally { Monitor.Exit(blocco); }
    }

    public void Dispose() => timer.Dispose();
}

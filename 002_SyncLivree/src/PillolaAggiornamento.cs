namespace SyncLivree;

internal sealed class PillolaAggiornamento : IDisposable
{
    public static bool SiPuoMostrare() => false;
    public void Scarico(long letti, long totale) { }
    public static Task Installa(string exe, string versione, bool mostraPillola, Action<string> scrivi) => Task.CompletedTask;
    public void Togli() { }
    public void Dispose() { }
}

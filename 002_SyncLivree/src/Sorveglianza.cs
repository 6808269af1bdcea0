using SyncLivree.Core;

namespace SyncLivree;

internal sealed class Sorveglianza(Func<List<ISim>> sims) : IDisposable
{
    public event Action? Cambiato;
    public void Dispose() { }
}

namespace SyncLivree;

/// <summary>In che momento sta una squadra, per lo stato nel menu e nella finestra.</summary>
internal enum Momento { Normale, Controllo, InAttesa, Server }

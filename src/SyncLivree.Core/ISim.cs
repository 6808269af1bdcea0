namespace SyncLivree.Core;

/// <summary>Un simulatore del PC: dove vanno le livree, come si installano e come si tolgono.</summary>
public interface ISim
{
    string Id { get; }
    string NomeVisibile { get; }
    /// <summary>La cartella in cui vanno le livree; null se il gioco non c'è.</summary>
    string? Radice { get; }
    string? Eseguibile { get; }
    bool GiocoAperto();
    /// <summary>La vettura del manifest è nel gioco: una livrea nuova si mette solo allora.</summary>
    bool VetturaInstallata(Manifest m);
    bool GiaPresente(FileManifest f);
    Dictionary<string, string> Applica(Manifest m, Func<string, string> fileScaricato, AutoInstallata? prima,
        ProfiloPilota profilo, Action<string, string> salvaBackup);
    void Rimuovi(AutoInstallata prima, Action<string, string> salvaBackup);
    Dictionary<string, string> RiapplicaProfilo(AutoInstallata a, ProfiloPilota profilo, Action<string, string> salvaBackup);
}

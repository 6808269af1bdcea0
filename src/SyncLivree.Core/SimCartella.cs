using System.Diagnostics;

namespace SyncLivree.Core;

/// <summary>
/// Un sim le cui livree sono file semplici sotto la cartella del gioco (AC, AC Rally, AC EVO):
/// si copiano come sono, col backup dei file che il pilota ha cambiato, e si tolgono solo se
/// sono ancora quelli messi da noi. Il profilo del pilota va solo nei json di ACC.
/// </summary>
public abstract class SimCartella(string? radiceForzata, int steamAppId, string cartellaSteam, string exe) : ISim
{
    public abstract string Id { get; }
    public abstract string NomeVisibile { get; }

    private string? CartellaSteam =>
        Steam.Librerie().Select(l => Path.Combine(l, "common", cartellaSteam)).FirstOrDefault(Directory.Exists);

    public string? Radice => radiceForzata ?? (Steam.Installato(steamAppId) ? CartellaSteam : null);

    public string? Eseguibile =>
        new[] { Radice, CartellaSteam }.Where(c => c is not null).Select(c => Path.Combine(c!, exe)).FirstOrDefault(File.Exists);

    public bool GiocoAperto()
    {
        var p = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exe));
        foreach (var x in p) x.Dispose();
        return p.Length > 0;
    }

    /// <summary>Le vetture stanno in content/cars, una cartella ciascuna.</summary>
    public bool VetturaInstallata(Manifest m)
        => Radice is not null && Directory.Exists(Pieno("content/cars/" + m.Auto));

    // Come in ACC: nessun percorso esce dalla cartella del gioco
    private string Pieno(string percorso) => SimAcc.Dentro(Radice!, percorso);

    private bool Uguale(string pieno, string sha) => File.Exists(pieno) && FileSicuro.Sha256File(pieno) == sha;

    public bool GiaPresente(FileManifest f)
    {
        var dst = Pieno(f.Percorso);
        return File.Exists(dst) && new FileInfo(dst).Length == f.Dimensione && FileSicuro.Sha256File(dst) == f.Sha256;
    }

    public Dictionary<string, string> Applica(Manifest m, Func<string, string> fileScaricato, AutoInstallata? prima,
        ProfiloPilota profilo, Action<string, string> salvaBackup)
    {
        var r = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var precedenti = prima?.File ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var f in m.File)
        {
            var dst = Pieno(f.Percorso);
            r[f.Percorso] = f.Sha256;
            if (Uguale(dst, f.Sha256)) continue;
            // un file cambiato dal pilota dopo l'ultima installazione si salva prima
            if (File.Exists(dst) && !(precedenti.TryGetValue(f.Percorso, out var h) && Uguale(dst, h)))
                salvaBackup(dst, f.Percorso);
            FileSicuro.CopiaSicura(fileScaricato(f.Sha256), dst);
        }
        // tolti dal pacchetto: via, se sono ancora quelli di prima
        foreach (var (rel, h) in precedenti)
            if (!r.ContainsKey(rel) && Uguale(Pieno(rel), h)) File.Delete(Pieno(rel));
        return r;
    }

    public void Rimuovi(AutoInstallata prima, Action<string, string> salvaBackup)
    {
        foreach (var (rel, h) in prima.File)
            if (Uguale(Pieno(rel), h)) File.Delete(Pieno(rel));
        // le cartelle della livrea rimaste vuote si tolgono
        foreach (var cartella in prima.File.Keys.Select(p => Path.GetDirectoryName(Pieno(p))!).Distinct())
            if (Directory.Exists(cartella) && !Directory.EnumerateFileSystemEntries(cartella).Any())
                Directory.Delete(cartella);
    }

    public Dictionary<string, string> RiapplicaProfilo(AutoInstallata a, ProfiloPilota profilo, Action<string, string> salvaBackup)
        => new(StringComparer.OrdinalIgnoreCase);
}

public sealed class SimAc(string? radiceForzata = null) : SimCartella(radiceForzata, 244210, "assettocorsa", "acs.exe")
{
    public override string Id => "ac";
    public override string NomeVisibile => "AC";
}

public sealed class SimAcr(string? radiceForzata = null) : SimCartella(radiceForzata, 3917090, "Assetto Corsa Rally", "acr.exe")
{
    public override string Id => "acr";
    public override string NomeVisibile => "AC Rally";
}

public sealed class SimEvo(string? radiceForzata = null) : SimCartella(radiceForzata, 3058630, "Assetto Corsa EVO", "AssettoCorsaEVO.exe")
{
    public override string Id => "evo";
    public override string NomeVisibile => "AC EVO";
}

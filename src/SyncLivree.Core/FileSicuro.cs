using System.Security.Cryptography;

namespace SyncLivree.Core;

// Mai lasciare un file a metà
public static class FileSicuro
{
    public static void ScriviByte(string percorso, byte[] dati)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(percorso)!);
        // The temp file sits next to the target, so the Move is a rename on the same volume and
        // replaces the old file in one step.
        string tmp = percorso + ".sync-tmp";
        File.WriteAllBytes(tmp, dati);
        File.Move(tmp, percorso, overwrite: true);
    }

    public static void ScriviTesto(string percorso, string testo)
        => ScriviByte(percorso, System.Text.Encoding.UTF8.GetBytes(testo));

    // Copia prima su un file a parte e poi rinomina: qualunque cosa succeda
    // la cartella di destinazione ha o il file vecchio o quello nuovo, mai un pezzo
    public static void CopiaSicura(string da, string a)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(a)!);
        string tmp = a + ".sync-tmp";
        File.Copy(da, tmp, overwrite: true);
        File.Move(tmp, a, overwrite: true);
    }

    public static string Sha256File(string percorso)
    {
        using var f = File.OpenRead(percorso);
        // Lowercase hex, 64 characters. This is the form ClientApi compares with the server's
        // hashes.
        return Convert.ToHexStringLower(SHA256.HashData(f));
    }

    public static string Sha256(byte[] dati) => Convert.ToHexStringLower(SHA256.HashData(dati));
}

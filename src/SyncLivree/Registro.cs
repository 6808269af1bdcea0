using System;
using System.IO;
using SyncLivree.Core;

namespace SyncLivree;

/// <summary>
/// Registro diagnostico alla portata dell'utente per capire che cosa succede nel tempo.
/// Va a disco subito, una riga alla volta: se il programma muore, ciò
/// che è già scritto resta. Conserva al massimo due file di media grandezza.
/// </summary>
internal static class Registro
{
    private static readonly object blocco = new();

    public static void Scrivi(string riga)
    {
        // One lock, so two threads never interleave the size check, the rotation and the append.
        lock (blocco)
        {
            try
            {
                Directory.CreateDirectory(Cartelle.Base);
                FileInfo info = new(Cartelle.Log);
                // Over 2,000,000 bytes the log replaces the previous .1 backup, so at most two
                // files remain.
                if (info.Exists && info.Length > 2_000_000)
                    File.Move(Cartelle.Log, Cartelle.Log + ".1", overwrite: true);
                File.AppendAllText(Cartelle.Log, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {riga}{Environment.NewLine}");
            }
            catch (IOException) { /* diagnostica non disponibile: il lavoro vero non si ferma */ }
        }
    }
}

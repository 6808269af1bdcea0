using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace SyncLivree.Core;

/// <summary>Le librerie di Steam del PC, dal suo libraryfolders.vdf.</summary>
public static class Steam
{
    /// <summary>La cartella steamapps di ogni libreria; vuota se Steam non c'è.</summary>
    public static List<string> Librerie()
    {
        try
        {
            using var chiave = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam");
            if (chiave?.GetValue("SteamPath") is not string steam) return [];
            var vdf = Path.Combine(steam, "steamapps", "libraryfolders.vdf");
            if (!File.Exists(vdf)) return [];
            // Righe come: "path"    "D:\\SteamLibrary"
            return [.. Regex.Matches(File.ReadAllText(vdf), "\"path\"\\s+\"([^\"]*)\"").Cast<Match>()
                .Select(m => Path.Combine(m.Groups[1].Value.Replace(@"\\", @"\"), "steamapps"))
                .Where(Directory.Exists).Distinct(StringComparer.OrdinalIgnoreCase)];
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.SecurityException) { return []; }
    }

    /// <summary>Il gioco è installato in una delle librerie.</summary>
    public static bool Installato(int appId)
        => Librerie().Any(l => File.Exists(Path.Combine(l, $"appmanifest_{appId}.acf")));
}

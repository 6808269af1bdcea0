using System.Globalization;

namespace SyncLivree.Core;

/// <summary>Una nazionalità: il codice ISO (Codice e Iso sono lo stesso), il nome da mostrare e il codice di ACC.</summary>
public sealed record Nazione(string Iso, string Nome, int Acc)
{
    public string Codice => Iso;
}

/// <summary>Le nazionalità che ACC conosce, col loro codice numerico.</summary>
public static class Nazioni
{
    private static readonly (string Iso, int Acc)[] Codici =
    [
        ("IT", 1), ("DE", 2), ("FR", 3), ("ES", 4), ("GB", 5), ("HU", 6), ("BE", 7), ("CH", 8), ("AT", 9),
        ("RU", 10), ("TH", 11), ("NL", 12), ("PL", 13), ("AR", 14), ("MC", 15), ("IE", 16), ("BR", 17),
        ("ZA", 18), ("PR", 19), ("SK", 20), ("OM", 21), ("GR", 22), ("SA", 23), ("NO", 24), ("TR", 25),
        ("KR", 26), ("LB", 27), ("AM", 28), ("MX", 29), ("SE", 30), ("FI", 31), ("DK", 32), ("HR", 33),
        ("CA", 34), ("CN", 35), ("PT", 36), ("SG", 37), ("ID", 38), ("US", 39), ("NZ", 40), ("AU", 41),
        ("SM", 42), ("AE", 43), ("LU", 44), ("KW", 45), ("HK", 46), ("CO", 47), ("JP", 48), ("AD", 49),
        ("AZ", 50), ("BG", 51), ("CU", 52), ("CZ", 53), ("EE", 54), ("GE", 55), ("IN", 56), ("IL", 57),
        ("JM", 58), ("LV", 59), ("LT", 60), ("MO", 61), ("MY", 62), ("NP", 63), ("NC", 64), ("NG", 65),
        ("GB-NIR", 66), ("PG", 67), ("PH", 68), ("QA", 69), ("RO", 70), ("GB-SCT", 71), ("RS", 72),
        ("SI", 73), ("TW", 74), ("UA", 75), ("VE", 76), ("GB-WLS", 77), ("IR", 78), ("BH", 79), ("ZW", 80),
        ("CL", 82), ("UY", 83), ("MG", 84), ("MT", 85), ("GB-ENG", 86),
    ];

    /// <summary>Tutte, ordinate per nome nella lingua del sistema.</summary>
    public static List<Nazione> Elenco()
        => [.. Codici.Select(c => new Nazione(c.Iso, Nome(c.Iso), c.Acc)).OrderBy(n => n.Nome, StringComparer.CurrentCulture)];

    /// <summary>La nazionalità per codice o per nome, senza badare alle maiuscole; null se non c'è.</summary>
    public static Nazione? Trova(string? testo)
    {
        if (string.IsNullOrWhiteSpace(testo)) return null;
        var t = testo!.Trim();
        return Elenco().FirstOrDefault(n => string.Equals(n.Iso, t, StringComparison.OrdinalIgnoreCase)
                                         || string.Equals(n.Nome, t, StringComparison.CurrentCultureIgnoreCase));
    }

    // Le nazioni del Regno Unito hanno il nome da Lingua, le altre dalla cultura
    private static string Nome(string iso)
    {
        if (iso.StartsWith("GB-")) return Lingua.T("pr_gb_" + iso[3..].ToLowerInvariant());
        try { return new RegionInfo(iso).DisplayName; }
        catch (ArgumentException) { return iso; }
    }
}

using System.Text.Json.Nodes;

namespace SyncLivree.Core;

/// <summary>Il profilo del pilota: numero di gara, nome e nazionalità (codice ISO). Ogni valore è facoltativo.</summary>
public sealed record ProfiloPilota(int? Numero, string? Nome, string? Nazione)
{
    /// <summary>Tiene solo i valori buoni: un numero da 1 a 998, un nome non vuoto, una nazionalità che Nazioni conosce.</summary>
    public static ProfiloPilota Da(int? numero, string? nome, string? nazione)
        => new(numero is >= 1 and <= 998 ? numero : null,
               string.IsNullOrWhiteSpace(nome) ? null : nome!.Trim(),
               Nazioni.Trova(nazione)?.Iso);

    /// <summary>"" senza valori; altrimenti cambia quando cambia un valore.</summary>
    public string Firma => Numero is null && Nome is null && Nazione is null ? "" : $"{Numero}|{Nazione}|{Nome}";

    /// <summary>Scrive nel json di un'auto di ACC i valori impostati.</summary>
    public void ApplicaAcc(JsonObject o)
    {
        if (Numero is { } n) o["raceNumber"] = n;
        if (Nome is not null) o["displayName"] = Nome;
        if (Nazioni.Trova(Nazione) is { } naz) o["nationality"] = naz.Acc;
    }
}

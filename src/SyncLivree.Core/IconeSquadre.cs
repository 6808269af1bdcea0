namespace SyncLivree.Core;

// L'icona della squadra, scaricata una volta e aggiornata soltanto se cambia
public static class IconeSquadre
{
    private const int MassimoByte = 1_000_000;

    public static string Percorso(string idSquadra)
        => Path.Combine(Cartelle.Base, "icone", idSquadra + ".png");

    public enum Esito { Uguale, Scaricata, NessunaIcona, NonRaggiungibile }

    // Chiede l'indirizzo al server e scarica solo se è cambiato
    public static async Task<Esito> Aggiorna(Configurazione cfg, SquadraCollegata sq, CancellationToken ct = default)
    {
        if (sq.Token is null || sq.Id is null) return Esito.NonRaggiungibile;
        using var api = new ClientApi(cfg.Server, sq.Token);
        try
        {
            StatoServer stato = await api.Stato(ct: ct);
            string? url = stato.Squadra?.Icona;
            // Only the stored address is cleared. An icon already on disk stays.
            if (string.IsNullOrEmpty(url)) { sq.Icona = null; return Esito.NessunaIcona; }
            // Solo https, o http verso la macchina stessa
            if (!Accettabile(url)) return Esito.NonRaggiungibile;

            // Lo stesso indirizzo e il file già lì: niente da scaricare
            if (sq.Icona == url && File.Exists(Percorso(sq.Id))) return Esito.Uguale;

            // This is a separate client without the Bearer header, so the team token never reaches
            // the icon host.
            using var hc = new HttpClient();
            hc.Timeout = TimeSpan.FromSeconds(30);
            byte[] dati = await hc.GetByteArrayAsync(url, ct);
            // The limit is checked after the full download. Above 1,000,000 bytes nothing is
            // written and Icona is unchanged.
            if (dati.Length > MassimoByte) return Esito.NonRaggiungibile;
            FileSicuro.ScriviByte(Percorso(sq.Id), dati);
            // Icona is updated only after the file is written, so a failed write is retried next
            // time.
            sq.Icona = url;
            return Esito.Scaricata;
        }
        catch (ErroreServer) { return Esito.NonRaggiungibile; }
        catch (HttpRequestException) { return Esito.NonRaggiungibile; }
        catch (IOException) { return Esito.NonRaggiungibile; }
        catch (TaskCanceledException) { return Esito.NonRaggiungibile; }
    }

    /// <summary>
    /// IsLoopback covers localhost and loopback addresses.
    /// </summary>
    private static bool Accettabile(string url)
        => Uri.TryCreate(url, UriKind.Absolute, out Uri? u)
           && (u.Scheme == Uri.UriSchemeHttps || (u.Scheme == Uri.UriSchemeHttp && u.IsLoopback));
}

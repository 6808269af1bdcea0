/*
 * Checks ClientApi and the helpers built on it against the in-process test server, whose routes
 * each test fills by method and path before calling. A server refusal must surface as ErroreServer
 * carrying status, code and detail, and a non-JSON body falls back to the code errore_http with an
 * empty detail. Manifests and blobs are checked against the requested SHA-256 and leave no file
 * behind when it differs. The two-step access, icon downloads and app update preparation are then
 * checked on the exact bodies sent and on what lands on disk.
 */
using System.Net;
using SyncLivree.Core;

namespace SyncLivree.Tests;

/// <summary>Le chiamate al server: errori, accesso in un passo, icona e aggiornamento dell'app.</summary>
public sealed class ClientApiTest : Ambiente
{
    [Theory]
    [InlineData(404, "{\"errore\":\"codice_non_valido\",\"dettaglio\":\"nessuna\"}", "codice_non_valido", "nessuna")]
    [InlineData(502, "<html>gateway</html>", "errore_http", "")]
    public async Task ClientApi_RifiutoDiventaErroreServer(int stato, string corpo, string codice, string dettaglio)
    {
        // The route returns the raw body with the given status, so the 502 case sends HTML and
        // still expects an ErroreServer rather than a parse failure.
        Server.Rotte["POST /api/v1/pilota/accesso/inizia"] = (_, _) => (stato, B(corpo));
        using var api = new ClientApi(Server.Url, null);
        var e = await Assert.ThrowsAsync<ErroreServer>(() => api.IniziaAccesso("ABC"));
        Assert.Equal(((HttpStatusCode)stato, codice, dettaglio), (e.Stato, e.Codice, e.Dettaglio));
    }

    [Fact]
    public async Task ClientApi_HashSbagliatoRifiutato()
    {
        // Both the manifest and the blob routes answer with bytes whose hash is not the one
        // requested.
        Server.Rotte["GET /api/v1/pilota/manifest/"] = Server.Rotte["GET /api/v1/pilota/blob/"] = (_, _) => (200, B("rovinato"));
        using var api = new ClientApi(Server.Url, "tok");
        var sha = FileSicuro.Sha256(B("giusto"));
        var dest = Path.Combine(Tmp, "blob");

        await Assert.ThrowsAsync<InvalidDataException>(() => api.Manifest(sha));
        await Assert.ThrowsAsync<InvalidDataException>(() => api.ScaricaBlob(sha, dest));
        // A rejected download must leave neither the target nor its .part temporary file.
        Assert.False(File.Exists(dest) || File.Exists(dest + ".part"));
    }

    [Fact]
    public async Task ClientApi_AccessoInUnPasso()
    {
        string? inizio = null, esito = null;
        Server.Rotte["POST /api/v1/pilota/accesso/inizia"] = (_, c) =>
        { inizio = c; return (200, B("{\"id_accesso\":\"id1\",\"segreto\":\"s1\",\"squadra\":\"Rossa\",\"url\":\"u\"}")); };
        Server.Rotte["POST /api/v1/pilota/accesso/esito"] = (_, c) =>
        { esito = c; return (200, B("{\"stato\":\"ok\",\"token\":\"t1\",\"squadra\":\"Rossa\",\"nome\":\"Mario\"}")); };
        using var api = new ClientApi(Server.Url, null);

        var a = await api.IniziaAccesso("ABC");
        var e = await api.EsitoAccesso(a);

        // Bodies are compared exactly: inizia sends only the code, and esito sends the id and
        // secret returned by inizia, so EsitoAccesso depends on the InizioAccesso value from the
        // first call.
        Assert.Equal("{\"codice\":\"ABC\"}", inizio);
        Assert.Equal("{\"id_accesso\":\"id1\",\"segreto\":\"s1\"}", esito);
        Assert.Equal(("Rossa", "ok", "t1", "Mario"), (a.Squadra, e.Stato, e.Token, e.Nome));
    }

    [Fact]
    public async Task Icona_ScaricataPoiUguale()
    {
        Server.Squadra = new("rossa", "Rossa", Server.Url + "/icona.png");
        Server.Rotte["GET /icona.png"] = (_, _) => (200, B("png"));
        Squadra.Id = "rossa";

        // The first call downloads to IconeSquadre.Percorso, and the second sees the same bytes
        // and reports Uguale with a single recorded request.
        Assert.Equal(IconeSquadre.Esito.Scaricata, await IconeSquadre.Aggiorna(Cfg, Squadra));
        Assert.Equal("png", File.ReadAllText(IconeSquadre.Percorso("rossa")));
        Assert.Equal(IconeSquadre.Esito.Uguale, await IconeSquadre.Aggiorna(Cfg, Squadra));
        // il token non va all'indirizzo dell'icona
        Assert.Single(Server.Chiamate, "GET /icona.png||");
    }

    /// <summary>
    /// Publishes version 99.0.0 with the given installer and declared hash, so a test can pass a
    /// hash that does not match the bytes.
    /// </summary>
    void Versione(byte[] exe, string sha)
    {
        Server.Rotte["GET /api/v1/app/ultima"] = (_, _) =>
            ServerProva.Json(new VersioneServer("99.0.0", sha, exe.Length, Server.Url + "/app/setup.exe"));
        Server.Rotte["GET /app/setup.exe"] = (_, _) => (200, exe);
    }

    [Fact]
    public async Task Aggiornamento_ScaricaAlPiuMaxTentativi()
    {
        var exe = B("installatore");
        Versione(exe, FileSicuro.Sha256(exe));
        // Prepara hands back the same version with the full installer on disk up to MaxTentativi
        // times, then returns null even though the server still offers it.
        for (var i = 0; i < Aggiornamento.MaxTentativi; i++)
        {
            var p = await Aggiornamento.Prepara(Server.Url, _ => { });
            Assert.Equal("99.0.0", p?.versione);
            Assert.Equal(exe, File.ReadAllBytes(p!.Value.exe));
        }
        Assert.Null(await Aggiornamento.Prepara(Server.Url, _ => { }));
    }

    [Fact]
    public async Task Aggiornamento_HashSbagliatoNiente()
    {
        Versione(B("installatore"), FileSicuro.Sha256(B("altro")));
        Assert.Null(await Aggiornamento.Prepara(Server.Url, _ => { }));
        // A hash mismatch yields null and must leave no file in Aggiornamento.Cartella.
        Assert.Empty(Directory.GetFiles(Aggiornamento.Cartella));
    }
}

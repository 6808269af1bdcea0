/*
 * Drives FinestraPrincipale on the UI thread against the test server, with an AzioniFinestra whose
 * callbacks only record what they receive in the fatti list. Each test walks the pages by calling
 * methods such as Accesso, Accedi, Codice or NuovaSquadra, then checks Pagina, Messaggio and the
 * recorded actions. Callbacks that must return data read daAggiungere and titolare, which the test
 * sets first. Discord access is simulated by RotteAccesso, whose esito route only includes the
 * chosen server once the bot step has been reached, tracked through giriBot.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SyncLivree.Core;
using static SyncLivree.Tests.ServerProva;

namespace SyncLivree.Tests;

/// <summary>I lavori della finestra, coi suoi metodi, contro il server di prova; le azioni annotano cosa ricevono.</summary>
public sealed class FinestraTest : Ambiente
{
    /// <summary>
    /// Session returned by accesso/inizia; its secret s1 is what the esito and codice routes check
    /// before answering.
    /// </summary>
    static readonly Sessione Sess = new("id1", "s1", "http://127.0.0.1/discord");
    static readonly ServerDiscord Srv = new("g1", "Garage", [new("r1", "Piloti", 0)], "r1", null!);
    /// <summary>
    /// Result shared by the codice and squadra routes; its fields produce the recorded line
    /// "collegato t1 Blu Mario ABC".
    /// </summary>
    static readonly EsitoSquadra Esito = new("ok", "t1", "Blu", "Mario", "ABC", "Piloti", "http://127.0.0.1/canale");
    readonly List<string> fatti = [];
    /// <summary>
    /// What AggiungiConCodice returns; left null to stand for a rejected code.
    /// </summary>
    EsitoSquadra? daAggiungere;
    /// <summary>
    /// Session returned by AccessoTitolare on the owner path.
    /// </summary>
    Sessione? titolare;
    /// <summary>
    /// -1 means the bot route has not been called; that route sets it to 0 and each later esito
    /// increments it.
    /// </summary>
    int giriBot = -1;

    static string T(string chiave, params object[] v) => Lingua.T(chiave, v);
    string Fatti => string.Join(";", fatti);

    /// <summary>
    /// Rimuovi waits 50 ms before removing the team, so the window only passes the test if it
    /// awaits the removal; the other actions return empty values or write to fatti.
    /// </summary>
    AzioniFinestra Azioni() => new()
    {
        MomentoDi = _ => Momento.Normale,
        Rimuovi = async s => { await Task.Delay(50); fatti.Add("rimossa " + s.Nome); Cfg.Squadre.Remove(s); },
        AggiornaOra = () => { },
        Copie = () => { },
        Giochi = () => [],
        TestoStato = () => "",
        Collegato = e => fatti.Add($"collegato {e.Token} {e.Squadra} {e.Nome} {e.Codice}"),
        AggiungiConCodice = (c, _) => { fatti.Add("codice " + c); return Task.FromResult(daAggiungere!); },
        AccessoTitolare = _ => Task.FromResult(titolare!),
        Livree = _ => "",
        Conflitti = _ => "",
        Icona = _ => null!,
        Profilo = () => (null, "", ""),
        Nazioni = () => [("IT", "Italia"), ("FR", "Francia")],
        SalvaProfilo = (n, nome, iso) => fatti.Add($"profilo {n} {nome} {iso}"),
    };

    /// <summary>
    /// Every window test runs through SulFiloUi, since WinForms controls are created and used on
    /// the UI thread.
    /// </summary>
    Task ConFinestra(Func<FinestraPrincipale, Task> corpo) => SulFiloUi(async () =>
    {
        using var f = new FinestraPrincipale(Cfg, Azioni()) { Passo = 50 };
        await corpo(f);
    });

    // L'accesso con Discord: la sessione e il suo esito; il server scelto c'è dal secondo esito dopo accesso/bot.
    void RotteAccesso(string stato = "ok")
    {
        Server.Rotte["POST /api/v1/accesso/inizia"] = (_, _) => Json(Sess);
        // Answers only for secret s1, otherwise 410 accesso_scaduto; before the bot call giriBot
        // is -1 and stays -1, after it the first esito sees 0 (gives null, becomes 1) and the
        // second sees 1 (gives Srv).
        Server.Rotte["POST /api/v1/accesso/esito"] = (_, c) =>
            c.Contains("\"segreto\":\"s1\"") ? Json(new EsitoSessione(stato, "Mario", giriBot >= 0 && giriBot++ > 0 ? Srv : null!)) : Errore(410, "accesso_scaduto");
    }

    [Fact]
    public Task Pilota_AccessoECodice() => ConFinestra(async f =>
    {
        RotteAccesso();
        Server.Rotte["POST /api/v1/accesso/codice"] = (_, c) =>
            c.Contains("\"segreto\":\"s1\",\"codice\":\"ABC\"") ? Json(Esito) : Errore(404, "codice_non_valido");
        f.Accesso();
        await f.Accedi();
        Assert.Equal("scelta", f.Pagina);
        f.Codice();
        // A blank code yields scrivi_codice, an unknown one maps the 404 to err_codice, and the
        // padded code must be trimmed because the route matches ABC exactly.
        await f.EntraConCodice(" ");
        Assert.Equal(T("scrivi_codice"), f.Messaggio);
        await f.EntraConCodice("XYZ");
        Assert.Equal(T("err_codice"), f.Messaggio);
        await f.EntraConCodice(" ABC ");
        Assert.Equal("collegato t1 Blu Mario ABC", Fatti);
        Assert.Equal(("elenco", T("benvenuto", "Mario", "Blu")), (f.Pagina, f.Messaggio));
    });

    /// <summary>
    /// An existing role name matched regardless of case is sent as its id r1, while an unknown name
    /// is trimmed and sent as ruolo_nome with an empty id. When the squadra route returns no token
    /// the owner is not connected, and senza_ruolo names the Piloti role.
    /// </summary>
    [Theory]
    [InlineData("piloti", "\"ruolo\":\"r1\",\"ruolo_nome\":null", "t1")]
    [InlineData(" Nuovi ", "\"ruolo\":\"\",\"ruolo_nome\":\"Nuovi\"", null)]
    public Task Proprietario_BotRuoloESquadra(string ruolo, string inviato, string? token) => ConFinestra(async f =>
    {
        RotteAccesso();
        string? corpo = null;
        Server.Rotte["POST /api/v1/accesso/bot"] = (_, _) => { giriBot = 0; return Json(new LinkBot("http://127.0.0.1/bot")); };
        Server.Rotte["POST /api/v1/accesso/squadra"] = (_, c) => { corpo = c; return Json(Esito with { Token = token! }); };
        await f.Accedi();
        f.Bot();
        await f.AggiungiBot();
        Assert.Equal("ruolo", f.Pagina);
        await f.CreaCanale(ruolo);
        Assert.Contains(inviato, corpo);
        Assert.Equal(("pronta", token == null ? T("senza_ruolo", "Piloti") : T("collegato_pilota")), (f.Pagina, f.Messaggio));
        // The team code ABC must appear as a line of its own in the page text.
        Assert.Contains("ABC", f.Testi.Split('\n'));
        Assert.Equal(token == null ? "" : "collegato t1 Blu Mario ABC", Fatti);
    });

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public Task AltraSquadra_ConCodice(bool valido) => ConFinestra(async f =>
    {
        // With null the window must go back to the accesso page without recording a connection.
        daAggiungere = valido ? Esito : null;
        f.NuovaSquadra();
        await f.AggiungiConCodice(" ABC ");
        Assert.Equal(valido ? "codice ABC;collegato t1 Blu Mario ABC" : "codice ABC", Fatti);
        Assert.Equal(valido ? "elenco" : "accesso", f.Pagina);
    });

    [Fact]
    public Task AltraSquadra_DaProprietario() => ConFinestra(async f =>
    {
        titolare = new Sessione("id2", "s2", "u");
        Server.Rotte["POST /api/v1/accesso/bot"] = (_, _) => Json(new LinkBot("u"));
        f.NuovaSquadra();
        await f.DaProprietario();
        Assert.Equal("bot", f.Pagina);
        await f.AggiungiBot();
        // The bot link is requested with session id2 from AccessoTitolare, not with a new Discord
        // access.
        Assert.Contains(Server.Chiamate, c => c.StartsWith("POST /api/v1/accesso/bot") && c.Contains("\"id_accesso\":\"id2\""));
    });

    [Fact]
    public Task Rimuovi_AspettaLaRimozione() => ConFinestra(async f =>
    {
        var s = f.Schede()[0];
        // Rimuovi must await the 50 ms removal, so the log and the message are already set when it
        // returns.
        f.Conferma(s);
        await f.Rimuovi(s);
        Assert.Equal("rimossa Rossa", Fatti);
        Assert.Equal(("elenco", T("f_rimossa", "Rossa")), (f.Pagina, f.Messaggio));
    });

    [Fact]
    public Task Elenco_PiuAltoNonRestaScorso() => SulFiloUi(() =>
    {
        // The list is tested alone: after scrolling while short, enlarging it so all four cards
        // fit must undo the scroll, or the click at (200, 20) would land on a later card.
        using var l = new ElencoSquadre { Size = new(600, 100) };
        var premuta = "";
        l.RimuoviClic += s => premuta = s.Nome;
        l.Imposta([.. "0123".Select(c => new Scheda(Squadra, "S" + c, "", "", "", Color.White, false, false, "", null!))]);
        // The protected mouse handlers of Control are invoked through reflection, always at point
        // (200, 20) with the given wheel delta.
        void Mouse(string evento, int rotella) => typeof(Control).GetMethod(evento, BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(l, [new MouseEventArgs(MouseButtons.Left, 1, 200, 20, rotella)]);
        // A large downward scroll while the list is only 100 pixels high.
        Mouse("OnMouseWheel", -1200);
        // tutte le schede ci stanno: il tasto in alto a sinistra è quello della prima
        l.Size = new(600, 400);
        Mouse("OnMouseDown", 0);
        Mouse("OnMouseUp", 0);
        Assert.Equal("S0", premuta);
        return Task.CompletedTask;
    });

    [Fact]
    public Task Ricollega_CodiceEDiscord() => ConFinestra(async f =>
    {
        var giri = 0;
        // Reconnecting uses the driver access routes: esito answers attesa first and ok with t3
        // second, so Ricollega has to poll, and the team name Blu comes from inizia because esito
        // leaves it null.
        Server.Rotte["POST /api/v1/pilota/accesso/inizia"] = (_, c) =>
            c == "{\"codice\":\"ABC\"}" ? Json(new InizioAccesso("id3", "s3", "Blu", "u")) : Errore(404, "codice_non_valido");
        Server.Rotte["POST /api/v1/pilota/accesso/esito"] = (_, c) =>
            c.Contains("\"segreto\":\"s3\"") ? Json(++giri < 2 ? new EsitoAccesso("attesa", null!, null!, null!) : new("ok", "t3", null!, "Mario")) : Errore(410, "accesso_scaduto");
        f.Ricollega(f.Schede()[0]);
        await f.Ricollega(" ABC ");
        Assert.Equal("collegato t3 Blu Mario ABC", Fatti);
        Assert.Equal("elenco", f.Pagina);
    });

    /// <summary>
    /// A number of 0 is refused, an unknown nation is refused, and padded values with a lower-case
    /// nation name are trimmed and resolved to IT before SalvaProfilo records them.
    /// </summary>
    [Theory]
    [InlineData("0", "Italia", "f_prof_err_numero", "")]
    [InlineData("12", "Atlantide", "f_prof_err_nazione", "")]
    [InlineData(" 12 ", "italia", "f_prof_salvato", "profilo 12 Mario IT")]
    public Task Profilo_Salva(string numero, string nazione, string chiave, string salvato) => ConFinestra(f =>
    {
        f.Profilo();
        f.SalvaProfilo(numero, " Mario ", nazione);
        Assert.Equal((T(chiave), salvato), (f.Messaggio, Fatti));
        return Task.CompletedTask;
    });

    /// <summary>
    /// An unreachable port gives err_server, and the default server answering annullato gives that
    /// text; both keep the accesso page, and only the message's prefix before its argument is
    /// compared.
    /// </summary>
    [Theory]
    [InlineData("http://127.0.0.1:1", "err_server")]
    [InlineData(null, "annullato")]
    public Task Accesso_Errori(string? server, string chiave) => ConFinestra(async f =>
    {
        RotteAccesso("annullato");
        Cfg.Server = server ?? Cfg.Server;
        f.Accesso();
        await f.Accedi();
        Assert.Equal("accesso", f.Pagina);
        Assert.StartsWith(T(chiave, "").TrimEnd(), f.Messaggio);
    });
}

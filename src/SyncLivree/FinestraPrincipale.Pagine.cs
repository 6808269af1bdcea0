/*
 * Builds the main window's pages and runs the work behind their buttons, so both clicks and direct
 * calls reach the same methods. Each page method starts from Nuova, which takes a page name, an
 * optional back action and a back label, and then places its controls one under another. There are
 * two paths. A pilot goes Accesso, Accedi, Scelta, Codice, EntraConCodice, Benvenuto and then
 * Elenco. An owner goes Bot, AggiungiBot, Ruolo, CreaCanale and then Pronta. Network work runs
 * inside Fai, which passes each lambda a ClientApi and a CancellationToken. The fields sessione,
 * nomeDiscord, server, lista and rigaStato carry state from one page to the next.
 */
using SyncLivree.Core;

namespace SyncLivree;

// Le pagine della finestra, un metodo ciascuna, e i lavori dei loro tasti: metodi interni che si
// possono chiamare anche senza clic.
internal sealed partial class FinestraPrincipale
{
    /// <summary>
    /// Set only by Elenco when there are teams; Aggiorna compares whether it is null with whether
    /// the team list is empty to decide if the page must be rebuilt.
    /// </summary>
    private ElencoSquadre? lista;
    private Label? rigaStato;
    /// <summary>
    /// Empty until a Discord sign-in succeeds and cleared again by DaProprietario; Bot reads it to
    /// choose where its back button goes.
    /// </summary>
    private string nomeDiscord = "";
    /// <summary>
    /// The server last opened on the role page; RuoloDi searches only its roles.
    /// </summary>
    private ServerDiscord? server;

    private static string T(string chiave, params object[] valori) => Lingua.T(chiave, valori);

    // ---- Accesso con Discord e scelta tra pilota e proprietario ----

    internal void Accesso()
    {
        // With no saved teams the sign-in page is the first page, so it gets no back action.
        Nuova("accesso", cfg.Squadre.Count > 0 ? Elenco : null);
        Occhiello(T("acc_occhiello"));
        Titolo(T("acc_titolo"));
        Testo(T("acc_testo"), dopo: 20);
        TastoSotto(T("accedi_discord"), () => _ = Accedi());
        Riga();
    }

    /// <summary>
    /// Starts a sign-in session and opens its URL in the browser, then polls EsitoSessione until
    /// Stato is "ok". A null result from Aspetta ends the work and the page stays as it was.
    /// </summary>
    internal Task Accedi() => Fai(async (api, ct) =>
    {
        var s = await api.IniziaSessione(ct);
        NelBrowser(s.Url, T("completa_browser"));
        var esito = await Aspetta(c => api.EsitoSessione(s, c), r => r.Stato, r => r.Stato == "ok", ct);
        if (esito == null) return;
        // The session is stored only after success. EntraConCodice, AggiungiBot and CreaCanale
        // send the user back here when it is null.
        sessione = s;
        nomeDiscord = esito.Nome ?? "";
        Scelta();
    });

    internal void Scelta()
    {
        Nuova("scelta", Accesso, "indietro");
        Occhiello(T("ciao", nomeDiscord.ToUpper()));
        Titolo(T("scelta_titolo"));
        Testo(T("scelta_testo"), dopo: 20);
        // The pilot path opens the code page with an empty field.
        TastoSotto(T("sono_pilota"), () => Codice(), largo: Largo);
        TastoSotto(T("sono_proprietario"), Bot, false, Largo);
    }

    // ---- Il pilota col codice della squadra ----

    // La pagina del codice: per entrare dopo l'accesso e per ricollegare una squadra.
    private void PaginaCodice(string nome, Action indietro, string chiave, string occhiello, string codice, Func<string, Task> entra)
    {
        // Both the Enter key and the button pass the raw field text to entra, which goes through
        // ConCodice, where the text is trimmed.
        Nuova(nome, indietro, chiave);
        Occhiello(occhiello);
        Titolo(T("codice_titolo"));
        Testo(T("codice_testo"), dopo: 16);
        Testo(T("codice_etichetta"), fOcchiello, Marchio.TestoTenue, 4);
        var campo = CampoTesto(T("codice_esempio"), codice);
        campo.KeyDown += (_, e) =>
        {
            if (e.KeyCode != Keys.Enter) return;
            // Marks Enter as handled so it does not reach the TextBox as a KeyPress.
            e.SuppressKeyPress = true;
            _ = entra(campo.Text);
        };
        y += S(6);
        TastoSotto(T("entra"), () => _ = entra(campo.Text));
        Riga();
    }

    /// <summary>
    /// Pronta passes the new team's code here, so the field opens already filled.
    /// </summary>
    internal void Codice(string codice = "")
        => PaginaCodice("codice", Scelta, "indietro", T("pilota_occhiello"), codice, EntraConCodice);

    internal Task EntraConCodice(string codice) => ConCodice(codice, async (api, c, ct) =>
    {
        // The session is checked when the work runs, not when the page was built.
        if (sessione == null) { Accesso(); return; }
        Benvenuto(await api.EntraConCodice(sessione, c, ct));
    });

    private Task ConCodice(string codice, Func<ClientApi, string, CancellationToken, Task> lavoro)
    {
        // Leading and trailing spaces are dropped, so "  AB12 " is sent as "AB12". Text that is
        // blank after trimming shows a red message and returns a finished task without calling
        // Fai.
        codice = codice.Trim();
        if (codice.Length > 0) return Fai((api, ct) => lavoro(api, codice, ct));
        Dici(T("scrivi_codice"), Marchio.Rosso);
        return Task.CompletedTask;
    }

    private void Benvenuto(EsitoSquadra esito)
    {
        // Elenco rebuilds the page, so the welcome is shown after it and lands on the new page's
        // message label.
        azioni.Collegato(esito);
        Elenco();
        Dici(T("benvenuto", esito.Nome, esito.Squadra), Marchio.Verde);
    }

    // ---- Il proprietario: bot, ruolo dei piloti, squadra pronta ----

    internal void Bot()
    {
        // After a Discord sign-in the back button leads to the choice page. On the DaProprietario
        // path nomeDiscord is empty, so it leads back to NuovaSquadra.
        Nuova("bot", nomeDiscord.Length > 0 ? Scelta : NuovaSquadra, "indietro");
        Occhiello(T("prop_occhiello"));
        Titolo(T("prop_titolo"));
        Testo(T("prop_testo"), dopo: 20);
        TastoSotto(T("aggiungi_bot"), () => _ = AggiungiBot());
        Riga();
    }

    internal Task AggiungiBot() => Fai(async (api, ct) =>
    {
        if (sessione is not { } s) { Accesso(); return; }
        NelBrowser((await api.LinkBot(s, ct)).Url, T("scegli_server_browser"));
        // Unlike Accedi, this wait ends when the session reports a server, meaning the bot was
        // added to one, not when the sign-in is "ok".
        var esito = await Aspetta(c => api.EsitoSessione(s, c), r => r.Stato, r => r.Server != null, ct);
        if (esito != null) Ruolo(esito.Server);
    });

    internal void Ruolo(ServerDiscord srv)
    {
        // Stored before the page is built so the TextChanged handler's RuoloDi lookups use this
        // server's roles.
        server = srv;
        Nuova("ruolo", Bot, "indietro");
        Occhiello(T("server_occhiello", srv.Nome.ToUpper()));
        Titolo(T("ruolo_titolo"));
        Testo(string.IsNullOrEmpty(srv.Squadra) ? T("ruolo_testo") : T("ruolo_testo_collegato", srv.Squadra), dopo: 16);
        Testo(T("ruolo_etichetta"), fOcchiello, Marchio.TestoTenue, 4);
        var ruoli = srv.Ruoli ?? [];
        // The sort key is false for the suggested role, so it comes first and the rest keep their
        // order. For example, [A, Piloti (suggested), B] becomes [Piloti, A, B]. Index 0 is
        // selected only if the suggestion exists; otherwise the field stays empty.
        var scelta = Tendina(ruoli.OrderBy(r => r.Id != srv.Suggerito).Select(r => r.Nome), T("ruolo_esempio"));
        if (ruoli.Any(r => r.Id == srv.Suggerito)) scelta.SelectedIndex = 0;
        y += S(6);
        TastoSotto(T("crea_canale"), () => _ = CreaCanale(scelta.Text));
        Riga();
        // Attached after the initial selection, so building the page shows no message. Later, a
        // name that is not blank and matches no role, ignoring case, shows that a new role will be
        // created.
        scelta.TextChanged += (_, _) =>
        {
            var t = scelta.Text.Trim();
            Dici(t.Length > 0 && RuoloDi(t) == null ? T("ruolo_nuovo", t) : "", Marchio.TestoTenue);
        };
        if (!srv.VedeRuoli) Dici(T("ruoli_invisibili"), Marchio.Arancio);
    }

    /// <summary>
    /// Returns null when no server is stored, when it has no roles or when no name matches; with
    /// duplicate names the first one wins.
    /// </summary>
    private RuoloDiscord? RuoloDi(string nome)
        => server?.Ruoli?.FirstOrDefault(r => string.Equals(r.Nome, nome, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>ruolo is the name chosen or typed: a role of the server, or a new one the bot creates.</summary>
    internal Task CreaCanale(string ruolo)
    {
        ruolo = ruolo.Trim();
        if (ruolo.Length == 0) { Dici(T("scegli_ruolo"), Marchio.Rosso); return Task.CompletedTask; }
        // Resolved before the work starts. A match sends its id with no name, so typing "piloti"
        // picks the existing "Piloti". No match sends an empty id with the typed name, for the bot
        // to create.
        var esistente = RuoloDi(ruolo);
        return Fai(async (api, ct) =>
        {
            if (sessione == null) { Accesso(); return; }
            Dici(T("creo_canale"), Marchio.TestoTenue);
            Pronta(await api.CreaSquadra(sessione, esistente?.Id ?? "", esistente == null ? ruolo : null, ct));
        });
    }

    internal void Pronta(EsitoSquadra esito)
    {
        Nuova("pronta", Elenco);
        Occhiello(T("pronta_occhiello"));
        Titolo(esito.Squadra ?? "");
        Testo(T("pronta_testo", esito.Ruolo), dopo: 12);
        // Read-only so the code can be selected and copied but not edited.
        var codice = new TextBox
        {
            ReadOnly = true, BorderStyle = BorderStyle.None, Text = esito.Codice, Font = fCodice, TextAlign = HorizontalAlignment.Center,
            ForeColor = Marchio.Arancio, BackColor = Marchio.Scuro, TabStop = false,
        };
        cornici.Add(new Rectangle(Sinistra, y, Largo, S(64)));
        corpo.Controls.Add(codice);
        codice.Width = Largo - S(32);
        // Centres the box vertically: half of the leftover frame height goes above it.
        codice.Location = new Point(Sinistra + S(16), y + (S(64) - codice.Height) / 2);
        y += S(76);
        TastoSotto(T("apri_canale"), () => Apri(esito.CanaleUrl));
        // A null token means the owner was not linked as a pilot. An extra button opens the code
        // page filled with this team's code, and the warning names the role to get.
        if (esito.Token == null) TastoSotto(T("entra_anche_io"), () => Codice(esito.Codice), false);
        Riga();
        link!.Text = esito.CanaleUrl;
        link.Visible = true;
        if (esito.Token == null) Dici(T("senza_ruolo", esito.Ruolo), Marchio.Arancio);
        else
        {
            // Only with a token is the team recorded as linked.
            azioni.Collegato(esito);
            Dici(T("collegato_pilota"), Marchio.Verde);
        }
    }

    // ---- Le squadre collegate ----

    internal void Elenco()
    {
        Nuova("elenco");
        Etichetta(T("f_titolo"), fOcchiello, Marchio.Arancio).SetBounds(Sinistra, S(30), S(300), S(20));
        // NuovaSquadra's routes work from an active team, so with none the add button starts from
        // the sign-in page instead.
        Tasto(T("f_aggiungi"), cfg.Attive.Any() ? NuovaSquadra : Accesso).SetBounds(Sinistra + Largo - S(190), S(20), S(190), S(36));
        // The layout is anchored to the bottom. The list takes the height left between its top and
        // the status line, message and buttons.
        var basso = corpo.ClientSize.Height;
        if (cfg.Squadre.Count == 0)
        {
            y = S(150);
            Titolo(T("f_vuota_titolo"));
            Testo(T("f_vuota_testo"));
        }
        else
        {
            lista = new ElencoSquadre();
            lista.SetBounds(Sinistra, S(72), Largo, basso - S(72) - S(136));
            // Remove opens the confirmation page, and relink opens the code page for that card.
            lista.RimuoviClic += Conferma;
            lista.RicollegaClic += Ricollega;
            corpo.Controls.Add(lista);
            lista.Imposta(Schede());
        }
        // The status line is kept in rigaStato so Aggiorna can update its text without rebuilding
        // the page.
        rigaStato = Etichetta(azioni.TestoStato(), fPiccolo, Marchio.TestoTenue);
        rigaStato.SetBounds(Sinistra, basso - S(124), Largo, S(20));
        messaggio = Etichetta("", fTesto, Marchio.TestoTenue);
        messaggio.SetBounds(Sinistra, basso - S(102), Largo, S(42));
        var tasti = new (string, Action)[] { ("f_aggiorna", azioni.AggiornaOra), ("f_giochi", Giochi), ("f_copie", Copie), ("f_profilo", Profilo) };
        // Four buttons with three gaps of S(10), which is why S(30) is subtracted. Taking Largo
        // 600, S(30) as 30 and S(10) as 10, each button is 142 wide and the last one ends at 598;
        // integer division drops the remainder.
        var largo = (Largo - S(30)) / 4;
        for (var i = 0; i < tasti.Length; i++)
            Tasto(T(tasti[i].Item1), tasti[i].Item2, false).SetBounds(Sinistra + i * (largo + S(10)), basso - S(54), largo, S(38));
    }

    private void Copie()
    {
        // A failure is shown in red on the page instead of leaving the click handler.
        try { azioni.Copie(); }
        catch (Exception e) { Dici(T("err_generico", e.Message), Marchio.Rosso); }
    }

    /// <summary>One card per team, as the list page shows them.</summary>
    internal List<Scheda> Schede() => [.. cfg.Squadre.Select(s =>
    {
        var (stato, colore) = StatoDi(s);
        // da ricollegare o fuori dalla squadra: in tutti e due i casi si riparte da «Ricollega»
        return new Scheda(s, s.Nome, s.Pilota ?? "", azioni.Livree(s), stato, colore, s.Stato != StatoSquadra.Attiva,
                          s.Stato == StatoSquadra.Staccata, azioni.Conflitti(s), azioni.Icona(s));
    })];

    /// <summary>
    /// The arms are tried in order. The link state comes first, then the moment reported by azioni,
    /// then a team never synced, then one with no liveries, and last the time of the last update.
    /// An update today at 14:05 shows only "14:05"; an older one also shows the short date.
    /// </summary>
    private (string, Color) StatoDi(SquadraCollegata s) => (s.Stato, azioni.MomentoDi(s), s.UltimoGiro) switch
    {
        (StatoSquadra.DaCollegare, _, _) => (T("f_da_ricollegare"), Marchio.Arancio),
        (StatoSquadra.Staccata, _, _) => (T("f_fuori"), Marchio.Rosso),
        (_, Momento.Controllo, _) => (T("f_controllo"), Marchio.TestoTenue),
        (_, Momento.InAttesa, _) => (T("f_attesa"), Marchio.Arancio),
        (_, Momento.Server, _) => (T("f_server"), Marchio.Rosso),
        (_, _, null) => (T("f_primo"), Marchio.TestoTenue),
        _ when azioni.Livree(s).Length == 0 => (T("f_nessuna_livrea"), Marchio.TestoTenue),
        (_, _, { } u) => (u.Date == DateTime.Today ? T("f_agg_alle", u.ToString("HH:mm")) : T("f_agg_il", u.ToString("d"), u.ToString("HH:mm")),
                          Marchio.Verde),
    };

    /// <summary>Refreshes the cards and the status line when the list is showing (UI thread only).</summary>
    public void Aggiorna()
    {
        // Only the list page is refreshed; on other pages nothing happens.
        if (pagina != "elenco") return;
        // Da nessuna squadra a qualcuna, o il contrario: si rifà la pagina tenendo il messaggio.
        if ((lista == null) != (cfg.Squadre.Count == 0))
        {
            // Elenco replaces the message label, so the current text and colour are read first and
            // set again afterwards.
            var (testo, colore) = (Messaggio, messaggio!.ForeColor);
            Elenco();
            Dici(testo, colore);
            return;
        }
        // lista is null when the page was built without teams.
        lista?.Imposta(Schede());
        if (rigaStato != null) rigaStato.Text = azioni.TestoStato();
    }

    internal void Giochi()
    {
        Nuova("giochi", Elenco);
        Occhiello(T("f_giochi").ToUpper());
        y += S(8);
        // Each game takes two lines: its name, green if found, then its path or an empty line.
        foreach (var (gioco, trovato, percorso) in azioni.Giochi())
        {
            Testo(T(trovato ? "g_trovato" : "g_assente", gioco), fTasto, trovato ? Marchio.Verde : Marchio.TestoTenue, 2);
            Testo(percorso ?? "", fPiccolo, Marchio.TestoTenue, 12);
        }
    }

    internal void Conferma(Scheda s)
    {
        Nuova("conferma", Elenco);
        Occhiello(T("f_conf_occhiello"));
        Titolo(s.Nome);
        Testo(T("f_conf_testo", s.Nome), dopo: 20);
        TastoSotto(T("f_conf_si"), () => _ = Rimuovi(s));
        TastoSotto(T("f_conf_no"), Elenco, false);
        Riga();
    }

    internal async Task Rimuovi(Scheda s)
    {
        // Every button on the page is disabled while the removal runs, so it cannot be started
        // twice.
        var tasti = corpo.Controls.OfType<Pulsante>().ToList();
        tasti.ForEach(b => b.Enabled = false);
        Dici(T("f_rimuovo"), Marchio.TestoTenue);
        try
        {
            await azioni.Rimuovi(s.Squadra);
            // On success the page is rebuilt, so the disabled buttons are not reused.
            Elenco();
            Dici(T("f_rimossa", s.Nome), Marchio.Verde);
        }
        catch (Exception e)
        {
            Dici(T("err_generico", e.Message), Marchio.Rosso);
            // On failure the buttons are enabled again, skipping any that were disposed while
            // waiting.
            foreach (var b in tasti.Where(b => !b.IsDisposed)) b.Enabled = true;
        }
    }

    // Il ricollegamento di una squadra in un passo: il codice, poi l'accesso con Discord nel browser.
    internal void Ricollega(Scheda s)
        => PaginaCodice("ricollega", Elenco, "f_indietro", s.Nome.ToUpper(), "", Ricollega);

    /// <summary>
    /// Needs no stored session: the sign-in is started from the code, and the team name comes from
    /// the result or else from the start response.
    /// </summary>
    internal Task Ricollega(string codice) => ConCodice(codice, async (api, c, ct) =>
    {
        var inizio = await api.IniziaAccesso(c, ct);
        NelBrowser(inizio.Url, T("completa_browser"));
        var e = await Aspetta(x => api.EsitoAccesso(inizio, x), r => r.Stato, r => r.Stato == "ok", ct);
        // The result is wrapped as an "ok" EsitoSquadra holding the typed code, with the last two
        // text fields empty, so Benvenuto treats it like a normal entry.
        if (e != null) Benvenuto(new EsitoSquadra("ok", e.Token, e.Squadra ?? inizio.Squadra, e.Nome, c, "", ""));
    });

    // ---- Un'altra squadra, col codice o da proprietario ----

    internal void NuovaSquadra()
    {
        Nuova("nuova", Elenco);
        Occhiello(T("f_nuova_occhiello"));
        Titolo(T("f_nuova_titolo"));
        Testo(T("f_nuova_testo"), dopo: 16);
        Testo(T("codice_etichetta"), fOcchiello, Marchio.TestoTenue, 4);
        var campo = CampoTesto(T("codice_esempio"));
        y += S(6);
        TastoSotto(T("entra"), () => _ = AggiungiConCodice(campo.Text));
        TastoSotto(T("sono_proprietario"), () => _ = DaProprietario(), false);
        Riga();
    }

    /// <summary>With no active team holding a valid token, the sign-in page takes over.</summary>
    internal Task AggiungiConCodice(string codice) => ConCodice(codice, async (_, c, ct) =>
    {
        // The api argument is ignored here; azioni does the work.
        var esito = await azioni.AggiungiConCodice(c, ct);
        if (esito == null) Accesso();
        else Benvenuto(esito);
    });

    internal Task DaProprietario() => Fai(async (_, ct) =>
    {
        // Clearing nomeDiscord makes the back button on the bot page lead to NuovaSquadra.
        sessione = await azioni.AccessoTitolare(ct);
        nomeDiscord = "";
        if (sessione == null) Accesso();
        else Bot();
    });

    // ---- Il profilo del pilota ----

    public void VaiProfilo() => Profilo();

    internal void Profilo()
    {
        Nuova("profilo", Elenco);
        Occhiello(T("f_prof_occhiello"));
        Titolo(T("f_prof_titolo"));
        Testo(T("f_prof_testo"), dopo: 12);
        var (numero, nome, iso) = azioni.Profilo();
        var discord = azioni.DaDiscord();
        var nazioni = azioni.Nazioni();
        // Finds a nation name by code, falling back to the code itself and then to an empty
        // string. For example, an unknown "XX" shows as "XX".
        string NomeDi(string? c) => nazioni.FirstOrDefault(n => n.Codice == c).Nome ?? c ?? "";
        // Sotto il campo i valori delle squadre su Discord; il primo fa da segnaposto al campo vuoto.
        Control ConDiscord(string etichetta, List<(string, string)> valori, Func<string, Control> campo)
        {
            Testo(T(etichetta), fOcchiello, Marchio.TestoTenue, 4);
            // The first team's Discord value is shown as placeholder text; every team's value is
            // then listed under the field.
            var c = campo(valori.Count > 0 ? T("f_prof_discord_ph", valori[0].Item2) : "");
            foreach (var (squadra, valore) in valori) Testo(T("f_prof_discord", squadra, valore), fPiccolo, Marchio.TestoTenue, 0);
            y += S(6);
            return c;
        }
        // Only teams that have a number on Discord are listed. The name field never shows Discord
        // values.
        var campoNumero = ConDiscord("f_prof_numero", [.. discord.Where(d => d.Numero != null).Select(d => (d.Squadra, d.Numero.ToString()!))],
                                     ph => CampoTesto(ph, numero?.ToString() ?? "", S(220)));
        var campoNome = ConDiscord("f_prof_nome", [], ph => CampoTesto(ph, nome ?? ""));
        var campoNazione = ConDiscord("f_prof_nazione", [.. discord.Where(d => !string.IsNullOrEmpty(d.Nazione)).Select(d => (d.Squadra, NomeDi(d.Nazione)))],
                                      ph =>
                                      {
                                          // The first entry stands for no nation. The text starts
                                          // with the saved nation's name, or empty when none is
                                          // saved.
                                          var c = Tendina([T("f_prof_vuoto"), .. nazioni.Select(n => n.Nome)], ph);
                                          c.Text = string.IsNullOrEmpty(iso) ? "" : NomeDi(iso);
                                          return c;
                                      });
        // The three texts are read at click time, not when the page is built.
        TastoSotto(T("salva"), () => SalvaProfilo(campoNumero.Text, campoNome.Text, campoNazione.Text));
        Riga(40);
    }

    /// <summary>Checks and saves the profile as typed: empty number or nationality means none.</summary>
    internal void SalvaProfilo(string numero, string nome, string nazione)
    {
        numero = numero.Trim();
        nazione = nazione.Trim();
        int? n = null;
        if (numero.Length > 0)
        {
            // The number must be an integer from 1 to 998: "7" is accepted, while "0", "999" and
            // "abc" show an error and nothing is saved. Blank means no number.
            if (!int.TryParse(numero, out var v) || v is < 1 or > 998) { Dici(T("f_prof_err_numero"), Marchio.Rosso); return; }
            n = v;
        }
        string? iso = null;
        if (nazione.Length > 0 && nazione != T("f_prof_vuoto"))
        {
            // A nation matches by name, ignoring case in the current culture, or by code, ignoring
            // case, so "it" finds the code "IT". Blank or the empty entry means no nation.
            iso = azioni.Nazioni().FirstOrDefault(x => string.Equals(x.Nome, nazione, StringComparison.CurrentCultureIgnoreCase)
                                                    || string.Equals(x.Codice, nazione, StringComparison.OrdinalIgnoreCase)).Codice;
            if (iso == null) { Dici(T("f_prof_err_nazione"), Marchio.Rosso); return; }
        }
        azioni.SalvaProfilo(n, nome.Trim(), iso!);
        Dici(T("f_prof_salvato"), Marchio.Verde);
    }
}

using SyncLivree.Core;

namespace SyncLivree;

/// <summary>L'icona nella barra di Windows e la sincronizzazione dentro al programma: tiene carichi i simulatori del PC e, ogni tanto, va a prendere le livree nuove</summary>
internal sealed class Icona : ApplicationContext
{
    private readonly Configurazione cfg = Configurazione.Carica();
    private readonly NotifyIcon icona;
    private readonly ContextMenuStrip menu = new();
    private readonly System.Windows.Forms.Timer timer = new() { Interval = 60000 };
    private readonly SynchronizationContext ui;
    private Sorveglianza? sorveglianza;
    private FinestraPrincipale? finestra;
    private readonly ToolStripMenuItem voceStato;
    private readonly ToolStripMenuItem voceApri;
    private readonly List<ToolStripItem> righeSquadre = [];
    private readonly EventWaitHandle evento;
    public static string NomeEvento = @"Local\ZenleTec.SyncLivree.AggiornaOra";
    private readonly Pillola pillola;
    /// <summary>Per ogni squadra, in che momento sta: è questo che fa dire allo stato al plurale cosa succede davvero delle squadre, e non un'idea sola</summary>
    private readonly Dictionary<SquadraCollegata, Momento> momenti = [];
    /// <summary>Le squadre delle quali abbiamo già avvisato che una livrea è pronta</summary>
    private readonly HashSet<SquadraCollegata> attesaAvvisata = [];
    /// <summary>Per ogni squadra, che livree ha già sul PC e in quali giochi: serve a dirlo nella finestra, sotto il nome</summary>
    private readonly Dictionary<SquadraCollegata, string> livreeInCache = [];
    /// <summary>Per ogni squadra, i nomi di chi ha una livrea uguale</summary>
    private readonly Dictionary<SquadraCollegata, List<string>> conflittiDi = [];
    /// <summary>Quando si è chiesta l'ultima volta l'icona di ogni squadra</summary>
    private readonly Dictionary<SquadraCollegata, DateTime> iconaControllata = [];
    private bool inCorso;
    private bool giroRichiesto;
    private DateTime ultimoGiro = DateTime.MinValue;
    private bool ultimoConNovita;
    private bool ultimoErrore;
    private bool permessoChiesto;
    private DateTime ultimoControlloApp = DateTime.MinValue;

    public Icona(bool apriFinestra)
    {
        voceStato = new ToolStripMenuItem(Lingua.T("s_avvio")) { Enabled = false };
        voceApri = new ToolStripMenuItem(Lingua.T("f_apri", "LiverySync PL")) { Font = new Font(SystemFonts.MenuFont, FontStyle.Bold) };
        // The named event lets another launch ask this instance to show itself and update. The
        // Local\ prefix limits it to the current Windows session.
        evento = new EventWaitHandle(false, EventResetMode.AutoReset, NomeEvento);
        pillola = new Pillola();
        // ui.Post only reaches the UI thread if a Windows Forms context is installed. The
        // constructor can run before the message loop exists, so one is set here before it is
        // captured.
        if (SynchronizationContext.Current is not System.Windows.Forms.WindowsFormsSynchronizationContext)
            SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
        ui = SynchronizationContext.Current!;
        voceApri.Click += (_, _) => MostraFinestra();
        menu.Items.Add(voceApri);
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(voceStato);
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(Lingua.T("m_aggiorna"), null, async (_, _) => await Giro(true, true));
        menu.Items.Add(Lingua.T("f_profilo"), null, (_, _) => { MostraFinestra(); finestra?.VaiProfilo(); });
        var voceGiochi = new ToolStripMenuItem(Lingua.T("m_giochi"));
        voceGiochi.DropDownItems.Add("…");
        voceGiochi.DropDownOpening += (_, _) =>
        {
            voceGiochi.DropDownItems.Clear();
            foreach (var sim in Sincronizzatore.SimDelPc(cfg))
            {
                var trovato = sim.Radice != null;
                voceGiochi.DropDownItems.Add(new ToolStripMenuItem(Lingua.T(trovato ? "g_trovato" : "g_assente", sim.NomeVisibile))
                {
                    Checked = trovato,
                    Enabled = trovato,
                    ToolTipText = sim.Radice,
                });
            }
        };
        menu.Items.Add(voceGiochi);
        menu.Items.Add(Lingua.T("m_copie"), null, (_, _) => ApriCopie());
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(Lingua.T("m_chiudi"), null, (_, _) => Chiudi());
        // le righe delle squadre si fanno al momento: cambiano col collegamento e col distacco
        menu.Opening += (_, _) => RigheSquadre();
        icona = new NotifyIcon
        {
            Icon = Program.IconaApp(SystemInformation.SmallIconSize),
            Text = "LiverySync PL",
            Visible = true,
            ContextMenuStrip = menu,
        };
        icona.DoubleClick += (_, _) => MostraFinestra();
        icona.BalloonTipClicked += (_, _) => MostraFinestra();
        timer.Tick += async (_, _) => await Tick();
        timer.Start();
        sorveglianza = new Sorveglianza(() => Sincronizzatore.SimDelPc(cfg));
        // The watcher's callback is moved onto the UI thread. It does nothing while a run is in
        // progress or no team is active.
        sorveglianza.Cambiato += () => ui.Post(async _ =>
        {
            Registro.Scrivi("installato un gioco o una vettura: giro");
            if (cfg.Attive.Any() && !inCorso) await Giro(false, false);
        }, null);
        new Thread(() =>
        {
            while (evento.WaitOne()) ui.Post(async _ => { MostraFinestra(); await AggiornaAppELivree(); }, null);
        }) { IsBackground = true }.Start();
        StatoGlobale();
        // Posted so the first run starts once the message loop is running.
        ui.Post(async _ =>
        {
            if (cfg.Squadre.Count == 0) MostraFinestra();
            else
            {
                if (apriFinestra || !cfg.Attive.Any()) MostraFinestra();
                await Giro(false, false);
            }
        }, null);
    }

    /// <summary>Le righe delle squadre nel menu, messe dopo la prima e prima di "Aggiorna ora"</summary>
    private void RigheSquadre()
    {
        // The rows are rebuilt each time the menu opens, and the old ones are disposed.
        foreach (var riga in righeSquadre) { menu.Items.Remove(riga); riga.Dispose(); }
        righeSquadre.Clear();
        var squadre = cfg.Squadre.ToList();
        var scritte = squadre.Count == 0
            ? new List<string> { Lingua.T("non_collegato") }
            : squadre.Select(s => (string.IsNullOrEmpty(s.Pilota) ? s.Nome : s.Nome + " - " + s.Pilota) +
                (s.Stato == StatoSquadra.DaCollegare ? " (" + Lingua.T("s_da_collegare") + ")" :
                 s.Stato == StatoSquadra.Staccata ? " (" + Lingua.T("s_fuori") + ")" : "")).ToList();
        // The rows go after voceApri and its separator, and so land before voceStato.
        var pos = 2; // dopo la prima riga e il separatore
        foreach (var scritta in scritte)
        {
            var riga = new ToolStripMenuItem(scritta) { Enabled = false };
            menu.Items.Insert(pos++, riga);
            righeSquadre.Add(riga);
        }
    }

    /// <summary>Tiene il testo del menu e si sveglia anche la finestra, se è aperta</summary>
    private void Stato(string testo)
    {
        voceStato.Text = testo;
        var tip = "LiverySync PL - " + testo;
        // The tray tooltip is cut to at most 63 characters. A 70-character tip keeps only its
        // first 63, so long status texts are clipped rather than assigned whole.
        icona.Text = tip[..Math.Min(63, tip.Length)];
        finestra?.Aggiorna();
    }

    /// <summary>Le livree di ogni squadra, gioco per gioco, da mostrare nella finestra sotto il nome</summary>
    private void RinfrescaFinestra()
    {
        if (finestra == null || finestra.IsDisposed) return;
        try
        {
            var locale = StatoLocale.Carica();
            var sims = Sincronizzatore.SimDelPc(cfg);
            livreeInCache.Clear();
            foreach (var sq in cfg.Squadre.ToList())
            {
                // per ogni gioco, quante livree di quella squadra ci sono
                var livree = string.Join(" · ", locale.LivreeDi(sq)
                    .GroupBy(a => a.Sim).OrderBy(g => sims.FindIndex(x => x.Id == g.Key))
                    .Select(g => (sims.FirstOrDefault(x => x.Id == g.Key)?.NomeVisibile ?? g.Key) + " " + g.Count()));
                livreeInCache[sq] = livree;
            }
        }
        catch (Exception e) when (e is IOException or InvalidOperationException) { }
        finestra.Aggiorna();
    }

    /// <summary>Una squadra collegata dalla finestra: si salva, si avvisa e si fa subito un giro</summary>
    private void Collegato(EsitoSquadra esito)
    {
        // Without a token nothing is saved or linked.
        if (esito.Token == null) return; // l'iscrizione non è andata a buon fine
        var s = cfg.Collega(esito.Squadra ?? "", esito.Nome, esito.Token);
        cfg.Salva();
        momenti[s] = Momento.Normale;
        attesaAvvisata.Remove(s);
        StatoGlobale();
        RinfrescaFinestra();
        Avviso(Lingua.T("collegato"), Lingua.T("a_collegato", s.Nome));
        Registro.Scrivi("squadra collegata: " + s.Nome);
        _ = Giro(true, false);
    }

    /// <summary>Si prova la chiamata con la chiave di ogni squadra attiva: se una non è più valida, si passa alla successiva</summary>
    private async Task<T?> ConUnAccessoValido<T>(string cosa, Func<ClientApi, Task<T>> chiamata) where T : class
    {
        // The teams are copied first because the configuration can change during the awaits.
        foreach (var sq in cfg.Attive.ToList())
        {
            try
            {
                using var api = new ClientApi(cfg.Server, sq.Token!);
                return await chiamata(api);
            }
            catch (ErroreServer e) when (e.Stato == System.Net.HttpStatusCode.Unauthorized || e.Codice == "non_piu_nel_team")
            {
                Registro.Scrivi(cosa + ": accesso di " + sq.Nome + " non valido (" + e.Codice + "), provo con un altro");
            }
        }
        // Null is returned when there are no active teams or every key was refused.
        return null; // nessuna squadra collegata con una chiave valida
    }

    private Task<EsitoSquadra> AggiungiConCodice(string codice, CancellationToken ct) =>
        ConUnAccessoValido("aggiungi squadra", api => api.AggiungiSquadra(codice, ct))!;

    private Task<Sessione> AccessoTitolare(CancellationToken ct) =>
        ConUnAccessoValido("squadra da titolare", api => api.AccessoTitolare(ct))!;

    /// <summary>La riga sotto l'avviso delle livree uguali: chi ha la stessa e tra le squadre collegate a questo PC</summary>
    private string RigaConflitti(SquadraCollegata s)
    {
        if (!conflittiDi.TryGetValue(s, out var nomi) || nomi.Count == 0) return "";
        // A name counts when it ends with another linked team's name, ignoring case, and the team
        // itself is excluded. Names with no match are dropped; if none match, a generic text is
        // used instead.
        var lista = nomi.Select(t => cfg.Squadre
                .Where(x => !ReferenceEquals(x, s) && t.EndsWith(x.Nome, StringComparison.CurrentCultureIgnoreCase))
                .Select(x => x.Nome).FirstOrDefault())
            .Where(n => n != null).Distinct().ToList();
        var chi = lista.Count > 0 ? string.Join(", ", lista) : Lingua.T("f_cont_altra");
        return nomi.Count == 1 ? Lingua.T("f_cont_una", chi) : Lingua.T("f_cont_piu", nomi.Count, chi);
    }

    /// <summary>L'icona della squadra: se manca si chiede a ogni giro, altrimenti al massimo una volta all'ora</summary>
    private async Task AggiornaIcona(SquadraCollegata squadra)
    {
        // The check is skipped only when the icon file already exists (or the team has no Id) and
        // it was checked less than an hour ago. A missing file is asked for on every run. A check
        // at 10:00 with the file present means none again until 11:00.
        if (!(squadra.Id != null && !File.Exists(IconeSquadre.Percorso(squadra.Id)))
            && iconaControllata.TryGetValue(squadra, out var fatto) && DateTime.Now - fatto < TimeSpan.FromHours(1)) return;
        // The time is stored before the download, so a failed attempt also waits the hour.
        iconaControllata[squadra] = DateTime.Now;
        try
        {
            if (await IconeSquadre.Aggiorna(cfg, squadra) == IconeSquadre.Esito.Scaricata)
            {
                cfg.Salva();
                Registro.Scrivi("icona di " + squadra.Nome + ": scaricata");
            }
        }
        catch (Exception e) { Registro.Scrivi("icona di " + squadra.Nome + ": " + e.Message); }
    }

    /// <summary>Prima si controlla se c'è una versione nuova del programma, poi si aggiornano le livree</summary>
    private async Task AggiornaAppELivree()
    {
        // On a manual request the app check runs at most once every 5 minutes. If it installs, the
        // program is closing, so the update run is skipped.
        if (!Program.Prova && !inCorso && DateTime.Now - ultimoControlloApp >= TimeSpan.FromMinutes(5) && await ControllaApp()) return;
        await Giro(true, true);
    }

    /// <summary>Toglie dai giochi le livree di una squadra e ne dimentica lo stato</summary>
    private async Task RimuoviSquadra(SquadraCollegata squadra)
    {
        while (inCorso) await Task.Delay(300); // aspetta che l'eventuale giro in corso finisca
        inCorso = true;
        try
        {
            await Task.Run(() => Sincronizzatore.Rimuovi(cfg, squadra, Sincronizzatore.SimDelPc(cfg), Registro.Scrivi));
            momenti.Remove(squadra);
            attesaAvvisata.Remove(squadra);
            livreeInCache.Remove(squadra);
            conflittiDi.Remove(squadra);
            iconaControllata.Remove(squadra);
            Registro.Scrivi("squadra rimossa: " + squadra.Nome);
        }
        finally { inCorso = false; }
        StatoGlobale();
        // A forced run requested while removing is replayed here.
        if (giroRichiesto) { giroRichiesto = false; _ = Giro(true, false); }
    }

    /// <summary>Lo stato dell'icona al plurale: se una squadra attiva aspetta il pilota o il server lo si dice prima di tutto; senza squadre attive si dice il motivo</summary>
    private void StatoGlobale()
    {
        var sulleAttive = cfg.Attive.ToList();
        // Priority order: no teams, then a team waiting for the driver, then a read-only server,
        // then no active teams, then the last update time.
        if (cfg.Squadre.Count == 0) { Stato(Lingua.T("non_collegato")); return; }
        if (sulleAttive.Any(s => Di(s) == Momento.InAttesa)) { Stato(Lingua.T("s_pronta")); return; }
        if (sulleAttive.Any(s => Di(s) == Momento.Server)) { Stato(Lingua.T("s_server")); return; }
        if (sulleAttive.Count == 0)
        {
            Stato(Lingua.T(cfg.Squadre.Any(s => s.Stato == StatoSquadra.DaCollegare) ? "s_da_collegare" : "s_fuori"));
            return;
        }
        Stato(Lingua.T(ultimoConNovita ? "s_aggiornato_ora" : "s_aggiornato", $"{ultimoGiro:HH:mm}"));
    }

    /// <summary>Il momento di una squadra, normale se non c'è null'altro da dire</summary>
    private Momento Di(SquadraCollegata s) => momenti.GetValueOrDefault(s, Momento.Normale);

    /// <summary>I titoli con più di una squadra portano il nome, perché senza non si capisce di quale si parli</summary>
    private string Titolo(string titolo, SquadraCollegata s) => cfg.Squadre.Count <= 1 ? titolo : titolo + " - " + s.Nome;

    private void Avviso(string titolo, string testo) => icona.ShowBalloonTip(8000, titolo, testo, ToolTipIcon.Info);

    /// <summary>Il giro ogni tanto; il controllo del programma un'ora dopo l'ultimo</summary>
    private async Task Tick()
    {
        // Once an hour the app check takes the whole tick, and the update run waits for a later
        // tick.
        if (!Program.Prova && !inCorso && DateTime.Now - ultimoControlloApp >= TimeSpan.FromHours(1)) { await ControllaApp(); return; }
        if (!cfg.Attive.Any()) return;
        // The tick fires every minute. A team waiting for the driver is checked on every tick;
        // otherwise the configured interval applies, with a floor of 1 minute.
        if (cfg.Attive.Any(s => Di(s) == Momento.InAttesa) ||
            DateTime.Now - ultimoGiro >= TimeSpan.FromMinutes(Math.Max(1, cfg.IntervalloMinuti))) await Giro(false, false);
    }

    /// <summary>Un giro su ogni squadra collegata; "aggiorna ora" lo forza anche sulle livree già messe</summary>
    private async Task Giro(bool forza, bool daMenu)
    {
        // Only one run at a time, guarded by inCorso. A forced request that arrives meanwhile is
        // remembered in giroRichiesto and replayed at the end; a non-forced one is simply dropped.
        if (inCorso) { if (forza) giroRichiesto = true; return; }
        var attive = cfg.Attive.ToList();
        if (attive.Count == 0) { if (daMenu) MostraFinestra(); return; }
        inCorso = true;
        var vetture = new List<VetturaAggiornata>();
        var nuove = new List<(SquadraCollegata squadra, RisultatoGiro r)>();
        var tuttoNiente = true;
        var errore = false;
        Stato(Lingua.T("s_controllo"));
        try
        {
            foreach (var sq in attive)
            {
                // The list was copied before the awaits. A team removed or unlinked during an
                // earlier team's run is skipped here.
                if (!cfg.Squadre.Contains(sq) || sq.Stato != StatoSquadra.Attiva) continue;
                var fatto = await GiroSquadra(sq, forza, daMenu, vetture, nuove);
                // si è chiesto il permesso per le cartelle dei giochi e lo si è dato: si ripete il giro della squadra
                if (fatto == Fatto.Riprova) fatto = await GiroSquadra(sq, true, true, vetture, nuove);
                if (fatto != Fatto.Niente) tuttoNiente = false;
                if (ultimoErrore) errore = true;
            }
            ultimoGiro = DateTime.Now;
            ultimoConNovita = nuove.Count > 0;
            // se la pillola mostra le vetture aggiornate, l'avviso resta solo a chi aspetta il pilota
            var siChiude = vetture.Count > 0 && pillola.Fine(vetture);
            foreach (var (sq, r) in nuove)
                if (!siChiude || r.InAttesa.Count > 0)
                    Avviso(Titolo(Lingua.T("a_nuove"), sq), string.Join("\n", r.Messaggi));
            if (!siChiude) pillola.Nascondi();
            if (daMenu && tuttoNiente) Avviso(Lingua.T("a_livree"), Lingua.T("a_tutte"));
        }
        finally { inCorso = false; }
        if (errore) Stato(Lingua.T("s_errore"));
        else StatoGlobale();
        RinfrescaFinestra();
        // A forced request that came in during this run is replayed now, after inCorso has been
        // released.
        if (giroRichiesto) { giroRichiesto = false; await Giro(true, false); }
    }

    /// <summary>Il giro su una squadra: il risultato si aggiunge a quelli degli altri giri della stessa sincronizzazione</summary>
    private async Task<Fatto> GiroSquadra(SquadraCollegata squadra, bool forza, bool daMenu,
                                          List<VetturaAggiornata> vetture, List<(SquadraCollegata, RisultatoGiro)> nuove)
    {
        // ultimoErrore describes only the latest team run; Giro reads it right after each call.
        ultimoErrore = false;
        momenti[squadra] = Momento.Controllo;
        RinfrescaFinestra();
        try
        {
            var sincr = new Sincronizzatore(cfg, squadra, Sincronizzatore.SimDelPc(cfg), Registro.Scrivi);
            var avanzamento = new Progress<Avanzamento>(pillola.Aggiorna);
            // The sync runs off the UI thread. The Progress was created on the UI thread, so pill
            // updates are posted back to it.
            var r = await Task.Run(() => sincr.Giro(forza, default, avanzamento));
            squadra.UltimoGiro = DateTime.Now;
            cfg.Salva();
            momenti[squadra] = Momento.Normale;
            // The conflict list and the icon are refreshed only for outcomes where the server
            // actually answered.
            if (r.Esito is EsitoGiro.NienteDiNuovo or EsitoGiro.Aggiornato or EsitoGiro.TuttoBloccato) // il divieto c'è (o non è cambiato) anche se per ora non s'è montato niente
            {
                conflittiDi[squadra] = r.Conflitti.ToList();
                await AggiornaIcona(squadra);
            }
            else if (r.Esito is EsitoGiro.DaAccedere or EsitoGiro.FuoriDalTeam) conflittiDi.Remove(squadra); // non c'è più o non li vediamo: non resta un avviso inventato
            switch (r.Esito)
            {
                case EsitoGiro.NienteDiNuovo:
                    attesaAvvisata.Remove(squadra);
                    return Fatto.Niente;
                case EsitoGiro.Aggiornato:
                    // The waiting-notice flag is cleared only when nothing is left waiting. A new
                    // waiting livery is then announced again.
                    if (r.InAttesa.Count == 0) attesaAvvisata.Remove(squadra); // l'ha montata al suo posto
                    if (r.InAttesa.Count > 0) momenti[squadra] = Momento.InAttesa;
                    vetture.AddRange(r.Aggiornate);
                    nuove.Add((squadra, r));
                    return Fatto.Detto;
                case EsitoGiro.TuttoBloccato:
                    momenti[squadra] = Momento.InAttesa;
                    // The waiting notice is shown once per waiting period, or every time the run
                    // comes from the menu.
                    if (!attesaAvvisata.Contains(squadra) || daMenu)
                        Avviso(Titolo(Lingua.T("a_pronta_titolo"), squadra), Lingua.T("a_pronta") + "\n" + string.Join("\n", r.InAttesa));
                    attesaAvvisata.Add(squadra);
                    return Fatto.Detto;
                case EsitoGiro.ServerNonRaggiungibile:
                    momenti[squadra] = Momento.Server;
                    if (daMenu) Avviso(Lingua.T("a_livree"), Lingua.T("a_server"));
                    return Fatto.Detto;
                case EsitoGiro.DaAccedere:
                    // il codice valeva per il titolare di prima: per questa squadra serve il codice nuovo
                    squadra.Stato = StatoSquadra.DaCollegare;
                    cfg.Salva();
                    Avviso(squadra.Nome, Lingua.T("f_av_ricollega"));
                    return Fatto.Detto;
                case EsitoGiro.FuoriDalTeam:
                    // scollegata in via definitiva: niente più giri né richieste, fino al "Ricollega" dalla finestra
                    squadra.Stato = StatoSquadra.Staccata;
                    cfg.Salva();
                    attesaAvvisata.Remove(squadra);
                    if (r.Messaggi.Count > 0) Avviso(Titolo(Lingua.T("a_fuori_titolo"), squadra), Lingua.T("a_fuori") + "\n" + string.Join("\n", r.Messaggi));
                    return Fatto.Detto;
                default:
                    return Fatto.Detto;
            }
        }
        catch (Exception e)
        {
            Registro.Scrivi("errore (" + squadra.Nome + "): " + e);
            momenti[squadra] = Momento.Normale;
            ultimoErrore = true;
            // The folder permission is asked only for the first IO or access error of the run.
            // Later ones fall to the else branch and produce a balloon only when the run came from
            // the menu.
            if ((e is IOException or UnauthorizedAccessException) && !permessoChiesto)
            {
                permessoChiesto = true;
                // si chiede il permesso e, se dato, si ripete il giro
                if (ChiediPermessoCartelle()) return Fatto.Riprova;
            }
            else if (daMenu) Avviso(Lingua.T("a_livree"), Lingua.T("a_errore", e.Message));
            return Fatto.Detto;
        }
    }

    private enum Fatto { Niente, Detto, Riprova }

    /// <summary>L'accesso controllato alle cartelle di Windows può impedire di scrivere nelle cartelle dei giochi: si chiede al pilota e, se accetta, si aggiunge il programma alle app consentite da Defender</summary>
    private bool ChiediPermessoCartelle()
    {
        if (MessageBox.Show(Lingua.T("defender", "LiverySync PL"),
                "LiverySync PL", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
        {
            Stato(Lingua.T("s_defender"));
            return false;
        }
        try
        {
            // Single quotes are doubled because the path sits inside a PowerShell single-quoted
            // string.
            var exe = Program.ExeInstallato.Replace("'", "''");
            var psi = new System.Diagnostics.ProcessStartInfo("powershell.exe",
                "-NoProfile -WindowStyle Hidden -Command \"Add-MpPreference -ControlledFolderAccessAllowedApplications '" + exe + "'\"")
            { UseShellExecute = true, Verb = "runas", WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden };
            using var p = System.Diagnostics.Process.Start(psi)!;
            p.WaitForExit();
            Registro.Scrivi($"permesso Defender chiesto, esito {p.ExitCode}");
            // Only exit code 0 counts as the permission being granted and triggers the retry.
            return p.ExitCode == 0;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            Registro.Scrivi("permesso Defender: conferma di Windows rifiutata");
            Stato(Lingua.T("s_defender"));
            return false;
        }
    }

    private void MostraFinestra()
    {
        // A closed window is disposed, so a new one is built.
        if (finestra == null || finestra.IsDisposed) finestra = new FinestraPrincipale(cfg, new AzioniFinestra
        {
            Rimuovi = RimuoviSquadra,
            AggiornaOra = () => _ = AggiornaAppELivree(),
            Copie = ApriCopie,
            Giochi = () => Sincronizzatore.SimDelPc(cfg).Select(s => (s.NomeVisibile, s.Radice != null, s.Radice)).ToList(),
            MomentoDi = Di,
            Livree = s => livreeInCache.GetValueOrDefault(s, ""),
            Conflitti = RigaConflitti,
            Icona = s => s.Id != null && File.Exists(IconeSquadre.Percorso(s.Id)) ? IconeSquadre.Percorso(s.Id)! : null,
            TestoStato = () => voceStato.Text ?? "",
            Collegato = Collegato,
            AggiungiConCodice = AggiungiConCodice,
            AccessoTitolare = AccessoTitolare,
            Profilo = () => (cfg.Profilo.Numero, cfg.Profilo.Nome, cfg.Profilo.Nazione),
            Nazioni = () => Nazioni.Elenco().Select(n => (n.Codice, n.Nome)).ToList(),
            SalvaProfilo = SalvaProfilo,
            DaDiscord = () => cfg.Squadre.Where(x => x.NumeroDiscord != null || x.NazioneDiscord != null).Select(x => (x.Nome, x.NumeroDiscord, x.NazioneDiscord!)).ToList(),
        });
        RinfrescaFinestra();
        finestra.Porta();
    }

    /// <summary>Il profilo del pilota si salva nella configurazione e poi si porta nei giochi</summary>
    private void SalvaProfilo(int? numero, string? nome, string? nazione)
    {
        var p = ProfiloPilota.Da(numero, nome, nazione);
        cfg.Numero = p.Numero;
        cfg.NomePilota = p.Nome;
        cfg.Nazione = p.Nazione;
        cfg.Salva();
        // Only whether number and name are filled is logged, never their values.
        Registro.Scrivi($"profilo salvato (numero {(p.Numero == null ? "vuoto" : "pieno")}, nome {(p.Nome == null ? "vuoto" : "pieno")}, nazione {p.Nazione ?? "vuota"})");
        // le squadre si aggiornano nel solito giro; se non ce ne sono di collegate, il profilo va comunque nei giochi
        if (cfg.Attive.Any()) _ = Giro(true, false);
        else if (!inCorso) _ = Task.Run(() => Sincronizzatore.RiapplicaProfilo(cfg, Sincronizzatore.SimDelPc(cfg), Registro.Scrivi));
    }

    /// <summary>La cartella delle copie si apre al volo, anche prima del primo backup: CreateDirectory tace se c'è già</summary>
    private static void ApriCopie()
    {
        Directory.CreateDirectory(Cartelle.Backup);
        System.Diagnostics.Process.Start("explorer.exe", Cartelle.Backup);
    }

    /// <summary>Controlla se c'è una versione nuova del programma e, se c'è, la installa e chiude questa</summary>
    private async Task<bool> ControllaApp()
    {
        // Setting inCorso makes runs requested during the check defer. Forced ones are replayed
        // after it, once the flag is released.
        inCorso = true;
        ultimoControlloApp = DateTime.Now;
        // il progresso va a una pillola appena si capisce che si sta davvero scaricando
        PillolaAggiornamento? pillola = null;
        var senzaPillola = false;
        // The first progress report decides whether the pill can be shown. If it cannot, or
        // building it throws, senzaPillola stays true and no pill is tried again in this check.
        var avanzamento = new Progress<(long letti, long totale)>(a =>
        {
            if (senzaPillola) return;
            try
            {
                if (pillola == null)
                {
                    if (!PillolaAggiornamento.SiPuoMostrare()) { senzaPillola = true; return; }
                    pillola = new PillolaAggiornamento();
                }
                pillola.Scarico(a.letti, a.totale);
            }
            catch (Exception ex)
            {
                // la pillola è solo un'aggiunta: se non si riesce a tirarla su si va avanti senza
                senzaPillola = true;
                Registro.Scrivi("pillola dell'aggiornamento non riuscita: " + ex.Message);
                try { pillola?.Dispose(); } catch (Exception) { }
                pillola = null;
            }
        });
        try
        {
            var prepara = await Task.Run(() => Aggiornamento.Prepara(cfg.Server, Registro.Scrivi, avanzamento));
            if (prepara != null)
            {
                Registro.Scrivi($"aggiornamento dell'app: installo la versione {prepara.Value.versione}");
                // The balloon stands in for the pill only when no pill was ever shown.
                if (pillola == null) Avviso("LiverySync PL", Lingua.T("aggiorno_app", prepara.Value.versione));
                await PillolaAggiornamento.Installa(prepara.Value.exe, prepara.Value.versione, mostraPillola: !senzaPillola,
                    scrivi: Registro.Scrivi);
                // After installing, this instance closes. Returning true tells callers not to
                // start an update run.
                Chiudi();
                return true;
            }
        }
        catch (Exception e)
        {
            Registro.Scrivi("aggiornamento dell'app non riuscito: " + e.Message);
        }
        finally
        {
            inCorso = false;
        }
        // nessun aggiornamento installato: si toglie la pillola e, se nel frattempo era stato chiesto un giro, lo si fa ora
        try { pillola?.Togli(); } catch (Exception) { }
        if (giroRichiesto)
        {
            giroRichiesto = false;
            await Giro(true, false);
        }
        return false;
    }

    private void Chiudi()
    {
        // The icon is hidden before disposal so no stale icon is left in the tray. ExitThread then
        // ends the message loop.
        sorveglianza?.Dispose();
        finestra?.Termina();
        icona.Visible = false;
        icona.Dispose();
        ExitThread();
    }
}

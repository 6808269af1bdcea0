/*
 * Runs sync rounds against the test server and the temporary ACC and AC folders, checking what
 * ends up on disk and in the round result. Covered: installs and updates for both games, keeping
 * the driver's values in the ACC car JSON while merging, and backing up driver-changed files
 * before they are replaced or removed. Also covered: withdrawn and deleted liveries, files held by
 * another team, a running game blocking the round, server refusals, per-event copies, re-applying
 * the profile, and leaving a team.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;
using SyncLivree.Core;

namespace SyncLivree.Tests;

/// <summary>Il giro di sincronizzazione, le copie per le gare, il profilo e la squadra tolta.</summary>
public sealed class GiroTest : Ambiente
{
    [Fact]
    public async Task Giro_InstallaAccEAc()
    {
        PubblicaSquadra();
        Server.Livree.Add(new("ac", "ks_bmw", "Bmw", 1, new() { ["content/cars/ks_bmw/skins/rossa/livery.png"] = B("bmw") }));
        // The driver's JSON holds number 77 and an old skin name; after the merge the number must
        // survive while the skin name and carGuid come from the team's version.
        FileSicuro.ScriviByte(JsonAuto, SimAcc.ScriviJsonAcc(new JsonObject { ["raceNumber"] = 77, ["customSkinName"] = "vecchia" }));
        // un file di AC uguale a uno già al suo posto in ACC: si scarica lo stesso
        FileSicuro.ScriviByte(Path.Combine(Acc, "Liveries", "rossa", "decals.png"), B("png1"));
        Server.Pubblica("ks_ferrari", "content/cars/ks_ferrari/skins/rossa/decals.png", "png1");

        var r = await Giro();

        Assert.Equal(EsitoGiro.Aggiornato, r.Esito);
        var b = File.ReadAllBytes(JsonAuto);
        // The merged file must keep the two leading bytes FF FE that ScriviJsonAcc writes.
        Assert.Equal(new byte[] { 0xFF, 0xFE }, b.Take(2));
        var o = SimAcc.LeggiJsonAcc(b);
        Assert.Equal((77, "rossa", 1234), ((int)o["raceNumber"]!, (string)o["customSkinName"]!, (int)o["carGuid"]!));
        Assert.Equal("png1", Testo(Acc, "Liveries/rossa/decals.png"));
        Assert.Equal(("ac1", "png1"), (Testo(Ac, FileAc), Testo(Ac, "content/cars/ks_ferrari/skins/rossa/decals.png")));
        // la vettura ks_bmw non è nel gioco: la livrea nuova non si mette
        Assert.False(Directory.Exists(Path.Combine(Ac, "content", "cars", "ks_bmw")));
        // il json del pilota, cambiato, è salvato prima dell'unione
        Assert.Equal(77, (int)SimAcc.LeggiJsonAcc(File.ReadAllBytes(Assert.Single(Salvati())))["raceNumber"]!);
    }

    [Fact]
    public async Task Giro_NuovaVersioneAggiorna()
    {
        PubblicaSquadra();
        await Giro();
        Server.Pubblica("rossa", "Liveries/rossa/decals.png", "png2");

        var r = await Giro();

        Assert.Equal(EsitoGiro.Aggiornato, r.Esito);
        Assert.Equal("png2", Testo(Acc, "Liveries/rossa/decals.png"));
        // After an update no leftover files may remain in Cartelle.InArrivo, and a third round
        // with nothing new reports NienteDiNuovo.
        Assert.Empty(Directory.GetFiles(Cartelle.InArrivo));
        Assert.Equal(EsitoGiro.NienteDiNuovo, (await Giro()).Esito);
    }

    [Theory, InlineData(true), InlineData(false)]
    public async Task Giro_LivreaRitirataOTolta(bool ritirata)
    {
        PubblicaSquadra();
        await Giro();
        // The driver changes the car JSON to number 9 before the livery goes away, in both the
        // withdrawn and the deleted case.
        FileSicuro.ScriviByte(JsonAuto, SimAcc.ScriviJsonAcc(new JsonObject { ["raceNumber"] = 9 }));
        if (ritirata) Server.Ritira("rossa"); else Server.Livree.RemoveAll(l => l.Auto == "rossa");

        var r = await Giro();

        Assert.Equal(EsitoGiro.Aggiornato, r.Esito);
        Assert.Contains(r.Aggiornate, v => v.Ritirata && v.Nome == "Rossa");
        Assert.False(File.Exists(JsonAuto));
        Assert.False(Directory.Exists(Path.Combine(Acc, "Liveries", "rossa")));
        // The changed JSON is saved exactly once, under a path ending in acc/Cars/rossa.json and
        // with number 9 intact, while the AC file of another car stays.
        var salvato = Assert.Single(Salvati());
        Assert.EndsWith(Path.Combine("acc", "Cars", "rossa.json"), salvato);
        Assert.Equal(9, (int)LeggiAcc(salvato)["raceNumber"]!);
        Assert.Equal("ac1", Testo(Ac, FileAc));
    }

    [Fact]
    public async Task Giro_FileDiUnAltraSquadraRestano()
    {
        PubblicaSquadra();
        // The first round runs as team Blu, so the installed files belong to Blu, and then Rossa
        // publishes to the same paths.
        Server.Squadra = new("blu", "Blu");
        await Giro();
        var rossa = new SquadraCollegata { Nome = "Rossa", Token = "tok2" };
        Cfg.Squadre.Add(rossa);
        Server.Squadra = new("rossa", "Rossa");
        Server.Pubblica("rossa", "Liveries/rossa/decals.png", "png2");

        var r = await Giro(rossa);

        // Files held by another team are not overwritten: the round reports NienteDiNuovo with one
        // conflict per game, and the ACC file keeps png1.
        Assert.Equal(EsitoGiro.NienteDiNuovo, r.Esito);
        Assert.Contains(Lingua.T("l_conflitto", "ACC", "Rossa", "Blu"), r.Conflitti);
        Assert.Contains(Lingua.T("l_conflitto", "AC", "Ferrari", "Blu"), r.Conflitti);
        Assert.Equal("png1", Testo(Acc, "Liveries/rossa/decals.png"));
    }

    [Fact]
    public async Task Giro_GiocoApertoAspetta()
    {
        // un processo che si chiama come l'eseguibile di AC (acs)
        var exe = Path.Combine(Tmp, "acs");
        // Copies /bin/sleep under the name acs and runs it for 60 seconds so a process with that
        // name is live during the round; this needs chmod and a Unix-like system.
        File.Copy("/bin/sleep", exe);
        Process.Start("chmod", $"+x {exe}").WaitForExit();
        PubblicaSquadra();
        Sims = [new SimAc(Ac)];
        using (var gioco = Process.Start(new ProcessStartInfo(exe, "60") { UseShellExecute = false })!)
        {
            try
            {
                var r = await Giro();
                // With AC running every change is held back: TuttoBloccato, the Ferrari livery
                // listed as waiting, and FileAc not yet written.
                Assert.Equal(EsitoGiro.TuttoBloccato, r.Esito);
                Assert.Contains(Lingua.T("l_pronta", "AC", "Ferrari"), r.InAttesa);
                Assert.False(File.Exists(Path.Combine(Ac, FileAc)));
            }
            finally { gioco.Kill(); gioco.WaitForExit(); }
        }
        // Once the process has been killed, the next round installs the held-back file.
        Assert.Equal(EsitoGiro.Aggiornato, (await Giro()).Esito);
        Assert.Equal("ac1", Testo(Ac, FileAc));
    }

    [Theory]
    [InlineData(401, "token_non_valido", EsitoGiro.DaAccedere)]
    [InlineData(500, "guasto", EsitoGiro.ServerNonRaggiungibile)]
    public async Task Giro_StatoRifiutato(int stato, string codice, EsitoGiro esito)
    {
        Server.Rotte["GET /api/v1/pilota/stato"] = (_, _) => ServerProva.Errore(stato, codice);
        Assert.Equal(esito, (await Giro()).Esito);
    }

    [Fact]
    public async Task Giro_FuoriDalTeamTogliLeLivree()
    {
        PubblicaSquadra();
        await Giro();
        // 403 non_piu_nel_team ends the round as FuoriDalTeam, removes the installed files of both
        // games and leaves StatoLocale with no cars.
        Server.Rotte["GET /api/v1/pilota/stato"] = (_, _) => ServerProva.Errore(403, "non_piu_nel_team");

        Assert.Equal(EsitoGiro.FuoriDalTeam, (await Giro()).Esito);
        Assert.False(File.Exists(JsonAuto));
        Assert.False(File.Exists(Path.Combine(Ac, FileAc)));
        Assert.Empty(StatoLocale.Carica().Auto);
    }

    [Fact]
    public async Task Giro_CopieDelleGare()
    {
        PubblicaSquadra();
        // The event gives car rossa number 42, so the round writes rossa_42.json with that number
        // and a different carGuid, while the main JSON keeps its number 5.
        Server.Eventi = [new("g1", "Monza", "acc", "rossa", "Rossa", 42, "", "", "2099-01-01")];
        await Giro();
        var copia = Path.Combine(Acc, "Cars", "rossa_42.json");
        var o = LeggiAcc(copia);
        Assert.Equal(42, (int)o["raceNumber"]!);
        Assert.NotEqual(1234L, (long)o["carGuid"]!);
        Assert.Equal(5, (int)LeggiAcc(JsonAuto)["raceNumber"]!);

        // When the event disappears the copy is deleted and dropped from StatoLocale.Copie.
        Server.Eventi = [];
        await Giro();

        Assert.False(File.Exists(copia));
        Assert.Empty(StatoLocale.Carica().Copie);
    }

    [Fact]
    public async Task Profilo_RiscrittoNelleLivreeAcc()
    {
        // The Discord profile gives 33 and FR, which the install writes as raceNumber 33 and
        // nationality 3.
        Server.Discord = new(33, "FR");
        PubblicaSquadra();
        await Giro();
        Assert.Equal((33, 3), ((int)LeggiAcc(JsonAuto)["raceNumber"]!, (int)LeggiAcc(JsonAuto)["nationality"]!));
        (Cfg.Numero, Cfg.NomePilota, Cfg.Nazione) = (12, " Mario Rossi ", "it");

        // RiapplicaProfilo rewrites the installed ACC JSON from the local profile, trimming the
        // name and accepting the lower-case nation, and returns one message without saving a
        // backup; a second call with nothing changed returns none.
        var msg = Sincronizzatore.RiapplicaProfilo(Cfg, Sims);

        var o = LeggiAcc(JsonAuto);
        Assert.Equal((12, "Mario Rossi", 1), ((int)o["raceNumber"]!, (string)o["displayName"]!, (int)o["nationality"]!));
        Assert.Single(msg);
        Assert.Empty(Salvati());
        Assert.Empty(Sincronizzatore.RiapplicaProfilo(Cfg, Sims));
    }

    [Theory, InlineData(true), InlineData(false)]
    public async Task SimAc_FileCambiatoDalPilotaSalvatoENonTolto(bool cambiato)
    {
        PubblicaSquadra();
        await Giro();
        var f = Path.Combine(Ac, FileAc);
        if (cambiato) File.WriteAllText(f, "mio");
        Server.Pubblica("ks_ferrari", FileAc, "ac2");
        await Giro();
        Assert.Equal("ac2", File.ReadAllText(f));
        // The new version always replaces the file, but only a driver-modified file is backed up
        // first.
        Assert.Equal(cambiato ? ["mio"] : [], Salvati().Select(File.ReadAllText));

        if (cambiato) File.WriteAllText(f, "mio");
        Server.Ritira("ks_ferrari");
        await Giro();

        // On withdrawal a file the driver modified stays, while an untouched one is removed.
        Assert.Equal(cambiato, File.Exists(f));
    }

    [Fact]
    public async Task Rimuovi_TogliLivreeAvvisaIlServerEDimentica()
    {
        PubblicaSquadra();
        await Giro();
        // Saving first makes the later Configurazione.Carica show that Rimuovi also updates the
        // stored configuration.
        Cfg.Salva();

        await Sincronizzatore.Rimuovi(Cfg, Squadra, Sims);

        Assert.False(File.Exists(JsonAuto));
        Assert.False(File.Exists(Path.Combine(Ac, FileAc)));
        // Recorded calls read method and path, then the authorization, then the body, separated by
        // bars.
        Assert.Contains("POST /api/v1/pilota/esci|Bearer tok|", Server.Chiamate);
        Assert.Empty(Cfg.Squadre);
        Assert.Empty(Configurazione.Carica().Squadre);
    }
}

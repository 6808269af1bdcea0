using System.Reflection;
using System.Windows.Forms;
using SyncLivree.Core;

namespace SyncLivree.Tests;

/// <summary>I lavori del programma nella barra che girano senza nessuno davanti (sotto xvfb-run).</summary>
public sealed class ProgrammaTest : Ambiente
{
    [Fact]
    public void Sorveglianza_VetturaNuovaAvvisa()
    {
        using var giro = new SemaphoreSlim(0);
        using var cambiato = new ManualResetEventSlim();
        var s = new Sorveglianza(() => { giro.Release(); return Sims; });
        s.Cambiato += cambiato.Set;
        Assert.True(giro.Wait(2000));
        Thread.Sleep(300);
        // la prima istantanea (ks_ferrari c'è già) non dice niente
        Assert.False(cambiato.IsSet);

        Directory.CreateDirectory(Path.Combine(Ac, "content", "cars", "ks_bmw"));
        Assert.True(cambiato.Wait(12000));

        s.Dispose();
        cambiato.Reset();
        Directory.CreateDirectory(Path.Combine(Ac, "content", "cars", "ks_audi"));
        Assert.False(cambiato.Wait(6000));
    }

    [Fact]
    public Task Icona_PrimoGiroInstallaEDiceAggiornato() => SulFiloUi(async () =>
    {
        Cfg.RadiciForzate = new() { ["acc"] = Acc, ["ac"] = Ac };
        Cfg.Salva();
        PubblicaSquadra();
        var icona = new Icona(false);
        try
        {
            var stato = (ToolStripMenuItem)typeof(Icona).GetField("voceStato", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(icona)!;
            string[] fine = [Lingua.T("s_aggiornato_ora", $"{DateTime.Now:HH:mm}"), Lingua.T("s_aggiornato_ora", $"{DateTime.Now.AddMinutes(1):HH:mm}")];
            for (var i = 0; i < 400 && !fine.Contains(stato.Text); i++) await Task.Delay(50);

            Assert.Equal("ac1", Testo(Ac, FileAc));
            Assert.Equal("png1", Testo(Acc, "Liveries/rossa/decals.png"));
            Assert.Contains(stato.Text, fine);
        }
        finally
        {
            // come "Chiudi" dal menu: ferma la sorveglianza e toglie l'icona
            typeof(Icona).GetMethod("Chiudi", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(icona, null);
            icona.Dispose();
        }
    });

    [Fact]
    public void Program_SecondoAvvioSvegliaIlPrimo()
    {
        using var evento = new EventWaitHandle(false, EventResetMode.AutoReset, Icona.NomeEvento);
        var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!;
        // il programma è già aperto: il secondo avvio dà il segnale ed esce senza un'icona sua (il segnale
        // può prenderlo il filo di un'Icona di un altro test, che aspetta lo stesso evento)
        Assert.True(Task.Run(() => main.Invoke(null, [new[] { "/prova" }])).Wait(5000));
    }

    [Fact]
    public void Registro_OltreDueMilioniRuota()
    {
        Directory.CreateDirectory(Cartelle.Base);
        File.WriteAllText(Cartelle.Log, new string('x', 2_000_001));

        Registro.Scrivi("riga nuova");

        Assert.Equal(2_000_001, new FileInfo(Cartelle.Log + ".1").Length);
        Assert.EndsWith(" riga nuova" + Environment.NewLine, File.ReadAllText(Cartelle.Log));
        Assert.True(new FileInfo(Cartelle.Log).Length < 100);
    }

    [Fact]
    public Task PillolaAggiornamento_LanciaLInstallatoreESegnaIlCodice() => SulFiloUi(async () =>
    {
        // la cartella dei test, non quella della copia ombra di xunit
        var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "SyncLivree.Tests"), Path.Combine("stubs", "Installatore")), "Installatore.exe");
        var righe = new List<string>();

        await PillolaAggiornamento.Installa(exe, "9.9.9", mostraPillola: true, scrivi: righe.Add);

        Assert.Contains("codice 0", Assert.Single(righe));
        Assert.Equal(100, Aggiornamento.LeggiAvanzamento(Aggiornamento.FileAvanzamento));
    });

    [Fact]
    public Task Pillola_FineMostraLeVetture() => SulFiloUi(async () =>
    {
        using var p = new Pillola();
        Assert.True(p.Fine([new("ac", "AC", "Ferrari"), new("acc", "ACC", "Rossa", Ritirata: true)]));
        await Task.Yield();
        Assert.True(p.Visible);
        p.Nascondi(); // ferma il suo timer prima di liberarla
    });
}

using System.Reflection;
using System.Windows.Forms;
using SyncLivree.Core;

namespace SyncLivree.Tests;

/// <summary>I lavori del programma nella barra che girano senza nessuno davanti (sotto xvfb-run).</summary>
public sealed class ProgrammaTest : Ambiente
{
    /// <summary>Fa girare i messaggi di Windows Forms su questo thread finché <paramref name="fatto"/> o il tempo finisce.</summary>
    static void Pompa(Func<bool> fatto, int secondi = 20)
    {
        var fine = DateTime.Now.AddSeconds(secondi);
        while (!fatto() && DateTime.Now < fine) { Application.DoEvents(); Thread.Sleep(20); }
    }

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
    public void Icona_PrimoGiroInstallaEDiceAggiornato()
    {
        Cfg.RadiciForzate = new() { ["acc"] = Acc, ["ac"] = Ac };
        Cfg.Salva();
        PubblicaSquadra();
        var prima = SynchronizationContext.Current;
        var icona = new Icona(false);
        try
        {
            var stato = (ToolStripMenuItem)typeof(Icona).GetField("voceStato", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(icona)!;
            string[] fine = [Lingua.T("s_aggiornato_ora", $"{DateTime.Now:HH:mm}"), Lingua.T("s_aggiornato_ora", $"{DateTime.Now.AddMinutes(1):HH:mm}")];
            Pompa(() => fine.Contains(stato.Text));

            Assert.Equal("ac1", Testo(Ac, FileAc));
            Assert.Equal("png1", Testo(Acc, "Liveries/rossa/decals.png"));
            Assert.Contains(stato.Text, fine);
        }
        finally
        {
            // come "Chiudi" dal menu: ferma la sorveglianza e toglie l'icona
            typeof(Icona).GetMethod("Chiudi", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(icona, null);
            icona.Dispose();
            SynchronizationContext.SetSynchronizationContext(prima);
        }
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
    public async Task PillolaAggiornamento_LanciaLInstallatoreESegnaIlCodice()
    {
        // la cartella dei test, non quella della copia ombra di xunit
        var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "SyncLivree.Tests"), Path.Combine("stubs", "Installatore")), "Installatore.exe");
        var righe = new List<string>();
        Task t;
        var prima = SynchronizationContext.Current;
        // come in Icona: le continuazioni tornano sul thread della pillola
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        try
        {
            t = PillolaAggiornamento.Installa(exe, "9.9.9", mostraPillola: true, scrivi: righe.Add);
            Pompa(() => t.IsCompleted, 30);
        }
        finally { SynchronizationContext.SetSynchronizationContext(prima); }
        Assert.True(t.IsCompleted);
        await t;

        Assert.Contains("codice 0", Assert.Single(righe));
        Assert.Equal(100, Aggiornamento.LeggiAvanzamento(Aggiornamento.FileAvanzamento));
    }

    [Fact]
    public void Pillola_FineMostraLeVetture()
    {
        using var p = new Pillola();
        Assert.True(p.Fine([new("ac", "AC", "Ferrari"), new("acc", "ACC", "Rossa", Ritirata: true)]));
        Application.DoEvents();
        Assert.True(p.Visible);
        p.Nascondi(); // ferma il suo timer prima di liberarla
    }
}

/*
 * Checks the rules the sync relies on: which driver profile values are kept, the profile
 * signature, and nation lookup. It also covers how the configuration combines local and Discord
 * profile values, migration of the old single-team format, the language table, and refusal of
 * paths leaving a game folder.
 */
using System.Text.Json;
using SyncLivree.Core;

namespace SyncLivree.Tests;

/// <summary>Le regole su cui poggiano i lavori: profilo, nazioni, configurazione, lingue, percorsi.</summary>
public sealed class RegoleTest : Ambiente
{
    /// <summary>
    /// In these cases 1 and 998 are kept while 0 and 999 are dropped; names are trimmed and blank
    /// ones become null, and nations are trimmed, upper-cased and dropped when unknown.
    /// </summary>
    [Theory]
    [InlineData(0, " Mario ", "it", null, "Mario", "IT")]
    [InlineData(1, "  ", "XX", 1, null, null)]
    [InlineData(998, null, null, 998, null, null)]
    [InlineData(999, "M", " fr ", null, "M", "FR")]
    public void ProfiloPilota_TieneSoloIValoriBuoni(int numero, string? nome, string? nazione, int? attNumero, string? attNome, string? attNazione)
        => Assert.Equal(new ProfiloPilota(attNumero, attNome, attNazione), ProfiloPilota.Da(numero, nome, nazione));

    [Fact]
    public void ProfiloPilota_Firma()
    {
        Assert.Equal("", new ProfiloPilota(null, null, null).Firma);
        // Changing any one field, or clearing the number, must change Firma, while an empty
        // profile signs as the empty string.
        ProfiloPilota[] p = [new(7, "A", "IT"), new(8, "A", "IT"), new(7, "B", "IT"), new(7, "A", "FR"), new(null, "A", "IT")];
        Assert.Equal(p.Length, p.Select(x => x.Firma).Distinct().Count());
    }

    /// <summary>
    /// Lookup accepts codes padded and in any case, including GB-SCT, and listed names in upper
    /// case; unknown or blank text gives null.
    /// </summary>
    [Theory]
    [InlineData("it", "IT")]
    [InlineData(" gb-sct ", "GB-SCT")]
    [InlineData("nome:GB-SCT", "GB-SCT")]
    [InlineData("nome:FR", "FR")]
    [InlineData("XX", null)]
    [InlineData(" ", null)]
    public void Nazioni_TrovaPerCodiceONome(string testo, string? iso)
    {
        // per nome: quello dell'elenco, in maiuscolo
        if (testo.StartsWith("nome:")) testo = Nazioni.Elenco().First(n => n.Iso == testo[5..]).Nome.ToUpperInvariant();
        Assert.Equal(iso, Nazioni.Trova(testo)?.Iso);
    }

    /// <summary>
    /// Local number and nation win, the team's Discord values fill in when the local ones are null,
    /// and invalid Discord values such as 999 and XX are dropped.
    /// </summary>
    [Theory]
    [InlineData(null, null, 7, "FR", 7, "FR")]
    [InlineData(12, "IT", 7, "FR", 12, "IT")]
    [InlineData(null, null, 999, "XX", null, null)]
    public void Configurazione_ProfiloDi(int? numero, string? nazione, int? numSquadra, string? nazSquadra, int? attNumero, string? attNazione)
    {
        var cfg = new Configurazione { Numero = numero, NomePilota = "Mario", Nazione = nazione };
        var p = cfg.ProfiloDi(new SquadraCollegata { NumeroDiscord = numSquadra, NazioneDiscord = nazSquadra });
        Assert.Equal(new ProfiloPilota(attNumero, "Mario", attNazione), p);
    }

    [Fact]
    public void Configurazione_MigraIlVecchioFormatoColTokenCifrato()
    {
        // The old format holds a single TokenCifrato at the root with Squadra and Pilota; loading
        // must turn it into one team that inherits liveries and reads back the token, and saving
        // must drop the root property.
        var vecchia = new SquadraCollegata { Token = "segreto" };
        Assert.DoesNotContain("segreto", vecchia.TokenCifrato);
        FileSicuro.ScriviTesto(Cartelle.FileConfig, JsonSerializer.Serialize(new { vecchia.TokenCifrato, Squadra = "Rossa", Pilota = "Mario" }));

        var cfg = Configurazione.Carica();
        cfg.Salva();

        var s = Assert.Single(Configurazione.Carica().Squadre);
        Assert.Equal(("Rossa", "Mario", true, "segreto"), (s.Nome, s.Pilota, s.EreditaLivree, s.Token));
        Assert.False(JsonDocument.Parse(File.ReadAllText(Cartelle.FileConfig)).RootElement.TryGetProperty("TokenCifrato", out _));
    }

    /// <summary>
    /// Lingua.Problemi must report nothing for the built-in texts.
    /// </summary>
    [Fact]
    public void Lingua_NessunProblema() => Assert.Empty(Lingua.Problemi());

    [Theory]
    [InlineData("acc", "../x")]
    [InlineData("acc", "../acc2/x")]
    [InlineData("ac", "../x")]
    [InlineData("ac", "../ac2/x")]
    public void Percorso_FuoriDallaRadiceRifiutato(string sim, string percorso)
    {
        // Paths climbing out of the game root, including into a sibling folder such as acc2 or
        // ac2, must make Rimuovi throw InvalidDataException.
        ISim s = sim == "acc" ? new SimAcc(Acc) : new SimAc(Ac);
        Assert.Throws<InvalidDataException>(() => s.Rimuovi(new AutoInstallata { File = { [percorso] = "" } }, (_, _) => { }));
    }
}

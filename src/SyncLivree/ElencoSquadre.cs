/*
 * Draws linked squads as rounded cards, two per row, each with a disc icon or initial, name, info
 * and status lines and one or two buttons, and turns clicks on those buttons into RimuoviClic or
 * RicollegaClic events. Imposta swaps the card list and its icon bitmaps together. Painting and
 * mouse handling share the same rectangles from RettScheda and RettTasto, the scroll offset and
 * the hovered and pressed button state, all scaled by a DPI factor read once.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using SyncLivree.Core;

namespace SyncLivree;

// Le squadre collegate, a schede su due colonne, con il loro stato: righe disegnate, scorrimento
// con la rotella e una barretta sul margine destro.
internal sealed class ElencoSquadre : Control
{
    private readonly Font fNome = Marchio.Carattere(11.5f, FontStyle.Bold, true);
    private readonly Font fRiga = Marchio.Carattere(9f);
    private readonly Font fPiccolo = Marchio.Carattere(8.5f);
    private readonly Font fTasto = Marchio.Carattere(9f, FontStyle.Bold);
    private readonly Font fIniziale = Marchio.Carattere(15f, FontStyle.Bold, true);
    /// <summary>
    /// Keyed by icon path, with the file's last UTC write time and the decoded bitmap, which is
    /// null when decoding failed. The bitmaps belong to this control and are disposed when pruned,
    /// replaced or in Dispose.
    /// </summary>
    private readonly Dictionary<string, (DateTime Vista, Image? Immagine)> icone = [];
    /// <summary>
    /// Card and button sizes are in 96-DPI units and are multiplied by K wherever they are used.
    /// </summary>
    private const float ALTEZZA = 92f;
    private const float SPAZIO = 10f;
    private const float SPAZIO_COLONNE = 16f;
    private const float LARGO_TASTO = 100f;
    private const float ALTO_TASTO = 28f;
    private const TextFormatFlags CENTRO = TextFormatFlags.NoPadding | TextFormatFlags.HorizontalCenter
                                         | TextFormatFlags.VerticalCenter;
    private const TextFormatFlags RIGA = TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix
                                       | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
    private const TextFormatFlags TASTO = TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis
                                        | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;

    /// <summary>
    /// Vertical scroll in pixels, kept between 0 and MaxScorri().
    /// </summary>
    private float scorri;
    private List<Scheda> schede = [];
    /// <summary>
    /// Parallel to schede by index: Disegna reads immagini[i] for schede[i]. The entries are the
    /// bitmaps held in icone, not separate copies.
    /// </summary>
    private List<Image?> immagini = [];
    /// <summary>
    /// Row index and button, where 0 is remove and 1 is reconnect; row -1 means no button.
    /// </summary>
    private (int Riga, int Tasto) sopra = (-1, 0);
    private (int Riga, int Tasto) premuto = (-1, 0);
    public event Action<Scheda>? RimuoviClic;
    public event Action<Scheda>? RicollegaClic;

    public ElencoSquadre()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw
               | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
        BackColor = Color.Transparent;
        AccessibleName = Lingua.T("f_titolo");
    }

    public IReadOnlyList<Scheda> Schede => schede;

    public void Imposta(List<Scheda> nuove)
    {
        schede = nuove;
        // Le icone si leggono da disco a ogni aggiornamento dell'elenco, non a ogni Paint: `icone` le tiene
        // insieme al momento dell'ultima scrittura, così un'icona sostituita allo stesso percorso si rilegge.
        immagini = [.. nuove.Select(s => Icona(s.Icona))];
        // Si butta il bitmap delle icone che nessuna scheda usa più, invece di tenerlo fino alla chiusura.
        foreach (var k in icone.Keys.Where(k => nuove.All(s => s.Icona != k)).ToList())
        {
            icone[k].Immagine?.Dispose();
            icone.Remove(k);
        }
        // The old indices would point into the previous list, so hover and press are cleared.
        sopra = premuto = (-1, 0);
        // A shorter list would otherwise leave the view scrolled past its end.
        scorri = Math.Clamp(scorri, 0, MaxScorri());
        Invalidate();
    }

    // L'icona di una scheda si rilegge dal file soltanto se è cambiato dall'ultima volta: se manca o non
    // si apre, la scheda mostra l'iniziale del nome.
    private Image? Icona(string? file)
    {
        if (string.IsNullOrWhiteSpace(file))
            return null;
        try
        {
            if (!File.Exists(file))
                return null;
            var scritto = File.GetLastWriteTimeUtc(file);
            if (icone.TryGetValue(file, out var voce) && voce.Vista == scritto)
                return voce.Immagine;
            // Disposes the stale bitmap before it is replaced; for a path not yet cached, the
            // default tuple has a null image and nothing is disposed.
            icone.GetValueOrDefault(file).Immagine?.Dispose();
            Image? immagine = null;
            try
            {
                // The bytes are decoded from memory and copied into a new Bitmap, so the stream
                // and the decoded image can be disposed at once and the file is not kept open.
                using var flusso = new MemoryStream(File.ReadAllBytes(file));
                using var letta = Image.FromStream(flusso);
                immagine = new Bitmap(letta);
            }
            catch (Exception e) when (e is ArgumentException or OutOfMemoryException)
            {
            }
            // A failed decode is cached as null with its write time, so the same broken file is
            // not decoded again until it changes.
            icone[file] = (scritto, immagine);
            return immagine;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // I/O errors are not cached, so the next Imposta tries the file again.
            return null;
        }
    }

    // Misure e tasti scalano sul DPI, e le posizioni dei tasti si calcolano nello stesso modo per il
    // disegno e per il mouse: il clic cade dove il tasto si vede, a 100% come a 200%.
    // Il DPI dalla Graphics del controllo (Mono non ha DeviceDpi), letto una volta sola.
    private float? k;
    private float K
    {
        get
        {
            // For example, DpiX 144 gives K = 1.5.
            if (k is null) { using var g = CreateGraphics(); k = g.DpiX / 96f; }
            return k.Value;
        }
    }
    /// <summary>
    /// Row pitch: at K = 1, 92 + 10 = 102 pixels.
    /// </summary>
    private float Passo => (ALTEZZA + SPAZIO) * K;
    /// <summary>
    /// Rounds up: 5 cards take 3 rows.
    /// </summary>
    private int Righe => (schede.Count + 1) / 2;
    /// <summary>
    /// The last row has no gap below it: 3 rows at K = 1 give 3 × 102 − 10 = 296.
    /// </summary>
    private float Totale => Righe * Passo - SPAZIO * K;

    private float MaxScorri() => Math.Max(0, Totale - Height);
    private bool ConBarra => MaxScorri() > 0;

    private RectangleF RettScheda(int i)
    {
        // Leaves 12K on the right for the scrollbar when one is shown, then splits the rest around
        // the column gap: Width 600 with no bar at K = 1 gives (600 − 16) / 2 = 292.
        var larghezza = (Width - (ConBarra ? 12f * K : 0) - SPAZIO_COLONNE * K) / 2f;
        // Even indices go in the left column and odd ones in the right: card 3 sits at x = 292 +
        // 16 = 308, y = 102 − scorri.
        var x = i % 2 * (larghezza + SPAZIO_COLONNE * K);
        var y = i / 2 * Passo - scorri;
        return new(x, y, larghezza, ALTEZZA * K);
    }

    // Una squadra da ricollegare ha due tasti: quello per ricollegare in alto e quello di rimozione sotto.
    private RectangleF RettTasto(int i, int tasto)
    {
        var r = RettScheda(i);
        var conRicollega = schede[i].DaRicollegare;
        var l = LARGO_TASTO * K;
        var a = ALTO_TASTO * K;
        // A single button sits 12K below the card's top. With two, reconnect sits at 8K and remove
        // below it at 8K + 28K + 6K = 42 at K = 1. Both end 14K from the card's right edge.
        var y = !conRicollega ? r.Y + 12 * K
                : tasto == 1   ? r.Y + 8 * K
                : r.Y + 8 * K + a + 6 * K;
        return new(r.Right - 14 * K - l, y, l, a);
    }

    private (int Riga, int Tasto) TastoSotto(Point p)
    {
        // Button 1 is tested only on cards that show it; the first match wins.
        for (var i = 0; i < schede.Count; i++)
            for (var t = 0; t <= (schede[i].DaRicollegare ? 1 : 0); t++)
                if (RettTasto(i, t).Contains(p))
                    return (i, t);
        return (-1, 0);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        var sotto = TastoSotto(e.Location);
        if (sotto != sopra)
        {
            sopra = sotto;
            // The cursor becomes a hand only over a button.
            Cursor = sotto.Riga >= 0 ? Cursors.Hand : Cursors.Default;
            Invalidate();
        }
        base.OnMouseMove(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        sopra = premuto = (-1, 0);
        Cursor = Cursors.Default;
        Invalidate();
        base.OnMouseLeave(e);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            premuto = TastoSotto(e.Location);
            Invalidate();
        }
        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        var sotto = TastoSotto(e.Location);
        var prima = premuto;
        premuto = (-1, 0);
        Invalidate();
        // A click fires only when the left button is released on the same button it was pressed
        // on; the bounds check keeps the index valid for schede.
        if (e.Button == MouseButtons.Left && sotto.Riga >= 0 && sotto == prima && sotto.Riga < schede.Count)
        {
            if (sotto.Tasto == 1) RicollegaClic?.Invoke(schede[sotto.Riga]);
            else RimuoviClic?.Invoke(schede[sotto.Riga]);
        }
        base.OnMouseUp(e);
    }

    protected override void OnResize(EventArgs e)
    {
        // Più alto, l'elenco non resta scorso oltre la sua nuova fine.
        if (scorri > 0) scorri = Math.Clamp(scorri, 0, MaxScorri());
        base.OnResize(e);
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        if (!ConBarra) return;
        // One notch (Delta 120) scrolls half a row: at K = 1, a notch down adds 51 pixels.
        scorri = Math.Clamp(scorri - e.Delta / 120f * Passo / 2, 0, MaxScorri());
        // Lo scorrimento sposta i tasti sotto il cursore senza che arrivi un `MouseMove`:
        // si rilegge il tasto sotto.
        sopra = TastoSotto(PointToClient(MousePosition));
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.HighQuality;
        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        for (var i = 0; i < schede.Count; i++)
        {
            var r = RettScheda(i);
            // Cards wholly above or below the control are not drawn.
            if (r.Bottom < 0 || r.Top > Height) continue;
            Disegna(g, schede[i], i, r);
        }
        if (ConBarra)
        {
            // Thumb length follows the visible share of the content, with a minimum of 24K: Height
            // 200 over Totale 296 gives about 135 pixels, and its top moves across the remaining
            // 65 in proportion to scorri.
            var barra = Math.Max(24 * K, Height * Height / Totale);
            var y = (Height - barra) * (scorri / MaxScorri());
            using var p = Marchio.Arrotondato(new(Width - 5 * K, y, 4 * K, barra), 2 * K);
            using var pennello = new SolidBrush(Color.FromArgb(70, 255, 255, 255));
            g.FillPath(pennello, p);
        }
    }

    private void Disegna(Graphics g, Scheda s, int i, RectangleF r)
    {
        var q = K;
        // Shrinks the card by one pixel on each side so its border line is not cut off at the
        // card's edges.
        r.Inflate(-1, -1);
        using (var sagoma = Marchio.Arrotondato(r, 14 * q))
        {
            using (var fondo = new SolidBrush(Color.FromArgb(28, 21, 19)))
                g.FillPath(fondo, sagoma);
            using var bordo = new Pen(s.DaRicollegare ? Color.FromArgb(120, Marchio.Arancio)
                                    : s.Fuori ? Color.FromArgb(100, Marchio.Rosso)
                                    : Marchio.Bordo, 1.2f);
            g.DrawPath(bordo, sagoma);
        }

        // Immagine della squadra ritagliata su un disco o, se manca, l'iniziale del nome in arancio.
        var lato = 52 * q;
        var casella = new RectangleF(r.X + 14 * q, r.Y + 12 * q, lato, lato);
        var immagine = immagini[i];
        if (immagine is not null)
        {
            // The saved state is restored after drawing so the disc clip does not carry over to
            // the text and buttons.
            var stato = g.Save();
            using (var disco = new GraphicsPath())
            {
                disco.AddEllipse(casella);
                g.SetClip(disco);
                g.DrawImage(immagine, casella);
            }
            g.Restore(stato);
        }
        else
        {
            using var sfondo = new SolidBrush(Marchio.Scuro);
            g.FillEllipse(sfondo, casella);
            // Takes the first letter or digit; with none, FirstOrDefault yields '\0' and a
            // question mark is shown.
            var iniziale = s.Nome.FirstOrDefault(char.IsLetterOrDigit);
            var lettera = iniziale == '\0' ? "?" : char.ToUpperInvariant(iniziale).ToString();
            TextRenderer.DrawText(g, lettera, fIniziale, Rectangle.Round(casella), Marchio.Arancio, CENTRO);
        }
        using (var cerchio = new Pen(Marchio.Bordo, 1.2f))
            g.DrawEllipse(cerchio, casella);

        var tastoRimuovi = RettTasto(i, 0);
        var x = r.X + 78 * q;
        // The name and info lines stop 12K before the remove button, whose X is the same whether
        // or not the card has two buttons.
        var larghezza = (int)(tastoRimuovi.X - 12 * q - x);
        TextRenderer.DrawText(g, s.Nome, fNome, new Rectangle((int)x, (int)(r.Y + 8 * q), larghezza, (int)(24 * q)),
                              Marchio.Testo, RIGA);
        // Pilot and livery are joined with a middle dot, and an empty one is left out along with
        // its separator.
        var info = string.Join(" · ", new[] { s.Pilota, s.Livree }.Where(x => x.Length > 0));
        TextRenderer.DrawText(g, info, fRiga, new Rectangle((int)x, (int)(r.Y + 33 * q), larghezza, (int)(18 * q)),
                              Marchio.TestoTenue, RIGA);

        using (var punto = new SolidBrush(s.ColoreStato))
            g.FillEllipse(punto, x, r.Y + 53 * q + (18 * q - 8 * q) / 2, 8 * q, 8 * q);
        TextRenderer.DrawText(g, s.Stato, fRiga, new Rectangle((int)(x + SPAZIO_COLONNE * q), (int)(r.Y + 53 * q), (int)(larghezza - SPAZIO_COLONNE * q), (int)(18 * q)),
                              s.ColoreStato == Marchio.Verde || s.ColoreStato == Marchio.TestoTenue ? Color.FromArgb(214, 209, 206) : s.ColoreStato,
                              RIGA);
        if (s.Conflitti.Length > 0)
            TextRenderer.DrawText(g, s.Conflitti, fPiccolo, new Rectangle((int)x, (int)(r.Y + 72 * q), (int)(r.Right - 14 * q - x), (int)(16 * q)),
                                  Marchio.Arancio, RIGA);

        if (s.DaRicollegare)
            Tasto(g, RettTasto(i, 1), Lingua.T("f_ricollega"), arancio: true, i, 1);
        Tasto(g, RettTasto(i, 0), Lingua.T("f_rimuovi"), arancio: false, i, 0);
    }

    private void Tasto(Graphics g, RectangleF r, string testo, bool arancio, int i, int t)
    {
        var puntato = sopra == (i, t);
        // The pressed look needs the pointer still over the button, so dragging off it while
        // holding shows the button released.
        var schiacciato = puntato && premuto == (i, t);
        // A corner radius of half the height makes the button pill-shaped.
        using var p = Marchio.Arrotondato(r, r.Height / 2);
        Color colore;
        if (arancio)
        {
            var inizio = schiacciato ? ControlPaint.Dark(Marchio.Arancio, .1f)
                    : puntato ? ControlPaint.Light(Marchio.Arancio, .12f) : Marchio.Arancio;
            using var pennello = new LinearGradientBrush(r, inizio,
                schiacciato ? ControlPaint.Dark(Marchio.ArancioScuro, .1f) : puntato ? Color.FromArgb(224, 80, 24) : Marchio.ArancioScuro,
                LinearGradientMode.Horizontal);
            g.FillPath(pennello, p);
            colore = Color.White;
        }
        else
        {
            using var sfondo = new SolidBrush(Color.FromArgb(puntato ? 18 : 8, 255, 255, 255));
            g.FillPath(sfondo, p);
            // On hover, the remove button's outline and text turn red.
            using var linea = new Pen(Color.FromArgb(puntato ? 60 : 30, 255, puntato ? 107 : 255, puntato ? 107 : 255), 1.2f);
            g.DrawPath(linea, p);
            colore = puntato ? Color.FromArgb(255, 107, 107) : Color.FromArgb(214, 209, 206);
        }
        TextRenderer.DrawText(g, testo, fTasto, Rectangle.Round(r), colore, TASTO);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            fNome.Dispose(); fRiga.Dispose(); fPiccolo.Dispose();
            fTasto.Dispose(); fIniziale.Dispose();
            // The cached bitmaps are also the entries of immagini, so disposing them here covers
            // both.
            foreach (var voce in icone.Values)
                voce.Immagine?.Dispose();
        }
        base.Dispose(disposing);
    }
}

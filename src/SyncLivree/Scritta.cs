namespace SyncLivree;

// Un'etichetta che, con `Trascina`, si lascia attraversare dai clic: al `WM_NCHITTEST` risponde
// `HTTRANSPARENT` e il clic arriva a ciò che sta sotto.
internal sealed class Scritta : Label
{
    /// <summary>
    /// When false, the label takes hit tests like any ordinary Label.
    /// </summary>
    public bool Trascina = true;

    protected override void WndProc(ref Message m)
    {
        if (m.Msg == 0x84 /* WM_NCHITTEST */ && Trascina)
        {
            m.Result = (IntPtr)(-1); // HTTRANSPARENT: il clic passa a ciò che sta sotto
            return;
        }
        base.WndProc(ref m);
    }
}

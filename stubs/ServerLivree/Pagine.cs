// Stand-in delle pagine di Discord: l'accesso (si scrive l'id dell'utente Discord) e l'aggiunta del bot
// (si sceglie un server dove si è titolari o amministratori). Funzionano anche con curl -d.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using static ServerLivree.Dati;

namespace ServerLivree;

static partial class Program
{
    static void Html(HttpListenerContext c, int stato, string corpo) =>
        Invia(c, stato, Encoding.UTF8.GetBytes($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Discord (finto)</title></head><body>{corpo}</body></html>"),
            "text/html; charset=utf-8");

    static string H(string s) => WebUtility.HtmlEncode(s);

    // Campi di un modulo o di una query: a=1&b=due
    static Dictionary<string, string> Modulo(string s) =>
        s.TrimStart('?').Split(['&'], StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split(['='], 2))
            .GroupBy(x => Uri.UnescapeDataString(x[0].Replace('+', ' ')))
            .ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.Last().ElementAtOrDefault(1)?.Replace('+', ' ') ?? ""));

    static void Pagina(HttpListenerContext c, string p, string corpo)
    {
        var post = c.Request.HttpMethod == "POST";
        var f = Modulo(post ? corpo : c.Request.Url.Query);
        var d = Leggi("discord.json");
        if (p == "/discord/canale")
        {
            var sq = Trova(Leggi("squadre.json"), "squadre", "id", f.GetValueOrDefault("squadra") ?? "");
            Html(c, sq is null ? 404 : 200, sq is null ? "<p>Canale sconosciuto.</p>"
                : $"<p>#{H(S(sq, "canale"))} sul server {H(S(Trova(d, "server", "id", S(sq, "server")), "nome"))}: codice {H(S(sq, "codice"))}</p>");
            return;
        }
        var bot = p == "/discord/bot";
        if (!bot && p != "/discord/accedi") throw new Errore(404, "non_trovato", p);
        var id = f.GetValueOrDefault("id") ?? "";
        if (!sessioni.TryGetValue(id, out var s) || Scaduta(s)) { Html(c, 410, "<p>Accesso sconosciuto o scaduto.</p>"); return; }
        if (bot && s.Utente is null) { Html(c, 409, "<p>Prima si accede con Discord.</p>"); return; }
        var server = Amministrati(d, s.Utente).ToList();
        var modulo = $"<form method=\"post\" action=\"{p}\"><input type=\"hidden\" name=\"id\" value=\"{H(id)}\">"
            + (bot ? $"<p>{H(NomeUtente(d, s.Utente))}: aggiungi il bot a un server</p>"
                     + string.Concat(server.Select(x => $"<p><label><input type=\"radio\" name=\"server\" value=\"{H(S(x, "id"))}\"> {H(S(x, "nome"))}</label></p>"))
                   : "<p>Utente Discord (id): <input name=\"utente\"></p>")
            + "<button name=\"azione\" value=\"autorizza\">Autorizza</button> <button name=\"azione\" value=\"annulla\">Annulla</button></form>";
        if (!post) { Html(c, 200, modulo); return; }
        if (f.GetValueOrDefault("azione") != "autorizza")
        {
            s.Annullata = true;
            Html(c, 200, "<p>Annullato. Torna all'app.</p>");
            return;
        }
        if (bot)
        {
            var srv = server.FirstOrDefault(x => S(x, "id") == f.GetValueOrDefault("server"));
            if (srv is null) { Html(c, 400, "<p>Scegli uno dei tuoi server.</p>" + modulo); return; }
            srv["bot"] = true;
            Scrivi("discord.json", d);
            s.Server = S(srv, "id");
            Html(c, 200, $"<p>Bot aggiunto a {H(S(srv, "nome"))}. Torna all'app.</p>");
            return;
        }
        var utente = f.GetValueOrDefault("utente") ?? "";
        // Any known user is accepted by id or by name, ignoring case, with no password, unlike
        // Discord, whose authorization page acts for the account already signed in there.
        var u = Elenco(d, "utenti").FirstOrDefault(x => string.Equals(S(x, "id"), utente, StringComparison.OrdinalIgnoreCase)
                                                     || string.Equals(S(x, "nome"), utente, StringComparison.OrdinalIgnoreCase));
        if (u is null) { Html(c, 400, "<p>Utente Discord sconosciuto.</p>" + modulo); return; }
        s.Utente = S(u, "id");
        Html(c, 200, $"<p>Accesso fatto come {H(S(u, "nome"))}. Torna all'app.</p>");
    }
}

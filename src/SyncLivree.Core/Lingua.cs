/*
 * Holds every interface text in six languages and returns the one for the current language.
 * `Codice` is set once from the system UI language when the class is first used, falling back to
 * `"en"`, and any caller can change it afterwards; the whole process shares that one static value.
 * `T` finds a key in `Voci`, takes the text at the language's position in `Lingue` and, when
 * arguments are given, fills its placeholders with `string.Format`. Both lookups depend on each
 * entry in `Voci` listing its texts in exactly the order of `Lingue`. `Problemi` checks that: it
 * reports entries with the wrong number of texts, and entries whose placeholders differ from the
 * Italian text. `Chiavi` exposes the keys, so all entries can be listed or walked.
 */
namespace SyncLivree.Core;

/// <summary>
/// Lingue dell'interfaccia: ogni voce ha un testo per lingua, nell'ordine di 'Lingue'.
/// </summary>
public static class Lingua
{
    // L'ordine conta: e' quello dei testi in ogni voce.
    private static readonly string[] Lingue = ["it", "en", "es", "fr", "de", "pt"];
    /// <summary>
    /// Position of the current language in `Lingue`, clamped so it is never negative. For example,
    /// `"en"` gives 1 and `"pt"` gives 5. `Codice` has a public setter with no check, so it can
    /// hold a code not in the list, such as `"nl"`. Then `Array.IndexOf` returns -1 and `Math.Max`
    /// turns it into 0, the first entry, `"it"`. `T` does not use this property: for the same
    /// unknown code it picks index 1, English. Code that reads `Indice` therefore sees a different
    /// fallback than the text `T` returns.
    /// </summary>
    internal static int Indice => Math.Max(0, Array.IndexOf(Lingue, Codice));
    /// <summary>Lingua di default: quella del sistema, se l'app ce l'ha, altrimenti inglese. Così un
    /// francese non si trova tutto in italiano.</summary>
    public static string Codice { get; set; } = Scegli(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

    /// <summary>
    /// Keeps the system language only if the app has texts for it; any other code becomes `"en"`.
    /// For example, a French system gives `"fr"` and a Dutch one gives `"nl"`, which is not in the
    /// list, so `"en"`. `Array.IndexOf` compares strings exactly and case-sensitively, so `"FR"`
    /// would also become `"en"`. This method runs from the initializer of `Codice`, during static
    /// initialization. Static field initializers run in the order they are written, so `Lingue`
    /// must stay declared above `Codice`. If it were moved below, `Lingue` would still be null
    /// here, `Array.IndexOf` would throw, and the first use of the class would fail with a type
    /// initialization error.
    /// </summary>
    private static string Scegli(string l) => Array.IndexOf(Lingue, l) >= 0 ? l : "en";

    /// <summary>Testo nella lingua scelta: nome della chiave, o la stessa chiave se manca.</summary>
    public static string T(string chiave, params object[] valori)
    {
        // An unknown key is returned exactly as passed, with no formatting, even when `valori` has
        // arguments. For example, `T("missing", 3)` returns `"missing"`. A typo in a key therefore
        // shows up on screen as the raw key instead of throwing. The lookup uses the dictionary's
        // default comparer, so keys match ordinally and case-sensitively: `"Salva"` does not find
        // `"salva"`.
        if (!Voci.TryGetValue(chiave, out var pari)) return chiave;
        // The index is recomputed from `Codice` on every call, so a change to `Codice` takes
        // effect on the very next text with no cache to clear. The raw `IndexOf` result is kept
        // here, -1 included, because the next line needs to tell an unknown code apart from a
        // known one and give it its own fallback.
        var i = Array.IndexOf(Lingue, Codice);
        // Worked example: with `Codice` set to `"de"`, `i` is 4, so `T("salva")` returns
        // `"Speichern"`. With `"nl"`, `i` is -1 and the text is `"Save"`. The array is indexed
        // directly, so every entry must have exactly one text per language, six in all. An entry
        // with fewer texts would make a valid language index run past the array's end. `Problemi`
        // reports such entries.
        var testo = pari[i < 0 ? 1 : i];   // lingua sconosciuta: l'inglese
        // With no arguments the text is returned as stored, so any `{0}` in it stays literal. For
        // example, `T("p_pct")` gives `"{0}%"`. With arguments, numbers and dates are formatted by
        // `CurrentCulture`, not by the language chosen in `Codice`. Examples: `T("p_vetture", 3)`
        // under `"fr"` gives `"3 voitures"`, and `T("server_occhiello", "X")` under `"es"` gives
        // `"SERVIDOR X"`. `string.Format` throws `FormatException` when a text uses an index
        // beyond the arguments supplied. For example, `"l_aggiornata"` uses `{2}`, so it needs
        // three arguments. A literal brace in a text would also make the format call throw
        // whenever arguments are passed.
        return valori.Length == 0 ? testo
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, testo, valori);
    }

    /// <summary>Tutte le chiavi delle voci.</summary>
    public static IEnumerable<string> Chiavi => Voci.Keys;

    // Quello che può guastarsi in silenzio: una voce senza tutte le lingue, o con '{0}'
    // in una e '{1}' nell'altra.
    public static IEnumerable<string> Problemi()
    {
        // This is a lazy iterator: nothing is checked until the caller enumerates the result, and
        // checking stops as soon as enumeration stops. Each pair is a key and its text array. Each
        // message names the key, so an entry can be found in the table below. The order of the
        // reports follows the dictionary's enumeration order; the code sets no order of its own.
        foreach (var (k, v) in Voci)
        {
            // A wrong count is reported once, and the placeholder check for that entry is skipped.
            // Without `continue`, an entry with more than six texts would reach `Lingue[i]` with
            // `i` at 6 or above and throw while the message was being built. Example: an entry
            // with five texts gives `"key: 5 lingue"`.
            if (v.Length != Lingue.Length) { yield return $"{k}: {v.Length} lingue"; continue; }
            // Builds a fingerprint of the Italian text, `v[0]`, which every other language is
            // compared against. The regex matches only single-digit placeholders written bare,
            // `{0}` to `{9}`. A form such as `{0:N1}` or `{10}` is not seen at all. The matches
            // are sorted before joining, so the order in which placeholders appear in a sentence
            // does not matter; repeats do count. For example, `"benvenuto"` gives `"{0},{1}"`, and
            // a text using `{0}` twice gives `"{0},{0}"`, which would not equal `"{0}"`.
            var segnaposto = string.Join(",", System.Text.RegularExpressions.Regex
                .Matches(v[0], @"\{\d\}").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).Order());
            // Each of the other five languages is fingerprinted the same way and compared with the
            // Italian one. Every mismatch yields its own message, naming the language by its code
            // at the same position in `Lingue`. For example, a French `"l_aggiornata"` missing
            // `{2}` gives `"l_aggiornata: segnaposto diversi in fr"`. A placeholder missing from
            // the Italian text and from all the others is not reported, because every fingerprint
            // then agrees.
            for (var i = 1; i < v.Length; i++)
                if (string.Join(",", System.Text.RegularExpressions.Regex
                        .Matches(v[i], @"\{\d\}").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).Order()) != segnaposto)
                    yield return $"{k}: segnaposto diversi in {Lingue[i]}";
        }
    }

    /// <summary>
    /// Maps each key to its texts, one per language, in the order of `Lingue`: Italian, English,
    /// Spanish, French, German, Portuguese. Adding a language means adding its code to `Lingue` and
    /// one more text, in the same position, to every entry here; `Problemi` then reports any entry
    /// left short. The initializer uses the indexer, not `Add`, so a key written twice silently
    /// keeps only its last value. `Problemi` cannot see this, since the dictionary holds one value
    /// per key. Text that takes arguments must keep literal braces out, because it goes through
    /// `string.Format`. The section headings below only group entries and have no effect on lookup.
    /// </summary>
    private static readonly Dictionary<string, string[]> Voci = new()
    {
        // ---- barra in alto, pannello del pilota -------------------------------------
        ["slogan"] = ["Le livree del team, sempre in pista", "Your team's liveries, always on track", "Las decoraciones del equipo, siempre en pista", "Les livrées de l'équipe, toujours en piste", "Die Lackierungen des Teams, immer auf der Strecke", "As pinturas da equipa, sempre em pista"],
        ["collegamento"] = ["Livree della squadra, sempre aggiornate", "Team liveries, always up to date", "Decoraciones del equipo, siempre actualizadas", "Livrées de l'équipe, toujours à jour", "Team-Lackierungen, immer aktuell", "Pinturas da equipa, sempre atualizadas"],
        ["indietro"] = ["← Indietro", "← Back", "← Atrás", "← Retour", "← Zurück", "← Voltar"],
        // ---- messaggi del collegamento: spiegano la causa, non solo "qualcosa non va" ---
        ["err_scaduto"] = ["Accesso scaduto: rifallo con Discord.", "Sign-in expired: sign in with Discord again.", "El acceso ha caducado: vuelve a entrar con Discord.", "Connexion expirée : reconnecte-toi avec Discord.", "Anmeldung abgelaufen: melde dich erneut mit Discord an.", "O acesso expirou: entra de novo com o Discord."],
        ["err_discord"] = ["Discord non risponde. Riprova tra poco.", "Discord isn't responding. Try again shortly.", "Discord no responde. Inténtalo de nuevo en un momento.", "Discord ne répond pas. Réessaie dans un instant.", "Discord antwortet nicht. Versuche es gleich noch einmal.", "O Discord não responde. Tenta de novo daqui a pouco."],
        ["err_server"] = ["Il server non risponde: {0}", "The server isn't responding: {0}", "El servidor no responde: {0}", "Le serveur ne répond pas : {0}", "Der Server antwortet nicht: {0}", "O servidor não responde: {0}"],
        ["err_codice"] = ["Codice squadra non valido. Controlla di averlo scritto giusto.", "Invalid team code. Check that you typed it correctly.", "Código de equipo no válido. Comprueba que lo has escrito bien.", "Code d'équipe invalide. Vérifie que tu l'as bien saisi.", "Ungültiger Teamcode. Prüfe, ob du ihn richtig eingegeben hast.", "Código de equipa inválido. Verifica se o escreveste bem."],
        ["err_non_membro"] = ["Il tuo account Discord non è nel server della squadra o non ha il ruolo dei piloti.", "Your Discord account isn't in the team's server or doesn't have the drivers role.", "Tu cuenta de Discord no está en el servidor del equipo o no tiene el rol de pilotos.", "Ton compte Discord n'est pas sur le serveur de l'équipe ou n'a pas le rôle des pilotes.", "Dein Discord-Konto ist nicht auf dem Server des Teams oder hat nicht die Fahrer-Rolle.", "A tua conta Discord não está no servidor da equipa ou não tem o cargo de pilotos."],
        ["err_bot_mancante"] = ["Prima aggiungi il bot al server.", "Add the bot to the server first.", "Primero añade el bot al servidor.", "Ajoute d'abord le bot au serveur.", "Füge zuerst den Bot zum Server hinzu.", "Primeiro adiciona o bot ao servidor."],
        ["err_bot_fuori"] = ["Il bot non risulta nel server: aggiungilo di nuovo.", "The bot isn't in the server: add it again.", "El bot no está en el servidor: añádelo de nuevo.", "Le bot n'est pas sur le serveur : ajoute-le à nouveau.", "Der Bot ist nicht auf dem Server: füge ihn erneut hinzu.", "O bot não está no servidor: adiciona-o de novo."],
        ["err_canale"] = ["Discord non lascia creare il canale: al bot serve il permesso «Gestire i canali».", "Discord won't let the bot create the channel: it needs the \"Manage Channels\" permission.", "Discord no deja crear el canal: el bot necesita el permiso «Gestionar canales».", "Discord ne permet pas de créer le salon : le bot a besoin de l'autorisation « Gérer les salons ».", "Discord lässt den Kanal nicht erstellen: der Bot braucht die Berechtigung „Kanäle verwalten“.", "O Discord não deixa criar o canal: o bot precisa da permissão «Gerir canais»."],
        ["err_card"] = ["Canale pronto, ma il messaggio col codice non è partito. Riprova.", "Channel ready, but the message with the code wasn't sent. Try again.", "Canal listo, pero el mensaje con el código no se envió. Inténtalo de nuevo.", "Salon prêt, mais le message avec le code n'est pas parti. Réessaie.", "Kanal bereit, aber die Nachricht mit dem Code wurde nicht gesendet. Versuche es erneut.", "Canal pronto, mas a mensagem com o código não foi enviada. Tenta de novo."],
        ["err_generico"] = ["Qualcosa non è andato ({0}). Riprova.", "Something went wrong ({0}). Try again.", "Algo ha fallado ({0}). Inténtalo de nuevo.", "Un problème est survenu ({0}). Réessaie.", "Etwas ist schiefgelaufen ({0}). Versuche es erneut.", "Algo correu mal ({0}). Tenta de novo."],
        ["benvenuto"] = ["Benvenuto {0} in {1}.\nL'app resta accanto all'orologio e aggiorna da sola.", "Welcome {0} to {1}.\nThe app stays next to the clock and updates on its own.", "Bienvenido {0} a {1}.\nLa app se queda junto al reloj y se actualiza sola.", "Bienvenue {0} dans {1}.\nL'appli reste à côté de l'horloge et se met à jour toute seule.", "Willkommen {0} bei {1}.\nDie App bleibt neben der Uhr und aktualisiert sich selbst.", "Bem-vindo {0} a {1}.\nA app fica junto ao relógio e atualiza-se sozinha."],
        ["collegato"] = ["Collegato ✓", "Connected ✓", "Conectado ✓", "Connecté ✓", "Verbunden ✓", "Ligado ✓"],

        // ---- schermate del collegamento: tradotte, così l'accesso non inciampa ------
        ["acc_occhiello"] = ["ACCESSO", "SIGN IN", "ACCESO", "CONNEXION", "ANMELDUNG", "ACESSO"],
        ["acc_titolo"] = ["Entra con Discord", "Sign in with Discord", "Entra con Discord", "Connecte-toi avec Discord", "Mit Discord anmelden", "Entra com o Discord"],
        ["acc_testo"] = ["Le livree della squadra arrivano a chi è nel suo server Discord.", "Team liveries reach everyone in the team's Discord server.", "Las decoraciones del equipo llegan a quien está en su servidor de Discord.", "Les livrées de l'équipe arrivent à ceux qui sont sur son serveur Discord.", "Die Lackierungen des Teams bekommt, wer auf seinem Discord-Server ist.", "As pinturas da equipa chegam a quem está no servidor Discord dela."],
        ["accedi_discord"] = ["Accedi con Discord", "Sign in with Discord", "Entrar con Discord", "Se connecter avec Discord", "Mit Discord anmelden", "Entrar com o Discord"],
        ["attesa_discord"] = ["In attesa di Discord...", "Waiting for Discord...", "Esperando a Discord...", "En attente de Discord...", "Warte auf Discord...", "À espera do Discord..."],
        ["completa_browser"] = ["Completa l'accesso con Discord nel browser che si è aperto.", "Finish signing in with Discord in the browser that just opened.", "Completa el acceso con Discord en el navegador que se ha abierto.", "Termine la connexion avec Discord dans le navigateur qui vient de s'ouvrir.", "Schließe die Anmeldung mit Discord im geöffneten Browser ab.", "Conclui o acesso com o Discord no navegador que se abriu."],
        ["annullato"] = ["Accesso annullato su Discord. Riprova.", "Sign-in cancelled on Discord. Try again.", "Acceso cancelado en Discord. Inténtalo de nuevo.", "Connexion annulée sur Discord. Réessaie.", "Anmeldung bei Discord abgebrochen. Versuche es erneut.", "Acesso cancelado no Discord. Tenta de novo."],
        ["tempo_scaduto"] = ["Tempo scaduto. Riprova.", "Time's up. Try again.", "Se acabó el tiempo. Inténtalo de nuevo.", "Délai dépassé. Réessaie.", "Zeit abgelaufen. Versuche es erneut.", "O tempo acabou. Tenta de novo."],
        ["ciao"] = ["CIAO {0}", "HI {0}", "HOLA {0}", "SALUT {0}", "HALLO {0}", "OLÁ {0}"],
        ["scelta_titolo"] = ["Come usi LiverySync?", "How will you use LiverySync?", "¿Cómo usas LiverySync?", "Comment utilises-tu LiverySync ?", "Wie nutzt du LiverySync?", "Como usas o LiverySync?"],
        ["scelta_testo"] = ["Il pilota entra con il codice, il proprietario collega il server Discord.", "Drivers join with the code, the owner connects the Discord server.", "El piloto entra con el código, el propietario conecta el servidor de Discord.", "Le pilote entre avec le code, le propriétaire connecte le serveur Discord.", "Fahrer treten mit dem Code bei, der Besitzer verbindet den Discord-Server.", "O piloto entra com o código, o dono liga o servidor Discord."],
        ["sono_pilota"] = ["Sono un pilota: ho il codice", "I'm a driver: I have the code", "Soy piloto: tengo el código", "Je suis pilote : j'ai le code", "Ich bin Fahrer: Ich habe den Code", "Sou piloto: tenho o código"],
        ["sono_proprietario"] = ["Sono il proprietario del team", "I'm the team owner", "Soy el propietario del equipo", "Je suis le propriétaire de l'équipe", "Ich bin der Team-Eigentümer", "Sou o dono da equipa"],
        ["pilota_occhiello"] = ["PILOTA", "DRIVER", "PILOTO", "PILOTE", "FAHRER", "PILOTO"],
        ["codice_titolo"] = ["Codice della squadra", "Team code", "Código del equipo", "Code de l'équipe", "Teamcode", "Código da equipa"],
        ["codice_testo"] = ["Lo trovi nel canale #liverysync-pl sul Discord della squadra.", "You'll find it in #liverysync-pl on the team's Discord.", "Lo encontrarás en el canal #liverysync-pl del Discord del equipo.", "Tu le trouveras dans le salon #liverysync-pl du Discord de l'équipe.", "Du findest ihn im Kanal #liverysync-pl auf dem Discord des Teams.", "Encontras-o no canal #liverysync-pl do Discord da equipa."],
        ["codice_etichetta"] = ["CODICE SQUADRA", "TEAM CODE", "CÓDIGO DEL EQUIPO", "CODE D'ÉQUIPE", "TEAMCODE", "CÓDIGO DA EQUIPA"],
        ["codice_esempio"] = ["ES. RED5-XXXXXX", "E.G. RED5-XXXXXX", "EJ. RED5-XXXXXX", "EX. RED5-XXXXXX", "Z. B. RED5-XXXXXX", "EX. RED5-XXXXXX"],
        ["entra"] = ["Entra nella squadra", "Join the team", "Unirme al equipo", "Rejoindre l'équipe", "Team beitreten", "Entrar na equipa"],
        ["scrivi_codice"] = ["Scrivi il codice della squadra.", "Enter the team code.", "Escribe el código del equipo.", "Saisis le code de l'équipe.", "Gib den Teamcode ein.", "Escreve o código da equipa."],
        ["prop_occhiello"] = ["PROPRIETARIO DEL TEAM", "TEAM OWNER", "PROPIETARIO DEL EQUIPO", "PROPRIÉTAIRE DE L'ÉQUIPE", "TEAM-EIGENTÜMER", "DONO DA EQUIPA"],
        ["prop_titolo"] = ["Collega il server", "Connect your server", "Conecta el servidor", "Connecte ton serveur", "Server verbinden", "Liga o servidor"],
        ["prop_testo"] = ["Il bot crea sul tuo server un canale per i piloti con l'app e il codice.", "The bot creates a drivers' channel on your server with the app and the code.", "El bot crea en tu servidor un canal para los pilotos con la app y el código.", "Le bot crée sur ton serveur un salon pour les pilotes avec l'appli et le code.", "Der Bot erstellt auf deinem Server einen Fahrerkanal mit App und Code.", "O bot cria no teu servidor um canal para os pilotos com a app e o código."],
        ["aggiungi_bot"] = ["Aggiungi il bot al server", "Add the bot to the server", "Añadir el bot al servidor", "Ajouter le bot au serveur", "Bot zum Server hinzufügen", "Adicionar o bot ao servidor"],
        ["scegli_server_browser"] = ["Nel browser scegli il server della squadra e premi Autorizza.", "In the browser, pick the team's server and press Authorize.", "En el navegador elige el servidor del equipo y pulsa Autorizar.", "Dans le navigateur, choisis le serveur de l'équipe et clique sur Autoriser.", "Wähle im Browser den Server des Teams und klicke auf Autorisieren.", "No navegador escolhe o servidor da equipa e carrega em Autorizar."],
        ["server_occhiello"] = ["SERVER {0}", "SERVER {0}", "SERVIDOR {0}", "SERVEUR {0}", "SERVER {0}", "SERVIDOR {0}"],
        ["ruolo_titolo"] = ["Ruolo dei piloti", "Drivers role", "Rol de los pilotos", "Rôle des pilotes", "Fahrer-Rolle", "Cargo dos pilotos"],
        ["ruolo_testo"] = ["Solo chi ha questo ruolo vedrà il canale e riceverà le livree.", "Only members with this role will see the channel and get the liveries.", "Solo quien tenga este rol verá el canal y recibirá las decoraciones.", "Seuls ceux qui ont ce rôle verront le salon et recevront les livrées.", "Nur wer diese Rolle hat, sieht den Kanal und erhält die Lackierungen.", "Só quem tiver este cargo vai ver o canal e receber as pinturas."],
        ["ruolo_esempio"] = ["Scrivi un ruolo o sceglilo dall'elenco", "Type a role or pick it from the list", "Escribe un rol o elígelo de la lista", "Écris un rôle ou choisis-le dans la liste", "Rolle eingeben oder aus der Liste wählen", "Escreve um cargo ou escolhe-o da lista"],
        ["ruolo_nuovo"] = ["«{0}» non c'è ancora: lo creerà il bot. Poi dallo ai piloti su Discord.", "\"{0}\" doesn't exist yet: the bot will create it. Then give it to your drivers on Discord.", "«{0}» todavía no existe: lo creará el bot. Después dáselo a los pilotos en Discord.", "« {0} » n'existe pas encore : le bot va le créer. Donne-le ensuite à tes pilotes sur Discord.", "„{0}“ gibt es noch nicht: Der Bot erstellt die Rolle. Gib sie danach deinen Fahrern auf Discord.", "«{0}» ainda não existe: o bot vai criá-lo. Depois dá-o aos pilotos no Discord."],
        ["err_ruolo_non_creato"] = ["Discord non lascia creare il ruolo: al bot serve il permesso «Gestire i ruoli». Aggiungilo di nuovo con «Indietro» o scegli un ruolo che c'è già.", "Discord won't let the bot create the role: it needs the \"Manage Roles\" permission. Add it again with \"Back\" or pick an existing role.", "Discord no deja crear el rol: el bot necesita el permiso «Gestionar roles». Añádelo de nuevo con «Atrás» o elige un rol que ya exista.", "Discord ne permet pas de créer le rôle : le bot a besoin de l'autorisation « Gérer les rôles ». Ajoute-le à nouveau avec « Retour » ou choisis un rôle existant.", "Discord lässt die Rolle nicht erstellen: Der Bot braucht die Berechtigung „Rollen verwalten“. Füge ihn über „Zurück“ erneut hinzu oder wähle eine bestehende Rolle.", "O Discord não deixa criar o cargo: o bot precisa da permissão «Gerir cargos». Adiciona-o de novo com «Voltar» ou escolhe um cargo que já exista."],
        ["riduci"] = ["Riduci a icona", "Minimize", "Minimizar", "Réduire", "Minimieren", "Minimizar"],
        ["chiudi"] = ["Chiudi", "Close", "Cerrar", "Fermer", "Schließen", "Fechar"],
        // ---- altre schermate del collegamento ---------------------------------------
        ["ruolo_testo_collegato"] = ["Questo server è già collegato a {0}: codice e livree restano quelli. Puoi cambiare il ruolo dei piloti.", "This server is already linked to {0}: code and liveries stay the same. You can change the drivers role.", "Este servidor ya está conectado a {0}: el código y las decoraciones no cambian. Puedes cambiar el rol de los pilotos.", "Ce serveur est déjà relié à {0} : le code et les livrées ne changent pas. Tu peux changer le rôle des pilotes.", "Dieser Server ist bereits mit {0} verbunden: Code und Lackierungen bleiben gleich. Du kannst die Fahrer-Rolle ändern.", "Este servidor já está ligado a {0}: o código e as pinturas mantêm-se. Podes mudar o cargo dos pilotos."],
        ["ruolo_etichetta"] = ["RUOLO DEI PILOTI UFFICIALI", "OFFICIAL DRIVERS ROLE", "ROL DE LOS PILOTOS OFICIALES", "RÔLE DES PILOTES OFFICIELS", "ROLLE DER OFFIZIELLEN FAHRER", "CARGO DOS PILOTOS OFICIAIS"],
        ["crea_canale"] = ["Crea il canale e pubblica il codice", "Create the channel and post the code", "Crear el canal y publicar el código", "Créer le salon et publier le code", "Kanal erstellen und Code posten", "Criar o canal e publicar o código"],
        ["ruoli_invisibili"] = ["Il bot non vede i ruoli del server: aggiungilo di nuovo con «Indietro».", "The bot can't see the server's roles: add it again with \"Back\".", "El bot no ve los roles del servidor: añádelo de nuevo con «Atrás».", "Le bot ne voit pas les rôles du serveur : ajoute-le à nouveau avec « Retour ».", "Der Bot sieht die Rollen des Servers nicht: füge ihn über „Zurück“ erneut hinzu.", "O bot não vê os cargos do servidor: adiciona-o de novo com «Voltar»."],
        ["scegli_ruolo"] = ["Scegli il ruolo dei piloti.", "Choose the drivers role.", "Elige el rol de los pilotos.", "Choisis le rôle des pilotes.", "Wähle die Fahrer-Rolle.", "Escolhe o cargo dos pilotos."],
        ["creo_canale"] = ["Creo il canale...", "Creating the channel...", "Creando el canal...", "Création du salon...", "Kanal wird erstellt...", "A criar o canal..."],
        ["pronta_occhiello"] = ["SQUADRA PRONTA", "TEAM READY", "EQUIPO LISTO", "ÉQUIPE PRÊTE", "TEAM BEREIT", "EQUIPA PRONTA"],
        ["pronta_testo"] = ["Il codice è nel canale, visibile solo a «{0}».", "The code is in the channel, visible only to \"{0}\".", "El código está en el canal, visible solo para «{0}».", "Le code est dans le salon, visible seulement par « {0} ».", "Der Code steht im Kanal, sichtbar nur für „{0}“.", "O código está no canal, visível só para «{0}»."],
        ["apri_canale"] = ["Apri il canale su Discord", "Open the channel on Discord", "Abrir el canal en Discord", "Ouvrir le salon sur Discord", "Kanal in Discord öffnen", "Abrir o canal no Discord"],
        ["collegato_pilota"] = ["Collegato ✓ (anche tu sei pilota)", "Connected ✓ (you're a driver too)", "Conectado ✓ (tú también eres piloto)", "Connecté ✓ (tu es aussi pilote)", "Verbunden ✓ (du bist auch Fahrer)", "Ligado ✓ (também és piloto)"],
        ["entra_anche_io"] = ["Entra anch'io con il codice", "Join with the code myself", "Entrar yo también con el código", "Rejoindre moi aussi avec le code", "Selbst mit dem Code beitreten", "Entrar também com o código"],
        ["senza_ruolo"] = ["Non hai il ruolo «{0}»: per ricevere anche tu le livree dattelo su Discord e poi entra con il codice.", "You don't have the \"{0}\" role: to get the liveries too, give it to yourself on Discord and then join with the code.", "No tienes el rol «{0}»: para recibir tú también las decoraciones, asígnatelo en Discord y luego entra con el código.", "Tu n'as pas le rôle « {0} » : pour recevoir aussi les livrées, attribue-le-toi sur Discord puis rejoins avec le code.", "Du hast die Rolle „{0}“ nicht: Um auch die Lackierungen zu bekommen, gib sie dir in Discord und tritt dann mit dem Code bei.", "Não tens o cargo «{0}»: para receberes também as pinturas, atribui-o a ti no Discord e depois entra com o código."],

        // ---- barra in alto, pannello del pilota -------------------------------------
        ["s_avvio"] = ["Avvio...", "Starting...", "Iniciando...", "Démarrage...", "Start...", "A iniciar..."],
        ["s_controllo"] = ["controllo...", "checking...", "comprobando...", "vérification...", "prüfe...", "a verificar..."],
        ["s_errore"] = ["errore, riprovo", "error, retrying", "error, reintentando", "erreur, nouvel essai", "Fehler, neuer Versuch", "erro, a tentar de novo"],
        ["m_aggiorna"] = ["Aggiorna ora", "Update now", "Actualizar ahora", "Mettre à jour", "Jetzt aktualisieren", "Atualizar agora"],
        ["m_numero"] = ["Il mio numero di gara...", "My race number...", "Mi número de carrera...", "Mon numéro de course...", "Meine Startnummer...", "O meu número de corrida..."],
        ["m_giochi"] = ["Giochi su questo PC", "Games on this PC", "Juegos en este PC", "Jeux sur ce PC", "Spiele auf diesem PC", "Jogos neste PC"],
        ["g_trovato"] = ["{0}: installato", "{0}: installed", "{0}: instalado", "{0} : installé", "{0}: installiert", "{0}: instalado"],
        ["g_assente"] = ["{0}: non installato", "{0}: not installed", "{0}: no instalado", "{0} : non installé", "{0}: nicht installiert", "{0}: não instalado"],
        ["m_copie"] = ["Apri copie di sicurezza", "Open backups", "Abrir copias de seguridad", "Ouvrir les sauvegardes", "Sicherungen öffnen", "Abrir cópias de segurança"],
        ["m_esci"] = ["Esci dal team", "Leave the team", "Salir del equipo", "Quitter l'équipe", "Team verlassen", "Sair da equipa"],
        ["m_chiudi"] = ["Chiudi (riparte con Windows)", "Close (restarts with Windows)", "Cerrar (se inicia con Windows)", "Fermer (redémarre avec Windows)", "Schließen (startet mit Windows)", "Fechar (volta a abrir com o Windows)"],
        ["non_collegato"] = ["Non collegato", "Not connected", "No conectado", "Non connecté", "Nicht verbunden", "Não ligado"],
        ["s_aggiornato"] = ["tutto aggiornato ({0})", "all up to date ({0})", "todo actualizado ({0})", "tout est à jour ({0})", "alles aktuell ({0})", "tudo atualizado ({0})"],
        ["s_aggiornato_ora"] = ["aggiornato ({0})", "updated ({0})", "actualizado ({0})", "mis à jour ({0})", "aktualisiert ({0})", "atualizado ({0})"],
        ["a_livree"] = ["Livree", "Liveries", "Decoraciones", "Livrées", "Lackierungen", "Pinturas"],
        ["a_tutte"] = ["Hai già tutte le livree della squadra.", "You already have all the team's liveries.", "Ya tienes todas las decoraciones del equipo.", "Tu as déjà toutes les livrées de l'équipe.", "Du hast bereits alle Lackierungen des Teams.", "Já tens todas as pinturas da equipa."],
        ["a_nuove"] = ["Livree nuove", "New liveries", "Decoraciones nuevas", "Nouvelles livrées", "Neue Lackierungen", "Pinturas novas"],
        ["s_pronta"] = ["livrea nuova pronta, chiudi il gioco", "new livery ready, close the game", "decoración nueva lista, cierra el juego", "nouvelle livrée prête, ferme le jeu", "neue Lackierung bereit, schließe das Spiel", "pintura nova pronta, fecha o jogo"],
        ["a_pronta_titolo"] = ["Livrea nuova pronta", "New livery ready", "Decoración nueva lista", "Nouvelle livrée prête", "Neue Lackierung bereit", "Pintura nova pronta"],
        ["a_pronta"] = ["Si installa da sola quando chiudi il gioco.", "It installs itself when you close the game.", "Se instala sola cuando cierras el juego.", "Elle s'installe toute seule quand tu fermes le jeu.", "Sie wird automatisch installiert, wenn du das Spiel schließt.", "Instala-se sozinha quando fechares o jogo."],
        ["s_server"] = ["server non raggiungibile, riprovo", "server unreachable, retrying", "servidor no disponible, reintentando", "serveur injoignable, nouvel essai", "Server nicht erreichbar, neuer Versuch", "servidor inacessível, a tentar de novo"],
        ["a_server"] = ["Il server non risponde, riprovo tra poco.", "The server isn't responding, retrying shortly.", "El servidor no responde, lo reintento en un momento.", "Le serveur ne répond pas, nouvel essai dans un instant.", "Der Server antwortet nicht, gleich neuer Versuch.", "O servidor não responde, tento de novo daqui a pouco."],
        ["s_da_collegare"] = ["da collegare", "not connected", "sin conectar", "à connecter", "nicht verbunden", "por ligar"],
        ["s_fuori"] = ["non sei più nella squadra", "you're no longer in the team", "ya no estás en el equipo", "tu ne fais plus partie de l'équipe", "du bist nicht mehr im Team", "já não estás na equipa"],
        ["a_fuori_titolo"] = ["Non sei più nella squadra", "You're no longer in the team", "Ya no estás en el equipo", "Tu ne fais plus partie de l'équipe", "Du bist nicht mehr im Team", "Já não estás na equipa"],
        ["a_fuori"] = ["Le livree della squadra sono state tolte (copie nelle copie di sicurezza).", "The team's liveries have been removed (copies kept in the backups).", "Se han quitado las decoraciones del equipo (copias en las copias de seguridad).", "Les livrées de l'équipe ont été retirées (copies dans les sauvegardes).", "Die Lackierungen des Teams wurden entfernt (Kopien in den Sicherungen).", "As pinturas da equipa foram removidas (cópias nas cópias de segurança)."],
        ["a_errore"] = ["Qualcosa non è andato: {0}", "Something went wrong: {0}", "Algo ha fallado: {0}", "Un problème est survenu : {0}", "Etwas ist schiefgelaufen: {0}", "Algo correu mal: {0}"],
        ["defender"] = ["Windows non lascia scrivere {0} nella cartella di ACC (Documenti).\n\nDi solito è la protezione «Accesso controllato alle cartelle» di Windows Defender.\nVuoi consentire {0}? Windows chiederà una conferma.", "Windows won't let {0} write to the ACC folder (Documents).\n\nThis is usually Windows Defender's \"Controlled folder access\" protection.\nDo you want to allow {0}? Windows will ask you to confirm.", "Windows no deja que {0} escriba en la carpeta de ACC (Documentos).\n\nSuele ser la protección «Acceso controlado a carpetas» de Windows Defender.\n¿Quieres permitir {0}? Windows pedirá una confirmación.", "Windows n'autorise pas {0} à écrire dans le dossier d'ACC (Documents).\n\nC'est en général la protection « Accès contrôlé aux dossiers » de Windows Defender.\nAutoriser {0} ? Windows demandera une confirmation.", "Windows lässt {0} nicht in den ACC-Ordner (Dokumente) schreiben.\n\nMeist ist das der „Überwachte Ordnerzugriff“ von Windows Defender.\nMöchtest du {0} zulassen? Windows fragt nach einer Bestätigung.", "O Windows não deixa {0} escrever na pasta do ACC (Documentos).\n\nNormalmente é a proteção «Acesso controlado a pastas» do Windows Defender.\nQueres permitir {0}? O Windows vai pedir uma confirmação."],
        ["s_defender"] = ["bloccato da Windows Defender", "blocked by Windows Defender", "bloqueado por Windows Defender", "bloqué par Windows Defender", "von Windows Defender blockiert", "bloqueado pelo Windows Defender"],
        ["a_collegato"] = ["Benvenuto in {0}! Le livree arrivano da sole.", "Welcome to {0}! The liveries arrive on their own.", "¡Bienvenido a {0}! Las decoraciones llegan solas.", "Bienvenue dans {0} ! Les livrées arrivent toutes seules.", "Willkommen bei {0}! Die Lackierungen kommen von selbst.", "Bem-vindo a {0}! As pinturas chegam sozinhas."],
        ["numero_titolo"] = ["Il mio numero di gara", "My race number", "Mi número de carrera", "Mon numéro de course", "Meine Startnummer", "O meu número de corrida"],
        ["numero_testo"] = ["Usato solo per le auto che non hai ancora in ACC.\nSulle altre resta il numero che hai già.", "Used only for cars you don't have in ACC yet.\nThe others keep the number they already have.", "Solo se usa para los coches que aún no tienes en ACC.\nEn los demás se queda el número que ya tienes.", "Utilisé seulement pour les voitures que tu n'as pas encore dans ACC.\nLes autres gardent leur numéro.", "Nur für Autos, die du noch nicht in ACC hast.\nDie anderen behalten ihre Nummer.", "Usado só nos carros que ainda não tens no ACC.\nNos outros fica o número que já tens."],
        ["salva"] = ["Salva", "Save", "Guardar", "Enregistrer", "Speichern", "Guardar"],
        ["esci_domanda"] = ["Esci dalla squadra?\n\nLe livree della squadra vengono tolte da ACC (le tue copie restano nelle copie di sicurezza) e l'app non partirà più con Windows.", "Leave the team?\n\nThe team's liveries will be removed from ACC (your copies stay in the backups) and the app will no longer start with Windows.", "¿Salir del equipo?\n\nSe quitarán de ACC las decoraciones del equipo (tus copias quedan en las copias de seguridad) y la app ya no se iniciará con Windows.", "Quitter l'équipe ?\n\nLes livrées de l'équipe seront retirées d'ACC (tes copies restent dans les sauvegardes) et l'appli ne démarrera plus avec Windows.", "Team verlassen?\n\nDie Lackierungen des Teams werden aus ACC entfernt (deine Kopien bleiben in den Sicherungen) und die App startet nicht mehr mit Windows.", "Sair da equipa?\n\nAs pinturas da equipa são removidas do ACC (as tuas cópias ficam nas cópias de segurança) e a app deixa de abrir com o Windows."],
        ["esci_fatto"] = ["Fatto. Sei uscito dalla squadra.", "Done. You've left the team.", "Hecho. Has salido del equipo.", "C'est fait. Tu as quitté l'équipe.", "Erledigt. Du hast das Team verlassen.", "Feito. Saíste da equipa."],
        ["aggiorno_app"] = ["Aggiorno l'app alla versione {0}: si riapre da sola tra pochi secondi.", "Updating the app to version {0}: it will reopen by itself in a few seconds.", "Actualizando la app a la versión {0}: se volverá a abrir sola en unos segundos.", "Mise à jour de l'appli vers la version {0} : elle se rouvrira toute seule dans quelques secondes.", "Die App wird auf Version {0} aktualisiert: Sie öffnet sich in wenigen Sekunden wieder.", "A atualizar a app para a versão {0}: volta a abrir sozinha dentro de segundos."],
        ["installazione_ko"] = ["Installazione non riuscita:\n{0}", "Installation failed:\n{0}", "La instalación ha fallado:\n{0}", "Échec de l'installation :\n{0}", "Installation fehlgeschlagen:\n{0}", "A instalação falhou:\n{0}"],
        ["l_pronta"] = ["{0}: {1} pronta, si installa quando chiudi il gioco", "{0}: {1} ready, installs when you close the game", "{0}: {1} lista, se instala cuando cierres el juego", "{0} : {1} prête, s'installe quand tu fermes le jeu", "{0}: {1} bereit, wird beim Schließen des Spiels installiert", "{0}: {1} pronta, instala-se quando fechares o jogo"],
        ["l_ritirata"] = ["{0}: tolta {1} (ritirata dalla squadra)", "{0}: removed {1} (withdrawn by the team)", "{0}: quitada {1} (retirada por el equipo)", "{0} : {1} retirée (retirée par l'équipe)", "{0}: {1} entfernt (vom Team zurückgezogen)", "{0}: removida {1} (retirada pela equipa)"],
        ["l_aggiornata"] = ["{0}: {1} aggiornata (versione {2})", "{0}: {1} updated (version {2})", "{0}: {1} actualizada (versión {2})", "{0} : {1} mise à jour (version {2})", "{0}: {1} aktualisiert (Version {2})", "{0}: {1} atualizada (versão {2})"],
        ["p_sinc"] = ["Livree in sincronizzazione", "Syncing liveries", "Sincronizando decoraciones", "Synchronisation des livrées", "Lackierungen werden synchronisiert", "A sincronizar pinturas"],
        ["p_fatte"] = ["Livree aggiornate", "Liveries updated", "Decoraciones actualizadas", "Livrées à jour", "Lackierungen aktualisiert", "Pinturas atualizadas"],
        ["p_vetture"] = ["{0} vetture", "{0} cars", "{0} coches", "{0} voitures", "{0} Fahrzeuge", "{0} carros"],
        ["p_vettura"] = ["1 vettura", "1 car", "1 coche", "1 voiture", "1 Fahrzeug", "1 carro"],
        ["p_altre"] = ["+{0} altre", "+{0} more", "+{0} más", "+{0} autres", "+{0} weitere", "+{0} outras"],
        ["p_tolta"] = ["tolta", "removed", "quitada", "retirée", "entfernt", "removida"],
        ["p_pct"] = ["{0}%", "{0}%", "{0}%", "{0} %", "{0} %", "{0}%"],
        ["p_mb"] = ["{0} di {1} MB · {2}%", "{0} of {1} MB · {2}%", "{0} de {1} MB · {2}%", "{0} sur {1} Mo · {2} %", "{0} von {1} MB · {2} %", "{0} de {1} MB · {2}%"],
        ["l_tolta"] = ["{0}: tolta {1}", "{0}: removed {1}", "{0}: quitada {1}", "{0} : {1} retirée", "{0}: {1} entfernt", "{0}: removida {1}"],
        ["l_conflitto"] = ["{0}: {1} non si mette, quei file sono già della squadra {2}", "{0}: {1} not installed, those files already belong to team {2}", "{0}: {1} no se instala, esos archivos ya son del equipo {2}", "{0} : {1} n'est pas installée, ces fichiers appartiennent déjà à l'équipe {2}", "{0}: {1} wird nicht installiert, diese Dateien gehören schon zum Team {2}", "{0}: {1} não se instala, esses ficheiros já são da equipa {2}"],
        ["f_apri"] = ["Apri {0}", "Open {0}", "Abrir {0}", "Ouvrir {0}", "{0} öffnen", "Abrir {0}"],
        ["f_nascondi"] = ["Nascondi (l'app resta accanto all'orologio)", "Hide (the app stays next to the clock)", "Ocultar (la app sigue junto al reloj)", "Masquer (l'appli reste près de l'horloge)", "Ausblenden (die App bleibt neben der Uhr)", "Ocultar (a app fica junto ao relógio)"],
        ["f_titolo"] = ["LE TUE SQUADRE", "YOUR TEAMS", "TUS EQUIPOS", "TES ÉQUIPES", "DEINE TEAMS", "AS TUAS EQUIPAS"],
        ["f_aggiungi"] = ["Aggiungi squadra", "Add team", "Añadir equipo", "Ajouter une équipe", "Team hinzufügen", "Adicionar equipa"],
        ["f_rimuovi"] = ["Rimuovi", "Remove", "Quitar", "Retirer", "Entfernen", "Remover"],
        ["f_ricollega"] = ["Ricollega", "Reconnect", "Reconectar", "Reconnecter", "Neu verbinden", "Religar"],
        ["f_vuota_titolo"] = ["Nessuna squadra collegata", "No team connected", "Ningún equipo conectado", "Aucune équipe connectée", "Kein Team verbunden", "Nenhuma equipa ligada"],
        ["f_vuota_testo"] = ["Aggiungi la tua squadra: le sue livree arrivano da sole nei giochi.", "Add your team: its liveries arrive in your games on their own.", "Añade tu equipo: sus decoraciones llegan solas a tus juegos.", "Ajoute ton équipe : ses livrées arrivent toutes seules dans tes jeux.", "Füge dein Team hinzu: Die Lackierungen kommen von selbst in deine Spiele.", "Adiciona a tua equipa: as pinturas chegam sozinhas aos teus jogos."],
        ["f_agg_alle"] = ["Aggiornata alle {0}", "Updated at {0}", "Actualizada a las {0}", "Mise à jour à {0}", "Aktualisiert um {0}", "Atualizada às {0}"],
        ["f_agg_il"] = ["Aggiornata il {0} alle {1}", "Updated on {0} at {1}", "Actualizada el {0} a las {1}", "Mise à jour le {0} à {1}", "Aktualisiert am {0} um {1}", "Atualizada em {0} às {1}"],
        ["f_primo"] = ["In attesa del primo controllo", "Waiting for the first check", "Esperando la primera comprobación", "En attente de la première vérification", "Warte auf die erste Prüfung", "À espera da primeira verificação"],
        ["f_controllo"] = ["Controllo in corso...", "Checking...", "Comprobando...", "Vérification en cours...", "Prüfung läuft...", "A verificar..."],
        ["f_da_ricollegare"] = ["Da ricollegare", "Needs reconnecting", "Hay que reconectar", "À reconnecter", "Neu verbinden nötig", "É preciso religar"],
        ["f_fuori"] = ["Non sei più nella squadra", "You're no longer in the team", "Ya no estás en el equipo", "Tu ne fais plus partie de l'équipe", "Du bist nicht mehr im Team", "Já não estás na equipa"],
        ["f_attesa"] = ["Livrea pronta: chiudi il gioco", "Livery ready: close the game", "Decoración lista: cierra el juego", "Livrée prête : ferme le jeu", "Lackierung bereit: schließe das Spiel", "Pintura pronta: fecha o jogo"],
        ["f_server"] = ["Server non raggiungibile", "Server unreachable", "Servidor no disponible", "Serveur injoignable", "Server nicht erreichbar", "Servidor inacessível"],
        ["f_nessuna_livrea"] = ["Nessuna livrea ancora", "No liveries yet", "Aún ninguna decoración", "Aucune livrée pour l'instant", "Noch keine Lackierung", "Ainda nenhuma pintura"],
        ["f_aggiorna"] = ["Aggiorna ora", "Update now", "Actualizar ahora", "Mettre à jour", "Jetzt aktualisieren", "Atualizar agora"],
        ["f_giochi"] = ["Giochi trovati", "Games found", "Juegos encontrados", "Jeux trouvés", "Gefundene Spiele", "Jogos encontrados"],
        ["f_copie"] = ["Copie di sicurezza", "Backups", "Copias de seguridad", "Sauvegardes", "Sicherungen", "Cópias de segurança"],
        ["f_conf_occhiello"] = ["RIMUOVI SQUADRA", "REMOVE TEAM", "QUITAR EQUIPO", "RETIRER L'ÉQUIPE", "TEAM ENTFERNEN", "REMOVER EQUIPA"],
        ["f_conf_testo"] = ["Le livree di «{0}» vengono tolte da questo PC. Le altre squadre restano come sono. Se rientri nella squadra, si riscaricano da sole.", "The liveries of \"{0}\" will be removed from this PC. Your other teams stay as they are. If you join the team again, they download by themselves.", "Las decoraciones de «{0}» se quitan de este PC. Los demás equipos se quedan como están. Si vuelves al equipo, se descargan solas.", "Les livrées de « {0} » sont retirées de ce PC. Les autres équipes ne changent pas. Si tu rejoins l'équipe, elles se retéléchargent toutes seules.", "Die Lackierungen von „{0}“ werden von diesem PC entfernt. Deine anderen Teams bleiben unverändert. Wenn du dem Team wieder beitrittst, werden sie von selbst geladen.", "As pinturas de «{0}» são removidas deste PC. As outras equipas ficam como estão. Se voltares à equipa, descarregam-se sozinhas."],
        ["f_conf_si"] = ["Sì, rimuovi", "Yes, remove", "Sí, quitar", "Oui, retirer", "Ja, entfernen", "Sim, remover"],
        ["f_conf_no"] = ["Annulla", "Cancel", "Cancelar", "Annuler", "Abbrechen", "Cancelar"],
        ["f_rimuovo"] = ["Rimuovo la squadra...", "Removing the team...", "Quitando el equipo...", "Retrait de l'équipe...", "Team wird entfernt...", "A remover a equipa..."],
        ["f_rimossa"] = ["«{0}» rimossa.", "\"{0}\" removed.", "«{0}» quitado.", "« {0} » retirée.", "„{0}“ entfernt.", "«{0}» removida."],
        ["f_av_ricollega"] = ["Serve un nuovo accesso: apri LiverySync PL e premi «Ricollega».", "You need to sign in again: open LiverySync PL and press \"Reconnect\".", "Hace falta un nuevo acceso: abre LiverySync PL y pulsa «Reconectar».", "Une nouvelle connexion est nécessaire : ouvre LiverySync PL et appuie sur « Reconnecter ».", "Eine neue Anmeldung ist nötig: öffne LiverySync PL und drücke „Neu verbinden“.", "É preciso entrar de novo: abre o LiverySync PL e carrega em «Religar»."],
        ["f_nuova_occhiello"] = ["AGGIUNGI SQUADRA", "ADD TEAM", "AÑADIR EQUIPO", "AJOUTER UNE ÉQUIPE", "TEAM HINZUFÜGEN", "ADICIONAR EQUIPA"],
        ["f_nuova_titolo"] = ["Un'altra squadra", "Another team", "Otro equipo", "Une autre équipe", "Ein weiteres Team", "Outra equipa"],
        ["f_nuova_testo"] = ["Hai già fatto l'accesso: il pilota entra con il codice, il proprietario collega il suo server Discord.", "You're already signed in: drivers join with the code, owners connect their Discord server.", "Ya has iniciado sesión: el piloto entra con el código, el propietario conecta su servidor de Discord.", "Tu es déjà connecté : le pilote entre avec le code, le propriétaire connecte son serveur Discord.", "Du bist schon angemeldet: Fahrer treten mit dem Code bei, Besitzer verbinden ihren Discord-Server.", "Já tens sessão iniciada: o piloto entra com o código, o dono liga o seu servidor Discord."],
        ["pr_riscritta"] = ["{0}: {1} aggiornata col tuo profilo", "{0}: {1} updated with your profile", "{0}: {1} actualizada con tu perfil", "{0} : {1} mise à jour avec ton profil", "{0}: {1} mit deinem Profil aktualisiert", "{0}: {1} atualizada com o teu perfil"],
        ["pr_attesa"] = ["{0} è aperto: le livree prendono il profilo appena lo chiudi", "{0} is open: your liveries get the profile as soon as you close it", "{0} está abierto: las decoraciones toman el perfil en cuanto lo cierres", "{0} est ouvert : les livrées prennent le profil dès que tu le fermes", "{0} ist geöffnet: die Lackierungen übernehmen das Profil, sobald du es schließt", "{0} está aberto: as pinturas passam a ter o perfil assim que o fechares"],
        ["pr_gb_eng"] = ["Inghilterra", "England", "Inglaterra", "Angleterre", "England", "Inglaterra"],
        ["pr_gb_sct"] = ["Scozia", "Scotland", "Escocia", "Écosse", "Schottland", "Escócia"],
        ["pr_gb_wls"] = ["Galles", "Wales", "Gales", "Pays de Galles", "Wales", "País de Gales"],
        ["pr_gb_nir"] = ["Irlanda del Nord", "Northern Ireland", "Irlanda del Norte", "Irlande du Nord", "Nordirland", "Irlanda do Norte"],
        ["f_indietro"] = ["← Le tue squadre", "← Your teams", "← Tus equipos", "← Tes équipes", "← Deine Teams", "← As tuas equipas"],
        ["f_profilo"] = ["Il mio profilo", "My profile", "Mi perfil", "Mon profil", "Mein Profil", "O meu perfil"],
        ["f_prof_occhiello"] = ["IL MIO PROFILO", "MY PROFILE", "MI PERFIL", "MON PROFIL", "MEIN PROFIL", "O MEU PERFIL"],
        ["f_prof_titolo"] = ["I tuoi dati di pilota", "Your driver details", "Tus datos de piloto", "Tes infos de pilote", "Deine Fahrerdaten", "Os teus dados de piloto"],
        ["f_prof_testo"] = ["Vanno sulle livree di tutte le tue squadre. Lascia vuoto quello che vuoi tenere com'è.", "They go on the liveries of all your teams. Leave empty whatever you want to keep as it is.", "Van en las decoraciones de todos tus equipos. Deja vacío lo que quieras dejar como está.", "Ils vont sur les livrées de toutes tes équipes. Laisse vide ce que tu veux garder tel quel.", "Sie kommen auf die Lackierungen all deiner Teams. Lass leer, was so bleiben soll, wie es ist.", "Vão para as pinturas de todas as tuas equipas. Deixa vazio o que queres manter como está."],
        ["f_prof_numero"] = ["NUMERO DI GARA", "RACE NUMBER", "NÚMERO DE CARRERA", "NUMÉRO DE COURSE", "STARTNUMMER", "NÚMERO DE CORRIDA"],
        ["f_prof_nome"] = ["NOME DEL PILOTA", "DRIVER NAME", "NOMBRE DEL PILOTO", "NOM DU PILOTE", "FAHRERNAME", "NOME DO PILOTO"],
        ["f_prof_nazione"] = ["NAZIONALITÀ", "NATIONALITY", "NACIONALIDAD", "NATIONALITÉ", "NATIONALITÄT", "NACIONALIDADE"],
        ["f_prof_vuoto"] = ["Lascia vuoto", "Leave empty", "Dejar vacío", "Laisser vide", "Leer lassen", "Deixar vazio"],
        ["f_prof_salvato"] = ["Profilo salvato.", "Profile saved.", "Perfil guardado.", "Profil enregistré.", "Profil gespeichert.", "Perfil guardado."],
        ["f_prof_err_numero"] = ["Il numero di gara va da 1 a 998.", "The race number goes from 1 to 998.", "El número de carrera va de 1 a 998.", "Le numéro de course va de 1 à 998.", "Die Startnummer geht von 1 bis 998.", "O número de corrida vai de 1 a 998."],
        ["f_prof_err_nazione"] = ["Scegli la nazionalità dall'elenco.", "Pick the nationality from the list.", "Elige la nacionalidad de la lista.", "Choisis la nationalité dans la liste.", "Wähle die Nationalität aus der Liste.", "Escolhe a nacionalidade na lista."],
        ["f_cont_una"] = ["1 livrea non messa: stessa cartella di {0}", "1 livery not installed: same folder as {0}", "1 decoración sin instalar: misma carpeta que {0}", "1 livrée non installée : même dossier que {0}", "1 Lackierung nicht installiert: gleicher Ordner wie {0}", "1 pintura não instalada: mesma pasta que {0}"],
        ["f_cont_piu"] = ["{0} livree non messe: stesse cartelle di {1}", "{0} liveries not installed: same folders as {1}", "{0} decoraciones sin instalar: mismas carpetas que {1}", "{0} livrées non installées : mêmes dossiers que {1}", "{0} Lackierungen nicht installiert: gleiche Ordner wie {1}", "{0} pinturas não instaladas: mesmas pastas que {1}"],
        ["f_cont_altra"] = ["un'altra squadra", "another team", "otro equipo", "une autre équipe", "ein anderes Team", "outra equipa"],
        ["f_prof_discord"] = ["Da Discord · {0}: {1}", "From Discord · {0}: {1}", "De Discord · {0}: {1}", "Depuis Discord · {0} : {1}", "Von Discord · {0}: {1}", "Do Discord · {0}: {1}"],
        ["f_prof_discord_ph"] = ["Da Discord: {0}", "From Discord: {0}", "De Discord: {0}", "Depuis Discord : {0}", "Von Discord: {0}", "Do Discord: {0}"],
        ["ev_creata"] = ["{0}: {1} anche col numero {2} (gara «{3}»)", "{0}: {1} also with number {2} (race “{3}”)", "{0}: {1} también con el número {2} (carrera «{3}»)", "{0} : {1} aussi avec le numéro {2} (course « {3} »)", "{0}: {1} auch mit der Nummer {2} (Rennen „{3}“)", "{0}: {1} também com o número {2} (corrida «{3}»)"],
        ["ev_tolta"] = ["{0}: tolta la copia {1}", "{0}: copy {1} removed", "{0}: copia {1} eliminada", "{0} : copie {1} supprimée", "{0}: Kopie {1} entfernt", "{0}: cópia {1} removida"],
        ["ev_attesa"] = ["{0}: le copie delle gare si aggiornano a gioco chiuso", "{0}: the race copies update when the game is closed", "{0}: las copias de las carreras se actualizan con el juego cerrado", "{0} : les copies des courses se mettent à jour jeu fermé", "{0}: die Rennkopien werden bei geschlossenem Spiel aktualisiert", "{0}: as cópias das corridas atualizam-se com o jogo fechado"],
        ["ag_scarico"] = ["Aggiorno {0}", "Updating {0}", "Actualizando {0}", "Mise à jour de {0}", "{0} wird aktualisiert", "A atualizar o {0}"],
        ["ag_mb"] = ["{0} / {1} MB", "{0} / {1} MB", "{0} / {1} MB", "{0} / {1} Mo", "{0} / {1} MB", "{0} / {1} MB"],
        ["ag_installo"] = ["Installo la {0}", "Installing {0}", "Instalando la {0}", "Installation de la {0}", "Installiere Version {0}", "A instalar a {0}"],
        ["ag_fatta"] = ["Aggiornata alla {0}", "Updated to {0}", "Actualizada a la {0}", "Mise à jour vers la {0}", "Aktualisiert auf {0}", "Atualizada para a {0}"],
        ["ag_riapre"] = ["L'app si riapre da sola", "The app reopens by itself", "La app se vuelve a abrir sola", "L'appli se rouvre toute seule", "Die App öffnet sich von selbst", "A app volta a abrir sozinha"],
        ["ag_errore"] = ["Aggiornamento non riuscito", "Update failed", "La actualización ha fallado", "Échec de la mise à jour", "Aktualisierung fehlgeschlagen", "A atualização falhou"],
        ["ag_riapro"] = ["Riapro la versione {0}", "Reopening version {0}", "Vuelvo a abrir la versión {0}", "Je rouvre la version {0}", "Version {0} wird wieder geöffnet", "Volto a abrir a versão {0}"],
    };
}

// Stand-in dell'installatore dell'app (il vero è un programma a parte): accetta gli argomenti
// dell'installatore silenzioso, scrive 0..100 nel file di /AVANZAMENTO in circa 2 secondi, dice cosa
// installerebbe ed esce con 0.
var versione = typeof(Program).Assembly.GetName().Version;
var file = args.FirstOrDefault(a => a.StartsWith("/AVANZAMENTO=", StringComparison.OrdinalIgnoreCase))?.Substring(13).Trim('"');
Console.WriteLine($"Installatore finto di SyncLivree {versione}, argomenti: {string.Join(" ", args)}");
if (file is not null) Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
for (var p = 0; p <= 100; p += 10)
{
    if (file is not null) File.WriteAllText(file, p.ToString());
    if (p < 100) Thread.Sleep(200);
}
Console.WriteLine($"installerebbe SyncLivree {versione} nella cartella dei programmi e lo riavvierebbe");
return 0;

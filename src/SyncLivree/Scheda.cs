/*
 * A linked squad with the texts, status colour, flags and icon path its card shows.
 */
using System.Drawing;
using SyncLivree.Core;

namespace SyncLivree;

internal sealed record Scheda(SquadraCollegata Squadra, string Nome, string Pilota, string Livree,
                              string Stato, Color ColoreStato, bool DaRicollegare, bool Fuori, string Conflitti, string Icona);

namespace SyncLivree.Core;

/// <summary>Come è finito il giro di una squadra.</summary>
public enum EsitoGiro { NienteDiNuovo, Aggiornato, TuttoBloccato, ServerNonRaggiungibile, DaAccedere, FuoriDalTeam }

/// <summary>Lo stato di una squadra collegata: la prima voce è quella delle squadre nuove.</summary>
public enum StatoSquadra { Attiva, DaCollegare, Staccata }

/// <summary>La fase del giro che la pillola mostra.</summary>
public enum FaseGiro { Scarico, Installazione }

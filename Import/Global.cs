using System.Collections.Generic;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Parser;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Der Zustand des Import-Assistenten: das Fenster mit seinen Seiten, die Datenbank, die
    /// gewählten Einstellungen und die gelesenen Daten. Die Seiten und ein gespeicherter Import
    /// (GespImport.DoImport) setzen ihn, clsImport liest und schreibt nach ihm.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Was importiert wird; die Werte sind die Typ-Nummern der gespeicherten Importe.
        /// </summary>
        public enum eImport
        {
            Umsätze = 0,
            Empfänger = 1,
            Mandat = 2,
            Zahlung = 3,
            Kategorien = 4,
            OPOS = 5,
            Depot = 8,
            DepotUms = 9
        }

        /// <summary>
        /// Das Format der Datei; die Werte stehen vor dem '\0' im gespeicherten Format.
        /// </summary>
        public enum eFormat
        {
            CSV = 1,
            QIF = 3,
            MT940 = 4,
            OFX = 5,
            XML = 7,
            CAMT = 8
        }

        /// <summary>
        /// Optionen des Zahlungsimports aus SEPA-XML-Dateien.
        /// </summary>
        public class clsOptions
        {
            /// <summary>Die Datei geht unverändert als Sammelauftrag an die Bank.</summary>
            public bool XMLPassThrough { get; set; }
            /// <summary>Die Datei wird nach dem Import gelöscht.</summary>
            public bool XMLDelete { get; set; }
            /// <summary>Die Datei wird nach dem Import in den Kopie-Ordner kopiert.</summary>
            public bool XMLCopy { get; set; }
        }

        /// <summary>Daten.Typ der Feldzuordnungen (Profile) des CSV-Imports.</summary>
        public const int TypProfil = 121;

        /// <summary>Aufträge.Status eines offenen, zum Senden bereiten Auftrags.</summary>
        public const int AuftragOffen = 1;

        public static Import gfrmImport;
        public static Connection gDB;

        public static eImport gImport = eImport.Umsätze;
        public static eFormat gFormat = eFormat.CSV;
        public static string gDateiname = "";
        public static bool gbUTF8;
        /// <summary>ID der Feldzuordnung (Daten, Typ 121); 0 ohne.</summary>
        public static int ProfilID;
        /// <summary>Die Einstellung, unter der der Dateiname des Formats gemerkt wird.</summary>
        public static MibelixOption.mibelixSettings gSylenoPathFlag = MibelixOption.mibelixSettings.ImCSVFile;
        /// <summary>Index der Seite Datei im Assistenten.</summary>
        public static int IndexDatei;

        /// <summary>Das Konto kommt aus der Datei (MT940 :25:, Auftraggeber der SEPA-Datei).</summary>
        public static bool gbAutoKonto;
        /// <summary>Die Kontenzuordnung aus der Datei fiel weg: ein Konto der Datei fehlt im Programm.</summary>
        public static bool gbOptionRemoved;
        /// <summary>Umsätze des heutigen Tages werden nicht übernommen.</summary>
        public static bool gbNoDelUmsTag;
        public static bool gbRegelAbgleich;
        public static clsOptions gOptions = new clsOptions();

        /// <summary>Die gelesenen Umsätze (Umsätze, Depotumsätze).</summary>
        public static List<MibelixUmsatz> gUmsaetze;
        /// <summary>Die gelesenen Zahlungen: [0] Überweisungen, [1] Lastschriften.</summary>
        public static List<MibelixAuftrag>[] gAuftraege;
        /// <summary>Die gelesenen SEPA-Dateien, für die unveränderte Weitergabe.</summary>
        public static List<MibelixPain> gPain;
        /// <summary>Die gelesenen Zeilen der Listen (Empfänger, Mandate, Kategorien, Offene Posten, Depot): Feld, Wert.</summary>
        public static List<Dictionary<string, string>> gZeilen;

        /// <summary>Ergebnis oder Fehler des letzten Imports.</summary>
        public static string gsInfo = "";

        /// <summary>Ein gespeicherter Import wird bearbeitet (nicht ausgeführt).</summary>
        public static bool gbChangeGespImport;
        public static int gGespImportID;
        /// <summary>Ein gespeicherter Import läuft über "Ausführen".</summary>
        public static bool gbGespImport;
        /// <summary>Die Seiten melden ihre Ergebnisse selbst (nicht während eines gespeicherten Imports).</summary>
        public static bool gbShowMBGespImport = true;
        /// <summary>Der Import läuft ohne Fenster beim Programmstart (clsAutoImport): keine Meldungen.</summary>
        public static bool IsAutoImport;
        public static bool IsAutoSammelImport;
    }
}

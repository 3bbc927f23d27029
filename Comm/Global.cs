/*
 * Keeps the license state for the whole program and decides which functions the active version may
 * use. Lizenz builds the MibelixComm on first read and hands out that same object afterwards.
 * IsAllowed asks FunctionText for the lowest version tier a function needs and compares it with
 * the user's AktiveVersion. FunctionText searches three switches in rising tier order and sets its
 * out value before each one, so the tier returned belongs to the switch that matched, and a
 * function found in none of them needs RegSpezial. Every required tier is at least Einzelnutzer
 * (10), so a user whose AktiveVersion is csNone, as after an expired test or an unreadable license
 * file, is refused every function.
 */
using System;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Comm
{
    /// <summary>
    /// Lizenz und Freischaltung für das ganze Programm: die Lizenz dieser Installation, welche
    /// Version eine Funktion braucht, und das Konto, von dem eine Freischaltung bezahlt wird.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Ende des Beta-Tests dieser Version.
        /// </summary>
        public static DateTime BetaAblaufDatum = new DateTime(2027, 6, 30);

        /// <summary>
        /// Konto, von dem die Freischaltung bezahlt wird (für die Zahlungsüberwachung).
        /// </summary>
        public static int KaufKontoID = 0;

        /// <summary>
        /// Null until Lizenz is first read, or after Lizenz is set to null; the next read then
        /// builds a new MibelixComm.
        /// </summary>
        private static MibelixComm mLizenz;

        /// <summary>
        /// Die Lizenz dieser Installation, beim ersten Zugriff aus der Lizenzdatei.
        /// </summary>
        public static MibelixComm Lizenz
        {
            get
            {
                // Building MibelixComm reads or creates the license file and has any stored
                // activation code checked by the license server; a failed read stays in that
                // cached object (Error.Code 999, state csNone) and is not retried on later reads.
                if (mLizenz == null) mLizenz = new MibelixComm();
                return mLizenz;
            }
            // Replaces the cached license object; assigning null makes the next read build it
            // again from the file.
            set { mLizenz = value; }
        }

        /// <summary>
        /// Ob die aktive Version (oder Test-Version) die Funktion enthält.
        /// </summary>
        public static bool IsAllowed(MibelixOption.mibelixFunctions funct)
        {
            mibelixCommState ab;
            // Only the out tier is needed here; the returned display name is dropped.
            FunctionText(funct, out ab);
            UserDaten user = Lizenz.User;
            // Enum values compare as numbers: Cross needs Professional (30), so a Business user
            // (20) gets false, while a Professional (30) or License (40) user gets true.
            return user != null && user.AktiveVersion >= ab;
        }

        /// <summary>
        /// Name der Funktion und die Version, ab der sie enthalten ist.
        /// </summary>
        public static string FunctionText(MibelixOption.mibelixFunctions funct, out mibelixCommState state)
        {
            // Set before the first switch so that a return from inside it reports Einzelnutzer; an
            // out parameter has to be assigned on every path before the method returns.
            state = mibelixCommState.Einzelnutzer;
            switch (funct)
            {
                case MibelixOption.mibelixFunctions.FarbEdit: return "Farben bearbeiten";
                case MibelixOption.mibelixFunctions.KatEditTab: return "Kategorien bearbeiten";
                case MibelixOption.mibelixFunctions.KategorieErfassen: return "Kategorien erfassen";
                case MibelixOption.mibelixFunctions.LayoutWizard: return "Eigenes Layout";
                case MibelixOption.mibelixFunctions.MibelixRegeln: return "Regeln";
                case MibelixOption.mibelixFunctions.WizzNeueDB: return "Neue Datenbank anlegen";
                case MibelixOption.mibelixFunctions.ZahlungRTUeberweisung: return "Echtzeitüberweisung";
                case MibelixOption.mibelixFunctions.ZahlungUmbuchung: return "Umbuchung";
                case MibelixOption.mibelixFunctions.aoSchedule: return "Terminierte Aufträge";
                case MibelixOption.mibelixFunctions.bank_umbuch: return "Umbuchung aus den Umsätzen";
                case MibelixOption.mibelixFunctions.diflastsw: return "Lastschriftwiderspruch";
                case MibelixOption.mibelixFunctions.mibelixArt8ZV: return "SEPA-Zahlungsverkehr";
                case MibelixOption.mibelixFunctions.mibelixCamtPain: return "Umsätze im camt-Format";
                case MibelixOption.mibelixFunctions.mibelixCommAccount: return "Lizenz";
                case MibelixOption.mibelixFunctions.mibelixInlKontoInformationen: return "Kontoinformationen";
                case MibelixOption.mibelixFunctions.mibelixInlZahlVehr: return "Inlandszahlungsverkehr";
                case MibelixOption.mibelixFunctions.umsexport: return "Umsätze exportieren";
            }
            // Reached only when the function is none of the Einzelnutzer cases; the tier is raised
            // before this switch is searched.
            state = mibelixCommState.Business;
            switch (funct)
            {
                case MibelixOption.mibelixFunctions.AuftragRechnungen: return "Fällige Rechnungen";
                case MibelixOption.mibelixFunctions.AuftragWiederkehrendeZahlung: return "Wiederkehrende Zahlungen";
                case MibelixOption.mibelixFunctions.AutosFunkERP: return "Umsätze für ERP-Systeme";
                case MibelixOption.mibelixFunctions.ExAutoClose: return "Automatischer Export beim Beenden";
                case MibelixOption.mibelixFunctions.KontenGruppieren: return "Konten gruppieren";
                case MibelixOption.mibelixFunctions.KostenEdit: return "Kostenstellen bearbeiten";
                case MibelixOption.mibelixFunctions.Kostenstellen: return "Kostenstellen";
                case MibelixOption.mibelixFunctions.MT940: return "MT940-Export";
                case MibelixOption.mibelixFunctions.ZahlungLastschrift: return "Lastschrift";
                case MibelixOption.mibelixFunctions.ZahlungSWIFT: return "Auslandsüberweisung";
                case MibelixOption.mibelixFunctions.aoCollective: return "Sammelaufträge";
                case MibelixOption.mibelixFunctions.aoDebit: return "Lastschriften";
                case MibelixOption.mibelixFunctions.bank_splitt: return "Splittbuchungen";
                case MibelixOption.mibelixFunctions.gFilterKontoName: return "Filter nach Kontonamen";
                case MibelixOption.mibelixFunctions.gz_pl: return "Zahlungsplanung";
                case MibelixOption.mibelixFunctions.kon_sammler: return "Sammelkonten";
                case MibelixOption.mibelixFunctions.mibelixArt8Lastschrift: return "SEPA-Lastschriften";
                case MibelixOption.mibelixFunctions.mibelixArt8Sammel: return "SEPA-Sammelaufträge";
                case MibelixOption.mibelixFunctions.mibelixKontaktDaten: return "Kontaktdaten der Bank";
                case MibelixOption.mibelixFunctions.plandatv00: return "Planungsdaten";
            }
            state = mibelixCommState.Professional;
            switch (funct)
            {
                case MibelixOption.mibelixFunctions.AuswProfi: return "Profi-Auswertungen";
                case MibelixOption.mibelixFunctions.Cross: return "Kreuztabellen";
                case MibelixOption.mibelixFunctions.StartAutoADO: return "Automatischer Datenexport beim Start";
                case MibelixOption.mibelixFunctions.expertsOnly1: return "Expertenfunktionen";
                case MibelixOption.mibelixFunctions.gSQLServer: return "SQL-Server-Datenbank";
                case MibelixOption.mibelixFunctions.mibelixDepotAufstellung: return "Depotaufstellung";
                case MibelixOption.mibelixFunctions.mibelixEBICS: return "EBICS-Modul";
                case MibelixOption.mibelixFunctions.mibelixWertpapiere: return "Wertpapiere";
            }
            // Any function not listed above needs RegSpezial (50), which is above License (40).
            // Only a Spezial activation, or a test running the default TestVersion, passes this
            // tier. The name returned is the enum identifier itself.
            state = mibelixCommState.RegSpezial;
            return funct.ToString();
        }
    }
}

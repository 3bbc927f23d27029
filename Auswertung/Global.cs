using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Der Zustand einer Auswertung, solange sie gewählt (Assistent MibelixAuswertung) oder
    /// berechnet (Berechnung) wird: die Auswahl gAusw, die Datenbank und die gelesenen Umsätze.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Was eine Auswertung zeigt (AuswData.Variante). Die MIBELIX_…-Namen der Seite
        /// Auswertungen stehen für dieselben Werte; MIBELIX_UMSAETZE bietet der Assistent nicht an.
        /// </summary>
        public enum eVariante
        {
            Ein = 0,
            Aus = 1,
            EinAus = 2,
            Kontostand = 3,
            KategorieVergleich = 4,
            KategorieUmsätze = 5,
            EmpfängerVergleich = 6,
            EmpfängerUmsätze = 7,
            MIBELIX_UMSAETZE = 8,
            MIBELIX_BUCHUNGEN = KategorieUmsätze,
            MIBELIX_EMPFAENGER = EmpfängerUmsätze
        }

        /// <summary>
        /// Neu: neue Auswertung; Aendern: eine geöffnete oder gespeicherte ändern; ChangeStart:
        /// eine Startauswertung ändern (ihr Name bleibt).
        /// </summary>
        public enum eModus { Neu, Aendern, ChangeStart }

        /// <summary>
        /// Die Spalten einer Auswertung: ein Wert für den ganzen Zeitraum oder je Jahr, Quartal, Monat.
        /// </summary>
        public enum eDarstellung { Gesamt = 0, Jahr = 1, Quartal = 2, Monat = 3 }

        /// <summary>
        /// Der Zeitraum: Frei nimmt dVon bis dBis, die anderen rechnen ihn vom heutigen Tag.
        /// </summary>
        public enum eBereich { Frei = 0, AktMonat = 1, Vormonat = 2, AktQuartal = 3, AktJahr = 4, Vorjahr = 5, Letzte12Monate = 6 }

        /// <summary>Umsätze.EditStatus: der Umsatz ist auf Teile in UmsZusatz aufgeteilt.</summary>
        internal const int EDIT_SPLIT = 2;
        /// <summary>UmsZusatz.Typ der Teile einer Splitbuchung.</summary>
        internal const int ZUSATZ_AUFTEILUNG = 1;
        /// <summary>Die feste Kategorie "(Umbuchung)".</summary>
        internal const int KAT_UMBUCHUNG = -2;

        public static AuswData gAusw = null;
        /// <summary>Die Auswahl als Text (Optionen.SetAuswDataString).</summary>
        public static string gAuswData = "";
        /// <summary>
        /// Der offene Assistent, sonst null. Ohne Initialisierung, damit Global auch ohne WPF
        /// lädt (die Tests).
        /// </summary>
        public static MibelixAuswertung gfrmAusw;
        /// <summary>Wahr, sobald der Assistent aufgebaut ist und Eingaben verarbeitet.</summary>
        public static bool gbLoad = false;
        public static eModus gModus = eModus.Neu;

        public static Connection gDB = null;
        public static MibelixKonten gKonten = null;
        public static MibelixKategorien gKategorien = null;

        /// <summary>Die Umsätze der Auswertung (OpenUmsatzRecordset) und die Teile ihrer Splitbuchungen.</summary>
        public static RecordSet gRsUms = null;
        public static RecordSet gRsZusatz = null;
        /// <summary>Wahr, wenn gRsUms nach dem Auswertungsdatum (AuswDatum) gelesen ist.</summary>
        public static bool gbAuswDatum = true;
        /// <summary>Das Ergebnis der letzten Berechnung.DoAuswertung.</summary>
        public static AuswTabelle gErgebnis = null;

        /// <summary>
        /// Gibt den Teilen der Splitbuchungen (UmsZusatz) Buchungs- und Auswertungsdatum ihres
        /// Umsatzes, damit sie mit ihm in den Zeitraum fallen, auch nachdem er verschoben wurde.
        /// </summary>
        public static void UpdateUmsZusatz()
        {
            const string UMS = "FROM Umsätze u WHERE u.KontoID = UmsZusatz.KontoID AND u.BuchungsID = UmsZusatz.BuchungsID";
            gDB.Execute("UPDATE UmsZusatz SET AuswDatum = (SELECT MAX(u.AuswDatum) " + UMS + "), "
                + "Buchungsdatum = (SELECT MAX(u.Buchungsdatum) " + UMS + ") "
                + "WHERE Typ = @p0 AND EXISTS (SELECT u.ID " + UMS + ")", ZUSATZ_AUFTEILUNG);
        }

        /// <summary>
        /// Liest die Umsätze des Kontos KontoID (0: der Konten der Auswahl, ohne Auswahl aller
        /// Konten) von dVon bis dBis. bAuswertung nimmt nur Umsätze, die für die Auswertung
        /// aktiviert sind, nach ihrem Auswertungsdatum, sonst alle nach dem Buchungsdatum. Falsch,
        /// wenn es keine gibt.
        /// </summary>
        public static bool OpenUmsatzRecordset(int KontoID, DateTime dVon, DateTime dBis, bool bAuswertung)
        {
            if (gRsUms != null) gRsUms.Close();
            if (gRsZusatz != null) gRsZusatz.Close();
            gbAuswDatum = bAuswertung;

            string sDatum = bAuswertung ? "AuswDatum" : "Buchungsdatum";
            string sWo = " WHERE KontoID IN (" + KontoIDListe(KontoID) + ") AND " + sDatum + " <> '' AND "
                + sDatum + " >= @p0 AND " + sDatum + " <= @p1";
            string sVon = MibelixProcs.ConvDate2Hbci(dVon);
            string sBis = MibelixProcs.ConvDate2Hbci(dBis);
            gRsUms = new RecordSet("SELECT * FROM Umsätze" + sWo + " ORDER BY " + sDatum + ", ID", gDB, sVon, sBis);
            gRsZusatz = new RecordSet("SELECT * FROM UmsZusatz" + sWo + " AND Typ = @p2 ORDER BY KontoID, BuchungsID, ID", gDB, sVon, sBis, ZUSATZ_AUFTEILUNG);

            if (gRsUms.RecordCount > 0) return true;
            if (bAuswertung && gbLoad) Meldung("In diesem Zeitraum gibt es keine Umsätze!");
            return false;
        }

        /// <summary>
        /// Die Konten, deren Umsätze der Benutzer sehen darf, durch Komma getrennt: KontoID oder
        /// die der Auswahl, ohne Auswahl alle; "0", wenn keines bleibt.
        /// </summary>
        internal static string KontoIDListe(int KontoID)
        {
            List<int> lIDs = AuswahlKontoIDs(KontoID);
            StringBuilder sb = new StringBuilder();
            foreach (int id in lIDs)
            {
                if (sb.Length > 0) sb.Append(',');
                sb.Append(id);
            }
            return sb.Length > 0 ? sb.ToString() : "0";
        }

        internal static List<int> AuswahlKontoIDs(int KontoID)
        {
            List<int> lIDs = new List<int>();
            if (KontoID > 0) lIDs.Add(KontoID);
            else if (gAusw != null && gAusw.Konten.Count > 0)
            {
                foreach (clsKonto k in gAusw.Konten) lIDs.Add(k.KontoID);
            }
            else if (gKonten != null)
            {
                foreach (KontoDaten k in gKonten.Items) lIDs.Add(k.KontoID);
            }
            lIDs.RemoveAll(id => gKonten != null && gKonten.ItemByID(id) != null && !gKonten.ItemByID(id).HasRightUms);
            return lIDs;
        }

        /// <summary>
        /// Setzt dVon und dBis der Auswahl aus ihrem Zeitraum, bezogen auf dHeute; ein freier
        /// Zeitraum bleibt, nur "bis heute" (BisString) endet heute. AktMonth lässt die letzten
        /// 12 Monate mit dem laufenden Monat enden, sonst mit dem vorigen.
        /// </summary>
        public static void SetzeZeitraum(AuswData a, DateTime dHeute)
        {
            DateTime dMonat = new DateTime(dHeute.Year, dHeute.Month, 1);
            DateTime dQuartal = new DateTime(dHeute.Year, (dHeute.Month - 1) / 3 * 3 + 1, 1);
            switch (a.Bereich)
            {
                case eBereich.AktMonat:
                    a.dVon = dMonat; a.dBis = dMonat.AddMonths(1).AddDays(-1);
                    break;
                case eBereich.Vormonat:
                    a.dVon = dMonat.AddMonths(-1); a.dBis = dMonat.AddDays(-1);
                    break;
                case eBereich.AktQuartal:
                    a.dVon = dQuartal; a.dBis = dQuartal.AddMonths(3).AddDays(-1);
                    break;
                case eBereich.AktJahr:
                    a.dVon = new DateTime(dHeute.Year, 1, 1); a.dBis = new DateTime(dHeute.Year, 12, 31);
                    break;
                case eBereich.Vorjahr:
                    a.dVon = new DateTime(dHeute.Year - 1, 1, 1); a.dBis = new DateTime(dHeute.Year - 1, 12, 31);
                    break;
                case eBereich.Letzte12Monate:
                    DateTime dEnde = a.AktMonth ? dMonat.AddMonths(1) : dMonat;
                    a.dVon = dEnde.AddMonths(-12); a.dBis = dEnde.AddDays(-1);
                    break;
                default:
                    if (a.BisString == AuswData.BIS_HEUTE) a.dBis = dHeute;
                    break;
            }
        }

        /// <summary>
        /// Rechnet die Auswahl gAusw ohne Assistent: Zeitraum, Umsätze lesen, Berechnung. Falsch,
        /// wenn es nichts zu zeigen gibt.
        /// </summary>
        public static bool Auswerten()
        {
            SetzeZeitraum(gAusw, DateTime.Today);
            UpdateUmsZusatz();
            if (gAusw.Variante != eVariante.Kontostand && !OpenUmsatzRecordset(gAusw.KontoID, gAusw.dVon, gAusw.dBis, true))
                return false;
            return Berechnung.DoAuswertung(true);
        }

        /// <summary>
        /// Schreibt das Aussehen der Grafik des Assistenten in gAusw.GraphSettings.
        /// </summary>
        public static void GetChartLookAndFeel()
        {
            if (gfrmAusw == null) return;
            gAusw.GraphSettings = gfrmAusw.GetChart().LookAndFeel(gAusw);
        }

        internal static void Meldung(string sText)
        {
            MessageBox.Show(sText, "Auswertung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}

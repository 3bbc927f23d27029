using System;
using System.Collections.Generic;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Daten.Typ der Zeilen mit Auswertungen: gespeicherte, Startauswertungen (Grafik auf der
    /// Übersichtsseite) und die offenen der letzten Sitzung.
    /// </summary>
    public enum EDatenTyp
    {
        AuswertungLocal = 30,
        StartAuswertungLocal = 31,
        SitzungAuswertung = 997
    }

    /// <summary>
    /// Eine Zeile der Kontenliste des Assistenten; die gewählten bilden AuswData.Konten.
    /// </summary>
    public class clsKonto
    {
        public int KontoID { get; set; }
        public string Name { get; set; } = "";
        public bool isChecked { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Die offenen Auswertungen der Seite Auswertungen (gListAusw, die gewählte gAktAusw, 1 für
    /// die erste) und die Texte der Liste der gespeicherten Auswertungen.
    /// </summary>
    public static class clsAuswertung
    {
        public static List<AuswData> gListAusw = new List<AuswData>();
        public static int gAktAusw = 0;
        public static List<string> gAusCol = new List<string>();
        public static List<string> gAusName = new List<string>();
        public static List<string> gGeladeneAusw = new List<string>();

        /// <summary>
        /// Die Konten einer gespeicherten Auswertung ("3:8:") als Text: ihre Namen, soweit die
        /// Konten bekannt sind, ohne Konten "Alle Konten".
        /// </summary>
        public static string GetKonto(string sKonten)
        {
            string[] sIDs = (sKonten ?? "").Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (sIDs.Length == 0) return "Alle Konten";
            List<string> lNamen = new List<string>();
            foreach (string id in sIDs)
            {
                KontoDaten k = Global.gKonten == null ? null : Global.gKonten.ItemByID(id.StringToInt());
                if (k != null) lNamen.Add(k.ToString());
            }
            if (lNamen.Count == sIDs.Length) return string.Join(", ", lNamen);
            return sIDs.Length == 1 ? "1 Konto" : sIDs.Length.ToString() + " Konten";
        }

        public static string GetVariant(string sVariante)
        {
            switch ((Global.eVariante)sVariante.StringToInt())
            {
                case Global.eVariante.Ein: return "Einnahmen";
                case Global.eVariante.Aus: return "Ausgaben";
                case Global.eVariante.EinAus: return "Einnahmen/Ausgaben";
                case Global.eVariante.Kontostand: return "Kontostand";
                case Global.eVariante.KategorieVergleich: return "Kategorien-Vergleich";
                case Global.eVariante.KategorieUmsätze: return "Kategorien mit Buchungen";
                case Global.eVariante.EmpfängerVergleich: return "Empfänger-Vergleich";
                case Global.eVariante.EmpfängerUmsätze: return "Empfänger mit Buchungen";
                case Global.eVariante.MIBELIX_UMSAETZE: return "Umsätze";
            }
            return "";
        }

        public static string GetZusammenfassung(string sDarstellung)
        {
            switch ((Global.eDarstellung)sDarstellung.StringToInt())
            {
                case Global.eDarstellung.Jahr: return "jährlich";
                case Global.eDarstellung.Quartal: return "quartalsweise";
                case Global.eDarstellung.Monat: return "monatlich";
            }
            return "gesamt";
        }

        /// <summary>
        /// Der Zeitraum als Text: sein Name oder von - bis (JJJJMMTT).
        /// </summary>
        public static string GetZeitraum(string sBereich, string sVon, string sBis)
        {
            switch ((Global.eBereich)sBereich.StringToInt())
            {
                case Global.eBereich.AktMonat: return "aktueller Monat";
                case Global.eBereich.Vormonat: return "Vormonat";
                case Global.eBereich.AktQuartal: return "aktuelles Quartal";
                case Global.eBereich.AktJahr: return "aktuelles Jahr";
                case Global.eBereich.Vorjahr: return "Vorjahr";
                case Global.eBereich.Letzte12Monate: return "letzte 12 Monate";
            }
            return MibelixProcs.ConvHbci2DateString(sVon) + " - " + MibelixProcs.ConvHbci2DateString(sBis);
        }

        /// <summary>
        /// Die Höhe der Grafik der gespeicherten Auswertung (Daten.Flag), 0 ohne.
        /// </summary>
        public static double GetSplitterPos(int ID)
        {
            if (Global.gDB == null) return 0;
            using (RecordSet rs = new RecordSet("SELECT Flag FROM Daten WHERE ID = @p0", Global.gDB, ID))
            {
                return rs.EOF ? 0 : rs.GetLong("Flag");
            }
        }
    }
}

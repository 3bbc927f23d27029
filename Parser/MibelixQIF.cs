/*
 * Reads QIF text line by line into a list of MibelixUmsatz. The first letter of a line picks the
 * field, the rest is its value, and a '^' line closes the current transaction. A transaction
 * object is created by its first field line and carried across lines until then. Amounts are
 * always tagged EUR, and unreadable dates or amounts are logged without stopping the parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Liest Umsätze im Quicken Interchange Format (QIF): je Buchung die Zeilen D (Datum),
    /// T/U (Betrag), P (Empfänger), M (Memo), N (Nummer), L (Kategorie), abgeschlossen mit ^.
    /// Ein Datum oder Betrag, der sich nicht lesen lässt, meldet der Logger als Fehler.
    /// </summary>
    public class MibelixQIF
    {
        /// <summary>
        /// Day-first formats use dots; month-first formats use slashes or the apostrophe year form,
        /// so a slash date is always read month first.
        /// </summary>
        private static readonly string[] aFormate = { "dd.MM.yyyy", "dd.MM.yy", "d.M.yyyy", "MM/dd/yyyy", "M/d/yyyy", "MM/dd/yy", "M/d/yy", "M/d'yy", "M/d' yy", "yyyy-MM-dd" };

        public List<MibelixUmsatz> Umsaetze { get; } = new List<MibelixUmsatz>();

        public MibelixQIF(string sText)
        {
            Logger.Clear();
            MibelixUmsatz u = null;
            int iZeile = 0;
            foreach (string z in (sText ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                iZeile++;
                string s = z.Trim();
                // Blank lines and header lines starting with '!' are skipped without starting a
                // transaction.
                if (s.Length == 0 || s.StartsWith("!")) continue;
                if (s == "^")
                {
                    // A '^' with no field lines before it adds nothing.
                    if (u != null) Umsaetze.Add(u);
                    u = null;
                    continue;
                }
                // Any other non-empty line starts a transaction, even one whose letter the switch
                // ignores.
                if (u == null) u = new MibelixUmsatz();
                string sWert = s.Substring(1).Trim();
                switch (s[0])
                {
                    case 'D':
                        DateTime d;
                        if (DateTime.TryParseExact(sWert, aFormate, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                        {
                            u.Buchungsdatum = MibelixProcs.ConvDate2Hbci(d);
                            u.Wertstellungsdatum = u.Buchungsdatum;
                        }
                        else Logger.WriteLog("QIF: Datum in Zeile " + iZeile.ToString() + " nicht lesbar: " + sWert, true);
                        break;
                    case 'T':
                    case 'U':
                        // US-Schreibweise "1,234.56" oder deutsche "1.234,56"
                        string sBetrag = sWert.Contains(",") && sWert.Contains(".") && sWert.IndexOf(',') < sWert.IndexOf('.') ? sWert.Replace(",", "") : sWert;
                        double dBetrag = MibelixProcs.BetragWert(sBetrag);
                        // A zero result counts as unreadable only if something besides zeros,
                        // separators, signs and spaces was given: "0.00" passes silently, while
                        // "abc" is logged.
                        if (dBetrag == 0 && sBetrag.Trim('0', '.', ',', '-', '+', ' ') != "")
                            Logger.WriteLog("QIF: Betrag in Zeile " + iZeile.ToString() + " nicht lesbar: " + sWert, true);
                        u.Betrag.Kennung = dBetrag < 0 ? "D" : "C";
                        u.Betrag.Wert = MibelixProcs.Betrag2String(Math.Abs(dBetrag));
                        u.Betrag.Waehrung = "EUR";
                        break;
                    case 'P':
                        u.Name.Add(sWert);
                        break;
                    case 'M':
                        u.VWZ.Add(sWert);
                        break;
                    case 'N':
                        u.Referenz = sWert;
                        break;
                    case 'L':
                        u.Buchungstext = sWert;
                        break;
                }
            }
            // A trailing transaction without a closing '^' is kept only if it has a date, whereas
            // '^' adds one regardless.
            if (u != null && u.Buchungsdatum != "") Umsaetze.Add(u);
            foreach (MibelixUmsatz x in Umsaetze)
            {
                // Logs one error per stored transaction that never got a readable date.
                if (x.Buchungsdatum == "") Logger.WriteLog("QIF: Buchung ohne Datum", true);
            }
        }
    }
}

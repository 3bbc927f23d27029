/*
 * Turns Global.gAusw and the rows already read into Global.gRsUms and Global.gRsZusatz into the
 * AuswTabelle stored in Global.gErgebnis. DoAuswertung first derives the column start dates and
 * titles. For the Kontostand variant it then works each account's balance backwards from its
 * stored Saldo; for the other variants it filters the transactions and sums them into rows keyed
 * by account plus category, payee or income/expense. Rows are created on demand through Zeile,
 * which also records each row's sort key. Optional empty rows and parent-category totals are added
 * before the rows are sorted and the sum row appended. For the non-balance variants the recordsets
 * must already be opened, or LeseUmsaetze finds nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Rechnet die Auswahl Global.gAusw: die Umsätze aus Global.gRsUms nach der Variante in Zeilen
    /// (Kategorien, Empfänger, Einnahmen/Ausgaben) und nach der Darstellung in Spalten (Zeiträume)
    /// summiert; der Kontostand aus den Salden der Konten. Das Ergebnis steht in Global.gErgebnis.
    /// </summary>
    public static class Berechnung
    {
        /// <summary>
        /// Each of these two strings serves both as the row-key suffix and as the row name; Zeile
        /// tells the two apart by the key's ending.
        /// </summary>
        private const string EINNAHMEN = "Einnahmen";
        private const string AUSGABEN = "Ausgaben";

        /// <summary>
        /// Rechnet die Auswertung; falsch, wenn es nichts zu zeigen gibt (bStill: ohne Meldung).
        /// </summary>
        public static bool DoAuswertung(bool bStill)
        {
            AuswData a = Global.gAusw;
            AuswTabelle t = new AuswTabelle();
            t.AnzeigeUms = a.AnzeigeUms;
            t.Notizen = a.Notizen;
            t.Durchschnitt = a.Variante == Global.eVariante.KategorieVergleich;
            // Parent-category totals apply only to variants that count by category.
            t.HauptKatSumme = a.HauptKatSumme && IsKategorie(a.Variante);
            t.Titel = IsKategorie(a.Variante) ? "Kategorien" : IsEmpfaenger(a.Variante) ? "Empfänger"
                : a.Variante == Global.eVariante.Kontostand ? "Konto" : "Art";

            // Zeitraeume fills t.Spalten as it goes, so each title sits at the same index as its
            // start date in lStart.
            List<DateTime> lStart = Zeitraeume(a, t.Spalten);
            bool bDaten = a.Variante == Global.eVariante.Kontostand ? Kontostand(a, t, lStart) : Summiere(a, t, lStart);

            // The description and the table are set even when nothing counts, so callers always
            // get a table, possibly with only a sum row.
            a.VariantenString = Beschreibung(a);
            Global.gErgebnis = t;
            if (!bDaten && !bStill) Global.Meldung("Für diese Auswahl gibt es keine Umsätze!");
            return bDaten;
        }

        /// <summary>
        /// Variante, Darstellung und Zeitraum als Überschrift.
        /// </summary>
        public static string Beschreibung(AuswData a)
        {
            string s = clsAuswertung.GetVariant(((int)a.Variante).ToString());
            // With individual transactions shown, Zeitraeume forces a single column, so the
            // grouping is left out of the heading.
            if (!a.AnzeigeUms) s += ", " + clsAuswertung.GetZusammenfassung(((int)a.Darstellung).ToString());
            return s + ", " + clsAuswertung.GetZeitraum(((int)a.Bereich).ToString(), MibelixProcs.ConvDate2Hbci(a.dVon), MibelixProcs.ConvDate2Hbci(a.dBis));
        }

        /// <summary>
        /// Varianten, die nach Kategorien zählen; bei ihnen zählen die Teile einer Splitbuchung
        /// mit ihrer eigenen Kategorie.
        /// </summary>
        private static bool IsKategorie(Global.eVariante v)
        {
            return v == Global.eVariante.Ein || v == Global.eVariante.Aus
                || v == Global.eVariante.KategorieVergleich || v == Global.eVariante.KategorieUmsätze;
        }

        private static bool IsEmpfaenger(Global.eVariante v)
        {
            return v == Global.eVariante.EmpfängerVergleich || v == Global.eVariante.EmpfängerUmsätze;
        }

        #region Zeiträume
        /// <summary>
        /// Der Beginn jedes Zeitraums von dVon bis dBis nach der Darstellung (die Varianten mit
        /// Buchungen haben einen); die Überschriften ("2024", "Q1-2024", "01-2024") kommen nach lTitel.
        /// </summary>
        private static List<DateTime> Zeitraeume(AuswData a, List<string> lTitel)
        {
            List<DateTime> l = new List<DateTime>();
            // Showing transactions forces one Gesamt column whatever the chosen grouping.
            Global.eDarstellung d = a.AnzeigeUms ? Global.eDarstellung.Gesamt : a.Darstellung;
            DateTime dBeginn = a.dVon.Date;
            // The Count check guarantees at least one column even when dVon lies after dBis.
            while (dBeginn <= a.dBis.Date || l.Count == 0)
            {
                l.Add(dBeginn);
                switch (d)
                {
                    case Global.eDarstellung.Jahr:
                        // Only the first column starts at dVon; each later one starts on the first
                        // day of its year, quarter or month.
                        lTitel.Add(dBeginn.Year.ToString());
                        dBeginn = new DateTime(dBeginn.Year + 1, 1, 1);
                        break;
                    case Global.eDarstellung.Quartal:
                        // Zero-based quarter; for month 8, q = 2, the title is "Q3-…", and the
                        // next start is month 7 plus three months, i.e. October 1. From month 11
                        // it rolls to January 1 of the next year.
                        int q = (dBeginn.Month - 1) / 3;
                        lTitel.Add("Q" + (q + 1).ToString() + "-" + dBeginn.Year.ToString());
                        dBeginn = new DateTime(dBeginn.Year, q * 3 + 1, 1).AddMonths(3);
                        break;
                    case Global.eDarstellung.Monat:
                        lTitel.Add(dBeginn.ToString("MM-yyyy", CultureInfo.InvariantCulture));
                        dBeginn = new DateTime(dBeginn.Year, dBeginn.Month, 1).AddMonths(1);
                        break;
                    default:
                        lTitel.Add("Gesamt");
                        // MaxValue.Date lies past dBis, so the loop ends after this single column.
                        dBeginn = DateTime.MaxValue.Date;
                        break;
                }
            }
            return l;
        }

        /// <summary>
        /// Die Spalte des Datums (JJJJMMTT): der letzte Zeitraum, der vorher beginnt.
        /// </summary>
        private static int Spalte(List<DateTime> lStart, string sDatum)
        {
            // Walks back from the last column to the first one whose start is not after the date.
            // With starts at the first of months 1, 2 and 3, a mid-month-2 date stops at i = 1. A
            // date before every start still lands in column 0, because i never drops below 0.
            DateTime d = MibelixProcs.ConvHbci2Date(sDatum);
            int i = lStart.Count - 1;
            while (i > 0 && lStart[i] > d) i--;
            return i;
        }
        #endregion

        #region Summen
        /// <summary>
        /// Summiert die Umsätze in die Zeilen der Variante, dazu die Summenzeilen. Falsch, wenn
        /// kein Umsatz zählt.
        /// </summary>
        private static bool Summiere(AuswData a, AuswTabelle t, List<DateTime> lStart)
        {
            int n = lStart.Count;
            Dictionary<string, AuswZeile> dZeilen = new Dictionary<string, AuswZeile>();
            // Row → sort key, kept apart from the display name, which may carry an account suffix
            // or a placeholder.
            Dictionary<AuswZeile, string> dSort = new Dictionary<AuswZeile, string>();
            List<AuswUmsatz> lUms = LeseUmsaetze(a);
            double[] dGesamt = new double[n];

            foreach (AuswUmsatz u in lUms)
            {
                // The column is stored on the transaction for HauptKategorien to reuse later.
                u.Spalte = Spalte(lStart, u.Datum);
                string sSchluessel = Schluessel(a, u);
                AuswZeile z = Zeile(a, dZeilen, dSort, sSchluessel, u.KontoID, u.Kategorie, u.Name, n);
                z.Werte[u.Spalte] += u.Betrag;
                z.Umsaetze.Add(u);
                // Signed amounts, so for EinAus this total is the net result, which is shown as
                // Saldo.
                dGesamt[u.Spalte] += u.Betrag;
            }

            // Empty rows are added after the real ones, so existing keys are reused rather than
            // replaced.
            LeereZeilen(a, dZeilen, dSort, n);
            // Runs before sorting, so parent rows added here are sorted too; it never touches
            // dGesamt, so the sum row is not counted twice.
            if (t.HauptKatSumme) HauptKategorien(a, dZeilen, dSort, n);

            List<AuswZeile> lZeilen = new List<AuswZeile>(dZeilen.Values);
            // Ordinal order on the upper-cased keys set in Zeile.
            lZeilen.Sort((x, y) => string.CompareOrdinal(dSort[x], dSort[y]));
            t.Zeilen.AddRange(lZeilen);

            if (a.Variante != Global.eVariante.EinAus)
                t.Zeilen.Add(new AuswZeile { Name = "Summe", IsSumme = true, Werte = dGesamt });
            else if (!a.NoSaldo)
                t.Zeilen.Add(new AuswZeile { Name = "Saldo", IsSumme = true, Werte = dGesamt });
            // True only if at least one transaction counted; rows from LeereZeilen alone do not
            // count as data.
            return lUms.Count > 0;
        }

        /// <summary>
        /// Die Zeile, in die der Umsatz zählt: Kategorie, Empfänger oder Einnahmen/Ausgaben, mit
        /// EinzelKto je Konto.
        /// </summary>
        private static string Schluessel(AuswData a, AuswUmsatz u)
        {
            // With EinzelKto, account 5 and category 12 give "5|12"; without it, "0|12".
            // LeereZeilen builds its keys the same way.
            string s = a.EinzelKto ? u.KontoID.ToString() + "|" : "0|";
            if (IsKategorie(a.Variante)) return s + u.Kategorie.ToString();
            if (IsEmpfaenger(a.Variante)) return s + u.Name;
            // An amount of zero goes to income.
            return s + (u.Betrag >= 0 ? EINNAHMEN : AUSGABEN);
        }

        private static AuswZeile Zeile(AuswData a, Dictionary<string, AuswZeile> dZeilen, Dictionary<AuswZeile, string> dSort,
            string sSchluessel, int KontoID, int iKat, string sEmpf, int n)
        {
            AuswZeile z;
            // The first call for a key decides the row's name and sort key.
            if (dZeilen.TryGetValue(sSchluessel, out z)) return z;

            z = new AuswZeile { Werte = new double[n] };
            string sSort;
            if (IsKategorie(a.Variante))
            {
                z.ID = iKat;
                z.Name = KategorieName(iKat);
                sSort = KategoriePfad(iKat);
                // The level is the number of colons in the category path, so "A:B:C" gives 2 and
                // "(unbekannt)" gives 0.
                z.Ebene = sSort.Split(':').Length - 1;
            }
            else if (IsEmpfaenger(a.Variante))
            {
                // A blank payee is shown as "(ohne Name)" but sorts under "", so it comes first.
                z.Name = sEmpf.Length > 0 ? sEmpf : "(ohne Name)";
                sSort = sEmpf;
            }
            else
            {
                z.Name = sSchluessel.EndsWith(EINNAHMEN) ? EINNAHMEN : AUSGABEN;
                // Income always sorts before expenses.
                sSort = z.Name == EINNAHMEN ? "0" : "1";
            }
            if (a.EinzelKto)
            {
                z.KontoID = KontoID;
                KontoDaten k = Global.gKonten == null ? null : Global.gKonten.ItemByID(KontoID);
                z.Name += " (" + (k == null ? KontoID.ToString() : k.ToString()) + ")";
                int iPos = Global.gKonten == null ? 0 : Global.gKonten.Items.IndexOf(k);
                // The account's position in Global.gKonten, padded to six digits, groups the rows
                // by account in list order before the row's own key.
                sSort = iPos.ToString("D6") + "|" + sSort;
            }
            dZeilen[sSchluessel] = z;
            // Upper-cased so that the ordinal sort ignores case.
            dSort[z] = sSort.ToUpperInvariant();
            return z;
        }

        /// <summary>
        /// NullAnzeigen: auch Zeilen ohne Umsätze, für die gewählten (ohne Wahl alle) Kategorien
        /// oder Empfänger; Einnahmen und Ausgaben stehen immer da.
        /// </summary>
        private static void LeereZeilen(AuswData a, Dictionary<string, AuswZeile> dZeilen, Dictionary<AuswZeile, string> dSort, int n)
        {
            // Without EinzelKto there is just the single prefix "0|".
            List<int> lKonten = a.EinzelKto ? Global.AuswahlKontoIDs(a.KontoID) : new List<int> { 0 };
            foreach (int KontoID in lKonten)
            {
                string s = KontoID.ToString() + "|";
                if (a.Variante == Global.eVariante.EinAus)
                {
                    // EinAus always has both rows, whether or not NullAnzeigen is set.
                    Zeile(a, dZeilen, dSort, s + EINNAHMEN, KontoID, 0, "", n);
                    Zeile(a, dZeilen, dSort, s + AUSGABEN, KontoID, 0, "", n);
                }
                if (!a.NullAnzeigen) continue;
                if (IsKategorie(a.Variante))
                {
                    foreach (int iKat in GewaehlteKategorien(a)) Zeile(a, dZeilen, dSort, s + iKat.ToString(), KontoID, iKat, "", n);
                }
                else if (IsEmpfaenger(a.Variante))
                {
                    // Empty payee rows come only from names saved in the selection; with no names
                    // saved, none are added.
                    foreach (string sEmpf in a.AuswahlEmpf)
                        if (sEmpf.Length > 0) Zeile(a, dZeilen, dSort, s + sEmpf, KontoID, 0, sEmpf, n);
                }
            }
        }

        private static List<int> GewaehlteKategorien(AuswData a)
        {
            // Only the comparison and transaction variants use the saved category selection; Ein
            // and Aus always take every category that passes the filters below.
            bool bAuswahl = a.Variante == Global.eVariante.KategorieVergleich || a.Variante == Global.eVariante.KategorieUmsätze;
            if (bAuswahl && a.IsKatAuswahl) return new List<int>(a.AuswahlIDs);
            List<int> l = new List<int>();
            foreach (KategorieDaten k in Global.gKategorien.Items)
            {
                // Transfers are left out unless chosen. Ein keeps income categories only. Aus
                // drops income categories except ID 0, which both variants share.
                if (k.ID == Global.KAT_UMBUCHUNG && !a.Umbuchung) continue;
                if (a.Variante == Global.eVariante.Ein && !k.Einnahme) continue;
                if (a.Variante == Global.eVariante.Aus && k.Einnahme && k.ID != 0) continue;
                l.Add(k.ID);
            }
            return l;
        }

        /// <summary>
        /// HauptKatSumme: jede Hauptkategorie zeigt ihre Werte mit denen ihrer Unterkategorien;
        /// fehlt ihre Zeile, kommt sie dazu.
        /// </summary>
        private static void HauptKategorien(AuswData a, Dictionary<string, AuswZeile> dZeilen, Dictionary<AuswZeile, string> dSort, int n)
        {
            // Iterates over a copy, because Zeile adds parent rows to dZeilen inside the loop.
            foreach (KeyValuePair<string, AuswZeile> kv in new List<KeyValuePair<string, AuswZeile>>(dZeilen))
            {
                // Nur die eigenen Umsätze: die Zeile kann schon die einer Unterkategorie halten.
                AuswZeile z = kv.Value;
                List<AuswUmsatz> lEigene = z.Umsaetze.FindAll(u => u.Kategorie == z.ID);
                // Keeps the account prefix including the bar, e.g. "5|", so parent rows stay with
                // the same account.
                string sKonto = kv.Key.Substring(0, kv.Key.IndexOf('|') + 1);
                KategorieDaten k = Global.gKategorien.ItemById(z.ID);
                // Every ancestor up to the top level gets the amounts: with C under B under A, an
                // amount of 10 in column 0 of C adds 10 to both B and A.
                while (k != null && k.ParentID != 0)
                {
                    AuswZeile p = Zeile(a, dZeilen, dSort, sKonto + k.ParentID.ToString(), z.KontoID, k.ParentID, "", n);
                    foreach (AuswUmsatz u in lEigene) p.Werte[u.Spalte] += u.Betrag;
                    if (!a.AnzeigeUms) p.Umsaetze.AddRange(lEigene);
                    k = Global.gKategorien.ItemById(k.ParentID);
                }
            }
        }

        private static string KategorieName(int iKat)
        {
            string s = Global.gKategorien == null ? "" : Global.gKategorien.NameByID(iKat);
            return s.Length > 0 ? s : "(unbekannt)";
        }

        private static string KategoriePfad(int iKat)
        {
            string s = Global.gKategorien == null ? "" : Global.gKategorien.FullName(iKat);
            return s.Length > 0 ? s : "(unbekannt)";
        }
        #endregion

        #region Umsätze
        /// <summary>
        /// Die Umsätze aus Global.gRsUms, die die Auswahl zählt: Kostenstelle, Umbuchungen,
        /// Einnahmen oder Ausgaben, gewählte Kategorien oder Empfänger. Bei den Varianten nach
        /// Kategorien steht eine Splitbuchung für ihre Teile aus Global.gRsZusatz.
        /// </summary>
        private static List<AuswUmsatz> LeseUmsaetze(AuswData a)
        {
            List<AuswUmsatz> l = new List<AuswUmsatz>();
            bool bKat = IsKategorie(a.Variante);
            // Split parts are needed only when counting by category; the other variants count the
            // whole transaction.
            Dictionary<string, List<AuswUmsatz>> dTeile = bKat ? LeseTeile() : new Dictionary<string, List<AuswUmsatz>>();
            RecordSet rs = Global.gRsUms;
            // Without a recordset the list stays empty, and Summiere reports no data.
            if (rs == null) return l;

            // Rewinds first, since the recordset may have been read by an earlier calculation.
            rs.MoveFirst();
            while (!rs.EOF)
            {
                // A Kostenstelle of 0 or less applies no filter.
                if (a.Kostenstelle > 0 && rs.GetLong("Kostenstelle") != a.Kostenstelle)
                {
                    rs.MoveNext();
                    continue;
                }
                AuswUmsatz u = new AuswUmsatz();
                u.ID = rs.GetLong("ID");
                // A plain transaction is its own UmsID; split parts take their parent's ID below.
                u.UmsID = u.ID;
                u.KontoID = rs.GetLong("KontoID");
                // Uses the date column that OpenUmsatzRecordset filtered on.
                u.Datum = rs.GetValue(Global.gbAuswDatum ? "AuswDatum" : "Buchungsdatum");
                u.Kategorie = rs.GetLong("Kategorie");
                u.Name = ErsteZeile(rs.GetValue("Name"));
                u.Vwz = rs.GetValue("Vwz").Replace('\t', ' ');
                u.Notiz = rs.GetValue("Notiz");
                u.Betrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));

                List<AuswUmsatz> lTeile;
                string sKey = u.KontoID.ToString() + "|" + rs.GetValue("BuchungsID");
                // The key "KontoID|BuchungsID" matches LeseTeile. A split transaction whose parts
                // are not found counts as a whole.
                if (bKat && (rs.GetLong("EditStatus") & Global.EDIT_SPLIT) != 0 && dTeile.TryGetValue(sKey, out lTeile))
                {
                    foreach (AuswUmsatz teil in lTeile)
                    {
                        teil.UmsID = u.ID;
                        // Parts take the parent's date so they fall into the same column, and its
                        // name when they have none of their own.
                        teil.Datum = u.Datum;
                        if (teil.Name.Length == 0) teil.Name = u.Name;
                        // Each part is filtered on its own, so only parts in the chosen categories
                        // count.
                        if (Zaehlt(a, teil)) l.Add(teil);
                    }
                }
                else if (Zaehlt(a, u)) l.Add(u);
                rs.MoveNext();
            }
            return l;
        }

        /// <summary>
        /// Die Teile der Splitbuchungen aus Global.gRsZusatz je Konto und BuchungsID.
        /// </summary>
        private static Dictionary<string, List<AuswUmsatz>> LeseTeile()
        {
            Dictionary<string, List<AuswUmsatz>> d = new Dictionary<string, List<AuswUmsatz>>();
            RecordSet rs = Global.gRsZusatz;
            if (rs == null) return d;
            rs.MoveFirst();
            while (!rs.EOF)
            {
                AuswUmsatz u = new AuswUmsatz();
                u.ID = rs.GetLong("ID");
                u.IsZusatz = true;
                u.KontoID = rs.GetLong("KontoID");
                u.Kategorie = rs.GetLong("Kategorie");
                u.Name = ErsteZeile(rs.GetValue("Name"));
                u.Vwz = rs.GetValue("Vwz").Replace('\t', ' ');
                u.Notiz = rs.GetValue("Notiz");
                u.Betrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                string sKey = u.KontoID.ToString() + "|" + rs.GetValue("BuchungsID");
                // Groups the parts under their parent's key, in the recordset's order.
                if (!d.ContainsKey(sKey)) d[sKey] = new List<AuswUmsatz>();
                d[sKey].Add(u);
                rs.MoveNext();
            }
            return d;
        }

        private static bool Zaehlt(AuswData a, AuswUmsatz u)
        {
            // "(keine)" steht bei Ausgaben als -1.
            if (u.Kategorie == -1) u.Kategorie = 0;
            if (u.Kategorie == Global.KAT_UMBUCHUNG && !a.Umbuchung) return false;
            switch (a.Variante)
            {
                case Global.eVariante.Ein:
                    // Ein and Aus select by sign; an amount of zero passes neither.
                    return u.Betrag > 0;
                case Global.eVariante.Aus:
                    return u.Betrag < 0;
                case Global.eVariante.KategorieVergleich:
                case Global.eVariante.KategorieUmsätze:
                    // With no saved selection every category counts.
                    return !a.IsKatAuswahl || a.AuswahlIDs.Contains(u.Kategorie);
                case Global.eVariante.EmpfängerVergleich:
                case Global.eVariante.EmpfängerUmsätze:
                    return !a.IsEmpfAuswahl || a.AuswahlEmpf.Contains(u.Name);
            }
            // EinAus and Kontostand count every transaction that passes the transfer check.
            return true;
        }

        /// <summary>
        /// Name und Verwendungszweck halten mehrere Zeilen, durch Tab getrennt.
        /// </summary>
        private static string ErsteZeile(string s)
        {
            // For "A\tB" this returns "A"; a string with no tab is only trimmed.
            return s.Split('\t')[0].Trim();
        }
        #endregion

        #region Kontostand
        /// <summary>
        /// Der Stand jedes Kontos am Ende jedes Zeitraums: sein Saldo ohne die Umsätze, die
        /// danach gebucht sind; mit EinzelKto je Konto, dazu der Gesamtstand.
        /// </summary>
        private static bool Kontostand(AuswData a, AuswTabelle t, List<DateTime> lStart)
        {
            int n = lStart.Count;
            string[] sEnde = new string[n];
            for (int i = 0; i < n; i++)
                sEnde[i] = MibelixProcs.ConvDate2Hbci(i + 1 < n ? lStart[i + 1].AddDays(-1) : a.dBis);
            t.Stand = true;

            List<int> lKonten = Global.AuswahlKontoIDs(a.KontoID);
            // Accounts missing from Global.gKonten are dropped, since their saldo cannot be read.
            lKonten.RemoveAll(id => Global.gKonten.ItemByID(id) == null);
            Dictionary<int, double[]> dStand = new Dictionary<int, double[]>();
            foreach (int id in lKonten)
            {
                double dSaldo = MibelixProcs.BetragWert(Global.gKonten.ItemByID(id).Saldo);
                dStand[id] = new double[n];
                // Every column starts from the current balance; later bookings are subtracted
                // below.
                for (int i = 0; i < n; i++) dStand[id][i] = dSaldo;
            }

            using (RecordSet rs = new RecordSet("SELECT KontoID, Betrag, Buchungsdatum FROM Umsätze WHERE KontoID IN ("
                + Global.KontoIDListe(a.KontoID) + ") AND Buchungsdatum > @p0", Global.gDB, sEnde[0]))
            {
                while (!rs.EOF)
                {
                    double[] d;
                    // Rows for accounts not kept in dStand are skipped.
                    if (dStand.TryGetValue(rs.GetLong("KontoID"), out d))
                    {
                        string sDatum = rs.GetValue("Buchungsdatum");
                        double dBetrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                        for (int i = 0; i < n; i++)
                            if (string.CompareOrdinal(sDatum, sEnde[i]) > 0) d[i] -= dBetrag;
                    }
                    rs.MoveNext();
                }
            }

            double[] dGesamt = new double[n];
            foreach (int id in lKonten)
            {
                for (int i = 0; i < n; i++) dGesamt[i] += dStand[id][i];
                // Per-account rows appear only with EinzelKto; the Gesamt row is always added.
                if (a.EinzelKto)
                    t.Zeilen.Add(new AuswZeile { Name = Global.gKonten.ItemByID(id).ToString(), ID = id, KontoID = id, Werte = dStand[id] });
            }
            t.Zeilen.Add(new AuswZeile { Name = "Gesamt", IsSumme = true, Werte = dGesamt });
            // False when no account remains, even though the table still gets its Gesamt row.
            return lKonten.Count > 0;
        }
        #endregion
    }
}

/*
 * Reads import files into lists held in Global and writes them into the database. Lesen parses
 * every file by Global.gFormat and fills local lists: transactions, payment orders or generic CSV
 * rows. Only after all files succeed does it publish exactly one of these in Global, chosen by
 * Global.gImport. SchreibeUmsaetze, SchreibeAuftraege and SchreibeListe then read those Global
 * lists, so Lesen must run first. Parse problems are collected through Logger, and each public
 * step leaves its result or error text in Global.gsInfo for the caller to show or log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Exe.Classes;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Die Arbeit des Import-Assistenten ohne Oberfläche: Dateien nach Art (Global.gImport) und
    /// Format (Global.gFormat) lesen und die gelesenen Umsätze, Zahlungen und Listen in die
    /// Datenbank schreiben. Ergebnis und Fehler stehen danach in Global.gsInfo.
    /// </summary>
    public static class clsImport
    {
        /// <summary>
        /// Accepts an optional sign at either end and digits mixed with dots and commas, with at
        /// least one digit: "-1.234,56", "1234.56" and "12,00-" match, while "" or "abc" do not;
        /// the separators are not interpreted here but in MibelixProcs.BetragWert.
        /// </summary>
        private static readonly Regex rxBetrag = new Regex(@"^[+-]?[\d.,]*\d[\d.,]*[+-]?$");

        static clsImport()
        {
            // Registering the code pages provider makes Encoding.GetEncoding(1252) work on .NET
            // Core and later, where only a few encodings are built in; the static constructor runs
            // before any member of the class is first used.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        #region Lesen
        /// <summary>
        /// Liest die Dateien; eine Datei, die sich nicht lesen lässt, ergibt false und nichts
        /// Gelesenes (Global.gsInfo nennt den Fehler). profil gilt für CSV.
        /// </summary>
        public static bool Lesen(List<string> lDateien, clsProfil profil)
        {
            // Everything is collected in locals and copied to Global only at the end, so an early
            // return leaves Global with the nulls set below and no partial data.
            List<MibelixUmsatz> lUms = new List<MibelixUmsatz>();
            // Slot 0 takes Gutschriften and CSV payments, slot 1 Lastschriften; SchreibeAuftraege
            // and its Kennung choice rely on this order.
            List<MibelixAuftrag>[] aAuftr = new List<MibelixAuftrag>[] { new List<MibelixAuftrag>(), new List<MibelixAuftrag>() };
            List<MibelixPain> lPain = new List<MibelixPain>();
            List<Dictionary<string, string>> lZeilen = new List<Dictionary<string, string>>();
            // Vorschau.Zeigen checks each of these for null, so after a failed read the preview
            // stays empty.
            Global.gUmsaetze = null;
            Global.gAuftraege = null;
            Global.gPain = null;
            Global.gZeilen = null;
            Global.gsInfo = "";

            foreach (string sDatei in lDateien)
            {
                string sText;
                try
                {
                    // Without gbUTF8 the file is read as Windows-1252; a read failure returns at
                    // once and discards what earlier files produced.
                    sText = File.ReadAllText(sDatei, Global.gbUTF8 ? Encoding.UTF8 : Encoding.GetEncoding(1252));
                }
                catch (Exception ex)
                {
                    Global.gsInfo = "Die Datei '" + sDatei + "' kann nicht gelesen werden:" + Environment.NewLine + ex.Message;
                    return false;
                }
                switch (Global.gFormat)
                {
                    case Global.eFormat.MT940:
                        lUms.AddRange(new MibelixMT940(sText).Umsaetze);
                        break;
                    case Global.eFormat.CAMT:
                        lUms.AddRange(new MibelixCAMT(sText).Umsaetze);
                        break;
                    case Global.eFormat.QIF:
                        lUms.AddRange(new MibelixQIF(sText).Umsaetze);
                        break;
                    case Global.eFormat.OFX:
                        lUms.AddRange(new MibelixOFX(sText).Umsaetze);
                        break;
                    case Global.eFormat.XML:
                        MibelixPain pain = new MibelixPain(sText);
                        aAuftr[0].AddRange(pain.Gutschriften);
                        aAuftr[1].AddRange(pain.Lastschriften);
                        lPain.Add(pain);
                        break;
                    default:
                        // The profile is built once, on the first CSV file without a given
                        // profile, and reused for all later files.
                        if (profil == null) profil = new clsProfil(Global.gImport);
                        LeseCSV(new MibelixCSV(sText, profil.Trenner, profil.Kopfzeilen), profil, lUms, aAuftr[0], lZeilen);
                        break;
                }
                // Checked after each file: if Logger reports an error, the whole read fails with
                // the log text, even for a single bad CSV row.
                if (Logger.HasError)
                {
                    Global.gsInfo = "Die Datei '" + sDatei + "' enthält Fehler und wurde nicht importiert:" + Environment.NewLine + Logger.Log;
                    return false;
                }
            }
            // DepotUms shares the transaction list with Umsätze; every import type not named here
            // receives the CSV rows.
            switch (Global.gImport)
            {
                case Global.eImport.Umsätze:
                case Global.eImport.DepotUms:
                    Global.gUmsaetze = lUms;
                    break;
                case Global.eImport.Zahlung:
                    Global.gAuftraege = aAuftr;
                    Global.gPain = lPain;
                    break;
                default:
                    Global.gZeilen = lZeilen;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Die CSV-Zeilen nach der Zuordnung als Umsätze, Zahlungen oder Listenzeilen; Datum und
        /// Betrag, die sich nicht lesen lassen, meldet der Logger als Fehler.
        /// </summary>
        private static void LeseCSV(MibelixCSV csv, clsProfil p, List<MibelixUmsatz> lUms, List<MibelixAuftrag> lAuftr, List<Dictionary<string, string>> lZeilen)
        {
            // The counter starts at the number of header lines and is raised before each row, so
            // with one header line the first data row is reported as Zeile 2.
            int iZeile = p.Kopfzeilen;
            foreach (string[] z in csv.Zeilen)
            {
                iZeile++;
                switch (Global.gImport)
                {
                    case Global.eImport.Umsätze:
                    case Global.eImport.DepotUms:
                        MibelixUmsatz u = new MibelixUmsatz();
                        u.Buchungsdatum = Datum(p.Wert(z, "Buchungsdatum"), p, iZeile);
                        // A missing value date falls back to the booking date.
                        u.Wertstellungsdatum = p.Wert(z, "Wertstellungsdatum") != "" ? Datum(p.Wert(z, "Wertstellungsdatum"), p, iZeile) : u.Buchungsdatum;
                        double d = Betrag(p.Wert(z, "Betrag"), iZeile);
                        // The sign becomes the Kennung and only the absolute value is stored:
                        // "-12,50" gives D with "12,50"; zero counts as C.
                        u.Betrag.Kennung = d < 0 ? "D" : "C";
                        u.Betrag.Wert = MibelixProcs.Betrag2String(Math.Abs(d));
                        u.Betrag.Waehrung = p.Wert(z, "Währung") != "" ? p.Wert(z, "Währung") : "EUR";
                        if (p.Wert(z, "Name") != "") u.Name.Add(p.Wert(z, "Name"));
                        if (p.Wert(z, "Verwendungszweck") != "") u.VWZ.Add(p.Wert(z, "Verwendungszweck"));
                        // The IBAN column may also hold an old account number: two letters then
                        // two digits go to IBAN, anything else, including "", goes to Nummer.
                        if (Regex.IsMatch(p.Wert(z, "IBAN"), "^[A-Z]{2}\\d{2}")) u.GegenKonto.IBAN = p.Wert(z, "IBAN");
                        else u.GegenKonto.Nummer = p.Wert(z, "IBAN");
                        // Six leading capital letters mark a BIC; any other value is kept as BLZ.
                        if (Regex.IsMatch(p.Wert(z, "BIC"), "^[A-Z]{6}")) u.GegenKonto.BIC = p.Wert(z, "BIC");
                        else u.GegenKonto.BLZ = p.Wert(z, "BIC");
                        u.Buchungstext = p.Wert(z, "Buchungstext");
                        MibelixMT940.LeseSepa(u);
                        lUms.Add(u);
                        break;
                    case Global.eImport.Zahlung:
                        MibelixAuftrag a = new MibelixAuftrag();
                        a.Name = p.Wert(z, "Name");
                        a.Empfaenger = a.Name;
                        // Spaces are removed from the IBAN; the amount is stored without sign,
                        // because the list a payment lands in decides its direction.
                        a.GegenKonto.IBAN = p.Wert(z, "IBAN").Replace(" ", "");
                        a.GegenKonto.BIC = p.Wert(z, "BIC");
                        a.Betrag.Wert = MibelixProcs.Betrag2String(Math.Abs(Betrag(p.Wert(z, "Betrag"), iZeile)));
                        a.Betrag.Waehrung = "EUR";
                        a.Verwendungszweck = p.Wert(z, "Verwendungszweck");
                        // Empty optional dates stay "", which later loses every ordinal comparison
                        // in AusfDatum.
                        a.AusfDatum = p.Wert(z, "Ausführungsdatum") != "" ? Datum(p.Wert(z, "Ausführungsdatum"), p, iZeile) : "";
                        a.Mandatsref = p.Wert(z, "Mandatsreferenz");
                        a.DtOfSgntr = p.Wert(z, "Mandatsdatum") != "" ? Datum(p.Wert(z, "Mandatsdatum"), p, iZeile) : "";
                        a.EndToEndID = p.Wert(z, "EndToEndId");
                        // The check compares with the string "0,00", so an unreadable amount,
                        // which Betrag returns as 0, is caught here in that form together with an
                        // empty IBAN; the row is still added.
                        if (a.GegenKonto.IBAN == "" || a.Betrag.Wert == "0,00")
                            Logger.WriteLog("CSV: Zeile " + iZeile.ToString() + ": Zahlung ohne IBAN oder Betrag", true);
                        lAuftr.Add(a);
                        break;
                    default:
                        Dictionary<string, string> dZeile = new Dictionary<string, string>();
                        // Every profile field becomes a key, even when empty, so the lookups by
                        // name in SchreibeListe depend on clsProfil.Felder naming the same fields.
                        foreach (string sFeld in clsProfil.Felder(Global.gImport))
                        {
                            string sWert = p.Wert(z, sFeld);
                            // Fields whose names end in "datum", in any case, are turned into
                            // JJJJMMTT; numeric fields go through Betrag and back to text;
                            // Einnahmen becomes "1" for values such as "Ja" or "true" and "0" for
                            // anything else, including "".
                            if (sFeld.EndsWith("datum", StringComparison.OrdinalIgnoreCase) && sWert != "")
                                sWert = Datum(sWert, p, iZeile);
                            else if ((sFeld == "Betrag" || sFeld == "Saldo" || sFeld == "KursPreis" || sFeld == "Anzahl") && sWert != "")
                                sWert = MibelixProcs.Betrag2String(Betrag(sWert, iZeile));
                            else if (sFeld == "Einnahmen")
                                sWert = Regex.IsMatch(sWert, "^(1|j|ja|e|einnahme|einnahmen|true)$", RegexOptions.IgnoreCase) ? "1" : "0";
                            dZeile[sFeld] = sWert;
                        }
                        lZeilen.Add(dZeile);
                        break;
                }
            }
        }

        /// <summary>
        /// Ein Datum im Format der Zuordnung (oder TT.MM.JJ, JJJJ-MM-TT, JJJJMMTT) als JJJJMMTT.
        /// </summary>
        private static string Datum(string s, clsProfil p, int iZeile)
        {
            DateTime d;
            // The profile format is tried first, then the fixed fallbacks; single-digit day and
            // month are accepted only with a four-digit year.
            string[] aFormate = { p.Datumsformat, "dd.MM.yyyy", "dd.MM.yy", "yyyy-MM-dd", "yyyyMMdd", "d.M.yyyy" };
            if (DateTime.TryParseExact(s.Trim(), aFormate, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return MibelixProcs.ConvDate2Hbci(d);
            Logger.WriteLog("CSV: Zeile " + iZeile.ToString() + ": Datum nicht lesbar: " + s, true);
            // An unreadable date is logged as an error and returned as "", which callers store
            // unchanged.
            return "";
        }

        /// <summary>
        /// Ein Betrag ("-1.234,56", "1234.56", "12,00-"); 0 und ein Fehler im Logger, wenn es keiner ist.
        /// </summary>
        private static double Betrag(string s, int iZeile)
        {
            // Currency markers and spaces are stripped before the pattern test, so "1.234,56 €" is
            // checked as "1.234,56".
            s = s.Replace("€", "").Replace("EUR", "").Replace(" ", "");
            if (!rxBetrag.IsMatch(s))
            {
                Logger.WriteLog("CSV: Zeile " + iZeile.ToString() + ": Betrag nicht lesbar: " + s, true);
                return 0;
            }
            // A trailing minus is handled here: "12,00-" becomes -12; a leading sign is left for
            // BetragWert to parse.
            bool bMinus = s.EndsWith("-");
            double d = MibelixProcs.BetragWert(s.TrimEnd('-', '+'));
            return bMinus ? -d : d;
        }
        #endregion

        #region Schreiben
        /// <summary>
        /// Das Konto des Programms zu einem Konto aus einer Datei: gleiche IBAN, oder gleiche
        /// Kontonummer (ohne führende Nullen) bei gleicher oder fehlender BLZ; 0 ohne.
        /// </summary>
        public static int SucheKonto(Connection db, string sNummer, string sBLZ)
        {
            // Spaces are removed and letters upper-cased; a null or empty value returns 0 without
            // querying.
            string sNr = (sNummer ?? "").Replace(" ", "").ToUpperInvariant();
            if (sNr == "") return 0;
            // All accounts are scanned in recordset order and the first match wins.
            using (RecordSet rs = new RecordSet("SELECT ID, IBAN, KontoNummer, BLZ_Konto FROM Konten", db))
            {
                while (!rs.EOF)
                {
                    if (rs.GetValue("IBAN").Replace(" ", "").ToUpperInvariant() == sNr)
                        return rs.GetLong("ID");
                    // Leading zeros are ignored, so "0001234" matches "1234"; the empty-number
                    // test stops a value such as "000", which trims to "", from matching accounts
                    // that have no number; the BLZ is compared only when one is given.
                    if (rs.GetValue("KontoNummer").TrimStart('0') == sNr.TrimStart('0') && rs.GetValue("KontoNummer") != ""
                        && (string.IsNullOrEmpty(sBLZ) || rs.GetValue("BLZ_Konto") == sBLZ))
                        return rs.GetLong("ID");
                    rs.MoveNext();
                }
            }
            return 0;
        }

        private static int SucheKonto(Connection db, MibelixKonto k)
        {
            // The IBAN is tried first; only if no account has it is the number tried together with
            // the BLZ.
            int id = SucheKonto(db, k.IBAN, "");
            return id > 0 ? id : SucheKonto(db, k.Nummer, k.BLZ);
        }

        /// <summary>
        /// Ob jedes Konto, das die Umsätze nennen, im Programm steht.
        /// </summary>
        public static bool KontenGefunden(Connection db, List<MibelixUmsatz> lUms)
        {
            // Stops at the first unknown account; an empty list yields true.
            foreach (MibelixUmsatz u in lUms)
            {
                if (SucheKonto(db, u.Konto) == 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Schreibt Global.gUmsaetze in das Konto KontoID, mit bAutoKonto jeden in das Konto, das
        /// die Datei nennt. Mit Global.gbNoDelUmsTag bleiben die Umsätze von heute draußen.
        /// </summary>
        public static int SchreibeUmsaetze(Connection db, int KontoID, bool bAutoKonto)
        {
            Dictionary<int, List<MibelixUmsatz>> dKonten = new Dictionary<int, List<MibelixUmsatz>>();
            string sHeute = MibelixProcs.TodayHbci();
            int iGesamt = 0;
            foreach (MibelixUmsatz u in Global.gUmsaetze)
            {
                // JJJJMMTT strings sort like dates, so this ordinal test skips transactions booked
                // today or later.
                if (Global.gbNoDelUmsTag && string.CompareOrdinal(u.Buchungsdatum, sHeute) >= 0) continue;
                // With bAutoKonto each transaction is looked up on its own, and one without a
                // known account is skipped; otherwise all go to KontoID, and a KontoID of 0 or
                // less skips them all.
                int id = bAutoKonto ? SucheKonto(db, u.Konto) : KontoID;
                if (id <= 0) continue;
                if (!dKonten.ContainsKey(id)) dKonten[id] = new List<MibelixUmsatz>();
                dKonten[id].Add(u);
                iGesamt++;
            }
            int iNeu = 0;
            foreach (KeyValuePair<int, List<MibelixUmsatz>> kv in dKonten)
                iNeu += MibelixWriteToDB.WriteUmsaetze(kv.Key, kv.Value, db, null, Global.gDateiname);
            Global.gsInfo = iNeu.ToString() + " Umsätze wurden importiert.";
            // For example, 10 read, 2 skipped as today's, 8 handed over and 6 returned gives "6
            // imported", "2 already there" and "2 not taken".
            if (iGesamt > iNeu)
                Global.gsInfo += Environment.NewLine + (iGesamt - iNeu).ToString() + " Umsätze standen schon im Konto.";
            if (iGesamt < Global.gUmsaetze.Count)
                Global.gsInfo += Environment.NewLine + (Global.gUmsaetze.Count - iGesamt).ToString() + " Umsätze wurden nicht übernommen (heutige oder ohne Konto).";
            return iNeu;
        }

        /// <summary>
        /// Legt Global.gAuftraege als offene Aufträge an: einzeln, als Sammelauftrag je Konto und
        /// Art, oder (XML mit XMLPassThrough) jede Datei unverändert als Sammelauftrag. iTyp: 0
        /// SEPA (Lastschrift CORE), 1 Echtzeit (Lastschrift B2B). bLastCSV: die Zeilen einer
        /// CSV-Datei sind Lastschriften. sAusfDatum (JJJJMMTT) gilt, wo die Datei kein späteres
        /// nennt; eine Lastschrift ohne Gläubiger-ID bekommt die eigene. Danach wird eine
        /// XML-Datei nach den Optionen kopiert und gelöscht.
        /// </summary>
        public static int SchreibeAuftraege(Connection db, int KontoID, bool bAutoKonto, bool bSammel, bool bLastCSV, int iTyp, string sAusfDatum, string sKopiePfad, List<string> lDateien)
        {
            int n = 0;
            List<MibelixAuftrag>[] aListen = Global.gAuftraege;
            // CSV rows always land in slot 0; with bLastCSV they are moved to slot 1 behind an
            // empty slot 0, so they are written as Lastschriften.
            if (Global.gFormat == Global.eFormat.CSV && bLastCSV)
                aListen = new List<MibelixAuftrag>[] { new List<MibelixAuftrag>(), aListen[0] };

            // Passthrough writes one Aufträge row per XML file, keeping the file's XML in Memo and
            // creating no Sammelaufträge rows; a file holding both kinds is written only with its
            // Lastschriften.
            if (Global.gFormat == Global.eFormat.XML && Global.gOptions.XMLPassThrough)
            {
                for (int i = 0; i < Global.gPain.Count; i++)
                {
                    MibelixPain p = Global.gPain[i];
                    bool bLast = p.Lastschriften.Count > 0;
                    List<MibelixAuftrag> l = bLast ? p.Lastschriften : p.Gutschriften;
                    if (l.Count == 0) continue;
                    // Each row takes the current maximum ID plus one, read again before every
                    // insert.
                    int id = db.GetMax("ID", "Aufträge") + 1;
                    db.Execute("INSERT INTO Aufträge (ID, KontoID, Typ, Status, SendDirekt, Turnus, Kennung, Betrag, Währung, Name, AusfDatum, AuftragsID, Memo, Datum, Zeit) " +
                        "VALUES (@p0, @p1, 0, @p2, 1, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)",
                        id, Konto(db, KontoID, bAutoKonto, l[0]), Global.AuftragOffen, l.Count, Kennung(bLast, true, iTyp), Summe(l), l[0].Betrag.Waehrung,
                        i < lDateien.Count ? Path.GetFileName(lDateien[i]) : "", l[0].AusfDatum != "" ? l[0].AusfDatum : sAusfDatum, p.Descriptor, p.Xml,
                        MibelixProcs.TodayHbci(), MibelixProcs.NowHbci());
                    // The count adds the orders inside the file, not the one row written.
                    n += l.Count;
                }
            }
            else
            {
                for (int iListe = 0; iListe < 2; iListe++)
                {
                    bool bLast = iListe == 1;
                    if (bLast)
                    {
                        // The own creditor ID is loaded once and written into the order objects
                        // themselves, which are shared with Global.gAuftraege.
                        clsGlaeubigerID gid = new clsGlaeubigerID();
                        gid.Load(db);
                        foreach (MibelixAuftrag a in aListen[iListe])
                        {
                            if (a.GläubigerID == "") a.GläubigerID = gid.ID;
                        }
                    }
                    // Without bSammel each order gets its own row with SammelID 0 and Turnus 0.
                    if (!bSammel)
                    {
                        foreach (MibelixAuftrag a in aListen[iListe])
                        {
                            SchreibeAuftrag(db, Konto(db, KontoID, bAutoKonto, a), Kennung(bLast, false, iTyp), a, sAusfDatum, 0, 0);
                            n++;
                        }
                        continue;
                    }
                    // Ein Sammelauftrag je Konto
                    Dictionary<int, List<MibelixAuftrag>> dKonten = new Dictionary<int, List<MibelixAuftrag>>();
                    // Orders are grouped by their resolved account; with bAutoKonto unmatched
                    // orders fall back to KontoID and share its batch.
                    foreach (MibelixAuftrag a in aListen[iListe])
                    {
                        int id = Konto(db, KontoID, bAutoKonto, a);
                        if (!dKonten.ContainsKey(id)) dKonten[id] = new List<MibelixAuftrag>();
                        dKonten[id].Add(a);
                    }
                    foreach (KeyValuePair<int, List<MibelixAuftrag>> kv in dKonten)
                    {
                        // Each batch is named after the first file only, even when several files
                        // were read.
                        n += SchreibeSammel(db, kv.Key, Kennung(bLast, true, iTyp), Kennung(bLast, false, iTyp), kv.Value, sAusfDatum, lDateien.Count > 0 ? Path.GetFileName(lDateien[0]) : "");
                    }
                }
            }
            Global.gsInfo = n.ToString() + " Zahlungen wurden als offene Aufträge angelegt.";
            if (Global.gFormat == Global.eFormat.XML) Global.gsInfo += Aufraeumen(lDateien, sKopiePfad);
            return n;
        }

        private static int SchreibeSammel(Connection db, int KontoID, string sKennung, string sEinzel, List<MibelixAuftrag> l, string sAusfDatum, string sName)
        {
            // The loop leaves sAusfDatum as the latest of the option date and all order dates, and
            // the batch header takes currency, creditor ID and sequence from the first order.
            int idSammel = db.GetMax("ID", "Sammelaufträge") + 1;
            MibelixAuftrag a0 = l[0];
            foreach (MibelixAuftrag a in l) sAusfDatum = AusfDatum(a, sAusfDatum);
            db.Execute("INSERT INTO Sammelaufträge (ID, KontoID, Typ, Status, Anzahl, Kennung, Name, Währung, Betrag, AusfDatum, GläubigerID, Sequenz, Datum, Zeit) " +
                "VALUES (@p0, @p1, 0, 0, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
                idSammel, KontoID, l.Count, sKennung, "Import " + sName, a0.Betrag.Waehrung, Summe(l), sAusfDatum, a0.GläubigerID, a0.SequenceTyp,
                MibelixProcs.TodayHbci(), MibelixProcs.NowHbci());
            // Item IDs continue from the current maximum, raised once per item.
            int id = db.GetMax("ID", "SammelEinzel");
            foreach (MibelixAuftrag a in l)
            {
                id++;
                // The BIC goes into BLZ_Empf and the IBAN into Konto_Empf.
                db.Execute("INSERT INTO SammelEinzel (ID, SammelID, Kennung, BLZ_Empf, Konto_Empf, Name, Währung, Betrag, Vwz, TextSchl, Mandatsref, EndToEndId) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
                    id, idSammel, sEinzel, a.GegenKonto.BIC, a.GegenKonto.IBAN, a.Name, a.Betrag.Waehrung, a.Betrag.Wert, a.Verwendungszweck,
                    a.PurposeCode, Mandat(a), a.EndToEndID);
            }
            // Der Auftrag des Sammelauftrags, wie clsSammel.AuftragEinfügen ihn anlegt
            MibelixAuftrag sammel = new MibelixAuftrag();
            sammel.Name = "Import " + sName;
            sammel.Betrag.Wert = Summe(l);
            sammel.Betrag.Waehrung = a0.Betrag.Waehrung;
            sammel.GläubigerID = a0.GläubigerID;
            // The batch also gets one Aufträge row that links to it through SammelID, carries the
            // item count in Turnus and uses the batch Kennung.
            SchreibeAuftrag(db, KontoID, sKennung, sammel, sAusfDatum, idSammel, l.Count);
            return l.Count;
        }

        private static void SchreibeAuftrag(Connection db, int KontoID, string sKennung, MibelixAuftrag a, string sAusfDatum, int SammelID, int iTurnus)
        {
            // An empty currency is written as EUR.
            int id = db.GetMax("ID", "Aufträge") + 1;
            db.Execute("INSERT INTO Aufträge (ID, KontoID, Typ, Status, SammelID, Turnus, Kennung, EmpfKonto, EmpfBLZ, Betrag, Währung, Name, Vwz, AusfDatum, " +
                "TextSchl, GläubigerID, Mandatsref, EndToEndId, Datum, Zeit) VALUES (@p0, @p1, 0, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18)",
                id, KontoID, Global.AuftragOffen, SammelID, iTurnus, sKennung, a.GegenKonto.IBAN, a.GegenKonto.BIC, a.Betrag.Wert, a.Betrag.Waehrung != "" ? a.Betrag.Waehrung : "EUR",
                a.Name, a.Verwendungszweck, AusfDatum(a, sAusfDatum), a.PurposeCode, a.GläubigerID, Mandat(a), a.EndToEndID, MibelixProcs.TodayHbci(), MibelixProcs.NowHbci());
        }

        /// <summary>
        /// Das Ausführungsdatum der Datei, wo es nach sAusfDatum (dem der Seite Optionen) liegt.
        /// </summary>
        private static string AusfDatum(MibelixAuftrag a, string sAusfDatum)
        {
            // An ordinal compare of JJJJMMTT strings; an empty file date never wins, and an empty
            // option date loses to any file date.
            return string.CompareOrdinal(a.AusfDatum, sAusfDatum) > 0 ? a.AusfDatum : sAusfDatum;
        }

        /// <summary>
        /// Die Mandatsdaten einer Lastschrift, wie die Sender sie lesen: Referenz, Datum der
        /// Unterschrift und Sequenz, durch Tab getrennt; "" ohne Mandat.
        /// </summary>
        private static string Mandat(MibelixAuftrag a)
        {
            // An empty reference drops the date and sequence too, even when they are set.
            return a.Mandatsref == "" ? "" : a.Mandatsref + "\t" + a.DtOfSgntr + "\t" + a.SequenceTyp;
        }

        /// <summary>
        /// Die Auftragskennung: Überweisung HKCCS/HKCCM, Echtzeit HKIPZ/HKIPM, Lastschrift
        /// HKDSE/HKDME, B2B HKBSE/HKBME (einzeln/Sammel).
        /// </summary>
        private static string Kennung(bool bLast, bool bSammel, int iTyp)
        {
            // iTyp 1 picks the alternative codes; any other value gives the standard ones.
            if (bLast) return iTyp == 1 ? (bSammel ? "HKBME" : "HKBSE") : (bSammel ? "HKDME" : "HKDSE");
            return iTyp == 1 ? (bSammel ? "HKIPM" : "HKIPZ") : (bSammel ? "HKCCM" : "HKCCS");
        }

        private static int Konto(Connection db, int KontoID, bool bAutoKonto, MibelixAuftrag a)
        {
            // Unlike SchreibeUmsaetze, an order whose account is not found is not dropped but goes
            // to KontoID.
            int id = bAutoKonto ? SucheKonto(db, a.Konto) : 0;
            return id > 0 ? id : KontoID;
        }

        private static string Summe(List<MibelixAuftrag> l)
        {
            double d = 0;
            // Amounts are parsed, summed as double and formatted back to text.
            foreach (MibelixAuftrag a in l) d += MibelixProcs.BetragWert(a.Betrag.Wert);
            return MibelixProcs.Betrag2String(d);
        }

        /// <summary>
        /// Kopiert (XMLCopy) und löscht (XMLDelete) die importierten XML-Dateien; gibt die
        /// Meldungen dazu zurück.
        /// </summary>
        private static string Aufraeumen(List<string> lDateien, string sKopiePfad)
        {
            string s = "";
            foreach (string sDatei in lDateien)
            {
                try
                {
                    // A copy overwrites a file of the same name and creates the folder first;
                    // because copy and delete share one try, a failed copy skips the delete of
                    // that file.
                    if (Global.gOptions.XMLCopy && !string.IsNullOrEmpty(sKopiePfad))
                    {
                        Directory.CreateDirectory(sKopiePfad);
                        File.Copy(sDatei, Path.Combine(sKopiePfad, Path.GetFileName(sDatei)), true);
                    }
                    if (Global.gOptions.XMLDelete) File.Delete(sDatei);
                }
                catch (Exception ex)
                {
                    // Errors are collected per file, so one failure does not stop the remaining
                    // files.
                    s += Environment.NewLine + sDatei + ": " + ex.Message;
                }
            }
            return s;
        }

        /// <summary>
        /// Schreibt Global.gZeilen: Empfänger und Offene Posten als neue Zeilen, Mandate in den
        /// Empfänger mit gleicher Kontonummer (sonst neu), Kategorien ohne die vorhandenen, Depot
        /// als neuer Bestand des Kontos.
        /// </summary>
        public static int SchreibeListe(Connection db, int KontoID)
        {
            int n = 0;
            // All rows form one MibelixDepot, which is written as the holdings of KontoID.
            if (Global.gImport == Global.eImport.Depot)
            {
                MibelixDepot depot = new MibelixDepot();
                foreach (Dictionary<string, string> z in Global.gZeilen)
                {
                    depot.Bestand.Add(new MibelixDepot.Posten
                    {
                        WPName = z["WPName"], WKN = z["WKN"], ISIN = z["ISIN"], Anzahl = z["Anzahl"], KursPreis = z["KursPreis"],
                        KursWaehrung = z["KursWaehrung"], KursDatum = z["KursDatum"], Saldo = z["Saldo"], Waehrung = z["Waehrung"]
                    });
                }
                depot.WriteToDatabase(KontoID, db);
                n = depot.Bestand.Count;
            }
            else
            {
                foreach (Dictionary<string, string> z in Global.gZeilen)
                {
                    switch (Global.gImport)
                    {
                        case Global.eImport.Kategorien:
                            // Empty and already present category names are skipped via continue,
                            // which also skips n++, so the count includes only inserted
                            // categories.
                            if (z["Kategorie"] == "") continue;
                            using (RecordSet rs = new RecordSet("SELECT ID FROM Kategorien WHERE Kategorie = @p0", db, z["Kategorie"]))
                            {
                                if (!rs.EOF) continue;
                            }
                            db.Execute("INSERT INTO Kategorien (ID, Kategorie, Einnahmen) VALUES (@p0, @p1, @p2)",
                                db.GetMax("ID", "Kategorien") + 1, z["Kategorie"], MibelixProcs.StringToInt(z["Einnahmen"]));
                            break;
                        case Global.eImport.Mandat:
                            // All recipients with that account number are updated; only when there
                            // is no number or no row changed is a new recipient inserted with all
                            // fields.
                            if (z["KontoNummer"] != "" && db.Execute("UPDATE Empfänger SET Mandatsref = @p0, Datum = @p1 WHERE KontoNummer = @p2",
                                z["Mandatsref"], z["Datum"], z["KontoNummer"]) > 0)
                                break;
                            Einfuegen(db, "Empfänger", z, null, 0);
                            break;
                        case Global.eImport.OPOS:
                            Einfuegen(db, "OffeneUmsätze", z, "KontoID", KontoID);
                            break;
                        default:
                            Einfuegen(db, "Empfänger", z, null, 0);
                            break;
                    }
                    n++;
                }
            }
            Global.gsInfo = n.ToString() + " Einträge wurden importiert.";
            return n;
        }

        /// <summary>
        /// Eine Zeile mit den Feldern (Spalten der Tabelle) und der nächsten ID; Offene Posten
        /// tragen dazu Typ 5 (eImport.OPOS) und ihr Konto.
        /// </summary>
        private static void Einfuegen(Connection db, string sTabelle, Dictionary<string, string> z, string sKontoSpalte, int KontoID)
        {
            // Column names come from the row's keys in brackets and values go in as @p parameters,
            // so every key must be a column of the target table.
            List<string> lSp = new List<string> { "ID" };
            List<object> lWerte = new List<object> { db.GetMax("ID", sTabelle) + 1 };
            foreach (KeyValuePair<string, string> kv in z)
            {
                lSp.Add("[" + kv.Key + "]");
                lWerte.Add(kv.Value);
            }
            // Only when an account column is given are account and type appended, as done for
            // Offene Posten.
            if (sKontoSpalte != null)
            {
                lSp.Add(sKontoSpalte);
                lWerte.Add(KontoID);
                lSp.Add("Typ");
                lWerte.Add((int)Global.eImport.OPOS);
            }
            List<string> lPar = new List<string>();
            for (int i = 0; i < lWerte.Count; i++) lPar.Add("@p" + i.ToString());
            // Parameter names follow the order of lWerte, which matches the column list built
            // above.
            db.Execute("INSERT INTO [" + sTabelle + "] (" + string.Join(", ", lSp) + ") VALUES (" + string.Join(", ", lPar) + ")", lWerte.ToArray());
        }
        #endregion

        /// <summary>
        /// Die gespeicherten Importe, die clsAutoImport ohne Fenster ausführt: Zahlungen (Typ 3),
        /// deren Datei nach dem Import gelöscht wird (so läuft keine zweimal) und jetzt da ist.
        /// </summary>
        public static List<int> AutoImporte(Connection db)
        {
            List<int> l = new List<int>();
            using (RecordSet rs = new RecordSet("SELECT ID, Daten FROM Daten WHERE Typ = 120", db))
            {
                while (!rs.EOF)
                {
                    // The record holds tab-separated values; it needs more than nine fields, and
                    // the path at index 4 must exist at the time of the check.
                    string[] a = rs.GetValue("Daten").Split('\t');
                    if (a.Length > 9 && a[1] == "3" && a[9] == "1" && File.Exists(a[4])) l.Add(rs.GetLong("ID"));
                    rs.MoveNext();
                }
            }
            return l;
        }
    }
}

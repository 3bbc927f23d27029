/*
 * Reads OFX statement text into a list of MibelixUmsatz. Account, bank code and currency are taken
 * once from the whole text. Each STMTTRN block then becomes one transaction, and the ledger
 * balance, if present, is attached to the last one. Tag and Datum are small regex helpers used for
 * every field, so SGML files without closing tags read the same as XML ones. Transactions without
 * a readable date or amount are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Liest Umsätze im Open Financial Exchange (OFX 1.x SGML oder 2.x XML): je STMTTRN Datum
    /// (DTPOSTED, DTUSER), Betrag (TRNAMT), Name (NAME, PAYEE), Memo, FITID, Schecknummer; das
    /// Konto aus BANKACCTFROM, die Währung aus CURDEF und der Schlusssaldo aus LEDGERBAL.
    /// </summary>
    public class MibelixOFX
    {
        /// <summary>
        /// Lazy match of one transaction body. It ends at its closing tag or, in SGML where that
        /// tag may be missing, just before the next STMTTRN or the end of BANKTRANLIST; the
        /// lookaheads leave those unconsumed for the next match.
        /// </summary>
        private static readonly Regex rxBuchung = new Regex(@"<STMTTRN>(.*?)(</STMTTRN>|(?=<STMTTRN>)|(?=</BANKTRANLIST>))", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public List<MibelixUmsatz> Umsaetze { get; } = new List<MibelixUmsatz>();

        public MibelixOFX(string sText)
        {
            Logger.Clear();
            sText = sText ?? "";
            // Without an OFX element nothing is parsed and Umsaetze stays empty; the logged error
            // is the only trace.
            if (sText.IndexOf("<OFX>", StringComparison.OrdinalIgnoreCase) < 0)
            {
                Logger.WriteLog("OFX: kein <OFX>-Block gefunden", true);
                return;
            }
            // These are read from the whole text, so with several statements the first CURDEF,
            // ACCTID and BANKID apply to every transaction.
            string sWhg = Tag(sText, "CURDEF") ?? "EUR";
            string sKonto = Tag(sText, "ACCTID") ?? "";
            string sBLZ = Tag(sText, "BANKID") ?? "";
            string sSaldo = null;
            string sSaldoDatum = "";
            // The balance block may be closed, or in SGML it ends where AVAILBAL or the statement
            // response begins or ends.
            Match mBal = Regex.Match(sText, @"<LEDGERBAL>(.*?)(</LEDGERBAL>|<AVAILBAL>|</STMTRS>)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (mBal.Success)
            {
                sSaldo = Tag(mBal.Groups[1].Value, "BALAMT");
                sSaldoDatum = Datum(Tag(mBal.Groups[1].Value, "DTASOF") ?? "");
            }
            foreach (Match m in rxBuchung.Matches(sText))
            {
                string s = m.Groups[1].Value;
                MibelixUmsatz u = new MibelixUmsatz();
                u.Buchungsdatum = Datum(Tag(s, "DTPOSTED") ?? "");
                u.Wertstellungsdatum = Datum(Tag(s, "DTUSER") ?? "");
                // Without DTUSER the value date is the posting date.
                if (u.Wertstellungsdatum == "") u.Wertstellungsdatum = u.Buchungsdatum;
                string sBetrag = Tag(s, "TRNAMT") ?? "";
                // The amount must be an optional sign, digits and at most one decimal separator,
                // dot or comma. "-12.50" passes; "1,234.56" does not, and that transaction is
                // dropped.
                if (u.Buchungsdatum == "" || !Regex.IsMatch(sBetrag, @"^[+-]?\d+([.,]\d*)?$"))
                {
                    Logger.WriteLog("OFX: Buchung ohne lesbares Datum oder Betrag: " + (Tag(s, "FITID") ?? ""), true);
                    continue;
                }
                double dBetrag = MibelixProcs.BetragWert(sBetrag);
                // The sign becomes the D/C marker and only the absolute value is stored: -12.50
                // gives Kennung "D" and Wert formatted from 12.5.
                u.Betrag.Kennung = dBetrag < 0 ? "D" : "C";
                u.Betrag.Wert = MibelixProcs.Betrag2String(Math.Abs(dBetrag));
                u.Betrag.Waehrung = sWhg;
                // NAME is preferred; PAYEE is read only when no NAME element exists.
                string sName = Tag(s, "NAME") ?? Tag(s, "PAYEE");
                if (!string.IsNullOrEmpty(sName)) u.Name.Add(sName);
                string sMemo = Tag(s, "MEMO");
                if (!string.IsNullOrEmpty(sMemo)) u.VWZ.Add(sMemo);
                u.Bankreferenz = Tag(s, "FITID") ?? "";
                u.Referenz = Tag(s, "CHECKNUM") ?? "";
                u.Buchungstext = Tag(s, "TRNTYPE") ?? "";
                u.Konto.Nummer = sKonto;
                u.Konto.BLZ = sBLZ;
                u.Konto.Waehrung = sWhg;
                Umsaetze.Add(u);
            }
            // The ledger balance goes only to the last transaction read; if none was read, the
            // balance is dropped.
            if (sSaldo != null && Umsaetze.Count > 0)
            {
                MibelixUmsatz last = Umsaetze[Umsaetze.Count - 1];
                double d = MibelixProcs.BetragWert(sSaldo);
                last.SchlussSaldo.Kennung = d < 0 ? "D" : "C";
                last.SchlussSaldo.Wert = MibelixProcs.Betrag2String(Math.Abs(d));
                last.SchlussSaldo.Waehrung = sWhg;
                last.SaldoDatum = sSaldoDatum;
            }
        }

        /// <summary>
        /// Der Wert des ersten Elements sName: bis zum schließenden Tag oder, in SGML ohne
        /// schließende Tags, bis zum nächsten "&lt;"; null ohne.
        /// </summary>
        private static string Tag(string s, string sName)
        {
            // Takes the text after the first opening tag up to the next '<' or line break,
            // trimmed, ignoring case. An element with nothing before the next tag yields "" rather
            // than null.
            Match m = Regex.Match(s, "<" + sName + ">([^<\r\n]*)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        /// <summary>
        /// "20230102120000[+1:CET]" als JJJJMMTT.
        /// </summary>
        private static string Datum(string s)
        {
            // Keeps only the first eight digits. A value that is shorter or does not start with
            // digits gives "", which the caller treats as no date.
            return Regex.IsMatch(s, @"^\d{8}") ? s.Substring(0, 8) : "";
        }
    }
}

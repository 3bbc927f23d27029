/*
 * Splits the input into XML documents at each "<?xml" declaration, loads each one, and hands every
 * statement element under its root to LeseAuszug. LeseAuszug adds one MibelixUmsatz per entry to
 * Umsaetze, then writes running balances into just the entries it added. LeseBuchung maps one
 * entry to a transaction and copies the statement's account data onto it. Every element lookup
 * goes through Knoten, which matches by local name, so namespaced and unnamespaced documents read
 * alike; Wert, Attribut and Datum build on it. A document that fails to load or holds no statement
 * is logged and skipped, and the remaining documents are still read.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Liest Umsätze im ISO-20022-Format camt.052/053/054 (ein oder mehrere XML-Dokumente
    /// hintereinander, je mit "&lt;?xml"): je Auszug (Rpt, Stmt, Ntfctn) das Konto und die
    /// Salden, je Buchung (Ntry) Betrag, Daten, Gegenseite, Verwendungszweck und Referenzen.
    /// Die Namensräume der Versionen werden übergangen.
    /// </summary>
    public class MibelixCAMT
    {
        public List<MibelixUmsatz> Umsaetze { get; } = new List<MibelixUmsatz>();

        public MibelixCAMT(string sCamt)
        {
            Logger.Clear();
            if (string.IsNullOrEmpty(sCamt)) return;
            // The lookahead split keeps "<?xml" at the start of each piece, so each piece loads as
            // a whole document. Any text before the first declaration becomes a piece of its own.
            foreach (string sDok in Regex.Split(sCamt.Trim(), @"(?=<\?xml)"))
            {
                if (sDok.Trim().Length == 0) continue;
                XmlDocument doc = new XmlDocument();
                try
                {
                    // The piece is trimmed because an XML declaration must be the very first thing
                    // in a document, and LoadXml rejects whitespace before it.
                    doc.LoadXml(sDok.Trim());
                }
                catch (XmlException ex)
                {
                    Logger.WriteLog("CAMT: kein gültiges XML: " + ex.Message, true);
                    continue;
                }
                int iAuszuege = 0;
                // The paths are relative to the root element, so they find statements among its
                // grandchildren, such as a Stmt under BkToCstmrStmt, and nothing deeper.
                foreach (XmlNode auszug in Knoten(doc.DocumentElement, "*/Rpt|*/Stmt|*/Ntfctn"))
                {
                    LeseAuszug(auszug);
                    iAuszuege++;
                }
                if (iAuszuege == 0) Logger.WriteLog("CAMT: kein Auszug (Rpt, Stmt, Ntfctn) in " + doc.DocumentElement.Name, true);
            }
        }

        private void LeseAuszug(XmlNode auszug)
        {
            MibelixKonto konto = new MibelixKonto();
            konto.IBAN = Wert(auszug, "Acct/Id/IBAN");
            konto.Nummer = Wert(auszug, "Acct/Id/Othr/Id");
            konto.Waehrung = Wert(auszug, "Acct/Ccy");
            // iStart marks where this statement's entries begin in Umsaetze, so the balance loops
            // below touch only them and not entries of earlier statements or documents.
            int iStart = Umsaetze.Count;
            foreach (XmlNode ntry in Knoten(auszug, "Ntry"))
            {
                Umsaetze.Add(LeseBuchung(ntry, konto));
            }
            // Mit Schlusssaldo (CLBD, bei camt.052 auch ITBD) trägt jeder Umsatz des Auszugs den
            // Saldo nach ihm, vom Anfangssaldo (OPBD, PRCD) aus gezählt; ohne diesen vom
            // Schlusssaldo zurück. Das Datum ist das des Schlusssaldos.
            XmlNode schluss = null;
            double? dAnfang = null;
            // If a balance type appears more than once, the last one wins, both for the opening
            // value and for the closing node.
            foreach (XmlNode bal in Knoten(auszug, "Bal"))
            {
                string sArt = Wert(bal, "Tp/CdOrPrtry/Cd");
                if (sArt == "OPBD" || sArt == "PRCD") dAnfang = Saldo(bal);
                if (sArt == "CLBD" || sArt == "ITBD") schluss = bal;
            }
            // Without a CLBD or ITBD balance, this statement's entries get no balance fields here.
            if (schluss == null) return;
            double dSaldo = dAnfang ?? Saldo(schluss);
            if (dAnfang == null)
            {
                // Starting from the closing balance, each entry's amount is taken off in turn, so
                // the forward loop below ends back at the closing amount.
                for (int i = iStart; i < Umsaetze.Count; i++) dSaldo -= MibelixProcs.BetragWert(Umsaetze[i].Betrag.Wert);
            }
            for (int i = iStart; i < Umsaetze.Count; i++)
            {
                // Rounding to two places after every step keeps floating-point drift out of the
                // stored values. The sign of the running balance gives the D or C mark, and its
                // absolute value is stored.
                dSaldo = Math.Round(dSaldo + MibelixProcs.BetragWert(Umsaetze[i].Betrag.Wert), 2);
                Umsaetze[i].SchlussSaldo.Kennung = dSaldo < 0 ? "D" : "C";
                Umsaetze[i].SchlussSaldo.Waehrung = Attribut(schluss, "Amt", "Ccy");
                Umsaetze[i].SchlussSaldo.Wert = MibelixProcs.Betrag2String(Math.Abs(dSaldo));
                Umsaetze[i].SaldoDatum = Datum(schluss, "Dt");
            }
        }

        /// <summary>
        /// Returns the Amt text as a number, negated when the balance's CdtDbtInd is DBIT.
        /// </summary>
        private static double Saldo(XmlNode bal)
        {
            double d = MibelixProcs.BetragWert(Wert(bal, "Amt"));
            return Wert(bal, "CdtDbtInd") == "DBIT" ? -d : d;
        }

        private static MibelixUmsatz LeseBuchung(XmlNode ntry, MibelixKonto konto)
        {
            MibelixUmsatz u = new MibelixUmsatz();
            bool bSoll = Wert(ntry, "CdtDbtInd") == "DBIT";
            // RvslInd is compared ignoring case; a missing element gives "" and counts as no
            // reversal.
            bool bStorno = Wert(ntry, "RvslInd").ToLowerInvariant() == "true";
            // CdtDbtInd ist die Richtung der Buchung selbst, auch beim Storno: DBIT storniert eine
            // Gutschrift (RC), CRDT eine Belastung (RD).
            u.Betrag.Kennung = bStorno ? (bSoll ? "RC" : "RD") : (bSoll ? "D" : "C");
            u.Betrag.Waehrung = Attribut(ntry, "Amt", "Ccy");
            u.Betrag.Wert = MibelixMT940.Betrag(Wert(ntry, "Amt"));
            u.Buchungsdatum = Datum(ntry, "BookgDt");
            u.Wertstellungsdatum = Datum(ntry, "ValDt");
            // An entry without a booking date takes the value date as its booking date.
            if (u.Buchungsdatum == "") u.Buchungsdatum = u.Wertstellungsdatum;
            u.Bankreferenz = Wert(ntry, "AcctSvcrRef");
            u.Buchungstext = Wert(ntry, "AddtlNtryInf");
            // Proprietärer Code der Deutschen Kreditwirtschaft: "NTRF+166+9310+997"
            string[] aCode = Wert(ntry, "BkTxCd/Prtry/Cd").Split('+');
            // Splitting on '+' puts the GV code at index 1 and the Primanota at index 2. A code
            // with fewer parts leaves those fields as they are.
            if (aCode.Length > 1) u.GVCode = aCode[1];
            if (aCode.Length > 2) u.Primanota = aCode[2];
            u.Konto.IBAN = konto.IBAN;
            u.Konto.Nummer = konto.Nummer;
            u.Konto.Waehrung = konto.Waehrung;

            // Only the first TxDtls is read, so further transaction details of a batch entry add
            // nothing to the counterparty, purpose or references.
            XmlNode tx = Knoten(ntry, "NtryDtls/TxDtls").Count > 0 ? Knoten(ntry, "NtryDtls/TxDtls")[0] : null;
            if (tx != null)
            {
                // Die Gegenseite: bei einer Gutschrift der Zahler, bei einer Belastung der Empfänger.
                string sSeite = bSoll ? "Cdtr" : "Dbtr";
                string sName = Wert(tx, "RltdPties/" + sSeite + "/Nm");
                // The name is looked up directly under the party first, then under its Pty child;
                // either placement is accepted.
                if (sName == "") sName = Wert(tx, "RltdPties/" + sSeite + "/Pty/Nm");
                if (sName != "") u.Name.Add(sName);
                u.GegenKonto.IBAN = Wert(tx, "RltdPties/" + sSeite + "Acct/Id/IBAN");
                u.GegenKonto.Nummer = Wert(tx, "RltdPties/" + sSeite + "Acct/Id/Othr/Id");
                u.GegenKonto.BIC = Wert(tx, "RltdAgts/" + sSeite + "Agt/FinInstnId/BICFI");
                // BICFI is tried first and BIC second, so either element name yields the
                // counterparty BIC.
                if (u.GegenKonto.BIC == "") u.GegenKonto.BIC = Wert(tx, "RltdAgts/" + sSeite + "Agt/FinInstnId/BIC");
                foreach (XmlNode z in Knoten(tx, "RmtInf/Ustrd"))
                {
                    if (z.InnerText.Trim() != "") u.VWZ.Add(z.InnerText.Trim());
                }
                u.EndToEndId = Wert(tx, "Refs/EndToEndId");
                // NOTPROVIDED is treated the same as no end-to-end reference.
                if (u.EndToEndId == "NOTPROVIDED") u.EndToEndId = "";
                u.MandatsRef = Wert(tx, "Refs/MndtId");
                // The creditor ID is always read from the Cdtr party, whichever side the entry is
                // on.
                u.GläubigerID = Wert(tx, "RltdPties/Cdtr/Id/PrvtId/Othr/Id");
                if (u.Referenz == "") u.Referenz = Wert(tx, "Refs/PmtInfId");
                string sText = Wert(tx, "AddtlTxInf");
                // The additional transaction info becomes the booking text only when the entry
                // level supplied none.
                if (sText != "" && u.Buchungstext == "") u.Buchungstext = sText;
            }
            return u;
        }

        /// <summary>
        /// Knoten unter n auf dem Pfad aus lokalen Namen ("A/B", Alternativen mit "|").
        /// </summary>
        internal static XmlNodeList Knoten(XmlNode n, string sPfad)
        {
            List<string> lTeile = new List<string>();
            foreach (string sAlt in sPfad.Split('|'))
            {
                List<string> lSchritte = new List<string>();
                foreach (string s in sAlt.Split('/'))
                    lSchritte.Add(s == "*" ? "*" : "*[local-name()='" + s + "']");
                lTeile.Add(string.Join("/", lSchritte));
            }
            return n.SelectNodes(string.Join("|", lTeile));
        }

        /// <summary>
        /// Der Text des ersten Knotens auf dem Pfad, "" ohne.
        /// </summary>
        internal static string Wert(XmlNode n, string sPfad)
        {
            XmlNodeList l = Knoten(n, sPfad);
            return l.Count > 0 ? l[0].InnerText.Trim() : "";
        }

        internal static string Attribut(XmlNode n, string sPfad, string sName)
        {
            XmlNodeList l = Knoten(n, sPfad);
            // Returns "" when the path matches nothing or the first match lacks the attribute.
            if (l.Count == 0 || l[0].Attributes[sName] == null) return "";
            return l[0].Attributes[sName].Value;
        }

        /// <summary>
        /// Datum (Dt oder DtTm) unter sPfad als JJJJMMTT.
        /// </summary>
        private static string Datum(XmlNode n, string sPfad)
        {
            // A Dt value in the form YYYY-MM-DD loses its dashes and keeps its eight digits. A
            // DtTm value, after the same dash removal, keeps only its first eight characters,
            // which drops the time. Anything shorter gives "".
            string s = Wert(n, sPfad + "/Dt");
            if (s == "") s = Wert(n, sPfad + "/DtTm");
            s = s.Replace("-", "");
            return s.Length >= 8 ? s.Substring(0, 8) : "";
        }
    }
}

/*
 * Parses a SEPA payment initiation XML back into MibelixAuftrag objects, sorted into credit
 * transfers and direct debits. Each PmtInf block is read once for the own account, requested date,
 * creditor ID and sequence type, which are copied into every transaction of that block. The
 * counterparty, amount and texts come from each transaction. Path lookups go through MibelixCAMT
 * helpers, and problems are logged rather than thrown.
 */
using System.Collections.Generic;
using System.Xml;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Liest eine SEPA-Auftragsdatei (pain.001 Überweisungen, pain.008 Lastschriften, alle
    /// Versionen): je Zahlung (CdtTrfTxInf, DrctDbtTxInf) ein MibelixAuftrag mit dem
    /// Auftraggeberkonto und Ausführungsdatum ihres PmtInf-Blocks. Descriptor ist der Namensraum
    /// der Datei ("urn:iso:std:iso:20022:tech:xsd:pain.001.001.09"), Xml ihr Text.
    /// </summary>
    public class MibelixPain
    {
        public List<MibelixAuftrag> Gutschriften { get; } = new List<MibelixAuftrag>();
        public List<MibelixAuftrag> Lastschriften { get; } = new List<MibelixAuftrag>();
        public string Descriptor { get; private set; } = "";
        public string Xml { get; private set; } = "";

        public MibelixPain(string sXml)
        {
            Logger.Clear();
            XmlDocument doc = new XmlDocument();
            try
            {
                // On malformed XML the constructor returns early, leaving both lists empty and Xml
                // and Descriptor as "".
                doc.LoadXml(sXml ?? "");
            }
            catch (XmlException ex)
            {
                Logger.WriteLog("SEPA: kein gültiges XML: " + ex.Message, true);
                return;
            }
            Xml = sXml;
            Descriptor = doc.DocumentElement.NamespaceURI;
            // PmtInf is looked for one level below the root, under the initiation element whose
            // name differs between pain.001 and pain.008.
            foreach (XmlNode pmt in MibelixCAMT.Knoten(doc.DocumentElement, "*/PmtInf"))
            {
                // Only the payment method DD marks direct debits; any other value is read as a
                // credit transfer.
                bool bLast = MibelixCAMT.Wert(pmt, "PmtMtd") == "DD";
                // Das eigene Konto: Auftraggeber der Überweisung, Gläubiger der Lastschrift.
                string sSeite = bLast ? "Cdtr" : "Dbtr";
                MibelixKonto konto = new MibelixKonto();
                konto.Name = MibelixCAMT.Wert(pmt, sSeite + "/Nm");
                konto.IBAN = MibelixCAMT.Wert(pmt, sSeite + "Acct/Id/IBAN");
                konto.BIC = Bic(pmt, sSeite + "Agt");
                // Transfers and debits name their date element differently.
                string sDatum = MibelixCAMT.Wert(pmt, bLast ? "ReqdColltnDt" : "ReqdExctnDt");
                // Block-level creditor ID, used for a debit that carries none in its own mandate
                // data.
                string sGlaeubiger = MibelixCAMT.Wert(pmt, "CdtrSchmeId/Id/PrvtId/Othr/Id");
                string sSequenz = MibelixCAMT.Wert(pmt, "PmtTpInf/SeqTp");
                string sGegen = bLast ? "Dbtr" : "Cdtr";
                foreach (XmlNode tx in MibelixCAMT.Knoten(pmt, bLast ? "DrctDbtTxInf" : "CdtTrfTxInf"))
                {
                    MibelixAuftrag a = new MibelixAuftrag();
                    // Every order of one block shares this same MibelixKonto instance, so changing
                    // one order's Konto changes all of them.
                    a.Konto = konto;
                    a.AuftragGeber = konto.Name;
                    // ISO dates become the compact form by dropping the hyphens.
                    a.AusfDatum = sDatum.Replace("-", "");
                    a.EndToEndID = MibelixCAMT.Wert(tx, "PmtId/EndToEndId");
                    // NOTPROVIDED stands for an absent ID, so it is read back as empty.
                    if (a.EndToEndID == "NOTPROVIDED") a.EndToEndID = "";
                    // Transfers wrap InstdAmt in Amt while debits carry it directly; the second
                    // path covers debits.
                    string sBetrag = MibelixCAMT.Wert(tx, "Amt/InstdAmt");
                    if (sBetrag == "") sBetrag = MibelixCAMT.Wert(tx, "InstdAmt");
                    a.Betrag.Waehrung = MibelixCAMT.Attribut(tx, bLast ? "InstdAmt" : "Amt/InstdAmt", "Ccy");
                    a.Betrag.Wert = MibelixMT940.Betrag(sBetrag);
                    a.Name = MibelixCAMT.Wert(tx, sGegen + "/Nm");
                    a.Empfaenger = a.Name;
                    a.GegenKonto.Name = a.Name;
                    a.GegenKonto.IBAN = MibelixCAMT.Wert(tx, sGegen + "Acct/Id/IBAN");
                    a.GegenKonto.BIC = Bic(tx, sGegen + "Agt");
                    a.Verwendungszweck = MibelixCAMT.Wert(tx, "RmtInf/Ustrd");
                    a.PurposeCode = MibelixCAMT.Wert(tx, "Purp/Cd");
                    if (bLast)
                    {
                        a.Mandatsref = MibelixCAMT.Wert(tx, "DrctDbtTx/MndtRltdInf/MndtId");
                        a.DtOfSgntr = MibelixCAMT.Wert(tx, "DrctDbtTx/MndtRltdInf/DtOfSgntr").Replace("-", "");
                        a.GläubigerID = MibelixCAMT.Wert(tx, "DrctDbtTx/CdtrSchmeId/Id/PrvtId/Othr/Id");
                        if (a.GläubigerID == "") a.GläubigerID = sGlaeubiger;
                        a.SequenceTyp = sSequenz;
                    }
                    // Payments without IBAN or with a zero amount are only logged; they are still
                    // added to the list.
                    if (a.GegenKonto.IBAN == "" || a.Betrag.Wert == "" || a.Betrag.Wert == "0,00")
                        Logger.WriteLog("SEPA: Zahlung ohne IBAN oder Betrag: " + a.Name, true);
                    (bLast ? Lastschriften : Gutschriften).Add(a);
                }
            }
            // An empty result is logged with the root element's name.
            if (Gutschriften.Count + Lastschriften.Count == 0) Logger.WriteLog("SEPA: keine Zahlungen (PmtInf) in " + doc.DocumentElement.Name, true);
        }

        private static string Bic(XmlNode n, string sAgent)
        {
            string s = MibelixCAMT.Wert(n, sAgent + "/FinInstnId/BICFI");
            // Newer schema versions use BICFI and older ones BIC; the newer name is tried first.
            return s != "" ? s : MibelixCAMT.Wert(n, sAgent + "/FinInstnId/BIC");
        }
    }
}

/*
 * Builds a SEPA payment initiation message from the orders collected with Add. Both GenerateXML
 * overloads only pick the namespace, the transfer-or-debit kind and whether newer element names
 * apply. They log and return "" for what they cannot produce, and otherwise hand over to Erzeuge.
 * Erzeuge writes one group header and a single PmtInf block whose account, date, sequence type and
 * creditor ID come from the first order, while each order adds one transaction with its own
 * counterparty and amount. Small static helpers supply fallbacks for names, amounts, currencies,
 * dates and bank agents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Erzeugt die SEPA-Nachricht (pain) zu Aufträgen eines Kontos: Überweisungen als pain.001
    /// (Schema der Version .03, Namensraum nach der gewählten Version), Lastschriften als pain.008
    /// (.02, CORE) der entsprechenden Generation, als Text (standard/StringXML); mit dem Format als
    /// Text auch pain.001.001.09 und pain.008.001.08. Die Vorgängerformate pain.001.00x.02 und die
    /// Formate Container und EpcIso erzeugt sie nicht (leeres Ergebnis, Grund im Logger).
    /// </summary>
    public class MibelixSepa
    {
        private const string NS = "urn:iso:std:iso:20022:tech:xsd:";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Only the GenerateXML overload taking a format and version reads this kind; the string
        /// overload derives the kind from the namespace.
        /// </summary>
        private readonly mibelixGutLastKennung mArt;
        /// <summary>
        /// Orders are kept in Add order; the first one also supplies the block-wide data.
        /// </summary>
        private readonly List<MibelixAuftrag> mAuftraege = new List<MibelixAuftrag>();

        public MibelixSepa(mibelixGutLastKennung art)
        {
            mArt = art;
        }

        /// <summary>Ohne Art: die Art (Überweisung oder Lastschrift) ergibt sich aus dem Format beim Erzeugen.</summary>
        public MibelixSepa() : this(mibelixGutLastKennung.GUT)
        {
        }

        public void Add(MibelixAuftrag daten)
        {
            mAuftraege.Add(daten);
        }

        /// <summary>Die XML-Nachricht als Text (UTF-8-Deklaration); "" wenn sie so nicht erzeugt werden kann.</summary>
        public string GenerateXML(mibelixXMLFormat format, mibelixXMLVersion version)
        {
            // This path always writes the older element names (neu is false).
            bool last = mArt == mibelixGutLastKennung.mibelixParserLastschrift;
            string pain = Namensraum(version, last);
            // Only the standard and StringXML formats, a known version and at least one order lead
            // to a message.
            if ((format != mibelixXMLFormat.standard && format != mibelixXMLFormat.StringXML) || pain == null || mAuftraege.Count == 0)
            {
                Logger.WriteLog("MibelixSepa: Format " + format + " / " + version + " mit " + mAuftraege.Count + " Aufträgen wird nicht erzeugt.", true);
                return "";
            }
            return Erzeuge(pain, last, false);
        }

        /// <summary>
        /// Die XML-Nachricht im Format pain (z.B. "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09"
        /// oder "pain.008.001.08"); das Format bestimmt die Art: pain.008 Lastschrift, sonst
        /// Überweisung. Ab pain.001.001.09/pain.008.001.08 stehen BICs als BICFI und das
        /// Ausführungsdatum der Überweisung in Dt. Einen Container (bContainer) erzeugt sie nicht.
        /// </summary>
        public string GenerateXML(string pain, bool bContainer)
        {
            string ns = (pain ?? "").Trim();
            // Accepts the namespace with or without its urn prefix.
            if (ns.StartsWith(NS)) ns = ns.Substring(NS.Length);
            // Group 1 is the message type and group 2 the last two version digits:
            // "pain.001.001.09" gives 001 and 9.
            Match m = Regex.Match(ns, @"^pain\.(001|008)\.\d{3}\.(\d{2})$");
            if (bContainer || !m.Success || mAuftraege.Count == 0)
            {
                Logger.WriteLog("MibelixSepa: Format " + pain + (bContainer ? " (Container)" : "") + " mit " + mAuftraege.Count + " Aufträgen wird nicht erzeugt.", true);
                return "";
            }
            bool last = m.Groups[1].Value == "008";
            int version = int.Parse(m.Groups[2].Value, Inv);
            // Newer element names start at version 8 for debits and 9 for transfers:
            // pain.008.001.08 and pain.001.001.09 set neu, pain.001.001.03 does not.
            return Erzeuge(ns, last, last ? version >= 8 : version >= 9);
        }

        /// <summary>Ein Sammelauftrag: alle hinzugefügten Aufträge in einer Zahlung (wie GenerateXML).</summary>
        public string GenerateXMLSammel(string pain, bool bContainer)
        {
            // Same result as GenerateXML, since every added order already goes into one PmtInf
            // block.
            return GenerateXML(pain, bContainer);
        }

        private string Erzeuge(string pain, bool last, bool neu)
        {
            MibelixAuftrag erster = mAuftraege[0];
            // Control sum over absolute amounts, with a dot and two decimals: orders worth 10.5
            // and -2 give "12.50". Each transaction uses the same formatting, so the parts add up
            // to the sum.
            string summe = mAuftraege.Sum(a => Betrag(a)).ToString("0.00", Inv);
            string anzahl = mAuftraege.Count.ToString(Inv);
            string jetzt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", Inv);

            StringBuilder sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(new StringWriter(sb), new XmlWriterSettings { Indent = true }))
            {
                w.WriteStartElement("Document", NS + pain);
                w.WriteStartElement(last ? "CstmrDrctDbtInitn" : "CstmrCdtTrfInitn");
                w.WriteStartElement("GrpHdr");
                // The message ID is a fixed prefix plus the local time down to milliseconds.
                w.WriteElementString("MsgId", "MIBELIX" + DateTime.Now.ToString("yyyyMMddHHmmssfff", Inv));
                w.WriteElementString("CreDtTm", jetzt);
                // NbOfTxs and CtrlSum are repeated in the payment block with the same values,
                // because there is only one block.
                w.WriteElementString("NbOfTxs", anzahl);
                w.WriteElementString("CtrlSum", summe);
                Name(w, "InitgPty", Eigner(erster));
                w.WriteEndElement();

                w.WriteStartElement("PmtInf");
                // The first order's RefNr names the block; without one, a timestamp ID is built.
                w.WriteElementString("PmtInfId", string.IsNullOrEmpty(erster.RefNr) ? "PMT" + DateTime.Now.ToString("yyyyMMddHHmmss", Inv) : erster.RefNr);
                w.WriteElementString("PmtMtd", last ? "DD" : "TRF");
                w.WriteElementString("NbOfTxs", anzahl);
                w.WriteElementString("CtrlSum", summe);
                w.WriteStartElement("PmtTpInf");
                w.WriteStartElement("SvcLvl");
                w.WriteElementString("Cd", "SEPA");
                w.WriteEndElement();
                if (last)
                {
                    w.WriteStartElement("LclInstrm");
                    w.WriteElementString("Cd", "CORE");
                    w.WriteEndElement();
                    // The sequence type comes from the first order and applies to all debits;
                    // empty means OOFF.
                    w.WriteElementString("SeqTp", string.IsNullOrEmpty(erster.SequenceTyp) ? "OOFF" : erster.SequenceTyp);
                }
                w.WriteEndElement();
                // Empty or unreadable dates fall back to today for debits and to the fixed date in
                // the code for transfers.
                string ausf = Datum(erster.AusfDatum, last ? DateTime.Today.ToString("yyyy-MM-dd", Inv) : "1999-01-01");
                // In the newer transfer schemas the date sits in a Dt child; debits keep the plain
                // element in every version.
                if (neu && !last)
                {
                    w.WriteStartElement("ReqdExctnDt");
                    w.WriteElementString("Dt", ausf);
                    w.WriteEndElement();
                }
                else
                {
                    w.WriteElementString(last ? "ReqdColltnDt" : "ReqdExctnDt", ausf);
                }
                string eigen = last ? "Cdtr" : "Dbtr";
                // The own party is the debtor for transfers and the creditor for debits. It is
                // named from the first order and followed by its account and agent.
                Name(w, eigen, Eigner(erster));
                Konto(w, eigen, erster.Konto, neu);
                w.WriteElementString("ChrgBr", "SLEV");
                if (last)
                {
                    // The first order's creditor ID is written once for the whole block.
                    w.WriteStartElement("CdtrSchmeId");
                    w.WriteStartElement("Id");
                    w.WriteStartElement("PrvtId");
                    w.WriteStartElement("Othr");
                    w.WriteElementString("Id", erster.GläubigerID);
                    w.WriteStartElement("SchmeNm");
                    w.WriteElementString("Prtry", "SEPA");
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                foreach (MibelixAuftrag a in mAuftraege)
                {
                    w.WriteStartElement(last ? "DrctDbtTxInf" : "CdtTrfTxInf");
                    w.WriteStartElement("PmtId");
                    // Empty IDs become NOTPROVIDED, which MibelixPain reads back as "".
                    w.WriteElementString("EndToEndId", string.IsNullOrEmpty(a.EndToEndID) ? "NOTPROVIDED" : a.EndToEndID);
                    w.WriteEndElement();
                    // Transfers nest InstdAmt in Amt while debits write it directly, so both the
                    // opening and the closing Amt are tied to !last.
                    if (!last) w.WriteStartElement("Amt");
                    w.WriteStartElement("InstdAmt");
                    w.WriteAttributeString("Ccy", Waehrung(a));
                    w.WriteString(Betrag(a).ToString("0.00", Inv));
                    w.WriteEndElement();
                    if (!last) w.WriteEndElement();
                    if (last)
                    {
                        w.WriteStartElement("DrctDbtTx");
                        w.WriteStartElement("MndtRltdInf");
                        w.WriteElementString("MndtId", a.Mandatsref);
                        // A missing or unreadable signature date falls back to today.
                        w.WriteElementString("DtOfSgntr", Datum(a.DtOfSgntr, DateTime.Today.ToString("yyyy-MM-dd", Inv)));
                        w.WriteEndElement();
                        w.WriteEndElement();
                    }
                    string partei = last ? "Dbtr" : "Cdtr";
                    // Ohne IBAN/BIC stehen sie in Nummer/BLZ (so füllt 015 den Auftrag aus EmpfKonto/EmpfBLZ).
                    string gegenBic = a.GegenKonto.BIC != "" ? a.GegenKonto.BIC : a.GegenKonto.BLZ;
                    // Unlike the own account, a counterparty without BIC or bank code gets no
                    // agent element at all.
                    if (!string.IsNullOrEmpty(gegenBic)) Agent(w, partei + "Agt", gegenBic, neu);
                    // Empfaenger is preferred; Name is used when Empfaenger is empty.
                    Name(w, partei, string.IsNullOrEmpty(a.Empfaenger) ? a.Name : a.Empfaenger);
                    w.WriteStartElement(partei + "Acct");
                    w.WriteStartElement("Id");
                    // Falls back to the account number field when no IBAN is set.
                    w.WriteElementString("IBAN", a.GegenKonto.IBAN != "" ? a.GegenKonto.IBAN : a.GegenKonto.Nummer);
                    w.WriteEndElement();
                    w.WriteEndElement();
                    // The remittance block is left out when there is no purpose text.
                    if (!string.IsNullOrEmpty(a.Verwendungszweck))
                    {
                        w.WriteStartElement("RmtInf");
                        w.WriteElementString("Ustrd", a.Verwendungszweck);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                // Closes PmtInf, the initiation element and Document, in that order. Disposing the
                // writer flushes it into sb before the text is read.
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            }
            // StringWriter schreibt utf-16 in die Deklaration; gesendet werden die UTF-8-Bytes.
            return sb.ToString().Replace("encoding=\"utf-16\"", "encoding=\"UTF-8\"");
        }

        /// <summary>Namensraum der Version; Lastschriften in der pain.008-Generation dazu. null: nicht erzeugbar.</summary>
        private static string Namensraum(mibelixXMLVersion version, bool last)
        {
            // Each supported version maps to a transfer namespace and the debit namespace of the
            // same generation. Every other version yields null, which GenerateXML treats as not
            // producible.
            switch (version)
            {
                case mibelixXMLVersion.PainDefault:
                case mibelixXMLVersion.Pain001001003:
                    return last ? "pain.008.001.02" : "pain.001.001.03";
                case mibelixXMLVersion.Pain001002003:
                    return last ? "pain.008.002.02" : "pain.001.002.03";
                case mibelixXMLVersion.Pain001003003:
                    return last ? "pain.008.003.02" : "pain.001.003.03";
            }
            return null;
        }

        private static string Eigner(MibelixAuftrag a)
        {
            // Uses the order's own AuftragGeber, otherwise the account holder's name.
            return string.IsNullOrEmpty(a.AuftragGeber) ? a.Konto.Name : a.AuftragGeber;
        }

        private static double Betrag(MibelixAuftrag a)
        {
            // Takes the absolute value, so a sign never reaches the message.
            return Math.Abs(MibelixProcs.BetragWert(a.Betrag.Wert));
        }

        private static string Waehrung(MibelixAuftrag a)
        {
            // Uses the order's currency first, then the account currency, then EUR.
            if (!string.IsNullOrEmpty(a.Betrag.Waehrung)) return a.Betrag.Waehrung;
            return string.IsNullOrEmpty(a.Konto.Waehrung) ? "EUR" : a.Konto.Waehrung;
        }

        /// <summary>Datum JJJJMMTT (HBCI) oder TT.MM.JJJJ als JJJJ-MM-TT; leer: 'sonst'.</summary>
        private static string Datum(string s, string sonst)
        {
            if (string.IsNullOrEmpty(s)) return sonst;
            // Accepts compact, dotted or ISO form and always returns ISO form; anything else gets
            // the fallback, never the raw value.
            if (DateTime.TryParseExact(s, new[] { "yyyyMMdd", "dd.MM.yyyy", "yyyy-MM-dd" }, Inv, DateTimeStyles.None, out DateTime d))
                return d.ToString("yyyy-MM-dd", Inv);
            return sonst;
        }

        private static void Name(XmlWriter w, string element, string name)
        {
            w.WriteStartElement(element);
            // A null name is written as an empty Nm element.
            w.WriteElementString("Nm", name ?? "");
            w.WriteEndElement();
        }

        private static void Konto(XmlWriter w, string partei, MibelixKonto konto, bool neu)
        {
            w.WriteStartElement(partei + "Acct");
            w.WriteStartElement("Id");
            w.WriteElementString("IBAN", konto.IBAN);
            w.WriteEndElement();
            w.WriteEndElement();
            // The own account always gets an agent element, even without a BIC.
            Agent(w, partei + "Agt", konto.BIC, neu);
        }

        private static void Agent(XmlWriter w, string element, string bic, bool neu)
        {
            w.WriteStartElement(element);
            w.WriteStartElement("FinInstnId");
            if (string.IsNullOrEmpty(bic))
            {
                // Without a BIC the institution is given as Othr/Id NOTPROVIDED.
                w.WriteStartElement("Othr");
                w.WriteElementString("Id", "NOTPROVIDED");
                w.WriteEndElement();
            }
            else
            {
                // neu selects BICFI for the newer schemas and BIC for the older ones.
                w.WriteElementString(neu ? "BICFI" : "BIC", bic);
            }
            w.WriteEndElement();
            w.WriteEndElement();
        }
    }
}

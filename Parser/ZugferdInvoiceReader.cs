/*
 * Pulls the ZUGFeRD invoice XML out of a raw XML string, an XML file or the embedded files of a
 * PDF, and maps its recipient, amount, currency, bank details and payment purpose into a
 * MibelixAuftrag exposed as ZahlDaten. The constructor runs the whole chain at once.
 * GetRechnungData finds the XML and, as a side effect, sets ZugFerdVersion: 1 for a
 * CrossIndustryDocument root, 2 for a CrossIndustryInvoice root. ParseZUGFeRD then picks the V1 or
 * V22 walker, which hands matching sections to the header, recipient and payment helpers; all of
 * them write into the shared _auftrag. Every step catches and logs its own exceptions, so failure
 * leaves ZahlDaten null or partly filled instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Xml.Linq;

namespace Mibelix.Syleno.Parser
{
    public class ZugferdInvoiceReader
    {
        /// <summary>
        /// Holds either a file path (.pdf or .xml) or the invoice XML text itself; GetRechnungData
        /// tells these apart by searching the string for the root element names.
        /// </summary>
        private string pdfFile;
        private MibelixAuftrag _auftrag;
        /// <summary>
        /// Extracted invoice XML, written by GetRechnungData and parsed by the version walkers.
        /// </summary>
        private string sXML = "";
        /// <summary>
        /// 0 means no invoice was recognised, 1 a CrossIndustryDocument root and 2 a
        /// CrossIndustryInvoice root; ParseZUGFeRD uses it to choose the walker.
        /// </summary>
        private int ZugFerdVersion = 0;
        /// <summary>
        /// Parsing runs eagerly here and its boolean result is discarded, so callers learn of
        /// failure only through ZahlDaten and the log.
        /// </summary>
        public ZugferdInvoiceReader(string sFile)
        {
            pdfFile = sFile;
            ParseZUGFeRD();
        }

        /// <summary>
        /// Stays null when no version was recognised, because _auftrag is created only inside the
        /// version walkers.
        /// </summary>
        public MibelixAuftrag ZahlDaten
        {
            get { return _auftrag; }
        }

        /// <summary>
        /// Returns false for version 0 or on any exception, and otherwise the walker's own result.
        /// </summary>
        private bool ParseZUGFeRD()
        {
            try
            {
                // GetRechnungData sets ZugFerdVersion as a side effect, so the version may only be
                // tested after this call; the assignment stores the same text it wrote itself, or
                // the empty string from its catch.
                sXML = GetRechnungData();
                if (this.ZugFerdVersion == 1)
                    return ParseZUGFeRD_V1();
                else if (this.ZugFerdVersion == 2)
                    return ParseZUGFeRD_V22();
                else
                    return false;
            }
            catch (Exception e)
            {
                Logger.WriteLog("ParseZUGFeRD: catch" + Environment.NewLine + e.ToString(), false);
                return false;
            }
        }
        /// <summary>
        /// Creates a fresh MibelixAuftrag, then visits every element in document order and matches
        /// it by local name, so namespace prefixes do not matter. A matching element nested inside
        /// another matching one gets its own handler call as well.
        /// </summary>
        private bool ParseZUGFeRD_V1()
        {
            try
            {
                _auftrag = new MibelixAuftrag();
                XDocument xDoc = new XDocument();
                xDoc = XDocument.Parse(sXML);
                foreach (XElement xKnoten1 in xDoc.Descendants())
                {
                    switch(xKnoten1.Name.LocalName)
                    {
                        case "SpecifiedExchangedDocumentContext":
                            break;
                        case "HeaderExchangedDocument":
                            GetHeaderDaten(xKnoten1);
                            break;
                        case "SpecifiedSupplyChainTradeTransaction":
                            GetEmpfänger_V1(xKnoten1);
                            break;
                        case "ApplicableSupplyChainTradeSettlement":
                            GetZahlungsDaten_V1(xKnoten1);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog("ParseZUGFeRD_V1: catch" + Environment.NewLine + e.ToString(), false);
                return false;
            }
            return true;

        }
        /// <summary>
        /// Same walk with the version 2 element names. Handlers share one _auftrag and run in
        /// document order, so a later handler overwrites earlier values: a non-empty
        /// PaymentReference replaces the header-built purpose when the settlement element comes
        /// after the header element.
        /// </summary>
        private bool ParseZUGFeRD_V22()
        {
            try
            {
                _auftrag = new MibelixAuftrag();
                XDocument xDoc = new XDocument();
                xDoc = XDocument.Parse(sXML);
                foreach (XElement xKnoten1 in xDoc.Descendants())
                {
                    switch (xKnoten1.Name.LocalName)
                    {
                        case "SpecifiedExchangedDocumentContext":
                            break;
                        case "ExchangedDocument":
                            GetHeaderDaten(xKnoten1);
                            break;
                        case "ApplicableHeaderTradeAgreement":
                            GetEmpfänger_V22(xKnoten1);
                            break;
                        case "ApplicableHeaderTradeSettlement":
                            GetZahlungsDaten_V22(xKnoten1);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog("ParseZUGFeRD_V22: catch" + Environment.NewLine + e.ToString(), false);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sucht das ZUGFeRD
        /// </summary>
        private string GetRechnungData()
        {
            // Both outputs are reset first, so every path that finds nothing ends with version 0.
            sXML = "";
            try
            {
                this.ZugFerdVersion = 0;
                // The input string itself is searched first. If it already contains a root marker,
                // it is taken as XML text and used whole; CrossIndustryInvoice is tried before
                // CrossIndustryDocument.
                int iStart = this.pdfFile.IndexOf("rsm:CrossIndustryInvoice");
                if (iStart < 0)
                {
                    iStart = this.pdfFile.IndexOf("rsm:CrossIndustryDocument");
                    if (iStart > -1)
                        this.ZugFerdVersion = 1;
                }
                else
                    this.ZugFerdVersion = 2;
                if (iStart < 0)
                {
                    // Only when neither marker occurs is the string treated as a path. The
                    // extension test is IndexOf > 0, so ".pdf" anywhere after the first character
                    // counts; "a.pdf.xml", for example, takes the PDF route.
                    if (this.pdfFile.IndexOf(".pdf", StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        PdfReader reader = new PdfReader(this.pdfFile);
                        try
                        {
                        PdfDictionary catalog;
                        catalog = reader.Catalog;
                        PdfDictionary dictPdfEmbeddedFiles = catalog.GetAsDict(PdfName.Names);
                        PdfDictionary dictEmbeddedFile = dictPdfEmbeddedFiles.GetAsDict(PdfName.Embeddedfiles);
                        // The EmbeddedFiles Names array alternates entries: an even index holds a
                        // file name and the next odd index holds its file specification
                        // dictionary, which is why the loop steps by 2.
                        PdfArray arrFiles = dictEmbeddedFile.GetAsArray(PdfName.Names);
                        int iEnd = arrFiles.ArrayList.Count;
                        for (int i = 0; i < iEnd; i += 2)
                        {
                            if (i > iEnd)
                            {
                                break;
                            }
                            PdfString fileName = arrFiles.GetAsString(i);
                            PdfDictionary dictFileObject = arrFiles.GetAsDict(i + 1);
                            PdfDictionary dictEF = dictFileObject.GetAsDict(PdfName.EF);
                            PrStream embeddedStream = null;
                            // The UF stream is used when the EF dictionary has one; otherwise the
                            // F stream is used.
                            if (dictEF.Contains(PdfName.Uf))
                                embeddedStream = (PrStream)dictEF.GetAsStream(PdfName.Uf);
                            else
                                embeddedStream = (PrStream)dictEF.GetAsStream(PdfName.F);
                            byte[] embeddedBytes = PdfReader.GetStreamBytes(embeddedStream);

                            System.Text.Encoding utf = System.Text.Encoding.UTF8;
                            this.sXML = utf.GetString(embeddedBytes);
                            // Each attachment is decoded as UTF-8 and checked for the same
                            // markers, and the loop stops at the first match. If nothing matches,
                            // sXML keeps the text of the last attachment while the version stays
                            // 0, so ParseZUGFeRD later refuses it.
                            iStart = this.sXML.IndexOf("rsm:CrossIndustryInvoice");
                            if (iStart < 0)
                            {
                                iStart = this.sXML.IndexOf("rsm:CrossIndustryDocument");
                                if (iStart > -1)
                                {
                                    this.ZugFerdVersion = 1;
                                    break;
                                }
                            }
                            else
                            {
                                this.ZugFerdVersion = 2;
                                break;
                            }
                        }
                        }
                        finally
                        {
                            // Closing in finally releases the PDF even when a missing dictionary
                            // makes the walk throw.
                            reader.Close();
                        }
                    }
                    else if (this.pdfFile.IndexOf(".xml", StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        // For an XML file, only the root element from its opening tag through its
                        // closing tag is cut out, which drops any declaration or other text around
                        // it.
                        using (StreamReader sr = new StreamReader(this.pdfFile))
                        {
                            String sContext = "";
                            int iXMLStart = 0;
                            int iXMLEnd = 0;

                            //Pasing ZUGFeRD XML Invoice
                            sContext = sr.ReadToEnd();
                            iXMLStart = sContext.IndexOf("<rsm:CrossIndustryInvoice");
                            if (iXMLStart < 0)
                            {
                                iXMLStart = sContext.IndexOf("<rsm:CrossIndustryDocument");
                                iXMLEnd = sContext.IndexOf("</rsm:CrossIndustryDocument>") + "</rsm:CrossIndustryDocument>".Length;
                                this.ZugFerdVersion = 1;
                            }
                            else
                            {
                                iXMLEnd = sContext.IndexOf("</rsm:CrossIndustryInvoice>") + "</rsm:CrossIndustryInvoice>".Length;
                                this.ZugFerdVersion = 2;
                            }
                            // The cut is kept only for a well-ordered pair of offsets. A file with
                            // neither opening tag, for example, gives iXMLStart -1, so the version
                            // set just above is reset to 0.
                            if (iXMLStart >= 0 && iXMLEnd > 0 && iXMLEnd>iXMLStart)
                                this.sXML = sContext.Substring(iXMLStart, iXMLEnd - iXMLStart);
                            else
                                this.ZugFerdVersion = 0;
                        }
                    }
                }
                else
                    this.sXML = this.pdfFile;

            }
            catch (Exception e)
            {
                // Any failure is logged and an empty string is returned, and ParseZUGFeRD stores
                // that string as sXML.
                Logger.WriteLog("ParseZUGFeRD: GetRechnungData: catch" + Environment.NewLine + e.ToString(), false);
                return "";
            }
            return this.sXML;
        }

        /// <summary>
        /// Scans every descendant of the settlement section; a name that occurs more than once is
        /// overwritten, so its last occurrence wins.
        /// </summary>
        private void GetZahlungsDaten_V1(XElement xN)
        {
            try
            {
                foreach (XElement xKnoten1 in xN.Descendants())
                {
                    switch (xKnoten1.Name.LocalName)
                    {
                        case "IBANID":
                            _auftrag.GegenKonto.IBAN = xKnoten1.Value;
                            break;
                        case "BICID":
                            _auftrag.GegenKonto.BIC = xKnoten1.Value;
                            break;
                        case "GrandTotalAmount":
                            _auftrag.Betrag.Wert = xKnoten1.Value;
                            // A GrandTotalAmount without currencyID makes Attribute return null
                            // and throws here. The catch then ends the scan, so Wert is kept, but
                            // an IBANID or BICID later in the subtree is not read.
                            _auftrag.Betrag.Waehrung = xKnoten1.Attribute("currencyID").Value;
                            break;

                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog("ParseZUGFeRD: GetZahlungsDaten_V1: catch" + Environment.NewLine + e.ToString(), false);
            }
        }
        /// <summary>
        /// Reads fixed child paths through clsGlobal.GetInnerText instead of scanning descendants.
        /// </summary>
        private void GetZahlungsDaten_V22(XElement xN)
        {
            try
            {
                // The amount due is preferred over the grand total: with DuePayableAmount 100.00
                // and GrandTotalAmount 119.00, Wert becomes 100.00. The grand total is used only
                // when the due amount comes back empty.
                _auftrag.Betrag.Wert = clsGlobal.GetInnerText(xN, new string[] { "SpecifiedTradeSettlementHeaderMonetarySummation", "DuePayableAmount" });
                if (string.IsNullOrEmpty(_auftrag.Betrag.Wert))
                {
                    _auftrag.Betrag.Wert = clsGlobal.GetInnerText(xN, new string[] { "SpecifiedTradeSettlementHeaderMonetarySummation", "GrandTotalAmount" });
                }
                // Here the currency comes from the InvoiceCurrencyCode element, whereas V1 takes
                // it from the currencyID attribute of the total.
                _auftrag.Betrag.Waehrung= clsGlobal.GetInnerText(xN, "InvoiceCurrencyCode");
                _auftrag.GegenKonto.IBAN = clsGlobal.GetInnerText(xN, new string[] { "SpecifiedTradeSettlementPaymentMeans", "PayeePartyCreditorFinancialAccount", "IBANID" });
                _auftrag.GegenKonto.BIC = clsGlobal.GetInnerText(xN, new string[] { "SpecifiedTradeSettlementPaymentMeans", "PayeeSpecifiedCreditorFinancialInstitution", "BICID" });
                // PaymentReference is the payee's remittance text (up to 140 characters), so it is
                // the purpose of the transfer, not its end-to-end ID (35 characters).
                string sReferenz = clsGlobal.GetInnerText(xN, "PaymentReference");
                // An empty reference leaves the purpose from GetHeaderDaten untouched.
                if (!string.IsNullOrEmpty(sReferenz)) _auftrag.Verwendungszweck = sReferenz;
            }
            catch (Exception e)
            {
                Logger.WriteLog("ParseZUGFeRD: GetZahlungsDaten_V22: catch" + Environment.NewLine + e.ToString(), false);
            }
        }

        /// <summary>
        /// Builds the payment purpose from the header's Name and ID. Every descendant is scanned,
        /// so the last ID and the last Name seen win, including ones nested deeper. Name "Rechnung"
        /// with ID "4711" gives "Rechnung 4711"; with neither present the purpose is set to an
        /// empty string.
        /// </summary>
        private void GetHeaderDaten (XElement xN)
        {
            string sRechnungsNummer = "";
            string sOutername = "";
            string sVerwendungszweck = "";
            try
            {
                foreach (XElement xKnoten1 in xN.Descendants())
                {
                    switch (xKnoten1.Name.LocalName)
                    {

                        case "ID":
                            sRechnungsNummer = xKnoten1.Value;
                            break;
                        case "Name":
                            sOutername = xKnoten1.Value;
                            break;
                    }
                }
                // Each part is prefixed with a space and the leading space is trimmed at the end,
                // so an ID alone yields just the ID.
                if (!string.IsNullOrEmpty(sOutername))
                    sVerwendungszweck = sVerwendungszweck + " " + sOutername;
                if (!string.IsNullOrEmpty(sRechnungsNummer))
                    sVerwendungszweck = sVerwendungszweck + " " + sRechnungsNummer;
                _auftrag.Verwendungszweck= sVerwendungszweck.Trim();
            }
            catch (Exception e)
            {
                Logger.WriteLog("ParseZUGFeRD: GetHeaderDaten: catch" + Environment.NewLine + e.ToString(), false);
            }
        }
        /// <summary>
        /// Takes the first Name anywhere in the trade transaction, whichever party it belongs to,
        /// and returns at once. If there is no Name at all, Empfaenger keeps its earlier value.
        /// </summary>
        private void GetEmpfänger_V1(XElement xN)
        {
            try
            {
                foreach (XElement xKnoten1 in xN.Descendants())
                {
                    switch (xKnoten1.Name.LocalName)
                    {

                        case "Name":
                            _auftrag.Empfaenger = xKnoten1.Value;
                            return;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog("ParseZUGFeRD: GetEmpfänger_V1: catch" + Environment.NewLine + e.ToString(), false);
            }
        }
        private void GetEmpfänger_V22(XElement xN)
        {
            try
            {
                // The seller party's name is stored as the recipient of the transfer.
                _auftrag.Empfaenger = clsGlobal.GetInnerText(xN, new string[] { "SellerTradeParty", "Name" });
            }
            catch (Exception e)
            {
                Logger.WriteLog("ParseZUGFeRD: GetEmpfänger_V22: catch" + Environment.NewLine + e.ToString(), false);
            }
        }

    }
}

/*
 * Reads a ZUGFeRD 2 invoice into a MibelixAuftrag, once from XML text and once from PDFs that
 * embed the XML as an attachment. RECHNUNG holds the invoice. MachePdf writes a one-page PDF into
 * the test's temp folder, with or without the attachment. PruefeAuftrag checks the resulting
 * payment order field by field. The folder is created in the constructor and deleted with all its
 * PDFs in Dispose.
 */
using System;
using System.IO;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Mibelix.Syleno.Parser;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// A ZUGFeRD 2 invoice (EN 16931 / CII) read into a payment order, as XML text and from a PDF
    /// that carries it as an attachment; the PDFs are made here.
    /// </summary>
    public class ZugferdTests : IDisposable
    {
        /// <summary>
        /// The summation totals 238.00, of which 119.00 is prepaid, so the order should carry the
        /// due 119.00, not the grand total.
        /// </summary>
        private const string RECHNUNG =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<rsm:CrossIndustryInvoice xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\"" +
            " xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100\">\n" +
            " <rsm:ExchangedDocumentContext><ram:GuidelineSpecifiedDocumentContextParameter><ram:ID>urn:cen.eu:en16931:2017</ram:ID></ram:GuidelineSpecifiedDocumentContextParameter></rsm:ExchangedDocumentContext>\n" +
            " <rsm:ExchangedDocument><ram:ID>RE-2025-0815</ram:ID><ram:Name>Rechnung</ram:Name><ram:TypeCode>380</ram:TypeCode></rsm:ExchangedDocument>\n" +
            " <rsm:SupplyChainTradeTransaction>\n" +
            "  <ram:ApplicableHeaderTradeAgreement>\n" +
            "   <ram:SellerTradeParty><ram:Name>Muster Büro GmbH</ram:Name></ram:SellerTradeParty>\n" +
            "   <ram:BuyerTradeParty><ram:Name>Kunde AG</ram:Name></ram:BuyerTradeParty>\n" +
            "  </ram:ApplicableHeaderTradeAgreement>\n" +
            "  <ram:ApplicableHeaderTradeSettlement>\n" +
            "   <ram:PaymentReference>RE-2025-0815 Kundennummer 4711 vom 01.03.2025</ram:PaymentReference>\n" +
            "   <ram:InvoiceCurrencyCode>EUR</ram:InvoiceCurrencyCode>\n" +
            "   <ram:SpecifiedTradeSettlementPaymentMeans><ram:TypeCode>58</ram:TypeCode>\n" +
            "    <ram:PayeePartyCreditorFinancialAccount><ram:IBANID>DE02120300000000202051</ram:IBANID></ram:PayeePartyCreditorFinancialAccount>\n" +
            "    <ram:PayeeSpecifiedCreditorFinancialInstitution><ram:BICID>BYLADEM1001</ram:BICID></ram:PayeeSpecifiedCreditorFinancialInstitution>\n" +
            "   </ram:SpecifiedTradeSettlementPaymentMeans>\n" +
            "   <ram:SpecifiedTradeSettlementHeaderMonetarySummation><ram:GrandTotalAmount>238.00</ram:GrandTotalAmount>" +
            "<ram:TotalPrepaidAmount>119.00</ram:TotalPrepaidAmount><ram:DuePayableAmount>119.00</ram:DuePayableAmount></ram:SpecifiedTradeSettlementHeaderMonetarySummation>\n" +
            "  </ram:ApplicableHeaderTradeSettlement>\n" +
            " </rsm:SupplyChainTradeTransaction>\n" +
            "</rsm:CrossIndustryInvoice>\n";

        /// <summary>
        /// xUnit creates a new instance for each test, so every test writes its PDFs into a folder
        /// of its own.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "ZugferdTests_" + Guid.NewGuid().ToString("N"));

        public ZugferdTests()
        {
            Directory.CreateDirectory(mDir);
        }

        public void Dispose()
        {
            Directory.Delete(mDir, true);
        }

        [Fact]
        public void Rechnung_als_XML_wird_Auftrag()
        {
            // The string constructor gets the XML text itself here and a file path in the PDF
            // tests, so the reader is expected to tell the two apart.
            PruefeAuftrag(new ZugferdInvoiceReader(RECHNUNG).ZahlDaten);
        }

        [Fact]
        public void Rechnung_im_PDF_wird_Auftrag()
        {
            // The first PDF is fully read before the second is written. On a case-insensitive file
            // system both names address one file, which FileMode.Create then overwrites.
            PruefeAuftrag(new ZugferdInvoiceReader(MachePdf("rechnung.pdf", Encoding.UTF8.GetBytes(RECHNUNG))).ZahlDaten);
            // A file name in capitals, as Windows often gives it, is read the same way.
            PruefeAuftrag(new ZugferdInvoiceReader(MachePdf("RECHNUNG.PDF", Encoding.UTF8.GetBytes(RECHNUNG))).ZahlDaten);
        }

        [Fact]
        public void PDF_ohne_Rechnung_gibt_keinen_Auftrag()
        {
            // A PDF without the attachment yields a null ZahlDaten, not an empty order or an
            // exception.
            Assert.Null(new ZugferdInvoiceReader(MachePdf("brief.pdf", null)).ZahlDaten);
        }

        private static void PruefeAuftrag(MibelixAuftrag a)
        {
            Assert.NotNull(a);
            // The payee name comes from SellerTradeParty, not BuyerTradeParty; IBAN and BIC come
            // from the payment-means block.
            Assert.Equal("Muster Büro GmbH", a.Empfaenger);
            Assert.Equal("DE02120300000000202051", a.GegenKonto.IBAN);
            Assert.Equal("BYLADEM1001", a.GegenKonto.BIC);
            // Wert is compared as text with two decimals, the same form as DuePayableAmount.
            Assert.Equal("119.00", a.Betrag.Wert);
            Assert.Equal("EUR", a.Betrag.Waehrung);
            // The payment reference is the payee's remittance text, not an end-to-end ID.
            Assert.Equal("RE-2025-0815 Kundennummer 4711 vom 01.03.2025", a.Verwendungszweck);
            // The invoice has no end-to-end ID, so an empty string, not null, is expected.
            Assert.Equal("", a.EndToEndID);
        }

        /// <summary>
        /// A one-page PDF, with the XML attached as factur-x.xml when given.
        /// </summary>
        private string MachePdf(string sName, byte[] xml)
        {
            string datei = Path.Combine(mDir, sName);
            // FileMode.Create replaces any existing file of the same name.
            using (FileStream fs = new FileStream(datei, FileMode.Create))
            {
                Document doc = new Document();
                PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                // iText needs Open before any content is added.
                doc.Open();
                // The paragraph gives the page content; iText will not close a document that has
                // no pages.
                doc.Add(new Paragraph("Rechnung RE-2025-0815"));
                if (xml != null)
                    writer.AddFileAttachment(PdfFileSpecification.FileEmbedded(writer, "factur-x.xml", "factur-x.xml", xml));
                // Close finishes the PDF before the using block disposes the stream.
                doc.Close();
            }
            return datei;
        }
    }
}

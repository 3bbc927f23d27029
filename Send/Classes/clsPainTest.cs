/*
 * Builds SEPA XML in a chosen pain format, either for a single order or for a batch order. A
 * single order is filled from a record set by clsSendHbciNeu. A batch order is read from the
 * Sammelaufträge header row and its SammelEinzel rows. Both paths catch their exceptions, log them
 * and return "", so callers get an empty string on any failure. The SepaEinzel and SepaSammel
 * wrappers also log the XML length and its first 60 characters.
 */
using System;
using System.Linq;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Send.Classes
{
    class clsPainTest
    {
        /// <summary>
        /// The result is whatever GeneriereSepaXmlEinzel returns, so a failure arrives here as ""
        /// and is logged with length 0.
        /// </summary>
        public static string SepaEinzel(clsBank Bank, int KontoID, RecordSet rsAufträge, string pain)
        {
            Log.Add("PainTest: FillAuftrag");
            MibelixAuftrag auftrag = clsSendHbciNeu.FillSepaEinzelAuftrag(Bank, KontoID, rsAufträge);
            Log.Add("PainTest: Generiere XML");
            string xmlText = GeneriereSepaXmlEinzel(auftrag, pain);
            Log.Add("PainTest: XML Länge = " + xmlText.Length.ToString());
            // Substring(0, 60) needs at least 60 characters. The prefix is only logged for output
            // longer than that.
            if (xmlText.Length > 60)
            {
                Log.Add("PainTest: XML = " + xmlText.Substring(0, 60));
            }
            return xmlText;
        }

        public static string GeneriereSepaXmlEinzel(MibelixAuftrag Daten, string pain)
        {
            try
            {
                string sDate = "";
                
                if (Daten.Kennung == "HKCCS")
                {
                    sDate = MibelixProcs.TodayHbci();
                }

                MibelixSepa sepa;
                string sXml = "";
                // Kennung HKCCS, HKCSE and HKCDE build an EINZEL document. Any other Kennung
                // builds a GUT document. Both use the same pain format, with the second argument
                // false.
                switch (Daten.Kennung)
                {
                    case "HKCCS":
                    case "HKCSE":
                    case "HKCDE":
                        sepa = new MibelixSepa(mibelixGutLastKennung.EINZEL);
                        sepa.Add(Daten);
                        sXml = sepa.GenerateXML(pain, false);
                        break;
                    default:
                        sepa = new MibelixSepa(mibelixGutLastKennung.GUT);
                        sepa.Add(Daten);
                        sXml = sepa.GenerateXML(pain, false);
                        break;
                }
                // An empty result carries no error of its own, so the parser's log is copied in to
                // show why.
                if (string.IsNullOrEmpty(sXml))
                {
                    Log.Add("XML leer - Parser-Log:");
                    Log.Add(Logger.Log);
                    Log.Add("");
                }
                return sXml;

            }
            catch (Exception ex)
            {
                // The full exception text is logged, and "" is returned, the same value callers
                // see for empty XML.
                Log.Add("Fehler: " + ex.ToString());
                return "";
            }
        }

        public static string SepaSammel(int SammelID, int KontoID, string pain)
        {
            Log.Add("PainSepaSammel: Generiere XML");
            string xmlText = GeneriereSepaXmlSammel(SammelID, KontoID, pain);
            Log.Add("PainSepaSammel: XML Länge = " + xmlText.Length.ToString());
            if (xmlText.Length > 60)
            {
                Log.Add("PainSepaSammel: XML = " + xmlText.Substring(0, 60));
            }
            return xmlText;

        }

        /// <summary>
        /// One MibelixAuftrag is created per SammelEinzel row. Header values (RefNr, GläubigerID,
        /// AusfDatum, Sequenz, Kennung) and the ordering account are copied into each one, because
        /// every order must carry them. All orders are then rendered together by GenerateXMLSammel.
        /// </summary>
        public static string GeneriereSepaXmlSammel(int SammelID, int KontoID, string pain)
        {
            try
            {
                var Konto = Global.Konten.ItemByID(KontoID);
                var sepa = new MibelixSepa();
                RecordSet Sam = new RecordSet("Select * from Sammelaufträge where ID = " + SammelID.ToString(), Global.Db);
                Sam.MoveFirst();
                string Kennung = Sam.GetValue("Kennung");
                // An empty Kennung ends the build with "" before any SammelEinzel rows are read.
                if (Kennung == "")
                {
                    Sam.Close();
                    return "";
                }

                // ORDER BY ID puts the transactions into the XML in ascending row ID.
                var rsSamEinzel = new RecordSet("SELECT * FROM SammelEinzel where SammelID = " + SammelID.ToString() + " ORDER BY ID", Global.Db);
                try
                {
                    rsSamEinzel.MoveFirst();
                    while (!rsSamEinzel.EOF)
                    {
                        var Daten = new MibelixAuftrag();
                        Daten.RefNr = Sam.GetValue("RefNr");
                        clsSendHbciNeu.FillAuftragsKonto(Daten.Konto, Konto);            // auftraggebendes Konto, Kontoinhaber
                        Daten.AuftragGeber = Konto.Inhaber;
                        Daten.Kennung = Kennung;
                        Daten.GegenKonto.IBAN = rsSamEinzel.GetValue("Konto_Empf");
                        Daten.GegenKonto.BIC = rsSamEinzel.GetValue("BLZ_Empf");
                        Daten.GläubigerID = Sam.GetValue("GläubigerID");
                        Daten.AusfDatum = Sam.GetValue("AusfDatum");

                        // MandatsRef holds the mandate reference and the signature date, separated
                        // by a tab. Example: "REF1\tX" sets Mandatsref "REF1" and DtOfSgntr "X".
                        // Without a tab, only Mandatsref is set.
                        var sArr = rsSamEinzel.GetValue("MandatsRef").Split('\t');
                        if (sArr.Count() > 0) Daten.Mandatsref = sArr[0];
                        if (sArr.Count() > 1) Daten.DtOfSgntr = sArr[1];

                        Daten.SequenceTyp = Sam.GetValue("Sequenz");
                        Daten.Betrag.Wert = rsSamEinzel.GetValue("Betrag");
                        Daten.Betrag.Waehrung = rsSamEinzel.GetValue("Währung");
                        Daten.Empfaenger = rsSamEinzel.GetValue("Name");
                        Daten.Verwendungszweck = AutoText.Get(rsSamEinzel.GetValue("Vwz"));
                        // The same TextSchl column fills both TextSchl and PurposeCode.
                        Daten.TextSchl = rsSamEinzel.GetValue("TextSchl");
                        Daten.PurposeCode = rsSamEinzel.GetValue("TextSchl");
                        Daten.EndToEndID = rsSamEinzel.GetValue("EndToEndId");
                        sepa.Add(Daten);
                        rsSamEinzel.MoveNext();
                    }
                }
                finally
                {
                    // The detail record set is disposed even when a row throws during filling.
                    if (rsSamEinzel != null) rsSamEinzel.Dispose();
                }

                Sam.Close();

                return sepa.GenerateXMLSammel(pain, false);
            }
            catch (Exception ex)
            {

                // Any failure, for example while reading a row, is logged in full and ends with
                // "".
                Log.Add(ex.ToString());
                // Warnung (log; a message box only with the UI) instead of MessageBox, so the batch
                // XML is built without WPF (tests).
                MibelixOption.Warnung(ex.ToString(), "GeneriereSepaXMLSammel");
                return "";
            }
        }
    }
}

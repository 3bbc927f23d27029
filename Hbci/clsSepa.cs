/*
 * Turns a single SEPA order into pain XML. The order code picks credit transfer or direct debit,
 * and the pain version comes from the descriptor in the bank parameter data. Helpers copy account
 * fields, split tab-separated mandate data and optionally replace umlauts, with that option read
 * once and cached in static fields. Errors are logged and produce an empty string instead of an
 * exception.
 */
using System;

using PublicEvents = Mibelix.Syleno.Hbci.PublicEvents;
using Log    = Mibelix.Syleno.Procs.Log;

using Mibelix.Syleno.Procs;

using MibelixOption = Mibelix.Syleno.Option.MibelixOption;


using Mibelix.Syleno.Parser;

namespace Mibelix.Syleno.Hbci
{
    //-----------------------------------------------------------------------------------------------
    //
    // Klasse / Modul: clsSepa 
    //
    // Funktion      : Verarbeitung der SEPA-Daten im Dialog
    //
    //-----------------------------------------------------------------------------------------------
    internal static class clsSepa
    {
        /// <summary>
        /// This flag guards a one-time read of the option into mReplaceUmlaute; once it is true,
        /// later changes to the option are not seen for the rest of the process.
        /// </summary>
        private static bool mReplaceUmlauteLoaded = false;
        private static bool mReplaceUmlaute;

        /// <summary>
        /// HKCCS and HKCSE both produce a credit transfer with the Gutschrift version. Every other
        /// code, including an unknown one, produces a direct debit.
        /// </summary>
        public static string GeneriereSepaXmlEinzel(MibelixAuftrag Daten, MibelixBPD bpd)
        {
            try
            {
                string datum = "";
                if (Daten.Kennung == "HKCCS") datum = MibelixProcs.TodayHbci();

                MibelixSepa Sepa;
                string xml = "";
                if (Daten.Kennung == "HKCCS")
                {
                    Log.Add("  SEPA-Überweisung");
                    Sepa = new MibelixSepa(mibelixGutLastKennung.Gutschrift);
                    Sepa.Add(Daten);

                    mibelixXMLVersion xmlVers = GetXMLVersionGutschrift(bpd);
                    xml = Sepa.GenerateXML(mibelixXMLFormat.StringXML, xmlVers);
                }
                else if (Daten.Kennung == "HKCSE")
                {
                    Log.Add("  SEPA-Termin-Überweisung");
                    Sepa = new MibelixSepa(mibelixGutLastKennung.Gutschrift);
                    Sepa.Add(Daten);

                    mibelixXMLVersion vers = GetXMLVersionGutschrift(bpd);
                    xml = Sepa.GenerateXML(mibelixXMLFormat.StringXML, vers);
                }
                else
                {
                    Log.Add("  Lastschrift - SetzeMandatsDaten");
                    Sepa = new MibelixSepa(mibelixGutLastKennung.Lastschrift);
                    Sepa.Add(Daten);

                    mibelixXMLVersion vers = GetXMLVersionLastschrift(bpd);
                    xml = Sepa.GenerateXML(mibelixXMLFormat.StringXML, vers);
                    // Only the direct debit branch dumps the parser log on an empty result; an
                    // empty credit transfer XML is returned without it.
                    if (string.IsNullOrEmpty(xml)) 
                    { 
                        Log.Add("XML leer - Parser-Log:");
                        Log.Add(Mibelix.Syleno.Parser.Logger.Log);
                        Log.Add("");
                    }

                }

                return xml;
            }
            catch (Exception ex)
            {
                // Any exception from building or generating ends in "", so callers have to treat
                // an empty string as failure.
                Log.Add("Fehler: " + ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// With the flag on, "Müße" becomes "Muesse"; with it off the text comes back unchanged. A
        /// null text with the flag on throws at the first Replace.
        /// </summary>
        private static string ReplaceUmlaute(string text)
        {
            if (mReplaceUmlauteLoaded == false)
            {
                mReplaceUmlaute = MibelixOption.Flag.EbicsUmlauteErsetzen;
                Log.Add("  Umlaute ersetzen = " + mReplaceUmlaute.ToString());
                mReplaceUmlauteLoaded = true;
            }
            if (mReplaceUmlaute)
            {
                string result = text.Replace("ä", "ae");

                result = result.Replace("ö", "oe");
                result = result.Replace("ü", "ue");
                result = result.Replace("Ä", "Ae");
                result = result.Replace("Ö", "Oe");
                result = result.Replace("Ü", "Ue");

                result = result.Replace("ß", "ss");

                return result;
            }
            else
            {
                return text;
            }
        }

        /// <summary>
        /// Expects "reference TAB signature date TAB sequence type". With two parts, as in "M1\tX",
        /// GetUpperBound is 1, so the sequence falls back to "RCUR". With fewer than two parts or
        /// null input, the exception is caught and logged, and fields assigned before it keep their
        /// values.
        /// </summary>
        private static void SEPASetzeMandatsDaten(MibelixAuftrag Daten, string MandatsDaten)
        {
            try
            {
                string[] teile = MandatsDaten.Split('\t');
                Daten.Mandatsref   = teile[0];
                Daten.DtOfSgntr    = teile[1];
                if (teile.GetUpperBound(0) > 1)
                {
                    Daten.SequenceTyp  = teile[2];
                }
                else
                {
                    Log.Add("Fehlerhafte Mandats-Daten - keine Sequenz");
                    Daten.SequenceTyp  = "RCUR";
                }

            }
            catch   
            {
                Log.Add("Fehlerhafte Mandats-Daten: " + MandatsDaten);
            }
        }

        /// <summary>
        /// Copies the five account fields one to one without any null check.
        /// </summary>
        private static void FillAuftragsKonto(KontoDaten VonKonto, MibelixKonto Konto)
        {
            Konto.Nummer   = VonKonto.KontoNummer;
            Konto.BLZ      = VonKonto.BLZ_Konto;
            Konto.Waehrung = VonKonto.KontoWährung;
            Konto.IBAN     = VonKonto.IBAN;
            Konto.BIC      = VonKonto.BIC;
        }

        /// <summary>
        /// Starts at PainDefault and tests the lower-cased descriptor against each known name. The
        /// checks are not exclusive, so the last match wins: a descriptor containing both
        /// "pain.001.001.03" and "pain.001.001.02" yields Pain001001002. A null or empty descriptor
        /// keeps PainDefault.
        /// </summary>
        public static mibelixXMLVersion GetXMLVersionGutschrift(MibelixBPD bpd)
        {
            mibelixXMLVersion xmlVers = mibelixXMLVersion.PainDefault;
            if (!String.IsNullOrEmpty(bpd.SepaPainDescriptor))
            {
                Log.AddValue("PainDescriptor", bpd.SepaPainDescriptor);
                if (bpd.SepaPainDescriptor.ToLower().Contains("pain.001.001.03")) xmlVers = mibelixXMLVersion.Pain001001003;
                if (bpd.SepaPainDescriptor.ToLower().Contains("pain.001.003.03")) xmlVers = mibelixXMLVersion.Pain001003003;
                if (bpd.SepaPainDescriptor.ToLower().Contains("pain.001.002.03")) xmlVers = mibelixXMLVersion.Pain001002003;
                if (bpd.SepaPainDescriptor.ToLower().Contains("pain.001.002.02")) xmlVers = mibelixXMLVersion.Pain001002002;
                if (bpd.SepaPainDescriptor.ToLower().Contains("pain.001.001.02")) xmlVers = mibelixXMLVersion.Pain001001002;
            }
            return xmlVers;
        }
        /// <summary>
        /// Uses the same scheme: PainDefault unless the descriptor contains one of the listed
        /// names, with the later check winning when several match.
        /// </summary>
        public static mibelixXMLVersion GetXMLVersionLastschrift(MibelixBPD bpd)
        {
            mibelixXMLVersion xmlVers = mibelixXMLVersion.PainDefault;
            if (!String.IsNullOrEmpty(bpd.SepaPainDescriptor))
            {
                Log.AddValue("PainDescriptor", bpd.SepaPainDescriptor);
                if (bpd.SepaPainDescriptor.ToLower().Contains("pain.001.001.03")) xmlVers = mibelixXMLVersion.Pain001001003;
                if (bpd.SepaPainDescriptor.ToLower().Contains("pain.001.003.03")) xmlVers = mibelixXMLVersion.Pain001003003;
                if (bpd.SepaPainDescriptor.ToLower().Contains("pain.001.002.03")) xmlVers = mibelixXMLVersion.Pain001002003;
                if (bpd.SepaPainDescriptor.ToLower().Contains("pain.001.002.02")) xmlVers = mibelixXMLVersion.Pain001002002;
                if (bpd.SepaPainDescriptor.ToLower().Contains("pain.001.001.02")) xmlVers = mibelixXMLVersion.Pain001001002;
            }
            return xmlVers;
        }
    }
}

/*
 * Holds segment identifiers as string constants and maps business transaction identifiers to
 * readable German labels for display and logging. GetSegmentText does the lookup and falls back to
 * the identifier itself.
 */
using System.Collections.Generic;

namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Kennungen der Segmente, die die Antwortauswertung unterscheidet, und die Texte der
    /// Geschäftsvorfälle für Anzeige und Protokoll.
    /// </summary>
    public static class HbciSegmente
    {
        public const string HNHBK = "HNHBK";
        public const string HNSHK = "HNSHK";
        public const string HNSHA = "HNSHA";
        public const string HKIDN = "HKIDN";
        public const string HIRMG = "HIRMG";
        public const string HIRMS = "HIRMS";
        public const string HIBPA = "HIBPA";
        public const string HIUPA = "HIUPA";
        public const string HIUPD = "HIUPD";
        public const string HISYN = "HISYN";
        public const string HISPA = "HISPA";
        public const string HITAN = "HITAN";
        public const string HIKAZ = "HIKAZ";
        public const string HICAZ = "HICAZ";
        public const string DIBUM = "DIBUM";
        public const string DIKKU = "DIKKU";

        /// <summary>
        /// Keys are order identifiers (HK…), and the lookup is case-sensitive, so "hksal" is not
        /// found. The response identifiers among the constants above have no entry and come back
        /// unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> Texte = new Dictionary<string, string>
        {
            { "HKIDN", "Dialog-Initialisierung" }, { "HKEND", "Dialog beenden" }, { "HKSYN", "Synchronisierung" },
            { "HKISA", "Bankschlüssel abrufen" }, { "HKSAK", "Schlüssel senden" }, { "HKSSP", "Schlüssel sperren" },
            { "HKSAL", "Saldo abrufen" }, { "HKKAZ", "Umsätze abrufen" }, { "HKCAZ", "Umsätze abrufen (camt)" },
            { "HKSPA", "SEPA-Kontoverbindungen abrufen" }, { "HKCCS", "SEPA-Überweisung" }, { "HKCSE", "SEPA-Terminüberweisung" },
            { "HKDSE", "SEPA-Lastschrift" }, { "HKDME", "SEPA-Sammellastschrift" }, { "HKCDE", "SEPA-Dauerauftrag einrichten" },
            { "HKDSB", "Bestand SEPA-Lastschriften abrufen" }, { "HKDSW", "Widerspruch SEPA-Lastschrift" },
            { "HKTAN", "TAN-Verfahren" }, { "HKTAB", "TAN-Medien abrufen" }, { "HKTSY", "TAN-Generator synchronisieren" },
            { "HKPAE", "PIN-Änderung" },
        };

        /// <summary>Der Text eines Geschäftsvorfalls, z.B. "Saldo abrufen" für HKSAL; sonst die Kennung.</summary>
        public static string GetSegmentText(string kennung)
        {
            // Null gives "", a known key gives its text, and any other identifier comes back as it
            // is. For example, "HKSAL" gives "Saldo abrufen" and "HIRMS" gives "HIRMS".
            return kennung != null && Texte.TryGetValue(kennung, out string text) ? text : kennung ?? "";
        }
    }

    /// <summary>Kennungen von Auftrags- und Parametersegmenten.</summary>
    public static class Segmente
    {
        /// <summary>
        /// These are order identifiers, plus the parameter segments HIKOM and HISHV below; each
        /// value equals its constant's name.
        /// </summary>
        public const string HKSAL = "HKSAL";
        public const string HKKAZ = "HKKAZ";
        public const string HKCAZ = "HKCAZ";
        public const string HKCCS = "HKCCS";
        public const string HIKOM = "HIKOM";
        public const string HISHV = "HISHV";
    }
}

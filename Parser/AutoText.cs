using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Textbausteine im Verwendungszweck, beim Senden durch das heutige Datum ersetzt:
    /// %DATUM% (TT.MM.JJJJ), %TAG%, %MONAT% (zweistellig), %MONATSNAME%, %JAHR% (Groß- und
    /// Kleinschreibung gleich). Andere Texte bleiben, wie sie sind.
    /// </summary>
    public static class AutoText
    {
        private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

        public static string Get(string text)
        {
            return Get(text, DateTime.Today);
        }

        /// <summary>Die Textbausteine für den Tag heute.</summary>
        public static string Get(string text, DateTime heute)
        {
            if (string.IsNullOrEmpty(text) || !text.Contains('%')) return text ?? "";
            return Regex.Replace(text, "%(DATUM|TAG|MONATSNAME|MONAT|JAHR)%", m =>
            {
                switch (m.Groups[1].Value.ToUpperInvariant())
                {
                    case "DATUM": return heute.ToString("dd.MM.yyyy", De);
                    case "TAG": return heute.ToString("dd", De);
                    case "MONATSNAME": return heute.ToString("MMMM", De);
                    case "MONAT": return heute.ToString("MM", De);
                    default: return heute.ToString("yyyy", De);
                }
            }, RegexOptions.IgnoreCase);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mibelix.Syleno.Option
{
    /// <summary>
    /// Liest und schreibt Werte in INI-Dateien ([Abschnitt], Schlüssel=Wert, ANSI wie die
    /// Windows-Profilfunktionen). Ein fehlender Wert ist der leere Text.
    /// </summary>
    public static class clsINIFile
    {
        /// <summary>
        /// Latin-1 serves as ANSI here. Characters outside it do not survive a write.
        /// </summary>
        private static readonly Encoding ANSI = Encoding.Latin1;

        public static string ReadIniValue(string sFile, string sSection, string sKey)
        {
            // A missing file, section or key reads as "".
            if (String.IsNullOrEmpty(sFile) || !File.Exists(sFile)) return "";
            bool bSection = false;
            foreach (string zeile in File.ReadAllLines(sFile, ANSI))
            {
                string s = zeile.Trim();
                if (s.StartsWith("[") && s.EndsWith("]"))
                {
                    // A header is a trimmed line in brackets, and its name is compared ignoring
                    // case. A later header with the same name switches reading on again.
                    bSection = String.Equals(s.Substring(1, s.Length - 2).Trim(), sSection, StringComparison.OrdinalIgnoreCase);
                }
                else if (bSection)
                {
                    int i = s.IndexOf('=');
                    // i > 0 skips lines without '=' or starting with it. The first matching key
                    // wins. Example: "  Pfad = C:\x " gives "C:\x".
                    if (i > 0 && String.Equals(s.Substring(0, i).Trim(), sKey, StringComparison.OrdinalIgnoreCase))
                    {
                        return s.Substring(i + 1).Trim();
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Ersetzt den Wert oder fügt ihn am Ende seines Abschnitts an; Datei und Abschnitt werden
        /// bei Bedarf angelegt.
        /// </summary>
        public static void WriteIniValue(string sFile, string sSection, string sKey, string sValue)
        {
            // The whole file is read and written again on every call.
            List<string> zeilen = File.Exists(sFile) ? new List<string>(File.ReadAllLines(sFile, ANSI)) : new List<string>();
            // iEnde defaults to the end of the file, which is where the section ends if it is the
            // last one.
            int iSection = -1, iEnde = zeilen.Count;
            for (int i = 0; i < zeilen.Count; i++)
            {
                string s = zeilen[i].Trim();
                if (s.StartsWith("[") && s.EndsWith("]"))
                {
                    // The next header ends the first matching section. A later section with the
                    // same name is never changed.
                    if (iSection >= 0) { iEnde = i; break; }
                    if (String.Equals(s.Substring(1, s.Length - 2).Trim(), sSection, StringComparison.OrdinalIgnoreCase)) iSection = i;
                }
                else if (iSection >= 0)
                {
                    int j = s.IndexOf('=');
                    if (j > 0 && String.Equals(s.Substring(0, j).Trim(), sKey, StringComparison.OrdinalIgnoreCase))
                    {
                        // The line is rewritten as sKey=sValue without spaces, using the caller's
                        // spelling of the key.
                        zeilen[i] = sKey + "=" + sValue;
                        File.WriteAllLines(sFile, zeilen, ANSI);
                        return;
                    }
                }
            }
            if (iSection < 0)
            {
                zeilen.Add("[" + sSection + "]");
                iEnde = zeilen.Count;
            }
            // The key goes directly before the next header, after any blank lines that close the
            // section.
            zeilen.Insert(iEnde, sKey + "=" + sValue);
            File.WriteAllLines(sFile, zeilen, ANSI);
        }
    }
}

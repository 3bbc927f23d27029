/*
 * Makes a single pass over the text with a quoted/unquoted flag, collecting the current field in a
 * StringBuilder and the current record's fields in a list; a newline outside quotes closes the
 * record and appends it to Zeilen. Example with ';': the line a;"b;""c""" gives the fields a and
 * b;"c".
 */
using System.Collections.Generic;
using System.Text;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Zerlegt eine CSV-Datei in Zeilen und Spalten: Trennzeichen frei, Felder in
    /// Anführungszeichen dürfen Trennzeichen, Zeilenumbrüche und verdoppelte Anführungszeichen
    /// enthalten. Die ersten iKopfzeilen Zeilen und leere Zeilen entfallen; ein nicht
    /// geschlossenes Anführungszeichen meldet der Logger als Fehler.
    /// </summary>
    public class MibelixCSV
    {
        public List<string[]> Zeilen { get; } = new List<string[]>();

        public MibelixCSV(string sText, char cTrenner, int iKopfzeilen)
        {
            Logger.Clear();
            List<string> lFelder = new List<string>();
            StringBuilder sb = new StringBuilder();
            bool bInQuote = false;
            int iZeile = 0;
            // CRLF is reduced to LF first, so a quoted field containing CRLF keeps only the LF; a
            // lone CR stays as text.
            sText = (sText ?? "").Replace("\r\n", "\n");
            // The loop runs one step past the end and treats that step as a newline, which flushes
            // the last record even when the text lacks a final line break.
            for (int i = 0; i <= sText.Length; i++)
            {
                char c = i < sText.Length ? sText[i] : '\n';
                if (bInQuote && i < sText.Length)
                {
                    // Inside quotes, a doubled quote yields one quote and skips the second. A
                    // single quote closes the field, and any text after it up to the separator is
                    // appended unquoted.
                    if (c == '"' && i + 1 < sText.Length && sText[i + 1] == '"')
                    {
                        sb.Append('"');
                        i++;
                    }
                    else if (c == '"') bInQuote = false;
                    else sb.Append(c);
                }
                else if (bInQuote)
                {
                    // Reaching the end while still inside quotes logs the record number and stops;
                    // records already collected stay in Zeilen.
                    Logger.WriteLog("CSV: Anführungszeichen in Zeile " + (iZeile + 1).ToString() + " nicht geschlossen", true);
                    return;
                }
                else if (c == '"' && sb.ToString().Trim().Length == 0)
                {
                    sb.Clear();
                    bInQuote = true;
                }
                else if (c == cTrenner)
                {
                    lFelder.Add(sb.ToString().Trim());
                    sb.Clear();
                }
                else if (c == '\n')
                {
                    lFelder.Add(sb.ToString().Trim());
                    sb.Clear();
                    // iZeile counts records ended by unquoted newlines, empty ones included, so
                    // header lines are counted the same way. Newlines inside quotes do not count.
                    iZeile++;
                    // A record holding a single empty field is an empty line and is dropped.
                    if (iZeile > iKopfzeilen && (lFelder.Count > 1 || lFelder[0] != "")) Zeilen.Add(lFelder.ToArray());
                    lFelder.Clear();
                }
                else sb.Append(c);
            }
        }
    }
}

/*
 * Converts the checked rule conditions into the tab-separated text stored for a rule, and converts
 * that text back. Text writes exactly what Lesen reads, so both must keep the same separators and
 * field order.
 */
using System.Collections.Generic;
using Mibelix.Syleno.Controls;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Die Bedingungen einer Regel in Regeln.Daten, wie clsRegeln sie anlegt: je Bedingung
    /// "Kürzel~Vergleich~Text", durch Tab getrennt (Kürzel = MibelixRegel.RegelKurz,
    /// Vergleich = MibelixRegel.cbo).
    /// </summary>
    public static class clsRegelText
    {
        public static string Text(IEnumerable<MibelixRegel> regeln)
        {
            List<string> l = new List<string>();
            foreach (MibelixRegel r in regeln)
            {
                // Unchecked conditions are not stored, and neither are conditions without text.
                if (!r.Checked || string.IsNullOrEmpty(r.Text)) continue;
                // Tabs inside the text become spaces so they cannot split the entry.
                l.Add(r.RegelKurz + "~" + r.cbo.ToString() + "~" + r.Text.Replace("\t", " "));
            }
            return string.Join("\t", l);
        }

        public static List<MibelixRegel> Lesen(string sDaten)
        {
            List<MibelixRegel> l = new List<MibelixRegel>();
            foreach (string s in (sDaten ?? "").Split('\t'))
            {
                // The split stops at three parts, so a '~' inside the text stays there. Entries
                // with fewer parts are skipped, such as the single empty entry that empty data
                // produces.
                string[] t = s.Split(new[] { '~' }, 3);
                if (t.Length < 3) continue;
                int iCbo;
                // A comparison that does not parse becomes 0.
                int.TryParse(t[1], out iCbo);
                l.Add(new MibelixRegel { RegelKurz = t[0], cbo = iCbo, Text = t[2], Checked = true });
            }
            return l;
        }
    }
}

// Plain stand-in bank for tests and runs, not a real bank: the FinTS 3.0 syntax (Formals, part B)
// it reads and writes. A message is handled as a Latin-1 string, one char per byte, so that
// binary data '@n@' counts bytes. Delimiters: ' ends a segment, + a data element, : a group
// element; ? escapes the next character.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Bank
{
    /// <summary>
    /// One received segment. De[0] is the segment header (Kennung, Nummer, Version, Bezug); each
    /// further entry is one data element with its group elements, unescaped. De[n] is element n+1
    /// in the spec's numbering.
    /// </summary>
    internal class Segment
    {
        public readonly List<List<string>> De = new List<List<string>>();

        /// <summary>The segment as it stood in the message (for the signature of RDH/RAH messages).</summary>
        public string Text;

        public string Kennung => Get(0, 0);

        public int Nr => int.TryParse(Get(0, 1), out int n) ? n : 0;

        public int Version => int.TryParse(Get(0, 2), out int v) ? v : 0;

        public string Get(int de, int gr = 0)
        {
            return de < De.Count && gr < De[de].Count ? De[de][gr] : "";
        }
    }

    internal static class FinTS
    {
        public static readonly Encoding Latin1 = Encoding.Latin1;

        public static List<Segment> Parse(string msg)
        {
            List<Segment> segmente = new List<Segment>();
            Segment seg = new Segment();
            List<string> de = new List<string>();
            StringBuilder sb = new StringBuilder();
            int anfang = 0;
            for (int i = 0; i < msg.Length; i++)
            {
                char c = msg[i];
                if (c == '?')
                {
                    sb.Append(msg[++i]);
                }
                else if (c == '@' && sb.Length == 0)
                {
                    // Binary data: @length@ followed by exactly that many bytes, taken as they are.
                    int ende = msg.IndexOf('@', i + 1);
                    int len = int.Parse(msg.Substring(i + 1, ende - i - 1));
                    sb.Append(msg, ende + 1, len);
                    i = ende + len;
                }
                else if (c == ':')
                {
                    de.Add(sb.ToString());
                    sb.Clear();
                }
                else if (c == '+' || c == '\'')
                {
                    de.Add(sb.ToString());
                    sb.Clear();
                    seg.De.Add(de);
                    de = new List<string>();
                    if (c == '\'')
                    {
                        seg.Text = msg.Substring(anfang, i + 1 - anfang);
                        anfang = i + 1;
                        segmente.Add(seg);
                        seg = new Segment();
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            if (sb.Length > 0 || seg.De.Count > 0) throw new System.FormatException("Segmentende fehlt");
            return segmente;
        }

        /// <summary>Escapes the syntax characters of a text value.</summary>
        public static string Esc(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s ?? "")
            {
                if (c == '?' || c == '@' || c == '\'' || c == ':' || c == '+') sb.Append('?');
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>Binary data element: @length@ and the bytes (a Latin-1 string).</summary>
        public static string Bin(string daten)
        {
            return "@" + daten.Length + "@" + daten;
        }

        /// <summary>A data element group from already escaped parts; trailing empty parts go.</summary>
        public static string Deg(params string[] teile)
        {
            int n = teile.Length;
            while (n > 0 && string.IsNullOrEmpty(teile[n - 1])) n--;
            return string.Join(":", teile.Take(n));
        }

        /// <summary>A whole segment from already escaped data elements; trailing empty ones go.</summary>
        public static string Seg(string kennung, int nr, int version, int bezug, params string[] des)
        {
            string kopf = kennung + ":" + nr + ":" + version + (bezug > 0 ? ":" + bezug : "");
            int n = des.Length;
            while (n > 0 && string.IsNullOrEmpty(des[n - 1])) n--;
            return kopf + string.Concat(des.Take(n).Select(d => "+" + d)) + "'";
        }

        /// <summary>Amount in the format wrt: decimal comma, no thousands separator.</summary>
        public static string Wrt(decimal betrag)
        {
            return System.Math.Abs(betrag).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',');
        }
    }
}

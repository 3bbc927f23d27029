using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Log = Mibelix.Syleno.Procs.Log;

namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Ein Datenelement (oder eine Datenelementgruppe) eines Segments. SubElemente sind die Teile
    /// ohne Entwertung (Binärdaten ein Zeichen je Byte), Value die Teile mit ":" verbunden,
    /// ValueEscaped das Element, wie es in der Nachricht steht.
    /// </summary>
    public class MibelixElement
    {
        internal MibelixSegment Segment;
        internal Elements Id;
        internal readonly List<bool> Binaer = new List<bool>();

        public int Position { get; internal set; }

        public List<string> SubElemente { get; } = new List<string>();

        public string Value
        {
            get { return string.Join(":", SubElemente); }
        }

        public string ValueEscaped
        {
            get
            {
                int n = SubElemente.Count;
                while (n > 0 && SubElemente[n - 1] == "") n--;
                return string.Join(":", SubElemente.Take(n).Select((t, i) => Binaer[i] ? "@" + t.Length + "@" + t : Globals.EntwerteString(t)));
            }
        }

        /// <summary>
        /// Der Teil sub dieser Gruppe (nach HbciLayout), offset Teile weiter; "" wenn es ihn nicht gibt.
        /// </summary>
        public string GetSubElementValue(SubElements sub, int offset)
        {
            HbciLayout.Lage lage = Segment == null ? null : HbciLayout.Suche(Segment.Kennung, Segment.Version, Id);
            int i = lage == null ? -1 : lage.Teile.IndexOf(sub);
            if (i < 0) return "";
            i += offset;
            return i < SubElemente.Count ? SubElemente[i] : "";
        }

        internal void Setze(int teil, string text, bool binaer)
        {
            while (SubElemente.Count <= teil)
            {
                SubElemente.Add("");
                Binaer.Add(false);
            }
            SubElemente[teil] = text ?? "";
            Binaer[teil] = binaer;
        }
    }

    /// <summary>
    /// Ein FinTS-Segment: Kopf (Kennung, Nummer, Version, Bezugssegment) und Datenelemente. Werte
    /// werden so gesetzt, wie sie in der Nachricht stehen sollen (schon entwertet, Gruppen mit ":",
    /// Binärdaten mit "@Länge@"); gelesen werden sie ohne Entwertung.
    /// </summary>
    public class MibelixSegment
    {
        public string Kennung { get; private set; }

        public int Version { get; private set; }

        public int Nummer { get; internal set; }

        /// <summary>Bei Antworten: die Nummer des Kundensegments, auf das es sich bezieht (0: keins).</summary>
        public int Bezug { get; internal set; }

        /// <summary>Alle Elemente; Elemente[0] ist der Segmentkopf (Position 1).</summary>
        public List<MibelixElement> Elemente { get; } = new List<MibelixElement>();

        public MibelixSegment(string kennung, MibelixBPD bpd) : this(kennung, HbciLayout.Version(kennung, bpd))
        {
        }

        public MibelixSegment(string kennung, int version)
        {
            Kennung = kennung;
            Version = version;
            Element(1);
        }

        /// <summary>Ein Segment aus Elementen, wie sie in der Nachricht stehen (ab Position 2).</summary>
        internal static MibelixSegment Roh(string kennung, int version, params string[] elemente)
        {
            MibelixSegment seg = new MibelixSegment(kennung, version);
            for (int i = 0; i < elemente.Length; i++) seg.SetzeRoh(i + 2, elemente[i]);
            return seg;
        }

        public void SetValue(Elements element, object value)
        {
            HbciLayout.Lage lage = Lage(element);
            if (lage != null) SetzeRoh(lage.Position, Convert.ToString(value));
        }

        public void SetValue(Elements element, SubElements sub, string value)
        {
            HbciLayout.Lage lage = Lage(element);
            int teil = lage == null ? -1 : lage.Teile.IndexOf(sub);
            if (teil < 0)
            {
                Log.Add("MibelixSegment " + Kennung + ":" + Version + ": kein Teil " + element + "/" + sub);
                return;
            }
            List<(string Text, bool Binaer)> teile = Zerlege(value ?? "", ':', false);
            Element(lage.Position).Setze(teil, teile.Count > 0 ? teile[0].Text : "", teile.Count > 0 && teile[0].Binaer);
        }

        public void SetBinaryValue(Elements element, SubElements sub, byte[] value)
        {
            HbciLayout.Lage lage = Lage(element);
            int teil = lage == null ? -1 : lage.Teile.IndexOf(sub);
            if (teil >= 0) Element(lage.Position).Setze(teil, Encoding.Latin1.GetString(value ?? new byte[0]), true);
        }

        public string GetValue(Elements element)
        {
            MibelixElement e = GetElement(element);
            return e == null ? "" : e.Value;
        }

        public string GetValue(Elements element, SubElements sub)
        {
            MibelixElement e = GetElement(element);
            return e == null ? "" : e.GetSubElementValue(sub, 0);
        }

        /// <summary>Das Element; null, wenn das Segment es nicht hat.</summary>
        public MibelixElement GetElement(Elements element)
        {
            HbciLayout.Lage lage = HbciLayout.Suche(Kennung, Version, element);
            if (lage == null || lage.Position > Elemente.Count) return null;
            MibelixElement e = Elemente[lage.Position - 1];
            e.Id = element;
            return e;
        }

        /// <summary>Das Element und alle folgenden (wiederholte Gruppen wie die TAN-Medien-Liste).</summary>
        public List<MibelixElement> ElementeFrom(Elements element)
        {
            HbciLayout.Lage lage = HbciLayout.Suche(Kennung, Version, element);
            List<MibelixElement> liste = lage == null ? new List<MibelixElement>() : Elemente.Skip(lage.Position - 1).ToList();
            foreach (MibelixElement e in liste) e.Id = element;
            return liste;
        }

        /// <summary>Die Binärdaten des Elements als Text, ein Zeichen je Byte.</summary>
        public string GetBinaryString(Elements element)
        {
            HbciLayout.Lage lage = HbciLayout.Suche(Kennung, Version, element);
            if (lage == null || lage.BinaerPosition > Elemente.Count) return "";
            MibelixElement e = Elemente[lage.BinaerPosition - 1];
            return e.SubElemente.Count > 0 ? e.SubElemente[0] : "";
        }

        public byte[] GetBinaryBytes(Elements element)
        {
            return Encoding.Latin1.GetBytes(GetBinaryString(element));
        }

        /// <summary>Teil 'teil' (ab 0) des Elements an Position 'position'; "" wenn es ihn nicht gibt.</summary>
        internal string Teil(int position, int teil)
        {
            if (position > Elemente.Count) return "";
            List<string> t = Elemente[position - 1].SubElemente;
            return teil < t.Count ? t[teil] : "";
        }

        /// <summary>Das Segment, wie es in der Nachricht steht, mit dem Endezeichen.</summary>
        public override string ToString()
        {
            Elemente[0].SubElemente.Clear();
            Elemente[0].Binaer.Clear();
            Elemente[0].Setze(0, Kennung, false);
            Elemente[0].Setze(1, Nummer.ToString(), false);
            Elemente[0].Setze(2, Version.ToString(), false);
            if (Bezug > 0) Elemente[0].Setze(3, Bezug.ToString(), false);
            List<string> texte = Elemente.Select(e => e.ValueEscaped).ToList();
            while (texte.Count > 1 && texte[texte.Count - 1] == "") texte.RemoveAt(texte.Count - 1);
            return string.Join("+", texte) + "'";
        }

        private HbciLayout.Lage Lage(Elements element)
        {
            HbciLayout.Lage lage = HbciLayout.Suche(Kennung, Version, element);
            if (lage == null) Log.Add("MibelixSegment " + Kennung + ":" + Version + ": kein Element " + element);
            return lage;
        }

        private MibelixElement Element(int position)
        {
            while (Elemente.Count < position)
            {
                Elemente.Add(new MibelixElement { Segment = this, Position = Elemente.Count + 1 });
            }
            return Elemente[position - 1];
        }

        private void SetzeRoh(int position, string roh)
        {
            MibelixElement e = Element(position);
            e.SubElemente.Clear();
            e.Binaer.Clear();
            List<(string Text, bool Binaer)> teile = Zerlege(roh ?? "", ':', false);
            for (int i = 0; i < teile.Count; i++) e.Setze(i, teile[i].Text, teile[i].Binaer);
        }

        /// <summary>
        /// Zerlegt Text nach FinTS-Syntax an 'trenner' (außerhalb von Entwertungen "?x" und
        /// Binärdaten "@Länge@…"). Mit 'roh' bleiben Entwertungen und Binärköpfe stehen (für die
        /// Ebenen Segment und Element), sonst werden sie aufgelöst (Teile).
        /// </summary>
        internal static List<(string Text, bool Binaer)> Zerlege(string text, char trenner, bool roh)
        {
            List<(string, bool)> teile = new List<(string, bool)>();
            StringBuilder sb = new StringBuilder();
            bool binaer = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '?' && i + 1 < text.Length)
                {
                    if (roh) sb.Append(c);
                    sb.Append(text[++i]);
                }
                else if (c == '@' && i + 1 < text.Length && char.IsDigit(text[i + 1]) && text.IndexOf('@', i + 1) > 0)
                {
                    int ende = text.IndexOf('@', i + 1);
                    int len = int.Parse(text.Substring(i + 1, ende - i - 1));
                    if (roh) sb.Append(text, i, ende - i + 1);
                    sb.Append(text, ende + 1, Math.Min(len, text.Length - ende - 1));
                    i = ende + len;
                    binaer = true;
                }
                else if (c == trenner)
                {
                    teile.Add((sb.ToString(), binaer));
                    sb.Clear();
                    binaer = false;
                }
                else
                {
                    sb.Append(c);
                }
            }
            teile.Add((sb.ToString(), binaer));
            return teile;
        }

        /// <summary>Liest die Segmente eines Nachrichtentextes (ein Zeichen je Byte).</summary>
        internal static List<MibelixSegment> Lies(string text)
        {
            List<MibelixSegment> segmente = new List<MibelixSegment>();
            foreach ((string segText, bool _) in Zerlege(text, '\'', true))
            {
                if (segText == "") continue;
                List<(string Text, bool Binaer)> des = Zerlege(segText, '+', true);
                List<(string Text, bool Binaer)> kopf = Zerlege(des[0].Text, ':', false);
                MibelixSegment seg = new MibelixSegment(kopf[0].Text, kopf.Count > 2 ? Procs.MibelixProcs.StringToInt(kopf[2].Text) : 0);
                seg.Nummer = kopf.Count > 1 ? Procs.MibelixProcs.StringToInt(kopf[1].Text) : 0;
                seg.Bezug = kopf.Count > 3 ? Procs.MibelixProcs.StringToInt(kopf[3].Text) : 0;
                for (int i = 0; i < des.Count; i++) seg.SetzeRoh(i + 1, des[i].Text);
                segmente.Add(seg);
            }
            return segmente;
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Ein Rückmeldesegment (HIRMG für die ganze Nachricht, HIRMS für das Kundensegment
    /// BezugsSegment): je Rückmeldung Code, Bezugsdatenelement, Text und Parameter.
    /// </summary>
    public class MibelixStatusSegment : MibelixSegment
    {
        public List<MibelixStatusElement> StatusElemente { get; } = new List<MibelixStatusElement>();

        public int BezugsSegment
        {
            get { return Bezug; }
        }

        public MibelixStatusSegment(MibelixSegment seg) : base(seg.Kennung, seg.Version)
        {
            Nummer = seg.Nummer;
            Bezug = seg.Bezug;
            Elemente.Clear();
            Elemente.AddRange(seg.Elemente);
            foreach (MibelixElement e in seg.Elemente.Skip(1))
            {
                List<string> t = e.SubElemente;
                MibelixStatusElement s = new MibelixStatusElement();
                s.Code = t.Count > 0 ? t[0] : "";
                s.BezugsElement = t.Count > 1 ? t[1] : "";
                s.Text = t.Count > 2 ? t[2] : "";
                // Parameter, z.B. die erlaubten TAN-Verfahren bei 3920, mit ":" getrennt
                s.Params = string.Join(":", t.Skip(3));
                StatusElemente.Add(s);
            }
        }
    }
}

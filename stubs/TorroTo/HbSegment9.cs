// Stand-in for the old HBCI kernel TorroTo (the maker's native COM engine, not rebuilt): the bank
// parameters and answer segments of its segment library MibelixHbSegment9, read from the
// project's own FinTS classes (Mibelix.Syleno.Hbci): the stored BPD file and the answer segments.
using System.Collections.Generic;
using System.Linq;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Procs;
using TorroTo;

namespace MibelixHbSegment9
{
    /// <summary>Werte, die clsBPD.GetValue liefert.</summary>
    public enum enBPDValues
    {
        /// <summary>Das SEPA-Format (pain), das für den Geschäftsvorfall gesendet wird.</summary>
        mibelixBPDDescriptor,
        /// <summary>Wie viele Tage die Bank Umsätze vorhält (HIKAZS).</summary>
        mibelixBPDUmsTageGesp,
    }

    /// <summary>Ein TAN-Verfahren aus den BPD.</summary>
    public class clsTANVerfahren
    {
        public string Verfahren { get; set; } = "";
        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public string TechID { get; set; } = "";
        public int TANMaxLen { get; set; }
        public int AnzAktTANMedien { get; set; }
        public bool BezTANMediumErf { get; set; }
    }

    /// <summary>Die Bankparameter des Zugangs: die BPD-Datei der Bank, die TAN-Verfahren, die der Zugang nutzen darf.</summary>
    public class clsBPD
    {
        private readonly MibelixBPD mBpd;
        private readonly List<clsTANVerfahren> mTan = new List<clsTANVerfahren>();

        internal clsBPD(MibelixBPD bpd, string tanVerfErlaubt)
        {
            mBpd = bpd;
            foreach (string nr in (tanVerfErlaubt ?? "").Split(':'))
            {
                MibelixTANVerfahren t = bpd.TANVerfByNumber(nr);
                if (t == null) continue;
                mTan.Add(new clsTANVerfahren
                {
                    Verfahren = t.Nummer, Name = t.Name, Text = t.Text, TechID = t.TechID, TANMaxLen = t.TANMaxLen,
                    AnzAktTANMedien = t.AnzAktTANMedien, BezTANMediumErf = t.BezTANMediumErf,
                });
            }
        }

        public int TANVerfahrenCount()
        {
            return mTan.Count;
        }

        /// <summary>Das Verfahren Nummer i (ab 1).</summary>
        public clsTANVerfahren TANVerfahren(int i)
        {
            return i >= 1 && i <= mTan.Count ? mTan[i - 1] : null;
        }

        public clsTANVerfahren TANVerfByNumber(string nummer)
        {
            return mTan.FirstOrDefault(t => t.Verfahren == nummer);
        }

        /// <summary>Ob die Bank den Geschäftsvorfall kennt; sonst wird die DK-Variante versucht und Kennung auf sie gesetzt.</summary>
        public bool GVAllowed(ref string Kennung)
        {
            if (mBpd.GVs.IsAllowed(Kennung)) return true;
            string dk = "D" + Kennung.Substring(1);
            if (!mBpd.GVs.IsAllowed(dk)) return false;
            Kennung = dk;
            return true;
        }

        /// <summary>
        /// mibelixBPDDescriptor: das neueste pain-Format aus HISPAS für den Geschäftsvorfall (pain.008 für
        /// Lastschriften, sonst pain.001); mibelixBPDUmsTageGesp: die Tage aus HIKAZS.
        /// </summary>
        public string GetValue(enBPDValues wert, string blz, int hbciVersion, string kennung)
        {
            switch (wert)
            {
                case enBPDValues.mibelixBPDDescriptor:
                    MibelixSegment spa = mBpd.Segmente.Where(s => s.Kennung == "HISPAS").OrderByDescending(s => s.Version).FirstOrDefault();
                    if (spa == null || spa.Elemente.Count < 5) return "";
                    string art = MibelixHbci.IstLastschrift(kennung) ? "pain.008" : "pain.001";
                    return spa.Elemente[4].SubElemente.Skip(3).Where(f => f.Contains(art)).OrderBy(f => f).LastOrDefault() ?? "";
                case enBPDValues.mibelixBPDUmsTageGesp:
                    MibelixSegment kaz = mBpd.Segmente.Where(s => s.Kennung == "HIKAZS").OrderByDescending(s => s.Version).FirstOrDefault();
                    return kaz == null || kaz.Elemente.Count < 5 || kaz.Elemente[4].SubElemente.Count == 0 ? "" : kaz.Elemente[4].SubElemente[0];
            }
            return "";
        }
    }

    /// <summary>Ein Antwortsegment; get_Value liest ein Element nach seinem Namen (Elements.EL_/SE_).</summary>
    public class clsSegment
    {
        private readonly MibelixSegment mSeg;

        /// <summary>Wo die Teile im Segment stehen: Kennung → Element → (Position, Teile).</summary>
        private static readonly Dictionary<string, Dictionary<string, (int Pos, string[] Teile)>> Lage = new Dictionary<string, Dictionary<string, (int, string[])>>
        {
            // HISAL: Konto, Produkt, Währung, gebuchter Saldo, vorgemerkter Saldo, Kreditlinie, verfügbarer Betrag
            ["HISAL"] = new Dictionary<string, (int, string[])>
            {
                ["Konto"] = (2, null),
                ["Saldo"] = (5, new[] { "Shkennz", "Wert", "Waehrung", "Datum", "Uhrzeit" }),
                ["SaldoVorgemerkt"] = (6, new[] { "Shkennz", "Wert", "Waehrung", "Datum", "Uhrzeit" }),
                ["Kreditlinie"] = (7, new[] { "Wert", "Waehrung" }),
                ["BetragVerfuegbar"] = (8, new[] { "Wert", "Waehrung" }),
            },
        };

        internal clsSegment(MibelixSegment seg)
        {
            mSeg = seg;
        }

        public string Kennung
        {
            get { return mSeg.Kennung; }
        }

        public string get_Value(ref string Element, ref string SubElement)
        {
            if (!Lage.TryGetValue(mSeg.Kennung, out var elemente) || !elemente.TryGetValue(Element, out var lage)) return "";
            MibelixElement e = mSeg.Elemente.FirstOrDefault(x => x.Position == lage.Pos);
            if (e == null) return "";
            int teil;
            if (lage.Teile != null)
            {
                teil = System.Array.IndexOf(lage.Teile, SubElement);
            }
            else
            {
                // Konto: mit IBAN (kti, 6 Teile) steht die Kontonummer an dritter Stelle, sonst (ktv) an erster.
                teil = SubElement == "Kontonummer" ? (e.SubElemente.Count >= 6 ? 2 : 0) : -1;
            }
            return teil >= 0 && teil < e.SubElemente.Count ? e.SubElemente[teil] : "";
        }
    }
}

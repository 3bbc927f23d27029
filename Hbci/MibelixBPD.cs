using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Log = Mibelix.Syleno.Procs.Log;

namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Geschäftsvorfälle (Kennungen wie "HKCCS"), die eine Bank (BPD) oder ein Konto (UPD)
    /// erlaubt. ToString gibt sie mit "," getrennt aus, so wie sie BankDaten.GVs und Konten.GVs halten.
    /// </summary>
    public class MibelixGVs : List<string>
    {
        public bool IsAllowed(string kennung)
        {
            return Contains(kennung);
        }

        public override string ToString()
        {
            return string.Join(",", this);
        }
    }

    /// <summary>
    /// Ein Zwei-Schritt-TAN-Verfahren aus HITANS: Sicherheitsfunktion (Nummer, z.B. "912"),
    /// TAN-Prozess, technische Kennung und ZKA-/DK-Verfahren, woraus Modus folgt.
    /// </summary>
    public class MibelixTANVerfahren
    {
        public enum eModus
        {
            manuell,
            optisch,
            chipUSB,
            chipQR,
            photo,
            decoupled,
        }

        public string Nummer { get; set; } = "";
        /// <summary>Die Nummer, wie das Fenster der Verfahrenswahl (015 Neu/frmTANVerf) sie nennt.</summary>
        public string Verfahren
        {
            get { return Nummer; }
        }
        public int Prozess { get; set; }
        public string TechID { get; set; } = "";
        public string ZKAVerfahren { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>Text zur Belegung des Rückgabewertes, z.B. "TAN".</summary>
        public string Text { get; set; } = "";
        public int TANMaxLen { get; set; }
        /// <summary>Die Bank verlangt die Bezeichnung des TAN-Mediums (Wert 2 in HITANS).</summary>
        public bool BezTANMediumErf { get; set; }
        public int AnzAktTANMedien { get; set; }
        /// <summary>Version des HITANS-Segments, in dem das Verfahren steht; HKTAN wird in ihr gesendet.</summary>
        public int SegmentVersion { get; set; }
        public eModus Modus { get; set; }
    }

    /// <summary>
    /// Die Bankparameterdaten: HIBPA, HIKOM und die Parametersegmente HIxxxS, wie sie die Bank in
    /// der Dialoginitialisierung schickt. Refresh liest daraus Version, Geschäftsvorfälle,
    /// TAN-Verfahren, PIN/TAN-Pflicht und SEPA-Format; Save/Load halten sie je Bank in einer Datei.
    /// </summary>
    public class MibelixBPD
    {
        private static readonly string[] PainVersionen =
        {
            "pain.001.001.03", "pain.001.003.03", "pain.001.002.03", "pain.001.002.02", "pain.001.001.02",
        };

        private readonly List<MibelixTANVerfahren> mTanVerfahren = new List<MibelixTANVerfahren>();

        public List<MibelixSegment> Segmente { get; } = new List<MibelixSegment>();

        public bool Changed { get; set; }

        public int BPDVersion { get; private set; }

        public MibelixGVs GVs { get; } = new MibelixGVs();

        /// <summary>Höchste Version von HITANS; 0 ohne.</summary>
        public int MaxTANVersion { get; private set; }

        /// <summary>HKTAN ab Version 6 (PSD2): der TAN-pflichtige Geschäftsvorfall wird in HKTAN genannt.</summary>
        public bool NeedSCAHKTAN6orHigher
        {
            get { return MaxTANVersion >= 6; }
        }

        /// <summary>SEPA-Descriptor für Überweisungen: das erste der Bank bekannte pain.001-Format, das das Programm erzeugt.</summary>
        public string SepaPainDescriptor { get; private set; } = "";

        /// <summary>HISPAS: "J", wenn neben IBAN/BIC Kontonummer und Bankleitzahl angegeben werden dürfen.</summary>
        public string NationaleKontoVerbindungErlaubt { get; private set; } = "";

        /// <summary>Adresse für PIN/TAN (HTTPS) aus HIKOM.</summary>
        public string UrlPinTan { get; private set; } = "";

        /// <summary>Adresse für HBCI mit Sicherheitsmedium (TCP) aus HIKOM.</summary>
        public string UrlHbci { get; private set; } = "";

        public void Clear()
        {
            Segmente.Clear();
            mTanVerfahren.Clear();
            GVs.Clear();
            BPDVersion = 0;
            MaxTANVersion = 0;
            SepaPainDescriptor = "";
            NationaleKontoVerbindungErlaubt = "";
            UrlPinTan = "";
            UrlHbci = "";
        }

        public void AddSegment(MibelixSegment seg)
        {
            Segmente.Add(seg);
        }

        /// <summary>
        /// Liest die Werte aus den Segmenten; mit 'tanVerfahren' auch die Liste der TAN-Verfahren
        /// (HITANS), mit 'protokoll' ins Log.
        /// </summary>
        public void Refresh(bool tanVerfahren, bool protokoll)
        {
            MibelixSegment bpa = Segmente.FirstOrDefault(s => s.Kennung == "HIBPA");
            BPDVersion = bpa == null ? 0 : Procs.MibelixProcs.StringToInt(bpa.Teil(2, 0));

            GVs.Clear();
            foreach (MibelixSegment s in Segmente.Where(s => s.Kennung.Length == 6 && s.Kennung.EndsWith("S")))
            {
                string gv = (s.Kennung[0] == 'D' ? "DK" : "HK") + s.Kennung.Substring(2, 3);
                if (!GVs.Contains(gv)) GVs.Add(gv);
            }

            List<MibelixSegment> tans = Segmente.Where(s => s.Kennung == "HITANS").ToList();
            MaxTANVersion = tans.Count == 0 ? 0 : tans.Max(s => s.Version);
            mTanVerfahren.Clear();
            if (tanVerfahren && tans.Count > 0) LeseTanVerfahren(tans.First(s => s.Version == MaxTANVersion));

            MibelixSegment spa = Parameter("HKSPA");
            NationaleKontoVerbindungErlaubt = spa == null ? "" : spa.Teil(5, 1);
            List<string> formate = spa == null ? new List<string>() : spa.Elemente[4].SubElemente.Skip(3).ToList();
            SepaPainDescriptor = PainVersionen.Select(v => formate.FirstOrDefault(f => f.Contains(v))).FirstOrDefault(f => f != null)
                ?? formate.FirstOrDefault(f => f.Contains("pain.001")) ?? "";

            MibelixSegment kom = Segmente.FirstOrDefault(s => s.Kennung == "HIKOM");
            if (kom != null)
            {
                foreach (MibelixElement e in kom.Elemente.Skip(3))
                {
                    // Kommunikationsdienst 2 = TCP/IP (HBCI), 3 = HTTPS (PIN/TAN)
                    string dienst = e.SubElemente.Count > 0 ? e.SubElemente[0] : "";
                    string adresse = e.SubElemente.Count > 1 ? e.SubElemente[1] : "";
                    if (dienst == "3" && UrlPinTan == "") UrlPinTan = adresse;
                    if (dienst == "2" && UrlHbci == "") UrlHbci = adresse;
                }
            }
            if (protokoll)
            {
                Log.Add("BPD Version " + BPDVersion + ", " + GVs.Count + " Geschäftsvorfälle, TAN-Verfahren: "
                    + string.Join(",", mTanVerfahren.Select(t => t.Nummer)) + ", SEPA: " + SepaPainDescriptor);
            }
        }

        /// <summary>HITANS: drei allgemeine Werte, dann je Verfahren ein Block (21 Werte ab Version 6, 26 ab Version 7).</summary>
        private void LeseTanVerfahren(MibelixSegment tans)
        {
            List<string> t = tans.Elemente.Count > 4 ? tans.Elemente[4].SubElemente : new List<string>();
            int block = tans.Version >= 7 ? 26 : 21;
            for (int i = 3; i + block <= t.Count; i += block)
            {
                MibelixTANVerfahren v = new MibelixTANVerfahren
                {
                    Nummer = t[i],
                    Prozess = Procs.MibelixProcs.StringToInt(t[i + 1]),
                    TechID = t[i + 2],
                    ZKAVerfahren = t[i + 3],
                    Name = t[i + 5],
                    TANMaxLen = Procs.MibelixProcs.StringToInt(t[i + 6]),
                    Text = t[i + 8],
                    BezTANMediumErf = t[i + 18] == "2",
                    AnzAktTANMedien = Procs.MibelixProcs.StringToInt(t[i + 20]),
                    SegmentVersion = tans.Version,
                };
                string art = (v.TechID + " " + v.ZKAVerfahren).ToUpperInvariant();
                if (art.Contains("DECOUPLED")) v.Modus = MibelixTANVerfahren.eModus.decoupled;
                else if (art.Contains("HHDOPT")) v.Modus = MibelixTANVerfahren.eModus.optisch;
                else if (art.Contains("HHDUSB")) v.Modus = MibelixTANVerfahren.eModus.chipUSB;
                else if (art.Contains("QR")) v.Modus = MibelixTANVerfahren.eModus.chipQR;
                else if (art.Contains("PHOTO") || art.Contains("MS1.")) v.Modus = MibelixTANVerfahren.eModus.photo;
                mTanVerfahren.Add(v);
            }
        }

        public MibelixTANVerfahren TANVerfByNumber(string nummer)
        {
            return mTanVerfahren.FirstOrDefault(t => t.Nummer == nummer);
        }

        /// <summary>HIPINS: ob der Geschäftsvorfall eine TAN braucht ("J").</summary>
        public bool TANIsNeeded(string kennung)
        {
            MibelixSegment pins = Segmente.FirstOrDefault(s => s.Kennung == "HIPINS");
            if (pins == null || pins.Elemente.Count < 5) return false;
            List<string> t = pins.Elemente[4].SubElemente;
            for (int i = 5; i + 1 < t.Count; i += 2)
            {
                if (t[i] == kennung) return t[i + 1] == "J";
            }
            return false;
        }

        /// <summary>Ein Wert aus dem Parametersegment eines Geschäftsvorfalls (z.B. "HKTSY" → HITSYS) oder eines Segments.</summary>
        public string GetValue(string kennung, Elements element, SubElements sub)
        {
            MibelixSegment seg = Parameter(kennung) ?? Segmente.Where(s => s.Kennung == kennung).OrderByDescending(s => s.Version).FirstOrDefault();
            return seg == null ? "" : seg.GetValue(element, sub);
        }

        /// <summary>Die höchste Version, in der die Bank den Geschäftsvorfall annimmt; 0 ohne Parametersegment.</summary>
        internal int HoechsteVersion(string kennung)
        {
            MibelixSegment seg = Parameter(kennung);
            return seg == null ? 0 : seg.Version;
        }

        private MibelixSegment Parameter(string kennung)
        {
            if (kennung == null || kennung.Length != 5) return null;
            string name = kennung.Substring(0, 1) + "I" + kennung.Substring(2) + "S";
            return Segmente.Where(s => s.Kennung == name).OrderByDescending(s => s.Version).FirstOrDefault();
        }

        private static string Datei(string blz, int hbciVersion, string pfad)
        {
            return pfad + "BPD_" + blz + "_" + hbciVersion + ".bpd";
        }

        /// <summary>Schreibt die Segmente, wie sie in der Nachricht standen, in die BPD-Datei der Bank.</summary>
        public void Save(string blz, int hbciVersion, string pfad)
        {
            try
            {
                Directory.CreateDirectory(pfad);
                File.WriteAllText(Datei(blz, hbciVersion, pfad), string.Concat(Segmente.Select(s => s.ToString())), Encoding.Latin1);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Error("MibelixBPD.Save", ex.Message);
            }
        }

        public bool Load(string blz, int hbciVersion)
        {
            return Load(blz, hbciVersion, Globals.PathAppData, true, false);
        }

        /// <summary>Die BPD der Bank aus dem Ordner pfad (die Umsatzliste, Grids).</summary>
        public bool Load(string blz, int hbciVersion, string pfad)
        {
            return Load(blz, hbciVersion, pfad, true, false);
        }

        /// <summary>Liest die BPD-Datei der Bank; false, wenn es keine gibt. Die Schalter gehen an Refresh.</summary>
        public bool Load(string blz, int hbciVersion, string pfad, bool tanVerfahren, bool protokoll)
        {
            Clear();
            string datei = Datei(blz, hbciVersion, pfad);
            if (!File.Exists(datei)) return false;
            Segmente.AddRange(MibelixSegment.Lies(File.ReadAllText(datei, Encoding.Latin1)));
            Refresh(tanVerfahren, protokoll);
            return true;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Eine Auswertung: was sie zeigt (Variante, Zeitraum, Konten, Auswahl, Optionen) und ihr
    /// Platz in der Tabelle Daten. Gespeichert wird sie als Felder, durch '\0' getrennt
    /// (ToDatenString); die Seite Auswertungen liest daraus Name (0), Variante (2),
    /// Darstellung (3), Zeitraum (4, 5, 9) und Konten (10).
    /// </summary>
    public class AuswData
    {
        public const string BIS_HEUTE = "heute";
        private const char TRENNER = '\0';
        private const int FELDER = 24;

        /// <summary>Die Zeile in Daten, 0 solange nicht gespeichert.</summary>
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public Global.eVariante Variante { get; set; } = Global.eVariante.EinAus;
        public Global.eDarstellung Darstellung { get; set; } = Global.eDarstellung.Monat;
        public Global.eBereich Bereich { get; set; } = Global.eBereich.Letzte12Monate;
        public DateTime dVon { get; set; } = DateTime.Today.AddYears(-1);
        public DateTime dBis { get; set; } = DateTime.Today;
        /// <summary>"heute" lässt einen freien Zeitraum beim Laden heute enden.</summary>
        public string BisString { get; set; } = "";
        public bool AktMonth { get; set; }
        /// <summary>Ein einzelnes Konto, sonst 0 (dann gelten Konten).</summary>
        public int KontoID { get; set; }
        public List<clsKonto> Konten { get; set; } = new List<clsKonto>();
        /// <summary>Nur Umsätze dieser Kostenstelle, 0 alle.</summary>
        public int Kostenstelle { get; set; }
        public bool Umbuchung { get; set; }
        public bool NullAnzeigen { get; set; }
        public bool EinzelKto { get; set; }
        public bool HauptKatSumme { get; set; }
        public bool Notizen { get; set; }
        public bool AnzeigeUms { get; set; }
        public bool NoSaldo { get; set; }
        public bool NurSumme { get; set; }
        /// <summary>Gewählte Kategorien (IDs) oder Empfänger (AuswahlEmpf), mit ihrer Ebene im Baum.</summary>
        public List<int> AuswahlIDs { get; set; } = new List<int>();
        public List<string> AuswahlEmpf { get; set; } = new List<string>();
        public List<int> OutlineLevel { get; set; } = new List<int>();
        /// <summary>Das Aussehen der Grafik: "0;1;Typ;Farbe;Legende;Beschriftung;0;NurSumme;NoSaldo".</summary>
        public string GraphSettings { get; set; } = "";
        /// <summary>Überschrift: Variante, Darstellung und Zeitraum.</summary>
        public string VariantenString { get; set; } = "";

        public bool IsDirty { get; set; }
        public bool IsLoaded { get; set; }

        /// <summary>Die Auswahl nennt Empfänger (AuswahlEmpf).</summary>
        internal bool IsEmpfAuswahl
        {
            get { return AuswahlEmpf.Exists(s => s.Length > 0); }
        }

        /// <summary>Die Auswahl nennt Kategorien (AuswahlIDs) und keine Empfänger.</summary>
        internal bool IsKatAuswahl
        {
            get { return AuswahlIDs.Count > 0 && !IsEmpfAuswahl; }
        }

        /// <summary>
        /// Die Felder der Auswertung für Daten.Daten; idSitzung hält in einer Sitzungszeile die
        /// ID der gespeicherten Auswertung.
        /// </summary>
        public string ToDatenString(int idSitzung = 0)
        {
            string[] s = new string[FELDER];
            s[0] = Name;
            s[1] = Kostenstelle.ToString();
            s[2] = ((int)Variante).ToString();
            s[3] = ((int)Darstellung).ToString();
            s[4] = MibelixProcs.ConvDate2Hbci(dVon);
            s[5] = MibelixProcs.ConvDate2Hbci(dBis);
            s[6] = Bit(Umbuchung);
            s[7] = Bit(EinzelKto);
            s[8] = Bit(NoSaldo);
            s[9] = ((int)Bereich).ToString();
            StringBuilder sb = new StringBuilder();
            foreach (clsKonto k in Konten) sb.Append(k.KontoID.ToString() + ":");
            s[10] = sb.ToString();
            s[11] = Bit(NullAnzeigen);
            s[12] = Bit(HauptKatSumme);
            s[13] = Bit(Notizen);
            s[14] = string.Join("~", AuswahlIDs);
            s[15] = string.Join("~", AuswahlEmpf).Replace(TRENNER, ' ');
            s[16] = string.Join("~", OutlineLevel);
            s[17] = Bit(AnzeigeUms);
            s[18] = Bit(AktMonth);
            s[19] = Bit(NurSumme);
            s[20] = GraphSettings;
            s[21] = BisString;
            s[22] = KontoID.ToString();
            s[23] = idSitzung.ToString();
            return string.Join(TRENNER.ToString(), s);
        }

        /// <summary>
        /// Die Auswertung aus Daten.Daten; die Sitzungs-ID (Feld 23) wird ihre ID.
        /// </summary>
        public static AuswData FromDatenString(string sDaten)
        {
            string[] s = (sDaten ?? "").Split(TRENNER);
            Array.Resize(ref s, Math.Max(s.Length, FELDER));
            for (int i = 0; i < s.Length; i++) s[i] = s[i] ?? "";

            AuswData a = new AuswData();
            a.Name = s[0];
            a.Kostenstelle = s[1].StringToInt();
            a.Variante = (Global.eVariante)s[2].StringToInt();
            a.Darstellung = (Global.eDarstellung)s[3].StringToInt();
            a.dVon = Datum(s[4], a.dVon);
            a.dBis = Datum(s[5], a.dBis);
            a.Umbuchung = s[6] == "1";
            a.EinzelKto = s[7] == "1";
            a.NoSaldo = s[8] == "1";
            a.Bereich = (Global.eBereich)s[9].StringToInt();
            foreach (string id in s[10].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries))
                a.Konten.Add(new clsKonto { KontoID = id.StringToInt() });
            a.NullAnzeigen = s[11] == "1";
            a.HauptKatSumme = s[12] == "1";
            a.Notizen = s[13] == "1";
            if (s[14].Length > 0)
            {
                foreach (string id in s[14].Split('~')) a.AuswahlIDs.Add(id.StringToInt());
                a.AuswahlEmpf.AddRange(s[15].Split('~'));
                foreach (string l in s[16].Split('~')) a.OutlineLevel.Add(l.StringToInt());
            }
            a.AnzeigeUms = s[17] == "1";
            a.AktMonth = s[18] == "1";
            a.NurSumme = s[19] == "1";
            a.GraphSettings = s[20];
            a.BisString = s[21];
            a.KontoID = s[22].StringToInt();
            a.ID = s[23].StringToInt();
            return a;
        }

        /// <summary>
        /// Schreibt die Auswertung unter sName als Zeile des Typs iTyp in Daten: in ihre Zeile
        /// (ID), ohne sie in die Zeile gleichen Namens und Typs, sonst in eine neue. Gibt die ID
        /// der Zeile zurück.
        /// </summary>
        public int Speichern(Connection db, int iTyp, string sName)
        {
            Name = sName;
            int id = ID;
            if (id < 1)
            {
                using (RecordSet rsName = new RecordSet("SELECT ID FROM Daten WHERE Titel = @p0 AND Typ = @p1", db, sName, iTyp))
                {
                    if (!rsName.EOF) id = rsName.GetLong("ID");
                }
            }
            using (RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE ID = @p0", db, id))
            {
                if (rs.EOF) rs.AddNew();
                rs.SetLong("Typ", iTyp);
                rs.SetValue("Titel", sName);
                rs.SetValue("Daten", ToDatenString());
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.SetValue("Zeit", MibelixProcs.NowHbci());
                rs.Update();
                ID = rs.GetLong("ID");
            }
            return ID;
        }

        /// <summary>
        /// Legt die Auswertung als Zeile der Sitzung an; sie merkt sich die ID der gespeicherten
        /// Auswertung.
        /// </summary>
        public void SpeichernSitzung(Connection db)
        {
            db.Execute("INSERT INTO Daten (Typ, Titel, Daten, Datum, Zeit) VALUES (@p0, @p1, @p2, @p3, @p4)",
                (int)EDatenTyp.SitzungAuswertung, Name, ToDatenString(ID), MibelixProcs.TodayHbci(), MibelixProcs.NowHbci());
        }

        /// <summary>
        /// Die Auswertung der Zeile ID aus Daten, null ohne sie. Eine Sitzungszeile gibt die ID der
        /// gespeicherten Auswertung weiter, die sie hält.
        /// </summary>
        public static AuswData Laden(Connection db, int ID)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE ID = @p0", db, ID))
            {
                if (rs.EOF || string.IsNullOrEmpty(rs.GetValue("Daten"))) return null;
                AuswData a = FromDatenString(rs.GetValue("Daten"));
                if (rs.GetLong("Typ") != (int)EDatenTyp.SitzungAuswertung) a.ID = ID;
                return a;
            }
        }

        /// <summary>
        /// Übernimmt die Auswahl von a (nach dem Ändern im Assistenten); ID und Zustand bleiben.
        /// </summary>
        public void Uebernehme(AuswData a)
        {
            AuswData b = FromDatenString(a.ToDatenString(ID));
            foreach (System.Reflection.PropertyInfo p in typeof(AuswData).GetProperties())
            {
                if (p.Name == "IsDirty" || p.Name == "IsLoaded") continue;
                p.SetValue(this, p.GetValue(b));
            }
            VariantenString = a.VariantenString;
        }

        /// <summary>
        /// Eine unabhängige Kopie für den Assistenten.
        /// </summary>
        public AuswData Kopie()
        {
            AuswData a = FromDatenString(ToDatenString(ID));
            a.VariantenString = VariantenString;
            a.IsDirty = IsDirty;
            a.IsLoaded = IsLoaded;
            return a;
        }

        private static string Bit(bool b)
        {
            return b ? "1" : "0";
        }

        private static DateTime Datum(string s, DateTime dSonst)
        {
            DateTime d = MibelixProcs.ConvHbci2Date(s);
            return d == DateTime.MinValue ? dSonst : d;
        }
    }
}

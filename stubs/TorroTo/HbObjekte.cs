// Stand-in for the old HBCI kernel TorroTo (the maker's native COM engine, not rebuilt): the
// kernel's order objects (Hb.Auftrag, Umsatz, Saldo, Bestand, ZahlVerkehr, Auszug, Depot, Parser,
// Parameter). Each Set… call queues a request; the Result… calls read the bank's answer to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Parser;
using MibelixHbParser9;
using MibelixHbSegment9;

namespace TorroTo
{
    /// <summary>Einzel- und Sammelaufträge: Daten füllen, dann SetIt.</summary>
    public class clsAuftrag
    {
        private readonly MibelixHbci mHb;

        internal clsAuftrag(MibelixHbci hb)
        {
            mHb = hb;
            Sammel = new clsSammelAuftrag(hb, this);
        }

        public clsAuftragsDaten Daten { get; internal set; } = new clsAuftragsDaten();

        public clsSammelAuftrag Sammel { get; }

        /// <summary>Nimmt den Auftrag in Daten als Anfrage auf (Nummer; 0, wenn der Kern ihn nicht senden kann).</summary>
        public int SetIt(int ID, string Kennung)
        {
            if (!HbAuftrag.Kennt(Kennung))
            {
                mHb.Fehler.Setze(9000, "Der Geschäftsvorfall " + Kennung + " wird nicht unterstützt.");
                return 0;
            }
            clsAuftragsDaten d = Daten;
            Daten = new clsAuftragsDaten();
            return mHb.NeueAnfrage(ID, Kennung, d, eAuftragTyp.aufTrans);
        }
    }

    /// <summary>Ein Sammelauftrag: Add nimmt die Einzelaufträge aus Auftrag.Daten auf, Auftrag ist der Kopf.</summary>
    public class clsSammelAuftrag
    {
        private readonly MibelixHbci mHb;
        private readonly clsAuftrag mAuftrag;
        private readonly List<clsAuftragsDaten> mEinzel = new List<clsAuftragsDaten>();

        internal clsSammelAuftrag(MibelixHbci hb, clsAuftrag auftrag)
        {
            mHb = hb;
            mAuftrag = auftrag;
        }

        public clsAuftragsDaten Auftrag { get; private set; } = new clsAuftragsDaten();

        public int Count
        {
            get { return mEinzel.Count; }
        }

        public void Clear()
        {
            mEinzel.Clear();
            Auftrag = new clsAuftragsDaten();
        }

        /// <summary>Der Einzelauftrag in Auftrag.Daten kommt in den Sammelauftrag.</summary>
        public void Add(string Kennung)
        {
            mEinzel.Add(mAuftrag.Daten);
            mAuftrag.Daten = new clsAuftragsDaten();
        }

        /// <summary>Nimmt den Sammelauftrag als Anfrage auf; die SEPA-Nachricht entsteht aus den Einzelaufträgen.</summary>
        public int SetIt(int ID, string Kennung)
        {
            clsAuftragsDaten kopf = Auftrag;
            kopf.Sammel = true;
            int nr = mHb.NeueAnfrage(ID, Kennung, kopf, eAuftragTyp.aufTrans);
            mHb.Request[nr].Einzel.AddRange(mEinzel);
            mEinzel.Clear();
            Auftrag = new clsAuftragsDaten();
            return nr;
        }

        /// <summary>Sendet eine fertige SEPA-Nachricht (xml) im Format paindesc als Sammelauftrag.</summary>
        public int SendDirekt(int ID, string Kennung, string paindesc, string xml)
        {
            clsAuftragsDaten kopf = Auftrag;
            kopf.Sammel = true;
            kopf.AuftragsId = xml;
            mEinzel.Clear();
            Auftrag = new clsAuftragsDaten();
            int nr = mHb.NeueAnfrage(ID, Kennung, kopf, eAuftragTyp.aufTrans);
            mHb.Request[nr].Descriptor = paindesc ?? "";
            return nr;
        }
    }

    /// <summary>Umsätze: Anfragen HKKAZ/HKCAZ/HKKAN/DKKKU/DKBUM und ihre Antwort (MT940/MT942, camt).</summary>
    public class clsUmsatz
    {
        private readonly MibelixHbci mHb;
        private string mDaten = "";
        private readonly List<clsUmsatzDaten> mListe = new List<clsUmsatzDaten>();

        /// <summary>Die zuletzt gelesenen Umsätze, wie der Parser sie liefert (für das Schreiben in die Datenbank).</summary>
        public List<MibelixUmsatz> Umsaetze { get; } = new List<MibelixUmsatz>();

        internal clsUmsatz(MibelixHbci hb)
        {
            mHb = hb;
        }

        public int Count
        {
            get { return mListe.Count; }
        }

        /// <summary>Umsatz i (ab 1) der zuletzt gelesenen Antwort.</summary>
        public clsUmsatzDaten this[int i]
        {
            get { return i >= 1 && i <= mListe.Count ? mListe[i - 1] : null; }
        }

        /// <summary>Die zuletzt gelesenen Umsätze als Text (MT940/MT942 oder camt-XML).</summary>
        public string MT940()
        {
            return mDaten;
        }

        /// <summary>Neue Umsätze seit dem letzten Abruf (HKKAN).</summary>
        public int SetIt(int ID, string Kto, string BLZ, string Waehrung, string UnterKto, bool bNeu)
        {
            clsAuftragsDaten d = HbAuftrag.KontoDaten(Kto, BLZ, Waehrung, "", "", UnterKto);
            return mHb.NeueAnfrage(ID, "HKKAN", d, eAuftragTyp.aufAbhol);
        }

        /// <summary>Umsätze eines Zeitraums (leer: so weit die Bank sie hat) als MT940 (HKKAZ) oder camt (HKCAZ).</summary>
        public int SetItSEPA(int ID, string Kto, string BLZ, string Waehrung, string IBAN, string BIC, string UnterKto, bool bCamt,
            string DatumVon = "", string DatumBis = "")
        {
            clsAuftragsDaten d = HbAuftrag.KontoDaten(Kto, BLZ, Waehrung, IBAN, BIC, UnterKto);
            d.ErstmalsAusf = DatumVon ?? "";
            d.LetztmalsAusf = DatumBis ?? "";
            return mHb.NeueAnfrage(ID, bCamt ? "HKCAZ" : "HKKAZ", d, eAuftragTyp.aufAbhol);
        }

        /// <summary>Kreditkartenumsätze (DKKKU) eines Zeitraums.</summary>
        public int SetKKU(int ID, string Kto, string BLZ, string UnterKto, string KartenNr, string KartenUnterKto, string DatumVon, string DatumBis)
        {
            clsAuftragsDaten d = HbAuftrag.KontoDaten(Kto, BLZ, "", "", "", UnterKto);
            d.GegenKonto.Nummer = KartenNr;
            d.GegenKonto.UnterKonto = KartenUnterKto;
            d.ErstmalsAusf = DatumVon ?? "";
            d.LetztmalsAusf = DatumBis ?? "";
            return mHb.NeueAnfrage(ID, "DKKKU", d, eAuftragTyp.aufAbhol);
        }

        /// <summary>Umsätze eines Sparkontos (DKBUM) der Art Typ.</summary>
        public int SetBUM(int ID, string Kto, int Typ, string DatumVon, string DatumBis)
        {
            clsAuftragsDaten d = HbAuftrag.KontoDaten(Kto, mHb.User.BLZOnline, "", "", "", "");
            d.Turnus = Typ.ToString();
            d.ErstmalsAusf = DatumVon ?? "";
            d.LetztmalsAusf = DatumBis ?? "";
            return mHb.NeueAnfrage(ID, "DKBUM", d, eAuftragTyp.aufAbhol);
        }

        /// <summary>Die gebuchten Umsätze (MT940) der Anfrage.</summary>
        public void Result(int ReqNr)
        {
            Lade(Binaer(ReqNr, "HIKAZ", 2), false);
        }

        /// <summary>Die vorgemerkten Umsätze (MT942) der Anfrage.</summary>
        public void Result942(int ReqNr)
        {
            Lade(Binaer(ReqNr, "HIKAZ", 3), false);
        }

        /// <summary>camt der Anfrage: gebucht (bGebucht) oder vorgemerkt; die UTF-8-Bytes als Text.</summary>
        public void ResultCamt(int ReqNr, bool bGebucht)
        {
            string roh = Binaer(ReqNr, "HICAZ", bGebucht ? 4 : 5);
            Lade(roh == "" ? "" : Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(roh)), true);
        }

        /// <summary>Kreditkartenumsätze (DIKKU) der Anfrage.</summary>
        public void ResultKKU(int ReqNr)
        {
            Liste(ReqNr, a => a.UmsaetzeKreditkartenKonto);
        }

        /// <summary>Sparkontoumsätze (DIBUM) der Anfrage; ihr Schlusssaldo steht danach in Parser.Umsatz.</summary>
        public void ResultBUM(int ReqNr)
        {
            Liste(ReqNr, a => a.UmsaetzeSparkonto);
            clsUmsatzDaten letzter = mListe.LastOrDefault();
            mHb.Parser.Umsatz.SchlussSaldo.Wert = letzter == null ? "" : letzter.SchlussSaldo.Wert;
            mHb.Parser.Umsatz.SchlussSaldo.Datum = letzter == null ? "" : letzter.SchlussSaldo.Datum;
        }

        private string Binaer(int ReqNr, string kennung, int position)
        {
            clsRequestDaten r = mHb.Request[ReqNr];
            if (r == null) return "";
            StringBuilder sb = new StringBuilder();
            foreach (MibelixSegment seg in r.Antworten.Where(s => s.Kennung == kennung))
            {
                MibelixElement e = seg.Elemente.FirstOrDefault(x => x.Position == position);
                if (e != null && e.SubElemente.Count > 0) sb.Append(e.SubElemente[0]);
            }
            return sb.ToString();
        }

        private void Lade(string daten, bool camt)
        {
            mDaten = daten ?? "";
            List<MibelixUmsatz> umsaetze = mDaten == "" ? new List<MibelixUmsatz>()
                : camt ? new MibelixCAMT(mDaten).Umsaetze : new MibelixMT940(mDaten).Umsaetze;
            Fuelle(umsaetze);
        }

        private void Liste(int ReqNr, Func<MibelixHbciAuftrag, List<MibelixUmsatz>> umsaetze)
        {
            clsRequestDaten r = mHb.Request[ReqNr];
            mDaten = "";
            Fuelle(r == null || r.HbciAuftrag == null ? null : umsaetze(r.HbciAuftrag));
        }

        private void Fuelle(List<MibelixUmsatz> umsaetze)
        {
            mListe.Clear();
            Umsaetze.Clear();
            if (umsaetze != null) Umsaetze.AddRange(umsaetze);
            foreach (MibelixUmsatz u in umsaetze ?? new List<MibelixUmsatz>())
            {
                clsUmsatzDaten z = new clsUmsatzDaten { BuchungsDatum = u.Buchungsdatum };
                z.Betrag.Wert = u.Betrag.Wert;
                z.Betrag.Währung = u.Betrag.Waehrung;
                z.SchlussSaldo.Wert = u.SchlussSaldo.Wert;
                z.SchlussSaldo.Währung = u.SchlussSaldo.Waehrung;
                z.SchlussSaldo.Datum = u.SaldoDatum;
                mListe.Add(z);
            }
        }
    }

    /// <summary>Salden: HKSAL, Kreditkartensaldo DKKKS.</summary>
    public class clsSaldo
    {
        private readonly MibelixHbci mHb;

        internal clsSaldo(MibelixHbci hb)
        {
            mHb = hb;
        }

        public int SetItSEPA(int ID, string Kto, string BLZ, string Waehrung, string IBAN, string BIC, string UnterKto)
        {
            return mHb.NeueAnfrage(ID, "HKSAL", HbAuftrag.KontoDaten(Kto, BLZ, Waehrung, IBAN, BIC, UnterKto), eAuftragTyp.aufAbhol);
        }

        public int SetKKS(int ID, string Kto, string BLZ, string UnterKto, string KartenNr, string KartenUnterKto)
        {
            clsAuftragsDaten d = HbAuftrag.KontoDaten(Kto, BLZ, "", "", "", UnterKto);
            d.GegenKonto.Nummer = KartenNr;
            d.GegenKonto.UnterKonto = KartenUnterKto;
            return mHb.NeueAnfrage(ID, "DKKKS", d, eAuftragTyp.aufAbhol);
        }
    }

    /// <summary>Bestände bei der Bank: Daueraufträge, terminierte Aufträge, Lastschriften, Sammelaufträge.</summary>
    public class clsBestand
    {
        private readonly MibelixHbci mHb;
        private readonly List<clsAuftragsDaten> mListe = new List<clsAuftragsDaten>();

        internal clsBestand(MibelixHbci hb)
        {
            mHb = hb;
        }

        public int Count
        {
            get { return mListe.Count; }
        }

        public clsAuftragsDaten this[int i]
        {
            get { return i >= 1 && i <= mListe.Count ? mListe[i - 1] : null; }
        }

        /// <summary>Bestand eines SEPA-Geschäftsvorfalls (HKCDB, HKCSB, HKDBS, HKCMB …) eines Kontos.</summary>
        public int SetGVSEPABestand(string Kennung, int ID, bool bLastschrift, string IBAN, string BIC, string KontoBlz)
        {
            string[] kb = (KontoBlz ?? "").Split(':');
            clsAuftragsDaten d = HbAuftrag.KontoDaten(kb[0], kb.Length > 1 ? kb[1] : mHb.User.BLZOnline, "", IBAN, BIC, "");
            return mHb.NeueAnfrage(ID, Kennung, d, eAuftragTyp.aufAbhol);
        }

        /// <summary>Status der Sammelaufträge (HKSLB: Lastschriften, sonst HKTSB: Überweisungen).</summary>
        public int SetGVSammelBestand(int ID, bool bLastschrift, string Kto, string BLZ, string UnterKto)
        {
            return mHb.NeueAnfrage(ID, bLastschrift ? "HKSLB" : "HKTSB", HbAuftrag.KontoDaten(Kto, BLZ, "", "", "", UnterKto), eAuftragTyp.aufAbhol);
        }

        /// <summary>
        /// Liest den Bestand aus der Antwort: je Segment Konto, Format, SEPA-Nachricht, Auftrags-ID
        /// und (Daueraufträge) erste Ausführung, Zeiteinheit, Turnus, Ausführungstag, letzte Ausführung.
        /// </summary>
        public void ResultSEPABestand(int ReqNr)
        {
            mListe.Clear();
            clsRequestDaten r = mHb.Request[ReqNr];
            if (r == null) return;
            foreach (MibelixSegment seg in r.Antworten.Where(s => s.Kennung.StartsWith("HI") && s.Kennung.Length == 5))
            {
                string xml = Teil(seg, 4, 0);
                MibelixPain pain = new MibelixPain(Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(xml)));
                MibelixAuftrag a = pain.Gutschriften.Concat(pain.Lastschriften).FirstOrDefault();
                if (a == null) continue;
                clsAuftragsDaten d = HbAuftrag.VonSepa(a);
                d.Kennung = seg.Kennung;
                d.AuftragsId = Teil(seg, 5, 0);
                d.ErstmalsAusf = Teil(seg, 6, 0);
                d.ZeitEinheit = Teil(seg, 6, 1);
                d.Turnus = Teil(seg, 6, 2);
                d.AusfTag = Teil(seg, 6, 3);
                d.LetztmalsAusf = Teil(seg, 6, 4);
                d.Aenderbar = d.AuftragsId != "";
                d.Loeschbar = d.AuftragsId != "";
                mListe.Add(d);
            }
        }

        /// <summary>Liest die Sammelaufträge aus der Antwort: Auftrags-ID, Ausführung, Anzahl (Turnus), Summe.</summary>
        public void ResultSammelBestand(int ReqNr)
        {
            mListe.Clear();
            clsRequestDaten r = mHb.Request[ReqNr];
            if (r == null) return;
            foreach (MibelixSegment seg in r.Antworten.Where(s => s.Kennung.StartsWith("HI") && s.Kennung.Length == 5))
            {
                clsAuftragsDaten d = new clsAuftragsDaten { Kennung = seg.Kennung };
                d.AuftragsId = Teil(seg, 3, 0);
                d.AusfDatum = Teil(seg, 4, 0);
                d.ErstmalsAusf = Teil(seg, 5, 0);
                d.Turnus = Teil(seg, 6, 0);
                d.Betrag.Wert = Teil(seg, 7, 0);
                d.Betrag.Währung = Teil(seg, 7, 1);
                mListe.Add(d);
            }
        }

        internal static string Teil(MibelixSegment seg, int position, int teil)
        {
            MibelixElement e = seg.Elemente.FirstOrDefault(x => x.Position == position);
            return e != null && teil < e.SubElemente.Count ? e.SubElemente[teil] : "";
        }
    }

    /// <summary>Zahlungsverkehrsdateien bei der Bank: Bestand (HKBAZ), Freigabe (HKZDF), Löschen (HKZDL).</summary>
    public class clsZahlVerkehr
    {
        private readonly MibelixHbci mHb;
        private readonly List<clsZVDaten> mListe = new List<clsZVDaten>();

        internal clsZahlVerkehr(MibelixHbci hb)
        {
            mHb = hb;
        }

        /// <summary>Die Datei für Freigabe oder Löschen.</summary>
        public clsZVDaten Datei { get; private set; } = new clsZVDaten();

        public int Count
        {
            get { return mListe.Count; }
        }

        public clsZVDaten this[int i]
        {
            get { return i >= 1 && i <= mListe.Count ? mListe[i - 1] : null; }
        }

        public int GetBestand(int ID, string Kto, string BLZ, string UnterKto, string IBAN, string BIC)
        {
            return mHb.NeueAnfrage(ID, "HKBAZ", HbAuftrag.KontoDaten(Kto, BLZ, "", IBAN, BIC, UnterKto), eAuftragTyp.aufAbhol);
        }

        public int Freigabe(int ID)
        {
            return Anfrage(ID, "HKZDF");
        }

        public int Loeschen(int ID)
        {
            return Anfrage(ID, "HKZDL");
        }

        private int Anfrage(int ID, string kennung)
        {
            clsZVDaten z = Datei;
            Datei = new clsZVDaten();
            clsAuftragsDaten d = new clsAuftragsDaten { Konto = z.Konto, AuftragsId = z.AuftragsID, AusfDatum = z.AusfDatumNeu };
            d.Betrag.Wert = z.Betragssumme.Wert;
            d.Betrag.Währung = z.Betragssumme.Währung;
            d.RefNr = z.DateiID;
            int nr = mHb.NeueAnfrage(ID, kennung, d, eAuftragTyp.aufTrans);
            mHb.Request[nr].Datei = z;
            return nr;
        }

        /// <summary>Die Dateien aus der Antwort (HIBAZ): Auftrags-ID, Datei-ID, Anzahl, Summe, Ausführung, Erstellung, Einreicher.</summary>
        public void ResultBestand(int ReqNr)
        {
            mListe.Clear();
            clsRequestDaten r = mHb.Request[ReqNr];
            if (r == null) return;
            foreach (MibelixSegment seg in r.Antworten.Where(s => s.Kennung == "HIBAZ"))
            {
                clsZVDaten z = new clsZVDaten
                {
                    AuftragsID = clsBestand.Teil(seg, 3, 0),
                    DateiID = clsBestand.Teil(seg, 4, 0),
                    AnzahlSaetze = Mibelix.Syleno.Procs.MibelixProcs.StringToInt(clsBestand.Teil(seg, 5, 0)),
                    AusfDatum = clsBestand.Teil(seg, 7, 0),
                    ErstellDatum = clsBestand.Teil(seg, 8, 0),
                    Einreichername = clsBestand.Teil(seg, 9, 0),
                    Gutschrift = clsBestand.Teil(seg, 10, 0) != "L",
                };
                z.Betragssumme.Wert = clsBestand.Teil(seg, 6, 0);
                z.Betragssumme.Währung = clsBestand.Teil(seg, 6, 1);
                mListe.Add(z);
            }
        }
    }

    /// <summary>Kontoauszüge: elektronisch (HKEKA, HKEKP) und Quittung (HKKAU).</summary>
    public class clsAuszug
    {
        private readonly MibelixHbci mHb;

        internal clsAuszug(MibelixHbci hb)
        {
            mHb = hb;
        }

        /// <summary>Das Konto des nächsten Auszugsauftrags.</summary>
        public clsKonto Konto { get; private set; } = new clsKonto();

        public int SetEKA(int ID, string Tag, string Datum)
        {
            return Anfrage(ID, "HKEKA", Tag, Datum);
        }

        public int SetEKP(int ID, string Tag, string Datum)
        {
            return Anfrage(ID, "HKEKP", Tag, Datum);
        }

        public int SetKAU(int ID)
        {
            return Anfrage(ID, "HKKAU", "", "");
        }

        private int Anfrage(int ID, string kennung, string tag, string datum)
        {
            clsAuftragsDaten d = new clsAuftragsDaten { Konto = Konto, AusfTag = tag ?? "", AusfDatum = datum ?? "" };
            if (kennung != "HKKAU") Konto = new clsKonto();
            return mHb.NeueAnfrage(ID, kennung, d, eAuftragTyp.aufAbhol);
        }
    }

    /// <summary>Textbausteine und das Protokoll des Parsers.</summary>
    public class clsParser
    {
        /// <summary>Der Umsatz mit dem Schlusssaldo der letzten Sparkonto-Antwort (ResultBUM).</summary>
        public clsUmsatzDaten Umsatz { get; } = new clsUmsatzDaten();

        public string AutoText(string Text)
        {
            return Mibelix.Syleno.Parser.AutoText.Get(Text);
        }

        public string AutoText(ref string Text)
        {
            return Mibelix.Syleno.Parser.AutoText.Get(Text);
        }

        public string GetLog()
        {
            return Logger.Log;
        }
    }

    /// <summary>Ein Konto aus den UPD.</summary>
    public class clsUPDKonto
    {
        public string Nummer { get; set; } = "";
        public string BLZ { get; set; } = "";
        public string Währung { get; set; } = "";
        public string Name1 { get; set; } = "";
        /// <summary>ID in der Datenbank (0: noch keins).</summary>
        public int KontoID { get; set; }
    }

    /// <summary>Die Konten der UPD, ab 1 gezählt.</summary>
    public class clsUPDKonten
    {
        internal readonly List<clsUPDKonto> Liste = new List<clsUPDKonto>();

        public int Count
        {
            get { return Liste.Count; }
        }

        public clsUPDKonto this[int i]
        {
            get { return i >= 1 && i <= Liste.Count ? Liste[i - 1] : null; }
        }
    }

    /// <summary>Bank- und Userparameter des Zugangs, wie sie der letzte Dialog brachte.</summary>
    public class clsParameter
    {
        private readonly MibelixHbci mHb;

        internal clsParameter(MibelixHbci hb)
        {
            mHb = hb;
        }

        /// <summary>Die Konten der UPD des letzten Dialogs; KontoID ist gesetzt, sobald sie in der Datenbank stehen.</summary>
        public clsUPDKonten Konto
        {
            get
            {
                clsUPDKonten konten = new clsUPDKonten();
                if (mHb.Dialog == null) return konten;
                foreach (MibelixUPDKonto k in mHb.Dialog.Upd.Konten)
                {
                    konten.Liste.Add(new clsUPDKonto { Nummer = k.Nummer, BLZ = k.BLZ, Währung = k.Waehrung, Name1 = k.Kontoinhaber.GetFirst(), KontoID = k.KontoID });
                }
                return konten;
            }
        }

        /// <summary>Die BPD der Bank (Datei), die TAN-Verfahren, die der Zugang nutzen darf.</summary>
        public clsBPD BPD()
        {
            MibelixBPD bpd = new MibelixBPD();
            bpd.Load(mHb.User.BLZOnline, mHb.User.HbciVersion);
            return new clsBPD(bpd, mHb.User.TANVerfErlaubt);
        }
    }
}

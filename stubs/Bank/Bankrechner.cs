// Plain stand-in bank for tests and runs, not a real bank: answers one FinTS 3.0 message from its
// data file. PIN/TAN messages come in HNHBK, HNVSK, HNVSD (HNSHK, orders, HNSHA), HNHBS and are
// answered the same way; an anonymous message (customer 9999999999) comes and goes without
// HNVSK/HNVSD. TAN-bound orders go the two-step way: order + HKTAN process 4 gets HITAN with a
// start code, HKTAN process 2 with the reference and the TAN in HNSHA carries the order out.
// Messages signed and encrypted with a security medium (RDH/RAH) are handled in Sicherheitsmedium.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;

namespace Bank
{
    internal partial class Bankrechner
    {
        /// <summary>Orders that need a TAN (HIPINS "J"); the others are carried out straight away.</summary>
        private static readonly string[] TanPflichtig = { "HKCCS", "HKDSE", "HKDME", "HKPAE", "HKCDE", "HKCDN", "HKCDL", "HKDSW" };
        private static readonly string[] OhneTan = { "HKIDN", "HKSAL", "HKKAZ", "HKCAZ", "HKSPA", "HKTAB", "HKTSY", "HKCDB", "HKDSB" };
        private static readonly string[] KontoGvs = { "HKSAL", "HKKAZ", "HKCAZ", "HKSPA", "HKCCS", "HKDSE", "HKDME", "HKCDE", "HKCDN", "HKCDL", "HKCDB", "HKDSB", "HKDSW" };
        private const string AnonymeKennung = "9999999999";
        private const string TanVerfahren = "912";
        private const string Camt = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.02";

        private readonly string datei;
        private readonly string url;
        private readonly BankDaten bank;
        private readonly Dictionary<string, Dialog> dialoge = new Dictionary<string, Dialog>();

        private class Dialog
        {
            public string Id;
            public int NachrNr;
            public bool Anonym;
            public Kunde Kunde;
            /// <summary>The PIN the dialog was opened with: a new PIN (HKPAE) counts from the next dialog on.</summary>
            public string Pin;
            /// <summary>The signing key the dialog was opened with (RDH/RAH): a lock (HKSSP) counts from the next dialog on.</summary>
            public string Signierschluessel;
            public readonly Dictionary<string, Offen> Offen = new Dictionary<string, Offen>();
        }

        /// <summary>An order waiting for its TAN (HKTAN process 2) under its order reference.</summary>
        private class Offen
        {
            public Segment Auftrag;
            public TanMedium Medium;
            public int Startcode;
        }

        public Bankrechner(string datei, string url)
        {
            this.datei = datei;
            this.url = url;
            bank = BankDaten.Laden(datei);
        }

        private static DateOnly Heute => DateOnly.FromDateTime(DateTime.Today);

        private static string NeueId() => Guid.NewGuid().ToString("N").Substring(0, 20).ToUpperInvariant();

        public string Verarbeite(string nachricht)
        {
            Segment kopf = null;
            Segment hnvsk = null;
            try
            {
                List<Segment> aussen = FinTS.Parse(nachricht);
                kopf = aussen.FirstOrDefault(s => s.Kennung == "HNHBK");
                hnvsk = aussen.FirstOrDefault(s => s.Kennung == "HNVSK");
                Segment hnvsd = aussen.FirstOrDefault(s => s.Kennung == "HNVSD");
                if (kopf == null || aussen.Last().Kennung != "HNHBS" || kopf.Get(1) != nachricht.Length.ToString("D12"))
                {
                    return Fehler(kopf, hnvsk, "9110", "Nachricht fehlerhaft aufgebaut (Kopf, Ende oder Nachrichtengröße).");
                }
                string daten = hnvsd != null ? Entschluessele(hnvsk, hnvsd) : null;
                if (hnvsd != null && daten == null) return Fehler(kopf, null, "9110", "Nachricht nicht entschlüsselbar.");
                List<Segment> innen = hnvsd != null ? FinTS.Parse(daten) : aussen.Skip(1).Take(aussen.Count - 2).ToList();
                return Verarbeite(kopf, hnvsk, innen);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is IndexOutOfRangeException)
            {
                Console.Error.WriteLine("Bank: " + ex.Message);
                return Fehler(kopf, hnvsk, "9110", "Nachricht fehlerhaft aufgebaut.");
            }
        }

        private string Verarbeite(Segment kopf, Segment hnvsk, List<Segment> innen)
        {
            int nr = int.Parse(kopf.Get(4));
            Segment shk = innen.FirstOrDefault(s => s.Kennung == "HNSHK");
            Segment sha = innen.FirstOrDefault(s => s.Kennung == "HNSHA");
            Dialog d;
            if (kopf.Get(3) == "0")
            {
                Segment idn = innen.FirstOrDefault(s => s.Kennung == "HKIDN");
                if (idn == null || nr != 1) return Fehler(kopf, hnvsk, "9110", "Dialoginitialisierung ohne HKIDN.");
                if (idn.Get(1, 1) != bank.Blz) return Fehler(kopf, hnvsk, "9010", "Kreditinstitut " + idn.Get(1, 1) + " unbekannt.");
                d = new Dialog { Id = NeueId(), Anonym = idn.Get(2) == AnonymeKennung };
                // The user ID is the one in the signature's key name; HKIDN carries the customer ID.
                string benutzer = shk != null && shk.Get(11, 2) != "" ? shk.Get(11, 2) : idn.Get(2);
                d.Kunde = bank.Kunden.FirstOrDefault(k => k.Benutzerkennung == benutzer);
            }
            else if (!dialoge.TryGetValue(kopf.Get(3), out d) || nr != d.NachrNr + 1)
            {
                return Fehler(kopf, hnvsk, "9800", "Dialog abgebrochen: Dialog-ID oder Nachrichtennummer ungültig.");
            }
            d.NachrNr = nr;

            Antwort a = new Antwort();
            string tan = "";
            bool medium = Medium(shk);
            if (!d.Anonym)
            {
                if (shk == null || sha == null)
                {
                    dialoge.Remove(d.Id);
                    return Fehler(kopf, hnvsk, "9110", "Signatur fehlt.", d.Id);
                }
                string pin = d.Pin ?? d.Kunde?.Pin;
                if (medium)
                {
                    if (!Signatur(d, innen, shk, sha, a))
                    {
                        dialoge.Remove(d.Id);
                        return Nachricht(d.Id, kopf, null, a);
                    }
                }
                else if (d.Kunde == null || sha.Get(3, 0) != pin)
                {
                    dialoge.Remove(d.Id);
                    a.Meldung(0, "9942", "PIN falsch.");
                    a.Meldung(0, "9800", "Dialog abgebrochen.");
                    a.Meldung(sha.Nr, "9942", "PIN falsch.", "4,1");
                    return Nachricht(d.Id, kopf, hnvsk, a);
                }
                tan = sha.Get(3, 1);
                d.Pin = pin;
            }
            dialoge[d.Id] = d;

            foreach (Segment seg in innen)
            {
                switch (seg.Kennung)
                {
                    case "HNSHK":
                    case "HNSHA":
                    case "HKIDN":
                        break;
                    case "HKVVB":
                        Init(seg, d, a);
                        break;
                    case "HKSYN":
                        a.Seg("HISYN", 4, seg.Nr, FinTS.Esc(NeueId()));
                        a.Meldung(seg.Nr, "0020", "Auftrag ausgeführt.");
                        break;
                    case "HKISA":
                        Isa(seg, a);
                        break;
                    case "HKEND":
                        dialoge.Remove(d.Id);
                        a.Meldung(seg.Nr, "0020", "Dialog beendet.");
                        a.Meldung(0, "0100", "Dialog beendet.");
                        break;
                    case "HKTAN":
                        Tan(seg, innen, d, tan, a);
                        break;
                    case "HKSAK":
                    case "HKSSP":
                        Schluesselauftrag(seg, d, medium, a);
                        break;
                    default:
                        if (d.Anonym)
                        {
                            a.Meldung(seg.Nr, "9010", "Geschäftsvorfall im anonymen Dialog nicht erlaubt.");
                        }
                        else if (!TanPflichtig.Contains(seg.Kennung) || medium)
                        {
                            Ausfuehren(seg, seg.Nr, d.Kunde, a);
                        }
                        else if (ProzessVier(innen) == null)
                        {
                            a.Meldung(seg.Nr, "9075", "Starke Kundenauthentifizierung notwendig (HKTAN fehlt).");
                        }
                        break;
                }
            }
            return Nachricht(d.Id, kopf, hnvsk, a);
        }

        private static Segment ProzessVier(List<Segment> innen)
        {
            return innen.FirstOrDefault(s => s.Kennung == "HKTAN" && s.Get(1) == "4");
        }

        /// <summary>Dialog initialisation: BPD and UPD when the customer's versions are older, allowed TAN methods.</summary>
        private void Init(Segment seg, Dialog d, Antwort a)
        {
            int.TryParse(seg.Get(1), out int bpd);
            int.TryParse(seg.Get(2), out int upd);
            a.Meldung(seg.Nr, "0020", "Dialoginitialisierung erfolgreich.");
            if (bpd < bank.BpdVersion)
            {
                a.Meldung(seg.Nr, "3050", "BPD nicht mehr aktuell, aktuelle Version enthalten.");
                Bpd(a, seg.Nr);
            }
            if (d.Anonym) return;
            if (upd < d.Kunde.UpdVersion)
            {
                a.Meldung(seg.Nr, "3050", "UPD nicht mehr aktuell, aktuelle Version enthalten.");
                a.Seg("HIUPA", 4, seg.Nr, FinTS.Esc(d.Kunde.Benutzerkennung), d.Kunde.UpdVersion.ToString(), "0", FinTS.Esc(d.Kunde.Name));
                foreach (Konto k in d.Kunde.Konten)
                {
                    List<string> des = new List<string>
                    {
                        FinTS.Deg(k.Kontonummer, "", "280", bank.Blz), k.Iban, FinTS.Esc(d.Kunde.KundenId), k.Kontoart.ToString(),
                        k.Waehrung, FinTS.Esc(k.Inhaber), "", FinTS.Esc(k.Produkt), "",
                    };
                    des.AddRange(KontoGvs.Select(gv => FinTS.Deg(gv, "1")));
                    a.Seg("HIUPD", 6, seg.Nr, des.ToArray());
                }
            }
            a.Meldung(seg.Nr, "3920", "Zugelassene Zwei-Schritt-Verfahren für den Benutzer.", "", TanVerfahren);
        }

        private void Bpd(Antwort a, int bezug)
        {
            string[] allg = { "1", "1", "1" };
            string[] ohne = { "1", "1", "0" };
            a.Seg("HIBPA", 3, bezug, bank.BpdVersion.ToString(), FinTS.Deg("280", bank.Blz), FinTS.Esc(bank.Name), "0", "1", "300");
            a.Seg("HIKOM", 4, bezug, FinTS.Deg("280", bank.Blz), "1", FinTS.Deg("3", FinTS.Esc(url)));
            a.Seg("HISPAS", 1, bezug, allg.Append(FinTS.Deg("J", "J", "N",
                FinTS.Esc("urn:iso:std:iso:20022:tech:xsd:pain.001.001.03"), FinTS.Esc("urn:iso:std:iso:20022:tech:xsd:pain.001.001.09"),
                FinTS.Esc("urn:iso:std:iso:20022:tech:xsd:pain.008.001.02"), FinTS.Esc("urn:iso:std:iso:20022:tech:xsd:pain.008.001.08"))).ToArray());
            a.Seg("HISALS", 7, bezug, allg);
            a.Seg("HIKAZS", 7, bezug, allg.Append(FinTS.Deg("365", "J", "N")).ToArray());
            a.Seg("HICAZS", 1, bezug, allg.Append(FinTS.Deg("365", "J", "N", FinTS.Esc(Camt))).ToArray());
            a.Seg("HICCSS", 1, bezug, allg);
            a.Seg("HIDSES", 1, bezug, allg.Append(FinTS.Deg("1", "14", "1", "14")).ToArray());
            a.Seg("HIDMES", 1, bezug, allg.Append(FinTS.Deg("1", "14", "1", "14", "1000", "N", "J")).ToArray());
            a.Seg("HIPAES", 1, bezug, allg);
            a.Seg("HICDES", 1, bezug, allg);
            a.Seg("HICDNS", 1, bezug, allg);
            a.Seg("HICDLS", 1, bezug, allg);
            a.Seg("HICDBS", 1, bezug, allg);
            a.Seg("HIDSBS", 1, bezug, allg);
            a.Seg("HIDSWS", 1, bezug, allg);
            a.Seg("HITABS", 4, bezug, allg);
            a.Seg("HITSYS", 1, bezug, allg);
            // One two-step method: chipTAN manuell (HHD 1.4), process variant 2, TAN of six digits,
            // TAN bound to the dialog, medium name may be given, one active medium.
            a.Seg("HITANS", 6, bezug, ohne.Append(FinTS.Deg("J", "N", "0",
                TanVerfahren, "2", "HHD1.4", "HHD", "1.4", FinTS.Esc("chipTAN manuell"), "6", "1", "TAN", "2048",
                "N", "1", "N", "0", "0", "N", "N", "00", "1", "N", "1")).ToArray());
            List<string> pins = new List<string> { "5", "20", "6", "Benutzerkennung", "Kunden-ID" };
            foreach (string gv in OhneTan) pins.AddRange(new[] { gv, "N" });
            foreach (string gv in TanPflichtig) pins.AddRange(new[] { gv, "J" });
            a.Seg("HIPINS", 1, bezug, ohne.Append(FinTS.Deg(pins.ToArray())).ToArray());
        }

        /// <summary>
        /// HKTAN process 4 names the TAN-bound order of the message (segment code, element 2): the
        /// order waits under a new reference and HITAN carries the start code. For an order without
        /// TAN (or HKIDN) HITAN says "nochallenge". Process 2 checks the TAN from HNSHA against the
        /// waiting order's medium and carries the order out.
        /// </summary>
        private void Tan(Segment seg, List<Segment> innen, Dialog d, string tan, Antwort a)
        {
            if (d.Anonym)
            {
                a.Meldung(seg.Nr, "9010", "HKTAN im anonymen Dialog nicht erlaubt.");
                return;
            }
            if (seg.Get(1) == "4")
            {
                Segment auftrag = innen.FirstOrDefault(s => s.Kennung == seg.Get(2) && TanPflichtig.Contains(s.Kennung))
                    ?? innen.FirstOrDefault(s => TanPflichtig.Contains(s.Kennung));
                if (auftrag == null)
                {
                    a.Meldung(seg.Nr, "3076", "Keine starke Kundenauthentifizierung notwendig.");
                    a.Seg("HITAN", seg.Version, seg.Nr, "4", "", "noref", "nochallenge");
                    return;
                }
                TanMedium m = d.Kunde.TanMedien.FirstOrDefault(t => t.Klasse == "G" && t.Status == "1" && (seg.Get(11) == "" || t.Bezeichnung == seg.Get(11)));
                if (m == null)
                {
                    a.Meldung(seg.Nr, "9010", "Kein aktiver TAN-Generator vorhanden.");
                    return;
                }
                string referenz = NeueId();
                Offen o = new Offen { Auftrag = auftrag, Medium = m, Startcode = RandomNumberGenerator.GetInt32(100000, 1000000) };
                d.Offen[referenz] = o;
                string challenge = "Auftrag " + auftrag.Kennung + ": Bitte geben Sie den Startcode " + o.Startcode
                    + " in Ihren TAN-Generator ein und bestätigen Sie mit OK.";
                a.Meldung(seg.Nr, "0030", "Auftrag empfangen - Sicherheitsfreigabe erforderlich.");
                a.Seg("HITAN", seg.Version, seg.Nr, "4", "", referenz, FinTS.Esc(challenge), "", "", FinTS.Esc(m.Bezeichnung));
            }
            else if (seg.Get(1) == "2")
            {
                if (!d.Offen.Remove(seg.Get(5), out Offen o))
                {
                    a.Meldung(seg.Nr, "9010", "Auftragsreferenz unbekannt.");
                }
                else if (tan != o.Medium.Tan(o.Startcode))
                {
                    a.Meldung(seg.Nr, "9941", "TAN falsch.");
                }
                else
                {
                    o.Medium.Atc++;
                    a.Seg("HITAN", seg.Version, seg.Nr, "2", "", FinTS.Esc(seg.Get(5)));
                    Ausfuehren(o.Auftrag, seg.Nr, d.Kunde, a);
                    bank.Speichern(datei);
                }
            }
            else
            {
                a.Meldung(seg.Nr, "9010", "TAN-Prozess " + seg.Get(1) + " wird nicht unterstützt.");
            }
        }

        /// <summary>Carries out one order; its answer refers to segment 'bezug' of the customer's message.</summary>
        private void Ausfuehren(Segment seg, int bezug, Kunde kunde, Antwort a)
        {
            Konto k = null;
            if (KontoGvs.Contains(seg.Kennung) && seg.Kennung != "HKSPA")
            {
                // kti (IBAN first) from version 7 of HKSAL/HKKAZ and in the SEPA orders, ktv before.
                List<string> kv = seg.De.Count > 1 ? seg.De[1] : new List<string>();
                k = kunde.Konten.FirstOrDefault(x => kv.Contains(x.Iban))
                    ?? kunde.Konten.FirstOrDefault(x => kv.Any(v => v != "" && v.TrimStart('0') == x.Kontonummer.TrimStart('0')));
                if (k == null)
                {
                    a.Meldung(bezug, "9010", "Konto unbekannt.");
                    return;
                }
            }
            switch (seg.Kennung)
            {
                case "HKSAL":
                    decimal saldo = k.Saldo(Heute);
                    decimal vorgemerkt = k.Saldo(DateOnly.MaxValue);
                    a.Seg("HISAL", seg.Version, bezug, Ktv(k, seg.Version >= 7), FinTS.Esc(k.Produkt), k.Waehrung,
                        SaldoDeg(saldo, k.Waehrung, Heute), vorgemerkt != saldo ? SaldoDeg(vorgemerkt, k.Waehrung, k.Buchungen.Max(b => b.Datum)) : "");
                    a.Meldung(bezug, "0020", "Auftrag ausgeführt.");
                    break;
                case "HKKAZ":
                case "HKCAZ":
                    bool camt = seg.Kennung == "HKCAZ";
                    if (camt && seg.Get(2) != "" && !seg.De[2].Contains(Camt))
                    {
                        a.Meldung(bezug, "9010", "camt-Format nicht unterstützt, nur " + Camt + ".");
                        break;
                    }
                    int i = camt ? 4 : 3;
                    DateOnly von = seg.Get(i) == "" ? k.Anfangsdatum : DateOnly.ParseExact(seg.Get(i), "yyyyMMdd", CultureInfo.InvariantCulture);
                    DateOnly bis = seg.Get(i + 1) == "" ? Heute : DateOnly.ParseExact(seg.Get(i + 1), "yyyyMMdd", CultureInfo.InvariantCulture);
                    if (bis > Heute) bis = Heute;
                    if (Umsaetze.ImZeitraum(k, von, bis).Count == 0)
                    {
                        a.Meldung(bezug, "3010", "Keine Umsätze im Zeitraum vorhanden.");
                    }
                    else
                    {
                        if (camt) a.Seg("HICAZ", seg.Version, bezug, Ktv(k, true), FinTS.Esc(Camt), FinTS.Bin(Umsaetze.Camt052(bank, k, von, bis)));
                        else a.Seg("HIKAZ", seg.Version, bezug, FinTS.Bin(Umsaetze.Mt940(bank, k, von, bis)));
                        a.Meldung(bezug, "0020", "Auftrag ausgeführt.");
                    }
                    break;
                case "HKSPA":
                    foreach (Konto x in kunde.Konten.Where(x => seg.De.Count < 2 || seg.De.Skip(1).Any(v => v.Contains(x.Kontonummer))))
                    {
                        a.Seg("HISPA", 1, bezug, FinTS.Deg("J", x.Iban, bank.Bic, x.Kontonummer, "", "280", bank.Blz));
                    }
                    a.Meldung(bezug, "0020", "Auftrag ausgeführt.");
                    break;
                case "HKCCS":
                case "HKDSE":
                case "HKDME":
                    // HKCCS/HKDSE: account, SEPA descriptor, pain message; HKDME: account, sum,
                    // single booking wanted (J/N), descriptor, pain message.
                    bool sammel = seg.Kennung == "HKDME";
                    string fehler;
                    try
                    {
                        fehler = Umsaetze.Buchen(bank, k, seg.Get(sammel ? 5 : 3), sammel && seg.Get(3) == "N",
                            sammel ? decimal.Parse(seg.Get(2).Replace(',', '.'), CultureInfo.InvariantCulture) : null);
                    }
                    catch (Exception ex) when (ex is System.Xml.XmlException || ex is FormatException)
                    {
                        fehler = "SEPA-Nachricht nicht lesbar: " + ex.Message;
                    }
                    if (fehler != null)
                    {
                        a.Meldung(bezug, "9010", fehler);
                        break;
                    }
                    bank.Speichern(datei);
                    a.Meldung(bezug, "0020", "Auftrag ausgeführt.");
                    break;
                case "HKCDE":
                case "HKCDN":
                case "HKCDL":
                case "HKCDB":
                    Dauerauftrag(seg, bezug, k, a);
                    break;
                case "HKDSB":
                case "HKDSW":
                    Lastschrift(seg, bezug, k, a);
                    break;
                case "HKPAE":
                    string neu = seg.Get(1);
                    if (neu.Length < 5 || neu.Length > 20)
                    {
                        a.Meldung(bezug, "9010", "Neue PIN ungültig (5 bis 20 Zeichen).");
                        break;
                    }
                    kunde.Pin = neu;
                    bank.Speichern(datei);
                    a.Meldung(bezug, "0020", "PIN geändert.");
                    break;
                case "HKTAB":
                    Tab(seg, bezug, kunde, a);
                    break;
                case "HKTSY":
                    // ATC, TAN, card number, card sequence number, in the order 014 sets them.
                    TanMedium m = kunde.TanMedien.FirstOrDefault(t => t.Klasse == "G" && t.Kartennummer == seg.Get(3)
                        && (seg.Get(4) == "" || t.Kartenfolgenummer == seg.Get(4)));
                    if (m == null || !int.TryParse(seg.Get(1), out int atc))
                    {
                        a.Meldung(bezug, "9010", "Karte oder ATC unbekannt.");
                    }
                    else if (seg.Get(2) != m.Tan(atc))
                    {
                        a.Meldung(bezug, "9941", "TAN falsch.");
                    }
                    else
                    {
                        m.Atc = atc;
                        bank.Speichern(datei);
                        a.Meldung(bezug, "0020", "TAN-Generator synchronisiert.");
                    }
                    break;
                default:
                    a.Meldung(bezug, "9010", "Geschäftsvorfall " + seg.Kennung + " wird nicht unterstützt.");
                    break;
            }
        }

        /// <summary>HITAB: TAN medium type (0 all, 1 active, 2 available) and class (A all, G, M).</summary>
        private void Tab(Segment seg, int bezug, Kunde kunde, Antwort a)
        {
            List<string> des = new List<string> { "0" };
            foreach (TanMedium m in kunde.TanMedien.Where(t => (seg.Get(1) is "" or "0" || seg.Get(1) == t.Status)
                && (seg.Get(2) is "" or "A" || seg.Get(2) == t.Klasse)))
            {
                string mobil = m.Mobilnummer ?? "";
                string verschleiert = mobil.Length > 3 ? new string('*', mobil.Length - 3) + mobil.Substring(mobil.Length - 3) : mobil;
                List<string> teile = new List<string> { m.Klasse, m.Status };
                if (seg.Version >= 5) teile.Add(m.Klasse == "G" ? TanVerfahren : "");
                teile.AddRange(new[] { m.Kartennummer, m.Kartenfolgenummer, "", "", "", "", "", "", "", "",
                    FinTS.Esc(m.Bezeichnung), FinTS.Esc(verschleiert), FinTS.Esc(mobil) });
                des.Add(FinTS.Deg(teile.ToArray()));
            }
            a.Seg("HITAB", seg.Version, bezug, des.ToArray());
            a.Meldung(bezug, "0020", "Auftrag ausgeführt.");
        }

        /// <summary>
        /// HKISA (anonymous, RDH): the bank's public key of the type in the key name ("V" or "S"),
        /// made once and kept in the data file, as HIISA.
        /// </summary>
        private void Isa(Segment seg, Antwort a)
        {
            List<string> name = seg.De.FirstOrDefault(x => x.Count == 6 && (x[3] == "V" || x[3] == "S"));
            if (name == null)
            {
                a.Meldung(seg.Nr, "9010", "Schlüsselname fehlt.");
                return;
            }
            string typ = name[3];
            using RSA rsa = RSA.Create();
            if (bank.Schluessel.TryGetValue(typ, out string gespeichert))
            {
                rsa.ImportRSAPrivateKey(Convert.FromBase64String(gespeichert), out _);
            }
            else
            {
                rsa.KeySize = 2048;
                bank.Schluessel[typ] = Convert.ToBase64String(rsa.ExportRSAPrivateKey());
                bank.Speichern(datei);
            }
            RSAParameters p = rsa.ExportParameters(false);
            a.Seg("HIISA", 3, seg.Nr, "2", "224", Deg(seg, seg.De.FindIndex(x => x[0] == "RDH" || x[0] == "RAH")),
                FinTS.Deg("280", bank.Blz, FinTS.Esc(name[2]), typ, "1", "1"),
                FinTS.Deg(typ == "V" ? "5" : "6", typ == "V" ? "18" : "19", "10",
                    FinTS.Bin(FinTS.Latin1.GetString(p.Modulus)), "12", FinTS.Bin(FinTS.Latin1.GetString(p.Exponent)), "13"));
            a.Meldung(seg.Nr, "0020", "Öffentlicher Schlüssel übermittelt.");
        }

        /// <summary>Account: kti (IBAN, BIC, number, sub-account, country, bank code) or ktv (number, sub-account, country, bank code).</summary>
        private string Ktv(Konto k, bool kti)
        {
            return kti ? FinTS.Deg(k.Iban, bank.Bic, k.Kontonummer, "", "280", bank.Blz) : FinTS.Deg(k.Kontonummer, "", "280", bank.Blz);
        }

        /// <summary>A received data element group sent back as it came, escaped again; "" if absent.</summary>
        private static string Deg(Segment s, int de)
        {
            return de >= 0 && de < s.De.Count ? FinTS.Deg(s.De[de].Select(FinTS.Esc).ToArray()) : "";
        }

        private static string SaldoDeg(decimal saldo, string waehrung, DateOnly tag)
        {
            return FinTS.Deg(saldo < 0 ? "D" : "C", FinTS.Wrt(saldo), waehrung, tag.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
        }

        private string Fehler(Segment kopf, Segment hnvsk, string code, string text, string dialogId = null)
        {
            Antwort a = new Antwort();
            a.Meldung(0, code, text);
            if (code != "9800") a.Meldung(0, "9800", "Dialog abgebrochen.");
            return Nachricht(dialogId ?? kopf?.Get(3) ?? "0", kopf, hnvsk, a);
        }

        /// <summary>
        /// The whole answer: HNHBK (size, version 300, dialog ID, number, reference message), then the
        /// answer segments, wrapped in HNVSK/HNVSD when the customer's message was, then HNHBS.
        /// </summary>
        private string Nachricht(string dialogId, Segment kopf, Segment hnvsk, Antwort a)
        {
            string nr = kopf?.Get(4) ?? "1";
            List<string> segmente = a.Segmente(2);
            string mitte = string.Concat(segmente);
            if (Medium(hnvsk))
            {
                mitte = Verschluessele(hnvsk, mitte);
            }
            else if (hnvsk != null)
            {
                DateTime jetzt = DateTime.Now;
                mitte = FinTS.Seg("HNVSK", 998, 3, 0, Deg(hnvsk, 1), "998", "1",
                        FinTS.Deg("2", "", FinTS.Esc(hnvsk.Get(4, 2))), FinTS.Deg("1", jetzt.ToString("yyyyMMdd"), jetzt.ToString("HHmmss")),
                        FinTS.Deg("2", "2", "13", FinTS.Bin("00000000"), "5", "1"), Deg(hnvsk, 7), "0")
                    + FinTS.Seg("HNVSD", 999, 1, 0, FinTS.Bin(mitte));
            }
            string ende = FinTS.Seg("HNHBS", 2 + segmente.Count, 1, 0, nr);
            string Kopf(int groesse) => FinTS.Seg("HNHBK", 1, 3, 0, groesse.ToString("D12"), "300", FinTS.Esc(dialogId), nr,
                FinTS.Deg(FinTS.Esc(kopf?.Get(3) ?? "0"), nr));
            return Kopf(Kopf(0).Length + mitte.Length + ende.Length) + mitte + ende;
        }
    }

    /// <summary>
    /// The answer being built: HIRMG (message-wide) and HIRMS (per referenced segment) return codes,
    /// then the data segments in the order they were added.
    /// </summary>
    internal class Antwort
    {
        private readonly List<string> rmg = new List<string>();
        private readonly SortedDictionary<int, List<string>> rms = new SortedDictionary<int, List<string>>();
        private readonly List<(string Kennung, int Version, int Bezug, string[] Des)> daten = new List<(string, int, int, string[])>();

        /// <summary>A return code: code, reference element, text, parameters; 'bezug' 0 means HIRMG.</summary>
        public void Meldung(int bezug, string code, string text, string bezugsElement = "", params string[] parameter)
        {
            string r = FinTS.Deg(new[] { code, bezugsElement, FinTS.Esc(text) }.Concat(parameter.Select(FinTS.Esc)).ToArray());
            if (bezug == 0)
            {
                rmg.Add(r);
            }
            else
            {
                if (!rms.TryGetValue(bezug, out List<string> liste)) rms[bezug] = liste = new List<string>();
                liste.Add(r);
            }
        }

        public void Seg(string kennung, int version, int bezug, params string[] des)
        {
            daten.Add((kennung, version, bezug, des));
        }

        /// <summary>The numbered segments from 'nr' on. HIRMG gets 0010, or 9050 when an order failed.</summary>
        public List<string> Segmente(int nr)
        {
            List<string> g = new List<string>(rmg);
            if (!g.Any(r => r.StartsWith("9")))
            {
                g.Insert(0, rms.Values.Any(l => l.Any(r => r.StartsWith("9")))
                    ? FinTS.Deg("9050", "", FinTS.Esc("Die Nachricht enthält Fehler."))
                    : FinTS.Deg("0010", "", FinTS.Esc("Nachricht entgegengenommen.")));
            }
            List<string> segmente = new List<string> { FinTS.Seg("HIRMG", nr++, 2, 0, g.ToArray()) };
            foreach (KeyValuePair<int, List<string>> e in rms) segmente.Add(FinTS.Seg("HIRMS", nr++, 2, e.Key, e.Value.ToArray()));
            foreach ((string kennung, int version, int bezug, string[] des) in daten) segmente.Add(FinTS.Seg(kennung, nr++, version, bezug, des));
            return segmente;
        }
    }
}

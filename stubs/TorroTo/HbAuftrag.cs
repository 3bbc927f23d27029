// Stand-in for the old HBCI kernel TorroTo (the maker's native COM engine, not rebuilt): turns a
// request into the FinTS order of part 014 (MibelixHbciAuftrag). HKSAL and HKKAZ are built by 014
// itself; the other orders here: the account (IBAN-based kti, else ktv), for SEPA payments the
// pain message (the one prepared in AuftragsId, else one from 016's MibelixSepa), and the fields
// of change, delete, standing-order and batch orders. HKTAN process 4 follows where the BPD want a TAN.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Parser;
using MibelixHbParser9;
using TorroTo;

namespace TorroTo
{
    internal static class HbAuftrag
    {
        private const string NS = "urn:iso:std:iso:20022:tech:xsd:";

        /// <summary>SEPA-Einzelaufträge: Konto, Format, SEPA-Nachricht.</summary>
        private static readonly string[] Sepa = { "HKCCS", "HKCSE", "HKCUM", "HKIPZ", "HKDSE", "HKDSC", "HKBSE", "HKDDE", "HKAOM", "HKCDE" };
        /// <summary>Änderung und Löschung: dazu die Auftrags-ID der Bank.</summary>
        private static readonly string[] SepaMitId = { "HKCSA", "HKCSL", "HKDSA", "HKDSL", "HKBSL", "HKDDN", "HKDDL", "HKCML", "HKBML", "HKDML", "HKCDN", "HKCDL" };
        /// <summary>Sammelaufträge: Konto, Summe, Einzelbuchung gewünscht, Format, SEPA-Nachricht.</summary>
        private static readonly string[] Sammel = { "HKCCM", "HKCME", "HKDME", "HKBME", "HKDMC", "HKIPM" };
        /// <summary>Bestände und Abrufe mit Konto (und Format).</summary>
        private static readonly string[] Abruf = { "HKCAZ", "HKKAN", "HKCDB", "HKCSB", "HKDBS", "HKCMB", "HKBMB", "HKDMB", "HKSLB", "HKTSB",
            "HKBAZ", "HKEKA", "HKEKP", "HKKAU", "DKKKS", "DKKKU", "DKBUM", "HKWPD", "HKWPO", "HKWPS", "HKWPR", "HKWPK", "HKWSD", "HKOAN", "HKWSO" };
        /// <summary>Sonstige Aufträge mit Konto und Nutzdaten (Auftrags-ID, DZAZV, XML).</summary>
        private static readonly string[] Sonstige = { "HKUMB", "DKURK", "HKAUB", "HKAUP", "HKSTP", "HKLSW", "HKDSW", "HKPPD", "HKKDM", "HKZDF", "HKZDL" };

        public static bool Kennt(string kennung)
        {
            return kennung == "HKSAL" || kennung == "HKKAZ" || Sepa.Contains(kennung) || SepaMitId.Contains(kennung)
                || Sammel.Contains(kennung) || Abruf.Contains(kennung) || Sonstige.Contains(kennung);
        }

        public static clsAuftragsDaten KontoDaten(string kto, string blz, string waehrung, string iban, string bic, string unterkto)
        {
            clsAuftragsDaten d = new clsAuftragsDaten();
            d.Konto.Nummer = kto ?? "";
            d.Konto.BLZ = blz ?? "";
            d.Konto.Währung = waehrung ?? "";
            d.Konto.IBAN = iban ?? "";
            d.Konto.BIC = bic ?? "";
            d.Konto.UnterKonto = unterkto ?? "";
            return d;
        }

        /// <summary>Ein Bestandseintrag aus einem Auftrag der SEPA-Nachricht.</summary>
        public static clsAuftragsDaten VonSepa(MibelixAuftrag a)
        {
            clsAuftragsDaten d = KontoDaten(a.Konto.Nummer, a.Konto.BLZ, a.Konto.Waehrung, a.Konto.IBAN, a.Konto.BIC, a.Konto.Unterkonto);
            d.GegenKonto.IBAN = a.GegenKonto.IBAN;
            d.GegenKonto.BIC = a.GegenKonto.BIC;
            d.GegenKonto.Nummer = a.GegenKonto.IBAN;
            d.GegenKonto.BLZ = a.GegenKonto.BIC;
            d.Name.set_Item(1, a.Name);
            d.GegenName.set_Item(1, a.Empfaenger);
            d.Vwz.set_Item(1, a.Verwendungszweck);
            d.Betrag.Wert = a.Betrag.Wert;
            d.Betrag.Währung = a.Betrag.Waehrung;
            d.AusfDatum = a.AusfDatum;
            d.EndToEndId = a.EndToEndID;
            d.PurposeCode = a.PurposeCode;
            d.TextSchlStr = a.PurposeCode;
            d.MandatsRef = a.Mandatsref;
            d.GläubigerID = a.GläubigerID;
            return d;
        }

        /// <summary>Der Auftrag für den Dialog; null, wenn er sich nicht erzeugen lässt (Grund in r.Meldungen).</summary>
        public static MibelixHbciAuftrag Baue(MibelixDialogBase dlg, MibelixZugang zugang, clsRequestDaten r)
        {
            clsAuftragsDaten d = r.get_AuftragDaten();
            MibelixHbciAuftrag a = new MibelixHbciAuftrag();
            a.Kennung = r.Kennung;
            a.AuftragsDaten = ZuMibelix(d, r.Kennung);
            a.Typ = MibelixAuftragsTyp.Abruf;
            if (r.Kennung == "HKSAL" || r.Kennung == "HKKAZ")
            {
                // Segment und HKTAN baut 014 beim Senden (MibelixHbciAuftrag.GeneriereAuftragsSegment).
                a.VonDatum = d.ErstmalsAusf;
                a.BisDatum = d.LetztmalsAusf;
                return a;
            }
            MibelixSegment seg = Segment(dlg.Bpd, r, d);
            if (seg == null) return null;
            a.Text = HbciSegmente.GetSegmentText(r.Kennung) + (string.IsNullOrEmpty(d.Konto.KontoName) ? "" : " für " + d.Konto.KontoName);
            MibelixNachricht msg = zugang.IsPinTan ? new MibelixNachrichtPinTan(zugang, dlg.SendData, dlg.Bpd) : (MibelixNachricht)new MibelixNachrichtDatei(zugang, dlg.SendData, dlg.Bpd);
            msg.Segmente.Add(seg);
            if (zugang.IsPinTan && dlg.Bpd.TANIsNeeded(r.Kennung))
            {
                MibelixSegment hktan = clsTAN.MakeHKTAN4(dlg.Bpd, r.Kennung, dlg.AktivesTANVerfahren, zugang);
                if (hktan != null) msg.Segmente.Add(hktan);
                a.Typ = MibelixAuftragsTyp.Transaktion;
            }
            else if (r.Auftrag == eAuftragTyp.aufTrans)
            {
                a.Typ = MibelixAuftragsTyp.Transaktion;
            }
            a.AuftragsNachricht = msg;
            return a;
        }

        private static MibelixSegment Segment(MibelixBPD bpd, clsRequestDaten r, clsAuftragsDaten d)
        {
            string k = r.Kennung;
            int version = new MibelixSegment(k, bpd).Version;
            List<string> e = new List<string> { Kti(d.Konto) };
            if (Sepa.Contains(k) || SepaMitId.Contains(k) || Sammel.Contains(k))
            {
                string pain = Pain(r, d, out string descriptor);
                if (pain == "")
                {
                    r.Meldungen = "Die SEPA-Nachricht für " + k + " konnte nicht erzeugt werden: " + Logger.Log;
                    return null;
                }
                if (Sammel.Contains(k))
                {
                    double summe = r.Einzel.Count > 0 ? r.Einzel.Sum(x => Betrag(x.Betrag.Wert)) : Betrag(d.Betrag.Wert);
                    e.Add(Deg(Mibelix.Syleno.Procs.MibelixProcs.Betrag2String(summe), string.IsNullOrEmpty(d.Betrag.Währung) ? "EUR" : d.Betrag.Währung));
                    e.Add("N");
                }
                e.Add(Esc(descriptor));
                e.Add(Bin(pain));
                if (SepaMitId.Contains(k)) e.Add(Esc(d.AuftragsId.StartsWith("<") ? "" : d.AuftragsId));
                if (k == "HKCDE" || k == "HKCDN" || k == "HKCDL")
                {
                    e.Add(Deg(d.ErstmalsAusf, d.ZeitEinheit, d.Turnus, d.AusfTag, d.LetztmalsAusf));
                }
            }
            else if (Abruf.Contains(k))
            {
                if (k == "HKKAN" || k.StartsWith("DK") || k.StartsWith("HKW") || k == "HKOAN") e[0] = Ktv(d.Konto);
                switch (k)
                {
                    case "HKCAZ":
                        e.Add(Esc(CamtFormat(bpd)));
                        e.Add("N");
                        e.Add(Esc(d.ErstmalsAusf));
                        e.Add(Esc(d.LetztmalsAusf));
                        break;
                    case "HKKAN":
                    case "DKKKU":
                    case "DKBUM":
                        e.Add(Esc(d.GegenKonto.Nummer != "" ? d.GegenKonto.Nummer : d.Turnus));
                        e.Add(Esc(d.ErstmalsAusf));
                        e.Add(Esc(d.LetztmalsAusf));
                        break;
                    case "HKCDB":
                    case "HKCSB":
                    case "HKDBS":
                    case "HKCMB":
                    case "HKBMB":
                    case "HKDMB":
                        e.Add(Esc(PainFormat(bpd, k)));
                        break;
                    case "HKEKA":
                    case "HKEKP":
                        e.Add(Esc(d.AusfTag == "0" ? "" : d.AusfTag));
                        e.Add(Esc(d.AusfDatum));
                        break;
                    case "DKKKS":
                        e.Add(Esc(d.GegenKonto.Nummer));
                        break;
                }
            }
            else
            {
                // Sonstige: das Gegenkonto, der Betrag und die Nutzdaten des Auftrags.
                e.Add(Deg(d.GegenKonto.IBAN != "" ? d.GegenKonto.IBAN : d.GegenKonto.Nummer, d.GegenKonto.BIC != "" ? d.GegenKonto.BIC : d.GegenKonto.BLZ));
                e.Add(Esc(d.GegenName.get_Item()));
                e.Add(Deg(d.Betrag.Wert, d.Betrag.Währung));
                e.Add(Esc(d.Vwz.Alle()));
                e.Add(d.AuftragsId == "" ? "" : Bin(d.AuftragsId));
            }
            return MibelixSegment.Roh(k, version, e.ToArray());
        }

        /// <summary>
        /// Die SEPA-Nachricht: die vorbereitete (AuftragsId beginnt mit "&lt;": pain.001.001.09 und
        /// pain.008.001.08 aus clsPainTest, oder SendDirekt) oder eine aus den Auftragsdaten
        /// (pain.001.001.03 / pain.008.001.02, Sammelaufträge mit allen Einzelaufträgen).
        /// </summary>
        private static string Pain(clsRequestDaten r, clsAuftragsDaten d, out string descriptor)
        {
            if (d.AuftragsId.TrimStart().StartsWith("<"))
            {
                descriptor = r.Descriptor != "" ? r.Descriptor : Namensraum(d.AuftragsId);
                return d.AuftragsId;
            }
            bool last = MibelixHbci.IstLastschrift(r.Kennung);
            MibelixSepa sepa = new MibelixSepa(last ? mibelixGutLastKennung.Lastschrift : mibelixGutLastKennung.EINZEL);
            List<clsAuftragsDaten> liste = r.Einzel.Count > 0 ? r.Einzel : new List<clsAuftragsDaten> { d };
            foreach (clsAuftragsDaten x in liste)
            {
                MibelixAuftrag a = ZuMibelix(x, r.Kennung);
                if (x != d && a.AusfDatum == "") a.AusfDatum = d.AusfDatum;
                sepa.Add(a);
            }
            string xml = sepa.GenerateXML(mibelixXMLFormat.standard, mibelixXMLVersion.Pain001001003);
            descriptor = Namensraum(xml);
            return xml;
        }

        /// <summary>Der Auftrag für 014 und die SEPA-Nachricht; SEPA-Konten stehen auch in Nummer/BLZ, wenn IBAN/BIC fehlen.</summary>
        private static MibelixAuftrag ZuMibelix(clsAuftragsDaten d, string kennung)
        {
            MibelixAuftrag a = new MibelixAuftrag();
            a.Kennung = kennung;
            a.Konto.Name = d.Konto.KontoName;
            a.Konto.Nummer = d.Konto.Nummer;
            a.Konto.BLZ = d.Konto.BLZ;
            a.Konto.Unterkonto = d.Konto.UnterKonto;
            a.Konto.IBAN = d.Konto.IBAN;
            a.Konto.BIC = d.Konto.BIC;
            a.Konto.Waehrung = d.Konto.Währung;
            a.GegenKonto.IBAN = d.GegenKonto.IBAN != "" ? d.GegenKonto.IBAN : d.GegenKonto.Nummer;
            a.GegenKonto.BIC = d.GegenKonto.BIC != "" ? d.GegenKonto.BIC : d.GegenKonto.BLZ;
            a.Betrag.Wert = d.Betrag.Wert;
            a.Betrag.Waehrung = d.Betrag.Währung;
            a.AuftragGeber = d.Name.get_Item();
            a.Name = d.GegenName.get_Item();
            a.Empfaenger = d.GegenName.get_Item();
            a.Verwendungszweck = d.Vwz.Alle();
            a.EndToEndID = d.EndToEndId;
            a.PurposeCode = d.PurposeCode;
            a.TextSchl = d.TextSchlStr;
            a.RefNr = d.RefNr;
            a.AuftragsId = d.AuftragsId;
            a.AusfDatum = d.AusfDatum != "" ? d.AusfDatum : d.ErstmalsAusf;
            a.AusfTag = d.AusfTag;
            a.ErstmalsAusf = d.ErstmalsAusf;
            a.LetztmalsAusf = d.LetztmalsAusf;
            a.ZeitEinheit = d.ZeitEinheit;
            a.Turnus = d.Turnus;
            a.GläubigerID = d.GläubigerID;
            a.Mandatsref = d.MandatsRef;
            a.DtOfSgntr = d.DtOfSgntr;
            a.SequenceTyp = d.SequenceTyp;
            return a;
        }

        /// <summary>Das neueste pain-Format der Bank für den Geschäftsvorfall (HISPAS).</summary>
        private static string PainFormat(MibelixBPD bpd, string kennung)
        {
            MibelixSegment spa = bpd.Segmente.Where(s => s.Kennung == "HISPAS").OrderByDescending(s => s.Version).FirstOrDefault();
            string art = MibelixHbci.IstLastschrift(kennung) ? "pain.008" : "pain.001";
            return spa == null || spa.Elemente.Count < 5 ? "" : spa.Elemente[4].SubElemente.Where(f => f.Contains(art)).OrderBy(f => f).LastOrDefault() ?? "";
        }

        /// <summary>Das camt-Format der Bank (HICAZS), sonst camt.052.001.02.</summary>
        private static string CamtFormat(MibelixBPD bpd)
        {
            MibelixSegment caz = bpd.Segmente.Where(s => s.Kennung == "HICAZS").OrderByDescending(s => s.Version).FirstOrDefault();
            string f = caz == null || caz.Elemente.Count < 5 ? null : caz.Elemente[4].SubElemente.FirstOrDefault(t => t.Contains("camt.052"));
            return f ?? NS + "camt.052.001.02";
        }

        private static string Namensraum(string xml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                return doc.DocumentElement.NamespaceURI;
            }
            catch (XmlException)
            {
                return "";
            }
        }

        private static double Betrag(string wert)
        {
            return System.Math.Abs(Mibelix.Syleno.Procs.MibelixProcs.BetragWert(wert ?? ""));
        }

        private static string Kti(clsKonto k)
        {
            if (string.IsNullOrEmpty(k.IBAN)) return Ktv(k);
            return Deg(k.IBAN, k.BIC, k.Nummer, k.UnterKonto, "280", k.BLZ);
        }

        private static string Ktv(clsKonto k)
        {
            return Deg(k.Nummer, k.UnterKonto, "280", k.BLZ);
        }

        private static string Esc(string s)
        {
            return Globals.EntwerteString(s ?? "");
        }

        private static string Deg(params string[] teile)
        {
            return string.Join(":", teile.Select(Esc));
        }

        /// <summary>Binärdaten: die UTF-8-Bytes des Textes, ein Zeichen je Byte, mit "@Länge@".</summary>
        private static string Bin(string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            return "@" + b.Length + "@" + Encoding.Latin1.GetString(b);
        }
    }
}

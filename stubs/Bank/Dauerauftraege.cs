// Plain stand-in bank for tests and runs, not a real bank: SEPA standing orders. HKCDE sets one up
// (account, SEPA descriptor, pain.001 message, details: first execution, time unit M/W, interval,
// execution day, last execution), HKCDN changes and HKCDL deletes one by its order ID, HKCDB lists
// the account's standing orders as HICDB (account, descriptor, pain message, order ID, details).
// The bank keeps them in its data file; it does not book them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Bank
{
    public partial class Konto
    {
        public List<Dauerauftrag> Dauerauftraege { get; set; } = new List<Dauerauftrag>();
    }

    public class Dauerauftrag
    {
        public string AuftragsId { get; set; }
        public string Format { get; set; }
        /// <summary>The pain.001 message as sent (UTF-8 bytes as a Latin-1 string).</summary>
        public string Pain { get; set; }
        public string Erstmals { get; set; }
        public string Zeiteinheit { get; set; }
        public string Turnus { get; set; }
        public string Tag { get; set; }
        public string Letztmals { get; set; }
    }

    internal partial class Bankrechner
    {
        /// <summary>HKCDE, HKCDN, HKCDL, HKCDB on the account k; the answer refers to segment 'bezug'.</summary>
        private void Dauerauftrag(Segment seg, int bezug, Konto k, Antwort a)
        {
            switch (seg.Kennung)
            {
                case "HKCDE":
                case "HKCDN":
                    string fehler = PruefePain(seg.Get(3), k);
                    if (fehler != null)
                    {
                        a.Meldung(bezug, "9010", fehler);
                        return;
                    }
                    int details = seg.Kennung == "HKCDE" ? 4 : 5;
                    Dauerauftrag d;
                    if (seg.Kennung == "HKCDE")
                    {
                        d = new Dauerauftrag { AuftragsId = NeueId() };
                        k.Dauerauftraege.Add(d);
                    }
                    else
                    {
                        d = k.Dauerauftraege.FirstOrDefault(x => x.AuftragsId == seg.Get(4));
                        if (d == null)
                        {
                            a.Meldung(bezug, "9010", "Dauerauftrag " + seg.Get(4) + " unbekannt.");
                            return;
                        }
                    }
                    d.Format = seg.Get(2);
                    d.Pain = seg.Get(3);
                    d.Erstmals = seg.Get(details, 0);
                    d.Zeiteinheit = seg.Get(details, 1);
                    d.Turnus = seg.Get(details, 2);
                    d.Tag = seg.Get(details, 3);
                    d.Letztmals = seg.Get(details, 4);
                    bank.Speichern(datei);
                    a.Seg(seg.Kennung == "HKCDE" ? "HICDE" : "HICDN", 1, bezug, FinTS.Esc(d.AuftragsId));
                    a.Meldung(bezug, "0020", seg.Kennung == "HKCDE" ? "Dauerauftrag eingerichtet." : "Dauerauftrag geändert.");
                    break;
                case "HKCDL":
                    if (k.Dauerauftraege.RemoveAll(x => x.AuftragsId == seg.Get(4)) == 0)
                    {
                        a.Meldung(bezug, "9010", "Dauerauftrag " + seg.Get(4) + " unbekannt.");
                        return;
                    }
                    bank.Speichern(datei);
                    a.Meldung(bezug, "0020", "Dauerauftrag gelöscht.");
                    break;
                case "HKCDB":
                    if (k.Dauerauftraege.Count == 0)
                    {
                        a.Meldung(bezug, "3010", "Keine Daueraufträge vorhanden.");
                        return;
                    }
                    foreach (Dauerauftrag d2 in k.Dauerauftraege)
                    {
                        a.Seg("HICDB", 1, bezug, Ktv(k, true), FinTS.Esc(d2.Format), FinTS.Bin(d2.Pain), FinTS.Esc(d2.AuftragsId),
                            FinTS.Deg(d2.Erstmals, d2.Zeiteinheit, d2.Turnus, d2.Tag, d2.Letztmals));
                    }
                    a.Meldung(bezug, "0020", "Auftrag ausgeführt.");
                    break;
            }
        }

        /// <summary>A pain.001 credit transfer from this account; the error text, or null.</summary>
        private static string PruefePain(string painLatin1, Konto k)
        {
            try
            {
                XDocument doc = XDocument.Load(new System.IO.MemoryStream(FinTS.Latin1.GetBytes(painLatin1)));
                string eigen = doc.Descendants().Where(x => x.Name.LocalName == "DbtrAcct").Descendants().FirstOrDefault(x => x.Name.LocalName == "IBAN")?.Value;
                if (!doc.Descendants().Any(x => x.Name.LocalName == "CdtTrfTxInf")) return "Keine Überweisung im Auftrag";
                return eigen == k.Iban ? null : "Auftraggeberkonto " + eigen + " passt nicht zum Konto " + k.Iban;
            }
            catch (Exception ex) when (ex is System.Xml.XmlException || ex is FormatException)
            {
                return "SEPA-Nachricht nicht lesbar: " + ex.Message;
            }
        }
    }
}

// Plain stand-in bank for tests and runs, not a real bank: turns its bookings into an MT940
// statement (HIKAZ) and a camt.052.001.02 report (HICAZ), and books SEPA pain.001 transfers and
// pain.008 direct debits (HKCCS, HKDSE, HKDME) on the accounts of its data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Bank
{
    internal static class Umsaetze
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>The bookings of the account from 'von' to 'bis', both days included.</summary>
        public static List<Buchung> ImZeitraum(Konto konto, DateOnly von, DateOnly bis)
        {
            return konto.Buchungen.Where(b => b.Datum >= von && b.Datum <= bis).OrderBy(b => b.Datum).ToList();
        }

        /// <summary>
        /// One MT940 statement over the range: :60F: is the balance before 'von', one :61:/:86: pair per
        /// booking, :62F: the balance at 'bis'. Lines end with CR LF.
        /// </summary>
        public static string Mt940(BankDaten bank, Konto konto, DateOnly von, DateOnly bis)
        {
            StringBuilder sb = new StringBuilder();
            void Zeile(string s) => sb.Append(s).Append("\r\n");
            string Saldo(DateOnly tag, decimal s) => (s < 0 ? "D" : "C") + tag.ToString("yyMMdd", Inv) + konto.Waehrung + FinTS.Wrt(s);

            Zeile(":20:STARTUMS");
            Zeile(":25:" + bank.Blz + "/" + konto.Kontonummer);
            Zeile(":28C:0");
            Zeile(":60F:" + Saldo(von, konto.Saldo(von.AddDays(-1))));
            foreach (Buchung b in ImZeitraum(konto, von, bis))
            {
                Zeile(":61:" + b.Valuta.ToString("yyMMdd", Inv) + b.Datum.ToString("MMdd", Inv) + (b.Betrag < 0 ? "D" : "C")
                    + FinTS.Wrt(b.Betrag) + "NMSC" + (string.IsNullOrEmpty(b.EndToEndId) ? "NONREF" : b.EndToEndId));
                // :86: structured: ?00 booking text, ?20.. purpose in 27-character parts, ?30 BIC,
                // ?31 IBAN, ?32 name; the field is wrapped at 65 characters.
                StringBuilder f = new StringBuilder((b.Gvc ?? "999") + "?00" + b.Text);
                int nr = 20;
                for (int i = 0; i < (b.Vwz ?? "").Length && nr < 30; i += 27)
                {
                    f.Append("?" + nr++ + b.Vwz.Substring(i, Math.Min(27, b.Vwz.Length - i)));
                }
                if (!string.IsNullOrEmpty(b.Bic)) f.Append("?30" + b.Bic);
                if (!string.IsNullOrEmpty(b.Iban)) f.Append("?31" + b.Iban);
                if (!string.IsNullOrEmpty(b.Name)) f.Append("?32" + b.Name);
                string s86 = ":86:" + f;
                for (int i = 0; i < s86.Length; i += 65) Zeile(s86.Substring(i, Math.Min(65, s86.Length - i)));
            }
            Zeile(":62F:" + Saldo(bis, konto.Saldo(bis)));
            Zeile("-");
            return sb.ToString();
        }

        /// <summary>camt.052.001.02 account report over the range, UTF-8 bytes as a Latin-1 string.</summary>
        public static string Camt052(BankDaten bank, Konto konto, DateOnly von, DateOnly bis)
        {
            XNamespace ns = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.02";
            XElement Betrag(decimal b) => new XElement(ns + "Amt", new XAttribute("Ccy", konto.Waehrung), Math.Abs(b).ToString("0.00", Inv));
            XElement Datum(string name, DateOnly d) => new XElement(ns + name, new XElement(ns + "Dt", d.ToString("yyyy-MM-dd", Inv)));
            XElement Saldo(string typ, DateOnly d, decimal s) => new XElement(ns + "Bal",
                new XElement(ns + "Tp", new XElement(ns + "CdOrPrtry", new XElement(ns + "Cd", typ))),
                Betrag(s), new XElement(ns + "CdtDbtInd", s < 0 ? "DBIT" : "CRDT"), Datum("Dt", d));

            string jetzt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", Inv);
            XElement rpt = new XElement(ns + "Rpt",
                new XElement(ns + "Id", "RPT" + DateTime.Now.ToString("yyyyMMddHHmmss", Inv)),
                new XElement(ns + "CreDtTm", jetzt),
                new XElement(ns + "FrToDt",
                    new XElement(ns + "FrDtTm", von.ToString("yyyy-MM-dd", Inv) + "T00:00:00"),
                    new XElement(ns + "ToDtTm", bis.ToString("yyyy-MM-dd", Inv) + "T23:59:59")),
                new XElement(ns + "Acct",
                    new XElement(ns + "Id", new XElement(ns + "IBAN", konto.Iban)),
                    new XElement(ns + "Ccy", konto.Waehrung),
                    new XElement(ns + "Svcr", new XElement(ns + "FinInstnId", new XElement(ns + "BIC", bank.Bic)))),
                Saldo("PRCD", von.AddDays(-1), konto.Saldo(von.AddDays(-1))),
                Saldo("CLBD", bis, konto.Saldo(bis)));
            foreach (Buchung b in ImZeitraum(konto, von, bis))
            {
                // The counterparty is the debtor of a credit and the creditor of a debit.
                string partei = b.Betrag < 0 ? "Cdtr" : "Dbtr";
                rpt.Add(new XElement(ns + "Ntry",
                    Betrag(b.Betrag),
                    new XElement(ns + "CdtDbtInd", b.Betrag < 0 ? "DBIT" : "CRDT"),
                    new XElement(ns + "Sts", "BOOK"),
                    Datum("BookgDt", b.Datum),
                    Datum("ValDt", b.Valuta),
                    new XElement(ns + "BkTxCd", new XElement(ns + "Prtry",
                        new XElement(ns + "Cd", "NMSC+" + (b.Gvc ?? "999")), new XElement(ns + "Issr", "DK"))),
                    new XElement(ns + "NtryDtls", new XElement(ns + "TxDtls",
                        new XElement(ns + "Refs", new XElement(ns + "EndToEndId", string.IsNullOrEmpty(b.EndToEndId) ? "NOTPROVIDED" : b.EndToEndId)),
                        new XElement(ns + "RltdPties",
                            new XElement(ns + partei, new XElement(ns + "Nm", b.Name ?? "")),
                            new XElement(ns + partei + "Acct", new XElement(ns + "Id", new XElement(ns + "IBAN", b.Iban ?? "")))),
                        new XElement(ns + "RmtInf", new XElement(ns + "Ustrd", b.Vwz ?? "")))),
                    new XElement(ns + "AddtlNtryInf", b.Text ?? "")));
            }
            XDocument doc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                new XElement(ns + "Document", new XElement(ns + "BkToCstmrAcctRpt",
                    new XElement(ns + "GrpHdr", new XElement(ns + "MsgId", "MSG" + DateTime.Now.Ticks), new XElement(ns + "CreDtTm", jetzt)),
                    rpt)));
            using MemoryStream ms = new MemoryStream();
            using (System.Xml.XmlWriter w = System.Xml.XmlWriter.Create(ms, new System.Xml.XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                doc.Save(w);
            }
            return FinTS.Latin1.GetString(ms.ToArray());
        }

        /// <summary>
        /// Books a pain.001 credit transfer or pain.008 direct debit on the ordering account and,
        /// where the counterparty's IBAN is an account of this bank, the mirror booking there.
        /// For a batch debit with 'sammelbuchung' the creditor gets one booking of the sum;
        /// 'kontrollsumme' (HKDME's sum field), when given, must match the amounts. Returns an
        /// error text, or null when booked.
        /// </summary>
        public static string Buchen(BankDaten bank, Konto konto, string painLatin1, bool sammelbuchung, decimal? kontrollsumme = null)
        {
            XDocument doc = XDocument.Load(new MemoryStream(FinTS.Latin1.GetBytes(painLatin1)));
            bool lastschrift = Alle(doc.Root, "DrctDbtTxInf").Any();
            DateOnly heute = DateOnly.FromDateTime(DateTime.Today);
            List<(Konto, Buchung)> neu = new List<(Konto, Buchung)>();
            foreach (XElement pmt in Alle(doc.Root, "PmtInf"))
            {
                string eigen = Wert(pmt, lastschrift ? "CdtrAcct" : "DbtrAcct", "IBAN");
                if (eigen != konto.Iban) return "Auftraggeberkonto " + eigen + " passt nicht zum Konto " + konto.Iban;
                DateOnly tag = Datum(pmt, lastschrift ? "ReqdColltnDt" : "ReqdExctnDt");
                if (tag < heute) tag = heute;
                decimal summe = 0;
                foreach (XElement tx in Alle(pmt, lastschrift ? "DrctDbtTxInf" : "CdtTrfTxInf"))
                {
                    decimal betrag = decimal.Parse(Wert(tx, "InstdAmt"), Inv);
                    if (betrag <= 0) return "Betrag ungültig";
                    string partei = lastschrift ? "Dbtr" : "Cdtr";
                    Buchung b = new Buchung
                    {
                        Datum = tag,
                        Valuta = tag,
                        Betrag = lastschrift ? betrag : -betrag,
                        Name = Wert(tx, partei, "Nm"),
                        Iban = Wert(tx, partei + "Acct", "IBAN"),
                        Bic = Wert(tx, partei + "Agt", "BIC") ?? Wert(tx, partei + "Agt", "BICFI"),
                        Vwz = Wert(tx, "Ustrd") ?? "",
                        Text = lastschrift ? "Lastschrifteinzug" : "Überweisung",
                        Gvc = lastschrift ? "192" : "116",
                        EndToEndId = Wert(tx, "EndToEndId"),
                        MandatsRef = Wert(tx, "MndtId"),
                        GlaeubigerId = Wert(pmt, "CdtrSchmeId", "Id"),
                    };
                    summe += betrag;
                    if (!lastschrift || !sammelbuchung) neu.Add((konto, b));

                    // The other side, when it banks here too: a credit for the payee of a transfer,
                    // a debit for the payer of a direct debit.
                    Konto gegen = bank.KontoMitIban(b.Iban);
                    if (gegen != null)
                    {
                        neu.Add((gegen, new Buchung
                        {
                            Datum = tag, Valuta = tag, Betrag = -b.Betrag,
                            Name = Wert(pmt, lastschrift ? "Cdtr" : "Dbtr", "Nm"), Iban = konto.Iban, Bic = bank.Bic,
                            Vwz = b.Vwz, Text = lastschrift ? "Lastschrift" : "Gutschrift", Gvc = lastschrift ? "105" : "166",
                            EndToEndId = b.EndToEndId, MandatsRef = b.MandatsRef, GlaeubigerId = b.GlaeubigerId,
                        }));
                    }
                }
                if (lastschrift && sammelbuchung)
                {
                    neu.Add((konto, new Buchung { Datum = tag, Valuta = tag, Betrag = summe, Name = konto.Inhaber, Vwz = "Sammellastschrift", Text = "Lastschrifteinzug", Gvc = "192" }));
                }
            }
            if (neu.Count == 0) return "Keine Transaktion im Auftrag";
            decimal gesamt = neu.Where(n => n.Item1 == konto).Sum(n => Math.Abs(n.Item2.Betrag));
            if (kontrollsumme != null && kontrollsumme != gesamt) return "Summenfeld " + kontrollsumme + " passt nicht zur Summe " + gesamt;
            foreach ((Konto k, Buchung b) in neu) k.Buchungen.Add(b);
            return null;
        }

        private static IEnumerable<XElement> Alle(XElement e, string name)
        {
            return e.Descendants().Where(x => x.Name.LocalName == name);
        }

        /// <summary>The value at the end of a path of element names, each searched below the last; null if absent.</summary>
        private static string Wert(XElement e, params string[] pfad)
        {
            foreach (string name in pfad)
            {
                e = e == null ? null : Alle(e, name).FirstOrDefault();
            }
            return e?.Value;
        }

        /// <summary>The date of an element that holds it directly (pain.001.001.03) or in Dt (.09).</summary>
        private static DateOnly Datum(XElement pmt, string name)
        {
            XElement e = Alle(pmt, name).FirstOrDefault();
            string s = e == null ? null : (Alle(e, "Dt").FirstOrDefault()?.Value ?? e.Value);
            return s == null ? DateOnly.MinValue : DateOnly.ParseExact(s, "yyyy-MM-dd", Inv);
        }
    }
}

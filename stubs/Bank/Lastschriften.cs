// Plain stand-in bank for tests and runs, not a real bank: the objection to a SEPA direct debit.
// HKDSB lists the direct debits booked on the account (its bookings with GVC 105) as HIDSB, one
// segment each: account, booking date, creditor's name and account, purpose, amount, booking text,
// mandate reference, creditor ID, end-to-end ID, the debit's ID and whether it was objected to
// (J/N). HKDSW (account, creditor's account, name, amount, purpose, the debit's ID as binary data)
// objects to one: the amount is booked back on the account and the debit is marked, both in the
// data file.
using System;
using System.Linq;

namespace Bank
{
    public partial class Buchung
    {
        /// <summary>The day the account holder objected to this direct debit; null if not.</summary>
        public DateOnly? Widerspruch { get; set; }
    }

    internal partial class Bankrechner
    {
        /// <summary>The business transaction code of a direct debit on the payer's account.</summary>
        private const string GvcLastschrift = "105";

        /// <summary>HKDSB and HKDSW on the account k; the answer refers to segment 'bezug'.</summary>
        private void Lastschrift(Segment seg, int bezug, Konto k, Antwort a)
        {
            if (seg.Kennung == "HKDSB")
            {
                int n = 0;
                for (int i = 0; i < k.Buchungen.Count; i++)
                {
                    Buchung b = k.Buchungen[i];
                    if (b.Gvc != GvcLastschrift || b.Betrag >= 0) continue;
                    n++;
                    a.Seg("HIDSB", 1, bezug, Ktv(k, true), FinTS.Deg(b.Datum.ToString("yyyyMMdd")), FinTS.Esc(b.Name),
                        FinTS.Deg(FinTS.Esc(b.Iban), FinTS.Esc(b.Bic)), FinTS.Esc(b.Vwz), FinTS.Deg(FinTS.Wrt(b.Betrag), k.Waehrung),
                        FinTS.Esc(b.Text), FinTS.Esc(b.MandatsRef), FinTS.Esc(b.GlaeubigerId), FinTS.Esc(b.EndToEndId),
                        LastschriftId(i), b.Widerspruch == null ? "N" : "J");
                }
                if (n == 0) a.Meldung(bezug, "3010", "Keine Lastschriften vorhanden.");
                else a.Meldung(bezug, "0020", "Auftrag ausgeführt.");
                return;
            }
            int nr = Enumerable.Range(0, k.Buchungen.Count).FirstOrDefault(i => LastschriftId(i) == seg.Get(6), -1);
            Buchung l = nr < 0 ? null : k.Buchungen[nr];
            if (l == null || l.Gvc != GvcLastschrift || l.Betrag >= 0)
            {
                a.Meldung(bezug, "9010", "Lastschrift " + seg.Get(6) + " unbekannt.");
                return;
            }
            if (l.Widerspruch != null)
            {
                a.Meldung(bezug, "9010", "Der Lastschrift wurde bereits widersprochen.");
                return;
            }
            l.Widerspruch = Heute;
            k.Buchungen.Add(new Buchung
            {
                Datum = Heute, Valuta = Heute, Betrag = -l.Betrag, Name = l.Name, Iban = l.Iban, Bic = l.Bic, Vwz = l.Vwz,
                Text = "Widerspruch Lastschrift", Gvc = "108", EndToEndId = l.EndToEndId, MandatsRef = l.MandatsRef, GlaeubigerId = l.GlaeubigerId,
            });
            bank.Speichern(datei);
            a.Meldung(bezug, "0020", "Lastschrift zurückgebucht.");
        }

        /// <summary>The ID of the debit that is booking i of its account.</summary>
        private static string LastschriftId(int i)
        {
            return "LS" + (i + 1).ToString("D6");
        }
    }
}

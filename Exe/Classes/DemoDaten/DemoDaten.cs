/*
 * ErzeugeDemoDaten does all of its work inside one transaction. It inserts the bank row and
 * reserves two consecutive account IDs. It then collects each month's bookings in memory through
 * Neu, which drops dates after today and resolves category names to IDs. The list is sorted by
 * date, given database IDs that follow the highest existing Umsätze ID, and transfer pairs are
 * linked through UmbID. SchreibeUmsaetze writes each account's bookings in that order while
 * carrying the running balance, and SchreibeKonto stores the final balance on the account row. Any
 * exception rolls everything back and is rethrown.
 */
using System;
using System.Collections.Generic;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Exe.Classes;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.DemoDaten
{
    /// <summary>
    /// Füllt die Demo-Datenbank (eine Kopie von HbLeer9.new, die bei jedem Start neu angelegt
    /// wird) mit einer Demo-Bank, einem Girokonto und einem Tagesgeldkonto und den Umsätzen der
    /// letzten sechs Monate bis heute, mit Kategorien; jeder Umsatz führt den Saldo fort, der
    /// letzte ist der Saldo des Kontos. Die Daten hängen nur vom heutigen Tag ab.
    /// </summary>
    public static partial class DemoDaten
    {
        private const string BLZ = "12345678";
        private const string BIC = "DEMODEM1XXX";
        private const string INHABER = "Max Mustermann";
        /// <summary>
        /// The loop covers the current month and the five months before it.
        /// </summary>
        private const int MONATE = 6;

        /// <summary>
        /// In-memory booking. ID first holds the list position as a sort tie-break and is later
        /// replaced by the database ID. Kategorie -2 marks a transfer half and is written as is.
        /// </summary>
        private class Umsatz
        {
            public int ID;
            public int KontoID;
            public DateTime Datum;
            public double Betrag;
            public string Name;
            public string Vwz;
            public string Buchungstext;
            public int Kategorie;
            /// <summary>
            /// ID of the matching booking on the other account; 0 for ordinary bookings.
            /// </summary>
            public int UmbID;
        }

        /// <summary>
        /// Legt Bank, Konten und Umsätze in db an. Fehlende Kategorien werden angelegt.
        /// </summary>
        public static void ErzeugeDemoDaten(Connection db)
        {
            db.BeginTrans();
            try
            {
                int iBank = db.GetMax("ID", "BankDaten") + 1;
                db.Execute("INSERT INTO BankDaten (ID, Bankleitzahl, BankName, Benutzerkennung) VALUES (@p0, @p1, @p2, @p3)",
                    iBank, BLZ, "Demo-Bank", "DEMO");
                // Both account IDs are reserved here because the bookings need KontoID, but the
                // Konten rows are only written at the end, once the final balances are known.
                int iGiro = db.GetMax("ID", "Konten") + 1;
                int iTagesgeld = iGiro + 1;

                List<Umsatz> lUms = new List<Umsatz>();
                int iNextID = db.GetMax("ID", "Umsätze") + 1;
                DateTime dHeute = DateTime.Today;
                // m counts months back. m = 5 is the oldest month and m = 0 is the current one.
                // The month is derived from the first of the current month, so AddMonths never has
                // to clamp a day.
                for (int m = MONATE - 1; m >= 0; m--)
                {
                    DateTime dMonat = new DateTime(dHeute.Year, dHeute.Month, 1).AddMonths(-m);
                    string sMonat = dMonat.ToString("MM/yyyy");
                    Neu(lUms, db, iGiro, dMonat, 1, 2850.00, "ACME GmbH", "Gehalt " + sMonat, "Gutschrift", "Gehalt/Lohn");
                    Neu(lUms, db, iGiro, dMonat, 1, -950.00, "Hausverwaltung Beispiel", "Miete " + sMonat, "Dauerauftrag", "Wohnen:Miete");
                    Neu(lUms, db, iGiro, dMonat, 3, -85.00, "Stadtwerke Musterstadt", "Abschlag Strom/Gas " + sMonat, "Lastschrift", "Wohnen:Energie");
                    Neu(lUms, db, iGiro, dMonat, 5, -39.99, "Telefon AG", "Rechnung " + sMonat, "Lastschrift", "Telefon/Internet");
                    Neu(lUms, db, iGiro, dMonat, 12, -200.00, "Geldautomat Hauptstraße", "Bargeld", "Bargeldauszahlung", "Bargeld");
                    Neu(lUms, db, iGiro, dMonat, 15, 250.00, "Familienkasse", "Kindergeld " + sMonat, "Gutschrift", "Kindergeld");
                    for (int w = 0; w < 4; w++)
                    {
                        // Groceries fall on days 6, 13, 20 and 27, and the amount grows with both
                        // w and m. For example, w = 1 and m = 2 give -(48.30 + 7.15 + 6.10) =
                        // -61.55.
                        Neu(lUms, db, iGiro, dMonat, 6 + 7 * w, -(48.30 + 7.15 * w + 3.05 * m), "Supermarkt Frisch", "Kartenzahlung", "Kartenzahlung", "Lebensmittel");
                    }
                    Neu(lUms, db, iGiro, dMonat, 10, -(55.00 + 2.40 * m), "Tankstelle Nord", "Kartenzahlung", "Kartenzahlung", "Auto:Kraftstoff");
                    // The second fuel amount shrinks as m grows. For example, m = 5 gives -(61.20
                    // - 5.50) = -55.70.
                    Neu(lUms, db, iGiro, dMonat, 24, -(61.20 - 1.10 * m), "Tankstelle Nord", "Kartenzahlung", "Kartenzahlung", "Auto:Kraftstoff");
                    if (dMonat.Month % 2 == 0)
                    {
                        Neu(lUms, db, iGiro, dMonat, 20, -98.40, "Versicherung Sicher AG", "Beitrag Hausrat/Haftpflicht", "Lastschrift", "Versicherungen");
                    }
                    // Fees and interest are booked only in March, June, September and December,
                    // each on the 30th.
                    if (dMonat.Month % 3 == 0)
                    {
                        Neu(lUms, db, iGiro, dMonat, 30, -12.00, "Demo-Bank", "Entgelt Kontoführung", "Entgelt", "Bankgebühren");
                        Neu(lUms, db, iTagesgeld, dMonat, 30, 21.35 + m, "Demo-Bank", "Zinsen", "Zinsen", "Zinsen");
                    }
                    // Umbuchung vom Girokonto auf das Tagesgeld: zwei Umsätze, die aufeinander zeigen
                    Umsatz ab = Neu(lUms, db, iGiro, dMonat, 28, -300.00, INHABER, "Sparen " + sMonat, "Umbuchung", null);
                    // Both halves share the same date, so Neu returns null for both or for
                    // neither. A transfer dated after today in the current month therefore
                    // disappears completely.
                    Umsatz an = Neu(lUms, db, iTagesgeld, dMonat, 28, 300.00, INHABER, "Sparen " + sMonat, "Umbuchung", null);
                    if (ab != null && an != null)
                    {
                        ab.Kategorie = -2;
                        an.Kategorie = -2;
                    }
                }
                // Same-day bookings keep their creation order, for example salary before rent on
                // day 1. This order fixes both the running balance and the final IDs.
                lUms.Sort((a, b) => a.Datum != b.Datum ? a.Datum.CompareTo(b.Datum) : a.ID.CompareTo(b.ID));
                foreach (Umsatz u in lUms) u.ID = iNextID++;
                // Die Umbuchungen stehen am selben Tag mit demselben Text auf beiden Konten.
                foreach (Umsatz u in lUms)
                {
                    if (u.Kategorie != -2) continue;
                    // The partner is matched by date and by Vwz "Sparen MM/yyyy", which is unique
                    // per month.
                    Umsatz g = lUms.Find(x => x.Kategorie == -2 && x.KontoID != u.KontoID && x.Datum == u.Datum && x.Vwz == u.Vwz);
                    if (g != null) u.UmbID = g.ID;
                }

                // Start balances: after six months of bookings, the last running value becomes the
                // account balance.
                double dGiro = SchreibeUmsaetze(db, lUms, iGiro, 1245.67);
                double dTagesgeld = SchreibeUmsaetze(db, lUms, iTagesgeld, 5000.00);
                SchreibeKonto(db, iGiro, 1, iBank, "Girokonto", "1234567890", "DE87123456781234567890", dGiro);
                SchreibeKonto(db, iTagesgeld, 2, iBank, "Tagesgeld", "9876543210", "DE92123456789876543210", dTagesgeld);
                // The commit happens only after all bank, booking and account rows are inserted.
                db.CommitTrans();
                Log.Add("DemoDaten: " + lUms.Count.ToString() + " Umsätze erzeugt");
            }
            catch (Exception)
            {
                db.RollbackTrans();
                throw;
            }
        }

        /// <summary>
        /// Ein Umsatz am Tag iTag des Monats (am Monatsende der letzte Tag), wenn der Tag nicht
        /// nach heute liegt; sonst null.
        /// </summary>
        private static Umsatz Neu(List<Umsatz> lUms, Connection db, int iKonto, DateTime dMonat, int iTag, double dBetrag,
            string sName, string sVwz, string sText, string sKategorie)
        {
            // Days beyond the month's end are clamped. For example, day 30 in a 29-day February
            // becomes the 29th.
            DateTime d = new DateTime(dMonat.Year, dMonat.Month, Math.Min(iTag, DateTime.DaysInMonth(dMonat.Year, dMonat.Month)));
            if (d > DateTime.Today) return null;
            // The amount is rounded to cents. The category lookup uses the sign of the unrounded
            // amount to choose between income and expense.
            Umsatz u = new Umsatz
            {
                ID = lUms.Count,
                KontoID = iKonto,
                Datum = d,
                Betrag = Math.Round(dBetrag, 2),
                Name = sName,
                Vwz = sVwz,
                Buchungstext = sText,
                Kategorie = sKategorie == null ? 0 : clsRegeln.KategorieID(db, sKategorie, dBetrag > 0, true)
            };
            lUms.Add(u);
            return u;
        }

        /// <summary>
        /// Schreibt die Umsätze des Kontos ab dem Anfangssaldo; gibt den Saldo danach zurück.
        /// Die Umsätze der letzten sieben Tage sind ungelesen.
        /// </summary>
        private static double SchreibeUmsaetze(Connection db, List<Umsatz> lUms, int iKonto, double dSaldo)
        {
            // Walks the whole sorted list and skips other accounts, so each account's bookings are
            // written in date order.
            foreach (Umsatz u in lUms)
            {
                if (u.KontoID != iKonto) continue;
                double dVor = dSaldo;
                // Rounding at every step keeps the running balance on whole cents despite double
                // arithmetic.
                dSaldo = Math.Round(dSaldo + u.Betrag, 2);
                string sDatum = MibelixProcs.ConvDate2Hbci(u.Datum);
                // Bookings dated later than today minus 7 days are written with LeseStatus 1
                // (unread). The booking date is reused for Wertstellungsdatum and AuswDatum.
                db.Execute("INSERT INTO Umsätze (ID, KontoID, BuchungsID, UmbID, Kategorie, LeseStatus, Einnahme, Name, Währung, KontoWährung, "
                    + "Betrag, SaldoVor, SaldoNach, Vwz, Buchungsdatum, Wertstellungsdatum, AuswDatum, Buchungstext) "
                    + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, 'EUR', 'EUR', @p8, @p9, @p10, @p11, @p12, @p12, @p12, @p13)",
                    u.ID, u.KontoID, "DEMO" + u.ID.ToString(), u.UmbID, u.Kategorie,
                    u.Datum > DateTime.Today.AddDays(-7) ? 1 : 0, u.Betrag > 0 ? 1 : 0, u.Name,
                    MibelixProcs.Betrag2String(u.Betrag), MibelixProcs.Betrag2String(dVor), MibelixProcs.Betrag2String(dSaldo),
                    u.Vwz, sDatum, u.Buchungstext);
            }
            // This is the balance after the account's last booking, or the start balance if the
            // account has no bookings.
            return dSaldo;
        }

        /// <summary>
        /// Writes the account row with the final balance. Today's date fills SaldoStand,
        /// SaldoDatum, SaldoAbruf and UmsStand alike.
        /// </summary>
        private static void SchreibeKonto(Connection db, int iID, int iNr, int iBank, string sName, string sKontoNr, string sIBAN, double dSaldo)
        {
            string sHeute = MibelixProcs.TodayHbci();
            db.Execute("INSERT INTO Konten (ID, Nr, BankID, KontoTyp, KontoNummer, BLZ_Konto, KontoName, Name, IBAN, BIC, KontoWährung, "
                + "Saldo, SaldoStand, SaldoDatum, SaldoAbruf, UmsStand) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, 'EUR', @p10, @p11, @p11, @p11, @p11)",
                iID, iNr, iBank, (int)mibelixKontoTyp.ktBankkonto, sKontoNr, BLZ, sName, INHABER, sIBAN, BIC,
                MibelixProcs.Betrag2String(dSaldo), sHeute);
        }
    }
}

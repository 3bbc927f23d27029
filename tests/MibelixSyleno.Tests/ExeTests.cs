/*
 * Tests the main program's logic on the shared test database from TestDatenbank: the four-eyes
 * rule for editing and sending orders, which EBICS orders an account allows, and saving payments
 * and offline transfers. It also covers linked counter-bookings with their running balance and the
 * equality rule for batch bookings. Each check feeds fixed rows or values into one static helper
 * and reads the result back from the database or from the return value. Tests in the same named
 * xUnit collection as the FinTS tests run one after another, not in parallel.
 */
using System;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Exe;
using Mibelix.Syleno.Procs;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Logik des Hauptprogramms (004): Vier-Augen-Prinzip, erlaubte EBICS-Aufträge eines Kontos,
    /// Zahlungen und Buchungen, doppelte Sammelbuchungen.
    /// </summary>
    [Collection("FinTS-Bank")]
    public class ExeTests : TestDatenbank
    {
        /// <summary>
        /// Switches the four-eyes flag off again, because a test turns it on, and then lets the
        /// base class clean up the database.
        /// </summary>
        public override void Dispose()
        {
            User.Is4AugenPrinzip = false;
            base.Dispose();
        }

        /// <summary>
        /// The saved-user markers record who created an order. With the four-eyes rule on, only the
        /// creator may edit an order and only a different user may send it. An order with an empty
        /// marker can be sent by anyone.
        /// </summary>
        [Fact]
        public void Vier_Augen_Ersteller_bearbeitet_ein_anderer_sendet()
        {
            User.UserName = "Anna";
            string vonBernd = clsUserSave.AuftrSetSavedUser("Bernd", "", true, false);
            string vonAnna = clsUserSave.AuftrSetSavedUser("Anna", "", true, false);

            User.Is4AugenPrinzip = true;
            Assert.False(User.UserCanEdit(vonBernd));
            Assert.True(User.UserCanSend(vonBernd));
            Assert.True(User.UserCanEdit(vonAnna));
            Assert.False(User.UserCanSend(vonAnna));
            Assert.True(User.UserCanSend(""));

            // With the rule off, both editing and sending are allowed regardless of who created
            // the order.
            User.Is4AugenPrinzip = false;
            Assert.True(User.UserCanEdit(vonBernd));
            Assert.True(User.UserCanSend(vonAnna));
        }

        [Fact]
        public void Ebics_Auftrag_nur_wenn_das_Konto_ihn_erlaubt()
        {
            // Account 1 lists allowed EBICS orders, while account 2 has an empty list. The checks
            // below show that the empty list allows HKDSE and the list on account 1 does not.
            mDB.Execute("INSERT INTO Konten (ID, Nr, KontoName, EbicsOrders) VALUES (1, 1, 'EBICS', 'STA CCT')");
            mDB.Execute("INSERT INTO Konten (ID, Nr, KontoName, EbicsOrders) VALUES (2, 2, 'Alles', '')");
            User.Konten = new MibelixKonten();
            User.Konten.Fill(mDB);

            Assert.True(clsEbics.EbicsGVErlaubt("HKCCS", false, 1));
            Assert.True(clsEbics.EbicsGVErlaubt("HKKAZ", false, 1));
            Assert.False(clsEbics.EbicsGVErlaubt("HKDSE", false, 1));
            Assert.True(clsEbics.EbicsGVErlaubt("HKDSE", false, 2));
        }

        [Fact]
        public void Zahlung_als_offener_Auftrag_gespeichert_und_gelesen()
        {
            mDB.Execute("INSERT INTO Konten (ID, Nr, KontoName, IBAN) VALUES (1, 1, 'Giro', 'DE66990123451234567890')");
            MibelixKonten konten = new MibelixKonten(mDB);
            KontoDaten giro = konten.ItemByID(1);

            // Speichere returns an empty string on success and a message otherwise. The first two
            // calls lack details the third supplies, so only the third writes a row.
            Assert.NotEqual("", clsZahlung.Speichere(mDB, "Ueb", giro, "Vermieter", "", "", "650", "Miete", null, 0, "", "", konten.Items));
            Assert.NotEqual("", clsZahlung.Speichere(mDB, "TU", giro, "Vermieter", "DE02120300000000202051", "", "650", "Miete", null, 0, "", "", konten.Items));
            // The third call supplies the IBAN in lowercase with spaces, the BIC in lowercase, the
            // amount in German format and an execution date. All of them are normalized before
            // storing.
            Assert.Equal("", clsZahlung.Speichere(mDB, "TU", giro, "Vermieter", "de02 1203 0000 0000 2020 51", "byladem1001", "1.650,5", "Miete",
                new DateTime(2027, 1, 3), 0, "", "", konten.Items));

            using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge", mDB))
            {
                // One row proves the failed calls stored nothing. The dated order is kept as an
                // open order with Kennung HKCSE.
                Assert.Equal(1, rs.RecordCount);
                Assert.Equal("HKCSE", rs.GetValue("Kennung"));
                Assert.Equal((int)AuftragsTypEnum.atOpen, rs.GetLong("Typ"));
                Assert.Equal((int)AuftragsStatusEnum.tsTaken, rs.GetLong("Status"));
                Assert.Equal("DE02120300000000202051", rs.GetValue("EmpfKonto"));
                Assert.Equal("BYLADEM1001", rs.GetValue("EmpfBLZ"));
                Assert.Equal(1650.5, MibelixProcs.BetragWert(rs.GetValue("Betrag")));
                // The DateTime is stored as an eight-digit year, month and day string.
                Assert.Equal("20270103", rs.GetValue("AusfDatum"));
            }
        }

        [Fact]
        public void Umbuchung_offline_bucht_auf_beiden_Konten()
        {
            mDB.Execute("INSERT INTO Konten (ID, Nr, KontoName, IBAN) VALUES (1, 1, 'Kasse', 'DE11000000000000000001')");
            mDB.Execute("INSERT INTO Konten (ID, Nr, KontoName, IBAN) VALUES (2, 2, 'Sparbuch', 'DE22000000000000000002')");
            MibelixKonten konten = new MibelixKonten(mDB);

            // A truncated IBAN matches no account and is rejected. The second call uses account
            // 2's IBAN with spaces and succeeds.
            Assert.NotEqual("", clsZahlung.Speichere(mDB, "OffUmb", konten.ItemByID(1), "", "DE99", "", "100", "", null, 0, "", "", konten.Items));
            Assert.Equal("", clsZahlung.Speichere(mDB, "OffUmb", konten.ItemByID(1), "", "DE22 0000 0000 0000 0000 02", "", "100", "Sparen", null, 0, "", "", konten.Items));

            // Sorting by KontoID puts the debit on account 1 first and the credit on account 2
            // second.
            using (RecordSet rs = new RecordSet("SELECT KontoID, Betrag FROM Umsätze ORDER BY KontoID", mDB))
            {
                Assert.Equal(2, rs.RecordCount);
                Assert.Equal(-100, MibelixProcs.BetragWert(rs.GetValue("Betrag")));
                rs.MoveNext();
                Assert.Equal(2, rs.GetLong("KontoID"));
                Assert.Equal(100, MibelixProcs.BetragWert(rs.GetValue("Betrag")));
            }
        }

        [Fact]
        public void Gegenbuchung_auf_Offline_Konto_verknuepft_beide_und_fuehrt_den_Saldo_fort()
        {
            // Account 2 starts at 50.00, and its only booking ends at SaldoNach 50.00. Row 7 is a
            // 200.00 debit on account 1 that has no counter-booking yet.
            mDB.Execute("INSERT INTO Konten (ID, Nr, KontoName, Saldo) VALUES (2, 2, 'Kasse', '50,00')");
            mDB.Execute("INSERT INTO Umsätze (ID, KontoID, BuchungsID, Name, Betrag, Buchungsdatum, SaldoVor, SaldoNach) "
                + "VALUES (1, 2, '2027010100000001', 'Einzahlung', '50,00', '20270101', '0,00', '50,00')");
            mDB.Execute("INSERT INTO Umsätze (ID, KontoID, Name, KontoNummer, BLZ_Konto, Betrag, Buchungsdatum) "
                + "VALUES (7, 1, 'Bargeld', 'DE66990123451234567890', 'STNDDE90XXX', '-200,00', '20270105')");

            // Creates the counter-booking for row 7 on account 2. The recipient is then taken from
            // row 7 twice to show that a duplicate is not added.
            clsZahlung.Gegenbuchung(mDB, 7, 2);
            clsZahlung.EmpfaengerAusUmsatz(mDB, 7);
            clsZahlung.EmpfaengerAusUmsatz(mDB, 7);

            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 2 ORDER BY BuchungsID", mDB))
            {
                Assert.Equal(2, rs.RecordCount);
                // Ordering by BuchungsID puts the existing booking first, so MoveNext lands on the
                // new one.
                rs.MoveNext();
                Assert.Equal(200, MibelixProcs.BetragWert(rs.GetValue("Betrag")));
                // Trace: the earlier SaldoNach of 50 plus the credit of 200 gives 250, and the
                // account's Saldo follows.
                Assert.Equal(250, MibelixProcs.BetragWert(rs.GetValue("SaldoNach")));
                Assert.Equal("20270105", rs.GetValue("AuswDatum"));
                Assert.Equal(7, rs.GetLong("UmbID"));
                // The new row points to row 7 through UmbID. The largest UmbID in the table equals
                // the new row's ID, which shows that row 7 now points back to it.
                Assert.Equal(rs.GetLong("ID"), mDB.GetMax("UmbID", "Umsätze"));
            }
            using (RecordSet rs = new RecordSet("SELECT Saldo FROM Konten WHERE ID = 2", mDB))
            {
                Assert.Equal(250, MibelixProcs.BetragWert(rs.GetValue("Saldo")));
            }
            using (RecordSet rs = new RecordSet("SELECT * FROM Empfänger", mDB))
            {
                Assert.Equal(1, rs.RecordCount);
                Assert.Equal("DE66990123451234567890", rs.GetValue("KontoNummer"));
            }
        }

        [Fact]
        public void Sammelbuchungen_gleich_nach_IBAN_BIC_Betrag_und_Zweck()
        {
            SammelVergleich a = new SammelVergleich(1, "DE66990123451234567890", "STNDDE90XXX", "1.234,50", "Miete", "A");
            // Amounts are compared by value, so "1.234,50" equals "1234.5". The differing last
            // argument does not affect equality.
            Assert.True(a.Compare(new SammelVergleich(2, "DE66990123451234567890", "STNDDE90XXX", "1234.5", "Miete", "B")));
            // A difference of one cent, or a different purpose, makes two batch bookings unequal.
            Assert.False(a.Compare(new SammelVergleich(3, "DE66990123451234567890", "STNDDE90XXX", "1234,51", "Miete", "A")));
            Assert.False(a.Compare(new SammelVergleich(4, "DE66990123451234567890", "STNDDE90XXX", "1.234,50", "Miete Mai", "A")));
        }
    }
}

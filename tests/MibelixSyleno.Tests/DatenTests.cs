/*
 * Fills tables of a fresh database copy (mDB from the base class TestDatenbank) with parameterized
 * inserts and reads them back through MibelixKonten, MibelixKategorien and MibelixUmsatz. The
 * helpers Konto and Konten set up one bank and three accounts that the account tests share.
 */
using System;
using System.IO;
using System.Linq;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Die Datenklassen auf einer Kopie von FixData/HbLeer9.new.
    /// </summary>
    public class DatenTests : TestDatenbank
    {

        private void Konto(int ID, int Nr, int BankID, int Typ, string Name, string Nummer, string Inhaber, string GVs)
        {
            mDB.Execute("INSERT INTO Konten (ID, Nr, BankID, KontoTyp, KontoName, KontoNummer, Name, GVs, IBAN) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                ID, Nr, BankID, Typ, Name, Nummer, Inhaber, GVs, "DE02" + Nummer);
        }

        private void Konten()
        {
            mDB.Execute("INSERT INTO BankDaten (ID, BankName, Bankleitzahl, HBCIVersion) VALUES (@p0, @p1, @p2, @p3)", 1, "Testbank", "99999999", 300);
            Konto(5, 2, 1, 1, "Giro", "1234", "Max Muster", "HKKAZ;HKSAL;HKCCS");
            Konto(7, 1, 1, 4, "", "4711", "Erika Muster", "HKWPD");
            // No bank row with ID 0 exists, so this account gets an empty bank name; its number is
            // empty too.
            Konto(9, 3, 0, 2, "Kasse", "", "Max Muster", "");
        }

        [Fact]
        public void Konten_mit_Zugang_in_Reihenfolge_Nr()
        {
            Konten();
            MibelixKonten konten = new MibelixKonten(mDB);

            // Sorted by Nr, not by ID: account 7 has Nr 1, account 5 has 2, account 9 has 3.
            Assert.Equal(new[] { 7, 5, 9 }, konten.Items.Select(k => k.KontoID));
            KontoDaten giro = konten.ItemByID(5);
            Assert.Equal("Testbank", giro.BankName);
            Assert.Equal("99999999", giro.BLZ_Bank);
            Assert.Equal(300, giro.HBCIVersion);
            Assert.True(giro.IsZahlKonto);
            // HKCDE is not in the account's semicolon list of business transactions, so it is not
            // allowed.
            Assert.False(giro.GVErlaubt("HKCDE"));
            Assert.Equal(mibelixKontoTyp.Depot, konten.ItemByID(7).KontoTyp);
            // With an empty account name, ToString falls back to the account number.
            Assert.Equal("4711", konten.ItemByID(7).ToString());
            Assert.Equal("", konten.ItemByID(9).BankName);
            Assert.Null(konten.ItemByID(99));
            Assert.False(konten.Exists(99));
        }

        [Fact]
        public void Konten_nach_Art_und_Inhaber()
        {
            Konten();
            MibelixKonten konten = new MibelixKonten();
            // The lower-case filter still matches the capitalized owner, and the depot (type 4) is
            // not among the turnover accounts, leaving 5 and 9.
            konten.Fill(mDB, mibelixKontoTyp.ktUmsatzKonten, "max");

            Assert.Equal(new[] { 5, 9 }, konten.Items.Select(k => k.KontoID));
            konten.Fill(mDB, mibelixKontoTyp.ktAlle, "Erika");
            Assert.Equal(7, konten.Items.Single().KontoID);
        }

        [Fact]
        public void Kategorien_mit_Unterkategorien_und_festen_Eintraegen()
        {
            string sql = "INSERT INTO Kategorien (ID, Kategorie, Einnahmen, Zusatz) VALUES (@p0, @p1, @p2, @p3)";
            mDB.Execute(sql, 4, "Auto:Benzin", 0, "Tankstelle");
            mDB.Execute(sql, 3, "Auto", 0, "");
            mDB.Execute(sql, 5, "Gehalt", 1, "");

            MibelixKategorien kat = new MibelixKategorien(mDB);

            // Three rows plus the two fixed entries for IDs -1 and -2; the constructor with false,
            // false leaves those two out.
            Assert.Equal(5, kat.Items.Count);
            // A colon splits parent from child: NameByID gives the part after it, ParentName the
            // part before, FullName the stored text.
            Assert.Equal("Benzin", kat.NameByID(4));
            Assert.Equal("Auto", kat.ParentName(4));
            Assert.Equal("Auto:Benzin", kat.FullName(4));
            Assert.Equal("Tankstelle", kat.ItemById(4).SubText);
            Assert.Equal("", kat.ParentName(3));
            Assert.True(kat.ItemById(5).Einnahme);
            Assert.Equal("(keine)", kat.NameByID(-1));
            Assert.Equal("(Umbuchung)", kat.NameByID(-2));
            Assert.Equal(3, new MibelixKategorien(mDB, false, false).Items.Count);
        }

        [Fact]
        public void Umsatz_Betrag_traegt_Vorzeichen_der_Soll_Haben_Kennung()
        {
            MibelixUmsatz ums = new MibelixUmsatz();
            ums.Betrag.Wert = "12,50";
            ums.Betrag.Kennung = "C";
            Assert.Equal("12,50", ums.Betrag.Wert);
            ums.Betrag.Kennung = "D";
            Assert.Equal("-12,50", ums.Betrag.Wert);
            // The signed value text with decimal comma parses to -12.5.
            Assert.Equal(-12.5, MibelixProcs.BetragWert(ums.Betrag.ToString()));
            ums.Betrag.Kennung = "RC";
            Assert.Equal("-12,50", ums.Betrag.Wert);
            // Setting an already negative value under RC keeps a single minus sign; it is not
            // negated again.
            ums.Betrag.Wert = "-3,00";
            Assert.Equal("-3,00", ums.Betrag.Wert);

            ums.VWZ.Add("Miete");
            ums.VWZ.Add("Mai");
            Assert.Equal("Miete\tMai", ums.VWZ.GetAll('\t'));
            Assert.Equal("", ums.Name.GetFirst());
        }
    }
}

using System;
using System.IO;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Exe;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Logik des Hauptprogramms (004): Vier-Augen-Prinzip, erlaubte EBICS-Aufträge eines Kontos,
    /// doppelte Sammelbuchungen.
    /// </summary>
    [Collection("User")]
    public class ExeTests : IDisposable
    {
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "ExeTests_" + Guid.NewGuid().ToString("N"));
        private readonly Connection mDb;

        public ExeTests()
        {
            Directory.CreateDirectory(mDir);
            string db = Path.Combine(mDir, "Test.alfdb9");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FixData", "HbLeer9.new"), db);
            mDb = clsSecure.OpenConnection(db);
        }

        public void Dispose()
        {
            mDb.Close();
            User.Is4AugenPrinzip = false;
            Directory.Delete(mDir, true);
        }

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

            User.Is4AugenPrinzip = false;
            Assert.True(User.UserCanEdit(vonBernd));
            Assert.True(User.UserCanSend(vonAnna));
        }

        [Fact]
        public void Ebics_Auftrag_nur_wenn_das_Konto_ihn_erlaubt()
        {
            mDb.Execute("INSERT INTO Konten (ID, Nr, KontoName, EbicsOrders) VALUES (1, 1, 'EBICS', 'STA CCT')");
            mDb.Execute("INSERT INTO Konten (ID, Nr, KontoName, EbicsOrders) VALUES (2, 2, 'Alles', '')");
            User.Konten = new MibelixKonten();
            User.Konten.Fill(mDb);

            Assert.True(clsEbics.EbicsGVErlaubt("HKCCS", false, 1));
            Assert.True(clsEbics.EbicsGVErlaubt("HKKAZ", false, 1));
            Assert.False(clsEbics.EbicsGVErlaubt("HKDSE", false, 1));
            Assert.True(clsEbics.EbicsGVErlaubt("HKDSE", false, 2));
        }

        [Fact]
        public void Sammelbuchungen_gleich_nach_IBAN_BIC_Betrag_und_Zweck()
        {
            SammelVergleich a = new SammelVergleich(1, "DE66990123451234567890", "STNDDE90XXX", "1.234,50", "Miete", "A");
            Assert.True(a.Compare(new SammelVergleich(2, "DE66990123451234567890", "STNDDE90XXX", "1234.5", "Miete", "B")));
            Assert.False(a.Compare(new SammelVergleich(3, "DE66990123451234567890", "STNDDE90XXX", "1234,51", "Miete", "A")));
            Assert.False(a.Compare(new SammelVergleich(4, "DE66990123451234567890", "STNDDE90XXX", "1.234,50", "Miete Mai", "A")));
        }
    }
}

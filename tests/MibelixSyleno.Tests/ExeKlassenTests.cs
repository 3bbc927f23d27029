/*
 * Tests the main program's helper classes against a fresh copy of the bundled template database,
 * which each test instance gets in its own temporary directory. The tests cover the standard
 * categories and rules, the demo data and its balance chain, the schema upgrade and the CSV export
 * at program end. Every test works only on its own copy, so changes never reach the template. The
 * conversion test also passes the template as the reference for the target schema.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Exe.Classes;
using Mibelix.Syleno.Export;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Die Hilfsklassen des Hauptprogramms (004 Classes, 037 Export) auf einer Kopie von
    /// FixData/HbLeer9.new.
    /// </summary>
    public class ExeKlassenTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own directory
        /// name and its own database copy.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "ExeTests_" + Guid.NewGuid().ToString("N"));
        private readonly string mVorlage = Path.Combine(AppContext.BaseDirectory, "FixData", "HbLeer9.new");
        private readonly Connection mDb;

        public ExeKlassenTests()
        {
            Directory.CreateDirectory(mDir);
            string sDb = Path.Combine(mDir, "Test.alfdb9");
            // The copy is what the tests change. The template at mVorlage stays untouched and can
            // still serve as the reference for the conversion.
            File.Copy(mVorlage, sDb);
            mDb = clsSecure.OpenConnection(sDb);
        }

        /// <summary>
        /// The connection is closed first so the database file is no longer held open when the
        /// directory is deleted recursively.
        /// </summary>
        public void Dispose()
        {
            mDb.Close();
            Directory.Delete(mDir, true);
        }

        private int Anzahl(string sSql, params object[] aParams)
        {
            using (RecordSet rs = new RecordSet(sSql, mDb, aParams)) return rs.RecordCount;
        }

        [Fact]
        public void Standard_Kategorien_und_Regeln_einmal_angelegt()
        {
            // The import runs twice with a count taken in between. Equal counts afterwards show
            // that a second standard import adds no duplicate categories or rules.
            clsRegeln.ImportRegelnStd(mDb, true);
            int iKat = Anzahl("SELECT ID FROM Kategorien");
            int iRegeln = Anzahl("SELECT ID FROM Regeln");
            clsRegeln.ImportRegelnStd(mDb, true);

            Assert.Equal(iKat, Anzahl("SELECT ID FROM Kategorien"));
            Assert.Equal(iRegeln, Anzahl("SELECT ID FROM Regeln"));
            MibelixKategorien kat = new MibelixKategorien(mDb);
            Assert.True(kat.Items.Count > 2);
            using (RecordSet rs = new RecordSet("SELECT Zusatz FROM Regeln WHERE Regel = 'Miete'", mDb))
            {
                // The rule's Zusatz column holds the category ID as text. FullName joins the
                // parent and child names with a colon.
                KategorieDaten k = kat.ItemById(MibelixProcs.StringToInt(rs.GetValue("Zusatz")));
                Assert.Equal("Miete", k.Name);
                Assert.Equal("Wohnen:Miete", kat.FullName(k.ID));
            }
        }

        /// <summary>
        /// Walks each demo account's bookings in date then ID order and checks that they form an
        /// unbroken balance chain ending at the account's stored Saldo.
        /// </summary>
        [Fact]
        public void Demodaten_Umsaetze_ergeben_die_Salden()
        {
            clsRegeln.ImportRegelnStd(mDb, true);
            Mibelix.Syleno.Exe.DemoDaten.DemoDaten.ErzeugeDemoDaten(mDb);

            MibelixKonten konten = new MibelixKonten(mDb);
            MibelixKategorien kat = new MibelixKategorien(mDb);
            Assert.Equal(2, konten.Count);
            foreach (KontoDaten kto in konten.Items)
            {
                // NaN marks that no earlier row exists yet, so the first booking's SaldoVor is not
                // compared with anything.
                double dSaldo = double.NaN;
                int iAnz = 0;
                using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = @p0 ORDER BY Buchungsdatum, ID", mDb, kto.KontoID))
                {
                    while (!rs.EOF)
                    {
                        double dVor = MibelixProcs.BetragWert(rs.GetValue("SaldoVor"));
                        double dBetrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                        // Example: if the previous row ends at 100.00 and this row books -30.00,
                        // SaldoVor must be 100.00 and SaldoNach must be 70.00. The last argument
                        // compares to two decimal places.
                        if (!double.IsNaN(dSaldo)) Assert.Equal(dSaldo, dVor, 2);
                        dSaldo = MibelixProcs.BetragWert(rs.GetValue("SaldoNach"));
                        Assert.Equal(dVor + dBetrag, dSaldo, 2);
                        Assert.Equal(dBetrag > 0, rs.GetBool("Einnahme"));
                        Assert.NotNull(kat.ItemById(rs.GetLong("Kategorie")));
                        // Category -2 marks a transfer: UmbID points to the counter-booking, which
                        // must be on another account and carry the negated amount.
                        if (rs.GetLong("Kategorie") == -2)
                        {
                            using (RecordSet rsGegen = new RecordSet("SELECT * FROM Umsätze WHERE ID = @p0", mDb, rs.GetLong("UmbID")))
                            {
                                Assert.NotEqual(kto.KontoID, rsGegen.GetLong("KontoID"));
                                Assert.Equal(-dBetrag, MibelixProcs.BetragWert(rsGegen.GetValue("Betrag")), 2);
                            }
                        }
                        Assert.True(MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum")) <= DateTime.Today);
                        iAnz++;
                        rs.MoveNext();
                    }
                }
                // Each account must have at least one booking, otherwise dSaldo would still be NaN
                // for the final comparison.
                Assert.True(iAnz > 0);
                Assert.Equal(MibelixProcs.BetragWert(kto.Saldo), dSaldo, 2);
            }
        }

        [Fact]
        public void Aeltere_Datenbank_wird_auf_900_gebracht()
        {
            // Turns the copy into an older schema by removing a table and two columns, setting the
            // version to 850, and adding a row that existed before the upgrade.
            mDb.Execute("DROP TABLE Daten");
            mDb.Execute("ALTER TABLE Konten DROP COLUMN EbicsOrders");
            mDb.Execute("ALTER TABLE Umsätze DROP COLUMN Vwz_Original");
            mDb.Execute("UPDATE Optionen SET Version = 850");
            mDb.Execute("INSERT INTO Konten (ID, KontoName) VALUES (7, 'Alt')");

            // The conversion runs twice to show that converting an already current database
            // changes nothing and does not fail.
            clsDbConvert.Konvertiere(mDb, mVorlage);
            clsDbConvert.Konvertiere(mDb, mVorlage);

            using (RecordSet rs = new RecordSet("SELECT Version FROM Optionen", mDb))
                Assert.Equal(clsDbConvert.DB_VERSION, rs.GetLong("Version"));
            // Die alte Zeile bleibt und bekommt in der neuen Spalte den Standardwert ''.
            Assert.Equal(1, Anzahl("SELECT ID FROM Konten WHERE KontoName = 'Alt' AND EbicsOrders = ''"));
            // The query fails if the column is missing, so zero rows show that the column is back
            // while the table stays empty.
            Assert.Equal(0, Anzahl("SELECT Vwz_Original FROM Umsätze"));
            Assert.Equal(0, Anzahl("SELECT Titel FROM Daten"));
        }

        [Fact]
        public void Export_beim_Beenden_schreibt_die_Umsaetze_als_CSV()
        {
            clsRegeln.ImportRegelnStd(mDb, true);
            Mibelix.Syleno.Exe.DemoDaten.DemoDaten.ErzeugeDemoDaten(mDb);
            MibelixOption.Setting.ExCSVPath = mDir;
            MibelixOption.Setting.ExCSVFile = "Export.csv";
            MibelixOption.Setting.ExCSVTrennz = ";";

            // With AutoEnd the export writes the file into the configured path under the
            // configured name.
            new MibelixExport(eExportParams.AutoEnd, mDb);

            string[] aZeilen = File.ReadAllLines(Path.Combine(mDir, "Export.csv"), System.Text.Encoding.Latin1);
            // The file has one header line plus one line per booking. Amounts appear with a
            // decimal comma, and the category appears by its full name.
            Assert.Equal(Anzahl("SELECT ID FROM Umsätze") + 1, aZeilen.Length);
            Assert.Contains(aZeilen, z => z.StartsWith("Girokonto;") && z.Contains(";-950,00;EUR;Wohnen:Miete"));
        }

        [Fact]
        public void Export_in_ANSI_schreibt_das_Eurozeichen()
        {
            // Inserts a single booking directly, with the euro sign in the purpose, so no demo
            // data is needed.
            mDb.Execute("INSERT INTO Umsätze (ID, KontoID, Buchungsdatum, Name, Vwz, Betrag, Währung) VALUES (1, 1, '20260105', 'Vermieter', 'Miete 950 €', '-950,00', 'EUR')");
            MibelixOption.Flag.ExUTF8 = false;
            MibelixOption.Setting.ExCSVPath = mDir;
            MibelixOption.Setting.ExCSVFile = "Ansi.csv";

            new MibelixExport(eExportParams.AutoEnd, mDb);

            // ANSI ist Codepage 1252: "€" ist dort das Byte 0x80, kein "?".
            string sText = System.Text.Encoding.GetEncoding(1252).GetString(File.ReadAllBytes(Path.Combine(mDir, "Ansi.csv")));
            // Decoding the bytes as codepage 1252 must give back the euro sign. A lossy encoding
            // would have written a question mark instead.
            Assert.Contains(";Vermieter;Miete 950 €;", sText);
        }
    }
}

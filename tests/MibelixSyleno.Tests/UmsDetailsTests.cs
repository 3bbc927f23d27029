/*
 * Each test works on its own copy of the empty database and first seeds rows in Umsätze, UmsZusatz
 * or OffeneUmsätze with SQL. It then loads the booking through clsUmsDetails.Lade, changes
 * properties and calls Speichern. Finally it reads the tables back with RecordSet. The assertions
 * fix several conventions: a stored category of -1 appears as 0 in the object and is written back
 * as -1, Speichern returns false when nothing was changed, and a tab in Vwz is loaded as CRLF.
 */
using System;
using System.IO;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Exe.Forms;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Secure;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Was frmUmsDetails liest und zurückschreibt (clsUmsDetails), auf einer Kopie von
    /// FixData/HbLeer9.new.
    /// </summary>
    public class UmsDetailsTests : TestDatenbank
    {

        [Fact]
        public void Splitbuchung_speichert_Teile_Kostenstelle_Notiz_und_Lesestatus()
        {
            // EditStatus _Split marks the booking as split, and LeseStatus 0 is expected to load
            // as Gelesen true.
            mDB.Execute("INSERT INTO Umsätze (ID, KontoID, BuchungsID, Buchungsdatum, Betrag, Name, Vwz, Kategorie, LeseStatus, EditStatus) " +
                "VALUES (5, 2, 'B1', '20240110', '-100,00', 'Laden', 'Zeile 1\tZeile 2', 0, 0, @p0)", (int)UmsEditStatus._Split);
            string sql = "INSERT INTO UmsZusatz (ID, KontoID, BuchungsID, Typ, Kategorie, Betrag) VALUES (@p0, 2, 'B1', @p1, @p2, @p3)";
            mDB.Execute(sql, 1, (int)UmsZusatzTyp.Aufteilung, 7, "-60,00");
            mDB.Execute(sql, 2, (int)UmsZusatzTyp.Aufteilung, -1, "-40,00");
            // This row has type 2; the assertions expect only two parts to load and its category 9
            // to survive the save unchanged.
            mDB.Execute(sql, 3, 2, 9, "-1,00");

            clsUmsDetails d = clsUmsDetails.Lade(mDB, 5, false);
            Assert.True(d.IsSplit);
            Assert.Equal("Zeile 1\r\nZeile 2", d.Vwz);
            // The second part, stored as -1, comes back as category 0.
            Assert.Equal(new[] { 7, 0 }, d.Teile.ConvertAll(t => t.Kategorie));
            Assert.True(d.Gelesen);
            // Saving directly after loading, with no changes, reports false.
            Assert.False(d.Speichern(mDB));

            d.Teile[0].Kategorie = 0;
            d.Teile[1].Kategorie = 8;
            d.Kostenstelle = 4;
            d.Notiz = "geprüft";
            d.Gelesen = false;
            Assert.True(d.Speichern(mDB));

            using (RecordSet rs = new RecordSet("SELECT * FROM UmsZusatz ORDER BY ID", mDB))
            {
                // Part one, set to 0 in the object, is stored as -1.
                Assert.Equal(-1, rs.GetLong("Kategorie"));
                rs.MoveNext();
                Assert.Equal(8, rs.GetLong("Kategorie"));
                rs.MoveNext();
                Assert.Equal(9, rs.GetLong("Kategorie"));
            }
            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = 5", mDB))
            {
                Assert.Equal(4, rs.GetLong("Kostenstelle"));
                Assert.Equal("geprüft", rs.GetValue("Notiz"));
                // Gelesen false is written as LeseStatus.Neu.
                Assert.Equal((int)LeseStatus.Neu, rs.GetLong("LeseStatus"));
                Assert.Equal(0, rs.GetLong("Kategorie"));
            }
        }

        [Fact]
        public void Offener_Umsatz_schreibt_in_OffeneUmsaetze()
        {
            mDB.Execute("INSERT INTO OffeneUmsätze (ID, KontoID, Buchungsdatum, Betrag, Name, Kategorie) VALUES (3, 2, '20240201', '-12,50', 'Bäcker', 6)");
            mDB.Execute("INSERT INTO Umsätze (ID, KontoID, Kategorie) VALUES (3, 2, 6)");

            // The third argument selects OffeneUmsätze as the source.
            clsUmsDetails d = clsUmsDetails.Lade(mDB, 3, true);
            d.Kategorie = 0;
            d.Notiz = "bar";
            Assert.True(d.Speichern(mDB));

            using (RecordSet rs = new RecordSet("SELECT * FROM OffeneUmsätze WHERE ID = 3", mDB))
            {
                Assert.Equal(-1, rs.GetLong("Kategorie"));
                Assert.Equal("bar", rs.GetValue("Notiz"));
            }
            // The Umsätze row with the same ID keeps category 6, so saving an open booking touches
            // only OffeneUmsätze.
            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = 3", mDB)) Assert.Equal(6, rs.GetLong("Kategorie"));
            // With no open booking for ID 4, Lade returns null.
            Assert.Null(clsUmsDetails.Lade(mDB, 4, true));
        }
    }
}

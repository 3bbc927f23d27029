/*
 * Tests the query text and non-WPF helpers that the grids rely on, against the inherited mDB
 * connection of TestDatenbank. Each test seeds rows with Umsatz or raw SQL and builds a query the
 * way the grid code words it. It then reads the result back, either as an ordered ID list through
 * IDs or field by field. Because Assert.Equal compares sequences, the ORDER BY of every query is
 * part of what is checked. The layout test writes only to a copy of the options template, so the
 * template itself is never changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;
using Mibelix.Syleno.Serialize;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Die Tabellen (011) sind Steuerelemente und laufen hier nicht; geprüft werden die Abfragen,
    /// die sie an die Datenbank stellen (im Wortlaut der Tabellen), und was sie ohne WPF brauchen:
    /// Spaltenlayouts, Gruppen, Farben, Salden, Druckbreiten.
    /// </summary>
    public class GridsTests : TestDatenbank
    {

        private void Umsatz(int ID, int KontoID, string Datum, string Betrag, int Kategorie = 3, int Lese = 0, int Steuer = 0, int Edit = 0)
        {
            mDB.Execute("INSERT INTO Umsätze (ID, KontoID, BuchungsID, Buchungsdatum, Betrag, Kategorie, LeseStatus, Steuer, EditStatus, Name, Vwz) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                ID, KontoID, Datum + ID.ToString("000"), Datum, Betrag, Kategorie, Lese, Steuer, Edit, "Name " + ID, "Zweck " + ID);
        }

        /// <summary>
        /// Returns the ID column of every row in query order, so callers can compare it with an
        /// expected sequence.
        /// </summary>
        private List<int> IDs(string sql)
        {
            List<int> ids = new List<int>();
            using (RecordSet rs = new RecordSet(sql, mDB))
            {
                // Reads before the first MoveNext, so this relies on the record set starting on
                // its first row, or on EOF when the result is empty.
                while (!rs.EOF)
                {
                    ids.Add(rs.GetLong("ID"));
                    rs.MoveNext();
                }
            }
            return ids;
        }

        /// <summary>
        /// Zeitraum als Text der HBCI-Daten (GetRS/GetRSSuche) mit dem Monatsende als letztem
        /// Tag, und die Konten ohne Recht: GetKontoIDs gibt dann "in (0)" statt "in )".
        /// </summary>
        [Fact]
        public void Umsatzabfrage_Zeitraum_Konto_und_ohne_erlaubte_Konten()
        {
            // Rows 1 and 3 fall in January on account 5. Row 2 is in February and row 4 is on
            // account 7, so each of them is dropped by exactly one condition.
            Umsatz(1, 5, "20240131", "-10,00");
            Umsatz(2, 5, "20240201", "20,00");
            Umsatz(3, 5, "20240101", "5,00");
            Umsatz(4, 7, "20240115", "7,00");
            string dvon = MibelixProcs.ConvDate2Hbci(new DateTime(2024, 1, 1));
            // First of the month plus one month minus one day gives 2024-01-31. The test then
            // expects the row dated "20240131" to be inside the range.
            string dbis = MibelixProcs.ConvDate2Hbci(new DateTime(2024, 1, 1).AddMonths(1).AddDays(-1));

            // The comparisons are on text, and descending BuchungsID puts "20240131001" (ID 1)
            // before "20240101003" (ID 3).
            string sql = "Select  * from Umsätze  where KontoID = 5 AND [Buchungsdatum] >= '" + dvon + "' AND [Buchungsdatum] <= '" + dbis + "' order by Kontoid, buchungsid DESC";
            Assert.Equal(new[] { 1, 3 }, IDs(sql));
            // Ascending by account and then BuchungsID gives account 5's rows 3 and 1, followed by
            // account 7's row 4.
            Assert.Equal(new[] { 3, 1, 4 }, IDs("Select  * from Umsätze  where KontoID in (5,7) and [Buchungsdatum] >= '" + dvon + "' AND [Buchungsdatum] <= '" + dbis + "' order by Kontoid, buchungsid ASC"));
            // No account has ID 0, so this list form yields an empty result rather than a query
            // error.
            Assert.Empty(IDs("Select  * from Umsätze  where KontoID in (0) order by Kontoid, buchungsid ASC"));
        }

        /// <summary>
        /// Die Bedingungen der Suche in der Datenbank (GetRSSuche): ohne Kategorie, steuerrelevant,
        /// ungelesen, mit Datei, nicht in der Auswertung, mit " AND " verbunden.
        /// </summary>
        [Fact]
        public void Suche_in_der_Datenbank_verbindet_die_Bedingungen()
        {
            // Only row 1 meets every condition. Row 2 has Steuer 0 and no file, row 3 has
            // Kategorie 4, and row 4 gets an AuswDatum below.
            Umsatz(1, 5, "20240110", "-10,00", Kategorie: -1, Lese: 1, Steuer: 1);
            Umsatz(2, 5, "20240111", "-11,00", Kategorie: 0, Lese: 1, Steuer: 0);
            Umsatz(3, 5, "20240112", "-12,00", Kategorie: 4, Lese: 1, Steuer: 1);
            Umsatz(4, 5, "20240113", "-13,00", Kategorie: 0, Lese: 1, Steuer: 2);
            mDB.Execute("UPDATE Umsätze SET Datei = 'Beleg.pdf' WHERE ID IN (1, 3, 4)");
            mDB.Execute("UPDATE Umsätze SET AuswDatum = '20240113' WHERE ID = 4");

            List<string> sa = new List<string>
            {
                "KontoID = 5",
                "[Buchungsdatum] >= '20240101' AND [Buchungsdatum] <= '20240131' ",
                "Steuer <> 0 ",
                "(Kategorie = -1 or Kategorie = 0)  ",
                "LeseStatus = " + ((int)MibelixUmsatz.Status.Ungelesen).ToString(),
                "Datei <> ''",
                "AuswDatum = ''"
            };
            // Appends " AND " after each condition. The Substring then cuts the last four
            // characters, so "... AuswDatum = '' AND " ends as "... AuswDatum = '' " before the
            // order clause.
            string Quelle = "Select  * from Umsätze where ";
            foreach (string s in sa) Quelle += s + " AND ";
            Quelle = Quelle.Substring(0, Quelle.Length - 4) + " order by KontoID, buchungsid";

            Assert.Equal(new[] { 1 }, IDs(Quelle));
        }

        /// <summary>
        /// Die Teile einer Splitbuchung, wie AddSplitBuchungen und GetFilterUms sie lesen (alle
        /// gelesenen Spalten gibt es), und die Zusatzzeilen aus anderer Quelle (EditStatus-Bit).
        /// </summary>
        [Fact]
        public void Teile_einer_Splitbuchung_und_externe_Zusatzzeilen()
        {
            // The main booking carries bit 2 together with the ZusatzExtern bit; the second query
            // block below checks that the ZusatzExtern bit is set.
            Umsatz(1, 5, "20240110", "-100,00", Edit: 2 | (int)MibelixGridBase.enumEditStatus.ZusatzExtern);
            string sql = "INSERT INTO UmsZusatz (ID, KontoID, BuchungsID, Typ, Kategorie, Betrag, Name, Vwz, Buchungsdatum) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)";
            // The two split parts (-60 and -40) add up to the booking's -100. The third row shares
            // the same BuchungsID but has the external type.
            mDB.Execute(sql, 1, 5, "20240110001", (int)UmsZusatzTyp.Aufteilung, 7, "-60,00", "Laden", "Lebensmittel", "20240110");
            mDB.Execute(sql, 2, 5, "20240110001", (int)UmsZusatzTyp.Aufteilung, 8, "-40,00", "Laden", "Drogerie", "20240110");
            mDB.Execute(sql, 3, 5, "20240110001", (int)MibelixUmsatz.Type.ZusatzExtern, 9, "-100,00", "Shop", "Bestellung 4711", "20240110");

            using (RecordSet rs = new RecordSet("select * from UmsZusatz where KontoID = 5 AND [Buchungsdatum] >= '20240101' AND [Buchungsdatum] <= '20240131' order by ID", mDB))
            {
                // Positions the cursor on the first part as the grid reading does. The loop below
                // needs all parts of one BuchungsID to be consecutive, which ordering by ID gives
                // here.
                rs.MoveFirst();
                rs.Find("KontoID", "5");
                rs.Find("BuchungsID", "20240110001");
                List<string> teile = new List<string>();
                while (!rs.EOF && rs.GetValue("BuchungsID") == "20240110001")
                {
                    // BetragWert turns "-60,00" into a number whose text is "-60", as the expected
                    // list shows.
                    teile.Add(rs.GetValue("VWZ") + ":" + MibelixProcs.BetragWert(rs.GetValue("Betrag")));
                    // These values are discarded; reading them only touches every column that the
                    // grid code reads.
                    foreach (string feld in new[] { "ID", "Kategorie", "Kostenstelle", "Name", "Notiz", "Kontonummer", "BLZ_Konto", "BuchungsText", "Buchungsdatum", "Wertstellungsdatum" })
                        rs.GetValue(feld);
                    // The parts were inserted without EditStatus, so bit 2 is expected to be clear
                    // on each of them.
                    Assert.Equal(0, rs.GetLong("EditStatus") & 2);
                    rs.MoveNext();
                }
                Assert.Equal(new[] { "Lebensmittel:-60", "Drogerie:-40", "Bestellung 4711:-100" }, teile);
            }
            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = 1", mDB))
            {
                Assert.True((rs.GetLong("EditStatus") & (long)MibelixGridBase.enumEditStatus.ZusatzExtern) == (long)MibelixGridBase.enumEditStatus.ZusatzExtern);
                // Doubles any quote in BuchungsID and limits the match to the external type and
                // the same account, so only part 3 matches.
                Assert.Equal(new[] { 3 }, IDs("SELECT * FROM UmsZusatz WHERE BuchungsID = '" + rs.GetValue("BuchungsID").Replace("'", "''")
                    + "' AND Typ = " + ((int)MibelixUmsatz.Type.ZusatzExtern).ToString() + " AND KontoID = " + rs.GetLong("KontoID").ToString()));
            }
        }

        /// <summary>
        /// Nach dem Löschen einer Gegenbuchung rechnet UmsBerechneSaldoAb die Salden des Kontos
        /// von vorn: SaldoVor der ersten Buchung bleibt, jede weitere setzt am Vorgänger an.
        /// </summary>
        [Fact]
        public void Salden_nach_geloeschter_Gegenbuchung()
        {
            Umsatz(1, 5, "20240105", "100,00");
            Umsatz(2, 5, "20240106", "-30,00");
            Umsatz(3, 5, "20240107", "-20,50");
            Umsatz(4, 7, "20240106", "5,00");
            // Rows 2 to 4 get a wrong balance of 9,99. Row 4 belongs to account 7 and must keep
            // it.
            mDB.Execute("UPDATE Umsätze SET SaldoVor = '1000,00', SaldoNach = '1100,00' WHERE ID = 1");
            mDB.Execute("UPDATE Umsätze SET SaldoVor = '9,99', SaldoNach = '9,99' WHERE ID IN (2, 3, 4)");

            // With an empty date the whole account is recomputed: 1000,00+100,00=1100,00, then
            // 1100,00-30,00=1070,00, then 1070,00-20,50=1049,50.
            MibelixProcs.UmsBerechneSaldoAb(5, mDB, "");

            RecordSet rs = new RecordSet("SELECT * FROM Umsätze ORDER BY ID", mDB);
            List<string> salden = new List<string>();
            while (!rs.EOF)
            {
                salden.Add(rs.GetValue("SaldoVor") + ">" + rs.GetValue("SaldoNach"));
                rs.MoveNext();
            }
            Assert.Equal(new[] { "1000,00>1100,00", "1100,00>1070,00", "1070,00>1049,50", "9,99>9,99" }, salden);

            mDB.Execute("DELETE FROM Umsätze WHERE ID = 2");
            // Recomputes from 20240106 after row 2 is gone, so row 3 now starts from row 1's
            // SaldoNach of 1100,00.
            MibelixProcs.UmsBerechneSaldoAb(5, mDB, "20240106");
            Assert.Equal("1100,00", new RecordSet("SELECT * FROM Umsätze WHERE ID = 3", mDB).GetValue("SaldoVor"));
        }

        /// <summary>
        /// Jede Tabelle findet ihr Spaltenlayout in der Vorlage der Optionendatei; die Umsätze
        /// haben Konto an Position 2 und Kategorie an 5 wie ihre Spalten (MibelixUmsGrid_Detail.xaml).
        /// Die Breitenart übersteht Schreiben und Lesen, ohne dass die Optionendatei WPF braucht.
        /// </summary>
        [Fact]
        public void Spaltenlayouts_der_Vorlage()
        {
            // Works on a copy in the user path, so Write below never changes the template in
            // FixData.
            string datei = MibelixOption.Paths.CurUser + "Grids.aop9";
            File.Copy(MibelixOption.Paths.FixData + "Options.aop9", datei, true);
            MibelixSerializer ser = new MibelixSerializer(datei);

            foreach (string key in new[] { "Umsätze2", "Konto_Übersicht2", "Auswertung", "Auswertung_Details", "NeueKonten", "ListeAuswahl", "BestandsLastabruf" })
            {
                GridTable gt = ser.Grid(key);
                Assert.NotNull(gt);
                // In the template every column has Unit 1, and the Index values are exactly 0 to
                // Count-1 with no gaps or duplicates.
                Assert.All(gt.Columns, c => Assert.Equal(1, c.Unit));
                Assert.Equal(Enumerable.Range(0, gt.Columns.Count), gt.Columns.Select(c => c.Index).OrderBy(i => i));
            }
            GridTable ums = ser.Grid("Umsätze2");
            Assert.Equal("Konto", ums.Columns.Single(c => c.Index == 2).Name);
            Assert.Equal("Kategorie", ums.Columns.Single(c => c.Index == 5).Name);
            // ColumnFlags and ColumnTypes turn the raw Flag and Type numbers into the Edit and
            // Underline properties checked here.
            Assert.True(new ColumnFlags(ums.Columns.Single(c => c.Name == "Notiz").Flag).Edit);
            Assert.True(new ColumnTypes(ser.Grid("Auswertung").Columns.Single(c => c.Name == "Öffnen").Type).Underline);

            // Changes column 3, saves, and reopens the file in ReadFile mode to show that both
            // values survive the round trip.
            ums.Columns[3].Unit = 4;
            ums.Columns[3].DruckWidth = 20;
            ser.Write();
            GridTable neu = new MibelixSerializer(datei, eSerializeModus.ReadFile).Grid("Umsätze2");
            Assert.Equal(4, neu.Columns[3].Unit);
            Assert.Equal(20, neu.Columns[3].DruckWidth);
        }

        /// <summary>
        /// Kontengruppen (Typ 1) nach Nr, und die Markierungsfarben aus der Datenbank bzw. ohne
        /// eigene die Standardfarben.
        /// </summary>
        [Fact]
        public void Kontengruppen_und_Markierungsfarben()
        {
            // Two groups of Typ 1 are inserted in reverse Nr order, plus one group of Typ 2. The
            // list is expected to show Nr 1 before Nr 2 and to leave out the Typ 2 group.
            mDB.Execute("INSERT INTO Gruppen (ID, Nr, Typ, Name) VALUES (1, 2, 1, 'Privat'), (2, 1, 1, 'Firma'), (3, 5, 2, 'andere')");
            KontoGruppen.Fill(mDB, true);
            Assert.Equal(new[] { "(keine Gruppe)", "Firma", "Privat" }, KontoGruppen.Items.Select(g => g.Name));
            Assert.Equal("Privat", KontoGruppen.ItemByNr(2).Name);
            Assert.Null(KontoGruppen.ItemByNr(5));

            // With no rows in Farben the default colours apply; the expected value for Ref 4 is
            // taken as given.
            clsFarben std = new clsFarben(mDB);
            Assert.Equal(0x3030FF, std.Typ(clsFarben.eFarbTyp.enMarkieren).FarbeByRef(4).Color);
            mDB.Execute("INSERT INTO Farben (ID, Name, Typ, Ref, Farbe) VALUES (1, 'Urlaub', 1, 7, 255), (2, 'Steuer', 1, 8, 65280)");
            // Once the table has colours of Typ 1, only those two are listed, and the default Ref
            // 4 is no longer found.
            clsFarben eigene = new clsFarben(mDB);
            Assert.Equal(2, eigene.Typ(1).Count);
            Assert.Equal("Steuer", eigene.Typ(1).FarbeByRef(8).Name);
            Assert.Null(eigene.Typ(1).FarbeByRef(4));
        }

        /// <summary>
        /// Druckbreiten, die zusammen nicht 100 % ergeben, werden gleichmäßig angepasst; nicht
        /// gedruckte Spalten (0) bleiben es.
        /// </summary>
        [Fact]
        public void Druckbreiten_ergeben_zusammen_100_Prozent()
        {
            // The printed widths add up to 30+30+26=86 over three printed columns; B is 0 and is
            // not printed.
            List<GridColumn> cols = new List<GridColumn>
            {
                new GridColumn { Name = "A", DruckWidth = 30 },
                new GridColumn { Name = "B", DruckWidth = 0 },
                new GridColumn { Name = "C", DruckWidth = 30 },
                new GridColumn { Name = "D", DruckWidth = 26 }
            };
            // The missing 14 is 3×4 with 2 left over, so each printed column gains 4 and the last
            // one also gets the 2: 34, 0, 34, 32. The zero width stays 0.
            clsExpandableOptions.DruckWidthsAnpassen(86, 3, cols);
            Assert.Equal(new[] { 34, 0, 34, 32 }, cols.Select(c => c.DruckWidth));
        }
    }
}

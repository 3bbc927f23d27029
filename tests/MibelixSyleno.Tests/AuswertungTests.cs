/*
 * Each test runs on its own copy of the empty fixture database, seeded with three accounts, four
 * categories, nine turnovers and two split parts. The constructor points the Global state at that
 * copy, and Rechne then runs an evaluation the way the wizard does. The tests check the resulting
 * table row by row, and Dispose closes the copy and deletes it. Global.gAusw and Global.gErgebnis
 * carry the selection in and the result out.
 */
using System;
using System.IO;
using Mibelix.Syleno.Auswertung;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Auswertungen (002) auf einer Kopie von FixData/HbLeer9.new: zwei gewählte Konten, ein
    /// drittes nicht, Januar bis März 2024; gerechnet wie im Assistenten (Optionen.Plausi).
    /// </summary>
    public class AuswertungTests : IDisposable
    {
        /// <summary>
        /// The Guid gives every test instance its own folder, so no two tests share a database
        /// file.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "AuswTests_" + Guid.NewGuid().ToString("N"));
        private readonly Connection mDB;

        public AuswertungTests()
        {
            Directory.CreateDirectory(mDir);
            string sDb = Path.Combine(mDir, "Test.alfdb9");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FixData", "HbLeer9.new"), sDb);
            mDB = clsSecure.OpenConnection(sDb);

            mDB.Execute("INSERT INTO Konten (ID, Nr, KontoName, Saldo) VALUES (1, 1, 'Giro', '1000,00'), (2, 2, 'Spar', '500,00'), (3, 3, 'Fremd', '0,00')");
            mDB.Execute("INSERT INTO Kategorien (ID, Kategorie, Einnahmen) VALUES (1, 'Auto', 0), (2, 'Auto:Benzin', 0), (3, 'Gehalt', 1), (4, 'Lebensmittel', 0)");
            Umsatz(1, "20240115", "20240115", 3, "2000,00");
            Umsatz(1, "20240120", "20240120", 2, "-50,00");
            Umsatz(1, "20240210", "20240210", 0, "-100,00", 2, "B5");      // Splitbuchung
            Umsatz(2, "20240305", "20240305", 1, "-200,00");
            // Category -2 marks a transfer. It only shows when a test sets Umbuchung, as the
            // EinAus test does.
            Umsatz(1, "20240301", "20240301", -2, "-300,00");              // Umbuchung
            // Its empty evaluation date keeps it out of every evaluation table. The balance test
            // still counts it by its booking date.
            Umsatz(1, "20240310", "", 4, "-999,00");                       // für Auswertungen deaktiviert
            Umsatz(1, "20240415", "20240415", 4, "-40,00");                // nach dem Zeitraum
            Umsatz(3, "20240201", "20240201", 4, "-77,00");                // Konto nicht gewählt
            // It is booked on 30 January, but its evaluation date puts it in February, so
            // Lebensmittel February is -70 + -10 = -80.
            Umsatz(1, "20240130", "20240220", 4, "-10,00");                // in den Februar verschoben
            mDB.Execute("INSERT INTO UmsZusatz (KontoID, Typ, BuchungsID, Kategorie, Betrag) VALUES (1, 1, 'B5', 4, '-70,00'), (1, 1, 'B5', 2, '-30,00')");

            // Rechne and the tests reach the data only through these globals, so they are set
            // after all the inserts.
            Global.gDB = mDB;
            Global.gKonten = new MibelixKonten(mDB);
            Global.gKategorien = new MibelixKategorien(mDB);
        }

        public void Dispose()
        {
            mDB.Close();
            Directory.Delete(mDir, true);
        }

        private void Umsatz(int KontoID, string sBuchung, string sAusw, int iKat, string sBetrag, int iEdit = 0, string sBuchungsID = "")
        {
            mDB.Execute("INSERT INTO Umsätze (KontoID, Buchungsdatum, AuswDatum, Kategorie, Betrag, EditStatus, BuchungsID, Name) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                KontoID, sBuchung, sAusw, iKat, sBetrag, iEdit, sBuchungsID, "Empfänger\tZeile 2");
        }

        private static AuswData Auswahl(Global.eVariante eV)
        {
            AuswData a = new AuswData { Variante = eV, Darstellung = Global.eDarstellung.Monat, Bereich = Global.eBereich.Frei };
            a.dVon = new DateTime(2024, 1, 1);
            a.dBis = new DateTime(2024, 3, 31);
            a.Konten.Add(new clsKonto { KontoID = 1 });
            a.Konten.Add(new clsKonto { KontoID = 2 });
            return a;
        }

        /// <summary>
        /// Der Weg von Optionen.Plausi: Teile der Splitbuchungen datieren, Umsätze lesen, rechnen.
        /// </summary>
        private static AuswTabelle Rechne(AuswData a)
        {
            Global.gAusw = a;
            Global.UpdateUmsZusatz();
            // A balance evaluation works from the stored balance, so only the other variants read
            // the turnovers of the period.
            if (a.Variante != Global.eVariante.Kontostand)
                Assert.True(Global.OpenUmsatzRecordset(a.KontoID, a.dVon, a.dBis, true));
            Assert.True(Berechnung.DoAuswertung(true));
            return Global.gErgebnis;
        }

        [Fact]
        public void Kategorien_je_Monat_zaehlen_Teile_der_Splitbuchung_mit_eigener_Kategorie()
        {
            AuswTabelle t = Rechne(Auswahl(Global.eVariante.KategorieVergleich));

            Assert.Equal(new[] { "Kategorien", "01-2024", "02-2024", "03-2024", "Summe", "Durchschnitt" }, t.Kopf());
            Assert.Equal(new[] { 2000.0, 0, 0 }, t.Zeile("Gehalt").Werte);
            // -50 is the January booking. The February -30 comes only from the split part, because
            // the split booking itself has category 0.
            Assert.Equal(new[] { -50.0, -30, 0 }, t.Zeile("Benzin").Werte);
            Assert.Equal(new[] { 0, -80.0, 0 }, t.Zeile("Lebensmittel").Werte);
            Assert.Equal(new[] { 0, 0, -200.0 }, t.Zeile("Auto").Werte);
            Assert.Null(t.Zeile("(Umbuchung)"));
            // Summe per month: 2000 - 50 = 1950; -30 - 80 = -110; -200. The -77 on account 3 is
            // absent because only accounts 1 and 2 are selected.
            Assert.Equal(new[] { 1950.0, -110, -200 }, t.Zeile("Summe").Werte);
        }

        [Fact]
        public void Einnahmen_und_Ausgaben_je_Monat_mit_Saldo()
        {
            AuswData a = Auswahl(Global.eVariante.EinAus);
            AuswTabelle t = Rechne(a);

            Assert.Equal(new[] { 2000.0, 0, 0 }, t.Zeile("Einnahmen").Werte);
            Assert.Equal(new[] { -50.0, -110, -200 }, t.Zeile("Ausgaben").Werte);
            // The Saldo sum is income minus expenses over the period: 2000 - 50 - 110 - 200 =
            // 1640.
            Assert.Equal(1640.0, t.Zeile("Saldo").Summe, 2);
            Assert.Equal("Einnahmen/Ausgaben, monatlich, 01.01.2024 - 31.03.2024", a.VariantenString);

            a.Umbuchung = true;
            // With Umbuchung set, the March transfer of -300 joins the -200, giving -500.
            Assert.Equal(-500.0, Rechne(a).Zeile("Ausgaben").Werte[2], 2);
        }

        [Fact]
        public void Hauptkategorie_summiert_ihre_Unterkategorien()
        {
            AuswData a = Auswahl(Global.eVariante.Aus);
            a.HauptKatSumme = true;
            AuswTabelle t = Rechne(a);

            // Auto adds its own -200 and Benzin's -80 (January -50 plus the February split part
            // -30). Benzin stays as its own row one level down.
            Assert.Equal(-280.0, t.Zeile("Auto").Summe, 2);
            Assert.Equal(1, t.Zeile("Benzin").Ebene);
            Assert.Null(t.Zeile("Gehalt"));
            // Gehalt is income, so this expense variant drops it. The total is -280 plus
            // Lebensmittel -80.
            Assert.Equal(-360.0, t.Zeile("Summe").Summe, 2);
        }

        [Fact]
        public void Kontostand_am_Monatsende_aus_Saldo_und_spaeteren_Buchungen()
        {
            AuswData a = Auswahl(Global.eVariante.Kontostand);
            a.EinzelKto = true;
            AuswTabelle t = Rechne(a);

            // The stored balance is read backwards. Giro ends March at 1000 + 40 = 1040, undoing
            // the April booking. February ends at 1040 + 300 + 999 = 2339, undoing the transfer
            // and the deactivated booking by their booking dates. January ends at 2339 + 100 =
            // 2439, undoing the split booking.
            Assert.Equal(new[] { 2439.0, 2339, 1040 }, t.Zeile("Giro").Werte);
            // Spar holds 500 at the end of March and 500 + 200 = 700 before its March booking.
            Assert.Equal(new[] { 700.0, 700, 500 }, t.Zeile("Spar").Werte);
            Assert.Equal(new[] { 3139.0, 3039, 1540 }, t.Zeile("Gesamt").Werte);
        }

        [Fact]
        public void Gespeicherte_Auswertung_wird_gelesen_und_gleich_gerechnet()
        {
            AuswData a = Auswahl(Global.eVariante.KategorieVergleich);
            a.AuswahlIDs.AddRange(new[] { 2, 4 });
            a.AuswahlEmpf.AddRange(new[] { "", "" });
            a.OutlineLevel.AddRange(new[] { 1, 0 });
            a.GraphSettings = "0;1;2;1;1;0;0;0;0";
            int id = a.Speichern(mDB, (int)EDatenTyp.AuswertungLocal, "Auto und Essen");
            a.SpeichernSitzung(mDB);

            RecordSet rs = new RecordSet("SELECT * FROM Daten ORDER BY ID", mDB);
            // The table holds two rows: the saved evaluation first and the session row second.
            Assert.Equal(2, rs.RecordCount);
            Assert.Equal("Auto und Essen", rs.GetValue("Titel"));
            // The stored record is split at '\0'. The indices used here are the fields whose
            // decoded text this test checks.
            string[] s = rs.GetValue("Daten").Split('\0');
            Assert.Equal("Kategorien-Vergleich", clsAuswertung.GetVariant(s[2]));
            Assert.Equal("monatlich", clsAuswertung.GetZusammenfassung(s[3]));
            Assert.Equal("01.01.2024 - 31.03.2024", clsAuswertung.GetZeitraum(s[9], s[4], s[5]));
            Assert.Equal("Giro, Spar", clsAuswertung.GetKonto(s[10]));
            rs.MoveNext();
            int idSitzung = rs.GetLong("ID");
            rs.Close();

            AuswData b = AuswData.Laden(mDB, id);
            Assert.Equal(a.ToDatenString(), b.ToDatenString());
            Assert.Equal(id, AuswData.Laden(mDB, idSitzung).ID);

            Global.gAusw = b;
            Assert.True(Global.Auswerten());
            Assert.Equal(new[] { "Benzin", "Lebensmittel", "Summe" }, Global.gErgebnis.Zeilen.ConvertAll(z => z.Name));
            // Only categories 2 and 4 are selected: Benzin -50 - 30 plus Lebensmittel -80 gives
            // -160.
            Assert.Equal(-160.0, Global.gErgebnis.Zeile("Summe").Summe, 2);
        }
    }
}

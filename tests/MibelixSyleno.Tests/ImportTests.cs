/*
 * Exercises the readers and the write paths for bank formats and saved imports. Each test runs on
 * its own copy of the empty database in a fresh temp folder, which already holds a giro account 5
 * and a depot account 7. Static Global fields carry state between calls, so the constructor resets
 * them. The order of calls matters: Laden sets Global from a saved import record, clsImport.Lesen
 * fills Global.gUmsaetze or the orders, and a Schreibe method then writes them. Other tests skip
 * the import layer and call WriteToDatabase or a parser class directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Import;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Die Leser (016) mit den Aufrufen der Bankantworten (015 clsResult) und die gespeicherten
    /// Importe (012), je auf einer Kopie von FixData/HbLeer9.new. Ein gespeicherter Import wird so
    /// geladen, wie GespImport.DoImport seine Felder verteilt.
    /// </summary>
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// A statement with an opening balance of 1000,00, a debit of 12,34 and a credit of 100,00.
        /// That gives a closing balance of 1000-12,34+100=1087,66. The first :61: has value date
        /// 231229 and entry date 0102, which the test expects to become 20240102. The creditor ID
        /// in :86: is split by a line break and is expected to be joined again.
        /// </summary>
        private const string MT940 =
            ":20:STARTUMS\r\n:25:99012345/0001234567\r\n:28C:00000/001\r\n:60F:C231229EUR1000,00\r\n" +
            ":61:2312290102D12,34NDDTNONREF//BANKREF1\r\n" +
            ":86:105?00LASTSCHRIFT?109310?20EREF+E2E-1?21MREF+M-77?22CRED+DE98ZZZ0999999999\r\n9?23SVWZ+Strom?30GENODEF1XXX?31DE02120300000000202051?32Stadtwerke\r\n" +
            ":61:240103C100,NTRFNONREF\r\n:86:166?00GUTSCHRIFT?20Gehalt?32Firma GmbH\r\n:62F:C240103EUR1087,66\r\n-\r\n";

        /// <summary>
        /// A new GUID per instance keeps files from different tests apart.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "ImportTests_" + Guid.NewGuid().ToString("N"));
        private readonly Connection mDB;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own database copy and
        /// its own accounts.
        /// </summary>
        public ImportTests()
        {
            Directory.CreateDirectory(mDir);
            string sDb = Path.Combine(mDir, "Test.alfdb9");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FixData", "HbLeer9.new"), sDb);
            mDB = clsSecure.OpenConnection(sDb);
            mDB.Execute("INSERT INTO Konten (ID, Nr, KontoTyp, KontoName, KontoNummer, BLZ_Konto, IBAN) VALUES (5, 1, 1, 'Giro', '1234567', '99012345', 'DE02999999990001234567')");
            mDB.Execute("INSERT INTO Konten (ID, Nr, KontoTyp, KontoName, KontoNummer) VALUES (7, 2, 4, 'Depot', '4711')");
            // Global is static, so gDB, the today flag and the options must be reset here;
            // otherwise they would keep whatever an earlier test set.
            Global.gDB = mDB;
            Global.gbNoDelUmsTag = false;
            Global.gOptions = new Global.clsOptions();
        }

        public void Dispose()
        {
            // Closes the connection before deleting the folder, because the database file lives
            // inside it.
            mDB.Close();
            Directory.Delete(mDir, true);
        }

        private string Datei(string sName, string sText)
        {
            string s = Path.Combine(mDir, sName);
            File.WriteAllText(s, sText, Encoding.UTF8);
            return s;
        }

        /// <summary>
        /// Verteilt einen gespeicherten Import (Daten, Typ 120) wie DoImport und liest seine Datei.
        /// </summary>
        private string[] Laden(string sDaten)
        {
            string[] aTemp = sDaten.Split('\t');
            Global.gImport = (Global.eImport)int.Parse(aTemp[1]);
            Global.gFormat = (Global.eFormat)int.Parse(aTemp[3].Split('\0')[0]);
            Global.gDateiname = aTemp[4];
            Global.gbUTF8 = aTemp[5] == "1";
            Global.ProfilID = MibelixProcs.StringToInt(aTemp[6]);
            if (Global.gImport == Global.eImport.Umsätze) Global.gbNoDelUmsTag = aTemp[7] == "1";
            return aTemp;
        }

        /// <summary>
        /// Returns the field from the first row, or null when the query finds nothing.
        /// </summary>
        private string Wert(string sSql, string sFeld)
        {
            using (RecordSet rs = new RecordSet(sSql, mDB))
            {
                return rs.EOF ? null : rs.GetValue(sFeld);
            }
        }

        [Fact]
        public void MT940_der_Bank_schreibt_Umsaetze_und_Saldo_ohne_Doppelte()
        {
            // Both bookings are written on the first call. The identical second call returns 0, so
            // no duplicate is stored.
            Assert.Equal(2, MibelixWriteToDB.WriteToDatabase(5, MT940, false, mDB, null, ""));
            Assert.Equal(0, MibelixWriteToDB.WriteToDatabase(5, MT940, false, mDB, null, ""));

            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 5 ORDER BY ID", mDB))
            {
                Assert.Equal(2, rs.RecordCount);
                Assert.Equal("-12,34", rs.GetValue("Betrag"));
                Assert.Equal("20240102", rs.GetValue("Buchungsdatum"));
                Assert.Equal("20231229", rs.GetValue("Wertstellungsdatum"));
                Assert.Equal("Stadtwerke", rs.GetValue("Name"));
                Assert.Equal("DE02120300000000202051", rs.GetValue("KontoNummer"));
                Assert.Equal("GENODEF1XXX", rs.GetValue("BLZ_Konto"));
                Assert.Equal("105", rs.GetValue("GVCode"));
                Assert.Equal("9310", rs.GetValue("Primanota"));
                Assert.Equal("E2E-1", rs.GetValue("EndToEndId"));
                Assert.Equal("M-77", rs.GetValue("MandatsRef"));
                Assert.Equal("DE98ZZZ09999999999", rs.GetValue("GläubigerID"));
                Assert.Equal("BANKREF1", rs.GetValue("Bankreferenz"));
                Assert.Equal(1, rs.GetLong("LeseStatus"));
                rs.MoveNext();
                Assert.Equal("100,00", rs.GetValue("Betrag"));
                Assert.Equal("Gehalt", rs.GetValue("Vwz"));
                Assert.Equal(1, rs.GetLong("Einnahme"));
            }
            // The account balance and its date come from the closing :62F: field. UmsStand is set
            // to the day of the import.
            Assert.Equal("1087,66", Wert("SELECT * FROM Konten WHERE ID = 5", "Saldo"));
            Assert.Equal("20240103", Wert("SELECT * FROM Konten WHERE ID = 5", "SaldoDatum"));
            Assert.Equal(MibelixProcs.TodayHbci(), Wert("SELECT * FROM Konten WHERE ID = 5", "UmsStand"));

            // Vorgemerkte Umsätze (MT942) haben keinen Anfangssaldo: die Währung steht bei :34F:
            MibelixMT942 mt942 = new MibelixMT942(":20:X\n:25:99012345/1234567\n:34F:EUR0,\n:13D:2401031200+0100\n:61:240103C5,NTRFNONREF\n:86:166?20vorgemerkt\n:90C:1EUR5,\n-");
            Assert.Equal("EUR", mt942.Umsaetze[0].Betrag.Waehrung);
            Assert.Equal("vorgemerkt", mt942.Umsaetze[0].VWZ.GetFirst());
        }

        [Fact]
        public void CAMT_der_Bank_schreibt_Gegenseite_Referenzen_und_Schlusssaldo()
        {
            // A statement with one debit entry of 50.00 and a closing balance CLBD of 500.00. The
            // proprietary transaction code has three parts joined by '+', and the test expects the
            // last part as Primanota.
            string sCamt = "<?xml version=\"1.0\"?><Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.053.001.02\"><BkToCstmrStmt><Stmt>" +
                "<Acct><Id><IBAN>DE02999999990001234567</IBAN></Id><Ccy>EUR</Ccy></Acct>" +
                "<Bal><Tp><CdOrPrtry><Cd>CLBD</Cd></CdOrPrtry></Tp><Amt Ccy=\"EUR\">500.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><Dt><Dt>2024-02-02</Dt></Dt></Bal>" +
                "<Ntry><Amt Ccy=\"EUR\">50.00</Amt><CdtDbtInd>DBIT</CdtDbtInd><BookgDt><Dt>2024-02-01</Dt></BookgDt><ValDt><Dt>2024-02-01</Dt></ValDt>" +
                "<AcctSvcrRef>R1</AcctSvcrRef><BkTxCd><Prtry><Cd>NDDT+105+9248</Cd></Prtry></BkTxCd><NtryDtls><TxDtls><Refs><EndToEndId>E1</EndToEndId><MndtId>M1</MndtId></Refs>" +
                "<RltdPties><Cdtr><Nm>Versicherung AG</Nm></Cdtr><CdtrAcct><Id><IBAN>DE11520513735120710131</IBAN></Id></CdtrAcct></RltdPties>" +
                "<RltdAgts><CdtrAgt><FinInstnId><BIC>TESTDEFFXXX</BIC></FinInstnId></CdtrAgt></RltdAgts><RmtInf><Ustrd>Beitrag 2024</Ustrd></RmtInf></TxDtls></NtryDtls></Ntry>" +
                "</Stmt></BkToCstmrStmt></Document>";

            // The fourth argument is true for this XML text and false for the MT940 calls above.
            Assert.Equal(1, MibelixWriteToDB.WriteToDatabase(5, sCamt, true, mDB, null, ""));

            string sSql = "SELECT * FROM Umsätze WHERE KontoID = 5";
            Assert.Equal("-50,00", Wert(sSql, "Betrag"));
            Assert.Equal("Versicherung AG", Wert(sSql, "Name"));
            Assert.Equal("DE11520513735120710131", Wert(sSql, "KontoNummer"));
            Assert.Equal("TESTDEFFXXX", Wert(sSql, "BLZ_Konto"));
            Assert.Equal("Beitrag 2024", Wert(sSql, "Vwz"));
            Assert.Equal("E1", Wert(sSql, "EndToEndId"));
            Assert.Equal("9248", Wert(sSql, "Primanota"));
            Assert.Equal("500,00", Wert("SELECT * FROM Konten WHERE ID = 5", "Saldo"));
        }

        [Fact]
        public void Screen_Scraping_rechnet_Saldo_rueckwaerts_vom_aktuellen()
        {
            // Screen-scraped entries carry no balances. Each one has only a date, a credit or
            // debit mark and an amount.
            List<MibelixUmsatz> l = new List<MibelixUmsatz>();
            foreach (string[] a in new[] { new[] { "20240110", "C", "30,00" }, new[] { "20240112", "D", "10,00" } })
            {
                MibelixUmsatz u = new MibelixUmsatz { Buchungsdatum = a[0] };
                u.Betrag.Kennung = a[1];
                u.Betrag.Wert = a[2];
                l.Add(u);
            }
            // The current balance of 200,00 belongs to the latest entry. The earlier credit entry
            // then ends at 200,00+10,00=210,00, because the 10,00 debit in between is undone.
            MibelixWriteToDB.WriteSSCToDatabase(5, l, mDB, null, "200,00");

            Assert.Equal("200,00", Wert("SELECT * FROM Umsätze WHERE Buchungsdatum = '20240112'", "SaldoNach"));
            Assert.Equal("210,00", Wert("SELECT * FROM Umsätze WHERE Buchungsdatum = '20240110'", "SaldoNach"));
        }

        [Fact]
        public void Depot_aus_MT535_und_Order_aus_MT502()
        {
            // A depot row already exists, yet only two rows remain after the write, so the
            // existing positions of account 7 are replaced.
            mDB.Execute("INSERT INTO Depot (ID, KontoID, WPName) VALUES (1, 7, 'verkauft')");
            // The first position is 100 units at 10,5, and the second is a nominal 200 at a price
            // in percent. The account balance adds up the :19A: holdings, 1050+203=1253, and takes
            // its date from :98C::STAT.
            string sMT535 = ":16R:GENL\n:98C::STAT//20240105120000\n:16S:GENL\n" +
                ":16R:FIN\n:35B:ISIN DE0005140008\n/DE/514000\nDEUTSCHE BANK AG\n:90B::MRKT//ACTU/EUR10,5\n:98A::PRIC//20240104\n:93B::AGGR//UNIT/100,\n:19A::HOLD//EUR1050,\n:16S:FIN\n" +
                ":16R:FIN\n:35B:ISIN DE0007164600\n/DE/716460\nSAP SE\n:90A::MRKT//PRCT/101,5\n:93B::AGGR//FAMT/200,\n:19A::HOLD//EUR203,\n:16S:FIN\n";

            new MibelixMT535(sMT535).Depot.WriteToDatabase(7, mDB);

            using (RecordSet rs = new RecordSet("SELECT * FROM Depot WHERE KontoID = 7 ORDER BY ID", mDB))
            {
                Assert.Equal(2, rs.RecordCount);
                Assert.Equal("DE0005140008", rs.GetValue("ISIN"));
                Assert.Equal("514000", rs.GetValue("WKN"));
                Assert.Equal("DEUTSCHE BANK AG", rs.GetValue("WPName"));
                Assert.Equal("100,00", rs.GetValue("Anzahl"));
                Assert.Equal("10,50", rs.GetValue("KursPreis"));
                Assert.Equal("20240104", rs.GetValue("KursDatum"));
                rs.MoveNext();
                // The percent quote of the second position gives "%" as its currency.
                Assert.Equal("%", rs.GetValue("KursWaehrung"));
            }
            Assert.Equal("1253,00", Wert("SELECT * FROM Konten WHERE ID = 7", "Saldo"));
            Assert.Equal("20240105", Wert("SELECT * FROM Konten WHERE ID = 7", "SaldoDatum"));

            string sMT502 = ":16R:GENL\n:20C::SEME//ORD1\n:23G:NEWM\n:16S:GENL\n:16R:ORDRDET\n:22H::BUSE//BUYI\n:22H::PRIC//LMTS\n" +
                ":98A::EXPI//20240131\n:90B::LIMI//ACTU/EUR150,\n:94B::TRAD//EXCH/XETR\n:35B:ISIN DE0007164600\n/DE/716460\nSAP SE\n:36B::ORDR//UNIT/5,\n:16S:ORDRDET\n";
            MibelixDepot depot = new MibelixDepot();
            depot.WriteOrderToDatabase(7, "EUR", 3, true, sMT502, mDB);
            // The second call passes false and a quantity of 9, yet the test expects order ID 3 to
            // still hold 5,00.
            depot.WriteOrderToDatabase(7, "EUR", 3, false, sMT502.Replace("UNIT/5,", "UNIT/9,"), mDB);

            string sSql = "SELECT * FROM DepotOrder WHERE ID = 3";
            Assert.Equal("SAP SE", Wert(sSql, "WPName"));
            Assert.Equal("5,00", Wert(sSql, "Menge"));
            Assert.Equal("150,00", Wert(sSql, "LimitMenge"));
            Assert.Equal("BUYI", Wert(sSql, "Zusatz"));
            Assert.Equal("XETR", Wert(sSql, "Boerse"));
            Assert.Equal("20240131", Wert(sSql, "GueltDatum"));
        }

        [Fact]
        public void Gespeicherter_CSV_Umsatzimport_ohne_heutige_Umsaetze()
        {
            clsProfil p = new clsProfil(Global.eImport.Umsätze) { Name = "Bank-CSV" };
            // Every field starts unmapped (0), then four columns are mapped by their 1-based
            // position in the CSV. Valuta is left unmapped.
            foreach (string s in clsProfil.Felder(Global.eImport.Umsätze)) p.Spalten[s] = 0;
            p.Spalten["Buchungsdatum"] = 1;
            p.Spalten["Name"] = 3;
            p.Spalten["Verwendungszweck"] = 4;
            p.Spalten["Betrag"] = 5;
            int idProfil = p.Speichern(mDB);
            string sHeute = DateTime.Today.ToString("dd.MM.yyyy");
            // Row two has a ';' and a CRLF inside quotes and a thousands separator. Row three is
            // dated today and, with index 7 set to "1" in Laden, the test expects it not to be
            // written.
            string sDatei = Datei("ums.csv", "Buchungstag;Valuta;Name;Zweck;Betrag\r\n02.01.2024;02.01.2024;Bäckerei Müller;Brötchen;-3,50\r\n" +
                "03.01.2024;03.01.2024;\"Arbeitgeber; GmbH\";\"Lohn\r\nJanuar\";2.500,00\r\n" + sHeute + ";" + sHeute + ";Heute;heute;-1,00\r\n");

            // Index 2 holds the target account 5, and index 6 the ID of the profile saved above.
            string[] aTemp = Laden("CSV Giro\t0\t5\t1\0CSV\t" + sDatei + "\t1\t" + idProfil.ToString() + "\t1\t0\t\t\t\t\t");
            Assert.True(clsImport.Lesen(new List<string> { Global.gDateiname }, clsProfil.Laden(mDB, Global.ProfilID)));
            Assert.Equal(2, clsImport.SchreibeUmsaetze(mDB, int.Parse(aTemp[2]), false));

            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 5 ORDER BY ID", mDB))
            {
                Assert.Equal(2, rs.RecordCount);
                Assert.Equal("Bäckerei Müller", rs.GetValue("Name"));
                Assert.Equal("-3,50", rs.GetValue("Betrag"));
                // Each written booking records the path of its source file.
                Assert.Equal(sDatei, rs.GetValue("Datei"));
                rs.MoveNext();
                Assert.Equal("Arbeitgeber; GmbH", rs.GetValue("Name"));
                // The quoted CRLF is stored as a single "\n", and "2.500,00" loses its thousands
                // separator.
                Assert.Equal("Lohn\nJanuar", rs.GetValue("Vwz"));
                Assert.Equal("2500,00", rs.GetValue("Betrag"));
            }
        }

        [Fact]
        public void Gespeicherter_MT940_Import_nimmt_das_Konto_aus_der_Datei()
        {
            string sDatei = Datei("auszug.sta", MT940);
            // Account 0 together with gbAutoKonto makes the account come from :25: in the file,
            // which matches the bank code and number of account 5.
            Laden("MT940\t0\t0\t4\0MT940\t" + sDatei + "\t0\t0\t0\t0\t\t\t\t\t");
            Global.gbAutoKonto = true;

            Assert.True(clsImport.Lesen(new List<string> { Global.gDateiname }, null));
            Assert.True(clsImport.KontenGefunden(mDB, Global.gUmsaetze));
            Assert.Equal(2, clsImport.SchreibeUmsaetze(mDB, 0, Global.gbAutoKonto));
            Assert.Equal("2", Wert("SELECT COUNT(*) AS n FROM Umsätze WHERE KontoID = 5", "n"));
        }

        /// <summary>
        /// Eine SEPA-Datei mit zwei Überweisungen (10,00 und 20,50) zum 01.03.2024.
        /// </summary>
        private string Ueberweisungen()
        {
            // {0} numbers the payment and also ends the payee IBAN, and {1} is the amount in dot
            // notation.
            string sZahlung = "<CdtTrfTxInf><PmtId><EndToEndId>R-{0}</EndToEndId></PmtId><Amt><InstdAmt Ccy=\"EUR\">{1}</InstdAmt></Amt>" +
                "<CdtrAgt><FinInstnId><BICFI>GENODEF1XXX</BICFI></FinInstnId></CdtrAgt><Cdtr><Nm>Lieferant {0}</Nm></Cdtr>" +
                "<CdtrAcct><Id><IBAN>DE0212030000000020205{0}</IBAN></Id></CdtrAcct><RmtInf><Ustrd>Rechnung {0}</Ustrd></RmtInf></CdtTrfTxInf>";
            return Datei("zahlungen.xml", "<?xml version=\"1.0\"?><Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.09\"><CstmrCdtTrfInitn>" +
                "<GrpHdr><MsgId>M1</MsgId></GrpHdr><PmtInf><PmtMtd>TRF</PmtMtd><ReqdExctnDt><Dt>2024-03-01</Dt></ReqdExctnDt><Dbtr><Nm>Max Muster</Nm></Dbtr>" +
                "<DbtrAcct><Id><IBAN>DE02999999990001234567</IBAN></Id></DbtrAcct>" + string.Format(sZahlung, 1, "10.00") + string.Format(sZahlung, 2, "20.50") +
                "</PmtInf></CstmrCdtTrfInitn></Document>");
        }

        /// <summary>
        /// Eine SEPA-Datei mit zwei Lastschriften (12,00 und 8,00, Mandate MAND-1/2 vom
        /// 15.01.2023, RCUR) zum 05.03.2024.
        /// </summary>
        private string Lastschriften()
        {
            string sLast = "<DrctDbtTxInf><PmtId><EndToEndId>NOTPROVIDED</EndToEndId></PmtId><InstdAmt Ccy=\"EUR\">{1}</InstdAmt>" +
                "<DrctDbtTx><MndtRltdInf><MndtId>MAND-{0}</MndtId><DtOfSgntr>2023-01-15</DtOfSgntr></MndtRltdInf></DrctDbtTx>" +
                "<Dbtr><Nm>Kunde {0}</Nm></Dbtr><DbtrAcct><Id><IBAN>DE0212030000000020205{0}</IBAN></Id></DbtrAcct><RmtInf><Ustrd>Beitrag</Ustrd></RmtInf></DrctDbtTxInf>";
            return Datei("lastschriften.xml", "<?xml version=\"1.0\"?><Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.008.001.08\"><CstmrDrctDbtInitn>" +
                "<PmtInf><PmtMtd>DD</PmtMtd><PmtTpInf><SeqTp>RCUR</SeqTp></PmtTpInf><ReqdColltnDt>2024-03-05</ReqdColltnDt><Cdtr><Nm>Verein</Nm></Cdtr>" +
                "<CdtrAcct><Id><IBAN>DE02999999990001234567</IBAN></Id></CdtrAcct><CdtrSchmeId><Id><PrvtId><Othr><Id>DE98ZZZ09999999999</Id></Othr></PrvtId></Id></CdtrSchmeId>" +
                string.Format(sLast, 1, "12.00") + string.Format(sLast, 2, "8.00") + "</PmtInf></CstmrDrctDbtInitn></Document>");
        }

        /// <summary>
        /// Eine CSV-Datei mit Zahlungen in den Spalten der Zuordnung (Name, IBAN, BIC, Betrag,
        /// Verwendungszweck, Ausführungsdatum, Mandatsreferenz, Mandatsdatum, EndToEndId).
        /// </summary>
        private string ZahlungenCSV(params string[] aZeilen)
        {
            return Datei("zahlungen.csv", "Name;IBAN;BIC;Betrag;Zweck;Ausführung;Mandat;Mandatsdatum;E2E\r\n" + string.Join("\r\n", aZeilen) + "\r\n");
        }

        [Fact]
        public void Gespeicherter_Zahlungsimport_SEPA_XML_legt_Auftraege_an_und_loescht_die_Datei()
        {
            string sDatei = Ueberweisungen();
            // A Typ 120 row in Daten is a saved import, and AutoImporte lists its ID. Index 9 is
            // "1" (delete the file), and index 13 is "1", so the fifth argument below is false.
            mDB.Execute("INSERT INTO Daten (ID, Typ, Daten) VALUES (1, 120, @p0)", "ERP\t3\t5\t7\0XML\t" + sDatei + "\t0\t0\t0\t0\t1\t0\t\t0\t1\t0");
            Assert.Equal(new List<int> { 1 }, clsImport.AutoImporte(mDB));

            string[] aTemp = Laden(Wert("SELECT * FROM Daten WHERE ID = 1", "Daten"));
            Global.gOptions.XMLDelete = aTemp[9] == "1";
            Assert.True(clsImport.Lesen(new List<string> { sDatei }, null));
            // Each transfer becomes its own open HKCCS order on account 5. Amounts are converted
            // to comma notation.
            Assert.Equal(2, clsImport.SchreibeAuftraege(mDB, 5, false, aTemp[12] == "1", aTemp[13] == "0", MibelixProcs.StringToInt(aTemp[14]), "20240301", aTemp[11], new List<string> { sDatei }));

            using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge ORDER BY ID", mDB))
            {
                Assert.Equal(2, rs.RecordCount);
                Assert.Equal("HKCCS", rs.GetValue("Kennung"));
                Assert.Equal(5, rs.GetLong("KontoID"));
                Assert.Equal(Global.AuftragOffen, rs.GetLong("Status"));
                Assert.Equal("DE02120300000000202051", rs.GetValue("EmpfKonto"));
                Assert.Equal("GENODEF1XXX", rs.GetValue("EmpfBLZ"));
                Assert.Equal("Lieferant 1", rs.GetValue("Name"));
                Assert.Equal("10,00", rs.GetValue("Betrag"));
                Assert.Equal("R-1", rs.GetValue("EndToEndId"));
                rs.MoveNext();
                Assert.Equal("20,50", rs.GetValue("Betrag"));
            }
            // With XMLDelete the source file is removed, and AutoImporte then returns nothing.
            Assert.False(File.Exists(sDatei));
            Assert.Empty(clsImport.AutoImporte(mDB));
        }

        [Fact]
        public void Lastschriften_als_Sammelauftrag()
        {
            string sDatei = Lastschriften();
            // The account at index 2 is 0 here and the account argument below is 0 too. The test
            // still expects KontoID 5, the account whose IBAN is the creditor account in the file.
            Laden("Verein\t3\t0\t7\0XML\t" + sDatei + "\t0\t0\t1\t0\t0\t0\t\t1\t0\t0");

            Assert.True(clsImport.Lesen(new List<string> { sDatei }, null));
            clsImport.SchreibeAuftraege(mDB, 0, true, true, false, 0, "20240305", "", new List<string> { sDatei });

            Assert.Equal("HKDME", Wert("SELECT * FROM Sammelaufträge", "Kennung"));
            // The collective order sums 12,00+8,00 and takes its sequence type and creditor ID
            // from the file; each debit becomes one SammelEinzel row.
            Assert.Equal("20,00", Wert("SELECT * FROM Sammelaufträge", "Betrag"));
            Assert.Equal("RCUR", Wert("SELECT * FROM Sammelaufträge", "Sequenz"));
            Assert.Equal("DE98ZZZ09999999999", Wert("SELECT * FROM Sammelaufträge", "GläubigerID"));
            Assert.Equal("2", Wert("SELECT COUNT(*) AS n FROM SammelEinzel WHERE Mandatsref LIKE 'MAND-%'", "n"));
            Assert.Equal("HKDME", Wert("SELECT * FROM Aufträge WHERE SammelID = 1", "Kennung"));
            Assert.Equal("5", Wert("SELECT * FROM Aufträge WHERE SammelID = 1", "KontoID"));
        }

        [Fact]
        public void Gespeicherter_Zahlungsimport_gibt_die_Datei_unveraendert_als_Sammelauftrag_weiter()
        {
            string sDatei = Ueberweisungen();
            string sXml = File.ReadAllText(sDatei);
            // Index 8 is "1" (pass-through) and index 9 is "1" (delete). The file is then expected
            // to become one HKCCM order, marked SendDirekt, that keeps the whole XML unchanged.
            mDB.Execute("INSERT INTO Daten (ID, Typ, Daten) VALUES (1, 120, @p0)", "ERP\t3\t5\t7\0XML\t" + sDatei + "\t1\t0\t0\t1\t1\t0\t\t0\t1\t0");
            Assert.Equal(new List<int> { 1 }, clsImport.AutoImporte(mDB));

            string[] aTemp = Laden(Wert("SELECT * FROM Daten WHERE ID = 1", "Daten"));
            Global.gOptions.XMLPassThrough = aTemp[8] == "1";
            Global.gOptions.XMLDelete = aTemp[9] == "1";
            Assert.True(clsImport.Lesen(new List<string> { sDatei }, null));
            Assert.Equal(2, clsImport.SchreibeAuftraege(mDB, 5, false, aTemp[12] == "1", aTemp[13] == "0", MibelixProcs.StringToInt(aTemp[14]), "20240201", aTemp[11], new List<string> { sDatei }));

            using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge", mDB))
            {
                Assert.Equal(1, rs.RecordCount);
                Assert.Equal(1, rs.GetLong("SendDirekt"));
                Assert.Equal("HKCCM", rs.GetValue("Kennung"));
                // The order carries the total 10,00+20,50, and the execution date from the file
                // (20240301) instead of the 20240201 passed in. The document namespace goes into
                // AuftragsID.
                Assert.Equal("30,50", rs.GetValue("Betrag"));
                Assert.Equal("20240301", rs.GetValue("AusfDatum"));
                Assert.Equal("urn:iso:std:iso:20022:tech:xsd:pain.001.001.09", rs.GetValue("AuftragsID"));
                Assert.Equal(sXml, rs.GetValue("Memo"));
            }
            Assert.False(File.Exists(sDatei));
            Assert.Empty(clsImport.AutoImporte(mDB));
        }

        [Fact]
        public void Lastschriften_tragen_Mandatsdatum_und_Sequenz_wie_die_Sender_sie_lesen()
        {
            string sDatei = Lastschriften();
            Laden("Verein\t3\t5\t7\0XML\t" + sDatei + "\t0\t0\t0\t0\t0\t0\t\t0\t0\t0");
            Assert.True(clsImport.Lesen(new List<string> { sDatei }, null));
            clsImport.SchreibeAuftraege(mDB, 5, false, false, false, 0, "20240305", "", new List<string> { sDatei });
            // The first call writes single orders and the second a collective order, so one row is
            // read from each table below.
            clsImport.SchreibeAuftraege(mDB, 5, false, true, false, 0, "20240305", "", new List<string> { sDatei });

            foreach (string sSql in new[] { "SELECT * FROM Aufträge WHERE Name = 'Kunde 1'", "SELECT * FROM SammelEinzel WHERE Name = 'Kunde 2'" })
            {
                MibelixHbParser9.clsAuftragsDaten d = new MibelixHbParser9.clsAuftragsDaten();
                // All three mandate values are recovered from the stored Mandatsref text alone, so
                // that column must carry the signature date and sequence type as well.
                Mibelix.Syleno.Send.clsSepa.SEPASetzeMandatsDaten(d, Wert(sSql, "Mandatsref"));
                Assert.StartsWith("MAND-", d.MandatsRef);
                Assert.Equal("20230115", d.DtOfSgntr);
                Assert.Equal("RCUR", d.SequenceTyp);
            }
        }

        [Fact]
        public void Zahlungen_nehmen_das_spaetere_Ausfuehrungsdatum_der_Datei()
        {
            // The file gives 15.03 for the first payment and 01.02 for the second. The argument
            // below gives 20240301.
            string sDatei = ZahlungenCSV("Lieferant 1;DE02120300000000202051;;10,00;R1;15.03.2024;;;", "Lieferant 2;DE02120300000000202052;;20,00;R2;01.02.2024;;;");
            Laden("CSV\t3\t5\t1\0CSV\t" + sDatei + "\t1\t0\t0\t0\t0\t0\t\t0\t1\t0");
            Assert.True(clsImport.Lesen(new List<string> { sDatei }, new clsProfil(Global.eImport.Zahlung)));
            clsImport.SchreibeAuftraege(mDB, 5, false, false, false, 0, "20240301", "", new List<string> { sDatei });
            clsImport.SchreibeAuftraege(mDB, 5, false, true, false, 0, "20240301", "", new List<string> { sDatei });

            // Each order takes the later of the file date and the given date: 20240315 beats
            // 20240301, and 20240301 beats 20240201. The collective order takes 20240315.
            Assert.Equal("20240315", Wert("SELECT * FROM Aufträge WHERE Name = 'Lieferant 1'", "AusfDatum"));
            Assert.Equal("20240301", Wert("SELECT * FROM Aufträge WHERE Name = 'Lieferant 2'", "AusfDatum"));
            Assert.Equal("20240315", Wert("SELECT * FROM Sammelaufträge", "AusfDatum"));
        }

        [Fact]
        public void CSV_Lastschriften_bekommen_die_eigene_Glaeubiger_ID()
        {
            // Stores the account holder's own creditor ID under the tbDatenGID type. The CSV
            // carries no creditor ID, so it must come from here.
            mDB.Execute("INSERT INTO Daten (ID, Typ, Daten) VALUES (1, @p0, 'DE98ZZZ09999999999')", (int)Mibelix.Syleno.Exe.clsDb.mibelixTabelleID.tbDatenGID);
            string sDatei = ZahlungenCSV("Kunde 1;DE02120300000000202051;;12,00;Beitrag;;M-1;15.01.2023;");
            Laden("CSV\t3\t5\t1\0CSV\t" + sDatei + "\t1\t0\t0\t0\t0\t0\t\t0\t0\t0");
            Assert.True(clsImport.Lesen(new List<string> { sDatei }, new clsProfil(Global.eImport.Zahlung)));
            clsImport.SchreibeAuftraege(mDB, 5, false, false, true, 0, "20240301", "", new List<string> { sDatei });

            Assert.Equal("HKDSE", Wert("SELECT * FROM Aufträge", "Kennung"));
            Assert.Equal("DE98ZZZ09999999999", Wert("SELECT * FROM Aufträge", "GläubigerID"));
        }

        [Fact]
        public void CAMT_Storno_behaelt_die_Richtung_der_Buchung()
        {
            // Both entries are reversals. The test expects the credit to stay positive income and
            // the debit to stay negative.
            string sNtry = "<Ntry><Amt Ccy=\"EUR\">{0}</Amt><CdtDbtInd>{1}</CdtDbtInd><RvslInd>true</RvslInd><BookgDt><Dt>2024-02-0{2}</Dt></BookgDt></Ntry>";
            string sDatei = Datei("storno.xml", "<?xml version=\"1.0\"?><Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.053.001.02\"><BkToCstmrStmt><Stmt>" +
                "<Acct><Id><IBAN>DE02999999990001234567</IBAN></Id></Acct>" + string.Format(sNtry, "10.00", "CRDT", 1) + string.Format(sNtry, "4.00", "DBIT", 2) +
                "</Stmt></BkToCstmrStmt></Document>");
            Laden("CAMT\t0\t5\t8\0CAMT\t" + sDatei + "\t1\t0\t0\t0\t\t\t\t\t");

            Assert.True(clsImport.Lesen(new List<string> { sDatei }, null));
            Assert.Equal(2, clsImport.SchreibeUmsaetze(mDB, 5, false));
            Assert.Equal("10,00", Wert("SELECT * FROM Umsätze WHERE Buchungsdatum = '20240201'", "Betrag"));
            Assert.Equal("1", Wert("SELECT * FROM Umsätze WHERE Buchungsdatum = '20240201'", "Einnahme"));
            Assert.Equal("-4,00", Wert("SELECT * FROM Umsätze WHERE Buchungsdatum = '20240202'", "Betrag"));
        }

        [Fact]
        public void MT940_und_CAMT_tragen_den_Saldo_nach_jedem_Umsatz()
        {
            string sDatei = Datei("auszug.sta", MT940);
            Laden("MT940\t0\t5\t4\0MT940\t" + sDatei + "\t1\t0\t0\t0\t\t\t\t\t");
            Assert.True(clsImport.Lesen(new List<string> { sDatei }, null));
            clsImport.SchreibeUmsaetze(mDB, 5, false);

            string sBal = "<Bal><Tp><CdOrPrtry><Cd>{0}</Cd></CdOrPrtry></Tp><Amt Ccy=\"EUR\">{1}</Amt><CdtDbtInd>CRDT</CdtDbtInd><Dt><Dt>2024-02-02</Dt></Dt></Bal>";
            string sNtry = "<Ntry><Amt Ccy=\"EUR\">{0}</Amt><CdtDbtInd>{1}</CdtDbtInd><BookgDt><Dt>2024-02-0{2}</Dt></BookgDt></Ntry>";
            sDatei = Datei("auszug.xml", "<?xml version=\"1.0\"?><Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.053.001.02\"><BkToCstmrStmt><Stmt>" +
                "<Acct><Id><IBAN>DE02999999990001234567</IBAN></Id></Acct>" + string.Format(sBal, "OPBD", "200.00") + string.Format(sBal, "CLBD", "230.00") +
                string.Format(sNtry, "50.00", "CRDT", 1) + string.Format(sNtry, "20.00", "DBIT", 2) + "</Stmt></BkToCstmrStmt></Document>");
            Laden("CAMT\t0\t5\t8\0CAMT\t" + sDatei + "\t1\t0\t0\t0\t\t\t\t\t");
            Assert.True(clsImport.Lesen(new List<string> { sDatei }, null));
            clsImport.SchreibeUmsaetze(mDB, 5, false);

            string sSql = "SELECT * FROM Umsätze WHERE Betrag = '{0}'";
            // MT940 balances run from the opening 1000,00: minus 12,34 gives 987,66, and plus
            // 100,00 gives 1087,66.
            Assert.Equal("987,66", Wert(string.Format(sSql, "-12,34"), "SaldoNach"));
            Assert.Equal("1087,66", Wert(string.Format(sSql, "100,00"), "SaldoNach"));
            // CAMT balances run from OPBD 200,00: plus 50,00 gives 250,00, and minus 20,00 gives
            // 230,00, which equals CLBD.
            Assert.Equal("250,00", Wert(string.Format(sSql, "50,00"), "SaldoNach"));
            Assert.Equal("230,00", Wert(string.Format(sSql, "-20,00"), "SaldoNach"));
        }

        [Fact]
        public void Fehlerhafte_Datei_wird_gemeldet_und_nicht_importiert()
        {
            // Only the second :61: gets an invalid date. Lesen still rejects the whole file,
            // reports the tag in gsInfo and leaves gUmsaetze null, so nothing is written.
            string sDatei = Datei("kaputt.sta", MT940.Replace(":61:240103C100,NTRFNONREF", ":61:2401XXC100,NTRFNONREF"));
            Laden("MT940\t0\t5\t4\0MT940\t" + sDatei + "\t0\t0\t0\t0\t\t\t\t\t");

            Assert.False(clsImport.Lesen(new List<string> { Global.gDateiname }, null));
            Assert.Contains(":61:", Global.gsInfo);
            Assert.Null(Global.gUmsaetze);
            Assert.Equal("0", Wert("SELECT COUNT(*) AS n FROM Umsätze", "n"));
        }

        [Fact]
        public void Mandate_ergaenzen_Empfaenger_mit_gleicher_Kontonummer()
        {
            mDB.Execute("INSERT INTO Empfänger (ID, Name, KontoNummer) VALUES (1, 'Kunde 1', 'DE02120300000000202051')");
            // With zero header lines both CSV lines are read as data.
            clsProfil p = new clsProfil(Global.eImport.Mandat) { Kopfzeilen = 0 };
            string sDatei = Datei("mandate.csv", "Kunde 1;DE02120300000000202051;MAND-1;15.01.2023\nKunde 2;DE02120300000000202052;MAND-2;16.01.2023\n");
            Laden("Mandate\t2\t\t1\0CSV\t" + sDatei + "\t1\t0");

            Assert.True(clsImport.Lesen(new List<string> { sDatei }, p));
            // The first mandate is added to the existing payee with the same account number; the
            // second is found afterwards by its account number. Both count, giving 2, and the date
            // 15.01.2023 is stored as 20230115.
            Assert.Equal(2, clsImport.SchreibeListe(mDB, 0));

            Assert.Equal("MAND-1", Wert("SELECT * FROM Empfänger WHERE ID = 1", "Mandatsref"));
            Assert.Equal("20230115", Wert("SELECT * FROM Empfänger WHERE ID = 1", "Datum"));
            Assert.Equal("MAND-2", Wert("SELECT * FROM Empfänger WHERE KontoNummer = 'DE02120300000000202052'", "Mandatsref"));
        }

        [Fact]
        public void QIF_und_OFX_lesen_Datum_Betrag_und_Texte()
        {
            // The QIF date is month/day/year, and "-1,234.56" uses a comma for thousands; both are
            // converted to the stored forms 20240131 and -1234,56.
            MibelixUmsatz q = new MibelixQIF("!Type:Bank\nD01/31/2024\nT-1,234.56\nPMiete\nMJanuar\n^\n").Umsaetze[0];
            Assert.Equal("20240131", q.Buchungsdatum);
            Assert.Equal("-1234,56", q.Betrag.Wert);
            Assert.Equal("Miete", q.Name.GetFirst());

            // OFX tags here are not closed. The test expects the date part of DTPOSTED, TRNAMT in
            // comma notation, MEMO as the purpose, ACCTID as the account number and BALAMT as the
            // closing balance.
            MibelixOFX ofx = new MibelixOFX("OFXHEADER:100\n<OFX><BANKMSGSRSV1><STMTTRNRS><STMTRS><CURDEF>EUR\n<BANKACCTFROM><BANKID>99012345\n<ACCTID>1234567\n</BANKACCTFROM><BANKTRANLIST>\n" +
                "<STMTTRN><TRNTYPE>DEBIT\n<DTPOSTED>20240105120000\n<TRNAMT>-9.99\n<FITID>F1\n<NAME>Shop\n<MEMO>Bestellung\n</STMTTRN>\n</BANKTRANLIST>" +
                "<LEDGERBAL><BALAMT>90.01\n<DTASOF>20240105\n</LEDGERBAL></STMTRS></STMTTRNRS></BANKMSGSRSV1></OFX>");
            MibelixUmsatz o = ofx.Umsaetze[0];
            Assert.Equal("20240105", o.Buchungsdatum);
            Assert.Equal("-9,99", o.Betrag.Wert);
            Assert.Equal("Bestellung", o.VWZ.GetFirst());
            Assert.Equal("1234567", o.Konto.Nummer);
            Assert.Equal("90,01", o.SchlussSaldo.Wert);
        }
    }
}

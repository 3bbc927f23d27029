/*
 * Drives the send path without windows. The HBCI core talks to a local BankServer loaded from a
 * per-test copy of bank.json, and clsResult writes the answers into a per-test copy of the empty
 * HbLeer9.new database. The tests also build SEPA pain messages and parse them back, move MultiPay
 * terms forward, and pass a PayPal order through MibelixNet. Tests set the shared statics
 * SendGlobal.Db, Hb, Konten and BankId; Dispose clears Db and Hb, and finally blocks clear Konten
 * and BankId after the calls that need them. Rueckruf answers the core's TAN requests through Tan,
 * which computes them from the first customer's TAN medium in the bank file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Bank;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Send;
using Mibelix.Syleno.Send.Classes;
using MibelixHbParser9;
using TorroTo;
using Xunit;
using HbciElements = Mibelix.Syleno.Hbci.Elements;
using SendGlobal = Mibelix.Syleno.Send.Global;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Part 015 ohne Fenster: der alte Kern (stubs/TorroTo) gegen die Stand-in-Bank mit der
    /// Auswertung in clsResult, die SEPA-Nachrichten, die Termine der MultiPay-Zahlungen.
    /// Jeder Test hat seine Kopie von HbLeer9.new und der Bankdaten.
    /// </summary>
    [Collection("FinTS-Bank")]
    public class SendTests : IDisposable
    {
        /// <summary>
        /// A folder per test instance, so each test starts with an unchanged database and bank
        /// file.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "SendTests_" + Guid.NewGuid().ToString("N"));
        private readonly string mDaten;
        private readonly BankServer mBank = new BankServer();
        /// <summary>
        /// The open test database, also published as SendGlobal.Db for the code under test.
        /// </summary>
        private readonly Connection mDb;

        public SendTests()
        {
            Directory.CreateDirectory(mDir);
            mDaten = Path.Combine(mDir, "bank.json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "bank.json"), mDaten);
            string db = Path.Combine(mDir, "test.alfdb9");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FixData", "HbLeer9.new"), db);
            mDb = new Connection(db, "");
            SendGlobal.Db = mDb;
            // Port 0 asks the system for a free port; closing the listener hands it to BankServer,
            // which must run before Kern reads mBank.Url.
            TcpListener frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            int port = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();
            mBank.Start(port, mDaten);
            // The core's application data folder, with trailing separator, points into the
            // temporary folder, so its files are deleted with it.
            Globals.PathAppData = mDir + Path.DirectorySeparatorChar;
        }

        public void Dispose()
        {
            // The order matters: the server is stopped and the database closed before the folder
            // holding both files is deleted, and the statics are cleared so no later test sees
            // this instance's objects.
            mBank.Stop();
            mDb.Close();
            SendGlobal.Db = null;
            SendGlobal.Hb = null;
            Directory.Delete(mDir, true);
        }

        /// <summary>Der Kern mit Annas Zugang; TAN-Rückrufe beantwortet ihr TAN-Generator (Startcode plus Geheimnis).</summary>
        private MibelixHbci Kern()
        {
            // Login, customer ID and PIN must match the customer in the bank file whose TAN medium
            // Tan reads (Kunden[0]).
            MibelixHbci hb = new MibelixHbci();
            hb.User.BLZOnline = "99012345";
            hb.User.IPAddress = mBank.Url;
            hb.User.Benutzer = "anna1";
            hb.User.KundenId = "anna1";
            hb.User.PIN = "12345";
            hb.User.SecModus = TorroTo.HbSecModus.HB_HBCI_PIN_TAN;
            hb.User.HbciVersion = 300;
            hb.User.TANVerfahren = "912";
            // Der Rückruf-Typ trägt TypeIdentifier (COM-Einbettung) und lässt sich hier nicht nennen.
            EventInfo ev = typeof(MibelixHbci).GetEvent("Callback");
            // The handler is bound to this test instance by method name, so callbacks land in this
            // test's mTexte and Rueckruf.
            ev.AddEventHandler(hb, Delegate.CreateDelegate(ev.EventHandlerType, this, nameof(Rueckruf)));
            // Rueckruf finds the request through SendGlobal.Hb, so the newest core must be
            // published here; a later Kern call replaces it.
            SendGlobal.Hb = hb;
            return hb;
        }

        /// <summary>Die Texte, die der Kern über den Rückruf meldet (Art 1).</summary>
        private readonly List<string> mTexte = new List<string>();

        private void Rueckruf(ref int art, ref int wert, ref string text)
        {
            // Kind 1 collects texts for the assertions. Kind 5 asks for a TAN, which goes on the
            // request being sent, found by RequestSendNr. All other kinds are ignored.
            if (art == 1) mTexte.Add(text);
            if (art != 5) return;
            SendGlobal.Hb.Request[SendGlobal.Hb.RequestSendNr()].TAN = Tan(text);
        }

        /// <summary>Die TAN von Annas TAN-Generator zum Startcode der Challenge.</summary>
        private string Tan(string challenge)
        {
            // The challenge must contain Startcode followed by digits; otherwise the group is
            // empty and long.Parse throws.
            long start = long.Parse(Regex.Match(challenge, @"Startcode (\d+)").Groups[1].Value);
            // The bank file is loaded again on every call, so the TAN follows the medium's current
            // state on disk.
            return BankDaten.Laden(mDaten).Kunden[0].TanMedien[0].Tan(start);
        }

        /// <summary>Annas Zugang als BankDaten 3 mit gespeicherter PIN, gelesen wie für die Dialoge des Kerns 014 (clsDbNeu).</summary>
        private MibelixZugang ZugangAnlegen()
        {
            // Bank row 3 is the one HbSetZugangByID reads; the address and the security mode go in
            // as @p0 and @p1.
            mDb.Execute("INSERT INTO BankDaten (ID, Bankleitzahl, BankName, Benutzerkennung, KundenID, PIN, Kommunikationsadresse, HBCIVersion, Sicherheitsmodus, TANVerfahren) "
                + "VALUES (3, '99012345', 'Stand-in-Bank', 'anna1', 'anna1', '12345', @p0, 300, @p1, '912')", mBank.Url, (int)Mibelix.Syleno.Procs.HbSecModus.PinTan);
            MibelixZugang zugang = new MibelixZugang();
            try
            {
                Assert.True(clsDbNeu.HbSetZugangByID(zugang, new clsBank { BankID = 3 }, true));
            }
            finally
            {
                // BankId goes back to 0 even when the assertion fails, so the shared value does
                // not leak into the next test.
                SendGlobal.BankId = 0;
            }
            return zugang;
        }

        [Fact]
        public void Falsche_PIN_meldet_die_Nachricht_der_Bank()
        {
            MibelixHbci hb = Kern();
            hb.User.PIN = "00000";
            // Init fails on the wrong PIN; the core's error code and a text sent through callback
            // kind 1 both carry 9942.
            Assert.False(hb.Init(true));
            Assert.Equal(9942, hb.Fehler.Code);
            Assert.Contains("9942 PIN falsch.", mTexte);
        }

        [Fact]
        public void Geaenderte_PIN_gilt_fuer_den_naechsten_Abruf()
        {
            // wie die Einrichtung: der erste Dialog bringt die BPD
            Assert.True(Kern().Init(true));
            MibelixZugang zugang = ZugangAnlegen();
            // This dialog asks for its TAN through EnterTAN rather than through the core's
            // callback, so the handler computes it from the challenge directly.
            MibelixDialogPinAendern dlg = new MibelixDialogPinAendern(zugang);
            dlg.EnterTAN += (daten, tv, typ, challenge, hhd, karte, grafik) => Tan(challenge);
            dlg.Send("67890");

            // Send stores the new PIN in the access object; a new core logging on with it shows
            // the bank accepted the change.
            Assert.Equal("67890", zugang.PIN);
            MibelixHbci hb = Kern();
            hb.User.PIN = zugang.PIN;
            Assert.True(hb.Init(true));
        }

        [Fact]
        public void Lastschrift_widersprechen_bucht_den_Betrag_zurueck()
        {
            // Account row 7 must exist because FillHKDSW below is called for account 7.
            KontoAnlegen();
            MibelixHbci hb = Kern();
            Assert.True(hb.Init(true));
            MibelixKonto konto = new MibelixKonto { Nummer = "1234567890", BLZ = "99012345", IBAN = "DE66990123451234567890", BIC = "STNDDE90XXX" };
            MibelixZugang zugang = ZugangAnlegen();
            MibelixDialogLastWiderspruch lt = new MibelixDialogLastWiderspruch(zugang, konto);
            lt.SendGetBestand();
            Assert.True(lt.Status >= MibelixHbciStatus.Warning);
            // wie frmBestandLast die Lastschriften liest und MakeHKDSW den Auftrag schreibt
            MibelixSegment ls = lt.Auftraege[1].AntwortSegmente.Single(x => x.GetValue(HbciElements.RgltName) == "Stadtwerke Musterstadt");
            Assert.Equal("N", ls.GetValue(HbciElements.EC));
            // The order row copies account, bank code, name, amount, currency, purpose and order
            // ID from that debit, with KontoID 7 matching the account row.
            mDb.Execute("INSERT INTO Aufträge (ID, Typ, Status, KontoID, Kennung, EmpfKonto, EmpfBLZ, Name, Betrag, Währung, VWZ, AuftragsID) VALUES (1, 0, 1, 7, 'HKDSW', @p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                ls.GetValue(HbciElements.Gegenkonto, SubElements.GegenktoKto), ls.GetValue(HbciElements.Gegenkonto, SubElements.GegenktoBlz), ls.GetValue(HbciElements.RgltName),
                ls.GetValue(HbciElements.Betrag, SubElements.BetragWert), ls.GetValue(HbciElements.Betrag, SubElements.BetragWhg), ls.GetValue(HbciElements.Zweck), ls.GetValue(HbciElements.AutraegeId));

            SendGlobal.Konten = new Mibelix.Syleno.Procs.MibelixKonten(mDb);
            try
            {
                using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 1", mDb))
                {
                    // FillHKDSW is private and static, so reflection calls it with bank 3, account
                    // 7 and the record set on row 1; it must return 1. SendGlobal.Konten is set
                    // only around this call.
                    Assert.Equal(1, typeof(clsSendHbci).GetMethod("FillHKDSW", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { 3, 7, rs }));
                }
            }
            finally
            {
                SendGlobal.Konten = null;
            }
            hb.Send();

            // The objection is request 1 of this core and must come back as HbSuccess.
            Assert.Equal(HbStatus.HbSuccess, hb.Request[1].Status);
            // The bank file now ends with the debit's amount with the opposite sign and the same
            // name; a debit of -45,90, for example, is followed by +45,90.
            List<Buchung> buchungen = BankDaten.Laden(mDaten).KontoMitIban("DE66990123451234567890").Buchungen;
            Buchung lastschrift = buchungen.Single(b => b.Name == "Stadtwerke Musterstadt" && b.Betrag < 0);
            Assert.Equal(-lastschrift.Betrag, buchungen.Last().Betrag);
            Assert.Equal(lastschrift.Name, buchungen.Last().Name);
            // A fresh fetch must now show J in EC for the same debit.
            lt = new MibelixDialogLastWiderspruch(zugang, konto);
            lt.SendGetBestand();
            Assert.Equal("J", lt.Auftraege[1].AntwortSegmente.Single(x => x.GetValue(HbciElements.RgltName) == "Stadtwerke Musterstadt").GetValue(HbciElements.EC));
        }

        [Fact]
        public void Dauerauftrag_einrichten_und_den_Bestand_in_die_Datenbank_lesen()
        {
            MibelixHbci hb = Kern();
            Assert.True(hb.Init(true));
            clsAuftragsDaten d = hb.Auftrag.Daten;
            d.Konto.Nummer = "1234567890";
            d.Konto.BLZ = "99012345";
            d.Konto.IBAN = "DE66990123451234567890";
            d.Konto.BIC = "STNDDE90XXX";
            d.Name.set_Item(1, "Anna Beispiel");
            // The counterpart's IBAN and BIC go into Nummer and BLZ.
            d.GegenKonto.Nummer = "DE19990543211000000002";
            d.GegenKonto.BLZ = "GEGNDE90XXX";
            d.GegenName.set_Item(0, "Hausverwaltung Nord");
            d.Betrag.set_Wert("850,00");
            d.Betrag.set_Währung("EUR");
            d.Vwz.set_Item(0, "Miete Whg. 3");
            d.ErstmalsAusf = "20250201";
            d.ZeitEinheit = "M";
            d.Turnus = "1";
            d.AusfTag = "1";
            // SetIt with ID -7 adds the standing order as request 1, and SetGVSEPABestand adds the
            // fetch of standing orders as request 2; both are evaluated by these numbers below.
            Assert.Equal(1, hb.Auftrag.SetIt(-7, "HKCDE"));
            Assert.Equal(2, hb.Bestand.SetGVSEPABestand("HKCDB", -7, false, "DE66990123451234567890", "STNDDE90XXX", "1234567890:99012345"));
            hb.Send();

            bool fehler = false;
            using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = 0", mDb))
            {
                // fehler is passed by ref and is set when an evaluation fails; here both calls
                // succeed and it stays false.
                Assert.True(clsResult.RequestAntwortAuswerten(1, rs, ref fehler));
                Assert.True(clsResult.RequestAntwortAuswerten(2, rs, ref fehler));
            }
            Assert.False(fehler);
            using (RecordSet b = new RecordSet("SELECT * FROM Bestand", mDb))
            {
                // Only the fetched standing order lands in Bestand, as HICDB with KontoID 7 taken
                // from the ID -7, and with the AuftragsID the bank stored.
                Assert.Equal(1, b.RecordCount);
                Assert.Equal("HICDB", b.GetValue("Kennung"));
                Assert.Equal(7, b.GetLong("KontoID"));
                Assert.Equal("DE19990543211000000002", b.GetValue("EmpfKonto"));
                Assert.Equal("Hausverwaltung Nord", b.GetValue("Name"));
                Assert.Equal("850,00", b.GetValue("Betrag"));
                Assert.Equal("Miete Whg. 3", b.GetValue("VWZ"));
                Assert.Equal("20250201", b.GetValue("Erstmals"));
                Assert.Equal("M", b.GetValue("ZeitEinheit"));
                Assert.Equal(1, b.GetLong("Turnus"));
                Assert.Equal(1, b.GetLong("AusfTag"));
                Assert.Equal(BankDaten.Laden(mDaten).Kunden[0].Konten[0].Dauerauftraege.Single().AuftragsId, b.GetValue("AuftragsID"));
            }
        }

        [Fact]
        public void Abgelehnter_Abruf_bleibt_ohne_Daten_und_meldet_den_Fehler()
        {
            MibelixHbci hb = Kern();
            Assert.True(hb.Init(true));
            // Ein Konto, das Anna nicht hat.
            Assert.Equal(1, hb.Bestand.SetGVSEPABestand("HKCDB", -3, false, "DE02990123459999999999", "STNDDE90XXX", "9999999999:99012345"));
            hb.Send();

            bool fehler = false;
            using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = 0", mDb))
            {
                // Evaluating the rejected request returns false and sets fehler; the request keeps
                // the bank's code 9010, and nothing reaches Bestand.
                Assert.False(clsResult.RequestAntwortAuswerten(1, rs, ref fehler));
            }
            Assert.True(fehler);
            Assert.Equal(HbStatus.HbError, hb.Request[1].Status);
            Assert.Equal(9010, hb.Request[1].Code);
            using (RecordSet b = new RecordSet("SELECT * FROM Bestand", mDb))
            {
                Assert.Equal(0, b.RecordCount);
            }
        }

        [Fact]
        public void Einzelueberweisung_als_pain_001_001_09()
        {
            MibelixAuftrag a = new MibelixAuftrag { Kennung = "HKCCS", AuftragGeber = "Anna Beispiel", Empfaenger = "Hausverwaltung Nord",
                Verwendungszweck = "Miete", AusfDatum = "20250301", EndToEndID = "E2E-1" };
            a.Konto.IBAN = "DE66990123451234567890";
            a.Konto.BIC = "STNDDE90XXX";
            // Wie clsSendHbciNeu.FillSepaEinzelAuftrag ihn füllt: IBAN und BIC des Empfängers in Nummer und BLZ.
            a.GegenKonto.Nummer = "DE19990543211000000002";
            a.GegenKonto.BLZ = "GEGNDE90XXX";
            // The amount uses a thousands dot and a decimal comma; the XML must carry 1234.50, and
            // the execution date is written as yyyy-MM-dd.
            a.Betrag.Wert = "1.234,50";
            a.Betrag.Waehrung = "EUR";

            XDocument x = XDocument.Parse(clsPainTest.GeneriereSepaXmlEinzel(a, "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09"));
            XNamespace ns = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09";
            // The message has one PmtInf under CstmrCdtTrfInitn; debtor BIC, creditor BIC and
            // IBAN, and the end-to-end ID are read from it.
            XElement pmt = x.Root.Element(ns + "CstmrCdtTrfInitn").Element(ns + "PmtInf");
            Assert.Equal("TRF", pmt.Element(ns + "PmtMtd").Value);
            Assert.Equal("2025-03-01", pmt.Element(ns + "ReqdExctnDt").Element(ns + "Dt").Value);
            Assert.Equal("STNDDE90XXX", pmt.Element(ns + "DbtrAgt").Descendants(ns + "BICFI").Single().Value);
            XElement tx = pmt.Element(ns + "CdtTrfTxInf");
            Assert.Equal("1234.50", tx.Descendants(ns + "InstdAmt").Single().Value);
            Assert.Equal("GEGNDE90XXX", tx.Element(ns + "CdtrAgt").Descendants(ns + "BICFI").Single().Value);
            Assert.Equal("DE19990543211000000002", tx.Element(ns + "CdtrAcct").Descendants(ns + "IBAN").Single().Value);
            Assert.Equal("E2E-1", tx.Descendants(ns + "EndToEndId").Single().Value);
        }

        [Fact]
        public void Sammellastschrift_als_pain_008_001_08()
        {
            KontoAnlegen();
            mDb.Execute("UPDATE Konten SET Name = 'Verein' WHERE ID = 7");
            mDb.Execute("INSERT INTO Sammelaufträge (ID, KontoID, Kennung, GläubigerID, AusfDatum, Sequenz, RefNr) VALUES (5, 7, 'HKDME', 'DE98ZZZ09999999999', '20250305', 'RCUR', 'REF-5')");
            // MandatsRef holds the mandate ID and the signature date separated by a tab (char(9));
            // the XML splits it into MndtId and DtOfSgntr, with the date as yyyy-MM-dd.
            mDb.Execute("INSERT INTO SammelEinzel (ID, SammelID, Konto_Empf, BLZ_Empf, Name, Betrag, Währung, Vwz, MandatsRef, EndToEndId) VALUES "
                + "(1, 5, 'DE19990543211000000002', 'GEGNDE90XXX', 'Mitglied Eins', '10,00', 'EUR', 'Beitrag %JAHR%', 'M-1' || char(9) || '20240101', 'E2E-1'), "
                + "(2, 5, 'DE89990543211000000003', 'GEGNDE90XXX', 'Mitglied Zwei', '2,55', 'EUR', 'Beitrag', 'M-2' || char(9) || '20240102', 'E2E-2')");
            SendGlobal.Konten = new Mibelix.Syleno.Procs.MibelixKonten(mDb);
            try
            {
                // Collection 5 on account 7 is read from the database, so SendGlobal.Konten must
                // be set. NbOfTxs counts the two items, and CtrlSum adds them: 10,00 + 2,55 =
                // 12.55.
                XDocument x = XDocument.Parse(clsPainTest.GeneriereSepaXmlSammel(5, 7, "pain.008.001.08"));
                XNamespace ns = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08";
                XElement pmt = x.Root.Element(ns + "CstmrDrctDbtInitn").Element(ns + "PmtInf");
                Assert.Equal("DD", pmt.Element(ns + "PmtMtd").Value);
                Assert.Equal("2", pmt.Element(ns + "NbOfTxs").Value);
                Assert.Equal("12.55", pmt.Element(ns + "CtrlSum").Value);
                Assert.Equal("2025-03-05", pmt.Element(ns + "ReqdColltnDt").Value);
                Assert.Equal("RCUR", pmt.Descendants(ns + "SeqTp").Single().Value);
                Assert.Equal("DE66990123451234567890", pmt.Element(ns + "CdtrAcct").Descendants(ns + "IBAN").Single().Value);
                Assert.Equal("DE98ZZZ09999999999", pmt.Element(ns + "CdtrSchmeId").Descendants(ns + "Id").Last().Value);
                XElement[] tx = pmt.Elements(ns + "DrctDbtTxInf").ToArray();
                Assert.Equal(new[] { "M-1", "M-2" }, tx.Select(t => t.Descendants(ns + "MndtId").Single().Value));
                Assert.Equal(new[] { "2024-01-01", "2024-01-02" }, tx.Select(t => t.Descendants(ns + "DtOfSgntr").Single().Value));
                Assert.Equal(new[] { "E2E-1", "E2E-2" }, tx.Select(t => t.Descendants(ns + "EndToEndId").Single().Value));
                Assert.Equal(new[] { "DE19990543211000000002", "DE89990543211000000003" }, tx.Select(t => t.Element(ns + "DbtrAcct").Descendants(ns + "IBAN").Single().Value));
                // Der Platzhalter %JAHR% im Verwendungszweck wird beim Senden ersetzt.
                Assert.Equal("Beitrag " + DateTime.Today.Year, tx[0].Descendants(ns + "Ustrd").Single().Value);
            }
            finally
            {
                SendGlobal.Konten = null;
            }

            // Eine leere Sammlung ergibt keine Nachricht.
            Assert.Equal("", new MibelixSepa().GenerateXMLSammel("pain.008.001.08", true));
        }

        [Fact]
        public void Naechster_Termin_der_MultiPay_Zahlungen_je_Turnus()
        {
            // Turnus: Monate (1-6, 9, 12), 13 vierwöchentlich, 26 zweiwöchentlich, 52 wöchentlich; 7 kennt die Rechnung nicht.
            int[] turnus = { 1, 2, 3, 4, 5, 6, 9, 12, 13, 26, 52, 7 };
            // Every row gets the same next term and last date and belongs to collection 5, which
            // MultiPayNachSend(5) then processes.
            for (int i = 0; i < turnus.Length; i++)
            {
                mDb.Execute("INSERT INTO Zahlungen (ID, SammelID, Turnus, NextTermin, Zuletzt) VALUES (@p0, 5, @p1, '20250110', '20250315')", i + 1, turnus[i]);
            }
            clsSammel.MultiPayNachSend(5);

            // The expected values follow one rule: the old next term is stepped by its turnus
            // until it lies past Zuletzt. Turnus 1 takes three monthly steps, turnus 2 two steps
            // of two months, turnus 13 three 28-day steps, and turnus 52 ten weekly steps. The
            // unknown turnus 7 gets Zuletzt itself.
            string[] erwartet = { "20250410", "20250510", "20250410", "20250510", "20250610", "20250710", "20251010", "20260110",
                "20250404", "20250321", "20250321", "20250315" };
            using (RecordSet rs = new RecordSet("SELECT * FROM Zahlungen ORDER BY ID", mDb))
            {
                // Assert.Equal enumerates the lambda inside the using block, one row per ID in
                // order, and each row must also have SammelID set back to 0.
                Assert.Equal(erwartet, Enumerable.Range(0, turnus.Length).Select(i =>
                {
                    string t = rs.GetValue("NextTermin");
                    Assert.Equal(0, rs.GetLong("SammelID"));
                    rs.MoveNext();
                    return t;
                }));
            }
        }

        [Fact]
        public void PayPal_Auftrag_erreicht_MibelixNet_und_wird_abgelehnt()
        {
            // PayPal account 3 without a bank, and one transfer order on it in status 1.
            mDb.Execute("INSERT INTO Konten (ID, Nr, KontoName, KontoNummer, KontoTyp, BankID) VALUES (3, 1, 'PayPal', 'anna@example.org', @p0, 0)",
                (int)Mibelix.Syleno.Procs.mibelixKontoTyp.PayPal);
            mDb.Execute("INSERT INTO Aufträge (ID, KontoID, Typ, Status, Kennung, Name, Betrag, Währung, VWZ) VALUES (1, 3, 0, 1, 'HKCCS', 'Bernd Muster', '12,50', 'EUR', 'Buch')");
            SendGlobal.Konten = new Mibelix.Syleno.Procs.MibelixKonten(mDb);

            // The send run's banks: the PayPal account is one, and SendeBanken hands it to MibelixNet (clsEbics.SendEbics).
            SendGlobal.BankSend = clsSend.SammleBanken(1, out _);
            clsEbics.CountEbicsAndPayPal();
            Assert.Equal(1, clsEbics.PayPalCount);

            // MibelixNet.Send groups the PayPal accounts and sends their orders through clsPayPal.
            new Mibelix.Syleno.NetClient.MibelixNet(mDb);
            Mibelix.Syleno.NetClient.clsBankDaten paypal = new Mibelix.Syleno.NetClient.clsBankDaten { Modus = Mibelix.Syleno.Procs.HbSecModus.HbPayPal };
            paypal.Konten.AddRange(new Mibelix.Syleno.NetClient.clsKonten(mDb, false, false));
            // PayPalSend gets PayPal bank data holding the accounts read from the database, and it
            // must return false.
            Assert.False(Mibelix.Syleno.NetClient.clsPayPal.PayPalSend(paypal, 1, new Mibelix.Syleno.NetClient.clsBanken { paypal }));

            using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 1", mDb))
            {
                // The rejection is stored on the order: Typ stays 0, Status becomes 3, and ErrText
                // holds Dienst.ABGELEHNT.
                Assert.Equal(0, rs.GetLong("Typ"));
                Assert.Equal(3, rs.GetLong("Status"));
                Assert.Equal(Mibelix.PayPal.Dienst.ABGELEHNT, rs.GetValue("ErrText"));
            }
        }

        /// <summary>Annas Girokonto als Konto 7 der Datenbank; der Kern fragt mit Auftrags-ID -7 (ohne Auftrag, Konto 7).</summary>
        private void KontoAnlegen()
        {
            // These are the number, bank code, IBAN and BIC that the tests pass to the core and
            // the dialogs for account 7.
            mDb.Execute("INSERT INTO Konten (ID, Nr, KontoNummer, BLZ_Konto, IBAN, BIC, KontoWährung) VALUES (7, 1, '1234567890', '99012345', 'DE66990123451234567890', 'STNDDE90XXX', 'EUR')");
        }

        private string[] Umsaetze()
        {
            // Rows are ordered by booking date, then ID, and each becomes
            // KontoID;date;amount;name;purpose. ToArray runs before the using block closes the
            // record set, and the lambda moves the cursor on once per row.
            using (RecordSet u = new RecordSet("SELECT * FROM Umsätze ORDER BY Buchungsdatum, ID", mDb))
            {
                return Enumerable.Range(0, u.RecordCount).Select(i =>
                {
                    string t = u.GetLong("KontoID") + ";" + u.GetValue("Buchungsdatum") + ";" + u.GetValue("Betrag") + ";" + u.GetValue("Name") + ";" + u.GetValue("Vwz");
                    u.MoveNext();
                    return t;
                }).ToArray();
            }
        }

        /// <summary>
        /// The four bookings of account 7, in the form Umsaetze returns them; the MT940 and the
        /// CAMT test must both produce exactly these rows.
        /// </summary>
        private static readonly string[] AnnasBuchungen =
        {
            "7;20250102;2350,00;Arbeitgeber GmbH;Gehalt Januar 2025",
            "7;20250103;-850,00;Hausverwaltung Nord;Miete Januar Whg. 3",
            "7;20250110;-45,90;Stadtwerke Musterstadt;Abschlag Strom Kd-Nr 4711",
            "7;20250115;-62,49;Lebensmittel Markt;Einkauf vom 14.01.",
        };

        [Fact]
        public void Saldo_und_MT940_Umsaetze_in_die_Datenbank_lesen()
        {
            KontoAnlegen();
            MibelixHbci hb = Kern();
            Assert.True(hb.Init(true));
            // The balance becomes request 1 and the turnover fetch request 2; the last argument is
            // false here and true in the CAMT test, which then sends HKCAZ.
            Assert.Equal(1, hb.Saldo.SetItSEPA(-7, "1234567890", "99012345", "EUR", "DE66990123451234567890", "STNDDE90XXX", ""));
            Assert.Equal(2, hb.Umsatz.SetItSEPA(-7, "1234567890", "99012345", "EUR", "DE66990123451234567890", "STNDDE90XXX", "", false));
            hb.Send();

            bool fehler = false;
            using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = 0", mDb))
            {
                Assert.True(clsResult.RequestAntwortAuswerten(1, rs, ref fehler));
                Assert.True(clsResult.RequestAntwortAuswerten(2, rs, ref fehler));
            }
            Assert.False(fehler);
            using (RecordSet k = new RecordSet("SELECT * FROM Konten WHERE ID = 7", mDb))
            {
                // Anfangssaldo 1500 und die vier Buchungen der Stand-in-Bank.
                Assert.Equal("2891,61", k.GetValue("Saldo"));
                Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), k.GetValue("SaldoDatum"));
                Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), k.GetValue("SaldoAbruf"));
            }
            Assert.Equal(AnnasBuchungen, Umsaetze());

            // Ein zweiter Abruf bringt dieselben Buchungen und legt keine doppelt an.
            hb = Kern();
            // The new core sends only the turnover fetch, now request 1; the unchanged four rows
            // show that bookings already stored are not added again.
            Assert.True(hb.Init(true));
            Assert.Equal(1, hb.Umsatz.SetItSEPA(-7, "1234567890", "99012345", "EUR", "DE66990123451234567890", "STNDDE90XXX", "", false));
            hb.Send();
            using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = 0", mDb))
            {
                Assert.True(clsResult.RequestAntwortAuswerten(1, rs, ref fehler));
            }
            Assert.Equal(AnnasBuchungen, Umsaetze());
        }

        [Fact]
        public void CAMT_Umsaetze_in_die_Datenbank_lesen()
        {
            KontoAnlegen();
            MibelixHbci hb = Kern();
            Assert.True(hb.Init(true));
            Assert.Equal(1, hb.Umsatz.SetItSEPA(-7, "1234567890", "99012345", "EUR", "DE66990123451234567890", "STNDDE90XXX", "", true));
            hb.Send();
            Assert.Equal("HKCAZ", hb.Request[1].Kennung);

            bool fehler = false;
            using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = 0", mDb))
            {
                Assert.True(clsResult.RequestAntwortAuswerten(1, rs, ref fehler));
            }
            Assert.False(fehler);
            Assert.Equal(AnnasBuchungen, Umsaetze());
            using (RecordSet k = new RecordSet("SELECT * FROM Konten WHERE ID = 7", mDb))
            {
                // The evaluation also records today as the account's UmsStand.
                Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), k.GetValue("UmsStand"));
            }
        }

        [Fact]
        public void Neue_Konten_aus_der_UPD_werden_angelegt()
        {
            // The bank row has no KundenID yet; after NeueUPD it holds the customer ID.
            mDb.Execute("INSERT INTO BankDaten (ID, Bankleitzahl, BankName, Benutzerkennung) VALUES (3, '99012345', 'Stand-in-Bank', 'anna1')");
            MibelixHbci hb = Kern();
            Assert.True(hb.Init(true));
            // The new accounts take their BankID from SendGlobal.BankId, so it is set before the
            // call and reset in finally.
            SendGlobal.BankId = 3;
            try
            {
                // The first call creates both accounts of the UPD and returns true. Sorted by
                // number, the first is the giro account, with KontoTyp 1, OnlineKonto -1 and HKSAL
                // among its GVs.
                Assert.True(clsParamsNeu.NeueUPD(hb.Dialog));
                using (RecordSet k = new RecordSet("SELECT * FROM Konten ORDER BY KontoNummer", mDb))
                {
                    Assert.Equal(2, k.RecordCount);
                    Assert.Equal("1234567890", k.GetValue("KontoNummer"));
                    Assert.Equal("99012345", k.GetValue("BLZ_Konto"));
                    Assert.Equal("DE66990123451234567890", k.GetValue("IBAN"));
                    Assert.Equal("Anna Beispiel", k.GetValue("Name"));
                    Assert.Equal("Girokonto", k.GetValue("Kontoproduktbezeichnung"));
                    Assert.Equal("EUR", k.GetValue("KontoWährung"));
                    Assert.Equal(3, k.GetLong("BankID"));
                    Assert.Equal(1, k.GetLong("KontoTyp"));
                    Assert.Equal(-1, k.GetLong("OnlineKonto"));
                    Assert.Contains("HKSAL", k.GetValue("GVs"));
                    k.MoveNext();
                    Assert.Equal("1234567891", k.GetValue("KontoNummer"));
                    Assert.Equal("Tagesgeld", k.GetValue("Kontoproduktbezeichnung"));
                }
                using (RecordSet b = new RecordSet("SELECT * FROM BankDaten WHERE ID = 3", mDb))
                {
                    Assert.Equal("anna1", b.GetValue("KundenID"));
                }

                // Dieselbe UPD noch einmal: nichts Neues, die Konten bleiben einmal da.
                Assert.False(clsParamsNeu.NeueUPD(hb.Dialog));
                using (RecordSet k = new RecordSet("SELECT * FROM Konten", mDb))
                {
                    Assert.Equal(2, k.RecordCount);
                }
            }
            finally
            {
                SendGlobal.BankId = 0;
            }
        }
    }
}

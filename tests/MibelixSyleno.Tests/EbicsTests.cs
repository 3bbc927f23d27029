/*
 * Runs EBICS order flows end to end against Bank.BankServer on a loopback port, with a copy of
 * bank.json as the bank's data and a copy of the empty database for the client side. The
 * constructor picks a free port, starts the server, opens the database and registers the first
 * subscriber through Einrichten; Dispose undoes this. Helpers build on each other:
 * BankschluesselHolen fetches and accepts the bank keys, Synchronisieren adds the account
 * download, Auftrag inserts an order row and Senden sends the marked ones. Tests read back
 * Aufträge rows and reload bank.json to see what the bank booked, and the test that sets static
 * user flags resets them in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.NetClient;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;
using Subsembly.EBICS;
using Xunit;
using clsZahlung = Mibelix.Syleno.Exe.clsZahlung;
using User = Mibelix.Syleno.Exe.User;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// EBICS (part 010) against the stand-in bank stubs/Bank on a free port, with a copy of its
    /// data file and of FixData/HbLeer9.new. The subscriber KANNA1/ANNA1 is set up as the
    /// stand-in wizard does it (INI, HIA), and stored as MibelixNet.Einr stores it.
    /// </summary>
    [Collection("FinTS-Bank")]
    public class EbicsTests : IDisposable, IEbicsContactFolder
    {
        private const string PIN = "12345";
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "EbicsTests_" + Guid.NewGuid().ToString("N"));
        private readonly Bank.BankServer mBank = new Bank.BankServer();
        private readonly string mBankDatei;
        private readonly Connection mDB;
        private readonly int mBankID;
        private readonly int mPort;

        /// <summary>
        /// The class passes itself to EbicsWizard as the contact folder, so the wizard works inside
        /// the temporary folder.
        /// </summary>
        public string FolderPath => mDir;

        public EbicsTests()
        {
            Directory.CreateDirectory(mDir);
            mBankDatei = Path.Combine(mDir, "bank.json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "bank.json"), mBankDatei);
            // Port 0 lets the operating system pick a free port; the listener is stopped at once
            // and only its number goes to the bank server.
            TcpListener frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            int port = mPort = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();
            mBank.Start(port, mBankDatei);

            string sDb = Path.Combine(mDir, "Test.alfdb9");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FixData", "HbLeer9.new"), sDb);
            mDB = clsSecure.OpenConnection(sDb);
            new MibelixNet(mDB);
            mBankID = Einrichten("ANNA1");
        }

        /// <summary>Sets up the subscriber of customer KANNA1 as the stand-in wizard does it (INI, HIA) and stores it as MibelixNet.Einr stores it.</summary>
        private int Einrichten(string UserID)
        {
            EbicsContact neu = new EbicsContact { ContactName = "Stand-in-Bank", Url = "http://127.0.0.1:" + mPort + "/ebics",
                HostID = "STANDIN1", PartnerID = "KANNA1", UserID = UserID };
            // The wizard registers the subscriber (INI, HIA) with the PIN; saving the contact
            // returns the bank row ID.
            EbicsContact contact = new EbicsWizard(this, null, null).Einrichten(neu, PIN, hpb => false);
            int bankID = clsDb.EbicsSaveContactToDB(contact);
            mDB.Execute("UPDATE BankDaten SET PIN = @p0 WHERE ID = @p1", PIN, bankID);
            return bankID;
        }

        public void Dispose()
        {
            // Server and connection use files in mDir, so both are stopped or closed before the
            // recursive delete.
            mBank.Stop();
            mDB.Close();
            Directory.Delete(mDir, true);
        }

        /// <summary>Fetches the bank keys the way MibelixNet.EbicsGetBankKeys does (its message boxes aside) and saves the contact.</summary>
        private int BankschluesselHolen(int BankID = 0)
        {
            clsBankDaten bank = new clsBankDaten { BankID = BankID == 0 ? mBankID : BankID };
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
            EbicsOrderHPB aHPB = contact.DownloadBankKeys(secMedium, new EbicsTransportWin32());
            // The trace text becomes the failure message, showing the exchange if the download
            // fails.
            Assert.True(aHPB.Success, aHPB.TransactionTraceText);
            // Both public keys of the HPB answer are accepted into the contact, which is saved
            // after the medium is released.
            Assert.True(Subsembly.EBICS.Admin.EbicsAdmin.AcceptBankKeys(contact, aHPB.AuthenticationPubKeyInfo, aHPB.EncryptionPubKeyInfo));
            secMedium.Release();
            return clsDb.EbicsSaveContactToDB(contact);
        }

        /// <summary>Bank keys, then the accounts (HKD) as MibelixNet.AsyncGetKeysAndSync fetches them.</summary>
        private void Synchronisieren(int BankID = 0)
        {
            // Keys come first; the ID returned by saving is the one used for the HKD call.
            BankID = BankschluesselHolen(BankID);
            clsBankDaten bank = new clsBankDaten { BankID = BankID };
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
            // HKD writes the bank's accounts into Konten, where Auftrag later finds the sending
            // account by IBAN and bank.
            Assert.True(clsEbicsSend.EbicsSendHKD(BankID, contact, secMedium));
            secMedium.Release();
        }

        private int Auftrag(string Kennung, string Signatur, int BankID = 0)
        {
            int konto;
            using (RecordSet rs = new RecordSet("SELECT ID FROM Konten WHERE IBAN = 'DE66990123451234567890' AND BankID = @p0", mDB, BankID == 0 ? mBankID : BankID))
            {
                konto = rs.GetLong("ID");
            }
            // The next order ID is the current maximum plus one.
            int id = mDB.GetMax("ID", "Aufträge") + 1;
            // Typ 0 and Status 1 mark the row as an order waiting to be sent, the status Senden
            // picks up.
            mDB.Execute("INSERT INTO Aufträge (ID, KontoID, Typ, Status, Kennung, EmpfKonto, EmpfBLZ, Name, Betrag, Währung, VWZ, Signatur) "
                + "VALUES (@p0, @p1, 0, 1, @p2, 'DE71990123459876543210', 'STNDDE90XXX', 'Bernd Muster', '12,50', 'EUR', @p3, @p4)",
                id, konto, Kennung, "Rechnung " + id, Signatur);
            return id;
        }

        /// <summary>Sends the marked orders (Status 1) of the EBICS accounts as MibelixNet.Send groups them.</summary>
        private bool Senden(int BankID = 0)
        {
            clsBankDaten bank = new clsBankDaten { BankID = BankID == 0 ? mBankID : BankID, Modus = Mibelix.Syleno.Procs.HbSecModus.EBICS };
            // Only accounts whose BankID matches are attached before the orders with status 1 are
            // sent.
            bank.Konten.AddRange(new clsKonten(mDB, false, false).Where(k => k.BankID == bank.BankID));
            return clsEbicsSend.EbicsSendOrders(bank, 1, new clsBanken { bank });
        }

        private RecordSet Zeile(int id)
        {
            return new RecordSet("SELECT * FROM Aufträge WHERE ID = @p0", mDB, id);
        }

        [Fact]
        public void Bankschluessel_von_der_Bank_geholt_und_gespeichert()
        {
            // Saving returns the same ID, so the existing bank row is updated, not duplicated.
            Assert.Equal(mBankID, BankschluesselHolen());

            RecordSet rs = new RecordSet("SELECT BankKey1, BankKey2 FROM BankDaten WHERE ID = @p0", mDB, mBankID);
            Bank.BankDaten bank = Bank.BankDaten.Laden(mBankDatei);
            foreach ((string feld, string version) in new[] { ("BankKey1", "X002"), ("BankKey2", "E002") })
            {
                System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create();
                // The bank keeps its private keys in bank.json as base64; their public moduli must
                // match what the client stored for authentication (X002) and encryption (E002).
                rsa.ImportRSAPrivateKey(Convert.FromBase64String(bank.Schluessel[version]), out _);
                EbicsPubKeyInfo gespeichert = EbicsPubKeyInfo.Parse(rs.GetValue(feld));
                Assert.Equal(version, gespeichert.Version);
                Assert.Equal(rsa.ExportParameters(false).Modulus, gespeichert.Modulus);
            }
        }

        [Fact]
        public void Auftrag_gesendet_und_Status_gespeichert()
        {
            Synchronisieren();
            int ueberweisung = Auftrag("HKCCS", "");
            int umsaetze = Auftrag("HKKAZ", "");

            // Returns false because one of the two orders fails, although the transfer goes
            // through.
            Assert.False(Senden());

            RecordSet rs = Zeile(ueberweisung);
            Assert.Equal(1, rs.GetLong("Typ"));
            Assert.Equal(clsEbicsSend.StatusGesendet, rs.GetLong("Status"));
            // The sent transfer becomes Typ 1, and its ErrText carries the bank's order number.
            Assert.StartsWith("EBICS-Auftragsnummer A", rs.GetValue("ErrText"));
            rs = Zeile(umsaetze);
            Assert.Equal(0, rs.GetLong("Typ"));
            Assert.Equal(clsEbicsSend.StatusFehler, rs.GetLong("Status"));
            // The download order ends in error state with the lowest bit of Flags set.
            Assert.Equal(1, rs.GetLong("Flags") & 1);
            // The stand-in bank booked the transfer on both of its accounts.
            Bank.BankDaten bank = Bank.BankDaten.Laden(mBankDatei);
            // bank.json is read again from disk, so these bookings are what the server saved:
            // +12.50 on the receiving and -12.50 on the sending account.
            Assert.Contains(bank.KontoMitIban("DE71990123459876543210").Buchungen, b => b.Betrag == 12.50m && b.Vwz == "Rechnung " + ueberweisung);
            Assert.Contains(bank.KontoMitIban("DE66990123451234567890").Buchungen, b => b.Betrag == -12.50m && b.Name == "Bernd Muster");
        }

        /// <summary>A transfer entered on the payment page (clsZahlung) by the logged-in user of 004's User.</summary>
        private int Zahlung(string UserName)
        {
            User.UserName = UserName;
            KontoDaten giro = new MibelixKonten(mDB).Items.First(k => k.BankID == mBankID && k.IBAN == "DE66990123451234567890");
            // The empty string means the order was saved; the new order is the one with the
            // highest ID.
            Assert.Equal("", clsZahlung.Speichere(mDB, "Ueb", giro, "Bernd Muster", "DE71990123459876543210", "STNDDE90XXX", "12,50", "Rechnung " + UserName,
                null, 0, "", "", new[] { giro }));
            return mDB.GetMax("ID", "Aufträge");
        }

        [Fact]
        public void Vier_Augen_Prinzip_haelt_eigene_Auftraege_zurueck()
        {
            Synchronisieren();
            // The rule on, as User.LoadUserSaveFlags sets it without a Daten row of Typ 40.
            User.Is4AugenPrinzip = User.SaveBuch = User.SaveSend = true;
            try
            {
                // The first order is entered by another user, the second by the user who then
                // sends.
                int fremder = Zahlung("Bernd");
                int eigener = Zahlung("Anna");
                // What Exe.clsSend.HbDoSend hands to MibelixSend.Send and 015's clsEbics on to MibelixNet.
                UserSave.Is4AugenPrinzip = User.Is4AugenPrinzip;
                UserSave.SaveSend = User.SaveSend;
                UserSave.Name = User.UserName;
                Assert.True(Senden());

                RecordSet rs = Zeile(eigener);
                Assert.Equal(0, rs.GetLong("Typ"));
                // The order entered by the sender stays unsent: Typ 0, Status 1.
                Assert.Equal(1, rs.GetLong("Status"));
                rs = Zeile(fremder);
                Assert.Equal(clsEbicsSend.StatusGesendet, rs.GetLong("Status"));
                // The sent order records who entered it and who sent it, each entry ending in a
                // tab.
                Assert.Equal("UserBuch~Bernd\tUserSend~Anna\t", rs.GetValue("Signatur"));
            }
            finally
            {
                // These flags are static, so they are reset for the other tests.
                User.Is4AugenPrinzip = User.SaveBuch = User.SaveSend = false;
                User.UserName = null;
                UserSave.Is4AugenPrinzip = false;
                UserSave.SaveSend = false;
                UserSave.Name = "";
            }
        }

        [Fact]
        public void Protokoll_fuer_Zeitraum()
        {
            BankschluesselHolen();
            clsBankDaten bank = new clsBankDaten { BankID = mBankID };
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);

            Global.ProtokollVonDatum = Global.ProtokollBisDatum = DateTime.Today.ToString("dd.MM.yyyy");
            Assert.True(clsEbicsSend.EbicsSendPTK(mBankID, contact, secMedium));
            string[] zeilen = clsEbicsSend.Protokoll.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            // Each log line splits at double spaces, and its third field is the order type.
            Assert.Equal(new[] { "INI", "HIA", "HPB", "HPB" }, zeilen.Select(z => z.Split("  ")[2]));

            Global.ProtokollVonDatum = "01.01.2020";
            Global.ProtokollBisDatum = "31.12.2020";
            Assert.True(clsEbicsSend.EbicsSendPTK(mBankID, contact, secMedium));
            // For a period without activity the call still succeeds and the log is empty.
            Assert.Equal("", clsEbicsSend.Protokoll);
            secMedium.Release();
        }

        [Fact]
        public void VEU_Uebersicht_zeigt_Auftraege_die_auf_die_zweite_Unterschrift_warten()
        {
            BankschluesselHolen();
            // A second subscriber of the same customer; its transfer waits for a second signature.
            int anna2 = Einrichten("ANNA2");
            Synchronisieren(anna2);
            int wartend = Auftrag("HKCCS", "", anna2);
            Assert.True(Senden(anna2));
            // The order number is ErrText without its prefix.
            string auftragsNr = Zeile(wartend).GetValue("ErrText").Replace("EBICS-Auftragsnummer ", "");

            clsBankDaten bank = new clsBankDaten { BankID = mBankID };
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
            // The first subscriber asks for the list of orders awaiting signatures.
            Assert.True(clsEbicsSend.EbicsSendHVU(contact, secMedium, out string liste).Success);
            secMedium.Release();

            // One line: order type, number, subscriber, today's date and signatures 1 of 2,
            // separated by two spaces.
            Assert.Equal("CCT " + auftragsNr + "  ANNA2  " + DateTime.Today.ToString("yyyy-MM-dd") + "  Unterschriften 1 von 2", liste);
            // Waiting for its second signature, the transfer is not booked yet.
            Bank.BankDaten daten = Bank.BankDaten.Laden(mBankDatei);
            Assert.DoesNotContain(daten.KontoMitIban("DE71990123459876543210").Buchungen, b => b.Vwz == "Rechnung " + wartend);
        }
    }
}

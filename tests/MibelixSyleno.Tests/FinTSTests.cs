/*
 * Runs the FinTS dialogs against a local BankServer that each test starts on a free loopback port,
 * with its own copy of bank.json in a temporary directory. After a dialog, a test checks its
 * status and error list and, where the bank's state changes, reloads the bank data file to confirm
 * the effect. The EnterTAN handler answers TAN requests by computing the TAN from the generator
 * stored in that same file. The key-file and chip-card tests share one setup helper that needs its
 * dialogs in a fixed order: bank keys, own keys, sync, then the balance request.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.RegularExpressions;
using Bank;
using Mibelix.Syleno.Crypt;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Die FinTS-Dialoge (014) gegen die Stand-in-Bank (stubs/Bank), die jeder Test auf einem
    /// freien Port mit einer Kopie ihrer Daten startet. Kundin anna1, PIN 12345, TAN-Generator
    /// "chipTAN Karte".
    /// </summary>
    [Collection("FinTS-Bank")]
    public class FinTSTests : IDisposable
    {
        /// <summary>
        /// A fresh directory per test instance keeps each test's bank data and key files apart.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "FinTSTests_" + Guid.NewGuid().ToString("N"));
        private readonly string mDaten;
        private readonly BankServer mBank = new BankServer();

        public FinTSTests()
        {
            Directory.CreateDirectory(mDir);
            mDaten = Path.Combine(mDir, "bank.json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "bank.json"), mDaten);
            // Binding to port 0 lets the operating system choose a free port. The listener is
            // stopped right away so the bank server can bind that port.
            TcpListener frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            int port = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();
            mBank.Start(port, mDaten);
            // The application data path needs the trailing separator because it is stored as a
            // directory prefix.
            Globals.PathAppData = mDir + Path.DirectorySeparatorChar;
        }

        public void Dispose()
        {
            mBank.Stop();
            Directory.Delete(mDir, true);
        }

        /// <summary>
        /// Builds PIN/TAN access data for the first customer in the bank data. The PIN defaults to
        /// the one the bank expects, and tests pass a different PIN to provoke failures.
        /// </summary>
        private MibelixZugang Zugang(string pin = "12345")
        {
            return new MibelixZugang
            {
                BLZ = "99012345", URL = mBank.Url, Benutzerkennung = "anna1", KundenID = "anna1", PIN = pin,
                Modus = HbSecModus.PinTan, Medium = HbMedium.HbciPinTAN, HbciVersion = 300, TANVerfahren = "912",
            };
        }

        private TanMedium Generator()
        {
            // The file is reloaded on every call, so the result reflects whatever the server has
            // written since, such as the ATC after a sync.
            return BankDaten.Laden(mDaten).Kunden[0].TanMedien[0];
        }

        /// <summary>Der TAN-Generator der Kundin: Startcode aus der Challenge plus Geheimnis.</summary>
        private string TanZu(MibelixAuftrag daten, MibelixTANVerfahren tv, MibelixDialogBase.MibelixTANTyp typ, string challenge, string hhd, string karte, byte[] grafik)
        {
            // Handles EnterTAN by using only the challenge text: the digits after "Startcode " are
            // fed to the customer's generator. If the challenge has no start code, the group is
            // empty and long.Parse throws.
            return Generator().Tan(long.Parse(Regex.Match(challenge, @"Startcode (\d+)").Groups[1].Value));
        }

        [Fact]
        public void HKTAB_listet_die_TAN_Medien()
        {
            MibelixDialogHKTAB dlg = new MibelixDialogHKTAB(Zugang());
            dlg.Send();

            // Throughout these tests, a status of Warning or above counts as success.
            Assert.True(dlg.Status >= MibelixHbciStatus.Warning);
            // The HKTAB order sits at index 1 of the order list.
            Assert.Equal("HKTAB", dlg.Auftraege[1].Kennung);
            MibelixSegment hitab = dlg.Auftraege[1].AntwortSegmente.Single(s => s.Kennung == "HITAB");
            // Each medium becomes class|name|card number followed by phone number. The two numbers
            // are concatenated because each medium here carries only one of them.
            var medien = hitab.ElementeFrom(Elements.TANMedienListe).Select(m => m.GetSubElementValue(SubElements.TANMediumKlasse, 0) + "|"
                + m.GetSubElementValue(SubElements.BezeichnungTANMedium, 0) + "|" + m.GetSubElementValue(SubElements.Kartennummer, 0)
                + m.GetSubElementValue(SubElements.Mobiltelefonnummer, 0));
            Assert.Equal(new[] { "G|chipTAN Karte|5301000001", "M|Handy Anna|+491701234567" }, medien);
        }

        [Fact]
        public void HKPAE_aendert_die_PIN_die_Bank_nimmt_danach_nur_die_neue()
        {
            // wie die Einrichtung: erst synchronisieren, dabei kommen die BPD mit den TAN-Verfahren
            new MibelixDialogSync(Zugang()).Send();
            // The PIN change asks for a TAN, which TanZu supplies.
            MibelixDialogPinAendern dlg = new MibelixDialogPinAendern(Zugang());
            dlg.EnterTAN += TanZu;
            dlg.Send("67890");
            Assert.True(dlg.Status >= MibelixHbciStatus.Warning);
            Assert.Equal(0, dlg.Error.Count);

            // Afterwards the old PIN must fail and the new one must succeed. This shows the bank
            // kept only the new PIN.
            MibelixDialogHKTAB alt = new MibelixDialogHKTAB(Zugang("12345"));
            alt.Send();
            Assert.Equal(MibelixHbciStatus.Error, alt.Status);
            MibelixDialogHKTAB neu = new MibelixDialogHKTAB(Zugang("67890"));
            neu.Send();
            Assert.True(neu.Status >= MibelixHbciStatus.Warning);
        }

        [Fact]
        public void HKTSY_synchronisiert_den_TAN_Generator()
        {
            MibelixDialogHKTSY dlg = new MibelixDialogHKTSY(Zugang());
            dlg.KartenNummer = "5301000001";
            dlg.KartenFolgeNummer = "1";
            dlg.ATC = "57";
            // The TAN is computed for the same ATC that is sent, so the bank can resynchronize its
            // generator to that counter.
            dlg.TAN = Generator().Tan(57);
            dlg.Send();

            Assert.True(dlg.Status >= MibelixHbciStatus.Warning);
            // Reloading the bank data shows the stored ATC now matches the one sent.
            Assert.Equal(57, Generator().Atc);
        }

        [Fact]
        public void Bankschluessellaenge_wird_anonym_gelesen()
        {
            // An empty PIN and a new file medium make this an anonymous dialog. It only fills in
            // z.KeyLen with the bank's key length.
            MibelixZugang z = Zugang("");
            z.Modus = HbSecModus.RDH_10;
            z.Medium = HbMedium.DateiSicherung;
            z.Sicherheitsdatei = Path.Combine(mDir, "neu.key");
            MibelixDialogBankKeysLength dlg = new MibelixDialogBankKeysLength(z);
            dlg.Send();

            Assert.True(dlg.Status >= MibelixHbciStatus.Warning);
            Assert.Equal(2048, z.KeyLen);
        }

        [Fact]
        public void HKCCS_Ueberweisung_mit_pain001_wird_gebucht()
        {
            MibelixDialogStandard dlg = new MibelixDialogStandard(Zugang());
            MibelixHbciAuftrag a = new MibelixHbciAuftrag();
            a.Kennung = "HKCCS";
            a.AuftragsDaten.Kennung = "HKCCS";
            a.AuftragsDaten.Konto = new MibelixKonto { Name = "Anna Beispiel", Nummer = "1234567890", BLZ = "99012345", IBAN = "DE66990123451234567890", BIC = "STNDDE90XXX" };
            // The sender and the recipient are both accounts at the local bank, so the same
            // transfer can be checked on both sides.
            a.AuftragsDaten.GegenKonto = new MibelixKonto { IBAN = "DE71990123459876543210", BIC = "STNDDE90XXX" };
            a.AuftragsDaten.Empfaenger = "Bernd Muster";
            a.AuftragsDaten.Verwendungszweck = "Miete März";
            a.AuftragsDaten.Betrag.Wert = "12,34";
            dlg.Auftraege.Add(a);
            dlg.EnterTAN += TanZu;
            dlg.Send();

            Assert.True(dlg.Status >= MibelixHbciStatus.Warning);
            BankDaten bank = BankDaten.Laden(mDaten);
            Buchung soll = bank.KontoMitIban("DE66990123451234567890").Buchungen.Last();
            // The transfer appears as the last booking on each account: the debit as -12.34 on the
            // sender, the credit as +12.34 on the recipient.
            Assert.Equal(-12.34m, soll.Betrag);
            Assert.Equal("Miete März", soll.Vwz);
            Assert.Equal(12.34m, bank.KontoMitIban("DE71990123459876543210").Buchungen.Last().Betrag);
        }

        /// <summary>
        /// Wie die Einrichtung mit Sicherheitsmedium (clsFirstInit): Bankschlüssel holen, die eigenen
        /// Schlüssel senden, synchronisieren; dann im signierten und verschlüsselten Dialog den Saldo
        /// holen. Gibt das Sicherheitsmedium zurück.
        /// </summary>
        private MibelixSecMed EinrichtenUndSaldo(MibelixZugang z, MibelixKonto konto)
        {
            // The dialogs must run in this order. The medium returned by the bank-key dialog is
            // passed into the next two dialogs, and the sync has to reach Completed before the
            // balance dialog runs. On failure, the dialog log serves as the assertion message.
            MibelixDialogBankKeys keys = new MibelixDialogBankKeys(z);
            keys.Send();
            Assert.True(keys.Status >= MibelixHbciStatus.Warning);
            MibelixDialogSendKeys send = new MibelixDialogSendKeys(z, keys.SecMed);
            send.Send();
            Assert.True(send.Status >= MibelixHbciStatus.Warning, send.GetLog());
            MibelixDialogSync sync = new MibelixDialogSync(z, keys.SecMed);
            sync.Send();
            Assert.Equal(MibelixHbciStatus.Completed, sync.Status);

            MibelixDialogStandard dlg = new MibelixDialogStandard(z);
            MibelixHbciAuftrag a = new MibelixHbciAuftrag();
            a.Kennung = "HKSAL";
            a.AuftragsDaten.Kennung = "HKSAL";
            a.AuftragsDaten.Konto = konto;
            dlg.Auftraege.Add(a);
            dlg.Send();
            Assert.True(dlg.Status >= MibelixHbciStatus.Warning, dlg.GetLog());
            // The balance dialog must return exactly one HISAL answer segment.
            Assert.Single(a.AntwortSegmente, s => s.Kennung == "HISAL");
            return keys.SecMed;
        }

        [Fact]
        public void Schluesseldatei_sendet_ihre_Schluessel_und_holt_signiert_den_Saldo()
        {
            MibelixZugang z = Zugang();
            z.Modus = HbSecModus.RDH_10;
            z.Medium = HbMedium.DateiSicherung;
            z.Sicherheitsdatei = Path.Combine(mDir, "anna1.key");
            MibelixSecMed datei = new MibelixSecMed();
            datei.User.MediumPIN = z.PIN;
            datei.User.Benutzerkennung = z.Benutzerkennung;
            datei.User.DiskFileName = z.Sicherheitsdatei;
            datei.User.BLZ = z.BLZ;
            // Creates a new, empty key file for the customer. The setup helper fills it with the
            // bank's keys and the customer's own keys.
            Assert.True(datei.Disk.NewDisk(false));

            MibelixSecMed secMed = EinrichtenUndSaldo(z, new MibelixKonto { Name = "Anna Beispiel", Nummer = "1234567890", BLZ = "99012345", IBAN = "DE66990123451234567890", BIC = "STNDDE90XXX" });
            // The bank must now hold the customer's public signature key, stored as Base64 under
            // "S".
            Assert.Equal(Convert.ToBase64String(secMed.secMedium.UserSign.PublicKey), BankDaten.Laden(mDaten).Kunden[0].Schluessel["S"]);

            // gesperrte Schlüssel: die Bank antwortet unverschlüsselt mit 9330
            MibelixDialogSchluesselSperren sperren = new MibelixDialogSchluesselSperren(z);
            sperren.Send();
            Assert.Equal(MibelixHbciStatus.Completed, sperren.Status);
            MibelixDialogSync danach = new MibelixDialogSync(z);
            danach.Send();
            // After locking, a sync with the same access data fails, and 9330 appears in the error
            // list.
            Assert.Equal(MibelixHbciStatus.Error, danach.Status);
            Assert.True(danach.Error.Contains(9330), danach.GetLog());
        }

        [Fact]
        public void Chipkarte_signiert_mit_ihren_eigenen_Schluesseln()
        {
            string karte = Path.Combine(mDir, "Chipkarte.json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Chipkarte.json"), karte);
            // The card reader settings point at the copied card file and mark a card as inserted.
            MibelixOption.WriteIni("CT-StandardReader", "KarteGesteckt", "1", true);
            MibelixOption.WriteIni("CT-StandardReader", "KarteDatei", karte, true);
            MibelixZugang z = Zugang("");
            // Uses the second customer in the bank data, which has no PIN, with chip-card medium.
            z.Benutzerkennung = z.KundenID = "bernd2";
            z.Modus = HbSecModus.RDH_10;
            z.Medium = HbMedium.Chipkarte;

            EinrichtenUndSaldo(z, new MibelixKonto { Name = "Bernd Muster", Nummer = "9876543210", BLZ = "99012345", IBAN = "DE71990123459876543210", BIC = "STNDDE90XXX" });
            JsonElement gelesen = JsonDocument.Parse(File.ReadAllText(karte)).RootElement;
            // The card file must now hold the public signature key the bank has on record, and
            // also the bank's encryption key under "bankCrypt".
            Assert.Equal(gelesen.GetProperty("userSign").GetProperty("publicKey").GetString(), BankDaten.Laden(mDaten).Kunden[1].Schluessel["S"]);
            Assert.True(gelesen.TryGetProperty("bankCrypt", out _));
        }

        [Fact]
        public void Antwort_9942_wird_als_PIN_falsch_gelesen()
        {
            MibelixDialogHKTAB dlg = new MibelixDialogHKTAB(Zugang("00000"));
            dlg.Send();

            // A wrong PIN ends in Error. The answer code 9942 carries the message "PIN falsch",
            // and the error points at the PIN element.
            Assert.Equal(MibelixHbciStatus.Error, dlg.Status);
            Assert.Contains(dlg.Error.Items, e => e.Code == 9942 && e.Message == "PIN falsch");
            Assert.Equal(HbElementTyp.PIN, dlg.Error.ErrorElement);
        }
    }
}

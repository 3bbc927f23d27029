// Tests of the plain stand-in bank (stubs/Bank): raw FinTS 3.0 PIN/TAN messages posted in base64,
// on a free port with a temporary copy of its data file.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Bank;
using Xunit;

namespace MibelixSyleno.Tests
{
    public class BankTests : IDisposable
    {
        private const string Init = "HKIDN:3:2+280:99012345+anna1+0+1'HKVVB:4:3+0+0+0+TEST+1.0'";
        private static readonly HttpClient Http = new HttpClient();
        private readonly BankServer bank = new BankServer();
        private readonly string datei = Path.GetTempFileName();

        public BankTests()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "bank.json"), datei, true);
            TcpListener frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            int port = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();
            bank.Start(port, datei);
        }

        public void Dispose()
        {
            bank.Stop();
            File.Delete(datei);
        }

        /// <summary>HNHBK, HNVSK, HNVSD (HNSHK, the segments numbered from 3, HNSHA with the PIN), HNHBS.</summary>
        private string Senden(string dialog, int nr, string pin, string segmente, int anzahl)
        {
            string innen = "HNSHK:2:4+PIN:2+999+1234+1+1+1::0+1+1:20250301:120000+1:999:1+6:10:16+280:99012345:anna1:S:0:0'"
                + segmente + "HNSHA:" + (3 + anzahl) + ":2+1234++" + pin + "'";
            string mitte = "HNVSK:998:3+PIN:2+998+1+1::0+1:20250301:120000+2:2:13:@8@00000000:5:1+280:99012345:anna1:V:0:0+0'"
                + "HNVSD:999:1+@" + innen.Length + "@" + innen + "'";
            string ende = "HNHBS:" + (4 + anzahl) + ":1+" + nr + "'";
            string kopf = "HNHBK:1:3+{0}+300+" + dialog + "+" + nr + "'";
            int laenge = string.Format(kopf, "000000000000").Length + mitte.Length + ende.Length;
            string nachricht = string.Format(kopf, laenge.ToString("D12")) + mitte + ende;
            HttpResponseMessage r = Http.PostAsync(bank.Url, new StringContent(Convert.ToBase64String(Encoding.Latin1.GetBytes(nachricht)))).Result;
            return Encoding.Latin1.GetString(Convert.FromBase64String(r.Content.ReadAsStringAsync().Result));
        }

        [Fact]
        public void Dialoginitialisierung_liefert_BPD_UPD_und_TAN_Verfahren()
        {
            string a = Senden("0", 1, "12345", Init, 2);

            Assert.Contains("HIBPA:", a);
            Assert.Contains("HITANS:", a);
            Assert.Contains("+DE66990123451234567890+anna1+1+EUR+", a);
            Assert.Contains("3920::Zugelassene Zwei-Schritt-Verfahren für den Benutzer.:912", a);
        }

        [Fact]
        public void HKSAL_Saldo_aus_Anfangssaldo_und_Buchungen()
        {
            string dialog = Regex.Match(Senden("0", 1, "12345", Init, 2), @"HNHBK:1:3\+\d{12}\+300\+(\w+)").Groups[1].Value;

            string a = Senden(dialog, 2, "12345", "HKSAL:3:7+DE66990123451234567890:STNDDE90XXX+N'", 1);

            // 1500,00 + 2350,00 - 850,00 - 45,90 - 62,49 (bank.json)
            Assert.Matches(@"HISAL:\d+:7:3\+DE66990123451234567890:STNDDE90XXX:1234567890::280:99012345\+Girokonto\+EUR\+C:2891,61:EUR:", a);
        }

        [Fact]
        public void Falsche_PIN_gibt_9942_und_keine_UPD()
        {
            string a = Senden("0", 1, "99999", Init, 2);

            Assert.Contains("HIRMG:2:2+9942::PIN falsch.+9800::Dialog abgebrochen.", a);
            Assert.DoesNotContain("HIUPD:", a);
        }
    }
}

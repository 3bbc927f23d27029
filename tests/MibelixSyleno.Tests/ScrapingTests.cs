/*
 * Runs screen scraping against a BankServer on the loopback address. The constructor starts the
 * server with a copy of bank.json and enters its /web URL for the bank code in the Screenscraping
 * section of SyleNoAll.ini, where MibelixSsc looks it up. Dispose stops the server, blanks that
 * entry and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Bank;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Scraping;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>Screen scraping (039) auf der Web-Seite der Stand-in-Bank, eingetragen in SyleNoAll.ini [Screenscraping].</summary>
    // SyleNoAll.ini schreiben auch die FinTS-Tests (Kartenleser): eine Sammlung, nicht parallel
    [Collection("FinTS-Bank")]
    public class ScrapingTests : IDisposable
    {
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "ScrapingTests_" + Guid.NewGuid().ToString("N"));
        private readonly BankServer mBank = new BankServer();

        public ScrapingTests()
        {
            Directory.CreateDirectory(mDir);
            string daten = Path.Combine(mDir, "bank.json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "bank.json"), daten);
            // Port 0 lets the system pick a free port; the listener is stopped again only to pass
            // that number to BankServer.
            TcpListener frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            int port = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();
            mBank.Start(port, daten);
            MibelixOption.WriteIni("Screenscraping", "99012345", "http://127.0.0.1:" + port + "/web", true);
        }

        public void Dispose()
        {
            mBank.Stop();
            MibelixOption.WriteIni("Screenscraping", "99012345", "", true);
            Directory.Delete(mDir, true);
        }

        [Fact]
        public void Kontostand_und_Umsaetze_von_der_Webseite_der_Bank()
        {
            MibelixSsc ssc = new MibelixSsc();
            ssc.Zugang.BLZ = "99012345";
            ssc.Zugang.Username = "anna1";
            ssc.Zugang.Password = "12345";
            ssc.Zugang.Iban = "DE66990123451234567890";

            // The date range bounds the returned bookings and includes the end date itself.
            // Amounts come back with a decimal comma, and the balance carries today's date.
            Assert.True(ssc.Send("20250101", "20250110"), ssc.Error.Text);
            Assert.Equal(new[] { "20250102", "20250103", "20250110" }, ssc.Umsaetze.Select(u => u.Buchungsdatum));
            Assert.Equal("-850,00", ssc.Umsaetze[1].Betrag.Wert);
            Assert.Equal("Hausverwaltung Nord", ssc.Umsaetze[1].Name.GetFirst());
            Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), ssc.Saldo.Datum);
            Assert.NotEqual("", ssc.Saldo.Wert);

            // A wrong password makes Send fail, with the bank's login message in Error.Text.
            ssc.Zugang.Password = "falsch";
            Assert.False(ssc.Send("", ""));
            Assert.Contains("Anmeldung fehlgeschlagen", ssc.Error.Text);
        }
    }
}

/*
 * Logs in to a bank web page with a form POST, then requests one account page through the same
 * cookie container so the login session carries over, and pulls balance and transactions out of
 * the HTML with regular expressions. Send starts by resetting the log, error, balance and both
 * transaction lists, so after it returns they describe only that call. Zugang has to be filled
 * before Send. If Zugang has no password, a GetPin handler can supply one. The HTTP calls block on
 * their tasks, and progress is reported at 10, 50 and 100 percent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Parser;

namespace Mibelix.Syleno.Scraping
{
    /// <summary>
    /// Screen scraping: meldet sich mit Benutzername und Passwort auf der Web-Seite der Bank an und
    /// liest Kontostand und Umsätze eines Kontos. Die Adresse der Seite steht je Bankleitzahl in
    /// SyleNoAll.ini, Abschnitt [Screenscraping] (z.B. 99012345=http://127.0.0.1:3000/web).
    /// </summary>
    public class MibelixSsc
    {
        /// <summary>
        /// Receives prompt text and caption and returns the password; a null result is treated as
        /// empty.
        /// </summary>
        public delegate string GetPinEventHandler(string text, string header);
        public delegate void ProgressEventHandler(int percent, string text);

        /// <summary>Fragt das Passwort ab, wenn keins gespeichert ist; "" bricht ab.</summary>
        public event GetPinEventHandler GetPin;
        /// <summary>
        /// Raised synchronously from inside Send after each step has been logged.
        /// </summary>
        public event ProgressEventHandler Progress;

        public class SscZugang
        {
            public string Username { get; set; } = "";
            public string Password { get; set; } = "";
            public string BLZ { get; set; } = "";
            public string BankName { get; set; } = "";
            public string Branch { get; set; } = "";
            public string AccountNr { get; set; } = "";
            public string SubAccountNr { get; set; } = "";
            public string Iban { get; set; } = "";
        }

        public class SscSaldo
        {
            public string Wert { get; set; } = "";
            /// <summary>JJJJMMTT.</summary>
            public string Datum { get; set; } = "";
        }

        public class SscFehler
        {
            public string Text { get; set; } = "";
        }

        /// <summary>
        /// Each line is prefixed with the time as HH:mm:ss.
        /// </summary>
        private readonly StringBuilder mLog = new StringBuilder();

        public SscZugang Zugang { get; } = new SscZugang();
        /// <summary>
        /// Replaced by a new object on each Send, so a reference kept from an earlier call still
        /// holds the old values.
        /// </summary>
        public SscSaldo Saldo { get; private set; } = new SscSaldo();
        public SscFehler Error { get; } = new SscFehler();
        /// <summary>Die gebuchten Umsätze des letzten Abrufs.</summary>
        public List<MibelixUmsatz> Umsaetze { get; } = new List<MibelixUmsatz>();
        /// <summary>Die vorgemerkten Umsätze des letzten Abrufs.</summary>
        public List<MibelixUmsatz> UmsaetzeUngebucht { get; } = new List<MibelixUmsatz>();

        /// <summary>Das Protokoll des letzten Abrufs.</summary>
        public string GetLog
        {
            get { return mLog.ToString(); }
        }

        /// <summary>
        /// Holt Kontostand und Umsätze von DatumVon bis DatumBis (JJJJMMTT, leer: alle); false mit
        /// Error.Text, wenn die Seite nicht erreichbar ist, die Anmeldung scheitert oder das Konto fehlt.
        /// </summary>
        public bool Send(string DatumVon, string DatumBis)
        {
            mLog.Clear();
            Error.Text = "";
            Saldo = new SscSaldo();
            Umsaetze.Clear();
            UmsaetzeUngebucht.Clear();
            // The trailing slash is trimmed so that appending "/login" never gives a double slash:
            // a value ending in "/web/" yields ".../web/login".
            string url = MibelixOption.ReadIni("Screenscraping", Zugang.BLZ, true).TrimEnd('/');
            if (url == "") return Fehler("Für die Bank " + Zugang.BLZ + " ist keine Web-Adresse eingetragen (SyleNoAll.ini, [Screenscraping]).");
            // The prompt runs only when no password is set and a handler is attached; the answer
            // stays in Zugang for later calls.
            if (Zugang.Password == "" && GetPin != null) Zugang.Password = GetPin("Bitte geben Sie das Passwort für " + Zugang.BankName + " ein:", Zugang.BankName) ?? "";
            if (Zugang.Password == "") return Fehler("Kein Passwort eingegeben.");

            // The session cookie set by the login response is sent again with the account request
            // only because both requests share this container.
            CookieContainer cookies = new CookieContainer();
            using (HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = cookies }))
            {
                try
                {
                    Melde(10, "Anmelden bei " + Zugang.BankName);
                    // The form fields are named "benutzer" and "pin".
                    FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { ["benutzer"] = Zugang.Username, ["pin"] = Zugang.Password });
                    using (HttpResponseMessage login = http.PostAsync(url + "/login", form).GetAwaiter().GetResult())
                    {
                        Protokoll("Anmeldung: " + (int)login.StatusCode);
                        // The error page is reduced to plain text by Text before it becomes the
                        // error message.
                        if (!login.IsSuccessStatusCode) return Fehler("Anmeldung fehlgeschlagen: " + Text(login.Content.ReadAsStringAsync().GetAwaiter().GetResult()));
                    }
                    Melde(50, "Umsätze abrufen");
                    // IBAN and account number are URL-escaped; an empty or invalid date becomes an
                    // empty von or bis parameter.
                    string abfrage = url + "/konto?iban=" + Uri.EscapeDataString(Zugang.Iban) + "&konto=" + Uri.EscapeDataString(Zugang.AccountNr)
                        + "&von=" + IsoDatum(DatumVon) + "&bis=" + IsoDatum(DatumBis);
                    using (HttpResponseMessage seite = http.GetAsync(abfrage).GetAwaiter().GetResult())
                    {
                        string html = seite.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        Protokoll("Kontoseite: " + (int)seite.StatusCode + ", " + html.Length + " Zeichen");
                        if (!seite.IsSuccessStatusCode) return Fehler("Konto nicht abrufbar: " + Text(html));
                        // The page is parsed only after a success status.
                        Lies(html);
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is System.Threading.Tasks.TaskCanceledException || ex is UriFormatException)
                {
                    // Only request failures, timeouts and a malformed address are turned into a
                    // false result here; any other exception leaves Send.
                    return Fehler("Die Web-Seite der Bank ist nicht erreichbar: " + ex.Message);
                }
            }
            Melde(100, "Abruf beendet");
            Protokoll("Saldo " + Saldo.Wert + " am " + Saldo.Datum + ", " + Umsaetze.Count + " Umsätze, " + UmsaetzeUngebucht.Count + " vorgemerkt");
            return true;
        }

        /// <summary>Kontostand (id "saldo") und die Zeilen der Umsätze (class "umsatz").</summary>
        private void Lies(string html)
        {
            // The balance span must carry a data-datum of exactly eight digits; without a match
            // Saldo keeps its empty values.
            Match s = Regex.Match(html, "<span id=\"saldo\" data-datum=\"(\\d{8})\">([^<]*)</span>");
            if (s.Success)
            {
                Saldo.Datum = s.Groups[1].Value;
                // Thousands dots are removed, so "1.234,56" becomes "1234,56".
                Saldo.Wert = s.Groups[2].Value.Replace(".", "").Trim();
            }
            // Singleline lets .*? span line breaks, and being lazy it ends each row at the first
            // </tr>.
            foreach (Match z in Regex.Matches(html, "<tr class=\"umsatz\" data-status=\"(\\w+)\">(.*?)</tr>", RegexOptions.Singleline))
            {
                // A row whose status is "vorgemerkt" goes to UmsaetzeUngebucht, and a row with any
                // other status goes to Umsaetze.
                MibelixUmsatz u = new MibelixUmsatz();
                // A date not in dd.MM.yyyy form is stored as "".
                u.Buchungsdatum = HbciDatum(Zelle(z.Groups[2].Value, "datum"));
                u.Wertstellungsdatum = HbciDatum(Zelle(z.Groups[2].Value, "valuta"));
                u.Name.Add(Zelle(z.Groups[2].Value, "name"));
                u.VWZ.Add(Zelle(z.Groups[2].Value, "vwz"));
                u.Betrag.Wert = Zelle(z.Groups[2].Value, "betrag").Replace(".", "");
                u.Betrag.Waehrung = "EUR";
                (z.Groups[1].Value == "vorgemerkt" ? UmsaetzeUngebucht : Umsaetze).Add(u);
            }
        }

        private static string Zelle(string zeile, string klasse)
        {
            // Takes the first cell with this class, decodes HTML entities and trims; a missing
            // cell yields "".
            Match m = Regex.Match(zeile, "<td class=\"" + klasse + "\">(.*?)</td>", RegexOptions.Singleline);
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value).Trim() : "";
        }

        /// <summary>TT.MM.JJJJ als JJJJMMTT.</summary>
        private static string HbciDatum(string s)
        {
            return DateTime.TryParseExact(s, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)
                ? d.ToString("yyyyMMdd", CultureInfo.InvariantCulture) : "";
        }

        /// <summary>JJJJMMTT als JJJJ-MM-TT; leer bleibt leer.</summary>
        private static string IsoDatum(string s)
        {
            // Any text that is not a valid yyyyMMdd date, null included, also yields "".
            return DateTime.TryParseExact(s ?? "", "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)
                ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "";
        }

        private static string Text(string html)
        {
            // Tags are replaced by spaces before entities are decoded, so "<b>Fehler</b>" becomes
            // " Fehler " and then "Fehler".
            return WebUtility.HtmlDecode(Regex.Replace(html ?? "", "<[^>]+>", " ")).Trim();
        }

        private bool Fehler(string text)
        {
            // Returning false lets callers write return Fehler(...).
            Error.Text = text;
            Protokoll("Fehler: " + text);
            return false;
        }

        private void Melde(int prozent, string text)
        {
            Protokoll(text);
            if (Progress != null) Progress(prozent, text);
        }

        private void Protokoll(string text)
        {
            mLog.AppendLine(DateTime.Now.ToString("HH:mm:ss") + " " + text);
        }
    }
}

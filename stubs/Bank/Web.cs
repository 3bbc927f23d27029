// Plain stand-in bank for tests and runs, not a real bank: its web site, the one 015's screen
// scraping (MibelixSsc) reads. POST /web/login with benutzer and pin (form fields) gives a session
// cookie; GET /web/konto?iban=…&von=JJJJ-MM-TT&bis=JJJJ-MM-TT shows the account: the balance
// (id "saldo", data-datum) and one table row per booking (class "umsatz", data-status "gebucht",
// or "vorgemerkt" for bookings after today) with date, value date, name, purpose and amount.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Bank
{
    internal partial class Bankrechner
    {
        private readonly Dictionary<string, Kunde> sitzungen = new Dictionary<string, Kunde>();

        /// <summary>Answers one request to the web site; the page and its HTTP status code.</summary>
        public (int Status, string Html, string Cookie) VerarbeiteWeb(string methode, string pfad, string abfrage, string formular, string cookie)
        {
            Dictionary<string, string> form = Felder(formular, '&');
            Dictionary<string, string> query = Felder(abfrage.TrimStart('?'), '&');
            if (methode == "POST" && pfad == "/web/login")
            {
                Kunde kunde = bank.Kunden.FirstOrDefault(k => k.Benutzerkennung == Wert(form, "benutzer"));
                if (kunde == null || kunde.Pin != Wert(form, "pin"))
                {
                    return (403, Seite("Anmeldung", "<p class=\"fehler\">Anmeldename oder PIN falsch.</p>"), null);
                }
                string id = NeueId();
                sitzungen[id] = kunde;
                return (200, Seite("Übersicht", "<p>Willkommen, " + WebUtility.HtmlEncode(kunde.Name) + "</p>"), "sitzung=" + id);
            }
            string sitzung = Felder(cookie ?? "", ';').TryGetValue("sitzung", out string s) ? s : "";
            if (!sitzungen.TryGetValue(sitzung, out Kunde angemeldet))
            {
                return (401, Seite("Anmeldung", "<p class=\"fehler\">Bitte melden Sie sich an.</p>"), null);
            }
            if (methode == "GET" && pfad == "/web/konto")
            {
                Konto k = angemeldet.Konten.FirstOrDefault(x => x.Iban == Wert(query, "iban") || x.Kontonummer == Wert(query, "konto"));
                if (k == null) return (404, Seite("Konto", "<p class=\"fehler\">Konto unbekannt.</p>"), null);
                DateOnly von = Datum(Wert(query, "von"), k.Anfangsdatum);
                DateOnly bis = Datum(Wert(query, "bis"), DateOnly.MaxValue);
                StringBuilder sb = new StringBuilder();
                sb.Append("<h2>" + WebUtility.HtmlEncode(k.Produkt + " " + k.Iban) + "</h2>");
                sb.Append("<p>Kontostand: <span id=\"saldo\" data-datum=\"" + Heute.ToString("yyyyMMdd", Inv) + "\">"
                    + Betrag(k.Saldo(Heute)) + "</span> " + k.Waehrung + "</p>");
                sb.Append("<table id=\"umsaetze\">");
                foreach (Buchung b in k.Buchungen.Where(b => b.Datum >= von && b.Datum <= bis).OrderBy(b => b.Datum))
                {
                    sb.Append("<tr class=\"umsatz\" data-status=\"" + (b.Datum > Heute ? "vorgemerkt" : "gebucht") + "\">"
                        + "<td class=\"datum\">" + b.Datum.ToString("dd.MM.yyyy", Inv) + "</td>"
                        + "<td class=\"valuta\">" + b.Valuta.ToString("dd.MM.yyyy", Inv) + "</td>"
                        + "<td class=\"name\">" + WebUtility.HtmlEncode(b.Name ?? "") + "</td>"
                        + "<td class=\"vwz\">" + WebUtility.HtmlEncode(b.Vwz ?? "") + "</td>"
                        + "<td class=\"betrag\">" + Betrag(b.Betrag) + "</td></tr>");
                }
                sb.Append("</table>");
                return (200, Seite("Konto", sb.ToString()), null);
            }
            return (404, Seite("Fehler", "<p class=\"fehler\">Seite unbekannt.</p>"), null);
        }

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static string Betrag(decimal b)
        {
            return b.ToString("#,##0.00", CultureInfo.GetCultureInfo("de-DE"));
        }

        private static DateOnly Datum(string s, DateOnly sonst)
        {
            return DateOnly.TryParseExact(s, "yyyy-MM-dd", Inv, DateTimeStyles.None, out DateOnly d) ? d : sonst;
        }

        private static string Seite(string titel, string inhalt)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + titel + "</title></head><body>" + inhalt + "</body></html>";
        }

        private static string Wert(Dictionary<string, string> felder, string name)
        {
            return felder.TryGetValue(name, out string w) ? w : "";
        }

        private static Dictionary<string, string> Felder(string text, char trenner)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string teil in text.Split(trenner, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = teil.IndexOf('=');
                if (i > 0) d[WebUtility.UrlDecode(teil.Substring(0, i).Trim())] = WebUtility.UrlDecode(teil.Substring(i + 1).Trim());
            }
            return d;
        }
    }

    internal static class Web
    {
        public static void Beantworte(HttpListenerContext ctx, Bankrechner rechner)
        {
            string formular = ctx.Request.HttpMethod == "POST" ? new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd() : "";
            var (status, html, cookie) = rechner.VerarbeiteWeb(ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath.TrimEnd('/'),
                ctx.Request.Url.Query, formular, ctx.Request.Headers["Cookie"]);
            ctx.Response.StatusCode = status;
            if (cookie != null) ctx.Response.Headers.Add("Set-Cookie", cookie + "; Path=/web");
            byte[] daten = Encoding.UTF8.GetBytes(html);
            ctx.Response.ContentType = "text/html; charset=utf-8";
            ctx.Response.OutputStream.Write(daten, 0, daten.Length);
        }
    }
}

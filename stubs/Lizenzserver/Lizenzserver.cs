// Stand-in for the vendor's licence server (activation, licence check, password reset). The real
// server can't be had; this one refuses every request, so no licence, activation or reset is ever
// granted. It keeps nothing and calls nothing.
using System;

namespace Mibelix.Lizenzserver
{
    public class Antwort
    {
        public bool Erfolg { get; set; }
        public string Meldung { get; set; } = "";
        /// <summary>
        /// Der Freischaltcode einer erfolgreichen Freischaltung.
        /// </summary>
        public string Code { get; set; } = "";
    }

    public static class Server
    {
        public const string ABGELEHNT = "Der Lizenzserver hat die Anfrage abgelehnt.";

        /// <summary>
        /// Online-Freischaltung einer Version für einen Kunden.
        /// </summary>
        public static Antwort Freischalten(string sEMail, string sCheckSum, int iVersion, bool bZahlung)
        {
            return new Antwort { Erfolg = false, Meldung = ABGELEHNT };
        }

        /// <summary>
        /// Prüfung eines gespeicherten oder eingegebenen Freischaltcodes.
        /// </summary>
        public static Antwort PruefeCode(string sCode, string sCheckSum, int iVersion)
        {
            return new Antwort { Erfolg = false, Meldung = ABGELEHNT };
        }

        /// <summary>
        /// Zurücksetzen eines vergessenen Passworts.
        /// </summary>
        public static Antwort PasswortZuruecksetzen(string sEMail, string sBenutzer)
        {
            return new Antwort { Erfolg = false, Meldung = ABGELEHNT };
        }
    }
}

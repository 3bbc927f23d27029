// Stand-in for PayPal's payment service, which can't be had here: it reaches no network and
// carries out no payment; every payment is refused with its reason, so a PayPal order of the
// program is stored as not sent. It keeps nothing and calls nothing.
namespace Mibelix.PayPal
{
    public class Antwort
    {
        public bool Erfolg { get; set; }
        public string Meldung { get; set; } = "";
    }

    public static class Dienst
    {
        public const string ABGELEHNT = "PayPal-Zahlungen werden nicht unterstützt (Stand-in ohne Verbindung zu PayPal).";

        /// <summary>
        /// Eine Zahlung vom PayPal-Konto sKonto an den Empfänger.
        /// </summary>
        public static Antwort Zahlung(string sKonto, string sEmpfaenger, string sBetrag, string sWaehrung, string sVerwendungszweck)
        {
            return new Antwort { Erfolg = false, Meldung = ABGELEHNT };
        }
    }
}

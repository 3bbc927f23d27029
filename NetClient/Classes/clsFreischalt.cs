namespace Mibelix.Syleno.NetClient.Classes
{
    /// <summary>
    /// Die Freischaltungs-Zahlung über EBICS/PayPal: IsFreischalt ist während eines solchen
    /// Sendelaufs gesetzt, Success sagt danach, ob alle seine Aufträge von der Bank angenommen
    /// wurden. Über die Freischaltung selbst entscheidet allein die Lizenz (015 clsFreischalt.CheckPay).
    /// </summary>
    public static class clsFreischalt
    {
        public static bool IsFreischalt;
        public static bool Success;
    }
}

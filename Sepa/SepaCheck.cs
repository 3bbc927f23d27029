namespace Mibelix.Syleno.Sepa
{
    /// <summary>
    /// Prüfungen zu SEPA-Kontoverbindungen.
    /// </summary>
    public static class SepaCheck
    {
        /// <summary>
        /// Kontonummer und Bankleitzahl aus einer deutschen IBAN (DEpp BBBBBBBB KKKKKKKKKK, 22 Stellen,
        /// Leerzeichen erlaubt); die Kontonummer ohne führende Nullen. false für andere IBAN, dann bleiben
        /// konto und blz unverändert.
        /// </summary>
        public static bool GetKontoNrFromIBAN(string iban, ref string konto, ref string blz)
        {
            string s = (iban ?? "").Replace(" ", "").ToUpperInvariant();
            if (s.Length != 22 || !s.StartsWith("DE")) return false;
            for (int i = 2; i < 22; i++)
            {
                if (s[i] < '0' || s[i] > '9') return false;
            }
            blz = s.Substring(4, 8);
            konto = s.Substring(12).TrimStart('0');
            return true;
        }
    }
}

namespace Mibelix.Syleno.Procs
{
    public static partial class MibelixProcs
    {
        /// <summary>
        /// Ein gespeicherter Betrag ("1234,56", wie Konten.Saldo) zur Anzeige: "1.234,56".
        /// </summary>
        public static string FormatBetragOut(string s)
        {
            return FormatBetragOut(BetragWert(s));
        }
    }
}

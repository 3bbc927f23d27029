using System;
using System.Globalization;

namespace Mibelix.Syleno.Procs
{
    /// <summary>
    /// Umwandlungen von Datum (HBCI-Form JJJJMMTT), Uhrzeit, Beträgen und Texten.
    /// </summary>
    public static partial class MibelixProcs
    {
        private static readonly CultureInfo DE = CultureInfo.GetCultureInfo("de-DE");

        /// <summary>
        /// Eine Zahl am Anfang des Textes, sonst 0.
        /// </summary>
        public static int StringToInt(this string s)
        {
            if (String.IsNullOrEmpty(s)) return 0;
            s = s.Trim();
            int i = 0;
            if (i < s.Length && (s[i] == '-' || s[i] == '+')) i++;
            while (i < s.Length && Char.IsDigit(s[i])) i++;
            int wert;
            return Int32.TryParse(s.Substring(0, i), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out wert) ? wert : 0;
        }

        public static string Left(string s, int len)
        {
            if (s == null) return "";
            return s.Length <= len ? s : s.Substring(0, len);
        }

        public static string Right(string s, int len)
        {
            if (s == null) return "";
            return s.Length <= len ? s : s.Substring(s.Length - len);
        }

        public static string TodayHbci()
        {
            return ConvDate2Hbci(DateTime.Today);
        }

        /// <summary>
        /// Die Uhrzeit als HHmmss.
        /// </summary>
        public static string NowHbci()
        {
            return DateTime.Now.ToString("HHmmss");
        }

        public static string ConvDate2Hbci(DateTime d)
        {
            return d.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// DateTime.MinValue, wenn der Text kein Datum JJJJMMTT ist.
        /// </summary>
        public static DateTime ConvHbci2Date(string s)
        {
            DateTime d;
            return DateTime.TryParseExact(Left(s, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : DateTime.MinValue;
        }

        public static string ConvDate2String(DateTime d)
        {
            return d.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        public static string ConvHbci2DateString(string s)
        {
            DateTime d = ConvHbci2Date(s);
            return d == DateTime.MinValue ? "" : ConvDate2String(d);
        }

        /// <summary>
        /// Ein Datum in deutscher Schreibweise (TT.MM.JJJJ) als JJJJMMTT.
        /// </summary>
        public static string ConvDateString2Hbci(string s)
        {
            DateTime d;
            return DateTime.TryParse(s, DE, DateTimeStyles.None, out d) ? ConvDate2Hbci(d) : "";
        }

        /// <summary>
        /// HHmmss als HH:mm:ss.
        /// </summary>
        public static string ConvTime2String(string s)
        {
            if (s == null || s.Length < 6) return s ?? "";
            return s.Substring(0, 2) + ":" + s.Substring(2, 2) + ":" + s.Substring(4, 2);
        }

        /// <summary>
        /// Wochentag nach HBCI: 1 = Montag bis 7 = Sonntag.
        /// </summary>
        public static int HbciDayOfWeek(string s)
        {
            DateTime d = ConvHbci2Date(s);
            return d.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)d.DayOfWeek;
        }

        /// <summary>
        /// Der Wert eines Betrags in deutscher ("1.234,56") oder HBCI-Schreibweise ("1234,56"),
        /// oder mit Dezimalpunkt ("1234.56"); 0, wenn es keiner ist.
        /// </summary>
        public static double BetragWert(this string s)
        {
            if (String.IsNullOrWhiteSpace(s)) return 0;
            s = s.Trim().Replace("€", "").Replace("EUR", "").Trim();
            double d;
            if (s.Contains(","))
                return Double.TryParse(s, NumberStyles.Number, DE, out d) ? d : 0;
            return Double.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        /// <summary>
        /// Ein Betrag, wie er gespeichert wird: "1234,56".
        /// </summary>
        public static string Betrag2String(double d)
        {
            return d.ToString("0.00", DE);
        }

        public static string FormatBetrag(string s)
        {
            return Betrag2String(BetragWert(s));
        }

        /// <summary>
        /// Ein Betrag zur Anzeige: "1.234,56".
        /// </summary>
        public static string FormatBetragOut(double d)
        {
            return d.ToString("#,##0.00", DE);
        }

        public static void SetClipboardText(string s)
        {
            System.Windows.Clipboard.SetText(s ?? "");
        }
    }
}

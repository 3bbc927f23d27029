using System.Reflection;
using System.Text;

using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Gemeinsames der FinTS-Dialoge: Ordner der BPD-Dateien, Produktversion, Entwertung von
    /// Texten und das Lesen einer PIN/TAN-Antwort.
    /// </summary>
    public static class Globals
    {
        private static string mPathAppData;

        /// <summary>Ordner der BPD-Dateien und der HBCI-Einstellungen; vorgegeben die Einstellung AS_BPDPfad.</summary>
        public static string PathAppData
        {
            get { return mPathAppData ?? MibelixOption.GetSetting(MibelixOption.mibelixSettings.AS_BPDPfad); }
            set { mPathAppData = value; }
        }

        /// <summary>Version des Programms für HKVVB (höchstens 5 Zeichen, z.B. "9.0").</summary>
        public static string Produktversion
        {
            get
            {
                System.Version v = Assembly.GetExecutingAssembly().GetName().Version;
                return v.Major + "." + v.Minor;
            }
        }

        /// <summary>Entwertet die Syntaxzeichen ? @ ' : + eines Textes mit "?".</summary>
        public static string EntwerteString(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text ?? "")
            {
                if (c == '?' || c == '@' || c == '\'' || c == ':' || c == '+') sb.Append('?');
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Liest die Antwort im PIN/TAN-Verfahren: HNVSD ist nur ein Umschlag, sein Inhalt steht
        /// danach anstelle von HNVSK/HNVSD in der Nachricht.
        /// </summary>
        public static MibelixNachrichtBase DecryptPinTan(byte[] message, MibelixZugang zugang)
        {
            return MibelixNachrichtBase.Lies(Encoding.Latin1.GetString(message));
        }
    }

    /// <summary>
    /// Die HBCI-Einstellungen je Zugang (Bankleitzahl und Benutzerkennung) in HbciConfig.ini im
    /// Ordner Globals.PathAppData, z.B. die Kundensystem-ID aus der Synchronisierung.
    /// </summary>
    public static class HbciConfigFile
    {
        private static string Datei
        {
            get { return Globals.PathAppData + "HbciConfig.ini"; }
        }

        public static void SetKundensystemID(string blz, string benutzerkennung, string kundensystemID)
        {
            System.IO.Directory.CreateDirectory(Globals.PathAppData);
            clsINIFile.WriteIniValue(Datei, blz + "_" + benutzerkennung, "KundensystemID", kundensystemID);
        }

        internal static string GetKundensystemID(string blz, string benutzerkennung)
        {
            return clsINIFile.ReadIniValue(Datei, blz + "_" + benutzerkennung, "KundensystemID");
        }
    }
}

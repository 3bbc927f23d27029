/*
 * Appends one line per call to a single log file whose path is resolved lazily from the LogPath
 * setting. Each public method only formats a prefix and passes the text to Schreibe, which
 * serializes writes through one lock and swallows any exception. Setting PathLog overrides the
 * resolved path, and an empty value makes the next read resolve it from the setting again.
 */
using System;
using System.IO;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Procs
{
    /// <summary>
    /// Das Protokoll des Programms: eine Zeile je Aufruf in SyleNo.log im Log-Ordner. Fehler beim
    /// Schreiben werden übergangen, damit das Protokoll nie einen Vorgang abbricht.
    /// </summary>
    public static class Log
    {
        private const string LOGFILE = "SyleNo.log";
        private static string mPathLog = "";
        private static readonly object mLock = new object();

        public static string PathLog
        {
            get
            {
                // The setting is joined directly to the file name, so it must end with a directory
                // separator, e.g. "C:\Logs\" gives "C:\Logs\SyleNo.log".
                if (String.IsNullOrEmpty(mPathLog)) mPathLog = MibelixOption.GetSetting(MibelixOption.mibelixSettings.LogPath) + LOGFILE;
                return mPathLog;
            }
            set { mPathLog = value; }
        }

        public static void Add(string sText)
        {
            Schreibe(sText);
        }

        public static void DoLog(string sText)
        {
            // ToString() without a format uses the current culture, unlike AddWithDate's fixed
            // format with milliseconds.
            Schreibe(DateTime.Now.ToString() + ": " + sText);
        }

        public static void AddWithDate(string sText)
        {
            Schreibe(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff") + " " + sText);
        }

        public static void AddValue(string sName, object oValue)
        {
            // Convert.ToString gives "" for null, so the line then ends with "= ".
            Schreibe("  " + sName + " = " + Convert.ToString(oValue));
        }

        public static void AddNewLine()
        {
            Schreibe("");
        }

        public static void Info(string sText)
        {
            Schreibe("Info: " + sText);
        }

        public static void Error(string sWo, string sText)
        {
            Schreibe("FEHLER in " + sWo + ": " + sText);
        }

        /// <summary>
        /// Eine gelesene Nachricht, z.B. die entschlüsselte Antwort der Bank.
        /// </summary>
        public static void Read(string sWas, string sText)
        {
            Schreibe("Gelesen (" + sWas + "):" + Environment.NewLine + sText);
        }

        public static void ValueNachricht(string sName, string sText)
        {
            Schreibe("  Nachricht " + sName + ": " + sText);
        }

        public static void ClearLog()
        {
            try
            {
                File.Delete(PathLog);
            }
            catch { }
        }

        private static void Schreibe(string sZeile)
        {
            try
            {
                // The lock only orders writes within this process; if another process holds the
                // file, the catch drops the line.
                lock (mLock)
                {
                    File.AppendAllText(PathLog, sZeile + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}

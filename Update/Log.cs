using System;
using System.IO;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Update
{
    /// <summary>
    /// Das Protokoll von Update und Upgrade (Update.log im Ein-/Ausgabeordner). StartLog beginnt
    /// die Datei neu; ohne Pfad wird nichts geschrieben, und Fehler beim Schreiben werden
    /// übergangen.
    /// </summary>
    public static class Log
    {
        private static string mPathLog = null;

        public static string PathLog
        {
            get
            {
                if (mPathLog == null) mPathLog = MibelixOption.GetSetting(MibelixOption.mibelixSettings.IOPath) + "Update.log";
                return mPathLog;
            }
            set { mPathLog = value; }
        }

        public static void StartLog(string sText)
        {
            Schreibe(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + sText, false);
        }

        public static void Add(string sText)
        {
            Schreibe(DateTime.Now.ToString("HH:mm:ss") + " " + sText, true);
        }

        private static void Schreibe(string sZeile, bool bAnhaengen)
        {
            try
            {
                if (String.IsNullOrEmpty(PathLog)) return;
                if (bAnhaengen) File.AppendAllText(PathLog, sZeile + Environment.NewLine);
                else File.WriteAllText(PathLog, sZeile + Environment.NewLine);
            }
            catch { }
        }
    }
}

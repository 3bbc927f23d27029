using System;
using System.IO;
using System.Text;

namespace Mibelix.Syleno.NetClient
{
    /// <summary>
    /// Das Protokoll eines MibelixNet-Laufs (GetLog gibt es an den Aufrufer), bei DebugLog auch
    /// in der Datei Global.PathLog. Aktion, Status und Fortschritt gehen außerdem an das
    /// Verbindungsfenster, solange eines offen ist.
    /// </summary>
    public static class Log
    {
        internal enum eAnzeige
        {
            Aktion,
            Status,
            Progress
        }

        private static readonly StringBuilder mLog = new StringBuilder();
        private static readonly object mLock = new object();

        /// <summary>Wohin Aktion, Status und Fortschritt gehen; das Verbindungsfenster setzt es.</summary>
        internal static Action<eAnzeige, string> Anzeige;

        public static string Titel { get; set; } = "";

        public static void Clear()
        {
            lock (mLock)
            {
                mLog.Clear();
            }
        }

        public static void Add(string text)
        {
            lock (mLock)
            {
                mLog.AppendLine(text);
                if (Global.DebugLog && Global.PathLog != "")
                {
                    try
                    {
                        File.AppendAllText(Global.PathLog, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss ") + text + Environment.NewLine);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        /// <summary>Der Verlauf eines EBICS-Auftrags (TransactionTraceText) unter seinem Namen.</summary>
        public static void AddEbics(string titel, string trace)
        {
            Add("  " + titel + ":");
            Add(trace);
        }

        public static void ShowAktion(string text)
        {
            Add(text);
            Anzeige?.Invoke(eAnzeige.Aktion, text);
        }

        public static void ShowStatus(string text)
        {
            Add(text);
            Anzeige?.Invoke(eAnzeige.Status, text);
        }

        public static void ShowProgress(string text)
        {
            Add(text);
            Anzeige?.Invoke(eAnzeige.Progress, text);
        }

        public static string GetLog()
        {
            lock (mLock)
            {
                return (Titel != "" ? Titel + Environment.NewLine : "") + mLog.ToString();
            }
        }
    }
}

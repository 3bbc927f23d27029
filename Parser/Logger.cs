using System;
using System.Text;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Sammelt, was die Leser der Bank- und Importdateien melden; die Sende-Protokolle hängen den
    /// Text an, wenn ein Fehler dabei war oder das Parser-Protokoll eingeschaltet ist.
    /// </summary>
    public static class Logger
    {
        private static readonly StringBuilder mLog = new StringBuilder();

        public static string Log { get { return mLog.ToString(); } }

        public static bool HasError { get; private set; }

        /// <summary>
        /// Leert das Protokoll; jeder Leser beginnt damit, so meldet HasError nur seine Fehler.
        /// </summary>
        public static void Clear()
        {
            mLog.Clear();
            HasError = false;
        }

        public static void WriteLog(string sText, bool bError)
        {
            mLog.AppendLine(sText);
            if (bError) HasError = true;
        }
    }
}

using System.IO;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.NetClient
{
    /// <summary>
    /// Der Zustand von MibelixNet, den alle seine Instanzen teilen: Datenbank, Pfade, Protokoll-
    /// Schalter, Zeitraum des EBICS-Protokolls und das Verbindungsfenster. MibelixNet setzt ihn
    /// in seinem Konstruktor.
    /// </summary>
    public static class Global
    {
        public static Connection DbConn;
        public static string PathSyleNoRoot = "";
        public static string PathAppData = "";

        /// <summary>Protokolldatei, wenn DebugLog gesetzt ist.</summary>
        public static string PathLog = "";

        /// <summary>Aufträge nur protokollieren und als gesendet speichern, nicht an die Bank senden (AppData\SendSim.ini).</summary>
        public static bool SendSim;
        public static bool DebugLog;
        public static bool ExtendedLog;

        /// <summary>Zeitraum des EBICS-Protokolls (PTK), TT.MM.JJJJ.</summary>
        public static string ProtokollVonDatum = "";
        public static string ProtokollBisDatum = "";

        public static frmConnection frmConn;

        /// <summary>
        /// Bereit, wenn die Datenbank offen ist; legt den Ordner der EBICS-Zugänge an.
        /// </summary>
        public static bool Init()
        {
            if (DbConn == null || DbConn.State() != Connection.ConnectionStates.odbcOpen)
            {
                Log.Add("  Init: keine offene Datenbank");
                return false;
            }
            Directory.CreateDirectory(new MibelixContactFolder().FolderPath);
            return true;
        }
    }
}

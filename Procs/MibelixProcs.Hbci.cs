using System.IO;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Procs
{
    public static partial class MibelixProcs
    {
        /// <summary>
        /// Die Adresse und HBCI-Version einer Bank aus dem Bankleitzahlen-Verzeichnis blz.ai9 (für
        /// alle Benutzer, sonst aus FixData): für PIN/TAN die PIN/TAN-Adresse, sonst die HBCI-Adresse.
        /// false, wenn die Bank fehlt oder keine Adresse hat.
        /// </summary>
        public static bool SucheHbciDataOnline(HbSecModus modus, string blz, out string url, out string version)
        {
            url = "";
            version = "";
            string datei = MibelixOption.Paths.AllUser + "blz.ai9";
            if (!File.Exists(datei)) datei = MibelixOption.Paths.FixData + "blz.ai9";
            if (!File.Exists(datei)) return false;
            Connection db = new Connection(datei, "");
            try
            {
                if (db.State() != Connection.ConnectionStates.odbcOpen) return false;
                using (RecordSet rs = new RecordSet("SELECT * FROM BLZ WHERE BLZ = @p0", db, blz))
                {
                    if (rs.EOF) return false;
                    bool pinTan = modus == HbSecModus.PinTan;
                    url = rs.GetValue(pinTan ? "PinTanUrl" : "HbciUrl");
                    version = rs.GetValue(pinTan ? "PinTanVersion" : "HbciVersion");
                }
            }
            finally
            {
                db.Close();
            }
            return url != "";
        }

        /// <summary>
        /// Ab welchem Tag (JJJJMMTT) die Umsätze eines Kontos abgerufen werden: ab dem Buchungstag
        /// des letzten gespeicherten Umsatzes (Umsätze desselben Tages können nachkommen; doppelte
        /// übergeht das Schreiben in die Datenbank), ohne Umsätze sDatum ("" so weit die Bank sie hat).
        /// Die Abfrage ist für SQLite und SQL Server dieselbe.
        /// </summary>
        public static string GetUmsAbfrageAbDatum(int KontoID, string sDatum, Connection db, bool bSqlServer)
        {
            using (RecordSet rs = new RecordSet("SELECT MAX(Buchungsdatum) AS Letzter FROM Umsätze WHERE KontoID = @p0", db, KontoID))
            {
                string letzter = rs.EOF ? "" : rs.GetValue("Letzter");
                return letzter.Length == 8 ? letzter : sDatum ?? "";
            }
        }
    }
}

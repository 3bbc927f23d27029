using System.IO;
using System.Windows;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Log = Mibelix.Syleno.Procs.Log;
using Mibelix.Syleno.Send;

namespace Mibelix.Syleno.Exe
{
    /// <summary>Neuer Bankzugang: der Einrichtungsassistent (frmZugangNeu), beim Start ohne Konten von selbst.</summary>
    public static class clsHbSubs
    {
        /// <summary>
        /// Hat die Datenbank des angemeldeten Benutzers noch kein Konto, startet die Einrichtung
        /// eines Bankzugangs; true, wenn sie gestartet wurde.
        /// </summary>
        public static bool CheckKeinKonto()
        {
            if (!Database.Login()) return false;
            if (Database.Db.GetMax("ID", "Konten") > 0) return false;
            Log.Add("CheckKeinKonto: keine Konten - Einrichtung starten");
            NeuesKonto();
            return true;
        }

        /// <summary>Der Einrichtungsassistent für einen neuen Bankzugang (HBCI/FinTS mit PIN/TAN).</summary>
        public static bool NeuesKonto()
        {
            if (!Database.Login()) return false;
            frmZugangNeu frm = new frmZugangNeu(Database.Db);
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                frm.Owner = Application.Current.MainWindow;
            frm.ShowDialog();
            return frm.Result;
        }

        /// <summary>
        /// Legt den Zugang (BankDaten, PIN/TAN) zur Bankleitzahl an, mit Name, Adresse und HBCI-Version
        /// aus dem Bankleitzahlen-Verzeichnis; ohne PIN (sie wird abgefragt). Seine ID, 0 wenn die Bank
        /// keine PIN/TAN-Adresse hat.
        /// </summary>
        public static int LegeZugangAn(Connection db, string blz, string benutzer, string kundenId)
        {
            if (!MibelixProcs.SucheHbciDataOnline(HbSecModus.PinTan, blz, out string url, out string version)) return 0;
            int id = db.GetMax("ID", "BankDaten") + 1;
            int hbciVersion = MibelixProcs.StringToInt(version.Replace(".", ""));
            db.Execute("INSERT INTO BankDaten (ID, BankName, Bankleitzahl, Benutzerkennung, KundenID, Kommunikationsadresse, HBCIVersion, "
                + "Sicherheitsmodus, Sicherheitsmedium) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                id, BankName(blz), blz, benutzer, kundenId, url, hbciVersion < 300 ? 300 : hbciVersion,
                (int)HbSecModus.PinTan, (int)HbMedium.HbciPinTAN);
            return id;
        }

        /// <summary>Der Name der Bank aus dem Bankleitzahlen-Verzeichnis blz.ai9; "" wenn sie fehlt.</summary>
        public static string BankName(string blz)
        {
            string datei = MibelixOption.Paths.AllUser + "blz.ai9";
            if (!File.Exists(datei)) datei = MibelixOption.Paths.FixData + "blz.ai9";
            if (!File.Exists(datei)) return "";
            Connection verz = new Connection(datei, "");
            try
            {
                if (verz.State() != Connection.ConnectionStates.odbcOpen) return "";
                using (RecordSet rs = new RecordSet("SELECT Name FROM BLZ WHERE BLZ = @p0", verz, blz))
                {
                    return rs.EOF ? "" : rs.GetValue("Name");
                }
            }
            finally
            {
                verz.Close();
            }
        }
    }
}

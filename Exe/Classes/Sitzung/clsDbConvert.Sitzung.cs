using System;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;

namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Die Umstellung der geöffneten Benutzerdatenbank beim Anmelden.
    /// </summary>
    public static partial class clsDbConvert
    {
        /// <summary>Die Datenbank dieser Anmeldung wurde umgestellt.</summary>
        private static bool mKonvertiert;

        /// <summary>
        /// Stellt User.Db nach Rückfrage von der Version dbVersion auf 900 um; falsch, wenn der
        /// Benutzer ablehnt oder die Umstellung scheitert (die Anmeldung bricht dann ab).
        /// </summary>
        public static bool Convert(int dbVersion)
        {
            Log.Add("clsDbConvert: Version " + dbVersion.ToString());
            if (MessageBox.Show("Ihre Datenbank stammt aus einer älteren Programmversion (Datenbank-Version " + dbVersion.ToString()
                + ") und wird jetzt für diese Version umgestellt." + Environment.NewLine + Environment.NewLine + "Möchten Sie fortfahren?",
                "Datenbank umstellen", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return false;
            }
            try
            {
                Konvertiere(User.Db, Global.PathFixData + "HbLeer9.new");
                mKonvertiert = true;
                return true;
            }
            catch (Exception ex)
            {
                Log.Add("clsDbConvert: " + ex.ToString());
                MessageBox.Show("Die Datenbank konnte nicht umgestellt werden:" + Environment.NewLine + ex.Message,
                    "Datenbank umstellen", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Eine bei dieser Anmeldung umgestellte Datenbank stammt aus der Zeit vor dem Eintrag
        /// zum 4-Augen-Prinzip; ohne ihn schaltete das Programm das Prinzip ein. Sie bekommt den
        /// Eintrag "KEIN4AUGEN", und die Anmeldung arbeitet ohne das Prinzip weiter.
        /// </summary>
        public static void CheckConvert4Augen()
        {
            if (!mKonvertiert) return;
            mKonvertiert = false;
            using (RecordSet rs = new RecordSet("SELECT ID FROM Daten WHERE Typ = @p0", User.Db, (int)clsDb.mibelixTabelleID.tbDaten4Augen))
            {
                if (!rs.EOF) return;
            }
            User.Db.Execute("INSERT INTO Daten (ID, Typ, Daten) VALUES (@p0, @p1, @p2)", clsDb.FindLastID("Daten") + 1,
                (int)clsDb.mibelixTabelleID.tbDaten4Augen, clsSecure.SubEncrypt("KEIN4AUGEN"));
            Log.Add("CheckConvert4Augen: KEIN4AUGEN eingetragen");
            User.Is4AugenPrinzip = false;
            User.SaveBuch = false;
            User.SaveSend = false;
            User.SetMainWinTitle();
        }
    }
}

using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Lizenzangaben in der Benutzerdatenbank.
    /// </summary>
    public static class clsComm
    {
        /// <summary>
        /// Vermerkt in der geöffneten Datenbank (Daten-Eintrag tbDatenEMail) die E-Mail-Adresse
        /// der Lizenz, mit der sie benutzt wird; ohne Adresse bleibt der Eintrag, wie er ist.
        /// </summary>
        public static void SaveMail()
        {
            if (User.Archiv || Global.Comm == null || Global.Comm.User == null) return;
            string sMail = (Global.Comm.User.EMail ?? "").Trim();
            if (sMail == "") return;
            using (RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = @p0", User.Db, (int)clsDb.mibelixTabelleID.tbDatenEMail))
            {
                if (rs.EOF)
                {
                    rs.AddNew();
                    rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                    rs.SetLong("Typ", (int)clsDb.mibelixTabelleID.tbDatenEMail);
                }
                else if (rs.GetValue("Daten") == sMail)
                {
                    return;
                }
                rs.SetValue("Daten", sMail);
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.Update();
            }
        }
    }
}

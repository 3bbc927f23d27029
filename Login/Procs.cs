using System;
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Secure;

namespace Mibelix.Syleno.Login
{
    /// <summary>
    /// Hilfen der Anmeldung: Lizenzstand, Passwort und Art einer Datenbank, Einträge der
    /// Benutzerliste (Tabelle UserDaten in Userdat9.udb). Das Passwort einer Datenbank steht in
    /// Optionen.Passwort, das eines eingeschränkten Benutzers in Benutzer.Pwd seines Namens.
    /// </summary>
    public static partial class Procs
    {
        /// <summary>
        /// Wahr, wenn die Datei eine SQLite-Datenbank ist (Dateikopf "SQLite format 3").
        /// </summary>
        public static bool IsSqliteDB(string sPath)
        {
            if (!File.Exists(sPath)) return false;
            byte[] b = new byte[16];
            using (FileStream fs = new FileStream(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (fs.Read(b, 0, b.Length) < b.Length) return false;
            }
            return Encoding.ASCII.GetString(b) == "SQLite format 3\0";
        }

        /// <summary>
        /// Wahr bei der Steuerdatei einer SQL-Server-Datenbank (*.alfsql9, 8, 7).
        /// </summary>
        public static bool IsSQLServer(string sPath)
        {
            return Path.GetExtension(sPath).StartsWith(".alfsql", StringComparison.OrdinalIgnoreCase);
        }

        #region Lizenz
        /// <summary>
        /// Kopfzeile der Anmelde-Fenster: Programm, Version der Lizenz und Lizenznehmer.
        /// </summary>
        public static string CommRegDaten { get; private set; } = "";

        /// <summary>
        /// Ob das Programm freigeschaltet ist.
        /// </summary>
        public static bool CommRegOK { get; private set; }

        /// <summary>
        /// Liest den Stand der Lizenz (Comm.Global.Lizenz) für CommRegDaten und CommRegOK.
        /// </summary>
        public static void CommRegState()
        {
            MibelixComm comm = Comm.Global.Lizenz;
            UserDaten user = comm.User;
            CommRegOK = user != null && user.State >= mibelixCommState.Einzelnutzer && user.State < mibelixCommState.csUserErledigt;
            if (comm.Error.Code == 999) CommRegDaten = MibelixOption.PROGRAMMNAME + ": Lizenzdaten nicht lesbar " + comm.Error.Text;
            else if (CommRegOK) CommRegDaten = MibelixOption.PROGRAMMNAME + " " + comm.StatusText + ", registriert für " + (user.Vorname + " " + user.Nachname).Trim();
            else CommRegDaten = MibelixOption.PROGRAMMNAME + " " + comm.StatusText;
        }

        /// <summary>
        /// Bei der Anmeldung ohne Passwort: die Datenbank bekommt ihre DbId, wie nach
        /// CheckPassword, falls sie noch keine hat.
        /// </summary>
        public static void CommRegDatum(UserData u)
        {
            Connection db = clsSecure.OpenConnection(u.DbPath);
            if (db == null) return;
            u.DbId = SetzeDbId(db);
            db.Close();
        }
        #endregion

        #region Passwort
        /// <summary>
        /// Wahr, wenn die Datenbank des Benutzers ein Passwort hat; setzt auch HasPassword.
        /// </summary>
        public static bool PasswordExists(UserData u)
        {
            bool bOldDb, bError;
            u.HasPassword = PasswordExists(u, false, out bOldDb, out bError);
            return u.HasPassword;
        }

        /// <summary>
        /// Wahr, wenn die Datenbank ein Passwort hat; liest auch ihre DbId. error: sie lässt sich
        /// nicht öffnen; oldDb: sie ist keine Datenbank des Programms (ohne Optionen). Zum
        /// Zurückspielen einer Sicherung (fromBackup) soll auch eine, die nicht aufgeht, ersetzt
        /// werden können: sie gilt dann als defekt (oldDb), nicht als Fehler.
        /// </summary>
        public static bool PasswordExists(UserData u, bool fromBackup, out bool oldDb, out bool error)
        {
            oldDb = false;
            error = false;
            Connection db = clsSecure.OpenConnection(u.DbPath);
            if (db == null)
            {
                Log.DoLog("PasswordExists: Datenbank nicht geöffnet " + u.DbPath);
                if (fromBackup) oldDb = true;
                else error = true;
                return false;
            }
            try
            {
                string sPwd = Passwort(db, u);
                if (sPwd == null)
                {
                    oldDb = true;
                    return false;
                }
                u.DbId = LeseDbId(db);
                return sPwd != "";
            }
            finally
            {
                db.Close();
            }
        }

        /// <summary>
        /// Wahr, wenn sPwd das Passwort der Datenbank des Benutzers ist; die Datenbank bekommt dann
        /// ihre DbId, falls sie noch keine hat.
        /// </summary>
        public static bool CheckPassword(ref UserData u, string sPwd)
        {
            Connection db = clsSecure.OpenConnection(u.DbPath);
            if (db == null) return false;
            try
            {
                if (Passwort(db, u) != sPwd) return false;
                u.DbId = SetzeDbId(db);
                return true;
            }
            finally
            {
                db.Close();
            }
        }

        /// <summary>
        /// Fragt nach dem Passwort der Datenbank und prüft es; sPwd ist dann das eingegebene.
        /// false bei falschem Passwort oder Abbruch.
        /// </summary>
        public static bool GetAndCheckPwd(ref UserData u, ref string sPwd)
        {
            string s = MibelixOption.InputBox("Bitte geben Sie das Passwort der Datenbank ein:\n" + u.DbPath, "Passwort", true);
            if (string.IsNullOrEmpty(s) || !CheckPassword(ref u, s)) return false;
            sPwd = s;
            return true;
        }

        /// <summary>
        /// Setzt das Passwort der Datenbank ("" = keins) und bei jedem Benutzer mit dieser
        /// Datenbank, ob es über den Hersteller zurückgesetzt werden darf (UserDaten.PwdReset).
        /// </summary>
        public static void ChangePassword(string sPath, string sPwd, bool bResetAllowed)
        {
            Connection db = clsSecure.OpenConnection(sPath);
            if (db == null) throw new IOException("Die Datenbank " + sPath + " lässt sich nicht öffnen");
            db.Execute("UPDATE Optionen SET Passwort = @p0", sPwd ?? "");
            db.Close();

            Connection conn = clsSecure.OpenUserDb(MibelixOption.GetSetting(MibelixOption.mibelixSettings.Userdat));
            RecordSet rs = new RecordSet("SELECT * FROM UserDaten", conn);
            while (!rs.EOF)
            {
                if (string.Equals(MibelixOption.GetFullPath(rs.GetValue("Pfad")), sPath, StringComparison.OrdinalIgnoreCase))
                    rs.SetBool("PwdReset", bResetAllowed);
                rs.MoveNext();
            }
            rs.Update();
            rs.Close();
            conn.Close();
        }

        /// <summary>
        /// Das gespeicherte Passwort: Optionen.Passwort, beim eingeschränkten Benutzer das seines
        /// Eintrags in Benutzer ("" ohne Eintrag); null, wenn die Datenbank keine Optionen hat.
        /// </summary>
        private static string Passwort(Connection db, UserData u)
        {
            RecordSet rs;
            try
            {
                rs = new RecordSet("SELECT * FROM Optionen", db);
            }
            catch (DbException)
            {
                return null;
            }
            string s = rs.EOF ? null : rs.GetValue("Passwort");
            rs.Close();
            if (s == null || !u.Eingeschr) return s;

            rs = new RecordSet("SELECT Pwd FROM Benutzer WHERE Name = @p0", db, u.UserName);
            s = rs.EOF ? "" : rs.GetValue("Pwd");
            rs.Close();
            return s;
        }

        /// <summary>
        /// Die Kennung der Datenbank für das Zurücksetzen des Passworts beim Hersteller
        /// (Optionen.DbId); 0, solange sie mit dieser Version nicht angemeldet war.
        /// </summary>
        private static int LeseDbId(Connection db)
        {
            RecordSet rs = new RecordSet("SELECT * FROM Optionen", db);
            try
            {
                return rs.EOF ? 0 : rs.GetLong("DbId");
            }
            catch (ArgumentException)
            {
                // Datenbank einer früheren Version, ohne die Spalte
                return 0;
            }
            finally
            {
                rs.Close();
            }
        }

        /// <summary>
        /// Gibt der Datenbank bei ihrer ersten Anmeldung eine DbId und liefert sie.
        /// </summary>
        private static int SetzeDbId(Connection db)
        {
            int iDbId = LeseDbId(db);
            if (iDbId != 0) return iDbId;
            iDbId = RandomNumberGenerator.GetInt32(1, int.MaxValue);
            try
            {
                db.Execute("UPDATE Optionen SET DbId = @p0", iDbId);
            }
            catch (DbException)
            {
                return 0;
            }
            return iDbId;
        }
        #endregion

        #region Benutzer
        /// <summary>
        /// Der Eintrag des Benutzers in der Benutzerliste (UserDaten) zum Ändern; conn ist dann
        /// offen, der Aufrufer schließt sie. null (conn geschlossen), wenn es ihn nicht gibt.
        /// </summary>
        public static RecordSet FindUser(ref Connection conn, int iUserID)
        {
            conn = clsSecure.OpenUserDb(MibelixOption.GetSetting(MibelixOption.mibelixSettings.Userdat));
            RecordSet rs = new RecordSet("SELECT * FROM UserDaten WHERE UserId = @p0", conn, iUserID);
            if (!rs.EOF) return rs;
            rs.Close();
            conn.Close();
            return null;
        }

        /// <summary>
        /// Eine Datenbank einer früheren Version (*.alfdb7/8, Steuerdatei *.alfsql7/8) wird als
        /// *.alfdb9/*.alfsql9 daneben kopiert, sPath nennt dann die Kopie; ihre Tabellen bringt
        /// das Programm beim Öffnen auf den Stand. Mit iUserID &gt; 0 bekommt dessen Eintrag in
        /// der Benutzerliste den neuen Pfad, sonst speichert ihn der Aufrufer. false, wenn eine
        /// schon vorhandene Kopie nicht ersetzt werden soll.
        /// </summary>
        public static bool CheckIsOldDb(ref string sPath, int iUserID)
        {
            string sExt = Path.GetExtension(sPath).ToLowerInvariant();
            if (sExt != ".alfdb7" && sExt != ".alfdb8" && sExt != ".alfsql7" && sExt != ".alfsql8") return true;
            string sNeu = Path.ChangeExtension(sPath, sExt.Substring(0, sExt.Length - 1) + "9");
            if (File.Exists(sNeu) && !FrageErsetzen(sNeu)) return false;
            File.Copy(sPath, sNeu, true);
            Log.DoLog("CheckIsOldDb: " + sPath + " -> " + sNeu);
            sPath = sNeu;
            if (iUserID > 0)
            {
                Connection conn = null;
                RecordSet rs = FindUser(ref conn, iUserID);
                if (rs != null)
                {
                    rs.SetValue("Pfad", MibelixOption.GetRelativePath(sNeu));
                    rs.Update();
                    rs.Close();
                    conn.Close();
                }
            }
            return true;
        }

        private static bool FrageErsetzen(string sNeu)
        {
            return MessageBox.Show("Die Datenbank\n" + sNeu + "\ngibt es schon. Soll sie durch eine Kopie der alten Datenbank ersetzt werden?",
                "Datenbank", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Legt einen Benutzer an: mit bNeueDb die neue Datenbank sDbPfad als Kopie von
        /// FixData\HbLeer9.new mit dem Passwort sPwd, sonst mit der vorhandenen Datenbank; dazu
        /// seine Optionendatei aus FixData\Options.aop9. Er kommt in die Benutzerliste und wird
        /// der aktive.
        /// </summary>
        public static UserData NeuerBenutzer(string sName, string sDbPfad, bool bNeueDb, string sPwd, bool bPwdReset)
        {
            if (bNeueDb)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(sDbPfad));
                File.Copy(MibelixOption.Paths.FixData + "HbLeer9.new", sDbPfad);
                Connection db = clsSecure.OpenConnection(sDbPfad);
                db.Execute("UPDATE Optionen SET Passwort = @p0", sPwd ?? "");
                db.Close();
            }
            UserData u = new UserData();
            u.UserName = sName;
            u.DbPath = sDbPfad;
            u.IniFile = MibelixOption.Paths.CurUser + Path.GetFileNameWithoutExtension(sDbPfad) + ".aop9";
            if (!File.Exists(u.IniFile)) File.Copy(MibelixOption.Paths.FixData + "Options.aop9", u.IniFile);
            u.PwdResetAllowed = bPwdReset;
            u.HasPassword = !string.IsNullOrEmpty(sPwd);
            UserList.Add(ref u);
            UserList.SetAktiv(u);
            Log.DoLog("Neuer Benutzer: " + sName + " " + sDbPfad);
            return u;
        }

        /// <summary>
        /// Zeigt die Daten des Benutzers zum Ändern (EditWindow). Hat die Datenbank ein Passwort,
        /// das noch nicht eingegeben ist (mustEnter), wird zuerst danach gefragt. pwd ist das
        /// Passwort der Datenbank, danach das neue. Wahr, wenn etwas geändert wurde.
        /// </summary>
        public static bool EditUser(UserData u, bool mustEnter, ref string pwd)
        {
            if (mustEnter && PasswordExists(u) && !GetAndCheckPwd(ref u, ref pwd))
            {
                MessageBox.Show("Das eingegebene Passwort ist falsch.", "Daten ändern");
                return false;
            }
            string sVorher = u.UserName + "\t" + u.DbPath + "\t" + u.IniFile + "\t" + u.PwdResetAllowed + "\t" + pwd;
            EditWindow win = new EditWindow();
            win.Pwd = pwd;
            win.User = u;
            win.ShowDialog();
            pwd = win.Pwd;
            return sVorher != u.UserName + "\t" + u.DbPath + "\t" + u.IniFile + "\t" + u.PwdResetAllowed + "\t" + pwd;
        }

        /// <summary>
        /// Bittet den Hersteller, das vergessene Passwort der Datenbank zurückzusetzen; gibt er es
        /// frei, hat die Datenbank kein Passwort mehr. Gibt seine Antwort als Text.
        /// </summary>
        public static string PasswortZuruecksetzen(UserData u, string sEMail)
        {
            Mibelix.Lizenzserver.Antwort a = Mibelix.Lizenzserver.Server.PasswortZuruecksetzen(sEMail, u.UserName);
            Log.DoLog("PasswortZuruecksetzen: " + u.UserName + " " + a.Erfolg.ToString());
            if (!a.Erfolg) return a.Meldung;
            ChangePassword(u.DbPath, "", u.PwdResetAllowed);
            u.HasPassword = false;
            return "Das Passwort wurde zurückgesetzt. Melden Sie sich ohne Passwort an und vergeben Sie unter \"Daten ändern\" ein neues.";
        }
        #endregion
    }
}

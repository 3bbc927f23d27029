using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Login
{
    /// <summary>
    /// Die Anmeldung für das Programm: Benutzer wählen und anmelden, wechseln, löschen, ändern
    /// und neu anlegen. Die Benutzer stehen in der Benutzerliste (UserList).
    /// </summary>
    public class MibelixLogin
    {
        /// <summary>
        /// Der angemeldete Benutzer.
        /// </summary>
        public UserData ActiveUser
        {
            get { return UserList.ActiveUser; }
        }

        /// <summary>
        /// Zeigt die Anmeldung (LoginWindow); nach der Anmeldung sind die Optionen des Benutzers
        /// geladen. false bei Abbruch.
        /// </summary>
        public bool Login(ref int UserID, ref string UserName, ref string DbPath)
        {
            Log.DoLog("MibelixLogin.Login");
            UserList.Fill();
            LoginWindow win = new LoginWindow(false);
            win.ShowDialog();
            if (win.Cancel || win.User == null) return false;

            Anmelden(win.User, ref UserID, ref UserName, ref DbPath);
            MibelixOption.SettingsFile = win.User.IniFile;
            MibelixOption.Serializer.LoginUser(win.User.IniFile, MibelixOption.Paths.Layouts);
            return true;
        }

        /// <summary>
        /// Wechsel zu einem anderen Benutzer während der Sitzung (aus den Demo-Daten zu jedem).
        /// UsrOpt ist seine Optionendatei; sie lädt der Aufrufer, nachdem er den bisherigen
        /// Benutzer abgemeldet hat.
        /// </summary>
        public bool ChangeUser(ref int UserID, ref string UserName, ref string UsrPath, ref string UsrOpt, bool fromDemo)
        {
            Log.DoLog("MibelixLogin.ChangeUser");
            UserChange win = new UserChange(fromDemo);
            win.ShowDialog();
            if (win.User == null) return false;

            Anmelden(win.User, ref UserID, ref UserName, ref UsrPath);
            UsrOpt = win.User.IniFile;
            return true;
        }

        /// <summary>
        /// Löscht einen anderen Benutzer aus der Liste (auf Wunsch mit seiner Datenbank); false,
        /// wenn keiner gelöscht wurde.
        /// </summary>
        public bool DeleteUser()
        {
            Log.DoLog("MibelixLogin.DeleteUser");
            UserChange win = new UserChange(false);
            win.DeleteUser = true;
            win.ShowDialog();
            return win.User != null;
        }

        /// <summary>
        /// Ändert die Daten des angemeldeten Benutzers (nach Eingabe seines Passworts).
        /// </summary>
        public bool EditUser(ref int userID, ref string userName, ref string DbPath)
        {
            UserData u = UserList.ActiveUser;
            if (u == null) return false;
            string pwd = "";
            if (!Procs.EditUser(u, true, ref pwd)) return false;

            Anmelden(u, ref userID, ref userName, ref DbPath);
            return true;
        }

        /// <summary>
        /// Legt einen Benutzer an (Wizard, mit neuer oder vorhandener Datenbank); er ist dann der
        /// angemeldete.
        /// </summary>
        public bool AddUser(ref int userID, ref string userName, ref string userPath)
        {
            Log.DoLog("MibelixLogin.AddUser");
            if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.WizzNeueDB, true)) return false;
            Wizard win = new Wizard();
            win.ShowDialog();
            if (!win.Result) return false;

            Anmelden(win.User, ref userID, ref userName, ref userPath);
            return true;
        }

        private static void Anmelden(UserData u, ref int UserID, ref string UserName, ref string DbPath)
        {
            UserList.ActiveUser = u;
            UserID = u.UserID;
            UserName = u.UserName;
            DbPath = u.DbPath;
            Log.DoLog("Angemeldet: " + u.UserName + " " + u.DbPath);
        }
    }
}

/*
 * Exercises the user list behind the login and the passwords of the user databases. The
 * constructor deletes the Userdat and Eingeschraenkt files and clears UserList.ActiveUser, so each
 * test starts from an empty list. Every database and ini file a test creates lives in its own
 * temporary folder, which Dispose removes. UserList.Fill reloads Items from those files, so the
 * tests call it after each change before they check names, flags or IDs.
 */
using System;
using System.IO;
using System.Linq;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Login;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Secure;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Die Anmeldung: die Benutzerliste (Tabelle UserDaten in CurUser/Userdat9.udb, der
    /// eingeschränkte Benutzer in AllUser/Eingeschraenkt.xml) und die Passwörter der Datenbanken.
    /// Jeder Test beginnt mit einer leeren Liste.
    /// </summary>
    [Collection("Userdat9")]
    public class LoginTests : IDisposable
    {
        /// <summary>
        /// The Guid gives each test instance its own folder, so one run never meets another's
        /// files.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "LoginTests_" + Guid.NewGuid().ToString("N"));
        private readonly string mUserdat = MibelixOption.GetSetting(MibelixOption.mibelixSettings.Userdat);
        private readonly string mEingeschr = MibelixOption.GetSetting(MibelixOption.mibelixSettings.Eingeschraenkt);

        public LoginTests()
        {
            Directory.CreateDirectory(mDir);
            // Removing both files is what gives the empty list; the restricted user comes only
            // from the Eingeschraenkt file.
            if (File.Exists(mUserdat)) File.Delete(mUserdat);
            if (File.Exists(mEingeschr)) File.Delete(mEingeschr);
            UserList.ActiveUser = null;
        }

        public void Dispose()
        {
            Directory.Delete(mDir, true);
        }

        private UserData Profil(string sName, string sDb)
        {
            // The ini file goes into the temporary folder so Dispose removes it together with the
            // databases.
            return new UserData { UserName = sName, DbPath = sDb, IniFile = Path.Combine(mDir, sName + ".aop9") };
        }

        private static string[] Namen(System.Collections.Generic.IEnumerable<UserData> liste)
        {
            return liste.Select(u => u.UserName).ToArray();
        }

        [Fact]
        public void Benutzer_anlegen_auflisten_aktiv_setzen_und_loeschen_neben_dem_eingeschraenkten()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(mEingeschr));
            // Its IniDatei is empty, yet Fill reports this restricted user first, with UserID 0
            // and the Optionen setting as ini file.
            File.WriteAllText(mEingeschr, "<USER><Name>Azubi</Name><Pfad>" + Path.Combine(mDir, "Anna.alfdb9") + "</Pfad><IniDatei></IniDatei></USER>");
            UserList.Fill();
            UserData anna = Profil("Anna", Path.Combine(mDir, "Anna.alfdb9"));
            UserData bernd = Profil("Bernd", Path.Combine(mDir, "Bernd.alfdb9"));
            // Add takes the profile by ref and gives it the UserID that the later assertions and
            // Delete use.
            UserList.Add(ref anna);
            UserList.Add(ref bernd);
            UserList.SetAktiv(bernd);

            UserList.Fill();
            var liste = UserList.Items;
            Assert.Equal(new[] { "Azubi", "Anna", "Bernd" }, Namen(liste));
            Assert.True(liste[0].Eingeschr);
            Assert.Equal(0, liste[0].UserID);
            Assert.Equal(MibelixOption.GetSetting(MibelixOption.mibelixSettings.Optionen), liste[0].IniFile);
            Assert.Equal(new[] { false, false, true }, liste.Select(u => u.Aktiv).ToArray());
            Assert.Equal(bernd.UserID, liste[2].UserID);

            // Dieselben Zeilen lesen Datensicherung, Support und Konvertierung.
            Connection conn = clsSecure.OpenUserDb(mUserdat);
            // The restricted user is not a table row: the table holds two rows, and ordered by
            // UserId the second one is the active user.
            RecordSet rs = new RecordSet("SELECT * FROM UserDaten ORDER BY UserId", conn);
            Assert.Equal(2, rs.RecordCount);
            rs.MoveNext();
            Assert.Equal("Bernd", rs.GetValue("Name"));
            Assert.True(rs.GetBool("Aktiv"));
            rs.Close();
            conn.Close();

            UserList.ActiveUser = liste[2];
            // With the active user set, FillWechselList offers everyone else, the restricted user
            // included.
            UserList.FillWechselList();
            Assert.Equal(new[] { "Azubi", "Anna" }, Namen(UserList.WechselList));

            UserList.Delete(anna.UserID);
            UserList.Fill();
            Assert.Equal(new[] { "Azubi", "Bernd" }, Namen(UserList.Items));
            // UserID 0 addresses the restricted user, so Delete(0) removes it from the list as
            // well.
            UserList.Delete(0);
            UserList.Fill();
            Assert.Equal(new[] { "Bernd" }, Namen(UserList.Items));
        }

        [Fact]
        public void Neue_Datenbank_mit_Passwort_richtig_und_falsch()
        {
            UserList.Fill();
            string sDb = Path.Combine(mDir, "Daten", "Carla.alfdb9");
            // The database goes into a subfolder the test never creates, and the new user ends up
            // as the only, active list entry.
            UserData u = Procs.NeuerBenutzer("Carla", sDb, true, "geheim", true);

            Assert.True(Procs.PasswordExists(u));
            // A wrong password fails and leaves DbId at 0; only the right one sets a DbId, and
            // opening the file directly with the wrong password ends in odbcNeedLogon.
            Assert.False(Procs.CheckPassword(ref u, "falsch"));
            Assert.Equal(0, u.DbId);
            Assert.True(Procs.CheckPassword(ref u, "geheim"));
            Assert.NotEqual(0, u.DbId);
            Assert.Equal(Connection.ConnectionStates.odbcNeedLogon, new Connection(sDb, "falsch").State());

            UserList.Fill();
            UserData gelesen = UserList.Items.Single();
            Assert.Equal(sDb, gelesen.DbPath);
            Assert.True(gelesen.Aktiv);
            Assert.True(gelesen.PwdResetAllowed);
        }

        [Fact]
        public void Fehlende_und_defekte_Datenbank_werden_gemeldet()
        {
            UserData u = new UserData { DbPath = Path.Combine(mDir, "fehlt.alfdb9") };
            bool bOld, bError;
            // For a missing file the check returns false, sets bError and leaves bOld unset.
            Assert.False(Procs.PasswordExists(u, false, out bOld, out bError));
            Assert.True(bError);
            Assert.False(bOld);

            // Zum Zurückspielen einer Sicherung darf sie gewählt werden.
            Procs.PasswordExists(u, true, out bOld, out bError);
            // With the second argument true, the same missing file counts as bOld instead of
            // bError.
            Assert.True(bOld);
            Assert.False(bError);

            // Eine SQLite-Datei ohne Optionen ist keine Datenbank des Programms.
            u.DbPath = Path.Combine(mDir, "fremd.alfdb9");
            // Userdat9.new is a SQLite file without the program's options, so it is reported like
            // the restore case: bOld and no error.
            File.Copy(MibelixOption.Paths.FixData + "Userdat9.new", u.DbPath);
            Procs.PasswordExists(u, false, out bOld, out bError);
            Assert.True(bOld);
            Assert.False(bError);
        }

        [Fact]
        public void Datenbank_frueherer_Version_wird_kopiert_und_ihr_Pfad_gespeichert()
        {
            UserList.Fill();
            // A file with the .alfdb8 extension; CheckIsOldDb must copy it to an .alfdb9 file in
            // the same folder, hand the new path back through ref and save it as that user's
            // DbPath.
            string sAlt = Path.Combine(mDir, "Alt.alfdb8");
            File.Copy(MibelixOption.Paths.FixData + "HbLeer9.new", sAlt);
            UserData u = Profil("Alt", sAlt);
            UserList.Add(ref u);

            string sPfad = sAlt;
            Assert.True(Procs.CheckIsOldDb(ref sPfad, u.UserID));
            Assert.Equal(Path.Combine(mDir, "Alt.alfdb9"), sPfad);
            Assert.True(Procs.IsSqliteDB(sPfad));
            UserList.Fill();
            Assert.Equal(sPfad, UserList.Items.Single().DbPath);
        }
    }
}

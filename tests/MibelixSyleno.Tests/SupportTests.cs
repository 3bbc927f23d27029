/*
 * Tests the user section of the support report: the report object is built without its
 * constructors, four private fields are set by reflection, and the private WriteDatenbankInfo is
 * invoked before its CheckText is searched for expected lines. Setup makes a temporary folder with
 * two copies of the empty database and a server description file, then writes four user rows into
 * a freshly copied Userdat9.udb. One of those rows points to a database file that is never
 * created. Cleanup removes both the user database and the folder even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Secure;
using Mibelix.Syleno.Support;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// The support report's user part (clsCheck.WriteDatenbankInfo, reached by reflection: the
    /// report's constructors need WPF): the users of Userdat9.udb with their
    /// databases. Collection Userdat9: the list lies in CurUser, as for LoginTests.
    /// </summary>
    [Collection("Userdat9")]
    public class SupportTests
    {
        /// <summary>
        /// clsCheck's constructors store into its Window field, which loads WPF; the instance is
        /// made without them and given the initial values its WPF-free fields have.
        /// </summary>
        private static clsCheck Bericht()
        {
            // GetUninitializedObject leaves every field at its default, null for strings and
            // lists, so any field the report method reads must be set below before it is invoked.
            clsCheck check = (clsCheck)RuntimeHelpers.GetUninitializedObject(typeof(clsCheck));
            Setze(check, "sCheckText", "");
            Setze(check, "mDBPath", "");
            // This file name matches the user database copied into the user-db path further down.
            Setze(check, "USERDB9", "Userdat9.udb");
            Setze(check, "lOptFiles", new List<string>());
            return check;
        }

        /// <summary>
        /// GetField with NonPublic | Instance finds the named field; a misspelled name returns
        /// null, and the SetValue call then throws NullReferenceException.
        /// </summary>
        private static void Setze(clsCheck check, string sFeld, object oWert)
        {
            typeof(clsCheck).GetField(sFeld, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(check, oWert);
        }

        [Fact]
        public void Bericht_nennt_die_Benutzer_und_ihre_Datenbanken()
        {
            // A GUID in "N" format keeps runs apart, and the trailing separator lets file names be
            // appended by plain concatenation.
            string sDir = Path.Combine(Path.GetTempPath(), "SupportTests_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(sDir);
            string sLeer = Path.Combine(AppContext.BaseDirectory, "FixData", "HbLeer9.new");
            // Only Anna and Team get real database files; Bernd's path stays empty, which yields
            // the "Datenbank existiert nicht" line.
            File.Copy(sLeer, sDir + "Anna.alfdb9");
            File.Copy(sLeer, sDir + "Team.alfdb9");
            // Team's copy gets the owner name Team and one user Clara, expected later as the
            // Adminname and Benutzername lines.
            Connection team = clsSecure.OpenConnection(sDir + "Team.alfdb9");
            team.Execute("UPDATE Optionen SET Benutzer = @p0", "Team");
            team.Execute("INSERT INTO Benutzer (ID, Name) VALUES (1, @p0)", "Clara");
            // The connection is closed here so that the report can open the file itself.
            team.Close();
            // IntegratedSecurity 0 is what the assertions expect to be reported as "SQL-Server
            // Authentifizierung", and the Database element as "Datenbank: SyleNo".
            File.WriteAllText(sDir + "Server.alfsql9", "<DbServerProperties><Connections><Connection Name=\"SyleNo\">"
                + "<Server>.\\SQLEXPRESS</Server><Database>SyleNo</Database><IntegratedSecurity>0</IntegratedSecurity>"
                + "</Connection></Connections></DbServerProperties>");

            string sUserDb = MibelixOption.GetSetting(MibelixOption.mibelixSettings.USER_DB_PATH) + "Userdat9.udb";
            // The copy overwrites any existing file in that shared path, which is why the class
            // joins the Userdat9 collection.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FixData", "Userdat9.new"), sUserDb, true);
            Connection u = clsSecure.OpenUserDb(sUserDb);
            // Benutzertyp 0, 1 and 2 on Anna, Bernd and Team pair with the asserted labels Admin,
            // eingeschränkt and OPEN_DB.
            u.Execute("INSERT INTO UserDaten (UserId, Name, Pfad, INIDatei, Benutzertyp, Aktiv) VALUES (1, 'Anna', @p0, '', 0, 1)", sDir + "Anna.alfdb9");
            u.Execute("INSERT INTO UserDaten (UserId, Name, Pfad, INIDatei, Benutzertyp) VALUES (2, 'Bernd', @p0, '', 1)", sDir + "Bernd.alfdb9");
            u.Execute("INSERT INTO UserDaten (UserId, Name, Pfad, INIDatei, Benutzertyp) VALUES (3, 'Server', @p0, '', 0)", sDir + "Server.alfsql9");
            u.Execute("INSERT INTO UserDaten (UserId, Name, Pfad, INIDatei, Benutzertyp, Aktiv) VALUES (4, 'Team', @p0, @p1, 2, 1)", sDir + "Team.alfdb9", sDir + "Team.aop9");
            u.Close();

            try
            {
                Assert.True(clsPaths.GetPaths());
                clsCheck check = Bericht();
                // Invoke takes null as its arguments because the method has no parameters.
                typeof(clsCheck).GetMethod("WriteDatenbankInfo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(check, null);
                string s = check.CheckText;

                Assert.Contains("Benutzer: Anna ( 1 ) Admin", s);
                Assert.Contains("Benutzer: Bernd ( 2 )  eingeschränkt", s);
                Assert.Contains("Datenbank existiert nicht", s);
                Assert.Contains("   - Datenbank: SyleNo", s);
                Assert.Contains("SQL-Server Authentifizierung", s);
                Assert.Contains("Benutzer: Team ( 4 ) OPEN_DB", s);
                Assert.Contains("\tAdminname: Team - Aktiv", s);
                Assert.Contains("\tBenutzername: Clara", s);
                // The missing file for Bernd must be reported as a nonexistent database rather
                // than as an error.
                Assert.DoesNotContain("Fehler", s);
            }
            finally
            {
                File.Delete(sUserDb);
                Directory.Delete(sDir, true);
            }
        }
    }
}

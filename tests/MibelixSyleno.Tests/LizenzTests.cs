/*
 * Checks the process-wide license kept in Global.Lizenz. Each test first deletes the license file
 * in the AllUser folder and calls MibelixOption.IsAllowed, which leaves a fresh license there. It
 * then changes the user data, saves it through mLicFile, or reads the file back with LicFile.
 * Dispose repeats the same reset, so a changed version or state does not carry into the next test.
 * The collection runs these tests one after another because they all share that one license.
 */
using System;
using System.IO;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Option;
using clsFreischalt = Mibelix.Syleno.Send.clsFreischalt;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>Die Lizenz ist eine für den ganzen Prozess: diese Tests laufen allein.</summary>
    [CollectionDefinition("Lizenz", DisableParallelization = true)]
    public class LizenzCollection { }

    [Collection("Lizenz")]
    public class LizenzTests : IDisposable
    {
        /// <summary>Nach jedem Test gilt wieder eine neue Installation im Test.</summary>
        public void Dispose()
        {
            NeueInstallation();
        }

        private static MibelixComm NeueInstallation()
        {
            // Deleting the file is what makes the next IsAllowed call start a new installation;
            // File.Delete does nothing when the file is already gone.
            File.Delete(MibelixOption.Paths.AllUser + LicFile.LICFILE);
            // The result is ignored: the call is made for the license it leaves in Global.Lizenz,
            // which the first test expects in TestStarted with error code 0 and a file on disk.
            MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixCommAccount);
            return Global.Lizenz;
        }

        [Fact]
        public void Neue_Installation_ist_im_Test()
        {
            MibelixComm comm = NeueInstallation();
            Assert.Equal(mibelixCommState.TestStarted, comm.User.State);
            Assert.True(File.Exists(comm.LicenseFile));
            Assert.Equal(0, comm.Error.Code);
            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.gSQLServer, false));
        }

        [Fact]
        public void Funktion_nur_ab_der_gewaehlten_Test_Version()
        {
            MibelixComm comm = NeueInstallation();
            // The chosen test edition is saved to the file and loaded again by the IsAllowed call
            // below, so the checks run against what was written.
            comm.User.TestVer = mibelixCommState.Einzelnutzer;
            comm.mLicFile.SaveUser(true, false);
            MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixCommAccount);

            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.umsexport, false));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.KontenGruppieren, false));

            // Here Global.Lizenz is changed in memory without saving, and IsAllowed with false
            // already follows it: the higher edition adds KontenGruppieren but still not
            // mibelixEBICS.
            Global.Lizenz.User.TestVer = mibelixCommState.Business;
            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.KontenGruppieren, false));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixEBICS, false));
        }

        [Fact]
        public void Freischaltung_lehnt_der_Lizenzserver_ab()
        {
            MibelixComm comm = NeueInstallation();
            // Both calls, without and with a code, must fail; the state stays TestStarted and no
            // code reaches the file.
            Assert.False(clsOnline.StartOnline(comm, false, null));
            Assert.False(clsOnline.StartOnline(comm, true, "ABCD-1234"));
            Assert.Equal(mibelixCommState.TestStarted, comm.User.State);
            Assert.Equal("", new LicFile(comm.LicenseFile).User.Freischaltcode);
        }

        [Fact]
        public void Eingetragene_Version_ohne_bestaetigten_Code_gilt_nicht()
        {
            MibelixComm comm = NeueInstallation();
            comm.User.Version = mibelixCommState.Professional;
            comm.User.Freischaltcode = "ABCD-1234";
            // Version and code are written, but reading the file back keeps the state at
            // TestStarted: an entered version alone unlocks nothing.
            comm.mLicFile.SaveUser(true, true);

            LicFile lic = new LicFile(comm.LicenseFile);
            Assert.Equal(mibelixCommState.Professional, lic.User.Version);
            Assert.Equal(mibelixCommState.TestStarted, lic.User.State);
        }

        [Fact]
        public void Senden_nur_in_der_Testzeit_oder_mit_freigeschalteter_Version()
        {
            UserDaten user = NeueInstallation().User;
            user.State = mibelixCommState.TestStarted;
            Assert.True(clsFreischalt.CheckBasisVersion());
            user.State = mibelixCommState.csUserDialogClosed;
            Assert.False(clsFreischalt.CheckBasisVersion());
        }

        [Fact]
        public void Abgelaufener_Test_verweigert_Funktion_und_Senden()
        {
            NeueInstallation();
            DateTime ende = Global.BetaAblaufDatum;
            try
            {
                // Yesterday as expiry ends the trial; finally restores the global date because
                // other tests read it.
                Global.BetaAblaufDatum = DateTime.Today.AddDays(-1);
                Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.umsexport, false));
                Assert.False(clsFreischalt.CheckBasisVersion());
            }
            finally
            {
                Global.BetaAblaufDatum = ende;
            }
        }

        [Fact]
        public void Beschaedigte_Lizenzdatei_gibt_keine_Funktion()
        {
            string datei = NeueInstallation().LicenseFile;
            // A truncated XML document; reloading through IsAllowed must report code 999, leave
            // TestStarted and refuse both a function and sending.
            File.WriteAllText(datei, "<UserDaten><Vorname>");
            MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixCommAccount);

            MibelixComm comm = Global.Lizenz;
            Assert.Equal(999, comm.Error.Code);
            Assert.NotEqual(mibelixCommState.TestStarted, comm.User.State);
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.umsexport, false));
            Assert.False(clsFreischalt.CheckBasisVersion());
        }
    }
}

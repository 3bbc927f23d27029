/*
 * Runs the archive helpers of Zippen, Global.AuszugRootLesen and clsSQLServer.GetBackupCommand
 * outside the window, each test in a fresh temporary folder. xUnit builds a new instance per test,
 * so the constructor creates that folder and Dispose deletes it with everything the test wrote.
 * Archive tests write source files, call a Zippen method, then reopen the result with
 * ZipFile.OpenRead and compare entry names and, through Lies, contents. The test that sets the
 * static Global.Db clears it again in finally.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Mibelix.Syleno.Backup;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Secure;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// What of the backup runs without WPF: the zip archives of the backup jobs (Zippen), the
    /// statement root they read and the SQL Server BACKUP command. Backup's jobs themselves
    /// report to the window (WriteProgress) and are not reachable here.
    /// </summary>
    public class BackupTests : IDisposable
    {
        /// <summary>
        /// Ends with a separator so tests can append file names by plain concatenation; the
        /// N-format GUID keeps the folders of concurrent test instances apart.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "BackupTests_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public BackupTests()
        {
            Directory.CreateDirectory(mDir);
        }

        public void Dispose()
        {
            Directory.Delete(mDir, true);
        }

        private static string Lies(ZipArchiveEntry e)
        {
            using (StreamReader sr = new StreamReader(e.Open()))
                return sr.ReadToEnd();
        }

        [Fact]
        public void Zip2_packt_die_Kopie_der_Datenbank_und_ersetzt_ein_altes_Archiv()
        {
            string sKopie = mDir + "Anna_20260101.ab9";
            // A file that is not a zip already sits at the target; the single entry asserted below
            // shows Zip2 replaces it rather than appending to it.
            File.WriteAllText(sKopie + ".zip", "alt");
            File.WriteAllText(sKopie, "Datenbank");

            Assert.True(Zippen.Zip2(sKopie + ".zip", sKopie));

            using (ZipArchive zip = ZipFile.OpenRead(sKopie + ".zip"))
            {
                // The entry carries only the file name, without the source folder.
                Assert.Equal("Anna_20260101.ab9", Assert.Single(zip.Entries).FullName);
                Assert.Equal("Datenbank", Lies(zip.Entries[0]));
            }
        }

        [Fact]
        public void AddFileToZip_ersetzt_den_Eintrag_gleichen_Namens()
        {
            string sZip = mDir + "alle.zip";
            File.WriteAllText(mDir + "a.ab9", "alt");
            File.WriteAllText(mDir + "b.ab9", "b");
            Assert.True(Zippen.AddFileToZip(sZip, mDir + "a.ab9"));
            Assert.True(Zippen.AddFileToZip(sZip, mDir + "b.ab9"));
            File.WriteAllText(mDir + "a.ab9", "neu");
            // Third call with a name already in the archive: the check below expects still two
            // entries and the new content, so the old entry is replaced, not duplicated.
            Assert.True(Zippen.AddFileToZip(sZip, mDir + "a.ab9"));

            using (ZipArchive zip = ZipFile.OpenRead(sZip))
            {
                Assert.Equal(new[] { "a.ab9", "b.ab9" }, zip.Entries.Select(e => e.FullName).OrderBy(s => s));
                Assert.Equal("neu", Lies(zip.GetEntry("a.ab9")));
            }
        }

        [Fact]
        public void Zip_nimmt_die_Ordner_der_Komplettsicherung_mit_ihrem_Pfad_auf()
        {
            string sOrdner = mDir + "SyleNoSicherung" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(sOrdner, "Allgemein"));
            Directory.CreateDirectory(Path.Combine(sOrdner, "Anna", "DB"));
            File.WriteAllText(sOrdner + "Sich_Info.txt", "Log");
            File.WriteAllText(Path.Combine(sOrdner, "Allgemein", "SyleNoAll.ini"), "ini");
            File.WriteAllText(Path.Combine(sOrdner, "Anna", "DB", "Anna.alfdb9"), "db");

            // Both the Zip overload with true and CompressDirectory store paths relative to the
            // folder, without the folder name itself.
            Assert.True(Zippen.Zip(mDir + "SyleNoSicherung.zip", sOrdner, true));
            Assert.True(Zippen.CompressDirectory(mDir + "Kopie.zip", sOrdner));

            foreach (string sZip in new[] { "SyleNoSicherung.zip", "Kopie.zip" })
            {
                using (ZipArchive zip = ZipFile.OpenRead(mDir + sZip))
                {
                    // Backslashes become slashes so the check does not depend on the separator the
                    // writer used; ordinal ordering fixes the expected sequence.
                    Assert.Equal(new[] { "Allgemein/SyleNoAll.ini", "Anna/DB/Anna.alfdb9", "Sich_Info.txt" },
                        zip.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(s => s, StringComparer.Ordinal));
                }
            }
        }

        [Fact]
        public void Fehlende_Datei_gibt_false_und_den_Fehler_in_gsInfo()
        {
            Assert.False(Zippen.Zip2(mDir + "x.zip", mDir + "fehlt.ab9"));
            // On a missing source the methods return false instead of throwing and leave their
            // message in the static Global.gsInfo, read right after each call.
            Assert.StartsWith("Komprimieren fehlgeschlagen (Zip2)", Global.gsInfo);
            Assert.False(Zippen.CompressFile(mDir + "y.zip", mDir + "fehlt.ab9"));
            Assert.Contains("fehlt.ab9", Global.gsInfo);
        }

        [Fact]
        public void AuszugRootLesen_nimmt_den_Ordner_aus_Daten_sonst_den_Standardordner()
        {
            string sDb = mDir + "Anna.alfdb9";
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FixData", "HbLeer9.new"), sDb);
            Connection db = clsSecure.OpenConnection(sDb);
            Global.Db = db;
            try
            {
                // No Daten row of the statement-root type exists yet, so the path falls back to
                // the waRootPfad setting.
                Global.AuszugRootLesen();
                Assert.Equal(MibelixOption.GetSetting(MibelixOption.mibelixSettings.waRootPfad), Global.AuszugRootPath);

                // Once a row with DATEN_TYP_AUSZUGROOT holds a folder in its Daten column, the
                // next read takes that folder instead.
                db.Execute("INSERT INTO Daten (ID, Typ, Daten) VALUES (1, @p0, @p1)", Global.DATEN_TYP_AUSZUGROOT, mDir + "Auszuege");
                Global.AuszugRootLesen();
                Assert.Equal(mDir + "Auszuege", Global.AuszugRootPath);
            }
            finally
            {
                // Cleared before closing, so later code reading Global.Db does not get the closed
                // connection.
                Global.Db = null;
                db.Close();
            }
        }

        [Fact]
        public void BACKUP_Befehl_schreibt_auf_das_Geraet_und_fehlt_ohne_Datenbank()
        {
            // The closing bracket inside the name is doubled to escape it in the bracketed
            // identifier: Syle]No becomes [Syle]]No]. WITH INIT overwrites earlier backup sets on
            // the device and STATS = 10 reports progress in steps of ten percent.
            Assert.Equal("BACKUP DATABASE [Syle]]No] TO [SYLENO_BACKUP_AUTO_Anna_20260101_101500] WITH INIT, STATS = 10",
                clsSQLServer.GetBackupCommand("Syle]No", "SYLENO_BACKUP_AUTO_Anna_20260101_101500"));
            // Without a database name no command is built and the result is the empty string.
            Assert.Equal("", clsSQLServer.GetBackupCommand("", "SYLENO_BACKUP_AUTO_Anna"));
        }
    }
}

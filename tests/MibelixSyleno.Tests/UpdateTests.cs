/*
 * Runs the update check and the installer download against a local update server started for each
 * test. The constructor copies the Dateien folder into a fresh temp folder and starts the server
 * on it. It then rewrites the copied Update9.ini to the server's real port, exports the server
 * certificate, and points the Update URL and Zertifikat settings at them. Dispose stops the server
 * and removes the folder. The tests read the INI directly, run AutoUpdate, and download through
 * MibelixSocket via Lade, which turns the socket's two callback events into one bool.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Sockets;
using Mibelix.Syleno.Update;
using Updateserver;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// The update check and download against the stand-in update server (stubs/Updateserver),
    /// which serves a copy of its folder Dateien with the INI pointed at its port.
    /// </summary>
    // SyleNoAll.ini schreiben auch die FinTS-Tests (Kartenleser): eine Sammlung, nicht parallel
    [Collection("FinTS-Bank")]
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder, because xUnit constructs the class anew for every test;
        /// the 32 hex digits of format N keep the names apart.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "UpdateTests_" + Guid.NewGuid().ToString("N"));
        private readonly UpdateServer mServer = new UpdateServer();

        public UpdateTests()
        {
            Directory.CreateDirectory(mDir);
            foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Dateien")))
                File.Copy(f, Path.Combine(mDir, Path.GetFileName(f)));
            // Start is handed 0, and the port in use is read back from Port everywhere below, so
            // nothing depends on a fixed port number.
            mServer.Start(0, mDir);
            string ini = Path.Combine(mDir, "Update9.ini");
            File.WriteAllText(ini, File.ReadAllText(ini, Encoding.Latin1).Replace("127.0.0.1:8088", "127.0.0.1:" + mServer.Port), Encoding.Latin1);
            // X509ContentType.Cert exports only the public certificate in DER form, without the
            // private key.
            File.WriteAllBytes(Path.Combine(mDir, "Server.cer"), mServer.Zertifikat.Export(X509ContentType.Cert));
            MibelixOption.WriteIni("Update", "URL", "http://127.0.0.1:" + mServer.Port + "/", true);
            // The Zertifikat setting points at the certificate exported above; the test with the
            // foreign certificate empties it again.
            MibelixOption.WriteIni("Update", "Zertifikat", Path.Combine(mDir, "Server.cer"), true);
        }

        public void Dispose()
        {
            // The server is stopped before its folder is deleted recursively, downloaded files
            // included.
            mServer.Stop();
            Directory.Delete(mDir, true);
        }

        [Fact]
        public void ReadIni_bietet_Upgrade_nur_im_Bereich_und_nicht_ausgeschlossen()
        {
            string ini = Path.Combine(mDir, "Update9.ini");
            MibelixUpgrade upg = new MibelixUpgrade();
            // The same INI gives true for this number and false for the two below. By the test
            // name, a false result means the number lies outside the offered range or is excluded.
            Assert.True(upg.ReadIni(ini, "99012345"));
            Assert.Equal("10.0.0", upg.NewVersion);
            Assert.Equal(new[] { "Neue Startseite", "Echtzeitüberweisung", "Mehr Auswertungen", "Kontoauszüge als PDF" }, upg.Changes);

            Assert.False(upg.ReadIni(ini, "87654321"));
            Assert.False(upg.ReadIni(ini, "09999999"));
            // Changes still holds the four entries after two false reads, so a refused read is
            // expected to leave the last list in place.
            Assert.Equal(4, upg.Changes.Count);
        }

        [Fact]
        public void Pruefung_beim_Start_findet_Update_und_Upgrade_beim_Server()
        {
            MibelixUpdate upd = new MibelixUpdate();
            // With 99012345 both the 9.0.1 update and the 10.0.0 upgrade are found. The same
            // object is then reused with 12345678, which must turn UpgradeExists false while an
            // update is still found.
            upd.AutoUpdate("99012345");
            Assert.True(upd.AutoUpdateExists);
            Assert.Equal("9.0.1", upd.Update.Version);
            Assert.True(upd.UpgradeExists);
            Assert.Equal("10.0.0", upd.Update.NewVersion);

            upd.AutoUpdate("12345678");
            Assert.True(upd.UpdateExists);
            Assert.False(upd.UpgradeExists);
        }

        [Fact]
        public void Geladenes_Installationsprogramm_besteht_die_Pruefung_nur_signiert()
        {
            MibelixUpdate upd = new MibelixUpdate();
            // Even an empty number fills Update.Upgrade with a download address from the served
            // INI, which now carries the server's port and uses https.
            upd.AutoUpdate("");
            MibelixUpgrade upg = upd.Update.Upgrade;
            Assert.StartsWith("https://127.0.0.1:", upg.DownloadUrl);
            // The two parts are joined without a separator, so UpdatePath has to end in one.
            string datei = upg.UpdatePath + upg.FileName;
            Assert.True(Lade(upg.DownloadUrl, datei));
            Assert.True(clsCheckSignature.Check(datei));

            // The same installer with one byte changed, served in its place.
            byte[] daten = File.ReadAllBytes(Path.Combine(mDir, upg.FileName));
            // XOR with 1 flips the lowest bit of byte 10; for example, 0x41 becomes 0x40. The file
            // keeps its length, but the signature no longer matches.
            daten[10] ^= 1;
            File.WriteAllBytes(Path.Combine(mDir, upg.FileName), daten);
            // The altered file is served under the same name and downloaded over the earlier copy,
            // so the download still succeeds and only the signature check catches the change.
            Assert.True(Lade(upg.DownloadUrl, datei));
            Assert.False(clsCheckSignature.Check(datei));
        }

        [Fact]
        public void Server_mit_fremdem_Zertifikat_wird_nicht_geladen()
        {
            // With the Zertifikat setting emptied, the https download is expected to end in
            // OnError and to leave no file behind.
            MibelixOption.WriteIni("Update", "Zertifikat", "", true);
            MibelixUpdate upd = new MibelixUpdate();
            upd.AutoUpdate("");
            string datei = Path.Combine(mDir, "geladen.cmd");
            Assert.False(Lade(upd.Update.Upgrade.DownloadUrl, datei));
            Assert.False(File.Exists(datei));
        }

        private static bool Lade(string sUrl, string sDatei)
        {
            // Clears the thread's synchronization context before the socket is created, so nothing
            // the socket captures from SynchronizationContext.Current can route its events back to
            // this thread while it blocks in Wait below.
            SynchronizationContext.SetSynchronizationContext(null);
            // Complete and OnError each try to settle this source; TrySetResult ignores whichever
            // event comes second instead of throwing.
            TaskCompletionSource<bool> fertig = new TaskCompletionSource<bool>();
            MibelixSocket sock = new MibelixSocket();
            sock.Complete += () => fertig.TrySetResult(true);
            sock.OnError += (text, quelle) => fertig.TrySetResult(false);
            sock.Download(sUrl, sDatei);
            // Waits at most 30000 ms, or 30 seconds, so a socket that raises neither event fails
            // the test instead of hanging it. Result is then true after Complete and false after
            // OnError.
            Assert.True(fertig.Task.Wait(30000));
            return fertig.Task.Result;
        }
    }
}

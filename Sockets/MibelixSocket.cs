/*
 * Downloads a URL into a local file on a thread-pool task and reports progress, completion or
 * failure through the synchronization context of the thread that called Download. Download creates
 * a fresh cancellation source and runs Lade, which streams the response body to disk chunk by
 * chunk, while Melde hands each event to the captured context or raises it directly when there is
 * none. All instances share one HttpClient, whose TLS check is PruefeZertifikat. CancelDownload
 * cancels the source of the latest Download call.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Sockets
{
    public delegate void CompleteEventHandler();
    public delegate void ProgressEventHandler(int percent);
    public delegate void ErrorEventHandler(string description, string source);
    public delegate void InformationEventHandler(string description);

    /// <summary>
    /// Lädt eine Datei per HTTP(S) im Hintergrund in eine lokale Datei. Die Ereignisse kommen im
    /// Thread des Aufrufers von Download an (z.B. dem der Oberfläche). Dem Update-Server wird
    /// außer über die Zertifikate des Systems auch über das Zertifikat vertraut, das
    /// SyleNoAll.ini [Update] Zertifikat nennt (der Stand-in-Server auf 127.0.0.1).
    /// </summary>
    public class MibelixSocket
    {
        /// <summary>
        /// Static, so every Download and every direct Lade call reuses one client and its
        /// connections; this is why the certificate callback must be static too.
        /// </summary>
        private static readonly HttpClient mClient = new HttpClient(new SocketsHttpHandler
        {
            SslOptions = new SslClientAuthenticationOptions { RemoteCertificateValidationCallback = PruefeZertifikat }
        });

        /// <summary>
        /// Replaced by each Download, so CancelDownload reaches only the most recent download of
        /// this instance.
        /// </summary>
        private CancellationTokenSource mAbbruch;

        public event CompleteEventHandler Complete;
        public event ProgressEventHandler Progress;
        public event ErrorEventHandler OnError;
        public event InformationEventHandler OnInformation;

        /// <summary>
        /// Startet das Laden; danach Progress (Prozent), dann Complete oder OnError. Eine
        /// unvollständige Datei wird gelöscht.
        /// </summary>
        public void Download(string sUrl, string sFile)
        {
            mAbbruch = new CancellationTokenSource();
            CancellationToken token = mAbbruch.Token;
            // Captured on the calling thread before Task.Run, because on a thread-pool thread
            // Current is null and events would then fire on the pool thread.
            SynchronizationContext ctx = SynchronizationContext.Current;
            Task.Run(() =>
            {
                try
                {
                    Melde(ctx, () => OnInformation?.Invoke("Verbinde mit " + sUrl));
                    Lade(sUrl, sFile, token, i => Melde(ctx, () => Progress?.Invoke(i)));
                    Melde(ctx, () => Complete?.Invoke());
                }
                catch (Exception ex)
                {
                    // Runs on any failure, cancellation included, so a partial file never stays
                    // behind; a failing delete is ignored.
                    try { File.Delete(sFile); } catch { }
                    // A cancelled download raises no event at all, neither Complete nor OnError.
                    if (!token.IsCancellationRequested) Melde(ctx, () => OnError?.Invoke(ex.Message, sUrl));
                }
            });
        }

        public void CancelDownload()
        {
            if (mAbbruch != null) mAbbruch.Cancel();
        }

        /// <summary>
        /// Lädt sUrl nach sFile und kehrt erst danach zurück; Fehler werfen eine Ausnahme.
        /// </summary>
        internal static void Lade(string sUrl, string sFile, CancellationToken token, Action<int> fortschritt)
        {
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed instead
            // of buffered; the synchronous Send blocks the caller, a pool thread for Download but
            // the caller's own thread for other callers.
            using (HttpResponseMessage antwort = mClient.Send(new HttpRequestMessage(HttpMethod.Get, sUrl), HttpCompletionOption.ResponseHeadersRead, token))
            {
                antwort.EnsureSuccessStatusCode();
                // Without a Content-Length header the length is 0 and no progress is reported.
                long laenge = antwort.Content.Headers.ContentLength ?? 0;
                // GetFullPath keeps GetDirectoryName from returning an empty string for a bare
                // file name.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sFile)));
                using (Stream quelle = antwort.Content.ReadAsStream(token))
                using (FileStream ziel = File.Create(sFile))
                {
                    byte[] puffer = new byte[81920];
                    long gelesen = 0;
                    int n;
                    while ((n = quelle.Read(puffer, 0, puffer.Length)) > 0)
                    {
                        // Checked only between reads, so a blocking Read is not interrupted by the
                        // token.
                        token.ThrowIfCancellationRequested();
                        ziel.Write(puffer, 0, n);
                        gelesen += n;
                        // Multiplying before dividing in long keeps the percentage exact: 40960 of
                        // 163840 bytes gives 4096000 / 163840 = 25.
                        if (laenge > 0 && fortschritt != null) fortschritt((int)(gelesen * 100 / laenge));
                    }
                }
            }
        }

        private static void Melde(SynchronizationContext ctx, Action a)
        {
            if (ctx != null) ctx.Post(_ => a(), null);
            else a();
        }

        private static bool PruefeZertifikat(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors fehler)
        {
            if (fehler == SslPolicyErrors.None) return true;
            // Only a broken chain is forgiven; a name mismatch or a missing server certificate is
            // rejected.
            if (fehler != SslPolicyErrors.RemoteCertificateChainErrors || cert == null) return false;
            string datei = MibelixOption.GetFullPath(MibelixOption.ReadIni("Update", "Zertifikat", true));
            if (String.IsNullOrEmpty(datei) || !File.Exists(datei)) return false;
            X509Certificate2 vertraut = X509CertificateLoader.LoadCertificateFromFile(datei);
            // The server certificate must match the configured file byte for byte.
            return vertraut.RawData.AsSpan().SequenceEqual(cert.GetRawCertData());
        }
    }
}

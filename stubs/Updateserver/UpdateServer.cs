// Plain stand-in for the vendor's update download server, not a real server: it serves the files
// of one folder (the update INI, the installers, the wizard's picture) by GET on 127.0.0.1. One
// port takes plain HTTP and HTTPS: a connection whose first byte opens a TLS handshake gets TLS
// with a self-signed certificate made at start (Zertifikat), as the wizard's downloads use https.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Updateserver
{
    public class UpdateServer
    {
        private TcpListener listener;
        private X509Certificate2 tlsZertifikat;
        private string ordner;
        private Task schleife;

        /// <summary>The port it listens on (a free one when started with 0).</summary>
        public int Port { get; private set; }

        /// <summary>The server's certificate (public part), for the program's setting [Update] Zertifikat.</summary>
        public X509Certificate2 Zertifikat { get; private set; }

        /// <summary>Serves the files below the folder on 127.0.0.1:port.</summary>
        public void Start(int port, string sOrdner)
        {
            ordner = Path.GetFullPath(sOrdner).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (RSA rsa = RSA.Create(2048))
            {
                CertificateRequest req = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                SubjectAlternativeNameBuilder san = new SubjectAlternativeNameBuilder();
                san.AddIpAddress(IPAddress.Loopback);
                req.CertificateExtensions.Add(san.Build());
                req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (X509Certificate2 cert = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                {
                    // Through PKCS#12 so that Windows' TLS can use the key.
                    tlsZertifikat = X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
                    Zertifikat = X509CertificateLoader.LoadCertificate(cert.RawData);
                }
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            schleife = Task.Run(Schleife);
        }

        public void Stop()
        {
            listener.Stop();
            schleife.Wait();
        }

        private async Task Schleife()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Beantworte(client));
            }
        }

        private void Beantworte(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    byte[] erstes = new byte[1];
                    // 0x16 opens a TLS handshake record.
                    if (client.Client.Receive(erstes, 1, SocketFlags.Peek) == 1 && erstes[0] == 0x16)
                    {
                        SslStream ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(tlsZertifikat);
                        stream = ssl;
                    }
                    using (stream)
                    {
                        string[] zeile = LeseKopf(stream).Split(' ');
                        byte[] daten = null;
                        if (zeile.Length >= 2 && zeile[0] == "GET")
                        {
                            string pfad = Uri.UnescapeDataString(zeile[1].Split('?')[0]).TrimStart('/');
                            string datei = Path.GetFullPath(Path.Combine(ordner, pfad));
                            if (datei.StartsWith(ordner) && File.Exists(datei)) daten = File.ReadAllBytes(datei);
                        }
                        string kopf = (daten != null ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\n"
                            + "Content-Type: application/octet-stream\r\nContent-Length: " + (daten != null ? daten.Length : 0) + "\r\nConnection: close\r\n\r\n";
                        byte[] k = Encoding.ASCII.GetBytes(kopf);
                        stream.Write(k, 0, k.Length);
                        if (daten != null) stream.Write(daten, 0, daten.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                // A fault in one request (e.g. a client refusing the certificate) must not stop the server.
                Console.Error.WriteLine("Updateserver: " + ex.Message);
            }
        }

        /// <summary>Reads the request head and returns its first line.</summary>
        private static string LeseKopf(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                sb.Append((char)b);
                if (sb.Length >= 4 && sb.ToString(sb.Length - 4, 4) == "\r\n\r\n") break;
            }
            string s = sb.ToString();
            int i = s.IndexOf("\r\n");
            return i < 0 ? s : s.Substring(0, i);
        }
    }
}

// Plain stand-in for the vendor's update download server, not a real server: starts UpdateServer.
//   dotnet run --project stubs/Updateserver -- [port] [folder]
// Port: first argument, else UPDATE_PORT, else 8088. Folder: second argument, else UPDATE_DIR, else
// Dateien beside the program (a copy of stubs/Updateserver/Dateien). Its certificate is written to
// Server.cer in that folder. Signing a file for it with the test key:
//   dotnet run --project stubs/Updateserver -- sign <file>
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Updateserver
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "sign")
            {
                Signierer.Signiere(args[1], Path.Combine(AppContext.BaseDirectory, "Testschluessel.pem"));
                Console.WriteLine("Signiert: " + args[1]);
                return;
            }
            string p = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("UPDATE_PORT");
            int port = string.IsNullOrEmpty(p) ? 8088 : int.Parse(p);
            string ordner = Path.GetFullPath(args.Length > 1 ? args[1]
                : Environment.GetEnvironmentVariable("UPDATE_DIR") ?? Path.Combine(AppContext.BaseDirectory, "Dateien"));

            UpdateServer server = new UpdateServer();
            server.Start(port, ordner);
            string cer = Path.Combine(ordner, "Server.cer");
            File.WriteAllBytes(cer, server.Zertifikat.Export(X509ContentType.Cert));
            Console.WriteLine("Stand-in-Updateserver: http(s)://127.0.0.1:" + server.Port + "/ (Ordner " + ordner + ", Zertifikat " + cer + "), Ende mit Strg+C");

            ManualResetEventSlim ende = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; ende.Set(); };
            ende.Wait();
            server.Stop();
        }
    }
}

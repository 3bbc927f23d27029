// Plain stand-in bank for tests and runs, not a real bank: starts BankServer on 127.0.0.1.
//   dotnet run --project stubs/Bank -- [port] [data file]
// Port: first argument, else BANK_PORT, else 3000. Data file: second argument, else BANK_DATA,
// else bank.json beside the program (a copy of stubs/Bank/bank.json, which it then changes).
using System;
using System.IO;
using System.Threading;

namespace Bank
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string p = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("BANK_PORT");
            int port = string.IsNullOrEmpty(p) ? 3000 : int.Parse(p);
            string datei = args.Length > 1 ? args[1]
                : Environment.GetEnvironmentVariable("BANK_DATA") ?? Path.Combine(AppContext.BaseDirectory, "bank.json");

            BankServer server = new BankServer();
            server.Start(port, Path.GetFullPath(datei));
            Console.WriteLine("Stand-in-Bank: " + server.Url + " (Daten: " + Path.GetFullPath(datei) + "), Ende mit Strg+C");

            ManualResetEventSlim ende = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; ende.Set(); };
            ende.Wait();
            server.Stop();
        }
    }
}

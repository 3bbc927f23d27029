using System;
using System.IO;
using System.Security.Cryptography;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Update
{
    /// <summary>
    /// Prüft die Signatur eines geladenen Installationsprogramms: an die Datei ist eine
    /// ECDSA-P-256-Signatur (SHA-256, 64 Byte r|s) ihres übrigen Inhalts angehängt, die mit dem
    /// öffentlichen Schlüssel FixData\Update.pub stimmen muss. Nur dann wird sie gestartet.
    /// </summary>
    public static class clsCheckSignature
    {
        private const int SIGNATUR_LAENGE = 64;

        public static bool Check(string sFile)
        {
            try
            {
                byte[] daten = File.ReadAllBytes(sFile);
                if (daten.Length <= SIGNATUR_LAENGE)
                {
                    Log.Add("Signatur fehlt: " + sFile);
                    return false;
                }
                using (ECDsa key = ECDsa.Create())
                {
                    key.ImportFromPem(File.ReadAllText(MibelixOption.Paths.FixData + "Update.pub"));
                    int n = daten.Length - SIGNATUR_LAENGE;
                    bool ok = key.VerifyData(daten.AsSpan(0, n), daten.AsSpan(n), HashAlgorithmName.SHA256);
                    Log.Add((ok ? "Signatur gültig: " : "Signatur ungültig: ") + sFile);
                    return ok;
                }
            }
            catch (Exception ex)
            {
                Log.Add("Signatur nicht prüfbar: " + sFile + " " + ex.Message);
                return false;
            }
        }
    }
}

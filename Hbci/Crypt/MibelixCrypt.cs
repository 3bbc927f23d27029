using System;
using System.Security.Cryptography;
using System.Text;

namespace Mibelix.Syleno.Hbci.Crypt
{
    /// <summary>Der letzte Fehler beim Signieren, Verschlüsseln oder Entschlüsseln.</summary>
    public static class MibelixError
    {
        private static string mLetzter = "";

        public static string GetLastError()
        {
            return mLetzter;
        }

        internal static void Setze(string text)
        {
            mLetzter = text;
            Procs.Log.Add("MibelixCrypt: " + text);
        }
    }

    /// <summary>
    /// Signatur und Verschlüsselung der Nachrichten mit Sicherheitsmedium (RDH): Signatur RSA-PSS
    /// über SHA-256 mit dem Signierschlüssel des Kunden; Nachrichtenschlüssel AES-256 (CBC,
    /// Initialisierungswert 0), mit dem Chiffrierschlüssel der Bank (RSA PKCS#1) verschlüsselt in
    /// HNVSK; die Antwort mit dem Chiffrierschlüssel des Kunden entschlüsselt.
    /// </summary>
    public class MibelixCrypt
    {
        private readonly Syleno.Crypt.MibelixSecMed mSecMed;

        public MibelixCrypt(Syleno.Crypt.MibelixSecMed secMed)
        {
            mSecMed = secMed;
        }

        /// <summary>Liest die Antwort der Bank und entschlüsselt HNVSD; null, wenn das nicht geht.</summary>
        public MibelixNachrichtBase Decrypt(byte[] message)
        {
            bool ok = true;
            MibelixNachrichtBase n = MibelixNachrichtBase.Lies(Encoding.Latin1.GetString(message), (vsk, vsd) =>
            {
                if (vsk == null || vsk.Teil(2, 0) == "PIN") return vsd.Teil(2, 0);
                string text = Entschluessele(Encoding.Latin1.GetBytes(vsk.Teil(7, 3)), Encoding.Latin1.GetBytes(vsd.Teil(2, 0)));
                ok = text != null;
                return text;
            });
            return ok ? n : null;
        }

        private string Entschluessele(byte[] schluessel, byte[] daten)
        {
            Misc.tKey eigen = mSecMed == null ? null : mSecMed.secMedium.UserCrypt;
            if (eigen == null || eigen.PrivateKey == null)
            {
                MibelixError.Setze("Kein Chiffrierschlüssel im Sicherheitsmedium");
                return null;
            }
            try
            {
                using (RSA rsa = RSA.Create())
                using (Aes aes = Aes.Create())
                {
                    rsa.ImportRSAPrivateKey(eigen.PrivateKey, out _);
                    aes.Key = rsa.Decrypt(schluessel, RSAEncryptionPadding.Pkcs1);
                    return Encoding.Latin1.GetString(aes.DecryptCbc(daten, new byte[16]));
                }
            }
            catch (CryptographicException ex)
            {
                MibelixError.Setze("Entschlüsseln: " + ex.Message);
                return null;
            }
        }

        /// <summary>Signatur über die signierten Segmente; leer, wenn das Medium keinen Signierschlüssel hat.</summary>
        internal static byte[] Signiere(Syleno.Crypt.MibelixSecMed secMed, string signiert)
        {
            Misc.tKey sign = secMed == null ? null : secMed.secMedium.UserSign;
            if (sign == null || sign.PrivateKey == null)
            {
                MibelixError.Setze("Kein Signierschlüssel im Sicherheitsmedium");
                return new byte[0];
            }
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportRSAPrivateKey(sign.PrivateKey, out _);
                return rsa.SignData(Encoding.Latin1.GetBytes(signiert), HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
            }
        }

        /// <summary>Verschlüsselt die Segmente; null (unverschlüsselt senden), solange der Chiffrierschlüssel der Bank fehlt.</summary>
        internal static byte[] Verschluessele(Syleno.Crypt.MibelixSecMed secMed, string innen, out byte[] schluessel)
        {
            schluessel = null;
            Misc.tKey bank = secMed == null ? null : secMed.secMedium.BankCrypt;
            if (bank == null || bank.PublicKey == null) return null;
            using (RSA rsa = RSA.Create())
            using (Aes aes = Aes.Create())
            {
                rsa.ImportParameters(new RSAParameters { Modulus = bank.PublicKey, Exponent = new byte[] { 1, 0, 1 } });
                aes.KeySize = 256;
                aes.GenerateKey();
                schluessel = rsa.Encrypt(aes.Key, RSAEncryptionPadding.Pkcs1);
                return aes.EncryptCbc(Encoding.Latin1.GetBytes(innen), new byte[16]);
            }
        }
    }
}

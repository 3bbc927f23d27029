using System;
using System.Security.Cryptography;
using System.Text;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Secure
{
    /// <summary>
    /// Öffnet die Datenbanken für das Programm und verschlüsselt kurze Texte, die in der
    /// Datenbank stehen (AES mit dem Schlüssel des Programms).
    /// </summary>
    public static class clsSecure
    {
        private static readonly byte[] mKey = SHA256.HashData(Encoding.UTF8.GetBytes("Mibelix.Syleno.Secure.clsSecure"));

        /// <summary>
        /// Öffnet eine Benutzer-Datenbank (*.alfdb9 oder die SQL-Server Datenbank einer *.alfsql9)
        /// für das Programm, ohne nach dem Passwort zu fragen; null, wenn sie nicht aufgeht.
        /// </summary>
        public static Connection OpenConnection(string sPath)
        {
            Connection db = new Connection();
            db.Open(sPath, "", false);
            if (db.State() != Connection.ConnectionStates.odbcOpen) return null;
            return db;
        }

        /// <summary>
        /// Öffnet die Benutzerliste (Userdat9.udb); State() sagt, ob sie offen ist.
        /// </summary>
        public static Connection OpenUserDb(string sPath)
        {
            Connection db = new Connection();
            db.Open(sPath, "", false);
            return db;
        }

        /// <summary>
        /// Verschlüsselt sText; das Ergebnis ist Base64 (Zufalls-IV vor dem Chiffrat).
        /// </summary>
        public static string SubEncrypt(string sText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = mKey;
                aes.GenerateIV();
                byte[] bIn = Encoding.UTF8.GetBytes(sText ?? "");
                byte[] bOut = aes.EncryptCbc(bIn, aes.IV);
                byte[] b = new byte[aes.IV.Length + bOut.Length];
                aes.IV.CopyTo(b, 0);
                bOut.CopyTo(b, aes.IV.Length);
                return Convert.ToBase64String(b);
            }
        }

        /// <summary>
        /// Entschlüsselt einen Text von SubEncrypt; "" wenn er sich nicht entschlüsseln lässt.
        /// </summary>
        public static string SubDecrypt(string sText)
        {
            try
            {
                byte[] b = Convert.FromBase64String(sText ?? "");
                using (Aes aes = Aes.Create())
                {
                    aes.Key = mKey;
                    byte[] bIV = new byte[aes.BlockSize / 8];
                    if (b.Length <= bIV.Length) return "";
                    Array.Copy(b, bIV, bIV.Length);
                    byte[] bOut = aes.DecryptCbc(new ReadOnlySpan<byte>(b, bIV.Length, b.Length - bIV.Length), bIV);
                    return Encoding.UTF8.GetString(bOut);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return "";
            }
        }
    }
}

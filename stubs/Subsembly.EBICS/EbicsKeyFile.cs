// Plain stand-in for the EBICS library Subsembly.EBICS, not the library itself: the security
// medium. Only key files (A005) exist here; the three private keys (A005 signature, X002
// authentication, E002 encryption) are kept in one file, encrypted with AES-GCM under a key
// derived from the medium's PIN (PBKDF2, SHA-256).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Subsembly.EBICS
{
    public enum EbicsSecurityMediumType
    {
        /// <summary>Key file with an A005 signature key.</summary>
        A005
    }

    public interface IEbicsSecurityMedium
    {
        /// <summary>Forgets the opened keys.</summary>
        void Release();
    }

    public class EbicsKeyFile : IEbicsSecurityMedium
    {
        private const int Runden = 100000;

        private string mPin;
        internal RSA Signatur;
        internal RSA Authentifikation;
        internal RSA Verschluesselung;

        private EbicsKeyFile(string path, string pin)
        {
            Path = path;
            mPin = pin;
        }

        public string Path { get; }

        public int KeyLength
        {
            get { return Signatur.KeySize; }
        }

        /// <summary>Makes three new keys of keyLength bits and writes them to a new file.</summary>
        public static EbicsKeyFile Create(string path, string pin, int keyLength)
        {
            if (File.Exists(path)) throw new IOException("Die Schlüsseldatei " + path + " gibt es schon.");
            EbicsKeyFile datei = new EbicsKeyFile(path, pin);
            datei.Signatur = RSA.Create(keyLength);
            datei.Authentifikation = RSA.Create(keyLength);
            datei.Verschluesselung = RSA.Create(keyLength);
            datei.Speichern();
            return datei;
        }

        /// <summary>Opens the file with the PIN; null when the PIN is wrong.</summary>
        public static EbicsKeyFile Open(string path, string pin)
        {
            XElement x = XElement.Load(path);
            byte[] salz = Convert.FromBase64String((string)x.Element("Salt"));
            byte[] nonce = Convert.FromBase64String((string)x.Element("Nonce"));
            byte[] tag = Convert.FromBase64String((string)x.Element("Tag"));
            byte[] daten = Convert.FromBase64String((string)x.Element("Data"));
            byte[] klar = new byte[daten.Length];
            try
            {
                using AesGcm aes = new AesGcm(Schluessel(pin, salz), tag.Length);
                aes.Decrypt(nonce, daten, tag, klar);
            }
            catch (AuthenticationTagMismatchException)
            {
                return null;
            }
            XElement keys = XElement.Parse(Encoding.UTF8.GetString(klar));
            EbicsKeyFile datei = new EbicsKeyFile(path, pin);
            datei.Signatur = Privat((string)keys.Element("A005"));
            datei.Authentifikation = Privat((string)keys.Element("X002"));
            datei.Verschluesselung = Privat((string)keys.Element("E002"));
            return datei;
        }

        /// <summary>Writes the keys again under a new PIN.</summary>
        public void ChangePin(string neuePin)
        {
            mPin = neuePin;
            Speichern();
        }

        /// <summary>Puts new keys in place of the old ones and writes the file.</summary>
        internal void Ersetzen(RSA signatur, RSA authentifikation, RSA verschluesselung)
        {
            Signatur = signatur;
            Authentifikation = authentifikation;
            Verschluesselung = verschluesselung;
            Speichern();
        }

        public EbicsPubKeyInfo PubKey(string version)
        {
            switch (version)
            {
                case "A005": return EbicsPubKeyInfo.FromRsa(version, Signatur);
                case "X002": return EbicsPubKeyInfo.FromRsa(version, Authentifikation);
                default: return EbicsPubKeyInfo.FromRsa("E002", Verschluesselung);
            }
        }

        public void Release()
        {
            Signatur?.Dispose();
            Authentifikation?.Dispose();
            Verschluesselung?.Dispose();
            Signatur = Authentifikation = Verschluesselung = null;
            mPin = null;
        }

        private void Speichern()
        {
            XElement keys = new XElement("Keys",
                new XElement("A005", Convert.ToBase64String(Signatur.ExportRSAPrivateKey())),
                new XElement("X002", Convert.ToBase64String(Authentifikation.ExportRSAPrivateKey())),
                new XElement("E002", Convert.ToBase64String(Verschluesselung.ExportRSAPrivateKey())));
            byte[] klar = Encoding.UTF8.GetBytes(keys.ToString(SaveOptions.DisableFormatting));
            byte[] salz = RandomNumberGenerator.GetBytes(16);
            byte[] nonce = RandomNumberGenerator.GetBytes(12);
            byte[] tag = new byte[16];
            byte[] daten = new byte[klar.Length];
            using (AesGcm aes = new AesGcm(Schluessel(mPin, salz), tag.Length))
            {
                aes.Encrypt(nonce, klar, daten, tag);
            }
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)));
            new XElement("EbicsKeyFile",
                new XElement("Salt", Convert.ToBase64String(salz)),
                new XElement("Nonce", Convert.ToBase64String(nonce)),
                new XElement("Tag", Convert.ToBase64String(tag)),
                new XElement("Data", Convert.ToBase64String(daten))).Save(Path);
        }

        private static byte[] Schluessel(string pin, byte[] salz)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(pin ?? ""), salz, Runden, HashAlgorithmName.SHA256, 32);
        }

        private static RSA Privat(string b64)
        {
            RSA rsa = RSA.Create();
            rsa.ImportRSAPrivateKey(Convert.FromBase64String(b64), out _);
            return rsa;
        }
    }
}

// Plain stand-in bank for tests and runs, not a real bank: FinTS messages secured with a security
// medium (key file or chip card, profiles RDH and RAH), the way part 014 secures them. HNVSK
// carries the message key (AES-256, CBC, initial value 0) encrypted (RSA PKCS#1) with the bank's
// encryption key "V" (made by HKISA), HNVSD the encrypted segments; HNSHA carries an RSA-PSS
// signature (SHA-256) over HNSHK up to the last order segment, checked with the customer's signing
// key. HKSAK brings the customer's public keys (kept in bank.json; the first ones sign their own
// message, and count at once, with no INI letter to wait for), HKSSP locks them. The answer is
// encrypted with the customer's encryption key; one the bank can't encrypt (keys unknown, message
// not decryptable, signature wrong) goes unencrypted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Bank
{
    public partial class Kunde
    {
        /// <summary>The customer's public keys for RDH/RAH (modulus, base64; exponent 65537) by key type "V", "S" ("D").</summary>
        public Dictionary<string, string> Schluessel { get; set; } = new Dictionary<string, string>();

        /// <summary>Locked by HKSSP; new keys (HKSAK) unlock.</summary>
        public bool SchluesselGesperrt { get; set; }
    }

    internal partial class Bankrechner
    {
        private static readonly byte[] Exponent = { 1, 0, 1 };

        /// <summary>Whether HNSHK or HNVSK names a security medium's profile (RDH or RAH).</summary>
        private static bool Medium(Segment sicherung)
        {
            return sicherung != null && (sicherung.Get(1) == "RDH" || sicherung.Get(1) == "RAH");
        }

        /// <summary>The segments in HNVSD: as they are with PIN/TAN, decrypted with a medium; null if that fails.</summary>
        private string Entschluessele(Segment hnvsk, Segment hnvsd)
        {
            if (!Medium(hnvsk)) return hnvsd.Get(1);
            if (!bank.Schluessel.TryGetValue("V", out string v)) return null;
            try
            {
                using RSA rsa = RSA.Create();
                using Aes aes = Aes.Create();
                rsa.ImportRSAPrivateKey(Convert.FromBase64String(v), out _);
                aes.Key = rsa.Decrypt(FinTS.Latin1.GetBytes(hnvsk.Get(6, 3)), RSAEncryptionPadding.Pkcs1);
                return FinTS.Latin1.GetString(aes.DecryptCbc(FinTS.Latin1.GetBytes(hnvsd.Get(1)), new byte[16]));
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks the signature in HNSHA with the key the dialog was opened with, else the customer's
        /// (locked keys from the start of a dialog give 9330), else, while the customer has none or
        /// locked ones, the signing key the message's HKSAK brings. False with the codes in 'a'.
        /// </summary>
        private bool Signatur(Dialog d, List<Segment> innen, Segment shk, Segment sha, Antwort a)
        {
            string schluessel = d.Signierschluessel;
            if (schluessel == null)
            {
                if (d.Kunde == null)
                {
                    a.Meldung(0, "9010", "Benutzerkennung unbekannt.");
                    a.Meldung(0, "9800", "Dialog abgebrochen.");
                    return false;
                }
                Segment sak = innen.FirstOrDefault(s => s.Kennung == "HKSAK" && s.Get(5, 3) == "S");
                if (d.Kunde.Schluessel.ContainsKey("S") && !d.Kunde.SchluesselGesperrt)
                {
                    schluessel = d.Kunde.Schluessel["S"];
                }
                else if (sak != null)
                {
                    schluessel = Convert.ToBase64String(FinTS.Latin1.GetBytes(sak.Get(6, 3)));
                }
                else
                {
                    a.Meldung(0, d.Kunde.SchluesselGesperrt ? "9330" : "9310", d.Kunde.SchluesselGesperrt ? "Schlüssel gesperrt." : "Schlüssel noch nicht hinterlegt.");
                    a.Meldung(0, "9800", "Dialog abgebrochen.");
                    return false;
                }
            }
            string signiert = string.Concat(innen.SkipWhile(s => s != shk).TakeWhile(s => s != sha).Select(s => s.Text));
            using RSA rsa = RSA.Create();
            rsa.ImportParameters(new RSAParameters { Modulus = Convert.FromBase64String(schluessel), Exponent = Exponent });
            if (!rsa.VerifyData(FinTS.Latin1.GetBytes(signiert), FinTS.Latin1.GetBytes(sha.Get(2)), HashAlgorithmName.SHA256, RSASignaturePadding.Pss))
            {
                a.Meldung(0, "9340", "Unbekannte oder unzulässige Signatur.");
                a.Meldung(0, "9800", "Dialog abgebrochen.");
                a.Meldung(sha.Nr, "9340", "Signatur falsch.");
                return false;
            }
            d.Signierschluessel = schluessel;
            return true;
        }

        /// <summary>
        /// HKSAK: one public key of the customer (type and modulus from the key name and the key),
        /// kept at once; HKSSP: the customer's keys locked. Both only in a message signed with a medium.
        /// </summary>
        private void Schluesselauftrag(Segment seg, Dialog d, bool medium, Antwort a)
        {
            if (!medium)
            {
                a.Meldung(seg.Nr, "9010", seg.Kennung + " nur mit Sicherheitsmedium (RDH/RAH).");
                return;
            }
            if (seg.Kennung == "HKSSP")
            {
                d.Kunde.SchluesselGesperrt = true;
                a.Meldung(seg.Nr, "0020", "Schlüssel gesperrt.");
            }
            else
            {
                d.Kunde.Schluessel[seg.Get(5, 3)] = Convert.ToBase64String(FinTS.Latin1.GetBytes(seg.Get(6, 3)));
                d.Kunde.SchluesselGesperrt = false;
                a.Meldung(seg.Nr, "0020", "Schlüssel übermittelt.");
            }
            bank.Speichern(datei);
        }

        /// <summary>
        /// HNVSK and HNVSD around the answer segments, encrypted with the encryption key of the
        /// customer named in the customer's HNVSK; the segments as they are while that key is unknown.
        /// </summary>
        private string Verschluessele(Segment hnvsk, string mitte)
        {
            Kunde k = bank.Kunden.FirstOrDefault(x => x.Benutzerkennung == hnvsk.Get(7, 2));
            if (k == null || !k.Schluessel.TryGetValue("V", out string v)) return mitte;
            using RSA rsa = RSA.Create();
            using Aes aes = Aes.Create();
            rsa.ImportParameters(new RSAParameters { Modulus = Convert.FromBase64String(v), Exponent = Exponent });
            aes.KeySize = 256;
            aes.GenerateKey();
            byte[] schluessel = rsa.Encrypt(aes.Key, RSAEncryptionPadding.Pkcs1);
            DateTime jetzt = DateTime.Now;
            return FinTS.Seg("HNVSK", 998, 3, 0, Deg(hnvsk, 1), "4", "2", FinTS.Deg("1", "", FinTS.Esc(hnvsk.Get(4, 2))),
                    FinTS.Deg("1", jetzt.ToString("yyyyMMdd"), jetzt.ToString("HHmmss")),
                    FinTS.Deg("2", "2", "14", FinTS.Bin(FinTS.Latin1.GetString(schluessel)), "6", "1"),
                    FinTS.Deg("280", bank.Blz, FinTS.Esc(k.Benutzerkennung), "V", "1", "1"), "0")
                + FinTS.Seg("HNVSD", 999, 1, 0, FinTS.Bin(FinTS.Latin1.GetString(aes.EncryptCbc(FinTS.Latin1.GetBytes(mitte), new byte[16]))));
        }
    }
}

// Plain stand-in for the EBICS library Subsembly.EBICS, not the library itself: the admin tasks
// part 010 calls: accept the bank's keys, write the INI letter, renew the keys with a greater
// length (order HCS to the bank).
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Subsembly.EBICS.Admin
{
    public static class EbicsAdmin
    {
        /// <summary>Key length of the renewed keys.</summary>
        public const int NeueSchluesselLaenge = 4096;

        /// <summary>
        /// Takes the bank's keys into the contact when both are the right kind of key; false
        /// otherwise, and the contact keeps what it had.
        /// </summary>
        public static bool AcceptBankKeys(EbicsContact contact, EbicsPubKeyInfo auth, EbicsPubKeyInfo enc)
        {
            if (contact == null || auth == null || enc == null || auth.Version != "X002" || enc.Version != "E002")
            {
                return false;
            }
            try
            {
                using RSA a = auth.ToRsa();
                using RSA e = enc.ToRsa();
            }
            catch (CryptographicException)
            {
                return false;
            }
            contact.BankAuthenticationPubKey = auth;
            contact.BankEncryptionPubKey = enc;
            return true;
        }

        /// <summary>
        /// Writes the INI letter (the subscriber's public keys and their hashes, for the bank) as
        /// a text file beside the key file and opens it to be printed.
        /// </summary>
        public static void GenerateUserKeysIniLetter(EbicsContact contact)
        {
            if (!(contact.SecurityMedium is EbicsKeyFile keys) || keys.Signatur == null)
            {
                MessageBox.Show("Das Sicherheitsmedium ist nicht geöffnet.", "INI-Brief");
                return;
            }
            string datei = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(contact.KeyFilePath)),
                "INI-Brief_" + contact.PartnerID + "_" + contact.UserID + ".txt");
            File.WriteAllText(datei, IniBrief(contact), Encoding.UTF8);
            Process.Start(new ProcessStartInfo(datei) { UseShellExecute = true });
        }

        /// <summary>The text of the INI letter; the contact must hold its opened medium.</summary>
        public static string IniBrief(EbicsContact contact)
        {
            EbicsKeyFile keys = (EbicsKeyFile)contact.SecurityMedium;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("INI-Brief (EBICS " + EbicsVersion.Protokoll + ")");
            sb.AppendLine();
            sb.AppendLine("Datum:        " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
            sb.AppendLine("Bank:         " + contact.ContactName + " (Host-ID " + contact.HostID + ")");
            sb.AppendLine("Kunden-ID:    " + contact.PartnerID);
            sb.AppendLine("Teilnehmer:   " + contact.UserID);
            foreach (string version in new[] { "A005", "X002", "E002" })
            {
                EbicsPubKeyInfo k = keys.PubKey(version);
                sb.AppendLine();
                sb.AppendLine("Öffentlicher Schlüssel " + version + " (" + k.KeyLength + " Bit)");
                sb.AppendLine("Exponent: " + Convert.ToHexString(k.Exponent));
                sb.AppendLine("Modulus:  " + Convert.ToHexString(k.Modulus));
                sb.AppendLine("Hashwert: " + k.Hash);
            }
            sb.AppendLine();
            sb.AppendLine("Ich bestätige hiermit die obigen öffentlichen Schlüssel.");
            sb.AppendLine();
            sb.AppendLine("_________________________      _________________________");
            sb.AppendLine("Ort, Datum                     Unterschrift");
            return sb.ToString();
        }

        /// <summary>
        /// Makes three new keys of NeueSchluesselLaenge bits, sends them to the bank (HCS, signed
        /// with the old keys) and, when the bank took them, keeps them in the contact's medium.
        /// Null when the contact holds no opened medium.
        /// </summary>
        public static EbicsOrder UpgradeKeys(IWin32Window owner, EbicsContact contact)
        {
            if (!(contact?.SecurityMedium is EbicsKeyFile keys) || keys.Signatur == null)
            {
                MessageBox.Show(owner, "Das Sicherheitsmedium ist nicht geöffnet.", "Schlüssel-Länge erhöhen");
                return null;
            }
            Cursor.Current = Cursors.WaitCursor;
            return SchluesselErneuern(contact, keys, NeueSchluesselLaenge);
        }

        private static EbicsOrder SchluesselErneuern(EbicsContact contact, EbicsKeyFile keys, int laenge)
        {
            RSA a = RSA.Create(laenge);
            RSA x = RSA.Create(laenge);
            RSA e = RSA.Create(laenge);
            EbicsOrder hcs = new EbicsOrder("HCS");
            hcs.OrderData = EbicsContact.Bytes(new XElement("PubKeys",
                EbicsPubKeyInfo.FromRsa("A005", a).ToXml(), EbicsPubKeyInfo.FromRsa("X002", x).ToXml(), EbicsPubKeyInfo.FromRsa("E002", e).ToXml()));
            contact.Send(hcs, keys, new EbicsTransportWin32());
            if (hcs.Success)
            {
                keys.Ersetzen(a, x, e);
            }
            return hcs;
        }
    }
}

/*
 * Creates, reads and rewrites an encrypted key file that holds the customer's RSA signing and
 * encryption keys and the bank's public keys, and prints the customer keys as an INI letter.
 * NewDisk generates both customer keys and WriteBankKeys takes the bank keys from HIISA segments
 * of a bank message; both end in Speichern, which rebuilds the whole file from the keys in the
 * shared SecMedium. ReadDisk fills that same medium from the file, so the user's DiskFileName and
 * MediumPIN must be set before any call. Failures set Errorcode and ErrorAsString and append to
 * Log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Crypt
{
    /// <summary>
    /// Die Schlüsseldatei (Sicherheitsdatei) eines Zugangs mit RDH/RAH: Signier- und
    /// Chiffrierschlüssel des Kunden und die öffentlichen Schlüssel der Bank, mit der PIN des
    /// Mediums verschlüsselt (AES-256, Schlüssel aus der PIN mit PBKDF2). Dateiaufbau: "MXSD",
    /// Format (eVersion), Salz, Initialisierungswert, verschlüsselter Inhalt (Zeilen Name=Wert).
    /// </summary>
    public class MibelixDiskBase
    {
        /// <summary>
        /// File signature in the first four bytes; ReadDisk rejects files that do not start with
        /// it.
        /// </summary>
        private static readonly byte[] KENNUNG = Encoding.ASCII.GetBytes("MXSD");
        private readonly Syleno.Misc.MibelixUser mUser;
        private readonly Syleno.Misc.SecMedium mMedium;
        private readonly StringBuilder mLog = new StringBuilder();

        public int Errorcode { get; private set; }

        public string ErrorAsString { get; private set; } = "";

        public string Log
        {
            get { return mLog.ToString(); }
        }

        /// <summary>
        /// Keys that are read or generated later are written into the medium stored here.
        /// </summary>
        public MibelixDiskBase(Syleno.Misc.MibelixUser user, Syleno.Chipcard.MibelixCardReader reader, Syleno.Chipcard.MibelixChipcard chipcard, ref Syleno.Misc.SecMedium secMedium)
        {
            mUser = user;
            mMedium = secMedium;
        }

        /// <summary>Legt die Datei mit neuen Kundenschlüsseln (KeyLen Bit, sonst 2048) an; eine bestehende nur mit 'ueberschreiben'.</summary>
        public bool NewDisk(bool ueberschreiben)
        {
            // An existing file is refused before the PIN is checked, unless ueberschreiben is set
            // (error 1); a missing PIN gives error 2, since the PIN derives the file key.
            if (File.Exists(mUser.DiskFileName) && !ueberschreiben) return Fehler(1, "Die Sicherheitsdatei besteht bereits: " + mUser.DiskFileName);
            if (string.IsNullOrEmpty(mUser.MediumPIN)) return Fehler(2, "Keine PIN für die Sicherheitsdatei angegeben.");
            // A KeyLen below 1024, including 0 for unset, falls back to 2048 bits; a KeyLen of
            // 4096 gives 4096-bit keys.
            int bits = mUser.KeyLen >= 1024 ? mUser.KeyLen : 2048;
            // Both customer keys are replaced in memory before saving; any bank keys already in
            // the medium are written along with them.
            mMedium.UserSign = NeuerSchluessel(bits);
            mMedium.UserCrypt = NeuerSchluessel(bits);
            Protokoll("NewDisk", mUser.DiskFileName + ", " + bits + " Bit");
            // The result, and any error 7, comes from Speichern.
            return Speichern();
        }

        /// <summary>Liest die Datei mit der PIN des Mediums.</summary>
        public bool ReadDisk()
        {
            if (!File.Exists(mUser.DiskFileName)) return Fehler(3, "Sicherheitsdatei nicht gefunden: " + mUser.DiskFileName);
            byte[] datei = File.ReadAllBytes(mUser.DiskFileName);
            // The header is 4 signature bytes, 1 format byte, 16 salt bytes and 16 IV bytes, so 37
            // bytes is the minimum length and the ciphertext starts at offset 37.
            if (datei.Length < 37 || !datei.Take(4).SequenceEqual(KENNUNG)) return Fehler(4, "Keine Sicherheitsdatei: " + mUser.DiskFileName);
            string inhalt;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    // Derives the key again from the PIN and the salt at offsets 5 to 20; the IV
                    // is read from offsets 21 to 36.
                    aes.Key = Schluessel(datei.Skip(5).Take(16).ToArray());
                    inhalt = Encoding.UTF8.GetString(aes.DecryptCbc(datei.Skip(37).ToArray(), datei.Skip(21).Take(16).ToArray()));
                }
            }
            catch (CryptographicException)
            {
                // A wrong PIN gives a different key, and the resulting padding failure in
                // DecryptCbc is reported here as error 5.
                return Fehler(5, "PIN der Sicherheitsdatei falsch.");
            }
            // The format byte is taken only after decryption succeeds, so a failed read leaves
            // SecVersion unchanged.
            mUser.SecVersion = (Syleno.Misc.eVersion)datei[4];
            // Each 'name=value' line is split at its first '=', so Base64 padding in the value
            // stays intact. Lines without '=', such as the empty one after the last newline, are
            // dropped. A repeated name would make ToDictionary throw; Speichern writes each name
            // once.
            Dictionary<string, string> werte = inhalt.Split('\n').Where(z => z.Contains('=')).ToDictionary(z => z.Substring(0, z.IndexOf('=')), z => z.Substring(z.IndexOf('=') + 1));
            // A name missing from the file yields a new tKey(), which Speichern later skips if its
            // PublicKey is null.
            mMedium.UserSign = LiesSchluessel(werte, "UserSign");
            mMedium.UserCrypt = LiesSchluessel(werte, "UserCrypt");
            mMedium.BankSign = LiesSchluessel(werte, "BankSign");
            mMedium.BankCrypt = LiesSchluessel(werte, "BankCrypt");
            // Values from the file fill Benutzerkennung and BLZ only when the user has none;
            // values already set take precedence.
            if (werte.TryGetValue("Benutzerkennung", out string benutzer) && mUser.Benutzerkennung == "") mUser.Benutzerkennung = benutzer;
            if (werte.TryGetValue("BLZ", out string blz) && mUser.BLZ == "") mUser.BLZ = blz;
            Protokoll("ReadDisk", mUser.DiskFileName);
            return true;
        }

        /// <summary>Übernimmt die Bankschlüssel aus HIISA und speichert sie in der Datei; gibt ihre Länge in Bit zurück (0: keine).</summary>
        public int WriteBankKeys(Mibelix.Syleno.Hbci.MibelixNachrichtBase msg)
        {
            // Reads the keys and stores them into the medium in one pass; the length returned is
            // that of the largest modulus found.
            int bits = Bankschluessel(msg, true);
            // Saves only when keys were found, the file exists and a PIN is set; otherwise the
            // keys stay in memory only. A write failure shows in Errorcode and ErrorAsString, not
            // in the returned length.
            if (bits > 0 && File.Exists(mUser.DiskFileName) && !string.IsNullOrEmpty(mUser.MediumPIN)) Speichern();
            return bits;
        }

        /// <summary>Länge der Bankschlüssel in HIISA in Bit; 0, wenn die Antwort keine enthält.</summary>
        public int LengthBankKeys(Mibelix.Syleno.Hbci.MibelixNachrichtBase msg)
        {
            // Runs the same scan as WriteBankKeys but leaves the medium untouched.
            return Bankschluessel(msg, false);
        }

        /// <summary>Schreibt den INI-Brief (Schlüssel und ihre Hashwerte zum Unterschreiben) neben die Datei.</summary>
        public bool IniBrief()
        {
            // Loads the keys from the file first when no signing key is in memory; if that fails,
            // ReadDisk's error stands.
            if (mMedium.UserSign.PublicKey == null && !ReadDisk()) return false;
            // The letter goes next to the key file, so 'user.key' gives 'user.key.IniBrief.txt'; a
            // write error becomes error 6.
            return SchreibeIniBrief(mUser, mMedium, mUser.DiskFileName + ".IniBrief.txt", out string fehler) || Fehler(6, fehler);
        }

        /// <summary>
        /// HIISA: das Element mit dem öffentlichen Schlüssel (Verwendung 5 oder 6, Modulus als
        /// Binärdaten) und der Schlüsselname (Land:BLZ:Kennung:V/S:Nummer:Version).
        /// </summary>
        private int Bankschluessel(Mibelix.Syleno.Hbci.MibelixNachrichtBase msg, bool uebernehmen)
        {
            int bits = 0;
            // Scans every HIISA segment; a later segment carrying the same key type overwrites the
            // earlier one.
            foreach (Mibelix.Syleno.Hbci.MibelixSegment seg in msg.Segmente.Where(s => s.Kennung == "HIISA"))
            {
                // Key element: at least seven sub-elements, the first being 5 or 6; its fourth
                // sub-element holds the modulus.
                List<string> schluessel = seg.Elemente.Select(e => e.SubElemente).FirstOrDefault(t => t.Count >= 7 && (t[0] == "5" || t[0] == "6"));
                // Name element: exactly six sub-elements with V or S in the fourth; the fifth and
                // sixth are the number and version.
                List<string> name = seg.Elemente.Select(e => e.SubElemente).FirstOrDefault(t => t.Count == 6 && (t[3] == "V" || t[3] == "S"));
                // Segments missing either element are skipped and add nothing to the length.
                if (schluessel == null || name == null) continue;
                // Latin1 maps each character 0–255 to one byte, which recovers the binary modulus.
                // Leading zero bytes are stripped, so 257 bytes beginning with 0x00 count as 256
                // bytes, or 2048 bits.
                byte[] modulus = Encoding.Latin1.GetBytes(schluessel[3]).SkipWhile(b => b == 0).ToArray();
                bits = Math.Max(bits, modulus.Length * 8);
                if (uebernehmen)
                {
                    Syleno.Misc.tKey k = new Syleno.Misc.tKey { PublicKey = modulus, Nummer = name[4], Version = name[5] };
                    // V goes to the bank's encryption key and S to its signing key.
                    if (name[3] == "V") mMedium.BankCrypt = k;
                    else mMedium.BankSign = k;
                    Protokoll("WriteBankKeys", name[3] + " " + name[4] + "/" + name[5] + ", " + modulus.Length * 8 + " Bit");
                }
            }
            return bits;
        }

        private bool Speichern()
        {
            StringBuilder sb = new StringBuilder();
            // Plain text before encryption: the user and the bank code, then one line per key in
            // the form 'Name=Nummer;Version;Base64 public;Base64 private or empty'.
            sb.Append("Benutzerkennung=").Append(mUser.Benutzerkennung).Append('\n');
            sb.Append("BLZ=").Append(mUser.BLZ).Append('\n');
            foreach ((string name, Syleno.Misc.tKey k) in new[] { ("UserSign", mMedium.UserSign), ("UserCrypt", mMedium.UserCrypt), ("BankSign", mMedium.BankSign), ("BankCrypt", mMedium.BankCrypt) })
            {
                // Keys without a public part are not written, so ReadDisk later finds no line for
                // them.
                if (k.PublicKey == null) continue;
                sb.Append(name).Append('=').Append(k.Nummer).Append(';').Append(k.Version).Append(';').Append(Convert.ToBase64String(k.PublicKey))
                    .Append(';').Append(k.PrivateKey == null ? "" : Convert.ToBase64String(k.PrivateKey)).Append('\n');
            }
            // A new random salt and IV on every save make each write produce different bytes and a
            // different derived key, even for the same PIN.
            byte[] salz = RandomNumberGenerator.GetBytes(16);
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            try
            {
                using (Aes aes = Aes.Create())
                using (MemoryStream ms = new MemoryStream())
                {
                    aes.Key = Schluessel(salz);
                    // This order must match ReadDisk's offsets: signature, format byte, salt, IV,
                    // ciphertext.
                    ms.Write(KENNUNG);
                    ms.WriteByte((byte)mUser.SecVersion);
                    ms.Write(salz);
                    ms.Write(iv);
                    ms.Write(aes.EncryptCbc(Encoding.UTF8.GetBytes(sb.ToString()), iv));
                    string ordner = Path.GetDirectoryName(Path.GetFullPath(mUser.DiskFileName));
                    // Creates the folder if it is missing; an existing folder is left as it is.
                    Directory.CreateDirectory(ordner);
                    File.WriteAllBytes(mUser.DiskFileName, ms.ToArray());
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                // IO, access and path errors become error 7; other exceptions propagate to the
                // caller.
                return Fehler(7, "Sicherheitsdatei nicht geschrieben: " + ex.Message);
            }
            return true;
        }

        private byte[] Schluessel(byte[] salz)
        {
            // PBKDF2 with SHA-256 and 100000 iterations yields 32 bytes, an AES-256 key. A null
            // PIN counts as empty, and the same PIN and salt always give the same key.
            return Rfc2898DeriveBytes.Pbkdf2(mUser.MediumPIN ?? "", salz, 100000, HashAlgorithmName.SHA256, 32);
        }

        private static Syleno.Misc.tKey NeuerSchluessel(int bits)
        {
            using (RSA rsa = RSA.Create(bits))
            {
                // PublicKey stores only the modulus, without the exponent; PrivateKey holds the
                // PKCS#1 RSAPrivateKey encoding.
                return new Syleno.Misc.tKey { PublicKey = rsa.ExportParameters(false).Modulus, PrivateKey = rsa.ExportRSAPrivateKey() };
            }
        }

        private static Syleno.Misc.tKey LiesSchluessel(Dictionary<string, string> werte, string name)
        {
            if (!werte.TryGetValue(name, out string wert)) return new Syleno.Misc.tKey();
            // Expects the four fields that Speichern writes; an empty fourth field means there is
            // no private key, as for bank keys.
            string[] t = wert.Split(';');
            return new Syleno.Misc.tKey
            {
                Nummer = t[0],
                Version = t[1],
                PublicKey = Convert.FromBase64String(t[2]),
                PrivateKey = t[3] == "" ? null : Convert.FromBase64String(t[3]),
            };
        }

        /// <summary>INI-Brief: Benutzer, Bank und je Kundenschlüssel Modulus, Exponent und SHA-256-Hashwert in Hex.</summary>
        internal static bool SchreibeIniBrief(Syleno.Misc.MibelixUser user, Syleno.Misc.SecMedium medium, string datei, out string fehler)
        {
            fehler = "";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("INI-Brief").AppendLine();
            sb.AppendLine("Benutzerkennung: " + user.Benutzerkennung);
            sb.AppendLine("Bankleitzahl:    " + user.BLZ);
            sb.AppendLine("Erstellt am:     " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
            // Prints only the customer keys, skipping any key that has no public part.
            foreach ((string name, Syleno.Misc.tKey k) in new[] { ("Signierschlüssel", medium.UserSign), ("Chiffrierschlüssel", medium.UserCrypt) })
            {
                if (k.PublicKey == null) continue;
                sb.AppendLine().AppendLine(name + " Nr. " + k.Nummer + " Version " + k.Version + " (" + k.PublicKey.Length * 8 + " Bit)");
                // The exponent is printed as a fixed value, since the file keeps no exponent.
                sb.AppendLine("Exponent: 01 00 01");
                sb.AppendLine("Modulus:");
                // Prints the modulus in hex, 16 bytes per line, so a 256-byte modulus gives 16
                // lines; Math.Min shortens a last partial line.
                for (int i = 0; i < k.PublicKey.Length; i += 16) sb.AppendLine("  " + BitConverter.ToString(k.PublicKey, i, Math.Min(16, k.PublicKey.Length - i)).Replace("-", " "));
                // The hash covers only the modulus bytes, not the exponent.
                sb.AppendLine("Hashwert (SHA-256): " + BitConverter.ToString(SHA256.HashData(k.PublicKey)).Replace("-", " "));
            }
            sb.AppendLine().AppendLine().AppendLine("Ort, Datum, Unterschrift: ______________________________");
            try
            {
                File.WriteAllText(datei, sb.ToString(), Encoding.UTF8);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                // The error text goes back to the caller, which records it under its own error
                // code.
                fehler = "INI-Brief nicht geschrieben: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns false so callers can write 'return Fehler(...)' or 'x || Fehler(...)'; each
        /// failure cause has its own code.
        /// </summary>
        private bool Fehler(int code, string text)
        {
            Errorcode = code;
            ErrorAsString = text;
            Protokoll("Fehler", text);
            return false;
        }

        private void Protokoll(string vorgang, string text)
        {
            mLog.AppendLine(vorgang + ": " + text);
            // The in-memory Log always gets the entry; the shared log file gets it only when chip
            // card logging is on.
            if (MibelixOption.SettAllUser.Setting.ChipcardLog)
            {
                // The log path is loaded from the LogPath setting on first use if it is not set
                // yet.
                if (Global.gsPathAppData == null) Global.gsPathAppData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.LogPath);
                Global.WriteLog("Disk", vorgang, text);
            }
        }
    }
}

// Plain stand-in for the chip-card reader and its card (a device that can't be had here): it
// reports whether a card is in the reader, from the setting [CT-StandardReader] KarteGesteckt=1 in
// the all-users INI (SyleNoAll.ini). The card is a file of its own (KarteDatei in the same section,
// else Chipkarte.json beside the program, a copy of stubs/Chipcard/Chipkarte.json): its bank data
// (bank code, user ID), the customer's signing and encryption keys, which the card makes on first
// use and keeps, and the bank's public keys written to it. It hands its keys to the security
// medium, so a chip-card access signs and encrypts the way a key file does. It has no certificate.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using Mibelix.Syleno.Misc;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Chipcard
{
    public class MibelixChipcard
    {
        public MibelixChipcard(MibelixUser user)
        {
        }

        /// <summary>The card's certificate; the stand-in card has none (size 0).</summary>
        public byte[] GetCertificate(ref int size)
        {
            size = 0;
            return new byte[0];
        }

        public string GetCardVersionAsText(int cardType)
        {
            return MibelixCardReader.KarteGesteckt() ? "Chipkarte Typ " + cardType : "Unbekannt";
        }

        /// <summary>
        /// Reads the card: its keys and the bank's into the medium, bank code and user ID into the
        /// user where they are empty; false if the card's file can't be read.
        /// </summary>
        public bool Lies(MibelixUser user, SecMedium medium)
        {
            Karte karte = Karte.Laden();
            if (karte == null) return false;
            if (karte.UserSign == null)
            {
                karte.UserSign = Karte.NeuerSchluessel();
                karte.UserCrypt = Karte.NeuerSchluessel();
                karte.Speichern();
            }
            medium.UserSign = karte.UserSign;
            medium.UserCrypt = karte.UserCrypt;
            if (karte.BankSign != null) medium.BankSign = karte.BankSign;
            if (karte.BankCrypt != null) medium.BankCrypt = karte.BankCrypt;
            if (user.Benutzerkennung == "") user.Benutzerkennung = karte.Benutzerkennung;
            if (user.BLZ == "") user.BLZ = karte.Blz;
            return true;
        }

        /// <summary>Writes the bank's public keys of the medium to the card.</summary>
        public bool SchreibeBankschluessel(SecMedium medium)
        {
            Karte karte = Karte.Laden();
            if (karte == null) return false;
            karte.BankSign = medium.BankSign;
            karte.BankCrypt = medium.BankCrypt;
            karte.Speichern();
            return true;
        }
    }

    /// <summary>The stand-in card's file (JSON; keys as tKey, the customer's with their private part).</summary>
    internal class Karte
    {
        private static readonly JsonSerializerOptions Optionen = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            WriteIndented = true,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        };

        public string Hinweis { get; set; }
        public string Blz { get; set; }
        public string Benutzerkennung { get; set; }
        public tKey UserSign { get; set; }
        public tKey UserCrypt { get; set; }
        public tKey BankSign { get; set; }
        public tKey BankCrypt { get; set; }

        private static string Datei
        {
            get
            {
                string datei = MibelixOption.ReadIni("CT-StandardReader", "KarteDatei", true);
                return datei != "" ? datei : Path.Combine(AppContext.BaseDirectory, "Chipkarte.json");
            }
        }

        internal static Karte Laden()
        {
            try
            {
                return JsonSerializer.Deserialize<Karte>(File.ReadAllText(Datei), Optionen);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                return null;
            }
        }

        internal void Speichern()
        {
            File.WriteAllText(Datei, JsonSerializer.Serialize(this, Optionen));
        }

        internal static tKey NeuerSchluessel()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                return new tKey { PublicKey = rsa.ExportParameters(false).Modulus, PrivateKey = rsa.ExportRSAPrivateKey() };
            }
        }
    }

    public class MibelixCardReader : IDisposable
    {
        public MibelixCardReader()
        {
        }

        public MibelixCardReader(MibelixChipcard chipcard)
        {
        }

        public bool IsCardInserted()
        {
            return KarteGesteckt();
        }

        internal static bool KarteGesteckt()
        {
            return MibelixOption.ReadIni("CT-StandardReader", "KarteGesteckt", true) == "1";
        }

        public void Dispose()
        {
        }
    }
}

namespace Mibelix.Syleno.Misc
{
    /// <summary>Art des Sicherheitsmediums.</summary>
    public enum eMedium
    {
        Disk,
        Chipkarte,
    }

    /// <summary>Format der Schlüsseldatei (RAH-11: V13, RAH-12 und höher: V32, RDH-2: V6).</summary>
    public enum eVersion
    {
        RandSec_V6,
        RandSec_V13,
        RandSec_V32,
    }

    /// <summary>
    /// Wer mit welchem Sicherheitsmedium arbeitet: Benutzerkennung und Bank, Schlüsseldatei und
    /// ihre PIN, Schlüssellänge, Dateiformat, Kartentyp.
    /// </summary>
    public class MibelixUser
    {
        public eMedium Medium { get; set; }
        public string Benutzerkennung { get; set; } = "";
        public string BLZ { get; set; } = "";
        public string DiskFileName { get; set; } = "";
        public string MediumPIN { get; set; } = "";
        public int KeyLen { get; set; }
        public int HbciVersion { get; set; }
        public eVersion SecVersion { get; set; }
        public int CardType { get; set; }
    }

    /// <summary>
    /// Ein RSA-Schlüssel: öffentlicher Modulus (Exponent 65537), beim eigenen Schlüssel auch der
    /// private Teil (PKCS#1), mit Nummer und Version aus dem Schlüsselnamen.
    /// </summary>
    public class tKey
    {
        public byte[] PublicKey { get; set; }
        public byte[] PrivateKey { get; set; }
        public string Nummer { get; set; } = "1";
        public string Version { get; set; } = "1";
    }

    /// <summary>Die Schlüssel eines Sicherheitsmediums: die des Kunden und die öffentlichen der Bank.</summary>
    public class SecMedium
    {
        public tKey UserSign { get; set; } = new tKey();
        public tKey UserCrypt { get; set; } = new tKey();
        /// <summary>Schlüsselaustauschschlüssel (RDH-7).</summary>
        public tKey UserKE { get; set; } = new tKey();
        public tKey BankSign { get; set; } = new tKey();
        public tKey BankCrypt { get; set; } = new tKey();
    }
}

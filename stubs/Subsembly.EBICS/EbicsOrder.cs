// Plain stand-in for the EBICS library Subsembly.EBICS, not the library itself: an order, its
// return codes and the public keys it carries, as part 010 reads them. The exchange with the bank
// is this stand-in's own (EbicsContact.Send, stubs/Bank/Ebics.cs), not EBICS's XML schema.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Subsembly.EBICS
{
    /// <summary>The protocol version this stand-in speaks.</summary>
    public static class EbicsVersion
    {
        public const string Protokoll = "H004";
    }

    /// <summary>A return code of the bank: code (six digits, "000000" is OK) and its text.</summary>
    public class EbicsReturnCode
    {
        public EbicsReturnCode(string returnCode, string reportText)
        {
            ReturnCode = returnCode ?? "";
            ReportText = reportText ?? "";
        }

        public string ReturnCode { get; }
        public string ReportText { get; }

        public bool IsOK
        {
            get { return ReturnCode == "000000"; }
        }

        public override string ToString()
        {
            return ReturnCode + " " + ReportText;
        }
    }

    /// <summary>
    /// A public RSA key with its EBICS version (A005 signature, X002 authentication, E002
    /// encryption). ToString/Parse is the form the program stores it in.
    /// </summary>
    public class EbicsPubKeyInfo
    {
        public EbicsPubKeyInfo(string version, byte[] modulus, byte[] exponent)
        {
            Version = version;
            Modulus = modulus;
            Exponent = exponent;
        }

        public string Version { get; }
        public byte[] Modulus { get; }
        public byte[] Exponent { get; }

        public static EbicsPubKeyInfo FromRsa(string version, RSA rsa)
        {
            RSAParameters p = rsa.ExportParameters(false);
            return new EbicsPubKeyInfo(version, p.Modulus, p.Exponent);
        }

        public RSA ToRsa()
        {
            RSA rsa = RSA.Create();
            rsa.ImportParameters(new RSAParameters { Modulus = Modulus, Exponent = Exponent });
            return rsa;
        }

        public int KeyLength
        {
            get { return Modulus.Length * 8; }
        }

        /// <summary>
        /// The hash printed in the INI letter and compared when keys are accepted: SHA-256 over
        /// exponent and modulus in lower-case hex without leading zeros, separated by a blank.
        /// </summary>
        public string Hash
        {
            get
            {
                string text = Hex(Exponent) + " " + Hex(Modulus);
                byte[] hash = SHA256.HashData(System.Text.Encoding.ASCII.GetBytes(text));
                return string.Join(" ", Convert.ToHexString(hash).Chunk(2).Select(c => new string(c)));
            }
        }

        private static string Hex(byte[] b)
        {
            return Convert.ToHexString(b).ToLowerInvariant().TrimStart('0');
        }

        public XElement ToXml()
        {
            return new XElement("PubKey", new XAttribute("Version", Version),
                new XElement("Modulus", Convert.ToBase64String(Modulus)),
                new XElement("Exponent", Convert.ToBase64String(Exponent)));
        }

        public static EbicsPubKeyInfo FromXml(XElement e)
        {
            return new EbicsPubKeyInfo((string)e.Attribute("Version"),
                Convert.FromBase64String((string)e.Element("Modulus")), Convert.FromBase64String((string)e.Element("Exponent")));
        }

        public override string ToString()
        {
            return Version + ":" + Convert.ToBase64String(Exponent) + ":" + Convert.ToBase64String(Modulus);
        }

        /// <summary>The key from its ToString form; null for an empty or unreadable text.</summary>
        public static EbicsPubKeyInfo Parse(string text)
        {
            string[] teile = (text ?? "").Split(':');
            if (teile.Length != 3) return null;
            try
            {
                return new EbicsPubKeyInfo(teile[0], Convert.FromBase64String(teile[2]), Convert.FromBase64String(teile[1]));
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// One order to the bank: its type (INI, HIA, HPB, HPD, HKD, PTK, CCT, CDD…), the data sent
    /// (OrderData: keys or a pain message), for PTK the date range; after Send the bank's return
    /// codes, its order number and the data it sent back (ResultData).
    /// </summary>
    public class EbicsOrder
    {
        public EbicsOrder(string orderType)
        {
            OrderType = orderType;
        }

        public string OrderType { get; }
        public byte[] OrderData { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public EbicsReturnCode TechnicalReturnCode { get; internal set; } = new EbicsReturnCode("", "nicht gesendet");
        public EbicsReturnCode BusinessReturnCode { get; internal set; } = new EbicsReturnCode("", "");
        public string OrderID { get; internal set; } = "";
        public byte[] ResultData { get; internal set; }
        public string TransactionTraceText { get; internal set; } = "";

        public bool Success
        {
            get { return TechnicalReturnCode.IsOK && BusinessReturnCode.IsOK; }
        }

        /// <summary>Reads what the bank sent back once the order succeeded.</summary>
        internal virtual void Auswerten()
        {
        }
    }

    /// <summary>HPB: the bank's public keys for authentication (X002) and encryption (E002).</summary>
    public class EbicsOrderHPB : EbicsOrder
    {
        public EbicsOrderHPB() : base("HPB")
        {
        }

        public EbicsPubKeyInfo AuthenticationPubKeyInfo { get; private set; }
        public EbicsPubKeyInfo EncryptionPubKeyInfo { get; private set; }

        internal override void Auswerten()
        {
            XElement keys = XElement.Parse(System.Text.Encoding.UTF8.GetString(ResultData));
            foreach (XElement k in keys.Elements("PubKey"))
            {
                EbicsPubKeyInfo info = EbicsPubKeyInfo.FromXml(k);
                if (info.Version == "X002") AuthenticationPubKeyInfo = info;
                if (info.Version == "E002") EncryptionPubKeyInfo = info;
            }
        }
    }

    /// <summary>An order waiting for further signatures (VEU).</summary>
    public class EbicsOrderDetails
    {
        public string OrderType { get; set; }
        public string OrderID { get; set; }
    }
}

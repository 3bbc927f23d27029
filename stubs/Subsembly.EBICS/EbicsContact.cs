// Plain stand-in for the EBICS library Subsembly.EBICS, not the library itself: a bank contact
// (subscriber) and the exchange of one order with the bank. The exchange is this stand-in's own:
// an XML request by HTTP POST to the contact's URL (stubs/Bank answers on /ebics), in the clear,
// but authenticated as EBICS does it: the request with the subscriber's X002 key, order data that
// is uploaded with the A005 signature key, the answer with the bank's X002 key.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Subsembly.EBICS
{
    public class EbicsContact
    {
        public string ContactName { get; set; } = "";
        public string Url { get; set; } = "";
        public string HostID { get; set; } = "";
        public string PartnerID { get; set; } = "";
        public string UserID { get; set; } = "";
        public EbicsSecurityMediumType SecurityMediumType { get; set; } = EbicsSecurityMediumType.A005;

        /// <summary>The key file of the subscriber.</summary>
        public string KeyFilePath { get; set; } = "";

        /// <summary>The bank's keys, once accepted (EbicsAdmin.AcceptBankKeys); null before.</summary>
        public EbicsPubKeyInfo BankAuthenticationPubKey { get; set; }
        public EbicsPubKeyInfo BankEncryptionPubKey { get; set; }

        /// <summary>The medium handed to the contact for the INI letter and the key upgrade.</summary>
        public IEbicsSecurityMedium SecurityMedium { get; private set; }

        public void AdoptSecurityMedium(IEbicsSecurityMedium medium)
        {
            SecurityMedium = medium;
        }

        /// <summary>Fetches the bank's keys (HPB); they count only once accepted.</summary>
        public EbicsOrderHPB DownloadBankKeys(IEbicsSecurityMedium medium, EbicsTransportWin32 transport)
        {
            EbicsOrderHPB hpb = new EbicsOrderHPB();
            Send(hpb, medium, transport);
            return hpb;
        }

        /// <summary>
        /// Sends the order and fills in the bank's answer. Every order but INI and HIA needs the
        /// bank's accepted keys (HPB excepted) and is refused here without them.
        /// </summary>
        public void Send(EbicsOrder order, IEbicsSecurityMedium medium, EbicsTransportWin32 transport)
        {
            EbicsKeyFile keys = medium as EbicsKeyFile;
            bool schluesselAustausch = order.OrderType == "INI" || order.OrderType == "HIA";
            StringBuilder trace = new StringBuilder();
            trace.AppendLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + order.OrderType + " an " + Url
                + " (Host " + HostID + ", Kunde " + PartnerID + ", Teilnehmer " + UserID + ")");
            try
            {
                if (keys == null || keys.Signatur == null)
                {
                    Fehler(order, "091002", "Kein geöffnetes Sicherheitsmedium");
                    return;
                }
                if (!schluesselAustausch && order.OrderType != "HPB" && BankAuthenticationPubKey == null)
                {
                    Fehler(order, "091008", "Die Bankschlüssel fehlen noch (HPB)");
                    return;
                }

                XElement anfrage = new XElement("ebicsRequest", new XAttribute("Version", EbicsVersion.Protokoll),
                    new XElement("HostID", HostID),
                    new XElement("PartnerID", PartnerID),
                    new XElement("UserID", UserID),
                    new XElement("OrderType", order.OrderType),
                    new XElement("Nonce", Convert.ToHexString(RandomNumberGenerator.GetBytes(16))),
                    new XElement("Timestamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")));
                if (order.StartDate != null) anfrage.Add(new XElement("StartDate", order.StartDate.Value.ToString("yyyy-MM-dd")));
                if (order.EndDate != null) anfrage.Add(new XElement("EndDate", order.EndDate.Value.ToString("yyyy-MM-dd")));
                if (order.OrderData != null)
                {
                    anfrage.Add(new XElement("OrderData", Convert.ToBase64String(order.OrderData)));
                    if (!schluesselAustausch)
                    {
                        anfrage.Add(new XElement("OrderSignature", Convert.ToBase64String(
                            keys.Signatur.SignData(order.OrderData, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))));
                    }
                }
                if (!schluesselAustausch)
                {
                    anfrage.Add(new XElement("AuthSignature", Convert.ToBase64String(keys.Authentifikation.SignData(
                        Bytes(anfrage), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))));
                }

                XElement antwort = XElement.Parse(Encoding.UTF8.GetString(transport.Post(Url, Bytes(anfrage))));
                XElement sig = antwort.Element("AuthSignature");
                sig?.Remove();
                // The answer counts only when the bank's accepted key vouches for it; HPB brings
                // the keys and is checked when they are accepted.
                if (order.OrderType != "HPB" && !schluesselAustausch && !Echt(antwort, sig))
                {
                    Fehler(order, "061001", "Die Antwort der Bank ist nicht mit ihrem Schlüssel authentifiziert");
                    return;
                }
                order.TechnicalReturnCode = new EbicsReturnCode((string)antwort.Element("TechnicalReturnCode"), (string)antwort.Element("TechnicalReportText"));
                order.BusinessReturnCode = new EbicsReturnCode((string)antwort.Element("BusinessReturnCode"), (string)antwort.Element("BusinessReportText"));
                order.OrderID = (string)antwort.Element("OrderID") ?? "";
                string daten = (string)antwort.Element("OrderData");
                order.ResultData = daten == null ? null : Convert.FromBase64String(daten);
                if (order.Success) order.Auswerten();
            }
            catch (Exception ex) when (ex is System.Net.Http.HttpRequestException || ex is System.Xml.XmlException
                || ex is FormatException || ex is CryptographicException || ex is TimeoutException
                || ex is System.Threading.Tasks.TaskCanceledException)
            {
                Fehler(order, "", "Keine gültige Antwort der Bank: " + ex.Message);
            }
            finally
            {
                trace.AppendLine("  technisch: " + order.TechnicalReturnCode + ", fachlich: " + order.BusinessReturnCode
                    + (order.OrderID != "" ? ", Auftragsnummer " + order.OrderID : ""));
                order.TransactionTraceText = trace.ToString();
            }
        }

        private bool Echt(XElement antwort, XElement sig)
        {
            if (sig == null) return false;
            using RSA bank = BankAuthenticationPubKey.ToRsa();
            return bank.VerifyData(Bytes(antwort), Convert.FromBase64String(sig.Value), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        private static void Fehler(EbicsOrder order, string code, string text)
        {
            order.TechnicalReturnCode = new EbicsReturnCode(code, text);
        }

        internal static byte[] Bytes(XElement x)
        {
            return Encoding.UTF8.GetBytes(x.ToString(SaveOptions.DisableFormatting));
        }
    }
}

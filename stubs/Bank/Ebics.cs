// Plain stand-in bank for tests and runs, not a real bank: its EBICS side. The program's EBICS
// stand-in library (stubs/Subsembly.EBICS) posts one XML request per order to /ebics: host,
// customer (partner) and subscriber (user) IDs, order type, order data, signatures. This is a
// plain exchange of the stand-ins' own, not EBICS's schema, but the keys work as in EBICS: INI
// and HIA bring the subscriber's public keys (A005 signature, X002 authentication, E002
// encryption; the bank takes the subscriber as activated once it has all three), every other
// request is authenticated with the subscriber's X002 key, uploaded orders are signed with the
// A005 key, and the bank authenticates its answers with its own X002 key (fetched by HPB).
// Orders: HPB, HPD, HKD/HTD (customer and accounts), PTK (the bank's log of EBICS orders for a
// date range), CCT/CDD/CD1/CDB (pain.001/pain.008, booked like the FinTS orders), HCS (new keys),
// HVU (the customer's orders waiting for a second signature: a subscriber whose orders need two
// signatures gets them kept in the data file, not booked).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Bank
{
    public partial class BankDaten
    {
        /// <summary>The bank's EBICS host with its subscribers and its log of EBICS orders.</summary>
        public EbicsHost Ebics { get; set; }
    }

    public class EbicsHost
    {
        public string HostId { get; set; }
        public List<EbicsTeilnehmer> Teilnehmer { get; set; } = new List<EbicsTeilnehmer>();
        public List<EbicsProtokollEintrag> Protokoll { get; set; } = new List<EbicsProtokollEintrag>();
        /// <summary>Uploaded orders waiting for a further signature (VEU), listed by HVU.</summary>
        public List<EbicsVeuAuftrag> Wartend { get; set; } = new List<EbicsVeuAuftrag>();
    }

    /// <summary>
    /// An EBICS subscriber: its IDs, the customer (Kunde.Benutzerkennung) whose accounts it uses,
    /// the order types it may send, its public keys by version once sent (INI/HIA), the counter
    /// of its order numbers, and how many signatures its uploads need (more than one: they wait).
    /// </summary>
    public class EbicsTeilnehmer
    {
        public string PartnerId { get; set; }
        public string UserId { get; set; }
        public string Kunde { get; set; }
        public List<string> Auftragsarten { get; set; } = new List<string>();
        public Dictionary<string, string> Schluessel { get; set; } = new Dictionary<string, string>();
        public int AuftragsNr { get; set; }
        public int Unterschriften { get; set; } = 1;

        public bool Bereit
        {
            get { return new[] { "A005", "X002", "E002" }.All(Schluessel.ContainsKey); }
        }
    }

    public class EbicsProtokollEintrag
    {
        public DateTime Zeit { get; set; }
        public string PartnerId { get; set; }
        public string UserId { get; set; }
        public string Auftragsart { get; set; }
        public string AuftragsId { get; set; }
        public string Code { get; set; }
        public string Text { get; set; }
    }

    /// <summary>An uploaded order waiting for further signatures: who sent it, its data (base64), the signatures it has and needs.</summary>
    public class EbicsVeuAuftrag
    {
        public DateTime Zeit { get; set; }
        public string PartnerId { get; set; }
        public string UserId { get; set; }
        public string Auftragsart { get; set; }
        public string AuftragsId { get; set; }
        public string Daten { get; set; }
        public int Unterschriften { get; set; }
        public int Benoetigt { get; set; }
    }

    internal static class Ebics
    {
        /// <summary>Answers one request on /ebics (called from BankServer).</summary>
        public static void Beantworte(HttpListenerContext ctx, Bankrechner rechner)
        {
            string anfrage = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            byte[] daten = Encoding.UTF8.GetBytes(rechner.VerarbeiteEbics(anfrage));
            ctx.Response.ContentType = "text/xml";
            ctx.Response.OutputStream.Write(daten, 0, daten.Length);
        }
    }

    internal partial class Bankrechner
    {
        private static readonly string[] Uploads = { "CCT", "CDD", "CD1", "CDB" };

        /// <summary>The answer to one EBICS request: return codes, order number, order data, signed by the bank.</summary>
        private class EbicsAntwort
        {
            public string Technisch = "000000";
            public string TechnischText = "[EBICS_OK] OK";
            public string Fachlich = "000000";
            public string FachlichText = "[EBICS_OK] OK";
            public string AuftragsId;
            public byte[] Daten;

            public EbicsAntwort Fehler(string code, string text, bool fachlich = false)
            {
                if (fachlich)
                {
                    Fachlich = code;
                    FachlichText = text;
                }
                else
                {
                    Technisch = code;
                    TechnischText = text;
                }
                return this;
            }
        }

        public string VerarbeiteEbics(string text)
        {
            EbicsAntwort a = new EbicsAntwort();
            XElement x = null;
            EbicsTeilnehmer t = null;
            try
            {
                x = XElement.Parse(text);
                t = bank.Ebics?.Teilnehmer.FirstOrDefault(s => s.PartnerId == (string)x.Element("PartnerID") && s.UserId == (string)x.Element("UserID"));
                if (bank.Ebics == null || (string)x.Element("HostID") != bank.Ebics.HostId)
                {
                    a.Fehler("091011", "[EBICS_INVALID_HOST_ID] Host-ID unbekannt");
                }
                else if (t == null)
                {
                    a.Fehler("091003", "[EBICS_USER_UNKNOWN] Teilnehmer unbekannt");
                }
                else
                {
                    EbicsAuftrag(x, t, a);
                }
            }
            catch (Exception ex) when (ex is System.Xml.XmlException || ex is FormatException || ex is CryptographicException)
            {
                a.Fehler("091010", "[EBICS_INVALID_XML] " + ex.Message);
            }
            if (t != null)
            {
                bank.Ebics.Protokoll.Add(new EbicsProtokollEintrag
                {
                    Zeit = DateTime.Now, PartnerId = t.PartnerId, UserId = t.UserId, Auftragsart = (string)x.Element("OrderType"), AuftragsId = a.AuftragsId,
                    Code = a.Technisch != "000000" ? a.Technisch : a.Fachlich, Text = a.Technisch != "000000" ? a.TechnischText : a.FachlichText,
                });
                bank.Speichern(datei);
            }

            XElement antwort = new XElement("ebicsResponse", new XAttribute("Version", "H004"),
                new XElement("TechnicalReturnCode", a.Technisch), new XElement("TechnicalReportText", a.TechnischText),
                new XElement("BusinessReturnCode", a.Fachlich), new XElement("BusinessReportText", a.FachlichText));
            if (a.AuftragsId != null) antwort.Add(new XElement("OrderID", a.AuftragsId));
            if (a.Daten != null) antwort.Add(new XElement("OrderData", Convert.ToBase64String(a.Daten)));
            using (RSA x002 = BankSchluessel("X002"))
            {
                antwort.Add(new XElement("AuthSignature", Convert.ToBase64String(x002.SignData(
                    Bytes(antwort), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))));
            }
            return antwort.ToString(SaveOptions.DisableFormatting);
        }

        private void EbicsAuftrag(XElement x, EbicsTeilnehmer t, EbicsAntwort a)
        {
            string art = (string)x.Element("OrderType");
            string b64 = (string)x.Element("OrderData");
            byte[] daten = b64 == null ? null : Convert.FromBase64String(b64);
            if (art == "INI" || art == "HIA")
            {
                string[] versionen = art == "INI" ? new[] { "A005" } : new[] { "X002", "E002" };
                if (versionen.Any(t.Schluessel.ContainsKey))
                {
                    a.Fehler("091002", "[EBICS_INVALID_USER_OR_USER_STATE] " + art + " wurde schon übermittelt");
                    return;
                }
                Dictionary<string, string> neu = Schluessel(daten);
                if (daten == null || !versionen.All(neu.ContainsKey))
                {
                    a.Fehler("090004", "[EBICS_INVALID_ORDER_DATA_FORMAT] Schlüssel fehlen", true);
                    return;
                }
                foreach (string v in versionen) t.Schluessel[v] = neu[v];
                return;
            }

            // Every other order is authenticated with the subscriber's X002 key, which counts
            // only once the bank has all three keys (the subscriber is activated).
            XElement sig = x.Element("AuthSignature");
            sig?.Remove();
            if (!t.Bereit || sig == null || !Pruefe(t.Schluessel["X002"], Bytes(x), sig.Value))
            {
                a.Fehler("061001", "[EBICS_AUTHENTICATION_FAILED] Authentifikation fehlgeschlagen (Teilnehmer nicht freigeschaltet?)");
                return;
            }
            a.AuftragsId = "A" + Convert.ToString(++t.AuftragsNr, 16).ToUpperInvariant().PadLeft(3, '0');
            Kunde kunde = bank.Kunden.FirstOrDefault(k => k.Benutzerkennung == t.Kunde);
            string signatur = (string)x.Element("OrderSignature");
            switch (art)
            {
                case "HPB":
                    a.Daten = Bytes(new XElement("PubKeys", PubKey("X002"), PubKey("E002")));
                    break;
                case "HPD":
                    a.Daten = Bytes(new XElement("HPD", new XElement("URL", url.Replace("/fints", "/ebics")),
                        new XElement("Institute", bank.Name), new XElement("HostID", bank.Ebics.HostId), new XElement("Version", "H004")));
                    break;
                case "HKD":
                case "HTD":
                    XElement hkd = new XElement(art, new XElement("Partner", new XAttribute("ID", t.PartnerId), new XAttribute("Name", kunde?.Name ?? "")));
                    foreach (Konto k in kunde?.Konten ?? new List<Konto>())
                    {
                        hkd.Add(new XElement("Account", new XAttribute("Currency", k.Waehrung), new XAttribute("Description", k.Produkt ?? ""),
                            new XElement("IBAN", k.Iban), new XElement("BIC", bank.Bic), new XElement("AccountNumber", k.Kontonummer),
                            new XElement("BankCode", bank.Blz), new XElement("Holder", k.Inhaber)));
                    }
                    hkd.Add(t.Auftragsarten.Select(o => new XElement("OrderType", o)));
                    a.Daten = Bytes(hkd);
                    break;
                case "PTK":
                    DateTime von = Tag(x, "StartDate", DateTime.MinValue);
                    DateTime bis = Tag(x, "EndDate", DateTime.MaxValue.Date.AddDays(-1)).AddDays(1);
                    List<string> zeilen = bank.Ebics.Protokoll.Where(p => p.PartnerId == t.PartnerId && p.Zeit >= von && p.Zeit < bis)
                        .Select(p => p.Zeit.ToString("dd.MM.yyyy HH:mm:ss") + "  " + p.UserId + "  " + p.Auftragsart + "  " + (p.AuftragsId ?? "----")
                            + "  " + p.Code + " " + p.Text).ToList();
                    if (zeilen.Count == 0)
                    {
                        a.Fehler("090005", "[EBICS_NO_DOWNLOAD_DATA_AVAILABLE] Keine Protokolleinträge im Zeitraum", true);
                    }
                    else
                    {
                        a.Daten = Encoding.UTF8.GetBytes(string.Join("\r\n", zeilen) + "\r\n");
                    }
                    break;
                case "HVU":
                    a.Daten = Bytes(new XElement("HVU", bank.Ebics.Wartend.Where(w => w.PartnerId == t.PartnerId).Select(w => new XElement("Order",
                        new XAttribute("Type", w.Auftragsart), new XAttribute("ID", w.AuftragsId), new XAttribute("UserID", w.UserId),
                        new XAttribute("Date", w.Zeit.ToString("yyyy-MM-dd")), new XAttribute("SignaturesDone", w.Unterschriften),
                        new XAttribute("SignaturesRequired", w.Benoetigt)))));
                    break;
                case "HCS":
                    Dictionary<string, string> neu = Schluessel(daten);
                    if (signatur == null || !Pruefe(t.Schluessel["A005"], daten, signatur))
                    {
                        a.Fehler("091301", "[EBICS_SIGNATURE_VERIFICATION_FAILED] Unterschrift ungültig", true);
                    }
                    else if (!new[] { "A005", "X002", "E002" }.All(neu.ContainsKey))
                    {
                        a.Fehler("090004", "[EBICS_INVALID_ORDER_DATA_FORMAT] Schlüssel fehlen", true);
                    }
                    else
                    {
                        t.Schluessel = neu;
                    }
                    break;
                default:
                    if (!Uploads.Contains(art))
                    {
                        a.Fehler("091005", "[EBICS_INVALID_ORDER_TYPE] Auftragsart " + art + " wird nicht unterstützt");
                    }
                    else if (!t.Auftragsarten.Contains(art))
                    {
                        a.Fehler("090003", "[EBICS_AUTHORISATION_ORDER_TYPE_FAILED] Auftragsart " + art + " nicht erlaubt", true);
                    }
                    else if (daten == null || signatur == null || !Pruefe(t.Schluessel["A005"], daten, signatur))
                    {
                        a.Fehler("091301", "[EBICS_SIGNATURE_VERIFICATION_FAILED] Unterschrift ungültig", true);
                    }
                    else if (t.Unterschriften > 1)
                    {
                        bank.Ebics.Wartend.Add(new EbicsVeuAuftrag { Zeit = DateTime.Now, PartnerId = t.PartnerId, UserId = t.UserId, Auftragsart = art,
                            AuftragsId = a.AuftragsId, Daten = b64, Unterschriften = 1, Benoetigt = t.Unterschriften });
                    }
                    else
                    {
                        EbicsBuchen(art, daten, kunde, a);
                    }
                    break;
            }
        }

        /// <summary>Books a pain.001 (CCT) or pain.008 (CDD, CD1, CDB) on the customer's account it names.</summary>
        private void EbicsBuchen(string art, byte[] daten, Kunde kunde, EbicsAntwort a)
        {
            string pain = FinTS.Latin1.GetString(daten);
            XElement doc = XElement.Parse(Encoding.UTF8.GetString(daten));
            bool lastschrift = doc.Descendants().Any(e => e.Name.LocalName == "DrctDbtTxInf");
            string eigen = doc.Descendants().Where(e => e.Name.LocalName == (lastschrift ? "CdtrAcct" : "DbtrAcct"))
                .SelectMany(e => e.Descendants()).FirstOrDefault(e => e.Name.LocalName == "IBAN")?.Value;
            Konto konto = kunde?.Konten.FirstOrDefault(k => k.Iban == eigen);
            if (lastschrift != (art != "CCT"))
            {
                a.Fehler("090004", "[EBICS_INVALID_ORDER_DATA_FORMAT] " + art + " passt nicht zur SEPA-Nachricht", true);
            }
            else if (konto == null)
            {
                a.Fehler("091302", "[EBICS_ACCOUNT_AUTHORISATION_FAILED] Konto " + eigen + " nicht freigegeben", true);
            }
            else
            {
                string fehler = Umsaetze.Buchen(bank, konto, pain, false);
                if (fehler != null) a.Fehler("090004", "[EBICS_INVALID_ORDER_DATA_FORMAT] " + fehler, true);
            }
        }

        /// <summary>The bank's EBICS key of this version, made on first use and kept in the data file.</summary>
        private RSA BankSchluessel(string version)
        {
            RSA rsa = RSA.Create();
            if (bank.Schluessel.TryGetValue(version, out string gespeichert))
            {
                rsa.ImportRSAPrivateKey(Convert.FromBase64String(gespeichert), out _);
            }
            else
            {
                rsa.KeySize = 2048;
                bank.Schluessel[version] = Convert.ToBase64String(rsa.ExportRSAPrivateKey());
                bank.Speichern(datei);
            }
            return rsa;
        }

        private XElement PubKey(string version)
        {
            using RSA rsa = BankSchluessel(version);
            RSAParameters p = rsa.ExportParameters(false);
            return new XElement("PubKey", new XAttribute("Version", version),
                new XElement("Modulus", Convert.ToBase64String(p.Modulus)), new XElement("Exponent", Convert.ToBase64String(p.Exponent)));
        }

        /// <summary>The public keys in the order data by version, as "modulus:exponent" (base64).</summary>
        private static Dictionary<string, string> Schluessel(byte[] daten)
        {
            if (daten == null) return new Dictionary<string, string>();
            return XElement.Parse(Encoding.UTF8.GetString(daten)).Elements("PubKey").ToDictionary(
                k => (string)k.Attribute("Version"), k => (string)k.Element("Modulus") + ":" + (string)k.Element("Exponent"));
        }

        private static bool Pruefe(string schluessel, byte[] daten, string signatur)
        {
            string[] teile = schluessel.Split(':');
            using RSA rsa = RSA.Create();
            rsa.ImportParameters(new RSAParameters { Modulus = Convert.FromBase64String(teile[0]), Exponent = Convert.FromBase64String(teile[1]) });
            return rsa.VerifyData(daten, Convert.FromBase64String(signatur), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        private static DateTime Tag(XElement x, string name, DateTime standard)
        {
            string s = (string)x.Element(name);
            return s == null ? standard : DateTime.ParseExact(s, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static byte[] Bytes(XElement x)
        {
            return Encoding.UTF8.GetBytes(x.ToString(SaveOptions.DisableFormatting));
        }
    }
}

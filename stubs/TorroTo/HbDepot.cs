// Stand-in for the old HBCI kernel TorroTo (the maker's native COM engine, not rebuilt): the
// securities object (Hb.Depot, interface _clsDepot of the kernel's type library) and the key file
// check of the medium PIN change.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Mibelix.Syleno.Hbci;
using MibelixHbParser9;

namespace TorroTo
{
    /// <summary>Depotaufträge: Bestand (HKWPD, MT535/MT571), Orders (HKWPO …), Kurse und Stammdaten.</summary>
    internal class clsDepot : _clsDepot
    {
        private readonly MibelixHbci mHb;

        internal clsDepot(MibelixHbci hb)
        {
            mHb = hb;
        }

        public string AuftragsID { get; set; } = "";
        public string Ordernummer { get; set; } = "";
        public int Status { get; set; }
        public string MT535 { get; set; } = "";
        public string MT571 { get; set; } = "";
        public clsAuftragsDaten Daten { get; private set; } = new clsAuftragsDaten();

        public int SetWPD(ref int RequestId, ref string KontoNummer, ref string BLZ, ref string UnterKonto)
        {
            Daten.Konto.Nummer = KontoNummer;
            Daten.Konto.BLZ = BLZ;
            Daten.Konto.UnterKonto = UnterKonto;
            return Anfrage(RequestId, "HKWPD", "");
        }

        public int SetWPO(ref int RequestId, ref string MT502)
        {
            return Anfrage(RequestId, "HKWPO", MT502);
        }

        public int SetWPK(ref int RequestId, ref string WKN)
        {
            return Anfrage(RequestId, "HKWPK", WKN);
        }

        public int SetWPR(ref int RequestId, ref string SuchText)
        {
            return Anfrage(RequestId, "HKWPR", SuchText);
        }

        public int SetWPS(ref int RequestId)
        {
            Daten.AuftragsId = AuftragsID;
            Daten.RefNr = Ordernummer;
            return Anfrage(RequestId, "HKWPS", "");
        }

        public int SetWSD(ref int RequestId, int Art, ref string WKN)
        {
            Daten.Turnus = Art.ToString();
            return Anfrage(RequestId, "HKWSD", WKN);
        }

        public int SetOAN(ref int RequestId)
        {
            return Anfrage(RequestId, "HKOAN", "");
        }

        public int SetWSO(ref int RequestId)
        {
            return Anfrage(RequestId, "HKWSO", "");
        }

        /// <summary>Der Depotbestand der Anfrage: MT535 (HIWPD), sonst MT571; false ohne Antwort.</summary>
        public bool ResultWPD(int id)
        {
            clsRequestDaten r = mHb.Request[id];
            MibelixSegment wpd = r == null ? null : r.Antworten.FirstOrDefault(s => s.Kennung == "HIWPD");
            MT535 = wpd == null ? "" : clsBestand.Teil(wpd, 2, 0);
            MT571 = wpd == null ? "" : clsBestand.Teil(wpd, 3, 0);
            return wpd != null;
        }

        /// <summary>Die Antwort auf eine Order (HIWPO): Auftrags-ID, Ordernummer, Status.</summary>
        public bool ResultWPO(int id)
        {
            clsRequestDaten r = mHb.Request[id];
            MibelixSegment wpo = r == null ? null : r.Antworten.FirstOrDefault(s => s.Kennung == "HIWPO");
            if (wpo == null) return false;
            AuftragsID = clsBestand.Teil(wpo, 2, 0);
            Ordernummer = clsBestand.Teil(wpo, 3, 0);
            Status = Mibelix.Syleno.Procs.MibelixProcs.StringToInt(clsBestand.Teil(wpo, 4, 0));
            return true;
        }

        private int Anfrage(int id, string kennung, string nutzdaten)
        {
            clsAuftragsDaten d = Daten;
            Daten = new clsAuftragsDaten();
            if (nutzdaten != "") d.AuftragsId = nutzdaten;
            return mHb.NeueAnfrage(id, kennung, d, kennung == "HKWPO" || kennung == "HKWPS" ? eAuftragTyp.aufTrans : eAuftragTyp.aufAbhol);
        }
    }

    /// <summary>Die Schlüsseldateien dieses Programms (Part 008: "MXSD", Format, Salz, IV, Inhalt mit AES und der PIN).</summary>
    internal static class Sicherheitsdatei
    {
        private static readonly byte[] KENNUNG = Encoding.ASCII.GetBytes("MXSD");

        public static bool IstEigene(string datei)
        {
            try
            {
                byte[] b = File.ReadAllBytes(datei);
                return b.Length >= 37 && b.Take(4).SequenceEqual(KENNUNG);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>Verschlüsselt den Inhalt mit der neuen PIN; der Fehlertext, null wenn geschrieben.</summary>
        public static string NeuePin(string datei, string alt, string neu)
        {
            if (!IstEigene(datei)) return "Keine Sicherheitsdatei: " + datei;
            byte[] b = File.ReadAllBytes(datei);
            byte[] inhalt;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Schluessel(alt, b.Skip(5).Take(16).ToArray());
                    inhalt = aes.DecryptCbc(b.Skip(37).ToArray(), b.Skip(21).Take(16).ToArray());
                }
            }
            catch (CryptographicException)
            {
                return "Die bisherige PIN der Sicherheitsdatei ist falsch.";
            }
            byte[] salz = RandomNumberGenerator.GetBytes(16);
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            using (Aes aes = Aes.Create())
            using (MemoryStream ms = new MemoryStream())
            {
                aes.Key = Schluessel(neu, salz);
                ms.Write(b, 0, 5);
                ms.Write(salz);
                ms.Write(iv);
                ms.Write(aes.EncryptCbc(inhalt, iv));
                File.WriteAllBytes(datei, ms.ToArray());
            }
            return null;
        }

        private static byte[] Schluessel(string pin, byte[] salz)
        {
            return Rfc2898DeriveBytes.Pbkdf2(pin ?? "", salz, 100000, HashAlgorithmName.SHA256, 32);
        }
    }
}

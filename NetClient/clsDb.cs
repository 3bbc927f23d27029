using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;
using Subsembly.EBICS;

namespace Mibelix.Syleno.NetClient
{
    /// <summary>
    /// Die Tabellen, die MibelixNet liest und schreibt: Aufträge, und BankDaten als Speicher der
    /// EBICS-Zugänge (Bezeichnung, URL, Host-ID, Kunden- und Teilnehmer-ID, Schlüsseldatei,
    /// Bankschlüssel).
    /// </summary>
    public static class clsDb
    {
        /// <summary>
        /// Die Zahl der zum Senden markierten Aufträge (Status) des Kontos, die noch nicht gesendet
        /// sind; die IDs derer, deren letztes Senden fehlschlug (Flags Bit 0), kommen in IDsToResend.
        /// </summary>
        public static int CountRequests(int KontoID, int Status, List<int> IDsToResend)
        {
            int anzahl = 0;
            using (RecordSet rs = new RecordSet("SELECT ID, Flags FROM Aufträge WHERE KontoID = @p0 AND Typ = @p1 AND Status = @p2",
                Global.DbConn, KontoID, (int)DbDataType.Auftrag, Status))
            {
                while (!rs.EOF)
                {
                    anzahl++;
                    if ((rs.GetLong("Flags") & 1) == 1) IDsToResend.Add(rs.GetLong("ID"));
                    rs.MoveNext();
                }
            }
            return anzahl;
        }

        /// <summary>Löscht alle Aufträge mit diesem Status.</summary>
        public static void LoescheAuftraege(int Status)
        {
            Global.DbConn.Execute("DELETE FROM Aufträge WHERE Status = @p0", Status);
        }

        /// <summary>
        /// Schreibt den Zugang in seine Zeile in BankDaten (gleiche Host-, Kunden- und
        /// Teilnehmer-ID) oder eine neue; gibt deren ID zurück.
        /// </summary>
        public static int EbicsSaveContactToDB(EbicsContact contact)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE Sicherheitsmodus = @p0 AND HostID = @p1 AND KundenID = @p2 AND Benutzerkennung = @p3",
                Global.DbConn, (int)HbSecModus.EBICS, contact.HostID, contact.PartnerID, contact.UserID))
            {
                if (rs.EOF)
                {
                    rs.AddNew();
                    rs.SetLong("ID", Global.DbConn.GetMax("ID", "BankDaten") + 1);
                    rs.SetLong("Sicherheitsmodus", (int)HbSecModus.EBICS);
                    rs.SetValue("HostID", contact.HostID);
                    rs.SetValue("KundenID", contact.PartnerID);
                    rs.SetValue("Benutzerkennung", contact.UserID);
                }
                rs.SetValue("BankName", contact.ContactName);
                rs.SetValue("Kommunikationsadresse", contact.Url);
                rs.SetLong("Sicherheitsmedium", contact.SecurityMediumType == EbicsSecurityMediumType.A005 ? 0 : 1);
                rs.SetValue("SicherheitsDatei", contact.KeyFilePath);
                rs.SetValue("BankKey1", contact.BankAuthenticationPubKey?.ToString() ?? "");
                rs.SetValue("BankKey2", contact.BankEncryptionPubKey?.ToString() ?? "");
                rs.SetValue("EbicsVersion", EbicsVersion.Protokoll);
                rs.Update();
                int id = rs.GetLong("ID");
                Log.Add("  Zugang gespeichert: BankID = " + id);
                return id;
            }
        }

        /// <summary>
        /// Schreibt den Zugang als Datei &lt;Kunden-ID&gt;_&lt;Teilnehmer-ID&gt;.xml neben die
        /// Schlüsseldatei in den Ordner der Zugänge.
        /// </summary>
        public static void EbicsSaveContactToFile(EbicsContact contact)
        {
            string datei = Path.Combine(new MibelixContactFolder().FolderPath, contact.PartnerID + "_" + contact.UserID + ".xml");
            new XElement("EbicsContact",
                new XElement("ContactName", contact.ContactName),
                new XElement("Url", contact.Url),
                new XElement("HostID", contact.HostID),
                new XElement("PartnerID", contact.PartnerID),
                new XElement("UserID", contact.UserID),
                new XElement("KeyFile", contact.KeyFilePath),
                new XElement("BankAuthenticationPubKey", contact.BankAuthenticationPubKey?.ToString() ?? ""),
                new XElement("BankEncryptionPubKey", contact.BankEncryptionPubKey?.ToString() ?? "")).Save(datei);
            Log.Add("  Zugang gespeichert: " + datei);
        }
    }
}

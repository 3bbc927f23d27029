using System;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Send
{
    /// <summary>Der Bankzugang aus BankDaten für die Dialoge des FinTS-Kerns (014).</summary>
    static class clsDbNeu
    {
        /// <summary>
        /// Füllt zugang und bank aus der Zeile BankDaten mit bank.BankID (eine schon gesetzte
        /// Kunden-ID der Bank gilt vor der gespeicherten). Mit bMedium wird das Sicherheitsmedium
        /// gebraucht: die Sicherheitsdatei mit vollem Pfad, und ohne gespeicherte PIN wird sie
        /// abgefragt. false, wenn es den Zugang nicht gibt oder keine PIN eingegeben wird.
        /// </summary>
        public static bool HbSetZugangByID(MibelixZugang zugang, clsBank bank, bool bMedium)
        {
            RecordSet rs = new RecordSet();
            if (!clsDb.SucheBankByID(bank.BankID, rs))
            {
                Log.Add("HbSetZugangByID: Bank nicht gefunden: " + bank.BankID);
                return false;
            }
            Global.BankId = bank.BankID;
            Global.BankFlags = rs.GetLong("Flags");

            string url = rs.GetValue("Kommunikationsadresse");
            if (url.StartsWith("/")) url = url.Substring(1);
            zugang.BLZ = rs.GetValue("Bankleitzahl");
            zugang.BankName = rs.GetValue("BankName");
            zugang.URL = url;
            zugang.Port = rs.GetLong("Port");
            zugang.Benutzerkennung = rs.GetValue("Benutzerkennung");
            zugang.KundenID = string.IsNullOrEmpty(bank.KundenID) ? rs.GetValue("KundenID") : bank.KundenID;
            zugang.PIN = rs.GetValue("PIN");
            zugang.HbciVersion = rs.GetLong("HBCIVersion");
            zugang.Modus = (HbSecModus)rs.GetLong("Sicherheitsmodus");
            zugang.Medium = zugang.Modus == HbSecModus.PinTan ? HbMedium.HbciPinTAN : (HbMedium)rs.GetLong("Sicherheitsmedium");
            zugang.Sicherheitsdatei = bMedium && zugang.Medium == HbMedium.DateiSicherung
                ? MibelixOption.GetFullPath(rs.GetValue("SicherheitsDatei")) : rs.GetValue("SicherheitsDatei");
            zugang.BPDVersion = rs.GetLong("BPDVersion");
            zugang.UPDVersion = rs.GetLong("UPDVersion");
            zugang.TANVerfahren = rs.GetValue("TANVerfahren");
            zugang.TanVerfErlaubt = rs.GetValue("TANVerfErlaubt");
            zugang.TanMediumBezeichnung = rs.GetValue("TANMediumBez");
            zugang.KeyLen = rs.GetLong("KeyLen");
            zugang.Flags = rs.GetLong("Flags");

            bank.BankName = zugang.BankName;
            bank.BLZ = zugang.BLZ;
            bank.URL = zugang.URL;
            bank.HBCIVersion = zugang.HbciVersion;
            bank.Flags = zugang.Flags;
            bank.KundenID = zugang.KundenID;
            bank.TANVerf = zugang.TANVerfahren;
            bank.TANVerfErl = zugang.TanVerfErlaubt;
            bank.TANMedBez = zugang.TanMediumBezeichnung;
            bank.Modus = zugang.Modus;
            rs.Close();

            if (bMedium && string.IsNullOrEmpty(zugang.PIN))
            {
                Log.Add("HbSetZugangByID: PIN abfragen");
                if (!Global.GetPIN(zugang)) return false;
            }
            return true;
        }

        /// <summary>Der Bestand der Bank aus Global.Hb.Bestand (wie clsDb.WriteBestandToDb).</summary>
        public static void WriteBestandToDb(string Kennung, int KtoID)
        {
            clsDb.WriteBestandToDb(Kennung, KtoID);
        }
    }
}

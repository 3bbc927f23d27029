using System;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Die Teile von clsDb, die auf der geöffneten Benutzerdatenbank (User.Db) arbeiten.
    /// </summary>
    public static partial class clsDb
    {
        /// <summary>
        /// Öffnet rsBank auf der Zeile der Bank mit der ID; wahr, wenn es sie gibt. Der Aufrufer
        /// schließt rsBank. Bei ID 0 bleibt rsBank zu.
        /// </summary>
        public static bool SucheBankByID(int BankID, RecordSet rsBank)
        {
            if (BankID == 0) return false;
            rsBank.Open("SELECT * FROM BankDaten WHERE ID = @p0", User.Db, BankID);
            return !rsBank.EOF;
        }

        /// <summary>
        /// Die höchste ID der Tabelle, 0 bei leerer Tabelle.
        /// </summary>
        public static int FindLastID(string sTable)
        {
            return User.Db.GetMax("ID", sTable);
        }

        /// <summary>
        /// Löscht gesendete Abrufe (Aufträge ohne Betrag, wie Saldo- und Umsatzabfragen), die
        /// älter sind als die Aufbewahrungszeit der Sendeprotokolle (ProtFileSaveDays, ohne sie
        /// 14 Tage); Zahlungsaufträge bleiben.
        /// </summary>
        public static void DeleteOldAuftraege()
        {
            int iTage = MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProtFileSaveDays));
            if (iTage <= 0) iTage = 14;
            int iAnz = User.Db.Execute("DELETE FROM Aufträge WHERE Typ = @p0 AND Betrag = '' AND Datum < @p1",
                (int)DbDataType.AuftragSent, MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-iTage)));
            Log.Add("DeleteOldAuftraege: " + iAnz.ToString());
        }

        /// <summary>
        /// Löscht aus dem Bestand der terminierten SEPA-Überweisungen (Kennung HICSB) die, deren
        /// Ausführungstag vorbei ist: die Bank hat sie ausgeführt.
        /// </summary>
        public static void DeleteOldSEPATermin()
        {
            int iAnz = User.Db.Execute("DELETE FROM Bestand WHERE Kennung = 'HICSB' AND AusfDatum <> '' AND AusfDatum < @p0",
                MibelixProcs.TodayHbci());
            Log.Add("DeleteOldSEPATermin: " + iAnz.ToString());
        }

        /// <summary>
        /// Liest Zeitpunkt und Titel der letzten Verbindung zur Bank aus dem jüngsten
        /// Sendeprotokoll (Daten, Typ Journal) nach User.LetzterAbrufDatum ("TT.MM.JJJJ HH:MM:SS")
        /// und User.LetzterAbrufText; ohne Protokoll sind beide leer.
        /// </summary>
        public static void DatenLetzterAbrufLoad()
        {
            User.LetzterAbrufDatum = "";
            User.LetzterAbrufText = "";
            using (RecordSet rs = new RecordSet("SELECT Datum, Zeit, Titel FROM Daten WHERE Typ = @p0 ORDER BY Datum DESC, Zeit DESC",
                User.Db, (int)DbDataType.Journal))
            {
                if (!rs.EOF)
                {
                    User.LetzterAbrufDatum = (MibelixProcs.ConvHbci2DateString(rs.GetValue("Datum")) + " "
                        + MibelixProcs.ConvTime2String(rs.GetValue("Zeit"))).Trim();
                    User.LetzterAbrufText = rs.GetValue("Titel");
                }
            }
        }
    }
}

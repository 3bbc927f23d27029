using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Ein Depot: die Bestände einer Depotaufstellung (MibelixMT535) und das Schreiben in die
    /// Tabellen Depot (Bestände), Konten (Depotwert) und DepotOrder (Wertpapierorder, MT502).
    /// </summary>
    public class MibelixDepot
    {
        /// <summary>
        /// Ein Wertpapier im Bestand; Beträge wie gespeichert ("1234,56"), Daten JJJJMMTT.
        /// </summary>
        public class Posten
        {
            public string ISIN { get; set; } = "";
            public string WKN { get; set; } = "";
            public string WPName { get; set; } = "";
            public string Anzahl { get; set; } = "";
            public string KursPreis { get; set; } = "";
            public string KursWaehrung { get; set; } = "";
            public string KursDatum { get; set; } = "";
            /// <summary>Kurswert des Bestands.</summary>
            public string Saldo { get; set; } = "";
            public string Waehrung { get; set; } = "";
        }

        public List<Posten> Bestand { get; } = new List<Posten>();

        /// <summary>Datum der Aufstellung.</summary>
        public string Datum { get; set; } = "";

        /// <summary>
        /// Ersetzt die Bestände des Depotkontos durch diese und setzt seinen Saldo auf ihre Summe
        /// zum Datum der Aufstellung (ohne Datum: heute).
        /// </summary>
        public void WriteToDatabase(int KontoID, Connection db)
        {
            db.Execute("DELETE FROM Depot WHERE KontoID = @p0", KontoID);
            int id = db.GetMax("ID", "Depot");
            double dSumme = 0;
            foreach (Posten p in Bestand)
            {
                id++;
                db.Execute("INSERT INTO Depot (ID, KontoID, Anzahl, Saldo, Waehrung, WKN, ISIN, WPName, KursPreis, KursWaehrung, KursDatum) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                    id, KontoID, p.Anzahl, p.Saldo, p.Waehrung, p.WKN, p.ISIN, p.WPName, p.KursPreis, p.KursWaehrung, p.KursDatum);
                dSumme += MibelixProcs.BetragWert(p.Saldo);
            }
            db.Execute("UPDATE Konten SET Saldo = @p0, SaldoDatum = @p1 WHERE ID = @p2",
                MibelixProcs.Betrag2String(dSumme), Datum != "" ? Datum : MibelixProcs.TodayHbci(), KontoID);
            Logger.WriteLog("Depot " + KontoID.ToString() + ": " + Bestand.Count.ToString() + " Bestände", false);
        }

        /// <summary>
        /// Schreibt eine Wertpapierorder (MT502) als Zeile ID in DepotOrder: Wertpapier (:35B:),
        /// Kauf/Verkauf und Orderart (:22H::BUSE, ::PRIC), Menge (:36B::ORDR), Limit (:90A:/:90B::LIMI),
        /// Gültigkeit (:98A::EXPI), Börse (:94B::TRAD), Referenz (:20C::SEME). Mit bErsetzen tritt sie
        /// an die Stelle einer Zeile mit dieser ID, sonst bleibt eine vorhandene Zeile stehen.
        /// </summary>
        public void WriteOrderToDatabase(int KontoID, string sWaehrung, int ID, bool bErsetzen, string MT502, Connection db)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM DepotOrder WHERE ID = @p0", db, ID))
            {
                if (!rs.EOF)
                {
                    if (!bErsetzen) return;
                    rs.Delete(true);
                }
            }
            string sText = (MT502 ?? "").Replace("\r\n", "\n").Replace('\r', '\n');
            string sIsin = Regex.Match(sText, @":35B:ISIN ([A-Z0-9]{12})").Groups[1].Value;
            string sWkn = Regex.Match(sText, @"\n/DE/(\w+)").Groups[1].Value;
            Match mName = Regex.Match(sText, @":35B:[^\n]*(?:\n/[^\n]*)?\n([^:\n][^\n]*)");
            Match mMenge = Regex.Match(sText, @":36B::ORDR//(\w{4})/([\d,]+)");
            Match mLimit = Regex.Match(sText, @":90[AB]::LIMI//\w{4}/([A-Z]{3})?([\d,]+)");
            string sWhg = mLimit.Groups[1].Value != "" ? mLimit.Groups[1].Value : sWaehrung;
            db.Execute("INSERT INTO DepotOrder (ID, KontoID, Status, WKN, ISIN, WPName, Boerse, Menge, Einheit, Waehrung, LimitMenge, LimitArt, GueltDatum, Zusatz, OrderID, Datum, Zeit) " +
                "VALUES (@p0, @p1, 0, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15)",
                ID, KontoID, sWkn, sIsin, mName.Groups[1].Value.Trim(),
                Regex.Match(sText, @":94B::TRAD//\w{4}/(\w+)").Groups[1].Value,
                mMenge.Success ? MibelixMT940.Betrag(mMenge.Groups[2].Value) : "", mMenge.Groups[1].Value, sWhg,
                mLimit.Success ? MibelixMT940.Betrag(mLimit.Groups[2].Value) : "",
                Regex.Match(sText, @":22H::PRIC//(\w{4})").Groups[1].Value,
                Regex.Match(sText, @":98A::EXPI//(\d{8})").Groups[1].Value,
                Regex.Match(sText, @":22H::BUSE//(\w{4})").Groups[1].Value,
                Regex.Match(sText, @":20C::SEME//([^\n]*)").Groups[1].Value.Trim(),
                MibelixProcs.TodayHbci(), MibelixProcs.NowHbci());
        }
    }
}

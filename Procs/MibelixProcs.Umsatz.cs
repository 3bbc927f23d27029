using System.Collections.Generic;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Procs
{
    public static partial class MibelixProcs
    {
        /// <summary>
        /// Arten von Einträgen der Tabelle Daten (Spalte Typ).
        /// </summary>
        public enum mibelixDatenTyp
        {
            /// <summary>Ordner, zu dem die Dateien der Umsätze (Umsätze.Datei) relativ sind.</summary>
            UmsAusgabePfad_ebanking = 150
        }

        /// <summary>
        /// Rechnet die Salden der Umsätze eines Kontos neu (nach Buchungs-ID), ab dem Buchungsdatum
        /// sAbDatum (HBCI-Datum; leer: alle): SaldoVor ist der SaldoNach der Buchung davor (die
        /// erste Buchung behält ihren SaldoVor), SaldoNach = SaldoVor + Betrag.
        /// </summary>
        public static void UmsBerechneSaldoAb(int KontoID, Connection db, string sAbDatum)
        {
            List<int> ids = new List<int>();
            List<string> daten = new List<string>();
            List<double> betraege = new List<double>();
            List<double> vor = new List<double>();
            List<double> nach = new List<double>();
            using (RecordSet rs = new RecordSet("SELECT ID, Buchungsdatum, Betrag, SaldoVor, SaldoNach FROM Umsätze WHERE KontoID = @p0 ORDER BY BuchungsID, ID", db, KontoID))
            {
                while (!rs.EOF)
                {
                    ids.Add(rs.GetLong("ID"));
                    daten.Add(rs.GetValue("Buchungsdatum"));
                    betraege.Add(BetragWert(rs.GetValue("Betrag")));
                    vor.Add(BetragWert(rs.GetValue("SaldoVor")));
                    nach.Add(BetragWert(rs.GetValue("SaldoNach")));
                    rs.MoveNext();
                }
            }
            int start = 0;
            if (!string.IsNullOrEmpty(sAbDatum))
            {
                while (start < ids.Count && string.CompareOrdinal(daten[start], sAbDatum) < 0) start++;
            }
            if (start >= ids.Count) return;
            double saldo = start == 0 ? vor[0] : nach[start - 1];
            db.BeginTrans();
            for (int i = start; i < ids.Count; i++)
            {
                double neu = System.Math.Round(saldo + betraege[i], 2);
                db.Execute("UPDATE Umsätze SET SaldoVor = @p0, SaldoNach = @p1 WHERE ID = @p2", Betrag2String(saldo), Betrag2String(neu), ids[i]);
                saldo = neu;
            }
            db.CommitTrans();
        }
    }
}

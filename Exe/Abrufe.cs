using System.Collections.Generic;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe
{
    /// <summary>Die Abrufe, die clsSend anlegt: offene Aufträge mit Status 5 ("nur neue").</summary>
    static class Abrufe
    {
        private const int STATUS_NEU = 5;

        /// <summary>
        /// Legt für ein Konto (0: alle) die Abrufe an: Kontoauszug (auszug) oder Saldo und Umsätze
        /// (camt, wenn die Bank ihn kann und der Zugang nicht auf MT940 steht); mit nurAuto nur,
        /// was Konten.Abruf vorsieht (Bit 2 Saldo, Bit 1 Umsätze). Nur Online-Konten mit Zugang und
        /// Abrufrecht. Die Zahl der angelegten Aufträge.
        /// </summary>
        public static int LegeAn(Connection db, int kontoId, bool nurAuto, bool auszug)
        {
            bool sql = db.DBType == eDBType.SQL_Server;
            List<object[]> neu = new List<object[]>();
            foreach (KontoDaten k in new MibelixKonten(db).Items)
            {
                if ((kontoId != 0 && k.KontoID != kontoId) || !k.IsOnlineKonto || k.BankID == 0) continue;
                if (!MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, k.KontoID)) continue;
                int abruf = 3;
                if (nurAuto)
                {
                    using (RecordSet rs = new RecordSet("SELECT Abruf FROM Konten WHERE ID = @p0", db, k.KontoID))
                    {
                        abruf = rs.EOF ? 0 : rs.GetLong("Abruf");
                    }
                }
                if (auszug)
                {
                    if (k.GVErlaubt("HKEKA")) neu.Add(new object[] { k.KontoID, "HKEKA", "" });
                    continue;
                }
                if ((abruf & 2) == 2 && k.GVErlaubt("HKSAL")) neu.Add(new object[] { k.KontoID, "HKSAL", "" });
                if ((abruf & 1) == 1)
                {
                    string ab = MibelixProcs.GetUmsAbfrageAbDatum(k.KontoID, "", db, sql);
                    bool camt = (k.BankFlags & (int)MibelixOption.enFinTsSupport.Pain_Camt) == 0 && k.GVErlaubt("HKCAZ");
                    if (camt || k.GVErlaubt("HKKAZ")) neu.Add(new object[] { k.KontoID, camt ? "HKCAZ" : "HKKAZ", ab });
                }
            }
            int id = db.GetMax("ID", "Aufträge");
            foreach (object[] a in neu)
            {
                db.Execute("INSERT INTO Aufträge (ID, KontoID, Typ, Status, Kennung, DatumVon, Datum, Zeit) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                    ++id, a[0], (int)DbDataType.Auftrag, STATUS_NEU, a[1], a[2], MibelixProcs.TodayHbci(), MibelixProcs.NowHbci());
            }
            Log.Add("Abrufe angelegt: " + neu.Count);
            return neu.Count;
        }
    }
}

using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Der Wertverlauf der Depots (Tabelle DepotVerlauf).
    /// </summary>
    public static class clsDepotSaldo
    {
        /// <summary>
        /// Hält beim Abmelden den Wert jedes Depots fest: je Depotkonto mit Positionen und Tag eine
        /// Zeile in DepotVerlauf (Anzahl der Positionen, Saldo = Summe ihrer Kurswerte); eine
        /// Zeile von heute wird ersetzt.
        /// </summary>
        public static void SaveSalden()
        {
            if (User.Db == null || User.Konten == null) return;
            string sHeute = MibelixProcs.TodayHbci();
            foreach (KontoDaten kto in User.Konten.Items)
            {
                if ((kto.KontoTyp & mibelixKontoTyp.Depot) == 0) continue;
                int iAnz = 0;
                double dSumme = 0;
                using (RecordSet rs = new RecordSet("SELECT Saldo FROM Depot WHERE KontoID = @p0", User.Db, kto.KontoID))
                {
                    while (!rs.EOF)
                    {
                        iAnz++;
                        dSumme += MibelixProcs.BetragWert(rs.GetValue("Saldo"));
                        rs.MoveNext();
                    }
                }
                if (iAnz == 0) continue;
                User.Db.Execute("DELETE FROM DepotVerlauf WHERE KontoID = @p0 AND Datum = @p1", kto.KontoID, sHeute);
                User.Db.Execute("INSERT INTO DepotVerlauf (ID, KontoID, Anzahl, Saldo, Datum) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    clsDb.FindLastID("DepotVerlauf") + 1, kto.KontoID, iAnz.ToString(), MibelixProcs.Betrag2String(dSumme), sHeute);
            }
        }
    }
}

using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe
{
    public static partial class clsSammel
    {
        /// <summary>
        /// Löscht die eigenen Sammelaufträge, die noch nicht ausgeführt sind und weder
        /// Einzelaufträge (SammelEinzel) noch Zahlungen (MultiPay) haben; der Bestand der Bank
        /// (Typ AuftragStatSam) bleibt.
        /// </summary>
        public static void DeleteLeerSammelauftraege()
        {
            int iAnz = User.Db.Execute("DELETE FROM Sammelaufträge WHERE Status = @p0 AND Typ <> @p1"
                + " AND NOT EXISTS (SELECT 1 FROM SammelEinzel WHERE SammelEinzel.SammelID = Sammelaufträge.ID)"
                + " AND NOT EXISTS (SELECT 1 FROM Zahlungen WHERE Zahlungen.SammelID = Sammelaufträge.ID)",
                (int)mibelixSammelStatus.saVorh, (int)DbDataType.AuftragStatSam);
            Log.Add("DeleteLeerSammelauftraege: " + iAnz.ToString());
        }
    }
}

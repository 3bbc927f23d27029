using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Geschäftsvorfälle (GVs) der Aufträge.
    /// </summary>
    public static class clsGVs
    {
        /// <summary>
        /// Prüft die neuen Aufträge (offen, Status neu): gibt es ihr Konto nicht mehr, oder meldet
        /// die Bank für das Konto Geschäftsvorfälle (Konten.GVs), ohne die Kennung des Auftrags,
        /// wird er als fehlerhaft markiert (Flags Bit 0, ErrText). Mit bMeldung sagt eine
        /// Meldung, wie viele es sind. Wahr, wenn alle in Ordnung sind.
        /// </summary>
        public static bool NeueAuftraegeOK(bool bMeldung)
        {
            int iFehler = 0;
            using (RecordSet rs = new RecordSet("SELECT ID, KontoID, Kennung, Flags, ErrText FROM Aufträge WHERE Typ = @p0 AND Status = @p1",
                User.Db, (int)DbDataType.Auftrag, (int)DbDataType.AuftragNew))
            {
                while (!rs.EOF)
                {
                    KontoDaten kto = User.Konten.ItemByID(rs.GetLong("KontoID"));
                    string sText = "";
                    if (kto == null)
                    {
                        sText = "Das Konto des Auftrags gibt es nicht mehr.";
                    }
                    else if (!string.IsNullOrEmpty(kto.GVs) && !kto.GVErlaubt(rs.GetValue("Kennung")))
                    {
                        sText = "Die Bank bietet den Geschäftsvorfall " + rs.GetValue("Kennung") + " für dieses Konto nicht an.";
                    }
                    if (sText != "")
                    {
                        iFehler++;
                        rs.SetLong("Flags", rs.GetLong("Flags") | 1);
                        rs.SetValue("ErrText", sText);
                    }
                    rs.MoveNext();
                }
                rs.Update();
            }
            if (iFehler > 0)
            {
                Log.Add("NeueAuftraegeOK: fehlerhaft " + iFehler.ToString());
                if (bMeldung)
                {
                    MibelixOption.MsgBox(iFehler.ToString() + " neue Aufträge können so nicht gesendet werden; sie sind als fehlerhaft markiert."
                        + "\n\nDen Grund sehen Sie bei den offenen Aufträgen.", "Neue Aufträge", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            return iFehler == 0;
        }
    }
}

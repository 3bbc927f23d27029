/*
 * Sends every payment order of one bank's accounts that has the given status through the PayPal
 * service, and writes each result back into its row of Aufträge. For each account it reads the
 * orders with the account's ID, the order type and the given status. It calls the service once per
 * row, stamps date and time, marks the row as sent or failed, and saves it with Update. The
 * combined result is returned and, in unlock mode, also stored in clsFreischalt.Success.
 */
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.NetClient
{
    /// <summary>
    /// Sendet die PayPal-Aufträge über den PayPal-Dienst (hier der Stand-in stubs/PayPal, der jede
    /// Zahlung ablehnt) und speichert bei jedem das Ergebnis wie clsEbicsSend.
    /// </summary>
    public static class clsPayPal
    {
        public static bool PayPalSend(clsBankDaten bank, int Status, clsBanken Banken)
        {
            Log.ShowAktion("PayPal");
            bool ok = true;
            foreach (KontoDaten konto in bank.Konten)
            {
                // Only rows of type Auftrag match, so a row that was switched to AuftragSent is
                // not picked up again.
                using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = @p0 AND Typ = @p1 AND Status = @p2",
                    Global.DbConn, konto.KontoID, (int)DbDataType.Auftrag, Status))
                {
                    while (!rs.EOF)
                    {
                        Mibelix.PayPal.Antwort antwort = Mibelix.PayPal.Dienst.Zahlung(konto.KontoNummer, rs.GetValue("Name"),
                            rs.GetValue("Betrag"), rs.GetValue("Währung"), rs.GetValue("VWZ"));
                        // Date and time are stamped on both paths, so a failed row also shows when
                        // it was last tried.
                        rs.SetValue("Datum", MibelixProcs.TodayHbci());
                        rs.SetValue("Zeit", MibelixProcs.NowHbci());
                        if (antwort.Erfolg)
                        {
                            rs.SetLong("Typ", (int)DbDataType.AuftragSent);
                            rs.SetLong("Status", clsEbicsSend.StatusGesendet);
                            rs.SetValue("ErrText", "");
                        }
                        else
                        {
                            rs.SetLong("Status", clsEbicsSend.StatusFehler);
                            // Sets bit 1 of Flags and keeps the other bits.
                            rs.SetLong("Flags", rs.GetLong("Flags") | 1);
                            rs.SetValue("ErrText", antwort.Meldung);
                        }
                        rs.Update();
                        // After one failure ok stays false, but the remaining orders are still
                        // sent.
                        ok &= antwort.Erfolg;
                        // Counts each processed order, whether or not it was sent.
                        Banken.Progress++;
                        Log.ShowProgress("PayPal " + rs.GetValue("Name") + " " + rs.GetValue("Betrag") + ": " + (antwort.Erfolg ? "gesendet" : antwort.Meldung));
                        rs.MoveNext();
                    }
                }
            }
            if (Classes.clsFreischalt.IsFreischalt)
            {
                Classes.clsFreischalt.Success = ok;
            }
            return ok;
        }
    }
}

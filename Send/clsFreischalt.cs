using System;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Die Lizenz beim Senden: CheckBasisVersion lässt nur in der Testzeit oder mit einer
    /// freigeschalteten Version senden. Die Freischaltung per Überweisung: SendFreischalt sendet die
    /// Zahlung an den Hersteller wie jede Überweisung (Auftrag, vom Konto KontoID); ist sie gesendet,
    /// fragt CheckPay beim Hersteller die Freischaltung an. Über sie entscheidet allein die Lizenz.
    /// </summary>
    static class clsFreischalt
    {
        /// <summary>Aufträge.Status der Zahlung, damit kein anderer offener Auftrag mitgesendet wird.</summary>
        private const int STATUS_FREISCHALT = 9;

        private static int mBankID;

        /// <summary>Der Sendelauf ist die Zahlung der Freischaltung.</summary>
        public static bool IsFreischaltung;
        /// <summary>Die Zahlung wurde von der Bank angenommen.</summary>
        public static bool Success;
        /// <summary>Was aus der Freischaltung wurde, für den Aufrufer.</summary>
        public static string ReturnMsg = "";
        /// <summary>Die Zahlung an den Hersteller (Empfänger, IBAN/BIC, Betrag, Verwendungszweck).</summary>
        public static MibelixAuftrag Auftrag;
        public static int KontoID;
        /// <summary>Die Verbindung zum Hersteller läuft (Abbrechen geht dann an Comm).</summary>
        public static bool CommConnect;

        /// <summary>
        /// Senden ist nur in der Testzeit (bis Comm.Global.BetaAblaufDatum) oder mit einer
        /// freigeschalteten Version (Einzelnutzer und höher) erlaubt; sonst false mit Hinweis.
        /// </summary>
        public static bool CheckBasisVersion()
        {
            UserDaten user = Comm.Global.Lizenz.User;
            if (user != null && user.AktiveVersion >= mibelixCommState.Einzelnutzer)
                return true;
            Log.Add("Senden nicht möglich: keine Testversion und keine freigeschaltete Version");
            MibelixOption.Warnung("Aufträge können nur mit der Testversion oder einer freigeschalteten Version gesendet werden.", "Lizenz");
            return false;
        }

        /// <summary>Sendet die Zahlung vom Konto KontoID über den Zugang BankID im Verbindungsfenster.</summary>
        public static void SendFreischalt(int BankID, int KontoID)
        {
            mBankID = BankID;
            clsFreischalt.KontoID = KontoID;
            Success = false;
            ReturnMsg = "";
            Log.Clear();
            Log.Titel = "Freischaltung";
            if (!CheckBasisVersion())
            {
                ReturnMsg = "Die Zahlung wurde nicht gesendet: keine gültige Lizenz.";
                return;
            }
            Global.ShowNewConnWin(Global.eSendModus.Freischalt);
            Global.frmConn = null;
        }

        /// <summary>
        /// Im Verbindungsfenster: die Zahlung als Auftrag (HKCCS) speichern und über den Zugang
        /// senden; HBCI/FinTS wertet clsResult aus (Success), EBICS und PayPal clsEbics.
        /// </summary>
        public static void ContinueSendFreischalt()
        {
            try
            {
                Log.CommAktion("Zahlung der Freischaltung senden");
                int id = SchreibeAuftrag();
                Log.Add("Freischaltung: Auftrag " + id + " an " + Auftrag.Empfaenger + ", " + Auftrag.Betrag.Wert);
                clsSend.SendeAuftraege(STATUS_FREISCHALT);
                if (!Success && ReturnMsg == "")
                {
                    ReturnMsg = "Die Zahlung konnte nicht gesendet werden." + (Global.LastErrorText == null ? "" : Environment.NewLine + Global.LastErrorText);
                }
                Log.Out(ReturnMsg);
            }
            catch (Exception ex)
            {
                Log.Add("ContinueSendFreischalt: " + ex);
                ReturnMsg = "Fehler beim Senden der Zahlung: " + ex.Message;
            }
            Global.Connected = false;
            if (Global.frmConn != null) Global.frmConn.Finished();
        }

        /// <summary>
        /// Nach dem Senden: war die Zahlung erfolgreich, wird beim Hersteller die Freischaltung
        /// der bezahlten Version angefragt; sie gilt erst, wenn er sie erteilt.
        /// </summary>
        public static void CheckPay()
        {
            if (!IsFreischaltung || !Success) return;
            Log.Out("Freischaltung beim Hersteller anfragen");
            CommConnect = true;
            bool frei = clsOnline.StartOnline(Global.Comm ?? Comm.Global.Lizenz, true, "");
            CommConnect = false;
            ReturnMsg = frei ? "Die Zahlung wurde gesendet und die Version freigeschaltet."
                : "Die Zahlung wurde gesendet; die Freischaltung ist noch nicht erteilt.";
            Log.Out(ReturnMsg);
        }

        /// <summary>Die Zahlung als offener Auftrag; seine ID.</summary>
        private static int SchreibeAuftrag()
        {
            int id = clsDb.FindLastID("Aufträge") + 1;
            string waehrung = string.IsNullOrEmpty(Auftrag.Betrag.Waehrung) ? "EUR" : Auftrag.Betrag.Waehrung;
            string name = string.IsNullOrEmpty(Auftrag.Empfaenger) ? Auftrag.Name : Auftrag.Empfaenger;
            Global.Db.Execute("INSERT INTO Aufträge (ID, KontoID, Typ, Status, Kennung, EmpfKonto, EmpfBLZ, BankLand, Name, Betrag, Währung, VWZ, EndToEndId, Datum, Zeit) "
                + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14)",
                id, KontoID, (int)DbDataType.Auftrag, STATUS_FREISCHALT, "HKCCS", Auftrag.GegenKonto.IBAN, Auftrag.GegenKonto.BIC, "DE",
                name, Auftrag.Betrag.Wert, waehrung, Auftrag.Verwendungszweck, Auftrag.EndToEndID, MibelixProcs.TodayHbci(), MibelixProcs.NowHbci());
            return id;
        }
    }
}

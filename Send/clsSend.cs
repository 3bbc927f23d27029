using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Der Sendelauf: die offenen Aufträge (Typ 0) eines Status nach Bankzugängen, je Zugang nach
    /// seinem Verfahren gesendet (HBCI/FinTS clsSendHbci, Screen scraping clsSsc, EBICS und
    /// PayPal zusammen über clsEbics), im Verbindungsfenster.
    /// </summary>
    static class clsSend
    {
        /// <summary>Abrufe: nur sie anstehend, ist es ein reiner Abruf (Verbindungsfenster nach OnlShowConnWin).</summary>
        private static readonly string[] Abrufe = { "HKSAL", "HKKAZ", "HKCAZ", "HKKAN", "DKKKS", "DKKKU", "DKBUM", "HKCDB", "HKCSB", "HKDBS",
            "HKCMB", "HKBMB", "HKDMB", "HKSLB", "HKTSB", "HKBAZ", "DKBAZ", "HKEKA", "HKEKP", "HKKAU", "HKWPD", "HKWPK", "HKWPR", "HKWSD", "HKOAN", "HKWSO" };

        /// <summary>
        /// Sendet die offenen Aufträge der Auftragsarten (MibelixSend.Send): 0 die zum Senden
        /// markierten (Status Sign), 5 ("nur neue") die des automatischen Abrufs (Status 5).
        /// bNurAbruf: es standen nur Abrufe an. bDelete: die Aufträge danach löschen (automatische
        /// Abrufe). bAskIfSend: vor dem Senden von Zahlungen fragen. true, wenn
        /// alle Zugänge ohne Fehler gesendet haben (oder nichts anstand).
        /// </summary>
        public static bool DoSend(int Auftragsarten, out bool bNurAbruf, bool bDelete, bool bAskIfSend)
        {
            int Status = Auftragsarten == 0 ? (int)MibelixHbciAuftrag.eStatus.Sign : Auftragsarten;
            bNurAbruf = true;
            Global.AbortSend = false;
            Global.SendFinished = false;
            List<int> ids;
            colBanken banken = SammleBanken(Status, out ids);
            Log.Add("DoSend: Status " + Status + ", " + banken.Count + " Zugänge, " + ids.Count + " Aufträge");
            if (banken.Count == 0)
            {
                Log.Out("Es stehen keine Aufträge zum Senden an.");
                return true;
            }
            bNurAbruf = banken.Items.All(b => b.NurAbruf);
            if (bAskIfSend && !bNurAbruf && !FrageSenden(ids.Count)) return false;
            Global.BankSend = banken;
            if (!bNurAbruf || MibelixOption.Flag.OnlShowConnWin)
            {
                Global.ShowNewConnWin(Global.eSendModus.Normal, bNurAbruf);
                Pumpe();
            }
            bool ok = SendeBanken(Status);
            if (bDelete) LoescheGesendete(ids, Status);
            SendOver(ok);
            if (Global.SendFinished && bNurAbruf && Global.frmConn != null) Global.frmConn.DoClose();
            return ok;
        }

        /// <summary>Der Sendelauf ohne Programmfenster (MibelixSend.SendX): alle offenen Aufträge, das Fenster am Ende zu (bAutoClose).</summary>
        public static bool DoSendX(bool bAskIfSend, bool bAutoClose)
        {
            bool ok = DoSend(0, out bool bNurAbruf, false, bAskIfSend);
            if (bAutoClose && Global.frmConn != null) Global.frmConn.DoClose();
            return ok;
        }

        /// <summary>Sendet die Aufträge mit Status in einem schon offenen Verbindungsfenster (Freischaltung).</summary>
        public static bool SendeAuftraege(int Status)
        {
            Global.AbortSend = false;
            Global.BankSend = SammleBanken(Status, out List<int> ids);
            return SendeBanken(Status);
        }

        /// <summary>Die Konten des Zugangs, für die gesendet wird: Kontonummern (bIBAN: IBANs), durch Komma getrennt.</summary>
        public static string ListeSendeKonten(clsBank Bank, bool bIBAN)
        {
            return string.Join(",", Bank.Konten.Select(k => bIBAN ? k.IBAN : k.KontoNummer));
        }

        /// <summary>Nach einem Verbindungsfehler (19999): nochmals versuchen?</summary>
        public static bool CheckAndAskConnRetry()
        {
            if (Global.LastErrorCode != Global.ERR_SOCKET) return false;
            Log.Add("CheckAndAskConnRetry: Verbindungsfehler");
            return FrageWiederholen();
        }

        /// <summary>
        /// Ende eines Sendelaufs: Status im Verbindungsfenster, die Sendemeldungen ins Protokoll;
        /// SendFinished, wenn alles ohne Fehler lief (das Fenster darf dann schließen).
        /// </summary>
        public static void SendOver(bool Result)
        {
            Global.Connected = false;
            Global.SendFinished = Result && !Global.ErrorsToShow;
            Log.Status("");
            Log.Aktion(Result ? "Sendevorgang beendet" : "Sendevorgang mit Fehlern beendet");
            if (Global.frmConn != null)
            {
                Global.frmConn.AddSendeMeldungenToLog();
                Global.frmConn.Finished();
            }
        }

        /// <summary>Sendet Zugang für Zugang; EBICS und PayPal zusammen am Ende.</summary>
        private static bool SendeBanken(int Status)
        {
            bool ok = true;
            Global.ResetProgress();
            Global.Connected = true;
            for (int i = 0; i < Global.BankSend.Count && !Global.AbortSend; i++)
            {
                clsBank bank = Global.BankSend.Items[i];
                Global.BankSend.Active = i;
                if (bank.Modus == HbSecModus.EBICS || bank.Modus == HbSecModus.HbPayPal) continue;
                Log.NextBank(bank);
                Log.zeigeBankAktion(bank.BankName);
                if (bank.Modus == HbSecModus.SSCPIN_Bank) ok &= clsSsc.SSCSend(Status, bank);
                else ok &= clsSendHbci.Send(Status, bank);
                Pumpe();
            }
            clsEbics.CountEbicsAndPayPal();
            if (!Global.AbortSend && clsEbics.EbicsCount + clsEbics.PayPalCount > 0) ok &= clsEbics.SendEbics(Status);
            Global.SetProgress(100);
            return ok && !Global.AbortSend;
        }

        /// <summary>
        /// Die Zugänge mit offenen Aufträgen des Status: je Konto die Zahl der Aufträge und der Abrufe.
        /// Konten, die es nicht (mehr) gibt oder die nicht angezeigt werden, bleiben außen vor; PayPal-
        /// Konten (ohne BankDaten, BankID 0) bilden den Zugang "PayPal".
        /// </summary>
        internal static colBanken SammleBanken(int Status, out List<int> ids)
        {
            colBanken banken = new colBanken();
            ids = new List<int>();
            Dictionary<int, int[]> proKonto = new Dictionary<int, int[]>();
            using (RecordSet rs = new RecordSet("SELECT ID, KontoID, Kennung FROM Aufträge WHERE Typ = @p0 AND Status = @p1", Global.Db, (int)DbDataType.Auftrag, Status))
            {
                while (!rs.EOF)
                {
                    ids.Add(rs.GetLong("ID"));
                    int kontoID = rs.GetLong("KontoID");
                    if (!proKonto.ContainsKey(kontoID)) proKonto[kontoID] = new int[2];
                    proKonto[kontoID][0]++;
                    if (Abrufe.Contains(rs.GetValue("Kennung"))) proKonto[kontoID][1]++;
                    rs.MoveNext();
                }
            }
            foreach (KeyValuePair<int, int[]> k in proKonto)
            {
                KontoDaten konto = Global.Konten.ItemByID(k.Key);
                if (konto == null)
                {
                    Log.Add("SammleBanken: Konto " + k.Key + " nicht vorhanden");
                    continue;
                }
                clsBank bank = banken.ItemByid(konto.BankID);
                if (bank == null)
                {
                    bank = new clsBank { BankID = konto.BankID };
                    if (konto.KontoTyp == mibelixKontoTyp.PayPal)
                    {
                        bank.Modus = HbSecModus.HbPayPal;
                        bank.BankName = "PayPal";
                    }
                    else if (!clsDbNeu.HbSetZugangByID(new MibelixZugang(), bank, false))
                    {
                        Log.Add("SammleBanken: Zugang " + konto.BankID + " für Konto " + k.Key + " nicht vorhanden");
                        continue;
                    }
                    banken.Items.Add(bank);
                }
                bank.AddKonto(konto, k.Value[0], k.Value[1]);
            }
            return banken;
        }

        /// <summary>
        /// Löscht die Aufträge des Laufs (automatische Abrufe), gesendet oder abgelehnt; die nicht
        /// gesendeten (noch offen mit dem Status des Laufs, z.B. nach falscher PIN) bleiben.
        /// </summary>
        private static void LoescheGesendete(List<int> ids, int Status)
        {
            foreach (int id in ids)
            {
                Global.Db.Execute("DELETE FROM Aufträge WHERE ID = @p0 AND NOT (Typ = @p1 AND Status = @p2)", id, (int)DbDataType.Auftrag, Status);
            }
        }

        private static bool FrageSenden(int anzahl)
        {
            return MibelixOption.MsgBox("Es " + (anzahl == 1 ? "steht ein Auftrag" : "stehen " + anzahl + " Aufträge") + " zum Senden an. Jetzt senden?",
                "Aufträge senden", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private static bool FrageWiederholen()
        {
            return MibelixOption.MsgBox("Es konnte keine Verbindung zu Ihrem Institut hergestellt werden. Möchten Sie es noch einmal versuchen?",
                "Verbindung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>Lässt das Verbindungsfenster anstehende Anzeigen ausführen (der Sendelauf hält den Fenster-Thread).</summary>
        private static void Pumpe()
        {
            if (Global.frmConn != null) Global.frmConn.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }
    }
}

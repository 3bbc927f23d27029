/*
 * Sends queued EBICS and PayPal orders and runs EBICS administration tasks through a MibelixNet
 * client. CountEbicsAndPayPal totals the orders per mode from Global.BankSend and is meant to run
 * before SendEbics, which uses those totals for its heading. Each task builds its client with
 * InitEbics on the current Global.Db, appends the client's own log to the program log, and
 * releases the client in EndEbics. The admin and VEU entry points install the passed connection as
 * Global.Db and set it back to null when done.
 */
using System;
using Mibelix.Syleno.NetClient;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Exe;
using Mibelix.Syleno.Option;
using System.Windows;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Runs EBICS and PayPal orders and EBICS admin tasks through MibelixNet. Each task wires
    /// progress and log events to the log in InitEbics and unwires them in EndEbics.
    /// </summary>
    static class clsEbics
    {
        /// <summary>
        /// Set to true by CountEbicsAndPayPal when either count is positive; it is never reset
        /// there, so a later count of zero leaves it true.
        /// </summary>
        public static bool DoSendEbicsOrPayPal;
        public static int EbicsCount;
        public static int PayPalCount;

        /// <summary>
        /// Builds a heading from the counts: 3 EBICS and 2 PayPal orders give "EBICS-Aufträge (3)
        /// und PayPal-Aufträge (2)". While a clsFreischalt run is active the client sends that
        /// instead, and a success marks it and calls CheckPay. Global.Sent is set whatever the
        /// result.
        /// </summary>
        public static bool SendEbics(int Status)
        {
            string SparteTxt = "";
            bool ret = false;
            MibelixNet net = InitEbics();
            if (EbicsCount > 0)
                SparteTxt = "EBICS-Aufträge (" + EbicsCount.ToString() + ")";
            if (PayPalCount > 0)
            {
                if (SparteTxt != "")
                    SparteTxt += " und ";
                SparteTxt = SparteTxt + "PayPal-Aufträge (" + PayPalCount.ToString() + ")";
            }
            Log.Out("_______________________________________________________");
            Log.Out("Sende " + SparteTxt);
            Global.SetProgress(10);
            
            InitEbics();

            if (clsFreischalt.IsFreischaltung)
            {
                Log.Add("EBICS: SendFreischalt");
                ret = net.SendFreischalt(Status);
                Log.Add("EBICS: SendFreischalt result = " + ret.ToString());
                if (ret)
                {
                    clsFreischalt.Success = true;
                    clsFreischalt.CheckPay();
                }
            }
            else
            {
                ret = net.Send(Status);
            }
            pAddEbicsLog(net.GetLog());

            EndEbics(net);

            Global.Sent = true;
            return ret;
        }

        private static void Net_ShowAction(string text)
        {
            Log.Aktion(text);
        }

        private static void Net_Progress(int percent, string text)
        {
            Global.SetProgress(percent);
            Log.Out(text);
        }

        public static void CountEbicsAndPayPal()
        {
            EbicsCount = 0;
            PayPalCount = 0;
            // Both counts are reset, then summed over every entry in Global.BankSend by its Modus;
            // entries in other modes are ignored.
            for (int ii = 0; ii < Global.BankSend.Count; ii++)
            {
                if (Global.BankSend.Items[ii].Modus == Procs.HbSecModus.EBICS)
                    EbicsCount += Global.BankSend.Items[ii].AnzAuftr;
                else if (Global.BankSend.Items[ii].Modus == Procs.HbSecModus.HbPayPal)
                    PayPalCount += Global.BankSend.Items[ii].AnzAuftr;
            }
            if (EbicsCount > 0 || PayPalCount > 0)
                DoSendEbicsOrPayPal = true;
        }

        private static void pAddEbicsLog(string ebicslog)
        {
            Log.AddNewLine();
            Log.AddNewLine();
            Log.Add("__________ EBICS / PayPal Protokoll ____________" + Environment.NewLine);
            Log.Add(ebicslog);
            Log.AddNewLine();
        }

        /// <summary>
        /// Runs one admin task against the given database connection. Global.Db is set for the
        /// duration and cleared afterwards. Returns false for PrintIni, UpgradeKeys and for unknown modes.
        /// </summary>
        public static bool EbicsAdmin(EbicsAdm modus, int BankID, Connection db, string von, string bis)
        {
            bool ret = false;
            Global.Db = db;
            MibelixNet net = InitEbics();
            Log.Clear();
            switch (modus)
            {
                case EbicsAdm.BankKeys:
                    Log.Titel = "EBICS BankKeys";
                    ret = net.SyncBankKeys(BankID, false);
                    break;
                case EbicsAdm.ChangePIN:
                    Log.Titel = "EBICS PIN ändern";
                    ret = net.ChangePIN(BankID);
                    break;
                case EbicsAdm.Einrichtung:
                    Log.Titel = "EBICS-Einrichtung";
                    ret = net.Einr();
                    break;
                case EbicsAdm.GetKeyAndSync:
                    Log.Titel = "EBICS Keys and Sync";
                    ret = net.BankKeysAndSync(BankID);
                    break;
                case EbicsAdm.PrintIni:
                    net.PrintIniBrief(BankID);
                    break;
                case EbicsAdm.Protokoll:
                    Log.Titel = "EBICS-Protokoll abrufen";
                    ret = net.Protokoll(BankID, von, bis);
                    break;
                case EbicsAdm.Sync:
                    Log.Titel = "EBICS Synchronisierung";
                    ret = net.Sync(BankID);
                    break;
                case EbicsAdm.UpgradeKeys:
                    Log.Titel = "EBICS Schlüsseländerung";
                    net.UpgradeKeys(BankID);
                    break;
            }

            // The log must be written before Global.Db is set to null, because WriteLogToDb
            // returns without writing when there is no connection.
            pAddEbicsLog(net.GetLog());
            clsDb.WriteLogToDb();

            EndEbics(net);

            Global.Db = null;
            return ret;
        }

        /// <summary>
        /// The client is bound to Global.Db as it is at this call, so callers set Global.Db first.
        /// The four-eyes, save-send and name settings are copied into NetClient.UserSave so the
        /// client sees the current user's choices.
        /// </summary>
        private static MibelixNet InitEbics()
        {
            MibelixNet net = new MibelixNet(Global.Db);
            net.Progress += new MibelixNet.ProgressDel(Net_Progress);
            net.ShowAction += new MibelixNet.ShowActionDel(Net_ShowAction);
            net.StatusChanged += new MibelixNet.StatusChangedDel(Net_ShowStatus);
            net.ProgressLastRow += new MibelixNet.ProgressLastRowDel(Net_ProgressLastRow);
            Log.Add(" EBICS: Setze 4 Augen-Prinzip = " + UserSave.Is4AugenPrinzip.ToString());
            NetClient.UserSave.Is4AugenPrinzip = UserSave.Is4AugenPrinzip;
            NetClient.UserSave.SaveSend = UserSave.SaveSend;
            NetClient.UserSave.Name = UserSave.Name;
            return net;
        }

        private static void Net_ProgressLastRow(string text)
        {
            Log.SetTextLastRow(text);
        }

        /// <summary>
        /// Clears the client and removes the four handlers. Removal with new delegate instances
        /// works because delegates compare equal by target and method.
        /// </summary>
        private static void EndEbics(MibelixNet net)
        {
            net.Clear();
            net.Progress -= new MibelixNet.ProgressDel(Net_Progress);
            net.ShowAction -= new MibelixNet.ShowActionDel(Net_ShowAction);
            net.StatusChanged -= new MibelixNet.StatusChangedDel(Net_ShowStatus);
            net.ProgressLastRow -= new MibelixNet.ProgressLastRowDel(Net_ProgressLastRow);
            net = null;
        }

        private static void Net_ShowStatus(string text)
        {
            Log.Status(text);
        }


        /// <summary>
        /// Fetches the orders waiting for a signature and shows them; the result is ignored, and
        /// the log is written to the database before Global.Db is cleared.
        /// </summary>
        public static void EbicsVEU(int BankID, Connection db)
        {
            Global.Db = db;
            MibelixNet net = InitEbics();
            Log.Clear();
            Log.Titel = "EBICS VEU";
            if (net.GetAndShowSignOrders(BankID))
            { }
            pAddEbicsLog(net.GetLog());
            clsDb.WriteLogToDb();
            EndEbics(net);
            Global.Db = null;
        }
    }
}

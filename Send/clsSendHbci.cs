/*
 * Runs one FinTS/HBCI send for a single bank login. It selects the bank's user, optionally prompts
 * for the security medium and initializes the shared Global.Hb session. It then turns the queued
 * rows of the Aufträge table into requests, sends them and evaluates the response. FillRequests
 * walks the matching rows and dispatches each one on its Kennung, either to a Fill or Send helper
 * or directly to a request object on Global.Hb; most branches write into Global.Hb state before
 * calling one of its Set methods. After the send, connection error codes lead to CheckNewUrl and
 * CheckNewBpdUrl, which can offer a newer server address and write it to the database. Global.Hb,
 * Global.Konten and the Global flags are shared with the rest of the program, so Global.InitHb and
 * Hb.Init must have run before FillRequests.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Mibelix.Syleno;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Sepa;
using Mibelix.Syleno.Send.Classes;
using TorroTo;
using MibelixHbParser9;
using MibelixHbSegment9;

namespace Mibelix.Syleno.Send
{
    static class clsSendHbci
    {
        /// <summary>
        /// Returns false when the init failed, the response evaluation reported errors or an
        /// exception was caught. A login that cannot be selected or an empty queue still returns
        /// true.
        /// </summary>
        public static bool Send(int Status, clsBank Bank)
        {
            // Names the step in progress, and the catch block reports it as the Fehlerposition. It
            // is reassigned only before selected calls, so a throw inside InsertMedium is still
            // reported as Global.InitHb, because sFlag has not changed since then.
            string sFlag = "";
            try
            {
                // Set by the response evaluation through its out parameter and forced to true when
                // Hb.Init fails; the method returns its negation.
                bool bError = false;

                sFlag = "Global.InitHb";
                // Runs before the user for this bank is selected and before any Global.Hb member
                // is read below.
                Global.InitHb();
                // When no user can be selected for this bank, nothing is sent, but RememberPIN and
                // HbciLogAdd still run below, and the method returns true.
                if (clsDb.HbSetUserByID(Bank))
                {
                    Log.Add("ShowInsertMedium = " + MibelixOption.Flag.ShowInsertMedium.ToString());
                    // The medium prompt comes before Hb.Init, so the user is asked to insert a
                    // chip card or removable disk before the session init is attempted.
                    if (MibelixOption.Flag.ShowInsertMedium)
                    {
                        InsertMedium();
                    }
                    sFlag = "Hb.Init";
                    if (Global.Hb.Init(true))
                    {
                        // For PIN/TAN logins without a stored TAN medium name, the name is checked
                        // before any request is built, unless the login is marked NurAbruf.
                        if (Bank.Modus == Mibelix.Syleno.Procs.HbSecModus.PinTan)
                        {
                            if (Bank.TANMedBez == "")
                            {
                                if (!(Bank.NurAbruf))
                                {
                                    // Mit dem zweiten Argument (kein Fehler 9955); es fehlte.
                                    MibelixHbciAdmin.CheckTANMediumBez(Bank, false);
                                }
                            }
                        }

                        sFlag = "FillRequests";
                        // A false result covers an empty queue, an abort chosen by the user, a
                        // failed feature check that ends the fill, and an exception; in each case
                        // Hb.Send is not called.
                        if (FillRequests(Bank, Status))
                        {
                            // FillRequests can return true although no request was registered, for
                            // example when every accepted row failed its rights or feature check,
                            // so the count is checked again here.
                            if (Global.Hb.RequestCount() > 0)
                            {
                                sFlag = "Hb.Send";
                                Global.Hb.Send();
                                // The error code is copied before the branches below, which may
                                // change it: CheckNewUrl turns ERR_SOCKET into ERR_NEW_URL after
                                // an accepted change, and ERR_NEW_BPD_URL is reset to 0.
                                Global.LastErrorCode = Global.Hb.Fehler.Code;
                                if (Global.LastErrorCode == Global.ERR_NEW_URL || Global.LastErrorCode == Global.ERR_SOCKET)
                                {
                                    // When the lookup finds no new address, or the user declines
                                    // it, the address carried in the stored bank parameter data is
                                    // checked instead.
                                    if (!CheckNewUrl(Bank))
                                    {
                                        CheckNewBpdUrl(Bank);
                                    }
                                }
                                else
                                {
                                    // Code 9955 repeats the TAN medium check with the second
                                    // argument set to true; all other codes go on to the
                                    // evaluation unchanged.
                                    switch (Global.LastErrorCode)
                                    {
                                        case Global.ERR_NEW_BPD_URL:
                                            Global.LastErrorCode = 0;
                                            CheckNewBpdUrl(Bank);
                                            break;
                                        case 9955:
                                            MibelixHbciAdmin.CheckTANMediumBez(Bank, true);
                                            break;
                                    }
                                }

                                sFlag = "AntwortAuswerten";
                                // The evaluation runs after every call to Hb.Send, including after
                                // a connection error. Global.Sent is OR-ed, so a true from an
                                // earlier call stays true even if this evaluation returns false.
                                Global.Sent = clsResult.HbAntwortAuswerten(out bError, false, Bank.BankID, 1) | Global.Sent;
                                // ErrorsToShow accumulates in the same way as Global.Sent: this
                                // line can set it but never clears it.
                                Global.ErrorsToShow = Global.ErrorsToShow || bError;
                                Log.Add("ErrorsToShow = " + Global.ErrorsToShow.ToString());

                                clsFreischalt.CheckPay();

                                sFlag = "HbCheckParamUpdate";
                                clsParams.CheckParamUpdate(Bank.BankID);

                            }
                            else Log.Add("Request-Count = 0");
                        }
                        else
                        {
                            // Also reached when the queue is empty; the log text does not
                            // distinguish that case from an abort during FillRequests.
                            Log.Out("Sendevorgang abgebrochen");
                            Log.Out("HbFill - keine Aufträge zum Senden");
                        }
                    }
                    else
                    {
                        Log.Add("Hb.Init = False");
                        // After a failed init, the error code is kept for the caller. On a
                        // connection error only the address lookup is offered; CheckNewBpdUrl is
                        // not tried here, and CheckNewUrl's result is not used.
                        Global.LastErrorCode = Global.Hb.Fehler.Code;
                        // Nothing was sent (e.g. 9942, wrong PIN): the run has failed, and the orders
                        // stay open.
                        bError = true;
                        if (Global.LastErrorCode == Global.ERR_NEW_URL || Global.LastErrorCode == Global.ERR_SOCKET)
                        {
                            CheckNewUrl(Bank);
                        }
                    }
                }
                else
                {
                    Log.Add("HbSetUserByID = False");
                }

                sFlag = "RememberPIN";
                // Runs on every path that does not throw, including when no user was selected, so
                // a PIN held by the session user is handled once per call.
                RememberPIN(Bank);
                
                Log.HbciLogAdd();

                // Reflects the evaluation errors and a failed init. Connection failures of the
                // send that were caught earlier through error codes do not make this false.
                return !(bError);
            }
            catch (Exception ex)
            {
                // Logs the step name and the full exception and calls HbciLogAdd as the normal
                // path does, then shows a modal error box; RememberPIN does not run on this path.
                Log.Add("SendHbci.Send: Exception Pos = " + sFlag);
                Log.Add("SendHbci.Send: Exception = " + ex.ToString());
                Log.HbciLogAdd();
                MessageBox.Show("Abbruch des Sendevorgangs!" + Environment.NewLine + "Fehler: " + ex.Message + Environment.NewLine + "Fehlerposition: " + sFlag, "HbSend: SendHbci.Send", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// Acts only when the session user has XActive and XDoRememberPIN set and holds a non-empty
        /// PIN. It adds an entry to Global.XBankPins that carries only this BankID, writes the PIN
        /// onto the Bank object it was given and then empties Global.Hb.User.PIN. With an empty PIN
        /// it only logs.
        /// </summary>
        private static void RememberPIN(clsBank Bank)
        {
            if (Global.Hb.User.XActive)
            {
                if (Global.Hb.User.XDoRememberPIN)
                {
                    if (Global.Hb.User.PIN != "")
                    {
                        Log.Add("RememberPIN: " + Bank.BankName);
                        clsBank xBank = Global.XBankPins.Add();
                        xBank.BankID = Bank.BankID;
                        Bank.PIN = Global.Hb.User.PIN;
                        Global.Hb.User.PIN = "";
                    }
                    else
                    {
                        Log.Add("RememberPIN EMPTY: " + Bank.BankName);
                    }
                }
            }
        }

        /// <summary>
        /// Reads every order row with Typ 0 and the given Status and registers one request for each
        /// row that passes all filters. It then adds automatic balance and turnover requests for
        /// accounts that got at least one request. It returns false on an empty queue, on an abort
        /// (a -1 from the single-order, ZDF or ZDL helpers, a No at the continue prompt, or an
        /// exception). It returns true once any row has passed the account filters, even if no
        /// request came from that row.
        /// </summary>
        private static bool FillRequests(clsBank Bank, int Status)
        {
            int iResult;
            string Kto, BLZ, Waehrung, UnterKto, IBAN, BIC;
            KontoDaten cKonto = null;
            bool bSent = false;
            int ID;

            // Used as sets of KontoIDs: accounts with a registered request, accounts that already
            // have a balance request, and accounts that already have a turnover request. The
            // stored bool values are never read.
            Dictionary<int, bool> KontenMitSent = new Dictionary<int, bool>();
            Dictionary<int, bool> KontenMitSaldo = new Dictionary<int, bool>();
            Dictionary<int, bool> KontenMitUms = new Dictionary<int, bool>();

            try
            {
                // Typ is fixed at 0 and Status comes from the caller; for example, Status 2 gives
                // the condition Typ = 0 And Status = 2.
                RecordSet rsAufträge = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + (0).ToString() + " And Status = " + Status.ToString(), Global.Db);

                if (rsAufträge.EOF)
                {
                    // nicht immer ein Fehler
                    // e.g. bei manchen Terminüberweisungen muss man auch ohne Aufträge abfragen, was vom letzten Mal noch übrig ist
                    Log.Add("FillRequests : EOF, keine Aufträge");
                    return false;
                }

                while (!rsAufträge.EOF)
                {
                    int KontoID = rsAufträge.GetLong("KontoID");
                    cKonto = null;
                    // This first rights check gates the whole row: without it cKonto stays null
                    // and the row is skipped without any message.
                    var hasRightKonto = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightManueller, KontoID);
                    if (hasRightKonto)
                    {
                        cKonto = Global.Konten.ItemByID(KontoID);
                        // An order whose KontoID is missing from Global.Konten is logged and
                        // reported to the user with its Kennung, segment text and IDs, and the row
                        // is skipped.
                        if (cKonto == null)
                        {
                            string sKennung = rsAufträge.GetValue("Kennung");
                            ID = rsAufträge.GetLong("ID");
                            Log.Add("cKonto == null für " + sKennung + " / ID = " + ID.ToString() + " KontoID = " + KontoID.ToString());
                            MessageBox.Show("Für diesen Auftrag mit Kennung " + sKennung + " (" + HbciSegmente.GetSegmentText(sKennung) + ") und ID " + ID.ToString() + " ist das zugehörige Konto (mit ID " + KontoID.ToString() + ") nicht vorhanden oder aktuell nicht aktiv/sichtbar.", "FillRequests: Konto ungültig");
                        }
                    }
                    // Nach dem Vier-Augen-Prinzip bleibt ein Auftrag, den der Benutzer selbst angelegt hat, liegen.
                    if (cKonto != null && !UserSave.CanSendAuftrag(rsAufträge)) cKonto = null;

                    // A row reaches the dispatch only when its account belongs to this bank, is
                    // one of the bank's send accounts, and either no active account is set
                    // (AktivKontoId 0) or the active account is this one.
                    if (cKonto != null)
                    {
                        if (cKonto.BankID == Bank.BankID)
                        {
                            if (IsSendeKonto(KontoID, Bank))
                            {
                                if (Global.AktivKontoId == 0 || Global.AktivKontoId == KontoID)
                                {
                                    // bSent is set before the request is built, so a row whose
                                    // request later fails still makes FillRequests return true.
                                    bSent = true;

                                    Kto = cKonto.KontoNummer;
                                    BLZ = cKonto.BLZ_Konto;
                                    Waehrung = cKonto.KontoWährung;
                                    UnterKto = cKonto.UnterKonto;
                                    IBAN = cKonto.IBAN;
                                    BIC = cKonto.BIC;

                                    // Only the account name is set on the shared order data here;
                                    // the branches below fill their own targets or call helpers
                                    // that do.
                                    Global.Hb.Auftrag.Daten.Konto.KontoName = cKonto.KontoName;

                                    // iResult starts at -1 and keeps that value when a feature or
                                    // rights check fails. Such rows are skipped silently below; 0
                                    // prompts the user instead, and positive values mark the
                                    // account as sent.
                                    iResult = -1;
                                    string Kennung = "";
                                    Kennung = rsAufträge.GetValue("Kennung");
                                    ID = rsAufträge.GetLong("ID");
                                    String sDatumVon = rsAufträge.GetValue("DatumVon");
                                    String sDatumBis = rsAufträge.GetValue("DatumBis");

                                    // Dispatches on the segment name in Kennung. Most branches
                                    // check a feature with IsAllowed and a per-account right
                                    // before registering a request; the Fill helpers check their
                                    // rights themselves.
                                    switch (Kennung)
                                    {
                                        case "HKBAZ":
                                        case "DKBAZ":
                                            // Needs both this feature and the retrieval right; if
                                            // either is missing, iResult stays -1 and the row is
                                            // skipped without a prompt.
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixInlZahlVehr, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                                {
                                                    iResult = Global.Hb.ZahlVerkehr.GetBestand(ID, Kto, BLZ, UnterKto, IBAN, BIC);
                                                }
                                            }
                                            break;

                                        case "HKCAZ":
                                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                            {
                                                // HKCAZ passes true and the raw DatumVon and
                                                // DatumBis of the row; unlike HKKAZ, no date
                                                // correction is applied first.
                                                iResult = Global.Hb.Umsatz.SetItSEPA(ID, Kto, BLZ, Waehrung, IBAN, BIC, UnterKto, true, rsAufträge.GetValue("DatumVon"), rsAufträge.GetValue("DatumBis"));
                                                // Recording the account in KontenMitUms suppresses
                                                // the automatic turnover request after the loop. It
                                                // is recorded only while UmsAutom is on, because
                                                // only then is the set read.
                                                if (iResult > 0 & Global.UmsAutom)
                                                {
                                                    if (!KontenMitUms.ContainsKey(KontoID))
                                                    {
                                                        KontenMitUms.Add(KontoID, true);
                                                    }
                                                }
                                            }
                                            break;

                                        case "HKCDB":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8ZV, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                                {
                                                    // These branches pass false and the account as
                                                    // Kto:BLZ; for example, account 1234 at BLZ 10020030
                                                    // gives "1234:10020030". FillSEPASammelBestand
                                                    // passes true and the sub-account instead.
                                                    iResult = Global.Hb.Bestand.SetGVSEPABestand("HKCDB", ID, false, IBAN, BIC, Kto + ":" + BLZ);
                                                }
                                            }
                                            break;

                                        case "HKCSB":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8ZV, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                                {
                                                    iResult = Global.Hb.Bestand.SetGVSEPABestand("HKCSB", ID, false, IBAN, BIC, Kto + ":" + BLZ);
                                                }
                                            }
                                            break;

                                        case "HKDBS":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8Lastschrift, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                                {
                                                    // HKDBS passes true and an empty last argument
                                                    // instead of Kto:BLZ.
                                                    iResult = Global.Hb.Bestand.SetGVSEPABestand("HKDBS", ID, true, IBAN, BIC, "");
                                                }
                                            }
                                            break;

                                        case "HKCMB":
                                        case "HKBMB":
                                        case "HKDMB":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8Sammel, false))
                                            {
                                                // FillSEPASammelBestand checks the retrieval right
                                                // itself and returns 0 without it, which leads to
                                                // the continue prompt below rather than a silent
                                                // skip.
                                                iResult = FillSEPASammelBestand(Kennung, ID, KontoID);
                                            }
                                            break;

                                        case "HKDSW":
                                            // FillHKDSW, like FillHKLSW, FillHKPPD and FillHKKDM,
                                            // returns 0 when its own checks fail, so the user is
                                            // asked whether to go on.
                                            iResult = FillHKDSW(Bank.BankID, KontoID, rsAufträge);
                                            break;

                                        case "HKEKA":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixInlKontoInformationen, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                                {
                                                    // The Auszug account is filled before SetEKA;
                                                    // AusfTag is passed as text, so an AusfTag of 0 is
                                                    // sent as "0".
                                                    FillAuftragsKonto(KontoID, Global.Hb.Auszug.Konto);
                                                    iResult = Global.Hb.Auszug.SetEKA(ID, rsAufträge.GetLong("AusfTag").ToString(), rsAufträge.GetValue("AusfDatum"));
                                                    if (iResult > 0)
                                                    {
                                                        // When neither AusfTag nor AusfDatum is set (0 and
                                                        // empty), a successful HKEKA also registers SetKAU,
                                                        // passing the negated KontoID in place of an order
                                                        // ID; for example, account 17 gives -17. The result
                                                        // of SetKAU is not checked.
                                                        if (rsAufträge.GetLong("AusfTag") == 0 && rsAufträge.GetValue("AusfDatum") == "")
                                                        {
                                                            Global.Hb.Auszug.SetKAU(-KontoID);
                                                        }
                                                    }
                                                }
                                            }
                                            break;

                                        case "HKEKP":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixInlKontoInformationen, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                                {
                                                    FillAuftragsKonto(KontoID, Global.Hb.Auszug.Konto);
                                                    iResult = Global.Hb.Auszug.SetEKP(ID, rsAufträge.GetLong("AusfTag").ToString(), rsAufträge.GetValue("AusfDatum"));
                                                }
                                            }
                                            break;

                                        case "HKKAN":
                                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                            {
                                                // HKKAN uses SetIt without IBAN, BIC or dates and
                                                // records the account for automatic turnover in the
                                                // same way as HKCAZ.
                                                iResult = Global.Hb.Umsatz.SetIt(ID, Kto, BLZ, Waehrung, UnterKto, true);
                                                if (iResult > 0 & Global.UmsAutom)
                                                {
                                                    if (!KontenMitUms.ContainsKey(KontoID))
                                                    {
                                                        KontenMitUms.Add(KontoID, true);
                                                    }
                                                }
                                            }
                                            break;

                                        case "HKKAU":
                                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                            {
                                                FillAuftragsKonto(KontoID, Global.Hb.Auszug.Konto);
                                                // HKKAU fills the Auszug account and registers
                                                // SetKAU with the row's order ID.
                                                iResult = Global.Hb.Auszug.SetKAU(ID);
                                            }
                                            break;

                                        case "HKKAZ":
                                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                            {
                                                // Unlike HKCAZ, HKKAZ has its start date adjusted
                                                // first: CheckDatumVon may move DatumVon forward to
                                                // the earliest day the bank parameters allow.
                                                CheckDatumVon(ref sDatumVon, sDatumBis);

                                                iResult = Global.Hb.Umsatz.SetItSEPA(ID, Kto, BLZ, Waehrung, IBAN, BIC, UnterKto, false, sDatumVon, sDatumBis);
                                                if (iResult > 0 & Global.UmsAutom)
                                                {
                                                    if (!KontenMitUms.ContainsKey(KontoID))
                                                    {
                                                        KontenMitUms.Add(KontoID, true);
                                                    }
                                                }
                                            }
                                            break;

                                        case "HKKDM":
                                            iResult = FillHKKDM(Bank.BankID, KontoID, rsAufträge);
                                            break;

                                        case "HKLSW":
                                            iResult = FillHKLSW(Bank.BankID, KontoID, rsAufträge);
                                            break;

                                        case "HKPPD":
                                            iResult = FillHKPPD(Bank.BankID, KontoID, rsAufträge);
                                            break;

                                        case "HKSAL":
                                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                            {
                                                iResult = Global.Hb.Saldo.SetItSEPA(ID, Kto, BLZ, Waehrung, IBAN, BIC, UnterKto);

                                                // Recording the account here keeps the loop after
                                                // the rows from adding a second, automatic balance
                                                // request for it.
                                                if (iResult > 0 & Global.SaldenAutom)
                                                {
                                                    if (!KontenMitSaldo.ContainsKey(KontoID))
                                                    {
                                                        KontenMitSaldo.Add(KontoID, true);
                                                    }
                                                }
                                            }
                                            break;

                                        case "HKSLB":
                                            // FillHKSLB and FillHKTSB check the retrieval right
                                            // themselves and return 0 without it.
                                            iResult = FillHKSLB(ID, KontoID);
                                            break;

                                        case "HKTSB":
                                            iResult = FillHKTSB(ID, KontoID);
                                            break;

                                        case "HKUMB":
                                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                            {
                                                iResult = FillSepaEinzelAuftrag(Bank, KontoID, rsAufträge);
                                                // -1 from FillSepaEinzelAuftrag means a feature
                                                // check inside it failed; the whole fill then ends
                                                // and FillRequests returns false.
                                                if (iResult == -1) { return false; }
                                            }
                                            break;

                                        case "HKZDF":
                                        case "DKZDF":
                                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                            {
                                                // SendZDF returns -1 when the payment file row is
                                                // missing, when SetZahlDatei fails or when an
                                                // exception occurs; each of these ends the whole
                                                // fill.
                                                iResult = SendZDF(ID, KontoID, rsAufträge);
                                                if (iResult == -1) { return false; }
                                            }
                                            break;

                                        case "HKZDL":
                                        case "DKZDL":
                                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                            {
                                                // SendZDL returns -1 only when the payment file row
                                                // is missing; otherwise it returns the result of the
                                                // delete request.
                                                iResult = SendZDL(ID, KontoID, rsAufträge);
                                                if (iResult == -1) { return false; }
                                            }
                                            break;

                                        case "HKCCS":           // CAMT.052
                                        case "HKCSA":
                                        case "HKCSE":
                                        case "HKCDE":
                                        case "HKCDL":
                                        case "HKCDN":
                                        case "HKCSL":
                                        case "HKCUM":
                                        case "HKIPZ":
                                        case "HKAUP":
                                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                            {
                                                string dkto = rsAufträge.GetValue("EmpfKonto");
                                                // For EmpfKonto values starting with DE, HKCCS
                                                // always proceeds and the other Kennungen need the
                                                // feature checked here. Any other EmpfKonto needs a
                                                // different feature, checked with the one-argument
                                                // IsAllowed.
                                                if (dkto.StartsWith("DE"))
                                                {
                                                    if (Kennung == "HKCCS" || MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8ZV, false))
                                                    {
                                                        iResult = FillSepaEinzelAuftrag(Bank, KontoID, rsAufträge);
                                                        if (iResult == -1) { return false; }
                                                    }
                                                }
                                                else
                                                {
                                                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixCamtPain))
                                                    {
                                                        iResult = FillSepaEinzelAuftrag(Bank, KontoID, rsAufträge);
                                                        if (iResult == -1) { return false; }
                                                    }
                                                }
                                            }
                                            break;
                                        // Lastschriften
                                        case "HKDDE":
                                        case "HKDDL":
                                        case "HKDDN":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8Lastschrift, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                                {
                                                    iResult = FillSepaEinzelAuftrag(Bank, KontoID, rsAufträge);
                                                    if (iResult == -1) { return false; }
                                                }
                                            }
                                            break;

                                        case "HKDSA":
                                        case "HKDSE":
                                        case "HKDSL":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8Lastschrift, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                                {
                                                    // Whether the account allows HKDSE decides for all
                                                    // three Kennungen HKDSA, HKDSE and HKDSL. If it
                                                    // does, each order is sent on its own; otherwise it
                                                    // goes to clsSammel.SepaEinzelSammelLast, and a -1
                                                    // from that call does not end the fill.
                                                    if (cKonto.GVErlaubt("HKDSE"))
                                                    {
                                                        iResult = FillSepaEinzelAuftrag(Bank, KontoID, rsAufträge);
                                                        if (iResult == -1) { return false; }
                                                    }
                                                    else iResult = clsSammel.SepaEinzelSammelLast(Bank.BankID, KontoID, rsAufträge);
                                                }
                                            }
                                            break;

                                        case "HKBSE":
                                        case "HKBSL":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8Lastschrift, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                                {
                                                    // HKBSE and HKBSL follow the same pattern, keyed on
                                                    // whether the account allows HKBSE.
                                                    if (cKonto.GVErlaubt("HKBSE"))
                                                    {
                                                        iResult = FillSepaEinzelAuftrag(Bank, KontoID, rsAufträge);
                                                        if (iResult == -1) { return false; }
                                                    }
                                                    else iResult = clsSammel.SepaEinzelSammelLast(Bank.BankID, KontoID, rsAufträge);
                                                }
                                            }
                                            break;

                                        case "HKDSC":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8Lastschrift, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                                {
                                                    // HKDSC follows the same pattern, keyed on HKDSC
                                                    // itself.
                                                    if (cKonto.GVErlaubt("HKDSC"))
                                                    {
                                                        iResult = FillSepaEinzelAuftrag(Bank, KontoID, rsAufträge);
                                                        if (iResult == -1) { return false; }
                                                    }
                                                    else iResult = clsSammel.SepaEinzelSammelLast(Bank.BankID, KontoID, rsAufträge);
                                                }
                                            }
                                            break;

                                        case "HKCCM":
                                        case "HKCME":
                                        case "HKBME":
                                        case "HKDME":
                                        case "HKDMC":
                                        case "HKIPM":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8Sammel, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                                {
                                                    // SendDirekt 0 builds the collective order through
                                                    // HbGVSammelauftrag; any other value uses
                                                    // SammelSepaSendDirekt. A -1 from either call does
                                                    // not end the fill.
                                                    if (rsAufträge.GetLong("SendDirekt") == 0)
                                                        iResult = clsSammel.HbGVSammelauftrag(rsAufträge, true, Kennung, Bank);
                                                    else
                                                        iResult = clsSammel.SammelSepaSendDirekt(rsAufträge);
                                                }
                                            }
                                            break;

                                        case "HKCML":
                                        case "HKBML":
                                        case "HKDML":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8Sammel, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                                {
                                                    iResult = FillSepaEinzelAuftrag(Bank, KontoID, rsAufträge);

                                                    // After a successful single entry, a stock request
                                                    // for the collective variant follows when the
                                                    // account allows it. Its Kennung is the first four
                                                    // characters plus B (HKCML gives HKCMB, HKDML gives
                                                    // HKDMB), and its order ID is the negated KontoID.
                                                    // Its result is not checked.
                                                    if (iResult > 0)       // LS-Sammel aller Einzel-LS
                                                    {
                                                        if (cKonto.GVErlaubt((Kennung.Substring(0, 4)) + "B"))
                                                            FillSEPASammelBestand(Kennung.Substring(0, 4) + "B", -KontoID, KontoID);
                                                    }
                                                }
                                            }
                                            break;

                                        case "HKAOM":
                                        case "HKAUB":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixCamtPain, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                                {
                                                    // CAMT.052
                                                    iResult = FillSepaEinzelAuftrag(Bank, KontoID, rsAufträge);
                                                    if (iResult == -1) { return false; }
                                                }
                                            }
                                            break;

                                        case "HKOAN":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixWertpapiere, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                                {
                                                    // Depot branches set number, BLZ and sub-account on
                                                    // Global.Hb.Depot.Daten before their Set call; HKWPR
                                                    // and HKWPK set no account here.
                                                    Global.Hb.Depot.Daten.Konto.Nummer = Kto;
                                                    Global.Hb.Depot.Daten.Konto.BLZ = BLZ;
                                                    Global.Hb.Depot.Daten.Konto.UnterKonto = UnterKto;
                                                    iResult = Global.Hb.Depot.SetOAN(ID);
                                                }
                                            }
                                            break;

                                        case "HKWPD":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixDepotAufstellung, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                                {
                                                    iResult = Global.Hb.Depot.SetWPD(ID, Kto, BLZ, UnterKto);
                                                }
                                            }
                                            break;

                                        case "HKWPO":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixWertpapiere, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                                {
                                                    Global.Hb.Depot.Daten.Konto.Nummer = Kto;
                                                    Global.Hb.Depot.Daten.Konto.BLZ = BLZ;
                                                    Global.Hb.Depot.Daten.Konto.UnterKonto = UnterKto;
                                                    // For HKWPO the counter account comes from the order
                                                    // row, with VWZ stored as its sub-account, and Memo
                                                    // is passed to SetWPO.
                                                    Global.Hb.Depot.Daten.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
                                                    Global.Hb.Depot.Daten.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
                                                    Global.Hb.Depot.Daten.GegenKonto.UnterKonto = rsAufträge.GetValue("VWZ");
                                                    iResult = Global.Hb.Depot.SetWPO(ID, rsAufträge.GetValue("Memo"));
                                                }
                                            }
                                            break;

                                        case "HKWPS":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixWertpapiere, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                                                {
                                                    Global.Hb.Depot.Daten.Konto.Nummer = Kto;
                                                    Global.Hb.Depot.Daten.Konto.BLZ = BLZ;
                                                    Global.Hb.Depot.Daten.Konto.UnterKonto = UnterKto;
                                                    // HKWPS takes the AuftragsID from VWZ and the order
                                                    // number from Memo.
                                                    Global.Hb.Depot.AuftragsID = rsAufträge.GetValue("VWZ");
                                                    Global.Hb.Depot.Ordernummer = rsAufträge.GetValue("Memo");
                                                    iResult = Global.Hb.Depot.SetWPS(ID);
                                                }
                                            }
                                            break;

                                        case "HKWPR":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixWertpapiere, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                                {
                                                    iResult = Global.Hb.Depot.SetWPR(ID, rsAufträge.GetValue("Memo"));
                                                }
                                            }
                                            break;

                                        case "HKWPK":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixWertpapiere, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                                {
                                                    // HKWPK stores Turnus as text on the depot data and
                                                    // passes Memo to SetWPK.
                                                    Global.Hb.Depot.Daten.Turnus = rsAufträge.GetLong("Turnus").ToString();
                                                    iResult = Global.Hb.Depot.SetWPK(ID, rsAufträge.GetValue("Memo"));
                                                }
                                            }
                                            break;

                                        case "HKWSD":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixWertpapiere, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                                {
                                                    Global.Hb.Depot.Daten.Konto.Nummer = Kto;
                                                    Global.Hb.Depot.Daten.Konto.BLZ = BLZ;
                                                    Global.Hb.Depot.Daten.Konto.UnterKonto = UnterKto;
                                                    iResult = Global.Hb.Depot.SetWSD(ID, rsAufträge.GetLong("Turnus"), rsAufträge.GetValue("Memo"));
                                                }
                                            }
                                            break;

                                        case "HKWSO":
                                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixWertpapiere, false))
                                            {
                                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
                                                {
                                                    Global.Hb.Depot.Daten.Konto.Nummer = Kto;
                                                    Global.Hb.Depot.Daten.Konto.BLZ = BLZ;
                                                    Global.Hb.Depot.Daten.Konto.UnterKonto = UnterKto;
                                                    iResult = Global.Hb.Depot.SetWSO(ID);
                                                }
                                            }
                                            break;

                                        case "DKBUM":
                                            // DKBUM passes the row's Turnus as its type; FillDKBUM
                                            // maps 4 to 3.
                                            iResult = FillDKBUM(ID, KontoID, rsAufträge.GetLong("Turnus"));
                                            break;

                                        case "DKKKS":
                                            iResult = FillDKKKS(ID, KontoID);
                                            break;

                                        case "DKKKU":
                                            iResult = FillDKKKU(ID, KontoID, rsAufträge.GetValue("DatumVon"), rsAufträge.GetValue("DatumBis"));
                                            break;

                                        // An unknown Kennung is logged and gets 0, so the user is
                                        // asked whether to send the remaining orders.
                                        default:
                                            Log.Out("FillRequests: Auftrag " + Kennung + " NICHT gesendet");
                                            iResult = 0;
                                            break;
                                    }

                                    // A positive result marks the account for the automatic
                                    // requests after the loop. A 0 asks the user, showing
                                    // Global.Hb.Fehler.Text from the last call, and a No ends the
                                    // fill with false. Negative results are skipped silently.
                                    if (iResult > 0)
                                    {
                                        if (!KontenMitSent.ContainsKey(KontoID))
                                        {
                                            KontenMitSent.Add(KontoID, true);
                                        }
                                    }
                                    else if (iResult == 0)
                                    {
                                        if (MibelixOption.MsgBox("Bei der Vorbereitung des Sendens eines Auftrags ist ein Fehler aufgetreten. Dieser Auftrag wird nicht versendet:" + Kennung + Environment.NewLine + Environment.NewLine + Global.Hb.Fehler.Text + Environment.NewLine + Environment.NewLine + "Möchten Sie die übrigen Aufträge ggf. trotzdem versenden?", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                                        {
                                            return false;
                                        }
                                    }
                                } // ende senden ist erlaubt
                            } // ende sendekonten
                        }
                    }
                    // Reached for every row, including filtered ones; only the early returns above
                    // leave the loop.
                    rsAufträge.MoveNext();
                }

                // Automatic requests are added only for accounts that got at least one positive
                // result in this run; Global.Konten is walked by index.
                if (Global.SaldenAutom || Global.UmsAutom)
                {
                    for (int i = 0; i < Global.Konten.Count; i++)
                    {
                        int Id = Global.Konten.Items[i].KontoID;
                        if (KontenMitSent.ContainsKey(Id))
                        {
                            KontoDaten c = Global.Konten.Items[i];
                            // A balance request is added only when SaldenAutom is on, no HKSAL
                            // order for the account was registered above, the account allows
                            // HKSAL, the retrieval right is present and bit value 2 is set in the
                            // account's Abruf column. For example, Abruf 3 passes and Abruf 1 does
                            // not.
                            if (Global.SaldenAutom && !KontenMitSaldo.ContainsKey(Id))
                            {
                                if (c.GVErlaubt("HKSAL"))
                                {
                                    if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, Id))
                                    {
                                        RecordSet rsKt = new RecordSet();
                                        if (clsDb.SucheKontoByID(Id, rsKt))
                                        {
                                            if ((rsKt.GetLong("Abruf") & 2) == 2)
                                            {
                                                // Automatic requests pass the negated KontoID in
                                                // place of an order ID; their results go to iResult
                                                // but are not checked afterwards.
                                                iResult = Global.Hb.Saldo.SetItSEPA(-Id, c.KontoNummer, c.BLZ_Konto, c.KontoWährung, c.IBAN, c.BIC, c.UnterKonto);
                                            }
                                            rsKt.Close();
                                        }
                                    }
                                }
                            }

                            // Turnover follows the same pattern with bit value 1 of Abruf, so
                            // Abruf 1 or 3 passes and 2 does not. Whether HKCAZ or HKKAZ is
                            // allowed is checked only in the branch choice below.
                            if (Global.UmsAutom && !KontenMitUms.ContainsKey(Id))
                            {
                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, Id))
                                {
                                    RecordSet rsKt = new RecordSet();
                                    if (clsDb.SucheKontoByID(Id, rsKt))
                                    {
                                        if ((rsKt.GetLong("Abruf") & 1) == 1)
                                        {
                                            String Abd;
                                            // The start date comes from GetUmsAbfrageAbDatum for
                                            // each account; CheckDatumVon is not applied to these
                                            // automatic requests.
                                            Abd = MibelixProcs.GetUmsAbfrageAbDatum(Id, "", Global.Db, Global.IsSqlServer);
                                            // HKCAZ is used when the Pain_Camt bit of BankFlags is
                                            // clear and the account allows HKCAZ; otherwise HKKAZ
                                            // is used if allowed. If neither is allowed, no
                                            // turnover request is added.
                                            if ((c.BankFlags & (int)MibelixOption.enFinTsSupport.Pain_Camt) == 0 && c.GVErlaubt("HKCAZ"))
                                            {
                                                Log.Add("Auto-Abruf CAMT für Konto " + c.KontoNummer);
                                                iResult = Global.Hb.Umsatz.SetItSEPA(-Id, c.KontoNummer, c.BLZ_Konto, c.KontoWährung, c.IBAN, c.BIC, c.UnterKonto, true, Abd);
                                            }
                                            else if (c.GVErlaubt("HKKAZ"))
                                            {
                                                iResult = Global.Hb.Umsatz.SetItSEPA(-Id, c.KontoNummer, c.BLZ_Konto, c.KontoWährung, c.IBAN, c.BIC, c.UnterKonto, false, Abd);
                                            }
                                        }
                                        rsKt.Close();
                                    }
                                }
                            }
                        }
                    }
                }

                rsAufträge.Close();

                // Tells the caller whether any row reached the dispatch, not whether any request
                // was registered.
                return bSent;
            }
            catch (Exception ex)
            {
                // hier wird abgebrochen, deshalb MsgBox
                MibelixOption.MsgBox("Bei der Vorbereitung des Sendens eines Auftrags ist untenstehender Fehler aufgetreten. Der Sendevorgang wird abgebrochen." + Environment.NewLine + Environment.NewLine + Global.Hb.Fehler.Text + Environment.NewLine + ex.Message, "Send.FillRequests");
                // The full exception is logged after the message, and false makes Send log the
                // abort and skip Hb.Send.
                Log.Add("FillRequest: Exception: \n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Fills Global.Hb.Auftrag.Daten from one order row and registers it with SetIt under
        /// Daten.Kennung, which differs from the row's Kennung when HKUMB is switched to DKURK.
        /// Returns SetIt's result. Returns 0 on an exception or an unsupported transfer, which
        /// leads to the continue prompt in FillRequests. Returns -1 when a feature check for the
        /// Kennung fails, which ends FillRequests.
        /// </summary>
        private static int FillSepaEinzelAuftrag(clsBank Bank, int KontoID, RecordSet rsAufträge)
        {
            try
            {
                string sKennung = rsAufträge.GetValue("Kennung");
                Log.Add("FillSepaEinzelAuftrag: Kennung = " + sKennung);

                // Daten aus BPD lesen
                clsBPD Parameter = Global.Hb.Parameter.BPD();
                // The pain descriptor is read from the bank parameter data for this BLZ, HBCI
                // version and Kennung.
                string HbPainVersion = Parameter.GetValue(enBPDValues.mibelixBPDDescriptor, Bank.BLZ, Bank.HBCIVersion, sKennung);
                Log.Add("FillSepaEinzelAuftrag: pain = " + HbPainVersion);

                // For the two listed pain versions, clsPainTest.SepaEinzel is called and its
                // return is stored as AuftragsId. Later cases in this method may overwrite
                // AuftragsId from the row.
                if (HbPainVersion.Contains("001.001.09") || HbPainVersion.Contains("008.001.08"))
                {
                    Global.Hb.Auftrag.Daten.AuftragsId = Classes.clsPainTest.SepaEinzel(Bank, KontoID, rsAufträge, HbPainVersion);
                }

                // The account is looked up by the same KontoID that FillRequests has already
                // resolved.
                KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
                Global.Hb.Auftrag.Daten.Kennung = sKennung;
                Global.Hb.Auftrag.Daten.Name.set_Item(1, cKonto.Inhaber);
                FillAuftragsKonto(KontoID, Global.Hb.Auftrag.Daten.Konto);
                // Counter account number and BLZ are taken as stored in the row; for HKUMB they
                // may be replaced below by values derived from the IBAN.
                Global.Hb.Auftrag.Daten.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
                Global.Hb.Auftrag.Daten.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
                Global.Hb.Auftrag.Daten.GegenKonto.Land = rsAufträge.GetValue("BankLand");
                Global.Hb.Auftrag.Daten.Betrag.set_Wert(rsAufträge.GetValue("Betrag"));
                Global.Hb.Auftrag.Daten.Betrag.set_Währung(rsAufträge.GetValue("Währung"));
                Global.Hb.Auftrag.Daten.GegenName.set_Item(0, rsAufträge.GetValue("Name"));

                // HKAUB and HKSTP store Memo as AuftragsId, and HKAUP stores the XML held in Memo
                // the same way. Every other Kennung uses the TextSchl column three ways: as a
                // number, as text and as purpose code.
                if (sKennung == "HKAUB" || sKennung == "HKSTP")
                {
                    Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("Memo");
                    Log.Add("DZAZV in Memo = " + rsAufträge.GetValue("Memo"));

                    // XML für HKAUP
                }
                else if (sKennung == "HKAUP")
                {
                    Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("Memo");
                    Log.Add("XML in Memo = " + rsAufträge.GetValue("Memo"));
                }
                else
                {
                    // StringToInt converts the text, while TextSchlStr and PurposeCode get the
                    // same raw value unchanged.
                    Global.Hb.Auftrag.Daten.TextSchl = MibelixProcs.StringToInt(rsAufträge.GetValue("TextSchl"));
                    Global.Hb.Auftrag.Daten.TextSchlStr = rsAufträge.GetValue("TextSchl");
                    Global.Hb.Auftrag.Daten.PurposeCode = rsAufträge.GetValue("TextSchl");
                }

                Global.Hb.Auftrag.Daten.EndToEndId = rsAufträge.GetValue("EndToEndId");
                // VWZ goes through the parser's AutoText before it is stored in slot 0 of Vwz.
                Global.Hb.Auftrag.Daten.Vwz.set_Item(0, Global.Hb.Parser.AutoText(rsAufträge.GetValue("VWZ")));

                switch (sKennung)
                {
                    case "HKAOM":
                        Global.Hb.Auftrag.Daten.GegenKonto.Land = rsAufträge.GetValue("BankLand");
                        break;

                    case "HKUMB":
                        // When the account does not allow HKUMB, the request is switched to DKURK
                        // if that is allowed; otherwise the user is told and 0 is returned, which
                        // leads to the continue prompt.
                        if (!(cKonto.GVErlaubt("HKUMB")))
                        {
                            // DKURK
                            if (cKonto.GVErlaubt("DKURK")) Global.Hb.Auftrag.Daten.Kennung = "DKURK";
                            else
                            {
                                MibelixOption.MsgBox("Umbuchung wird nicht unterstützt!", "Send.HbGVAuftrag");
                                return 0;
                            }
                        }
                        string konto = "";
                        string blz = "";
                        // If account number and BLZ can be derived from EmpfKonto, they replace
                        // the raw values set above; otherwise the raw EmpfKonto and EmpfBLZ stay.
                        if (Mibelix.Syleno.Sepa.SepaCheck.GetKontoNrFromIBAN(rsAufträge.GetValue("EmpfKonto"), ref konto, ref blz))
                        {
                            Global.Hb.Auftrag.Daten.GegenKonto.Nummer = konto;
                            Global.Hb.Auftrag.Daten.GegenKonto.BLZ = blz;
                            Log.Add("HKUMB: Kto = " + konto + " BLZ = " + blz);
                        }
                        break;

                    case "HKSLL":
                    case "HKTSL":
                    case "HKCML":
                    case "HKBML":
                    case "HKDML":
                        // These feature checks return -1, which ends the whole fill in
                        // FillRequests rather than asking the user.
                        if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8Sammel, false)) return -1;

                        // AuftragsID, Turnus, DatumVon as first execution and DatumBis as
                        // AusfDatum are copied from the row.
                        Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("AuftragsID");
                        Global.Hb.Auftrag.Daten.Turnus = rsAufträge.GetLong("Turnus").ToString();
                        Global.Hb.Auftrag.Daten.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
                        Global.Hb.Auftrag.Daten.AusfDatum = rsAufträge.GetValue("DatumBis");
                        break;

                    case "HKCDE":
                    case "HKCDL":
                    case "HKCDN":
                        if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8ZV, false)) return -1;

                        // AusfTag and Turnus are read as numbers and stored as text, DatumVon
                        // becomes the first execution and DatumBis the last execution.
                        Global.Hb.Auftrag.Daten.AusfTag = rsAufträge.GetLong("AusfTag").ToString();
                        Global.Hb.Auftrag.Daten.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
                        Global.Hb.Auftrag.Daten.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
                        Global.Hb.Auftrag.Daten.Turnus = rsAufträge.GetLong("turnus").ToString();
                        Global.Hb.Auftrag.Daten.LetztmalsAusf = rsAufträge.GetValue("DatumBis");
                        if (sKennung != "HKCDE")   //keine Auftragsid hkcde
                            Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("AuftragsID");
                        break;

                    case "HKDDE":
                    case "HKDDL":
                    case "HKDDN":
                    case "HKDSA":
                    case "HKDSE":
                    case "HKDSL":
                    case "HKBSE":
                    case "HKDSC":
                    case "HKBSL":
                        if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8Lastschrift, false))
                        {
                            Log.Add("FillSEPA: Lastschrift nicht erlaubt");
                            return -1;
                        }
                        Global.Hb.Auftrag.Daten.AusfTag = rsAufträge.GetLong("AusfTag").ToString();
                        Global.Hb.Auftrag.Daten.AusfDatum = rsAufträge.GetValue("AusfDatum");
                        Global.Hb.Auftrag.Daten.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
                        Global.Hb.Auftrag.Daten.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
                        Global.Hb.Auftrag.Daten.Turnus = rsAufträge.GetValue("Turnus");
                        Global.Hb.Auftrag.Daten.LetztmalsAusf = rsAufträge.GetValue("DatumBis");
                        // Mandate data is filled from the MandatsRef column through
                        // SEPASetzeMandatsDaten, then GläubigerID is set; HKDSE and HKDDE take no
                        // AuftragsID from the row.
                        clsSepa.SEPASetzeMandatsDaten(Global.Hb.Auftrag.Daten, rsAufträge.GetValue("MandatsRef"));
                        Global.Hb.Auftrag.Daten.GläubigerID = rsAufträge.GetValue("GläubigerID");
                        if (sKennung != "HKDSE" && sKennung != "HKDDE")
                            Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("AuftragsID");

                        break;
                    case "HKCSA":
                    case "HKCSE":
                    case "HKCSL":
                        if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixArt8ZV, false))
                        {
                            Log.Add("FillSEPA: Terminaufträge nicht erlaubt");
                            return -1;
                        }
                        // HKCSA, HKCSE and HKCSL take AusfDatum from the row; only HKCSE skips the
                        // AuftragsID.
                        Global.Hb.Auftrag.Daten.AusfDatum = rsAufträge.GetValue("AusfDatum");
                        if (sKennung != "HKCSE")
                            Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("AuftragsID");
                        break;

                }
                // SetIt receives the row ID and Daten.Kennung, so an HKUMB order switched to DKURK
                // is registered as DKURK.
                return Global.Hb.Auftrag.SetIt(rsAufträge.GetLong("ID"), Global.Hb.Auftrag.Daten.Kennung);
            }
            catch (Exception ex)
            {
                // An exception shows only its message and returns 0, so FillRequests asks whether
                // to continue.
                MessageBox.Show(ex.Message, "HbGVAuftrag");
                return 0;
            }
        }

        /// <summary>
        /// Asks the user to insert the security medium, and only for users not in PIN/TAN mode. For
        /// a chip card the prompt appears when a PIN is already set, or, with an empty PIN, only
        /// when UseSecurePIN is on. For a key file it appears only when a PIN is set and the file's
        /// drive is removable.
        /// </summary>
        public static void InsertMedium()
        {
            if (Global.Hb.User.SecModus != TorroTo.HbSecModus.HB_HBCI_PIN_TAN)
            {
                if (Global.Hb.User.Medium == TorroTo.HbMedium.HB_CHIP)
                {
                    Log.Add("InsertMedium: Chipkarte");
                    if (Global.Hb.User.PIN == "")
                    {
                        Log.Add("InsertMedium: UseSecurePIN = " + MibelixOption.Serializer.AllUsers.Reader.UseSecurePIN().ToString());
                        if (MibelixOption.Serializer.AllUsers.Reader.UseSecurePIN())
                        {
                            Log.Add("InsertMedium: Show");
                            MibelixOption.MsgBox("Bitte stecken Sie Ihre Chipkarte für " + Global.Hb.User.BankName + " ins Lesegerät.", "Chipkarte", MessageBoxButton.OK, MibelixOption.mibelixFlags.mibelixFlagBroadcastEvent | MibelixOption.mibelixFlags.mibelixFlagInformational);
                        }
                    }
                    else
                    {
                        Log.Add("InsertMedium: Show");
                        MibelixOption.MsgBox("Bitte stecken Sie Ihre Chipkarte für " + Global.Hb.User.BankName + " ins Lesegerät.", "Chipkarte", MessageBoxButton.OK, MibelixOption.mibelixFlags.mibelixFlagBroadcastEvent | MibelixOption.mibelixFlags.mibelixFlagInformational);
                    }
                }
                else
                {
                    if (Global.Hb.User.PIN != "")
                    {
                        try
                        {
                            // GetDirectoryRoot gives the root of DiskFileName, for example E:\ for
                            // a file on drive E, and DriveInfo reports its type. An empty or
                            // invalid path throws; the exception is logged and swallowed, so the
                            // send goes on without a prompt.
                            DriveInfo z = new DriveInfo(Directory.GetDirectoryRoot(Global.Hb.User.DiskFileName));
                            if (z.DriveType == DriveType.Removable)
                            {
                                Log.Add("InsertMedium: Show");
                                MibelixOption.MsgBox("Bitte legen Sie den Datenträger mit Ihrer Sicherheitsdatei " + Global.Hb.User.DiskFileName + " für " + Global.Hb.User.BankName + " ein.", "Sicherheitsdatei", MessageBoxButton.OK, MibelixOption.mibelixFlags.mibelixFlagBroadcastEvent | MibelixOption.mibelixFlags.mibelixFlagInformational);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Add("InsertMedium: Exception bei DriveInfo: " + ex.Message);
                            Log.Add("InsertMedium: Pfad: " + Global.Hb.User.DiskFileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies number, BLZ, sub-account, currency, name, IBAN and BIC from the Global.Konten
        /// entry into the given request account. Callers pass the account of Auftrag.Daten, Auszug
        /// or the payment file, and the KontoID must exist in Global.Konten.
        /// </summary>
        public static void FillAuftragsKonto(int KontoID, clsKonto cKonto)
        {
            KontoDaten cK = Global.Konten.ItemByID(KontoID);
            cKonto.Nummer = cK.KontoNummer;
            cKonto.BLZ = cK.BLZ_Konto;
            cKonto.UnterKonto = cK.UnterKonto;
            cKonto.Währung = cK.KontoWährung;
            cKonto.KontoName = cK.KontoName;
            cKonto.IBAN = cK.IBAN;
            cKonto.BIC = cK.BIC;
        }

        /// <summary>
        /// With the single-order right, fills the shared order data from the row and registers it
        /// under the row's Kennung; without it, returns 0, which prompts the user. Memo is used as
        /// the first execution date.
        /// </summary>
        private static int FillHKLSW(int BankID, int KontoID, RecordSet rsAufträge)
        {
            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
            {
                FillAuftragsKonto(KontoID, Global.Hb.Auftrag.Daten.Konto);
                Global.Hb.Auftrag.Daten.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
                Global.Hb.Auftrag.Daten.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
                Global.Hb.Auftrag.Daten.Kennung = rsAufträge.GetValue("Kennung");
                Global.Hb.Auftrag.Daten.Betrag.set_Wert(rsAufträge.GetValue("Betrag"));
                Global.Hb.Auftrag.Daten.Betrag.set_Währung(rsAufträge.GetValue("Währung"));
                Global.Hb.Auftrag.Daten.GegenName.set_Item(0, rsAufträge.GetValue("Name"));
                Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("AuftragsID");
                Global.Hb.Auftrag.Daten.AusfDatum = rsAufträge.GetValue("AusfDatum");
                Global.Hb.Auftrag.Daten.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
                Global.Hb.Auftrag.Daten.ErstmalsAusf = rsAufträge.GetValue("Memo");
                return Global.Hb.Auftrag.SetIt(rsAufträge.GetLong("ID"), rsAufträge.GetValue("Kennung"));
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Like FillHKLSW, but the counter account is given as IBAN and BIC from EmpfKonto and
        /// EmpfBLZ, and EndToEndId, GläubigerID, MandatsRef and VWZ are set as well. Memo goes into
        /// both RefNr and ErstmalsAusf.
        /// </summary>
        private static int FillHKDSW(int BankID, int KontoID, RecordSet rsAufträge)
        {
            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
            {
                FillAuftragsKonto(KontoID, Global.Hb.Auftrag.Daten.Konto);

                Global.Hb.Auftrag.Daten.GegenKonto.IBAN = rsAufträge.GetValue("EmpfKonto");
                Global.Hb.Auftrag.Daten.GegenKonto.BIC = rsAufträge.GetValue("EmpfBLZ");
                Global.Hb.Auftrag.Daten.Kennung = rsAufträge.GetValue("Kennung");
                Global.Hb.Auftrag.Daten.Betrag.set_Wert(rsAufträge.GetValue("Betrag"));
                Global.Hb.Auftrag.Daten.Betrag.set_Währung(rsAufträge.GetValue("Währung"));
                Global.Hb.Auftrag.Daten.GegenName.set_Item(0, rsAufträge.GetValue("Name"));
                Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("AuftragsID");
                Global.Hb.Auftrag.Daten.AusfDatum = rsAufträge.GetValue("AusfDatum");
                Global.Hb.Auftrag.Daten.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
                Global.Hb.Auftrag.Daten.EndToEndId = rsAufträge.GetValue("EndToEndId");
                Global.Hb.Auftrag.Daten.GläubigerID = rsAufträge.GetValue("GläubigerID");
                Global.Hb.Auftrag.Daten.MandatsRef = rsAufträge.GetValue("MandatsRef");
                Global.Hb.Auftrag.Daten.Vwz.set_Item(0, rsAufträge.GetValue("VWZ"));
                Global.Hb.Auftrag.Daten.RefNr = rsAufträge.GetValue("Memo");
                Global.Hb.Auftrag.Daten.ErstmalsAusf = rsAufträge.GetValue("Memo");
                return Global.Hb.Auftrag.SetIt(rsAufträge.GetLong("ID"), rsAufträge.GetValue("Kennung"));
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The shortest variant: own account, counter account number and BLZ, Kennung and amount;
        /// returns 0 without the single-order right.
        /// </summary>
        private static int FillHKPPD(int BankID, int KontoID, RecordSet rsAufträge)
        {
            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
            {
                FillAuftragsKonto(KontoID, Global.Hb.Auftrag.Daten.Konto);
                Global.Hb.Auftrag.Daten.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
                Global.Hb.Auftrag.Daten.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
                Global.Hb.Auftrag.Daten.Kennung = rsAufträge.GetValue("Kennung");
                Global.Hb.Auftrag.Daten.Betrag.set_Wert(rsAufträge.GetValue("Betrag"));
                Global.Hb.Auftrag.Daten.Betrag.set_Währung(rsAufträge.GetValue("Währung"));
                return Global.Hb.Auftrag.SetIt(rsAufträge.GetLong("ID"), rsAufträge.GetValue("Kennung"));
            }
            else return 0;
        }

        /// <summary>
        /// Needs both the contact-data feature and the single-order right, otherwise returns 0.
        /// Name, Memo and EmpfKonto go into slot 1 of Name, Vwz and GegenName, not slot 0.
        /// </summary>
        private static int FillHKKDM(int BankID, int KontoID, RecordSet rsAufträge)
        {
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixKontaktDaten, false))
            {
                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, KontoID))
                {
                    FillAuftragsKonto(KontoID, Global.Hb.Auftrag.Daten.Konto);
                    Global.Hb.Auftrag.Daten.Name.set_Item(1, rsAufträge.GetValue("Name"));
                    Global.Hb.Auftrag.Daten.Vwz.set_Item(1, rsAufträge.GetValue("Memo"));
                    Global.Hb.Auftrag.Daten.GegenName.set_Item(1, rsAufträge.GetValue("EmpfKonto"));
                    Global.Hb.Auftrag.Daten.Kennung = rsAufträge.GetValue("Kennung");
                    return Global.Hb.Auftrag.SetIt(rsAufträge.GetLong("ID"), rsAufträge.GetValue("Kennung"));
                }
            }
            return 0;
        }

        /// <summary>
        /// Passes the account number and sub-account twice, as the first and second account pair of
        /// SetKKS; returns 0 without the retrieval right.
        /// </summary>
        private static int FillDKKKS(int AuftrID, int KontoID)
        {
            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
            {
                KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
                return Global.Hb.Saldo.SetKKS(AuftrID, cKonto.KontoNummer, cKonto.BLZ_Konto, cKonto.UnterKonto, cKonto.KontoNummer, cKonto.UnterKonto);
            }
            else return 0;
        }

        /// <summary>
        /// Same pattern as FillDKKKS for turnover, adding the row's DatumVon and DatumBis
        /// unchanged.
        /// </summary>
        private static int FillDKKKU(int AuftrID, int KontoID, String DatumVon, String DatumBis)
        {
            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
            {
                KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
                return Global.Hb.Umsatz.SetKKU(AuftrID, cKonto.KontoNummer, cKonto.BLZ_Konto, cKonto.UnterKonto, cKonto.KontoNummer, cKonto.UnterKonto, DatumVon, DatumBis);
            }
            else return 0;
        }

        /// <summary>
        /// Maps type 4 to 3 before SetBUM, so a Turnus of 4 from the row is sent as 3 and any other
        /// value passes unchanged; the last two arguments are empty strings.
        /// </summary>
        private static int FillDKBUM(int AuftrID, int KontoID, int Typ)
        {
            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
            {
                KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
                if (Typ == 4) Typ = 3;
                return Global.Hb.Umsatz.SetBUM(AuftrID, cKonto.KontoNummer, Typ, "", "");
            }
            else return 0;
        }


        /// <summary>
        /// FillHKSLB and FillHKTSB differ only in the boolean they pass to SetGVSammelBestand: true
        /// here, false in FillHKTSB.
        /// </summary>
        private static int FillHKSLB(int AuftrID, int KontoID)
        {
            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
            {
                KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
                return Global.Hb.Bestand.SetGVSammelBestand(AuftrID, true, cKonto.KontoNummer, cKonto.BLZ_Konto, cKonto.UnterKonto);
            }
            else return 0;
        }

        private static int FillHKTSB(int AuftrID, int KontoID)
        {
            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
            {
                KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
                return Global.Hb.Bestand.SetGVSammelBestand(AuftrID, false, cKonto.KontoNummer, cKonto.BLZ_Konto, cKonto.UnterKonto);
            }
            else return 0;
        }

        /// <summary>
        /// Uses the account's IBAN, BIC and sub-account with true as the third argument.
        /// FillRequests calls it with the order ID for HKCMB, HKBMB and HKDMB rows, and with the
        /// negated KontoID after a collective single entry.
        /// </summary>
        private static int FillSEPASammelBestand(String Kennung, int AuftrID, int KontoID)
        {
            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.mibelixRightAbruf, KontoID))
            {
                KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
                return Global.Hb.Bestand.SetGVSEPABestand(Kennung, AuftrID, true, cKonto.IBAN, cKonto.BIC, cKonto.UnterKonto);
            }
            else return 0;
        }

        /// <summary>
        /// Linear search of Bank.Konten for the KontoID; a bank with no accounts gives false.
        /// </summary>
        private static bool IsSendeKonto(int KontoID, clsBank Bank)
        {
            for (int i = 0; i < Bank.Konten.Count; i++)
            {
                if (KontoID == Bank.Konten[i].KontoID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// BestandID in the order row names the Zahlungsverkehr row. SetZahlDatei copies that row
        /// into Global.Hb.ZahlVerkehr.Datei with the order's new AusfDatum, and Freigabe is then
        /// registered under the order ID. A missing row, a failed SetZahlDatei and any exception
        /// all give -1, which ends FillRequests.
        /// </summary>
        public static int SendZDF(int AuftrID, int KontoID, RecordSet rsAufträge)
        {
            try
            {
                Log.Add("SendZDF - Start");
                int ID = rsAufträge.GetLong("BestandID");
                Log.Add("SendZDF - ID = " + ID.ToString());
                RecordSet rs = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = " + ID.ToString(), Global.Db);

                if (rs.EOF)
                {
                    MessageBox.Show("Zahlungsverkehrsdatei mit ID = " + ID.ToString() + " nicht gefunden.", "SendZDF");
                    rs.Close();
                }
                else
                {
                    var AusfDatumNeu = rsAufträge.GetValue("AusfDatum");
                    Log.Add("SendZDF - AusfDatumNeu = " + AusfDatumNeu);
                    int iResult = -1;
                    if (SetZahlDatei(rs, KontoID, AusfDatumNeu))
                    {
                        Log.Add("SendZDF - Freigabe");
                        iResult = Global.Hb.ZahlVerkehr.Freigabe(AuftrID);
                    }
                    rs.Close();
                    return iResult;
                }
                return -1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "SendZDF");
                Log.Add(ex.ToString());
                return -1;
            }
        }

        /// <summary>
        /// The deletion counterpart of SendZDF, with an empty new date. There is no exception
        /// handler here, so a throw reaches the catch of FillRequests and ends the whole fill.
        /// </summary>
        public static int SendZDL(int AuftrID, int KontoID, RecordSet rsAufträge)
        {
            int ID = rsAufträge.GetLong("BestandID");
            RecordSet rs = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = " + ID.ToString(), Global.Db);
            if (rs.EOF)
            {
                MessageBox.Show("Zahlungsverkehrsdatei mit ID = " + ID.ToString() + " nicht gefunden.", "SendZDL");
                rs.Close();
            }
            else
            {
                SetZahlDatei(rs, KontoID, "");
                rs.Close();
                return Global.Hb.ZahlVerkehr.Loeschen(AuftrID);
            }
            return -1;
        }

        /// <summary>
        /// Copies one Zahlungsverkehr row into Global.Hb.ZahlVerkehr.Datei, using the account's
        /// currency for the amount total, and returns true; any exception is shown, logged and
        /// returns false.
        /// </summary>
        private static bool SetZahlDatei(RecordSet rs, int KontoID, string AusfDatumNeu)
        {
            try
            {
                Log.Add("SetZahlDatei - Start");
                clsZVDaten ZVDaten = Global.Hb.ZahlVerkehr.Datei;
                if (ZVDaten == null)
                {
                    Log.Add("ZVDaten = null");
                }
                Log.Add("SetZahlDatei - Konto");
                FillAuftragsKonto(KontoID, ZVDaten.Konto);
                // The Flags column holds the file format as a number.
                ZVDaten.DateiFormat = rs.GetLong("Flags");
                Log.Add("SetZahlDatei - DateiFormat = " + ZVDaten.DateiFormat.ToString());
                ZVDaten.AnzahlSaetze = rs.GetLong("Anzahl");
                ZVDaten.AuftragsID = rs.GetValue("AuftragsId");
                ZVDaten.AusfDatum = rs.GetValue("AusführungsDatum");
                ZVDaten.Betragssumme.set_Wert(rs.GetValue("Betrag"));
                ZVDaten.Betragssumme.set_Währung(ZVDaten.Konto.Währung);
                ZVDaten.ErstellDatum = rs.GetValue("ErstellDatum");
                string s = rs.GetValue("GutLast");
                Log.Add("SetZahlDatei - GutLast = " + s);
                // A GutLast value starting with an upper-case G marks the file as Gutschrift ("G"
                // gives true); anything else, including an empty value, gives false.
                if (s.StartsWith("G")) ZVDaten.Gutschrift = true;
                else ZVDaten.Gutschrift = false;
                ZVDaten.Einreichername = rs.GetValue("Einreichername");
                ZVDaten.DateiID = rs.GetValue("DateiId");
                Log.Add("SetZahlDatei - DateiID = " + ZVDaten.DateiID);
                ZVDaten.Hashwert = rs.GetValue("HashWert");
                // Only the length and the first 15 characters of the hash are logged.
                Log.Add("SetZahlDatei - Hash = " + ZVDaten.Hashwert.Length.ToString() + " / " + MibelixProcs.Left(ZVDaten.Hashwert, 15));
                ZVDaten.AusfDatumNeu = AusfDatumNeu;
                Log.Add("SetZahlDatei - Finished");
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Send.SetZahlDatei"); Log.Add(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Looks up the current server data for the bank's BLZ and security mode. Returns false
        /// when nothing is found. When the address matches and the version is not newer, it shows a
        /// check-your-connection message and returns false. Otherwise it offers the new data and
        /// returns true only if the user accepts and the data is written.
        /// </summary>
        private static bool CheckNewUrl(clsBank Bank)
        {
            string url;
            string pinUrl = "";
            string version;
            string sInfo = "Es konnte keine Verbindung zum HBCI/FinTS-Server unter der URL" + Environment.NewLine + Bank.URL + Environment.NewLine
                + "hergestellt werden." + Environment.NewLine + Environment.NewLine;
            if (SucheHbciBlz(Bank.Modus, Bank.BLZ, out url, out version))
            {
                // The version text loses its dots before conversion ("3.0" becomes 30), and the
                // result is compared with Bank.HBCIVersion; a different URL alone is enough to
                // offer the new data.
                var iVersion = MibelixProcs.StringToInt(version.Replace(".", ""));
                if (url == Bank.URL && iVersion <= Bank.HBCIVersion)
                {
                    MessageBox.Show(sInfo + "Ihre Zugangs-Daten sind aktuell. Bitte prüfen Sie Ihre Internet-Verbindung und die Einstellungen in Ihrer Firewall. Eventuell gibt es auch temporäre Probleme bei Ihrem Institut. Bitte versuchen Sie es später wieder.", "MIBELIX-SyleNo");
                }
                else
                {
                    if (MessageBox.Show(sInfo + "Es wurden neue Zugangs-Daten für Ihr Institut gefunden:" + Environment.NewLine + "URL = " + url + Environment.NewLine + "HBCI-Version = " + version + Environment.NewLine + "Möchten Sie diese übernehmen?", "Neue Zugangsdaten", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        clsDb.DbWriteNewUrl(Bank.BankID, url, iVersion);
                        // After an accepted change, ERR_SOCKET is rewritten to ERR_NEW_URL, so
                        // Global.LastErrorCode then reports that new access data was stored.
                        if (Global.LastErrorCode == Global.ERR_SOCKET)
                        {
                            Global.LastErrorCode = Global.ERR_NEW_URL;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Compares the PIN/TAN or HBCI address in the stored bank parameter data with Bank.URL and
        /// offers to store it; nothing happens when the parameter data cannot be loaded.
        /// </summary>
        private static void CheckNewBpdUrl(clsBank Bank)
        {
            var bpd = new MibelixBPD();
            if (bpd.Load(Bank.BLZ, Bank.HBCIVersion))
            {
                string url;
                if (Bank.Modus == Mibelix.Syleno.Procs.HbSecModus.PinTan)
                {
                    url = bpd.UrlPinTan.ToLower();
                    Log.Add("CheckNewBpdUrl: URL-PinTan in BPD = " + url);
                    // A value starting with "https?:" loses 9 characters and one starting with
                    // "https:" loses 8, which removes the scheme and the two following slashes. A
                    // trailing slash is dropped only when the stored URL has none, so both
                    // addresses are compared in the same form.
                    if (url.StartsWith("https?:") && url.Length > 9)
                    {
                        url = url.Substring(9);
                    }
                    else if (url.StartsWith("https:") && url.Length > 9)
                    {
                        url = url.Substring(8);
                    }
                    if (url.EndsWith("/") && !Bank.URL.EndsWith("/"))
                    {
                        url = url.Substring(0, url.Length - 1);
                    }
                }
                else
                {
                    // HBCI addresses are only lower-cased, without any prefix handling.
                    url = bpd.UrlHbci.ToLower();
                }

                // A new address is offered only when it is non-empty, differs from the stored
                // address ignoring case and does not start with a slash. This write passes no
                // version.
                if (!string.IsNullOrEmpty(url) && url != Bank.URL.ToLower() && !url.StartsWith("/"))
                {
                    Log.Add("CheckNewBpdUrl: URL Zugang = " + Bank.URL.ToLower());
                    Log.Add("CheckNewBpdUrl: URL BPD    = " + url);
                    if (MessageBox.Show("Ihr Institut hat eine neue URL für HBCI/FinTS übermittelt:" + Environment.NewLine + "URL bisher = " + Bank.URL + Environment.NewLine + "URL neu = " + url + Environment.NewLine + "Möchten Sie diese übernehmen?", Bank.BankName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        clsDb.DbWriteNewUrl(Bank.BankID, url);
                    }
                }
            }
        }

        /// <summary>
        /// Tries the online lookup first. If that fails, it reads HbciData.ini from the configured
        /// data path line by line, and the first tab-separated line starting with the BLZ wins.
        /// Fields used are 1 for the HBCI URL, 2 for the version, 3 for the PIN/TAN URL and 4 for
        /// the PIN/TAN version, which falls back to field 2 when empty.
        /// </summary>
        private static bool SucheHbciBlz(Mibelix.Syleno.Procs.HbSecModus modus, string blz, out string url, out string version)
        {
            if (MibelixProcs.SucheHbciDataOnline(modus, blz, out url, out version))
            {
                return true;
            }
            else
            {
                string sLine;
                bool bFound = false;
                string sFile = MibelixOption.GetSetting(MibelixOption.mibelixSettings.mibelixHbciDataPath) + "HbciData.ini";
                if (System.IO.File.Exists(sFile))
                {
                    StreamReader sFileStream = new StreamReader(sFile);
                    url = "";
                    version = "";
                    while ((sLine = sFileStream.ReadLine()) != null)
                    {
                        // The match is made on the start of the whole line, not on its split first
                        // field.
                        if (sLine.Contains('\t'))
                            if (sLine.StartsWith(blz))
                            {
                                string[] s = sLine.Split('\t');
                                if (modus == Mibelix.Syleno.Procs.HbSecModus.PinTan)
                                {
                                    if (s[4] == "")
                                        version = s[2];
                                    else
                                        version = s[4];
                                    url = s[3];
                                }
                                else
                                {
                                    url = s[1];
                                    version = s[2];
                                }
                                bFound = true;
                                break;
                            }
                    }
                    sFileStream.Close();
                }
                // If the file is missing, url and version keep what the failed online lookup set,
                // and false is returned.
                return bFound;
            }
        }

        /// <summary>
        /// Limits a turnover start date to the bank's maximum retrieval window. It acts only when
        /// Global.Hb exists, DatumVon has 8 characters and the BPD day limit is between 11 and 365.
        /// If the whole range ends before today minus that limit, the user is warned and both dates
        /// are kept; otherwise a start date before the limit is moved to it.
        /// </summary>
        private static void CheckDatumVon(ref string DatumVon, string DatumBis)
        {
            if (Global.Hb != null && DatumVon != null && DatumVon.Length == 8)
            {
                if (Global.Hb.Parameter.BPD() != null)
                {
                    // The day limit is read from the bank parameter data as a string, without BLZ,
                    // version or segment; an empty value leaves DatumVon unchanged.
                    string sMaxTage = Global.Hb.Parameter.BPD().GetValue(enBPDValues.mibelixBPDUmsTageGesp, "", 0, null);
                    if (string.IsNullOrEmpty(sMaxTage))
                    {
                        Log.Add("CheckDatumVon: MaxTage = null");
                    }
                    else
                    {
                        int iTage = MibelixProcs.StringToInt(sMaxTage);
                        Log.Add("CheckDatumVon: MaxTage = " + iTage.ToString());
                        if (iTage > 10 && iTage < 366)
                        {
                            DateTime dVon = MibelixProcs.ConvHbci2Date(DatumVon);
                            // With a limit of 90 days, dMin is today minus 90 days. A DatumVon 200
                            // days back with DatumBis yesterday is replaced by dMin in HBCI date
                            // form, while a DatumBis 100 days back only triggers the warning.
                            DateTime dMin = DateTime.Today.AddDays(-iTage);
                            DateTime dBis = MibelixProcs.ConvHbci2Date(DatumBis);
                            Log.Add("CheckDatumVon: VonDatum = " + dVon.ToShortDateString());
                            Log.Add("CheckDatumVon: MinDatum = " + dMin.ToShortDateString());
                            Log.Add("CheckDatumVon: BisDatum = " + dBis.ToShortDateString());
                            if (dBis < dMin)
                            {
                                Log.Add("CheckDatumVon: Warnung anzeigen");
                                MessageBox.Show("Der Abruf-Zeitraum " + dVon.ToShortDateString() + " bis " + dBis.ToShortDateString() + " liegt außerhalb des möglichen Bereichs." + Environment.NewLine + "Der Auftrag wird versendet, wird aber voraussichtlich von der Bank deshalb abgelehnt.", "Umsatz-Abruf");
                            }
                            else
                                if (dVon < dMin)
                            {
                                Log.Add("CheckDatumVon: VonDatum korrigiert");
                                DatumVon = MibelixProcs.ConvDate2Hbci(dMin);
                            }
                        }
                    }
                }
            }
        }
    }
}

/*
 * Evaluates the bank's answers after a dialog of the core, reading all of its state from
 * Global.Hb. RequestAntwortAuswerten takes one request at a time: it hands the returned data to
 * the Result writer for its segment code, then marks the matching row in rsAufträge as sent or
 * rejected. The other helpers each inspect the last dialog as a whole. They log and show bank
 * messages (HIKIM), note a PIN-change request among the dialog-init return codes, warn about a
 * rejected TAN (9941), and write fetched transactions into the database.
 */
using System;
using System.Linq;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Parser;
using MibelixHbParser9;
using TorroTo;

namespace Mibelix.Syleno.Send
{
    static partial class clsResult
    {
        /// <summary>Überweisungen, die bis zur Buchung als offene Umsätze gemerkt werden.</summary>
        private static readonly string[] Ueberweisungen = { "HKCCS", "HKUMB", "DKURK", "HKCUM", "HKIPZ", "HKAOM", "HKAUB", "HKAUP" };

        /// <summary>
        /// Wertet die Antwort der Anfrage ReqNr aus: die Daten der Bank (Saldo, Umsätze, Bestände,
        /// Depot, Zahlungsverkehr) in die Datenbank, dann der Auftrag (RequestId &gt; 0) in rsAufträge:
        /// ausgeführt als gesendet (Typ 1, Status 4, mit Bestand, offenem Umsatz, Sammelauftrag),
        /// abgelehnt mit Fehlertext (ab Code 9000 Status 3). true, wenn die Bank die Anfrage
        /// ausgeführt hat; ErrorsToShow, wenn nicht.
        /// </summary>
        internal static bool RequestAntwortAuswerten(int ReqNr, RecordSet rsAufträge, ref bool ErrorsToShow)
        {
            // Request is indexed by ReqNr. A missing request returns false without setting
            // ErrorsToShow, so nothing is reported for it.
            clsRequestDaten r = Global.Hb.Request[ReqNr];
            if (r == null) return false;
            int id = r.RequestId;
            string kennung = r.Kennung;
            HbStatus status = r.Status;
            // A warning counts as success, so an order the bank executed with a warning is still
            // stored as sent.
            bool ok = status == HbStatus.HbSuccess || status == HbStatus.HbWarning;
            Log.Add("RequestAntwortAuswerten " + ReqNr + ": " + kennung + " ID = " + id + " Status = " + status + " Code = " + r.Code);

            bool gefunden = false;
            // With no order row (RequestId not above 0), the negated ID is used as the account.
            // For example, RequestId -17 writes its data to account 17, while RequestId 0 gives
            // account 0 and skips the data step.
            int kontoID = -id;
            if (id > 0)
            {
                // When no row has the ID, Find leaves the recordset at EOF. The account then
                // becomes 0, so no data is written for a missing order.
                rsAufträge.Find("ID", id.ToString());
                gefunden = !rsAufträge.EOF;
                kontoID = gefunden ? rsAufträge.GetLong("KontoID") : 0;
                if (!gefunden) Log.Add("  Auftrag nicht gefunden");
            }

            // Dispatch happens whatever the status, and most writers get the status to decide for
            // themselves. A code not listed here writes no data.
            if (kontoID > 0)
            {
                switch (kennung)
                {
                    case "HKSAL":
                    case "DKKKS":
                        ResultSAL(ReqNr, kontoID, status);
                        break;
                    case "HKKAZ":
                    case "HKKAN":
                        ResultKAZ(ReqNr, kontoID, status, id);
                        break;
                    case "HKCAZ":
                        ResultCAZ(ReqNr, kontoID, status);
                        break;
                    case "DKKKU":
                        ResultKKU(ReqNr, kontoID, status);
                        break;
                    case "DKBUM":
                        ResultBUM(ReqNr, kontoID, status);
                        break;
                    case "HKCDB":
                        ResultCDB(ReqNr, kontoID, status);
                        break;
                    case "HKCSB":
                        ResultCSB(ReqNr, kontoID, status);
                        break;
                    case "HKDBS":
                        ResultDBS(ReqNr, kontoID, status);
                        break;
                    case "HKCMB":
                    case "HKBMB":
                    case "HKDMB":
                        ResultSepaSammelBestand(kennung, ReqNr, kontoID, status);
                        break;
                    case "HKSLB":
                        ResultSLB(ReqNr, kontoID, status);
                        break;
                    case "HKTSB":
                        ResultTSB(ReqNr, kontoID, status);
                        break;
                    case "HKBAZ":
                    case "DKBAZ":
                        ResultBAZ(ReqNr, kontoID, status);
                        break;
                    case "HKWPD":
                        ResultWPD(ReqNr, kontoID);
                        break;
                    case "HKWPO":
                        // HKWPO needs the order's Memo, which exists only when the row was found.
                        if (gefunden) ResultWPO(id, ReqNr, kontoID, rsAufträge.GetValue("Memo"));
                        break;
                    case "HKWPK":
                        ResultWPK(ReqNr, kontoID);
                        break;
                    case "HKWSD":
                        ResultWSD(ReqNr, kontoID);
                        break;
                    case "HKOAN":
                        ResultOAN(ReqNr, kontoID);
                        break;
                    case "HKWSO":
                        ResultWSO(ReqNr, kontoID);
                        break;
                }
            }

            // Only a found row is updated. A request with a negative ID has only its data written
            // above.
            if (gefunden)
            {
                if (ok)
                {
                    // Only transfer codes from Ueberweisungen are remembered as open transactions
                    // until they are booked.
                    if (Ueberweisungen.Contains(kennung)) AddToOffen(kontoID, kennung, rsAufträge);
                    ResultBestand(kennung, rsAufträge);
                    // For statement requests, AuszugSetNext runs with the order row and the
                    // account.
                    if (kennung == "HKEKA" || kennung == "HKEKP" || kennung == "HKKAU") AuszugSetNext(rsAufträge, kontoID);
                    // Batch follow-up runs only if the order belongs to a batch (SammelID above 0)
                    // and the code is a SEPA batch code.
                    int sammelID = rsAufträge.GetLong("SammelID");
                    if (sammelID > 0 && clsSammel.KennungIsSEPASammel(kennung))
                    {
                        clsSammel.SammelNachSend(sammelID);
                        clsSammel.MultiPayNachSend(sammelID);
                    }
                    // Status and ErrText are set after SetAuftragAsSent, so these values are the
                    // ones left in the row: status 4 and the bank's messages.
                    clsDb.SetAuftragAsSent(rsAufträge);
                    rsAufträge.SetLong("Status", (int)SendContext.statSent);
                    rsAufträge.SetValue("ErrText", r.Meldungen.Trim());
                    // ContinueSendFreischalt and CheckPay read this flag to learn that the payment
                    // went through.
                    if (clsFreischalt.IsFreischaltung) clsFreischalt.Success = true;
                }
                else if (status != HbStatus.HbUnsent)
                {
                    // A request that was never sent (HbUnsent) skips this branch, so its row keeps
                    // the run's status. If the request has no messages or no code, the dialog's
                    // overall error is used instead. For example, r.Code 0 with Fehler.Code 9800
                    // records 9800.
                    string text = r.Meldungen.Trim() != "" ? r.Meldungen.Trim() : Global.Hb.Fehler.Text;
                    SetzeAuftragsStatus(rsAufträge, id, r.Code > 0 ? r.Code : Global.Hb.Fehler.Code, text);
                }
            }

            if (!ok)
            {
                // ErrorsToShow is only ever set here, never cleared, so over several calls it
                // stays true once any request has failed.
                ErrorsToShow = true;
                Log.Add("  " + HbciSegmente.GetSegmentText(kennung) + ": " + (r.Meldungen.Trim() != "" ? r.Meldungen.Trim() : "nicht ausgeführt"));
            }
            return ok;
        }

        /// <summary>
        /// Die Kreditinstitutsmeldungen (HIKIM) des letzten Dialogs: Betreff und Text ins Protokoll
        /// und als Hinweis an den Benutzer.
        /// </summary>
        static void HbCheckKIM(int BankID)
        {
            if (Global.Hb == null || Global.Hb.Dialog == null) return;
            // Every order of the dialog is scanned, and orders without an answer message are
            // skipped.
            foreach (MibelixHbciAuftrag a in Global.Hb.Dialog.Auftraege)
            {
                if (a.AntwortNachricht == null) continue;
                foreach (MibelixSegment kim in a.AntwortNachricht.Segmente.Where(s => s.Kennung == "HIKIM"))
                {
                    // Element 1 is the subject and element 2 the text. A missing element gives an
                    // empty string instead of an index error.
                    string betreff = kim.Elemente.Count > 1 ? kim.Elemente[1].Value : "";
                    string text = kim.Elemente.Count > 2 ? kim.Elemente[2].Value : "";
                    Log.Out("Mitteilung der Bank: " + betreff);
                    Log.Out(text);
                    MibelixOption.Warnung(text, "Mitteilung der Bank: " + betreff);
                }
            }
        }

        /// <summary>
        /// Die Rückmeldungen der Dialoginitialisierung: Hinweise (3xxx) ins Protokoll; verlangt die
        /// Bank eine PIN-Änderung (3932), wird sie nach dem Senden angeboten (Global.LastErrorCode).
        /// </summary>
        static void CheckDlgInitRueckmeldungen(int BankNr)
        {
            if (Global.Hb == null || Global.Hb.Dialog == null || Global.Hb.Dialog.Auftraege.Count == 0) return;
            // The first order of the dialog is the dialog initialisation, whose status segments
            // hold these return codes.
            MibelixHbciAuftrag init = Global.Hb.Dialog.Auftraege[0];
            foreach (MibelixStatusElement e in init.StatusSegmente.SelectMany(s => s.StatusElemente))
            {
                // Only codes from 3000 to 3999 are logged, except 3920. A 3932 is additionally
                // left in LastErrorCode so that a PIN change can be offered after sending.
                if (e.IntCode >= 3000 && e.IntCode < 4000 && e.IntCode != 3920)
                {
                    Log.Add("Dialoginitialisierung (Bank " + BankNr + "): " + e.Code + " " + e.Text);
                    if (e.IntCode == 3932) Global.LastErrorCode = 3932;
                }
            }
        }

        /// <summary>
        /// Lehnt die Bank eine TAN ab (9941), ist der TAN-Generator oft nicht mehr synchron: Hinweis,
        /// dass TAN-pflichtige Aufträge erst nach der Synchronisierung wieder gehen.
        /// </summary>
        static void CheckTANSync(int BankNr)
        {
            // The dialog's overall error is checked first. The requests are then scanned from
            // index 1 to RequestCount and the loop stops at the first 9941.
            bool abgelehnt = Global.Hb.Fehler.Code == 9941;
            for (int i = 1; i <= Global.Hb.RequestCount() && !abgelehnt; i++)
            {
                abgelehnt = Global.Hb.Request[i].Code == 9941;
            }
            if (!abgelehnt) return;
            Log.Out("Die Bank hat die TAN abgelehnt.");
            MibelixOption.Warnung("Die Bank hat die TAN abgelehnt. Wenn Ihr TAN-Generator nicht mehr synchron ist, synchronisieren Sie ihn bitte "
                + "(TAN-Medien abrufen, TAN-Generator synchronisieren) und senden die Aufträge dann erneut.", "TAN abgelehnt");
        }

        /// <summary>Schreibt die Umsätze der letzten Antwort (Global.Hb.Umsatz) in die Datenbank; SaldoWert ist der Schlusssaldo.</summary>
        static void pWriteUmsToDb(int KontoID, string SaldoWert)
        {
            Log.Add("pWriteUmsToDb: " + Global.Hb.Umsatz.Umsaetze.Count + " Umsätze");
            // The transactions and the closing balance go to the database through the parser
            // writer, with ParserCallback for its feedback. The parser's log is then appended to
            // the send log.
            MibelixWriteToDB.WriteSSCToDatabase(KontoID, Global.Hb.Umsatz.Umsaetze, Global.Db, ParserCallback, SaldoWert);
            Log.AddParserLog();
        }
    }
}

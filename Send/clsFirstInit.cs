/*
 * Runs the first-time setup of an HBCI bank access and reports whether it worked. DoHbciFirstInit
 * stores the bank and the new-medium flag in static fields and opens the connection window with
 * ContinueFirstInit as its callback. That callback picks the PIN/TAN, chip-card or key-file path
 * from the static Zugang and repeats it while the user asks for a retry. Each key-based path
 * chains online dialogs in a fixed order: fetch bank keys, send customer keys, synchronise, then
 * fetch account data. All dialogs share one set of logging handlers.
 */
using System;
using System.Windows;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Misc;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Crypt;

namespace Mibelix.Syleno.Send
{
  /// <summary>
  /// All state lives in static fields, so only one setup can run at a time; a second call
  /// overwrites mBank, NeuesMedium and Result of the first.
  /// </summary>
  static class clsFirstInit
  {
    /// <summary>
    /// True while a new security file still has to be created. FirstInitDisk clears it once NewDisk
    /// succeeds, so a connection retry does not ask for the PIN again or create the file a second
    /// time.
    /// </summary>
    private static bool NeuesMedium;
    /// <summary>
    /// Set to true by DoHbciFirstInit and not reset anywhere in this class.
    /// </summary>
    public static bool IsInit;
    /// <summary>
    /// Outcome of the last setup path run by ContinueFirstInit; that method passes it to
    /// clsSend.SendOver, and DoHbciFirstInit returns it.
    /// </summary>
    private static bool Result;    
    private static HbElementTyp mFalschElement;
    /// <summary>
    /// Shared access data read by every dialog in this class; FirstInitDisk also writes the new
    /// file PIN into it.
    /// </summary>
    public static MibelixZugang Zugang = new MibelixZugang();
    /// <summary>
    /// Carries the bank from DoHbciFirstInit to the window callback, which takes no arguments.
    /// </summary>
    static clsBank mBank = null;
    /// <summary>
    /// Cleared at the start of each attempt; FirstInitPinTan reads it after the account-data fetch,
    /// and nothing in this class sets it to true.
    /// </summary>
    internal static bool NeueKonten = false;

    /// <summary>
    /// Resets the log and the shared fields, then hands control to the connection window with
    /// ContinueFirstInit as its callback. The return value is the Result field that the callback
    /// sets.
    /// </summary>
    public static bool DoHbciFirstInit(clsBank bank, bool bNeuesMedium, out HbElementTyp FalschElement)
    {      
      Log.Clear();
      NeuesMedium = bNeuesMedium;
      mBank = bank;              
      // Starts false, so if the callback never assigns Result, the setup counts as failed.
      Result = false;
      IsInit = true;
      // The fields set above must be in place before this call, because ContinueFirstInit reads
      // them and has no parameters.
      Global.ShowNewConnWin(new ConnWin.SendeFensterCallback(ContinueFirstInit));             
      NeuesMedium = bNeuesMedium;
      FalschElement = mFalschElement;
      Global.frmConn = null;

      return Result;
    }

    /// <summary>
    /// Callback of the connection window. Each loop pass resets the error code and NeueKonten, runs
    /// one setup path and asks clsSend.CheckAndAskConnRetry whether to repeat. After the loop, code
    /// 3932 leads to an offer to change the PIN, and the outcome goes to clsSend.SendOver.
    /// Exceptions are logged and shown, not rethrown.
    /// </summary>
    public static void ContinueFirstInit()
    {
      try
      {
        bool RetryEnd;

        do
        {
          // Reset on every attempt, so the 3932 check after the loop only sees a code set during
          // the last attempt.
          Global.LastErrorCode = 0;
          NeueKonten = false;
          Log.Out("--- Erst-Einrichtung ---");
          Global.Connected = true;

          // PinTan mode goes to FirstInitPinTan. Any other mode is split by medium: a chip card
          // goes to FirstInitChip, and every other medium to FirstInitDisk.
          if (Zugang.Modus == HbSecModus.PinTan)
          {
            // PIN-TAN Verfahren
            Result = FirstInitPinTan(mBank);
          }

          else
          {
            // RDH/RAH
            if (Zugang.Medium == HbMedium.Chipkarte)
            {
              Result = FirstInitChip(mBank);
            }

            else
            {
              Result = FirstInitDisk(mBank);
            }
          }

          // While this returns true the whole path reruns from the start; Result keeps the value
          // of the last run.
          RetryEnd = clsSend.CheckAndAskConnRetry();

        } while (RetryEnd);

        // Prüfung, ob PIN-Änderung gefordert wird-----------------
        if (Result)
        {
          // Only checked after a successful setup. The user can decline, and the outcome of
          // DoHbciAdmin does not change Result.
          if (Global.LastErrorCode == 3932)
          {
            if (MibelixOption.MsgBox("Für diesen Zugang ist eine PIN-Änderung nötig. Möchten Sie diese nun durchführen?","PIN-Änderung",MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
              // PIN-Änderung nötig
              MibelixHbciAdmin.AdminGV = "HKPAE";
              // DoHbciAdmin picks its transaction from the static AdminGV field, so AdminGV must
              // be set before this call.
              MibelixHbciAdmin.DoHbciAdmin();              
            }
          }
        }

        // Ende der Prüfung, ob PIN-Änderung gefordert wird----

        clsSend.SendOver(Result);

        if (Global.SendFinished)
          Global.frmConn.DoClose();
      }

      catch (Exception ex)
      {
        // Catching here keeps an exception from leaving the window callback; Result keeps whatever
        // value it had when the exception was thrown.
        Log.Add("FirstInit: Exception = " + ex.ToString());
        MessageBox.Show(ex.Message, "Send.FirstInit");
      }    
    }

    /// <summary>
    /// Setup for key-file media. With a new medium it first asks for a new file PIN, fetches the
    /// bank key length anonymously and creates the file. Then it fetches the bank keys, sends the
    /// customer keys (except RDH_1 when the BLZ's fourth character is '7'), synchronises and
    /// fetches the account data. A failed sync still returns true when keys were accepted in this
    /// run or the error holds 9320.
    /// </summary>
    private static bool FirstInitDisk(clsBank bank)
    {
      bool bresult = false;
      bool sendResult = false;
      HbciError error;
      bool doneHpbSendKeys = false;

      Log.Titel = "Kontoeinrichtung Datei";

      string sPIN;

      // erst mal Bankschlüssel holen
      if (NeuesMedium)
      {
        // bei neuem Medium muss zuerst die neue Datei erstellt werden !
        // daher muss zum zweiten Mal die PIN abgefragt werden
        if (!GetNewPin("PIN/Passwort für die neue Sicherheitsdatei ein", out sPIN))
        {
          Log.Add("GetNewPin = false");
          return false;
        }
        Zugang.PIN = sPIN;

        Log.Out("___Bankschlüssel holen - Länge bestimmen___");
        Log.Aktion("Bankschlüssel online holen");
        // Ordered before NewDisk, which reads Zugang.KeyLen when it creates the file.
        if (!SendAnonymBankKeys(bank, out error))
        {
          Log.Out("Fehler beim Abruf der Bankschlüssel");
          Log.Add(error.ToString());
          error.Show("Fehler beim Abruf der Bankschlüssel");
          return false;
        }

        Log.Aktion("Sicherheitsdatei erzeugen");
        Log.Out("Sicherheitsdatei erzeugen");
        Log.Out("Verfahren: " + Zugang.Verfahren + " / Schlüssel-Länge " + Zugang.KeyLen + " Bit");
        // NewDisk already shows its own message on failure, so nothing more is shown here.
        if (!NewDisk(out error))
        {
          return false;
        }
        // Cleared so a retry from ContinueFirstInit skips the PIN prompt and the file creation.
        NeuesMedium = false;
      }

      Log.Out("___Bankschlüssel holen___");
      Log.Aktion("Bankschlüssel online holen");
      MibelixSecMed secMed;
      // The secMed returned here is passed to every later dialog and to the INI-letter step in
      // SendKeys.
      if (SendGetBankKeys(bank, out error,out secMed))
      {
        if (ValidateBankKey())
        {
          // test if bank is Deutsche Bank
          var isDB = (Zugang.BLZ.Substring(3, 1) == "7");
          if (isDB)
          {
            Log.Add("  Deutsche Bank");
          }

          // The non-short-circuit & evaluates both sides. Since == binds tighter and both operands
          // are plain booleans, the result equals that of &&.
          if (Zugang.Modus == HbSecModus.RDH_1 & isDB)
          {
            // no keys for Deutsche Bank with RDH-1
            Log.Add("  Deutsche Bank RDH-1 - keine Schlüssel senden");
          }

          else
          {
            Log.Add("  Modus = " + Zugang.Modus);
            // bPrintIni takes its default of true, so the INI letter is offered. doneHpbSendKeys
            // reports whether the keys were accepted.
            if (!SendKeys(bank, out error,secMed,out doneHpbSendKeys))
            {
              return false;
            }
          }
          Log.Out("SendKeys = True");


          // erzeuge Synchronisationsnachricht
          Zugang.UPDVersion = 0;
          Log.Aktion("Synchronisierung");
          Global.ResetProgress();
          if (SendSync(bank, secMed, out error))
          {
            // auf Kreditinstituten, die UPD 5.0 unterstützen, müssen
            // die Kontendaten eh per HKUPD abgeholt werden, weil diese nie in
            // der HITAN enthalten sind

            if (!Zugang.UPDChanged)
            {
              Log.Aktion("Konto-Daten holen");
              // Only runs when Zugang.UPDChanged is false after the sync.
              if (SendParamsAktualisieren(bank, secMed, out error))
              {
                // alles ok, Dialog erfolgreich
                Log.Out("Sendevorgang erfolgreich beendet");
                bresult = true;
              }

              else
              {
                error.Show("Fehler beim Holen der Konto-Daten:");
              }
            }

            // bresult ends true whenever the synchronisation succeeded, whatever the account-data
            // fetch returned; a fetch failure is only shown to the user.
            bresult = true;
          }
          else
          {
            // A wrong user ID, BLZ or customer ID has already been reported by FalscheDaten, so
            // the method returns false without another message.
            if (FalscheDaten(error))
              return false;

            // Keys accepted during this run count as success even though the sync failed.
            if (doneHpbSendKeys)
            {
              bresult = true;
            }
            else
            {
              // sendResult marks that the sync error still has to be shown. It is cleared when the
              // user declines a resend, and it stays set for 9320 even though that case succeeds.
              sendResult = true;
              doneHpbSendKeys = false;

              // Codes 9310 and 9330 lead to an offer to resend the keys. The text is chosen by
              // whether 9310 is present, so when both codes occur, the 9310 text wins.
              if (error.Contains(9310) || error.Contains(9330))
              {
                string message = "";

                if (error.Contains(9310))
                  message = "Ihre Schlüssel sind beim Kreditinstitut noch nicht hinterlegt.";
                else
                  message = "Ihre Schlüssel sind beim Kreditinstitut gesperrt.";

                if (MibelixOption.MsgBox(message + System.Environment.NewLine + System.Environment.NewLine + "Möchten Sie Ihre Schlüssel jetzt nochmal an das Kreditinstitut schicken?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                  // After a resend, the SendKeys result is returned at once; the error display and
                  // any further sync are skipped.
                  if (SendKeys(bank, out error, secMed, out doneHpbSendKeys))
                  {
                    return true;
                  }
                  return false;
                }
                else
                {
                  sendResult = false;
                }
              }

              else if (error.Contains(9320))
              {
                // 9320 counts as success, yet the sync error is still shown because sendResult
                // remains true.
                bresult = true;
              }
            }

            if (sendResult)
            {
              error.Show("Fehler bei der Synchronisierung:");
            }
            
          }          
        }
      }

      else
      {
        // Without bank keys, all later steps are skipped and false is returned.
        error.Show("Fehler beim Holen der Bankschlüssel:");
      }

      return bresult;
    }

    /// <summary>
    /// Chip-card setup: decides whether customer keys are sent, then delegates to
    /// FirstInitChipSendKeys or FirstInitChipNoKeySend. RAH_7 never sends. RDH_1, RDH_9 and RAH_9
    /// do not send when the BLZ's fourth character is '7'. Every other case sends.
    /// </summary>
    private static bool FirstInitChip(clsBank bank)
    {
      bool bresult,bDoSendKeys,isDB;

      Log.Titel = "Kontoeinrichtung Chipkarte";
      Log.Add("FirstInitChip: Start");

      Log.Add("FirstInitChip: KundenID vor Init = " + Zugang.KundenID);
      Log.Add("FirstInitChip: Modus = " + Zugang.Modus);
      
      // ausnehmen von RAH-7 (keine Schlüssel senden)

      if (Zugang.Modus == HbSecModus.RAH_7)
      {
        bDoSendKeys = false;
        Log.Add("  RAH-7: keine Schlüssel senden");
      }
      else
      {
        // observe if Deutsche Bank - RDH-1 or RAH-9
        isDB = (Zugang.BLZ.Substring(3, 1) == "7");
        Log.Add("  BLZ = " + Zugang.BLZ + "  bDB = " + isDB);
        if (((Zugang.Modus == HbSecModus.RDH_1) || (Zugang.Modus == HbSecModus.RDH_9) || (Zugang.Modus == HbSecModus.RAH_9)) && isDB)
        {
          // dann nicht senden !!
          bDoSendKeys = false;
          Log.Add("  Deutsche Bank RDH-1/9 / RAH-9");
        }
        else
          bDoSendKeys = true;
      }

      Log.Add("FirstInitChip: DoSendKeys = " + bDoSendKeys);
      if (bDoSendKeys)
      {
        bresult = FirstInitChipSendKeys(bank);
      }
      else
      {
        bresult = FirstInitChipNoKeySend(bank);
      }

      Log.Add("FirstInitChip: result = " + bresult);
      

      return bresult;

    }

    /// <summary>
    /// Follows the key-sending sequence and fallback rules of FirstInitDisk, with two differences:
    /// the INI-letter prompt is off for RDH_10 and RDH_2, and account data is fetched after every
    /// successful sync.
    /// </summary>
    private static bool FirstInitChipSendKeys(clsBank bank)
    {
      bool bSendMode;
      HbciError error;
      bool bresult = false;
      string s;
      bool bSendResult = false;
      bool bKeysSent = false;
      Log.Add("FirstInitChipSendKeys: start");

      Log.Out("Bankschlüssel online holen");
      Log.Aktion("Bankschlüssel online holen");
      MibelixSecMed secMed;
      if (SendGetBankKeys(bank,out error,out secMed))
      {
        if (ValidateBankKey())
        {
          // bSendMode becomes SendKeys' bPrintIni argument: false for RDH_10 and RDH_2 skips the
          // INI-letter question, and every other mode asks it.
          if (Zugang.Modus == HbSecModus.RDH_10 || Zugang.Modus == HbSecModus.RDH_2)
            bSendMode = false;
          else
            bSendMode = true;

          if (!SendKeys(bank, out error,secMed,out bKeysSent, bSendMode))
          {
            Log.Add("SendKeys = false");
            return false;
          }

          // erzeuge Synchronisationsnachricht
          Zugang.UPDVersion = 0;
          Log.Aktion("Synchronisierung");
          Global.ResetProgress();

          if (SendSync(bank,secMed,out error))
          {
            Log.Aktion("Konto-Daten holen");
            if (SendParamsAktualisieren(bank, secMed, out error))
            {              
              Log.Out("Sendevorgang erfolgreich beendet");
              bresult = true;
            }
            else
            {
              error.Show("Fehler beim Holen der Konto-Daten:");
            }

            // As in FirstInitDisk, a successful sync alone makes the result true; an account-data
            // failure is only shown.
            bresult = true;
          }
          else
          {
            if (FalscheDaten(error))
              return false;

            if (bKeysSent)
              bresult = true;
            else
            {              
              bSendResult = true;
              bKeysSent = false;

              // Schlüssel wurden nicht gesendet, da nicht legitimiert
              if (error.Contains(9310) || error.Contains(9330))
              {
                // Sende Schlüssel nochmal !
                if (error.Contains(9310))
                  s = "Ihre Schlüssel sind beim Kreditinstitut noch nicht hinterlegt.";
                else
                  s = "Ihre Schlüssel sind beim Kreditinstitut gesperrt.";

                if(MibelixOption.MsgBox(s + System.Environment.NewLine + System.Environment.NewLine + "Möchten Sie Ihre Schlüssel jetzt nochmal an das Kreditinstitut schicken?",MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                  // A resend always offers the INI letter, whatever bSendMode was for the first
                  // send.
                  if (SendKeys(bank, out error, secMed, out bKeysSent, true))
                  {
                    return true;
                  }
                  return false;
                }
                else
                {
                  bSendResult = false;
                }
              }

              else if (error.Contains(9320))
              {
                // auch bei ungesendeten Schlüsseln bekommt man diese Message von einigen Banken ---
                bresult = true;
              }
            }

            if (bSendResult)
            {
              error.Show("Fehler bei der Synchronisierung:");  
            }
            
          }          
        }
      }

      else
      {                
        error.Show("Fehler beim Holen der Bankschlüssel:");
      }

      return bresult;


    }

    /// <summary>
    /// Chip-card path that sends no keys up front: it fetches the bank keys and synchronises, and
    /// no account-data fetch follows a successful sync. If the sync fails with 9310 or 9330, the
    /// user may still send keys, always with the INI-letter offer.
    /// </summary>
    private static bool FirstInitChipNoKeySend(clsBank bank)
    {
      HbciError error;
      bool bresult = false;
      Log.Add("FirstInitChipNoKeySend: start");

      Log.Out("Bankschlüssel online holen");
      Log.Aktion("Bankschlüssel online holen");

      string s;
      bool bSendResult,bKeysSent;
      MibelixSecMed secMed;
      if (SendGetBankKeys(bank, out error,out secMed))
      {
        if (ValidateBankKey())
        {
          // erzeuge Synchronisationsnachricht
          Zugang.UPDVersion = 0;
          Log.Aktion("Synchronisierung");
          Global.ResetProgress();
          if (SendSync(bank, secMed, out error))
          {
            bresult = true;
          }
          else
          {
            if (FalscheDaten(error))
              return false;

            // Unlike the other paths, a failed sync cannot be rescued by an earlier key send,
            // since none happened in this path.
            bSendResult = true;
            bKeysSent = false;

            // Schlüssel wurden anscheinend nicht gesendet, da nicht legitimiert
            if (error.Contains(9310) || error.Contains(9330))
            {
              // Sende Schlüssel nochmal ?
              if (error.Contains(9310))
                s = "Ihre Schlüssel sind beim Kreditinstitut noch nicht hinterlegt.";
              else
                s = "Ihre Schlüssel sind beim Kreditinstitut gesperrt.";

              if (MibelixOption.MsgBox(s + System.Environment.NewLine + System.Environment.NewLine + "Möchten Sie Ihre Schlüssel jetzt nochmal an das Kreditinstitut schicken?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
              {
                // Sende nochmal Schlüssel
                if (SendKeys(bank, out error,secMed,out bKeysSent,true))
                {
                  return true;
                }
                return false;
              }
              else
              {
                bSendResult = false;
              }
            }

            else if (error.Contains(9320))
            {
              // auch bei ungesendeten Schlüsseln bekommt man diese Message von einigen Banken
              bresult = true;
            }
            
            if (bSendResult)
            {
              error.Show("Fehler bei der Synchronisierung:");  
            }
            
          }         
        }
      }

      else // Fehler bei der Verbindung
      {
        error.Show("Fehler beim Holen der Bankschlüssel:");
      }

      return bresult;
    }

    /// <summary>
    /// PIN/TAN setup: no keys are involved, and secMed is null throughout. A successful sync may
    /// report 3932 and whether a TAN medium name is needed. CheckTANVerfahren must pass before the
    /// optional PIN change and the account-data fetch. A failed sync with 9955 leads to one more
    /// sync, and other failures are shown unless FalscheDaten handled them.
    /// </summary>
    private static bool FirstInitPinTan(clsBank bank)
    {
      bool bresult = false;
      bool needPinChange = false;
      HbciError error;
      
      Log.Add("FirstInitPinTan: Start");
      Log.Titel = "Kontoeinrichtung PIN/TAN";

      Log.Aktion("Synchronisierung");
      bool needTANBezeichnung;
      // needTANBezeichnung comes from the BPD of this sync dialog; see NeedTANBezeichnung.
      if (SendSync(bank, null, out error,out needTANBezeichnung))
      {
        Log.Out("Synchronisierung erfolgreich beendet");

        // The error object is inspected even after a successful sync; a 3932 entry in it leads to
        // the PIN change below.
        if (error.Contains(3932))
        {
          Log.Add("PIN-Änderung erforderlich (3932)");
          needPinChange = true;
        }

        // first of all showing TANVerfahren-page if TANVerfahren was not set !

        if (CheckTANVerfahren(needTANBezeichnung))
        {

          // A failed PIN change is only logged; setup continues with the account-data fetch.
          if (needPinChange)
          {
            if (!DoChangePin())
            {
              Log.Add("Fehler bei DoChangePIN");
            }
          }

          Log.Aktion("Konto-Daten holen");
          if (SendParamsAktualisieren(bank, null, out error))
          {
            Log.Out("Sendevorgang erfolgreich beendet");
            bresult = true;

            // Success is kept even while NeueKonten is still false; the user only gets a hint.
            if (!NeueKonten)
            {
              System.Windows.MessageBox.Show("Der Zugang wurde erfolgreich eingerichtet. Das Institut hat aber keine Konten übermittelt." + System.Environment.NewLine + "Dies liegt in der Regel an falschen Zugangsdaten. Bitte prüfen Sie Ihre Daten und fragen Sie beim Institut nach.", "Einrichtung");
            }
          }
          else
          {
            error.Show("Fehler beim Holen der Konto-Daten:");
          }
        }
        else
        {
          //Haben nichts übertragen !
        }
      }
      
      else if (error.Contains(9955))   // TAN-Verfahren mit TAN-Liste nicht zulässig
      {
        // The message names Zugang.TANVerfahren as the method now in use. OK repeats the sync once
        // and no account-data fetch follows; Cancel leaves bresult false.
        if (MibelixOption.MsgBox("Das gewählte TAN-Verfahren ist nicht zulässig." + System.Environment.NewLine + "Es wurde automatisch folgendes TAN-Verfahren gewählt:" + Zugang.TANVerfahren + System.Environment.NewLine + "Der Online-Vorgang wird nun erneut durchgeführt.",MessageBoxButton.OKCancel) == MessageBoxResult.OK)
        {
          if (SendSync(bank, null, out error))
          {
            Log.Out("Sendevorgang erfolgreich beendet");
            bresult = true;
          }
          else if (!FalscheDaten(error))
          {
            error.Show("Fehler bei der Synchronisierung:");
          }
        }       
        
      }

      else if (!FalscheDaten(error))
      {
        error.Show("Fehler bei der Synchronisierung:");
      }

      return bresult;
    }

    /// <summary>
    /// Sends the customer keys with a MibelixDialogSendKeys dialog. Afterwards the INI letter is
    /// offered if bPrintIni is set, and after a failed send the user decides whether to go on to
    /// the sync. Returns false only for wrong user data or when the user declines the sync, so a
    /// failed send alone still returns true.
    /// </summary>
    private static bool SendKeys(clsBank bank, out HbciError error,MibelixSecMed secMed,out bool KeysSent,bool bPrintIni = true)
    {
      bool bresult = false;
      Log.Add("SendKeys Start with bPrintIni = " + bPrintIni);
      KeysSent = false;

      Log.Out("___Kundenschlüssel senden___");
      Log.Aktion("Kundenschlüssel senden");

      error = null;      

      MibelixDialogSendKeys dialog = new MibelixDialogSendKeys(Zugang,secMed);
      dialog.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
      dialog.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
      dialog.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);

      dialog.Send();
      error = dialog.Error;
      Log.Add("SendKeys Status = " + dialog.Status);

      // Relies on the enum order: Warning and every status ranked above it count as success.
      if (dialog.Status >= MibelixHbciStatus.Warning)
      {
        KeysSent = true;
        // For key files, the WriteKeyLen call passes an empty CardNr and a profile of -1, so only
        // KeyLen changes in the bank record.
        if (Zugang.Medium == HbMedium.DateiSicherung)
        {
          // Schreibe die Schlüssellänge in die Datei
          WriteKeyLen(Zugang.KeyLen,"",-1);          
        }

        bresult = true;
      }

      else
      {
        // Fehler Schluessel senden
        Log.Out("Fehler beim Schlüssel senden");

        // With no response entries, the failure is neither checked by FalscheDaten nor shown; the
        // flow goes straight on to the INI letter and the sync question.
        if (error.Count > 0) 
          // Rückmeldungen existieren!
        {
          Log.Out("Rückmeldungen existieren"); 

          if (FalscheDaten(error))
          {
            Log.Out("SendKeys = False (FD)");
            return false;
          }
          else
          {
            error.Show("Die Schlüssel konnten nicht gesendet werden. Eventuell wurden sie schon gesendet.");

          }

        }       

      }

      // The INI letter is offered even after a failed send, as long as FalscheDaten did not end
      // the method.
      if (bPrintIni)
      {
        Log.Add("SendKeys PrintIni");
        // jetzt den IniBrief erzeugen
        if (MessageBox.Show("Möchten Sie jetzt den INI-Brief für Ihre Schlüssel erzeugen und drucken?" + System.Environment.NewLine + "Sie müssen den INI-Brief einmal an Ihr Institut schicken, damit die Schlüssel freigeschaltet werden.", "INI-Brief", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          Log.Add("SendKeys PrintIni = yes");
          // With a null secMed the user answered yes but no letter is produced; this is only
          // logged.
          if (secMed == null)
          { 
            Log.Add("secMed == null !"); 
          }
          else
          {

            if (Zugang.Medium == HbMedium.DateiSicherung)
            {
              Log.Add("SendKeys Disk.IniBrief");
              secMed.Disk.IniBrief();
            }
            else if (Zugang.Medium == HbMedium.Chipkarte)
            {
              // The card login must succeed first; if it fails, no letter is produced and nothing
              // is shown here.
              if (secMed.Chip.Login(true))
              {
                Log.Add("SendKeys PrintIni Chip");
                secMed.Chip.IniBrief();                
              }
            }
          }
        }
      }

      // Only asked after a failed send. No returns false, which makes every caller stop before
      // synchronising.
      if (!bresult)
      {
        if (MibelixOption.MsgBox("Möchten Sie jetzt versuchen, eine Synchronisierung zu senden?", "Synchronisierung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
        {
          Log.Out("SendKeys = False (User Exit)");
          return false;
        }        
      }
      
      return true;
    }   

    /// <summary>
    /// Maps the error's ErrorElement to a message for a wrong user ID, BLZ (BankKey) or customer ID
    /// and returns true for these three. Any other element returns false with no message. Callers
    /// treat true as a signal to stop and skip their own error display.
    /// </summary>
    private static bool FalscheDaten(HbciError error)
    {
      switch (error.ErrorElement)
      {
        case HbElementTyp.Benutzerkennung:
          MibelixOption.MsgBox("Die Benutzerkennung ist falsch! Bitte korrigieren Sie diese!");

          return true;

        case HbElementTyp.BankKey:
          MibelixOption.MsgBox("Die Bankleitzahl ist falsch! Bitte korrigieren Sie diese!");

          return true;

        case HbElementTyp.Kundenid:
          MibelixOption.MsgBox("Die Kunden-Id ist falsch! Bitte korrigieren Sie diese!");

          return true;
      }

      return false;
    }

    public static bool ValidateBankKey()
    {
      Log.Add("ValidateBankKey = true");
      return true;
    }

    /// <summary>
    /// Updates the bank record found by Global.BankId, not by any parameter, so Global.BankId must
    /// name the bank being set up. KeyLen is written whenever the record is found. CardNr and
    /// NeuesProfil are written only when they differ from their defaults of "" and -1; for example,
    /// WriteKeyLen(2048) changes KeyLen only. Without a matching record nothing is written, and
    /// only a log line results.
    /// </summary>
    public static void WriteKeyLen(int KeyLen, string CardNr = "", int NeuesProfil = -1)
    {
      RecordSet RecSet = new RecordSet();

      Log.Add("WriteKeyLen - Start");
      if (clsDb.SucheBankByID(Global.BankId, RecSet))
      {
        Log.Add("WriteKeyLen - Bank gefunden - Bank = " + RecSet.GetValue("Bankleitzahl") + "/" + RecSet.GetValue("BankName"));
        Log.Add("WriteKeyLen - KeyLen = " + KeyLen);
        RecSet.SetLong("KeyLen", KeyLen);
        if (NeuesProfil > -1)
        {
          Log.Add("WriteKeyLen - Neues Profil in DB = " + NeuesProfil.ToString());
          RecSet.SetLong("Sicherheitsmodus", NeuesProfil);
        }
        if (CardNr != "")
        {
          Log.Add("WriteKeyLen - CardNr=" + CardNr);
          RecSet.SetValue("SicherheitsDatei", CardNr);
        }
        Log.Add("WriteKeyLen - Update");
        RecSet.Update();
        RecSet.Close();
      }
      else
        Log.Add("WriteKeyLen - Bank nicht gefunden! - BankID = " + Global.BankId);

      Log.Add("WriteKeyLen - End");

    }

    /// <summary>
    /// Loads the stored BPD for the access's BLZ and HBCI version and lets
    /// clsParamsNeu.CheckTANVerf decide. A false result makes FirstInitPinTan skip the PIN change
    /// and the account-data fetch.
    /// </summary>
    private static bool CheckTANVerfahren(bool needTANBezeichnung)
    {
      bool bRetVal = false;
      bool bresult = true;

      Log.Add("CheckTANVerfahren: start");

      MibelixBPD dlgBPD = new MibelixBPD();
      dlgBPD.Load(Zugang.BLZ, Zugang.HbciVersion);

      return clsParamsNeu.CheckTANVerf(Zugang, dlgBPD, mBank, true);
    }

    private static bool GetTANVerf()
    {
      return true;
    }

    /// <summary>
    /// True only when bpd has a TAN method for verf whose AnzAktTANMedien exceeds 1 and whose
    /// BezTANMediumErf is set. For example, AnzAktTANMedien 1 gives false whatever BezTANMediumErf
    /// says, and an unknown verf also gives false.
    /// </summary>
    private static bool NeedTANBezeichnung(MibelixBPD bpd, string verf)
    {
      MibelixTANVerfahren dlgTAN = bpd.TANVerfByNumber(verf);

      if (dlgTAN != null)
      {
        if (dlgTAN.AnzAktTANMedien > 1 && dlgTAN.BezTANMediumErf)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Asks twice for a new online PIN through GetNewPin and sends it with a
    /// MibelixDialogPinAendern dialog; returns true when the status reaches Warning. Cancelling the
    /// PIN entry returns false without contacting the bank.
    /// </summary>
    private static bool DoChangePin()
    {
      HbciError error;
      bool bResult = false;

      string neuPIN;
      if (GetNewPin("neue Online-PIN", out neuPIN))
      {
        Log.Aktion("PIN-Änderung durchführen");
        Log.Aktion("Online PIN-Änderung");

        MibelixDialogPinAendern dialog = new MibelixDialogPinAendern(Zugang);
        dialog.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
        dialog.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
        dialog.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);

        dialog.Send(neuPIN);
        error = dialog.Error;

        if (dialog.Status >= MibelixHbciStatus.Warning)
        {
          Log.Out("PIN-Änderung erfolgreich");
          bResult = true;
        }
        else
        {
          Log.Add("DoChangePin: SendAdmin = false");

          error.Show("Fehler bei der PIN-Änderung:");
        }
      }

      return bResult;
    }

    /// <summary>
    /// Overload for callers that do not need the TAN-medium flag.
    /// </summary>
    private static bool SendSync(clsBank Bank,MibelixSecMed secMed,out HbciError error)
    {
      bool bDummy;
      return SendSync(Bank, secMed, out error,out bDummy);
    }
      
    /// <summary>
    /// Runs one sync dialog. Only when the status is at least Warning are the received parameters
    /// passed to clsParamsNeu.CheckParamUpdate. For PIN/TAN access needTANBez is taken from the
    /// dialog's BPD and the current TAN method; otherwise it is false. The dialog's error is
    /// returned on success too, so callers can read codes such as 3932 from it.
    /// </summary>
    private static bool SendSync(clsBank Bank,MibelixSecMed secMed, out HbciError error, out bool needTANBez)
    {
      error = null;

      Log.Add("FirstInit: Sync");

      MibelixDialogSync dialog = new MibelixDialogSync(Zugang,secMed);
      dialog.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
      dialog.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
      dialog.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);

      dialog.Send();

      Log.Add("FirstInit: Status = " + dialog.Status);
      error = dialog.Error;

      if (dialog.Status >= MibelixHbciStatus.Warning)
      {
        clsParamsNeu.CheckParamUpdate(dialog, Bank,true);
      }      
      
      if (Zugang.IsPinTan)
      {
        needTANBez = NeedTANBezeichnung(dialog.Bpd, Zugang.TANVerfahren);
      }      
      else
      {
        needTANBez = false;
      }

      if (dialog.Status >= MibelixHbciStatus.Warning)
        return true;

      else
      {
        Log.Out("Fehler bei Synchronisierung");
        return false;
      }
    }
  
    /// <summary>
    /// Fetches the account and parameter data. Unlike the sync, this dialog can ask for a TAN and
    /// follow a decoupled status through clsTANNeu, so those events are wired as well.
    /// clsParamsNeu.CheckParamUpdate runs whatever the status was.
    /// </summary>
    private static bool SendParamsAktualisieren(clsBank Bank,MibelixSecMed secMed,out HbciError error)
    {
      error = null;

      Log.Add("FirstInit: Params");

      MibelixDialogParams Dialog = new MibelixDialogParams(Zugang,secMed);
      Dialog.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
      Dialog.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
      Dialog.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);
      Dialog.EnterTAN += new MibelixDialogBase.EnterTANEventHandler(clsTANNeu.DlgEnterTAN);
      Dialog.DecoupledStatus += new MibelixDialogBase.DecoupledStatusEventHandler(clsTANNeu.DecoupledStatusCallback);
      // The static event is attached only around Send and removed afterwards, so later status
      // queries do not reach this finished dialog.
      clsTANNeu.DecoupledCheckStatusEvent += new clsTANNeu.DecoupledCheckStatusOnlineDelegate(Dialog.DecoupledSendStatusAbfrage);
      Dialog.Send();

      error = Dialog.Error;
      clsParamsNeu.CheckParamUpdate(Dialog, Bank,true);
      // Removing with a new delegate works because delegates to the same method on the same
      // instance compare equal.
      clsTANNeu.DecoupledCheckStatusEvent -= new clsTANNeu.DecoupledCheckStatusOnlineDelegate(Dialog.DecoupledSendStatusAbfrage);
      if (Dialog.Status >= MibelixHbciStatus.Warning)
      {
        return true;
      }

      else
      {
        return false;
      }

    }

    /// <summary>
    /// Runs a MibelixDialogBankKeysLength dialog with Zugang alone and no security medium. It is
    /// called only from FirstInitDisk, before the new file exists.
    /// </summary>
    private static bool SendAnonymBankKeys(clsBank Bank ,out HbciError error)
    {
      error = null;

      Log.Add("DoHbciAdmin: AnonymBankKeys");
      MibelixDialogBankKeysLength Dialog = new MibelixDialogBankKeysLength(Zugang);
      Dialog.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
      Dialog.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
      Dialog.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);

      Dialog.Send();
      error = Dialog.Error;

      if (Dialog.Status >= MibelixHbciStatus.Warning)
      {
        return true;
      }

      else 
      {
        return false;
      }
    }

    /// <summary>
    /// Fetches the bank keys. secMed is read from the dialog before the status check, so it is
    /// handed out even when the fetch fails. The log line reads error.Count, so the dialog's Error
    /// must be set here.
    /// </summary>
    private static bool SendGetBankKeys(clsBank Bank, out HbciError error,out MibelixSecMed secMed)
    {
      error = null;

      Log.Add("SendGetBankKeys: Start");
      MibelixDialogBankKeys Dialog = new MibelixDialogBankKeys(Zugang);
      Dialog.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
      Dialog.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
      Dialog.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);

      Dialog.Send();
      secMed = Dialog.SecMed;

      Log.Add("SendGetBankKeys: Status = " + Dialog.Status);
      error = Dialog.Error;
      Log.Add("SendGetBankKeys: Error.Count = " + error.Count);

      if (Dialog.Status >= MibelixHbciStatus.Warning)
      {
        return true;
      }

      else 
      {
        return false;
      }
    }

    /// <summary>
    /// Finished handler shared by every dialog here: it appends the dialog's HBCI log and sets
    /// Global.Result from its status, so Global.Result reflects the last dialog to finish. Casting
    /// a null sender yields null, which is skipped.
    /// </summary>
    private static void Dlg_Finished(object dialog)
    {
      MibelixDialogBase dlg = (MibelixDialogBase)dialog;

      if (dlg != null)
      {     
        Log.HbciLogAdd(dlg.GetLog());

        if (dlg.Status >= MibelixHbciStatus.Warning)
        {                    
          Global.Result = true;
        }
        else 
        {                    
          Global.Result = false;
        }   
      }
    }

    /// <summary>
    /// Socket errors only reach the status line; the dialog's Status still decides the outcome.
    /// </summary>
    private static void Dlg_SocketFehler(string source, string description)
    {
      Log.Status("SocketFehler: " + description);
    }

    /// <summary>
    /// Progress text from any dialog goes to the visible output log.
    /// </summary>
    private static void Dlg_ShowInfo(string sInfo)
    {
      Log.Out(sInfo);
    }

    /// <summary>
    /// Creates a new security file from Zugang. It sets the file version for RAH_11, RAH_12_PLUS
    /// and RDH_2, leaving other modes with SecVersion as the constructor set it. It then copies
    /// PIN, user ID, file name, key length and BLZ and calls Disk.NewDisk(false). On failure the
    /// medium's error text is logged and shown. The error returned is a fresh HbciError in every
    /// case.
    /// </summary>
    private static bool NewDisk(out HbciError error)
    {
      Log.Out(Zugang.Sicherheitsdatei);

      error = new HbciError();
      MibelixSecMed secMed = new MibelixSecMed();

      // set VERSION !!
      if (Zugang.Modus == HbSecModus.RAH_11)
        secMed.User.SecVersion = eVersion.RandSec_V13;
      else if (Zugang.Modus == HbSecModus.RAH_12_PLUS)
        secMed.User.SecVersion = eVersion.RandSec_V32;
      else if (Zugang.Modus == HbSecModus.RDH_2)
        secMed.User.SecVersion = eVersion.RandSec_V6;

      secMed.User.MediumPIN = Zugang.PIN;
      secMed.User.Benutzerkennung = Zugang.Benutzerkennung;
      secMed.User.DiskFileName = Zugang.Sicherheitsdatei;
      secMed.User.KeyLen = Zugang.KeyLen;
      secMed.User.BLZ = Zugang.BLZ;

      bool bResult = secMed.Disk.NewDisk(false);
      if (!bResult)
      {
        Log.Out("Fehler beim Anlegen der neuen Datei"); Log.Add(secMed.Error.ErrorAsString);
        System.Windows.MessageBox.Show("Fehler beim Anlegen der neuen Sicherheitsdatei:" + System.Environment.NewLine + secMed.Error.ErrorAsString, "Neue Datei");

      }

      return bResult;
    }

    /// ----------------------------------------------
    /// <summary> Holt eine neue PIN fuer die Datei </summary>
    /// <param name="text">Text im Dialog</param>
    /// <returns> pin = PIN </returns>
    /// -----------------------------------------------
    private static bool GetNewPin(string text, out string pin)
    {
      Log.Add("GetNewPin");
      
      // Loops until both entries match, then returns true. Cancelling either prompt returns false.
      // After a mismatch the user is asked whether to try again: Yes restarts both prompts, No
      // returns false.
      while (true)
      {       
        if (Global.GetNewPIN(Zugang, "Bitte geben Sie " + text, out pin))
        {
          string wdhpin;

          if (Global.GetNewPIN(Zugang, "Bitte geben Sie zur Kontrolle erneut " + text, out wdhpin))
          {
            if (pin == wdhpin)
              return true;

            else
            {
              if (MessageBox.Show("Die eingegebenen PINs waren nicht identisch. Möchten Sie diese erneut eingeben?", "Neue PIN/Passwort vergeben", MessageBoxButton.YesNo) == MessageBoxResult.No)
              {
                Log.Add("PIN nicht identisch");
                return false;
              }
            }
          }
          else
            return false;
        }
        else
          return false;
      }
      
    } // GetNewPIN              
  }
}

/*
 * Holds the shared state of a send run in one static class: the HBCI objects, database connection,
 * list of banks, progress counters, error codes and flags. ShowNewConnWin sets the mode flags on
 * other classes and opens a new ConnWin. Callback receives typed events and sends each one to
 * progress, the log, a TAN dialog, key-generation dots or a PIN prompt. SetProgress turns the
 * progress of the current bank into overall progress across BankSend and passes it to the window
 * and clsEvents. SetAdminObjects fills BankId, Db and BankSend with a single bank, and the PIN
 * prompts and SetProgress read these values.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using TorroTo;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Procs;
using HbSecModus = Mibelix.Syleno.Procs.HbSecModus;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Send
{
    static partial class Global
    {
        // ##########################################################
        //
        // ErrorCodes
        //
        //  20912 => Neue URL vorhanden
        //  19999 => Internet Verbindung nicht Moeglich
        //
        // Ende
        // ##########################################################

        // ##########################################################
        // Enums
        // ##########################################################
        public enum eSendModus
        {
            /// <summary>
            /// ShowNewConnWin maps FirstInit, Freischalt and HbciAdmin each to exactly one of three
            /// static mode flags. Normal leaves those flags as they were and is the only mode whose
            /// window is shown modelessly.
            /// </summary>
            FirstInit = 0,
            Freischalt = 1,
            HbciAdmin = 2,
            Normal = 3
        }

        // #########################################################################
        //
        // Konstanten
        //
        //  Codes für die verschiedenen Callback-Funktionen
        //
        // #########################################################################

        //  Beschreibung der Argumente:
        //
        //      Art:    Gibt die Art des Meldungstyps wieder (vgl. CB_TYP_*).
        //      Val:    Ganzzahliger Wert (z.B. für Prozentangaben)
        //      Text:   Gibt die auszugebende Meldung wieder

        const int CB_TYP_TEXT = 1;
        /// <summary>
        /// Callback compares Art against these codes. The text, TAN1, TANALT and TANNEU codes have
        /// no branch of their own, so they reach the final else and their Text is written to the
        /// log.
        /// </summary>
        const int CB_TYP_PROGRESS = 2;
        const int CB_TYP_STATUS = 3;
        const int CB_TYP_AKTION = 4;
        const int CB_TYP_TAN2 = 5;
        const int CB_TYP_TAN1 = 6;
        const int CB_TYP_TANALT = 7;
        const int CB_TYP_TANNEU = 8;
        const int CB_TYP_TANOPT = 10;
        const int CB_TYP_TANPHOTO = 12;
        const int CB_TYP_TAN_QR = 13;
        const int CB_TYP_TANCHUSB = 15;
        const int CB_TYP_TAN_DEC_START = 17;
        const int CB_TYP_TAN_DEC_STATUS = 18;
        const int CB_TYP_KEYGEN = 30;
        const int CB_TYP_PIN = 40;
        public const int ERR_NEW_URL = 20912;
        public const int ERR_NEW_BPD_URL = 19998;
        public const int ERR_SOCKET = 19999;

        /// <summary>
        /// Refers to the most recently created ConnWin; SetProgress checks it for null before
        /// updating it.
        /// </summary>
        public static ConnWin frmConn;
        public static TorroTo.MibelixHbci Hb;
        public static MibelixKonten Konten;
        public static MibelixComm Comm;
        public static Connection Db;
        public static bool SaldenAutom;
        public static bool UmsAutom;

        public static string LogFileName;
        public static Boolean ErrorsToShow;
        public static Boolean Connected = false;

        /// <summary>
        /// Fortschritt is the progress of the current bank and GesamtFortschritt is the overall
        /// progress, both in percent; ResetProgress zeroes only these two. lastKeyProgress
        /// remembers the last dot count of key generation so the log row is rewritten only when
        /// that count changes.
        /// </summary>
        static int Fortschritt = 0;
        static int GesamtFortschritt = 0;
        static int lastKeyProgress = 0;
        public static bool AbortSend = false;

        public static bool SendFinished = false;
        public static bool HbciAddMedium;
        public static HbSecModus Modus;
        public static int BankId = 0;
        public static int BankFlags = 0;
        public static bool Result = false;

        /// <summary>
        /// Count and Active of this list drive the overall progress in SetProgress. SetAdminObjects
        /// replaces it with a one-bank list, and ClearGlobalObjects sets it to null.
        /// </summary>
        public static colBanken BankSend;
        public static int GesamtAuftr = 0;
        public static int GesamtSuccess = 0;

        public static int LastErrorCode = 0;
        public static string LastErrorText;

        public static colBanken XBankPins = new colBanken();
        public static HbSecModus NeuesProfil;
        public static string ProfilCardNr;

        public static int AktivKontoId = 0;
        public static int AktivKontoId2 = 0;

        public static Dictionary<int, string> MT940Results = new Dictionary<int, string>();

        public static bool EbicsOrderSent = false;

        public static Window Owner { get; set; }
        public static bool IsActiveX = false;
        public static bool Sent { get; set; }

        /// <summary>
        /// Returns the ProductVersion from the file version resource of the file behind the
        /// executing assembly's Location, not the AssemblyVersion.
        /// </summary>
        public static string DllVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
            return fvi.ProductVersion;
        }

        /// <summary>
        /// bNurAbruf is only passed on to the window's NurAbruf property.
        /// </summary>
        public static void ShowNewConnWin(eSendModus modus, bool bNurAbruf = false)
        {
            if (modus == eSendModus.FirstInit)
            {
                clsFirstInit.IsInit = true;
                MibelixHbciAdmin.IsAdmin = false;
                clsFreischalt.IsFreischaltung = false;
            }
            else if (modus == eSendModus.Freischalt)
            {
                clsFirstInit.IsInit = false;
                MibelixHbciAdmin.IsAdmin = false;
                clsFreischalt.IsFreischaltung = true;
            }
            else if (modus == eSendModus.HbciAdmin)
            {
                clsFirstInit.IsInit = false;
                MibelixHbciAdmin.IsAdmin = true;
                clsFreischalt.IsFreischaltung = false;
            }
            // A new window is created on every call, replacing whatever frmConn referred to
            // before.
            frmConn = new ConnWin();
            frmConn.SendModus = modus;
            frmConn.NurAbruf = bNurAbruf;
            // In Normal mode the window appears in the taskbar and Show returns at once. Every
            // other mode opens a modal dialog owned by Owner, so this call blocks until the dialog
            // closes.
            if (modus == eSendModus.Normal)
            {
                frmConn.ShowInTaskbar = true;
                frmConn.Show();
            }
            else
            {
                frmConn.Owner = Owner;
                frmConn.ShowDialog();
            }
        }

        /// <summary>
        /// Always modal and leaves the mode flags untouched, so they keep whatever values an
        /// earlier ShowNewConnWin call set.
        /// </summary>
        public static void ShowNewConnWin(ConnWin.SendeFensterCallback callback)
        {
            frmConn = new ConnWin(callback);
            frmConn.Owner = Owner;
            frmConn.ShowDialog();
        }

        public static void ResetProgress()
        {
            Fortschritt = 0;
            GesamtFortschritt = 0;
        }

        /// <summary>
        /// With zero or one bank, overall progress equals the progress of the bank. Otherwise, with
        /// Count 4, Active 2 and progress 50, the result is 2*100/4 + 50/4 = 50 + 12 = 62, because
        /// integer division truncates.
        /// </summary>
        public static void SetProgress(int progress)
        {
            Fortschritt = progress;
            if (BankSend != null)
            {
                if (BankSend.Count <= 1)
                    GesamtFortschritt = Fortschritt;
                else
                    GesamtFortschritt = BankSend.Active * 100 / BankSend.Count + Fortschritt / BankSend.Count;
            }
            if (frmConn != null)
            {
                frmConn.SetProgress(Fortschritt, GesamtFortschritt);
            }

            // The progress event is raised even when no window exists.
            clsEvents.CallProgressEvent(GesamtFortschritt);
        }

        /// <summary>
        /// Runs Hb.Sync(0) only after the user answers Yes. On success it calls
        /// clsParams.CheckParamUpdate for the given bank; on failure it logs and shows Hb.Fehler.
        /// </summary>
        public static void AutoSync(int BankID)
        {
            if (System.Windows.MessageBox.Show(
                "Ihr Institut hat gemeldet, dass eine Synchronisierung nötig ist." + Environment.NewLine + Environment.NewLine +
                "Möchten Sie jetzt eine Synchronisierung durchführen?", "Synchronisierung?",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Log.Add("AutoSync: Start");
                if (Hb.Sync(0))
                {
                    Log.Add("AutoSync: Erfolgreich");
                    MibelixOption.MsgBox("Die Synchronisierung war erfolgreich!");
                    clsParams.CheckParamUpdate(BankID, false);
                }
                else
                {
                    Log.Add("AutoSync: Fehler " + Hb.Fehler.Text);
                    Hb.Fehler.Show("Fehler bei der Synchronisierung");
                }
            }
        }

        /// <summary>
        /// Syncs without asking the user. Before the sync it overwrites Hb.User's IPAddress with
        /// url, turns off two-step TAN and sets TANVerfahren to "999". These settings remain on
        /// Hb.User after the call returns.
        /// </summary>
        public static void SyncByURL(int BankID, string url)
        {
            Log.Add("Sync: Start");
            Hb.User.IPAddress = url;
            Hb.User.TANUse2Schritt = false;
            Hb.User.TANVerfahren = "999";
            if (Hb.Sync(0))
            {
                Log.Add("AutoSync: Erfolgreich");
                MibelixOption.MsgBox("Die Synchronisierung war erfolgreich!");
                clsParams.CheckParamUpdate(BankID, false);
            }
            else
            {
                Log.Add("AutoSync: Fehler " + Hb.Fehler.Text);
                Hb.Fehler.Show("Fehler bei der Synchronisierung");
            }
        }

        /// <summary>
        /// The incoming pin may carry two tab-separated parts. For example, "A\tB" gives ErrMel "A"
        /// and HidPin "B", and both go to frmPIN. Parts after the second are ignored, and with no
        /// tab both stay empty. On cancel, pin becomes "" and the method returns false.
        /// </summary>
        public static bool GetPIN(ref string pin)
        {
            string ErrMel = "";
            string HidPin = "";
            string[] arr = pin.Split('\t');
            if (arr.Length > 1)
            {
                ErrMel = arr[0];
                HidPin = arr[1];
            }
            frmPIN wndPIN = new frmPIN(BankId, ErrMel, HidPin);
            wndPIN.ShowDialog();
            if (wndPIN.Result == true)
            {
                pin = wndPIN.PIN;
                return true;
            }
            else
            {
                pin = "";
                return false;
            }
        }

        /// <summary>
        /// Uses a fixed chip-card prompt and shows medium in the dialog; on cancel pin is "".
        /// </summary>
        public static bool GetPIN(out string pin, string medium)
        {
            string text = "Bitte geben Sie die PIN für Ihre Chipkarte ein:";
            frmPIN wndPIN = new frmPIN(BankId, text, medium);
            wndPIN.ShowDialog();
            if (wndPIN.Result == true)
            {
                pin = wndPIN.PIN;
                return true;
            }
            else
            {
                pin = "";
                return false;
            }
        }

        /// <summary>
        /// Writes the entered PIN directly into zugang.PIN and clears it on cancel. An empty text
        /// selects the default prompt.
        /// </summary>
        public static bool GetPIN(Hbci.MibelixZugang zugang, string text = "")
        {
            string msg = "Bitte geben Sie die PIN oder das Passwort ein:";
            string medium = zugang.MediumName;
            if (text != "")
                msg = text;

            frmPIN wndPIN = new frmPIN(BankId, msg, medium);
            wndPIN.ShowDialog();
            if (wndPIN.Result == true)
            {
                zugang.PIN = wndPIN.PIN;
                return true;
            }
            else
            {
                zugang.PIN = "";
                return false;
            }
        }

        /// <summary>
        /// Shows the same dialog as the zugang overload of GetPIN but returns the value through
        /// newPin, so zugang.PIN is not changed.
        /// </summary>
        public static bool GetNewPIN(Hbci.MibelixZugang zugang, string text, out string newPin)
        {
            string msg = "Bitte geben Sie die PIN oder das Passwort ein:";
            string medium = zugang.MediumName;
            if (text != "")
                msg = text;

            frmPIN wndPIN = new frmPIN(BankId, msg, medium);
            wndPIN.ShowDialog();
            if (wndPIN.Result == true)
            {
                newPin = wndPIN.PIN;
                return true;
            }
            else
            {
                newPin = "";
                return false;
            }
        }

        /// <summary>
        /// Same prompt as the zugang overload, but the medium name is passed directly and the
        /// result comes back through pin.
        /// </summary>
        public static bool GetPIN(string mediumName, out string pin)
        {
            string msg = "Bitte geben Sie die PIN oder das Passwort ein:";
            frmPIN wndPIN = new frmPIN(BankId, msg, mediumName);
            wndPIN.ShowDialog();
            if (wndPIN.Result == true)
            {
                pin = wndPIN.PIN;
                return true;
            }
            else
            {
                pin = "";
                return false;
            }
        }

        /// <summary>
        /// The parameters are passed by ref so that handlers can send values back to the caller.
        /// The PIN branch returns the entered PIN in Text and 1 or 0 in iVal, and the decoupled TAN
        /// handlers receive iVal by ref as well.
        /// </summary>
        public static void Callback(ref int Art, ref int iVal, ref string Text)
        {
            // iVal = Wert (z.B. Prozent)
            // Text = entsprechender Text
            if (Art == CB_TYP_PROGRESS)
            {
                // Fortschritt
                SetProgress(iVal);
            }
            else if (Art == CB_TYP_STATUS)
            {
                // Statusanzeige
                Log.Status(Text);
            }
            else if (Art == CB_TYP_AKTION)
            {
                // Action text goes to Log.Aktion, separate from the status line.
                Log.Aktion(Text);
            }
            else if (Art == CB_TYP_TAN2)
            {
                // 2 Schritt TAN vom User abfragen
                clsTAN.GetTAN2Schritt(Text);
            }
            else if (Art == CB_TYP_TANOPT)
            {
                // optische TAN vom User abfragen
                clsTAN.GetTANOptic(Text);
            }
            else if (Art == CB_TYP_TANPHOTO)
            {
                // optische TAN vom User abfragen, SEPA Foto TAN
                clsTAN.GetTANPhoto(Text);
            }
            else if (Art == CB_TYP_TAN_QR)
            {
                // optische TAN vom User abfragen, SEPA QR TAN
                clsTAN.GetTANQR(Text);
            }
            else if (Art == CB_TYP_TANCHUSB)
            {
                // Each TAN branch passes Text to a clsTAN method chosen by the code; only the
                // decoupled ones also receive iVal.
                clsTAN.GetTANChipUSB(Text);
            }
            else if (Art == CB_TYP_TAN_DEC_START)
            {
                clsTAN.GetTAN_Decoupled(Text, ref iVal);
            }
            else if (Art == CB_TYP_TAN_DEC_STATUS)
            {
                clsTAN.DecoupledStatusCallback(Text, ref iVal);
            }
            else if (Art == CB_TYP_KEYGEN)
            {
                // Values below 2 append one dot each. Otherwise the dot count is iVal/3; for
                // example, iVal 30 gives 10 dots. The last log row is rewritten only when that
                // count differs from lastKeyProgress, which ResetProgress does not reset.
                if (iVal < 2)
                {
                    Log.Out(".");
                }
                else
                {
                    int NewKeyProgress = iVal / 3;
                    if (NewKeyProgress != lastKeyProgress)
                    {
                        lastKeyProgress = NewKeyProgress;
                        Log.SetTextLastRow(new String('.', NewKeyProgress));
                    }
                }
            }
            else if (Art == CB_TYP_PIN)
            {
                // On entry Text holds the optional tab-separated message and preset; on exit it
                // holds the PIN, or "" if cancelled.
                if (GetPIN(ref Text))
                {
                    iVal = 1;
                }
                else
                {
                    iVal = 0;
                }
            }
            else
            {
                // sonst einfach ausgeben
                Log.Out(Text);
            }
        }

        public static bool IsSqlServer { get; set; }

        /// <summary>
        /// Replaces BankSend with a new list holding one bank for bankId. Only when bankId is
        /// positive and the database lookup finds it are the name and flags filled in; otherwise
        /// the bank carries only its ID. The global BankFlags is not set here.
        /// </summary>
        public static clsBank SetAdminObjects(Connection db, int bankId)
        {
            BankId = bankId;
            Db = db;
            BankSend = new colBanken();
            clsBank oBank = BankSend.Add();
            oBank.BankID = BankId;
            if (BankId > 0)
            {
                RecordSet rs = new RecordSet();
                if (clsDb.SucheBankByID(BankId, rs))
                {
                    oBank.BankName = rs.GetValue("BankName");
                    oBank.Flags = rs.GetLong("Flags");
                    rs.Close();
                }
            }
            return oBank;
        }

        /// <summary>
        /// Nulls only these four references. Hb, Comm, frmConn, BankId, the counters and the flags
        /// keep their values.
        /// </summary>
        public static void ClearGlobalObjects()
        {
            BankSend = null;
            Owner = null;
            Konten = null;
            Db = null;
        }
    }
}

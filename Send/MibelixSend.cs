/*
 * Provides the banking client's entry points for sending orders, HBCI administration, first
 * initialisation, PIN changes, ini letters, EBICS calls and TAN dialog tests. Each entry point
 * fills static state in Global, MibelixHbciAdmin, clsFreischalt and UserSave, runs a worker or the
 * connection window, and reads its results back from that same state. Most follow one order: clear
 * the log and set the global objects, optionally subscribe to progress, show the window or call
 * the worker, copy results out, then call Global.ClearGlobalObjects. Progress reported through
 * clsEvents is forwarded to this class's Progress event. Because all of this state is static, it
 * is shared by every instance, and overlapping calls would overwrite each other's settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

using TorroTo;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Crypt;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Misc;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;
using HbSecModus = Mibelix.Syleno.Procs.HbSecModus;
using HbMedium = Mibelix.Syleno.Procs.HbMedium;
using static Mibelix.Syleno.Procs.MibelixProcs;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Keeps no instance fields apart from the Progress event, so properties such as IsSqlServer
    /// and Is4Augen act for every instance at once.
    /// </summary>
    public class MibelixSend
    {   // -------------------------------------------------------------------
        #region HbSend - Public Methoden
        /// <summary>
        /// Send, SendX (through pSetGlobalObjects) and SendFreischalt reset the flag to false when
        /// they start, so it is read after a run returns.
        /// </summary>
        public bool ErrorsToShow
        { // ----------------------------------------------------------------
            // Rückgabe: 
            //   true = Fehler aufgetreten, die angezeigt werden sollen
            // 

            get
            {
                return Global.ErrorsToShow;
            }
        }

        // HBCI-Admin

        public delegate void ProgressDelegate(int prozent);
        /// <summary>
        /// Raised with a percentage each time clsEvents.ProgressEvent fires while this instance is
        /// subscribed through AddEvent; callers attach here to drive a progress display.
        /// </summary>
        public event ProgressDelegate Progress;
        // ------------------------------------------------------------------
        public bool HbciAdmin(string sGV, int BankID, Connection dB, MibelixKonten konten, MibelixComm comm, Window owner)
        {
            // Receives the out value, which these overloads discard: the TAN name or new PIN that
            // the full overload can return.
            string dummy;

            return HbciAdmin(sGV, BankID, dB, konten, comm, owner, out dummy);
        }

        public bool HbciAdmin(string sGV, int BankID, Connection dB, MibelixKonten konten, Window owner)
        {
            string dummy;

            // Passes null for the communication object, so Global.Comm is null during this admin
            // run.
            return HbciAdmin(sGV, BankID, dB, konten, null, owner, out dummy);
        }


        /// <summary>
        /// Main admin entry point. The business transaction code sGV is handed to the admin dialog
        /// through the static MibelixHbciAdmin.AdminGV. returnValue stays "" unless a TAN name was
        /// asked for, or a PIN change (HKPAE/DKPAE) finished with Global.Result set.
        /// </summary>
        public bool HbciAdmin(string sGV, int BankID, Connection dB, MibelixKonten konten, MibelixComm comm, Window owner, out string returnValue)
        {
            // Set first so every path leaves a defined value, including runs that produce no TAN
            // name and no PIN.
            returnValue = "";

            // The log is cleared for each admin run, so GetLog afterwards returns only this run.
            Log.Clear();
            Log.Add("HbciAdmin: GV=" + sGV);


            Global.Konten = konten;
            Global.Owner = owner;

            Log.Add("HbciAdmin: SetAdminObjects");
            // Prepares Global's admin objects from dB and BankID; this must happen before
            // ShowNewConnWin, which works on that state.
            Global.SetAdminObjects(dB, BankID);

            Global.Comm = comm;

            MibelixHbciAdmin.AdminGV = sGV;

            Global.LogFileName = MibelixOption.Setting.PathLogfile;

            Log.Add("HbciAdmin: ShowNewConnWin");
            // Returns once the connection window is done; CheckError passes true in the same
            // argument position when it starts a PIN change after a send.
            Global.ShowNewConnWin(Global.eSendModus.HbciAdmin, false);
            // bTABName is true only between GetTANBezeichnung setting and clearing it, and while
            // it is set the TAN name is returned instead of any PIN.
            if (MibelixHbciAdmin.bTABName)
                returnValue = MibelixHbciAdmin.sTABName;
            else if (MibelixHbciAdmin.AdminGV == "HKPAE" || MibelixHbciAdmin.AdminGV == "DKPAE")
            {
                // The new PIN is read from Global.Hb, so this must happen before
                // ClearGlobalObjects below.
                if (Global.Result) returnValue = Global.Hb.User.PIN;
            }

            // Drops the reference to the connection window, so a later run does not start with it.
            Global.frmConn = null;
            Global.ClearGlobalObjects();

            // The result is read from the static MibelixHbciAdmin.Result after the globals are
            // cleared.
            return MibelixHbciAdmin.Result;
        }

        public bool HbciAdmin(MibelixHbciAdmin.AdminModus modus, int BankID, Connection dB, MibelixKonten konten, Window owner)
        {
            // InitAdmin shows the window and returns only after the admin work has ended, so
            // Result is final when it is read below.
            InitAdmin(modus, owner, dB, BankID, konten);

            Global.frmConn = null;
            Global.ClearGlobalObjects();

            return MibelixHbciAdmin.Result;
        }

        /// <summary>
        /// HKPAE HBCI-Admin Pin-Änderung mit neuer Rückgabe
        /// </summary>
        /// <param name="BankID"></param>
        /// <param name="dB"></param>
        /// <param name="owner"></param>
        /// <param name="newPin"></param>
        /// <returns></returns>
        public bool HbciChangeOnlinePin(int BankID, Connection dB, Window owner, out string newPin)
        {
            // Stays empty unless the PIN change reports success.
            newPin = "";
            // A PIN change needs no account list, so Global.Konten is set to null.
            InitAdmin(MibelixHbciAdmin.AdminModus.PinAenderung, owner, dB, BankID, null);

            Global.frmConn = null;
            Global.ClearGlobalObjects();

            if (MibelixHbciAdmin.Result)
            {
                // The PIN is taken from MibelixHbciAdmin.Zugang, not from Global.Hb as in the sGV
                // overload of HbciAdmin.
                newPin = MibelixHbciAdmin.Zugang.PIN;
            }

            return MibelixHbciAdmin.Result;
        }

        #region HbciFirstInit
        /// <summary>
        /// Returns true only when the access data for BankId loads and DoHbciFirstInit succeeds. If
        /// the lookup fails, nothing is initialised, no log is written and FalschElement stays
        /// NULL.
        /// </summary>
        public bool HbciFirstInit(int BankId, Connection dB, Window owner, bool NeuesMedium
                                 , bool KeysFree, out HbElementTyp FalschElement)
        {
            bool myRes = false;                 // hier landet das Ergebnis des Aufrufs
            // HbSetZugangByID takes the opposite sense: true means the medium already on record is
            // read.
            bool existingMedium = !NeuesMedium;
            FalschElement = HbElementTyp.NULL;
            // korrespondiert mit eigentlichen IsInit in clsFirstInit
            // -----------------------------------------------------
            clsFirstInit.IsInit = true;

            Global.Owner = owner;


            // Helper-Classes befüllen
            // -----------------------
            clsBank bank = Global.SetAdminObjects(dB, BankId);

            Global.LogFileName = MibelixOption.Setting.PathLogfile;

            // Vorhandene TAN-Medien einlesen
            // ------------------------------
            // DBNeu hier wegen der TAN-Zuordnung
            if (clsDbNeu.HbSetZugangByID(clsFirstInit.Zugang
                                         , bank                   // übergeben Definition für bank
                                         , existingMedium))    // vorhandenes Medium einlesen
            {
                // Only an existing medium is inserted into the medium list before the init runs.
                if (NeuesMedium == false)
                {
                    // neues Medium hinzufügen
                    // wird bei mehreren Zugängen evtl doppelt eingefügt
                    clsSendHbciNeu.InsertMedium(clsFirstInit.Zugang);
                }

                // FalschElement is passed straight through, so the caller receives the element
                // that DoHbciFirstInit reports.
                myRes = clsFirstInit.DoHbciFirstInit(
                         bank
                       , NeuesMedium
                       , out FalschElement);

                // The log is written to the database only when a first init was actually
                // attempted.
                clsDb.WriteLogToDb();
            }

            // Helper Classes freimachen
            // -------------------------
            Global.ClearGlobalObjects();

            // Clears the flag that was set for the whole call above, so later calls do not run in
            // first-init state.
            clsFirstInit.IsInit = false;

            return myRes;
        }
        #endregion

        /// <summary>
        /// HBCI BPD anonym holen
        /// </summary>
        /// <param name="BankID"></param>
        /// <param name="dB"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public bool HoleBPD(int BankID, Connection dB, Window owner)
        {
            // BPD are fetched anonymously, so no account list is passed.
            InitAdmin(MibelixHbciAdmin.AdminModus.BPDAnonymHolen, owner, dB, BankID, null);

            Global.frmConn = null;
            Global.ClearGlobalObjects();

            return MibelixHbciAdmin.Result;
        }

        /// <summary>
        /// HBCI BPD anonym holen
        /// </summary>
        /// <param name="Zugang"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public bool HoleBPD(MibelixZugang Zugang, Window owner)
        {
            // The access comes straight from the caller and is stored before InitAdmin, so it is
            // in place when the dialog starts; no database or bank id is given (null and 0).
            MibelixHbciAdmin.Zugang = Zugang;

            InitAdmin(MibelixHbciAdmin.AdminModus.BPDAnonymHolen, owner, null, 0, null);

            Global.frmConn = null;
            Global.ClearGlobalObjects();

            return MibelixHbciAdmin.Result;
        }

        /// <summary>
        /// HBCI TAN Bezeichnung holen
        /// </summary>
        /// <param name="BankID"></param>
        /// <param name="dB"></param>
        /// <param name="owner"></param>
        /// <param name="Bezeichnung"></param>
        /// <returns></returns>
        public bool GetTANBezeichnung(int BankID, Connection dB, Window owner, out string Bezeichnung)
        {
            // The flag must be set before the dialog runs. It is cleared at the end so that later
            // HbciAdmin calls, which check it first, return their own result and not a TAN name.
            MibelixHbciAdmin.bTABName = true;
            InitAdmin(MibelixHbciAdmin.AdminModus.TanBezeichnung, owner, dB, BankID, null);
            // Read from the static field once the dialog has closed.
            Bezeichnung = MibelixHbciAdmin.sTABName;

            Global.frmConn = null;
            Global.ClearGlobalObjects();
            MibelixHbciAdmin.bTABName = false;

            return MibelixHbciAdmin.Result;
        }

        /// <summary>
        /// Shared core of the mode-based admin calls. It clears the log, sets owner and accounts,
        /// prepares the admin objects, sets the mode and shows the window with DoHbciAdmin as the
        /// work to run. Callers clear frmConn and the global objects themselves afterwards.
        /// </summary>
        private void InitAdmin(MibelixHbciAdmin.AdminModus modus, Window owner, Connection dB, int BankID, MibelixKonten konten)
        {
            Log.Clear();
            Log.Add("HbciAdmin: Modus=" + modus.ToString());

            Global.Owner = owner;
            Global.Konten = konten;

            Log.Add("HbciAdmin: SetAdminObjects");
            Global.SetAdminObjects(dB, BankID);

            MibelixHbciAdmin.Modus = modus;
            // Kein Geschäftsvorfall eines früheren Aufrufs: sonst gälte er statt des Modus.
            MibelixHbciAdmin.AdminGV = "";

            Global.LogFileName = MibelixOption.Setting.PathLogfile;
            Log.Add("HbciAdmin: ShowNewConnWin");
            // Unlike the sGV overload of HbciAdmin, this passes MibelixHbciAdmin.DoHbciAdmin as a
            // delegate instead of a send mode.
            Global.ShowNewConnWin(MibelixHbciAdmin.DoHbciAdmin);
            
        }

        /// <summary>
        /// HBCI-Sicherheitsdatei einlesen, mit inkludiertem GetPin,
        /// Sicherheitsmedium muss in aufrufendem Class instatiiert werden
        /// </summary>
        /// <param name="secMed"></param>
        /// <returns></returns>
        public bool ReadDiskHbci(MibelixSecMed secMed)
        {
            // Stays false when the PIN prompt is declined or the file cannot be read; only a read
            // failure shows a message.
            bool bRes = false;
            // Global.BankId is reset to 0 before prompting, so no bank id from an earlier call
            // stays set.
            Global.BankId = 0 ;
            string pin;

            if (Global.GetPIN("Sicherheitsdatei", out pin))
            {
                // The PIN must be on the medium's user before ReadDisk, which works on secMed
                // exactly as the caller built it.
                secMed.User.MediumPIN = pin;

                if (secMed.Disk.ReadDisk())
                {
                    bRes = true;
                }
                else
                {
                    // Appends the disk object's error text, so the user sees why the file was
                    // rejected.
                    MibelixOption.MsgBox("ReadDisk = false" + Environment.NewLine + secMed.Disk.ErrorAsString);
                }
            }

            return bRes;
        }


        /// <summary>
        /// Holt den PIN für eine HBCI-Datei.
        /// Das Sicherheitsmedium wird ausserhalb benötigt.
        /// </summary>
        /// <param name="pin"></param>
        public bool GetPinHbciDatei(out string pin)
        {
            // Uses the same prompt as ReadDiskHbci but does not read the file; the caller uses the
            // PIN with its own medium.
            return Global.GetPIN("Sicherheitsdatei", out pin);
        }

        public void EbicsVEU(int BankID, Connection db)
        {
            // Forwards to clsEbics without setting any global state here.
            clsEbics.EbicsVEU(BankID, db);
        }

        /// <summary>
        /// Produces the ini letter for the access stored under BankID. Returns false if the access
        /// is not found, if the chip login fails, or if the medium is neither a file nor a chip
        /// card.
        /// </summary>
        public bool HbciIniBrief(int BankID, Connection dB)
        {
            bool bRes = false;

            Global.SetAdminObjects(dB, BankID);
            // From here until ClearEvent below, progress from the ini-letter work reaches the
            // Progress event.
            AddEvent();
            clsBank bank = new clsBank();
            MibelixZugang zugang = new MibelixZugang();
            bank.BankID = BankID;

            // Loads the access into the local zugang; true selects the existing medium, as in
            // HbciFirstInit.
            if (clsDbNeu.HbSetZugangByID( zugang, bank, true))
            {
                MibelixSecMed secMed = new MibelixSecMed();
                // The security medium is built from the stored access: file name, PIN, HBCI
                // version, bank code and user id are copied before the medium is used.
                secMed.User.DiskFileName = zugang.Sicherheitsdatei;
                secMed.User.MediumPIN = zugang.PIN;
                secMed.User.HbciVersion = zugang.HbciVersion;
                secMed.User.BLZ = zugang.BLZ;
                secMed.User.Benutzerkennung = zugang.Benutzerkennung;
                // The access's security mode is translated into the medium's version by
                // MibelixMisc.SecModus2EVersion.
                secMed.User.SecVersion = MibelixMisc.SecModus2EVersion(zugang.Modus);

                if (zugang.Medium == HbMedium.DateiSicherung)
                {
                    bRes = secMed.Disk.IniBrief();
                }
                else if (zugang.Medium == HbMedium.Chipkarte)
                {
                    // The chip card login has to succeed first; otherwise IniBrief is not called
                    // and the result stays false.
                    if (secMed.Chip.Login(true))
                    {
                        bRes = secMed.Chip.IniBrief();
                    }
                }
            }

            // Runs on every path, including when the access was not found.
            Global.ClearGlobalObjects();
            ClearEvent();
            return bRes;
        }

        /// <summary>
        /// Holt die PIN für die Chipkarte, wenn kein Leser mit sicherer PIN-Eingabe verwendet wird
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public bool NeedEnterPinChipcard(out string pin)
        {
            // Stays empty when the reader takes the PIN itself.
            pin = "";
            // With a secure-PIN reader the PIN is typed on the reader, so no dialog opens and
            // false is returned.
            if (MibelixOption.Serializer.AllUsers.Reader.UseSecurePIN() == false)
            {
                if (Global.GetPIN(out pin, "Chipkarte"))
                {
                }
                else
                {
                }

                // True means the PIN dialog was shown. The dialog's own result does not change the
                // return value, so pin holds whatever GetPIN produced.
                return true;
            }
            else
                return false;
        }
        #endregion // HBCI-Admin



        #region EBICS
        public bool EbicsAdmin(EbicsAdm modus, int BankID, Connection db, string von, string bis)
        {
            // Passes mode, bank, database and the von/bis range to clsEbics unchanged.
            return clsEbics.EbicsAdmin(modus, BankID, db, von, bis);
        }

        #endregion

        #region HbciChangeMediumPin
        /// <summary>
        /// Changes the PIN of the local security medium after a yes/no question and returns
        /// Global.Result, which only the success path here sets to true.
        /// </summary>
        public bool HbciChangeMediumPin(int BankID, Connection db)
        {
            Global.SetAdminObjects(db, BankID);
            AddEvent();
            clsBank bank = new clsBank();
            bank.BankID = BankID;

            // Called before ChangePIN, which runs on Global.Hb.
            Global.InitHb();
            if (clsDb.HbSetUserByID(bank))
            {
                // Answering no skips the change; the method then returns Global.Result without
                // having set it.
                if (MibelixOption.MsgBox("Möchten Sie die PIN Ihres Sicherheitsmediums ändern?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (Global.Hb.ChangePIN())
                    {
                        Global.Result = true;
                        MibelixOption.MsgBox("Die PIN wurde erfolgreich geändert!");
                    }
                    else
                    {
                        // The error object is cast to the TorroTo type so it can be shown
                        // with its own text.
                        TorroTo.Fehler fehler = (TorroTo.Fehler)Global.Hb.Fehler;
                        String msg = "Fehler:";
                        fehler.Show(ref msg);
                    }
                }
            }

            // The global state and the event subscription are cleared on every path, including a
            // declined question or a failed user lookup.
            Global.ClearGlobalObjects();
            ClearEvent();

            // Read after ClearGlobalObjects, as in HbciProfil.
            return Global.Result;
        }
        #endregion

        /// <summary>
        /// Sets a new security profile for the bank through the admin window. ProfilCardNr is
        /// passed both as the card number and as the order id on Hb.
        /// </summary>
        public bool HbciProfil(string sGV, HbSecModus Profil, int BankID, Connection dB, string ProfilCardNr, int KeyLen = 0)
        {
            // Db and BankId are set directly, instead of through SetAdminObjects as the other
            // admin calls do.
            Global.Db = dB;
            Global.BankId = BankID;
            MibelixHbciAdmin.AdminGV = sGV;
            AddEvent();

            Global.NeuesProfil = Profil;
            Global.ProfilCardNr = ProfilCardNr;
            // Hb is created here, so the order id can be set on it.
            Global.InitHb();
            Global.Hb.Auftrag.Daten.AuftragsId = ProfilCardNr;

            // The admin window runs with the transaction code, the new profile and the card
            // number, all taken from static state.
            Global.ShowNewConnWin(Global.eSendModus.HbciAdmin, false);

            Global.frmConn = null;
            Global.ClearGlobalObjects();
            ClearEvent();

            return Global.Result;
        }

        /// <summary>
        /// Splits a photoTAN challenge into its PNG image and tries to build a WPF bitmap from it,
        /// logging each step. sChHHD must hold the MIME type from index 2 on. In chArray, byte 1
        /// holds the MIME length and the two bytes after the MIME text hold the image length, high
        /// byte first.
        /// </summary>
        private void GetTanGrafik(byte[] chArray, string sChHHD)
        {
            int LenMime;
            int LenPng;
            int PngIndex;   // Beginn in chArray

            Log.Add("Länge Bin : " + chArray.Length.ToString());
            Log.Add("Bytes : " + MibelixProcs.Left(System.BitConverter.ToString(chArray), 60));
            Log.Add("Bytes End : " + MibelixProcs.Right(System.BitConverter.ToString(chArray), 60));

            // Both inputs need more than 9 characters or bytes so that byte 1 and the 9-character
            // MIME name can be read.
            if (sChHHD.Length > 9 && chArray.Length > 9)
            {
                LenMime = chArray[1];

                Log.Add("  LenMime = " + LenMime.ToString());

                if (sChHHD.Substring(2, 9) == "image/png")
                {
                    // Example: LenMime 9 and bytes 0x01 and 0x2C at indexes 11 and 12 give
                    // 1*256+44 = 300. The image then starts at index 13, and chArray must be
                    // exactly 313 bytes long.
                    LenPng = chArray[LenMime + 2] * 256 + chArray[LenMime + 2 + 1];
                    Log.Add("  LenPNG = " + LenPng.ToString());
                    PngIndex = LenMime + 4;
                    Log.Add("  pos = " + PngIndex.ToString());

                    // The image must run exactly to the end of chArray; extra or missing bytes
                    // reject it, and only a log line is written.
                    if (LenPng == chArray.Length - PngIndex)
                    {
                        byte[] imgBytes = new byte[LenPng];
                        Array.Copy(chArray, PngIndex, imgBytes, 0, LenPng);
                        Log.Add("Bytes Grafik : " + MibelixProcs.Left(System.BitConverter.ToString(imgBytes), 60));

                        // The Base64 text is logged in full and is decoded again below for a
                        // second bitmap attempt.
                        string base64 = Convert.ToBase64String(imgBytes);
                        Log.Add(base64);

                        Log.Add("Grafik as string Start = " + MibelixProcs.Left(System.BitConverter.ToString(imgBytes), 60));
                        Log.Add("Grafik as string End = " + MibelixProcs.Right(System.BitConverter.ToString(imgBytes), 60));

                        if (imgBytes != null)
                        {
                            Log.Add("  ShowPhotoTAN aus Grafik : " + imgBytes.Length.ToString());
                            try
                            {
                                using (var ms = new MemoryStream(imgBytes, 0, imgBytes.Length))
                                {
                                    // OnLoad reads the whole stream while creating the frame, so
                                    // the MemoryStream can be disposed right after.
                                    var bitmap = System.Windows.Media.Imaging.BitmapFrame.Create(ms, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed decode shows the exception text instead of letting the
                                // exception leave the method.
                                MessageBox.Show("photoTAN-Grafik konnte nicht erzeugt werden:\n" + ex.Message);
                            }
                        }

                        // The Base64 round trip is tried only when the text is longer than 20
                        // characters.
                        if (base64.Length > 20)
                        {
                            try
                            {
                                byte[] imgBytes2 = Convert.FromBase64String(base64);
                                using (var ms = new MemoryStream(imgBytes2, 0, imgBytes2.Length))
                                {
                                    var bitmap = System.Windows.Media.Imaging.BitmapFrame.Create(ms, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("photoTAN-Grafik konnte nicht aus Base64-String erzeugt werden:\n" + ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // On a length mismatch nothing is shown to the user.
                        Log.Add("  LenPNG falsch");
                    }
                }
                else
                {
                    Log.Add("  Mid(ChHHD..) = " + sChHHD.Substring(3, 9));
                }
            }

        }

        #region Logik HbSend
        /// <summary>
        /// Returns the text Log has collected since its last Clear, which Send, SendX, HbciAdmin
        /// and InitAdmin call when they start.
        /// </summary>
        public string GetLog()
        {
            return Log.GetLog();
        }

        /// <summary>
        /// Main send run for the WPF client. It checks the base version, then lets clsSend.DoSend
        /// process the pending orders. Returns DoSend's result, or false when the version check
        /// fails; bSent and bNurAbruf report what happened, for the main window.
        /// </summary>
        public bool Send(
                  Connection dB
                , MibelixKonten konten
                , MibelixComm comm
                , Window owner
                , bool NurNeue
                , out bool bSent
                , out bool bNurAbruf
                , bool bDelete = false
                , bool bAskIfSend = true
                , int userId = 0
                , bool SaveSend = false
                , string UserName = "")

        { // ----------------------------------------------------------------
            // HbSendWpf
            //-----------
            // Aufruf vom Client (Mibelix-WPF)
            //

            bool bSend;
            bool SendOK = false;
            // Stays true when DoSend is skipped, since only DoSend overwrites it.
            bNurAbruf = true; //Für Hauptfenster

            // The user data for saving the run goes into UserSave before anything else, so the
            // send code can read it.
            UserSave.SaveSend = SaveSend;
            UserSave.Name = UserName;
            UserSave.UserId = userId;

            Global.LogFileName = MibelixOption.Setting.PathLogfile;

            Log.Clear();
            Log.Add("Send - Start");
            Log.Add("  SyleNo -Version =  " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.SyleNoRev));
            Log.Add("  HbSend-Version =  " + Global.DllVersion());
            // BankSend is created here and again in pSetGlobalObjects; the second instance is the
            // one the run uses.
            Global.BankSend = new colBanken();
            Global.Konten = konten;
            Global.Db = dB;
            Global.Comm = comm;
            Global.Owner = owner;

            // Buchungen holen wenn Flag
            Global.SaldenAutom = MibelixOption.GetFlag(MibelixOption.mibelixFlags.autoSalden);
            // Automatic fetching of balances and transactions follows the client's option flags
            // here, while SendX always turns both off.
            Global.UmsAutom = MibelixOption.GetFlag(MibelixOption.mibelixFlags.autoUmsaetze);

            // clsFreischalt.IsFreischaltung is false for this run; only SendFreischalt sets it to
            // true.
            clsFreischalt.IsFreischaltung = false;

            bSend = true;

            // Resets Sent and ErrorsToShow, creates Hb and subscribes to progress. An exception
            // there only shows a message box, and the run goes on.
            pSetGlobalObjects();

            // Reads Global.Comm.User, so the caller's comm must not be null on this path.
            Log.Add("CheckVersion - " + Global.Comm.User.VersionName(Global.Comm.User.State));

            //'check basis version
            //--------------------
            if (clsFreischalt.CheckBasisVersion() == false)
            {
                bSend = false;

                Log.Add("CheckBasis=false - do not send");
            }

            if (bSend)
            {
                Log.Add("Send - DoSend");
                int auftragsarten = NurNeue ? 5 : 0;
                // bDelete and bAskIfSend pass straight through, and bNurAbruf is set by DoSend.
                SendOK = clsSend.DoSend(
                    auftragsarten,
                    out bNurAbruf,
                    bDelete,
                    bAskIfSend);
            }

            // Global.Sent was reset to false in pSetGlobalObjects, so it is false here unless this
            // run sent something.
            bSent = Global.Sent;

            // alle Infos an die DB senden
            // ---------------------------
            clsDb.WriteLogToDb();

            // Runs before the globals are cleared, so a PIN change it starts still uses this run's
            // global state.
            CheckError();

            Global.ClearGlobalObjects();

            // Comm is set to null separately after ClearGlobalObjects, so the static state no
            // longer refers to the caller's object.
            Global.Comm = null;

            return SendOK;
        }


        /// <summary>
        /// Sends the single order Auftr for account KontoID. The bank is looked up through the
        /// account, so KontoID must exist in konten. Returns clsFreischalt.Success, and FreiRetMsg
        /// carries clsFreischalt.ReturnMsg.
        /// </summary>
        public bool SendFreischalt(
                Connection dB
              , MibelixKonten konten
              , MibelixComm Comm
              , Window owner
              , MibelixAuftrag Auftr
              , int KontoID
              , out bool bSent
              , out string FreiRetMsg)
        { // ----------------------------------------------------------------
          // HbSendWpf
          //-----------
          // Aufruf vom Client (Mibelix-WPF)
          //

            Global.BankSend = new colBanken();
            Global.Konten = konten;
            Global.Db = dB;
            Global.Comm = Comm;
            Global.Owner = owner;
            clsFreischalt.Auftrag = Auftr;
            // Sent and ErrorsToShow are reset here because this path does not call
            // pSetGlobalObjects.
            Global.Sent = false;
            Global.ErrorsToShow = false;

            clsFreischalt.KontoID = KontoID;

            clsFreischalt.IsFreischaltung = true;

            // ItemByID looks the account up in Global.Konten, which was set from konten just
            // above.
            clsFreischalt.SendFreischalt(
                Global.Konten.ItemByID(KontoID).BankID
                , KontoID);

            bSent = Global.Sent;
            FreiRetMsg = clsFreischalt.ReturnMsg;

            // alle Infos an die DB senden
            // ---------------------------
            clsDb.WriteLogToDb();

            Global.ClearGlobalObjects();

            Global.Comm = null;

            // Clears the static order field, so the order does not stay attached after the run.
            clsFreischalt.Auftrag = null;

            return clsFreischalt.Success;
        }


        /// <summary>
        /// Send run without a client window. It always uses a fresh MibelixComm and never fetches
        /// balances or transactions automatically. MT940Results is taken after ClearGlobalObjects.
        /// </summary>
        public bool SendX(
                  Connection dB
                , MibelixKonten konten
                , out bool bSent
                , bool bAskIfSend
                , bool bAutoClose
                , out Dictionary<int, string> MT940Results)
        {
            bool bSend;
            bool sendOk = false;

            // Marks windowless mode for the whole run; it is reset before the method returns.
            Global.IsActiveX = true;

            Global.LogFileName = MibelixOption.Setting.PathLogfile;

            Log.Clear();
            Log.Add("Send - Start");
            Log.Add("  SyleNo -Version =  " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.SyleNoRev));
            Log.Add("  HbSend-Version =  " + Global.DllVersion());

            Global.BankSend = new colBanken();
            Global.Konten = konten;
            Global.Db = dB;
            // A fresh communication object is used, because this path has none from the caller.
            Global.Comm = new MibelixComm();

            // Buchungen holen wenn Flag
            Global.SaldenAutom = false;
            // Both automatic fetches are off, regardless of the client's option flags.
            Global.UmsAutom = false;

            clsFreischalt.IsFreischaltung = false;

            bSend = true;


            // Changes the working directory of the whole process to the program root; the change
            // stays in effect after the method returns.
            Directory.SetCurrentDirectory(MibelixOption.Paths.Root);

            pSetGlobalObjects();


            Log.Add("CheckVersion - " +
                    Global.Comm.User.VersionName(Global.Comm.User.State));

            // check basis version
            if (clsFreischalt.CheckBasisVersion() == false)
            {
                bSend = false;

                Log.Add("CheckBasis=false - do not send");
            }   

            if (bSend)
            {
                Log.Add("Send - DoSend");
                // DoSendX takes only the ask and auto-close flags; this path offers no choice of
                // only-new orders or deletion.
                sendOk = clsSend.DoSendX(bAskIfSend, bAutoClose);
            }

            bSent = Global.Sent;

            // alle Infos an die DB senden
            // ---------------------------
            clsDb.WriteLogToDb();

            Global.ClearGlobalObjects();
            MT940Results = Global.MT940Results;

            Global.IsActiveX = false;

            return sendOk;
        }
        /// <summary>
        /// Resets the per-run send state. Any exception from InitHb or AddEvent is caught and
        /// shown, so callers go on with whatever state was set before the failure.
        /// </summary>
        private void pSetGlobalObjects()
        { // ----------------------------------------------------------------
          // MibeLixHbSendWpf
          //--------------
          //


            try
            {
                Global.BankSend = new colBanken();
                Global.Sent = false;
                Global.ErrorsToShow = false;
                Global.InitHb();
                AddEvent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Send.SetGlobalObjects");
            }
        }


        /// <summary>
        /// Reacts to the error code the run left in Global. Code 3345 and any code not handled
        /// below do nothing, 9941 returns at once, and 3932 offers a PIN change.
        /// </summary>
        private void CheckError()
        { // ----------------------------------------------------------------
            // HbSendWpf
            //-----------
            //

            if (Global.LastErrorCode == 3345)
            {
            }
            else if (Global.LastErrorCode == 9941)
            { // Alles gut geklappt!  
                return;
            }
            else if (Global.LastErrorCode == 3932)
            { // Für diesen Zugang ist eine PIN-Änderung nötig
                if (MibelixOption.MsgBox("Für diesen Zugang ist eine PIN-Änderung nötig. " +
                                  "Möchten Sie diese nun durchführen?", "PIN-Änderung",
                              System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                { // Ja => PIN-Änderung starten
                    // AdminGV is set directly, so the admin window runs the PIN change on the send
                    // run's global objects; here the flag is true, where HbciAdmin passes false.
                    MibelixHbciAdmin.AdminGV = "HKPAE";
                    Global.ShowNewConnWin(Global.eSendModus.HbciAdmin, true);
                }
            }
        }



        /// <summary>
        /// Shows the progress text with the percentage as the caption; both values are taken by
        /// reference.
        /// </summary>
        private void Send_Progress(ref int prozent, ref string text)
        {
            MessageBox.Show(text, prozent.ToString());
        }

        /// <summary>
        /// Each call adds one more subscription to the static clsEvents.ProgressEvent, which keeps
        /// this instance reachable while it is subscribed.
        /// </summary>
        private void AddEvent()
        {
            clsEvents.ProgressEvent +=
               new clsEvents.ProgressEventDel(ProgressEvent);
        }

        private void ProgressEvent(int prozent)
        {
            // Progress is null when nothing is attached to it.
            if (Progress != null)
            {
                Progress(prozent);
            }
        }

        private void ClearEvent()
        {
            // Removes one subscription, because delegates for the same method on the same object
            // compare equal even when created anew.
            clsEvents.ProgressEvent -= new clsEvents.ProgressEventDel(ProgressEvent);
        }

        /// <summary>
        /// Shows the TAN dialog with made-up order data for the chosen mode, so a TAN procedure can
        /// be tried without a bank. OptionToUSB is the exception: OpticToUSB only converts its test
        /// string and returns without a dialog. ChipUsb shows the returned TAN afterwards.
        /// </summary>
        public void TestTan(frmTAN.eModus modus)
        {
            string sChallenge = "";
            string sChHHD = "";
            string sTitle = "Test";
            byte[] imgBytes = null;

            Global.LogFileName = MibelixOption.Setting.PathLogfile;

            // A new Hb replaces any existing global one, and TANProzess 2 is set on its user
            // before the dialog.
            Global.Hb = new MibelixHbci();
            Global.Hb.User.TANProzess = 2;

            MibelixAuftrag auftr = new MibelixAuftrag();
            auftr.Kennung = "HKKAZ";

            auftr.Konto.Name = "Test-Girokonto";
            auftr.Konto.Nummer = "1234567890";
            auftr.Konto.BLZ = "10020030";

            auftr.GegenKonto.IBAN = "DE00123456780123456789";
            auftr.GegenKonto.BIC = "SOLADExxxxx";
            auftr.GegenKonto.Nummer = "DE00123456780123456789";
            auftr.GegenKonto.BLZ = "SOLADExxxxx";
            auftr.Empfaenger = "Empfänger-Name";
            auftr.Betrag.Wert = "1234,56";
            auftr.Verwendungszweck = "Verwendungszweck Zeile 1 Zeile 2 Zeile 3 Zeile 4";

            #region Challenges
            // Zweischritt only sets the challenge text; the if/else chain below is separate, so
            // this mode goes on to the common dialog code.
            if (modus == frmTAN.eModus.Zweischritt)
            {
                sChallenge = "<b>Bitte prüfen Sie alle Angaben in Ihrer App oder auf Ihrem BestSign-Gerät und bestätigen Sie Ihren Auftrag.</b><br>Bei der App nutzen Sie die eingestellte Freigabemethode. Nutzen Sie ein BestSign-Gerät, stecken Sie dieses an einen beliebigen USB Port Ihres Rechners, prüfen Sie dort die angezeigten Auftragsdaten und geben Sie die Transaktion durch Drücken des Knopfes frei. Geben Sie anschließend die TAN ein, die Ihnen in Ihrer App oder auf dem Display des Gerätes angezeigt wird.<br><br>Sollten die Auftragsdaten fehlerhaft sein, so können Sie den Vorgang durch Entfernen des BestSign-Gerätes vom Rechner oder Beenden der App abbrechen.";
            }
            if (modus == frmTAN.eModus.Optic)
            {
                sChallenge = "Sie haben eine 'Einzelüberweisung' erfasst: Überprüfen Sie die Richtigkeit der 'Kontonummer des Empfängers' und bestätigen Sie diese mit der Taste 'OK'. Überprüfen Sie die Richtigkeit des 'Betrags' und bestätigen Sie diesen mit der Taste  'OK'.";
                sChHHD = "0282608871093400812345678041,00";
                sTitle = "Optische Anzeige testen";
                // The second assignment wins, so this mode uses the shorter string.
                sChHHD = "100880072201" ;
            }
            else if (modus == frmTAN.eModus.Photo)
            {
                auftr.Kennung = "HKIDN";
                sChallenge = "Bitte die Grafik mit Ihrer App einlesen und die TAN in der App generieren. Alternativ können Sie auch ein Lesegerät für photoTAN verwenden. Bitte beachten Sie die Anleitung des Lesegeräts.";
                sChHHD = "iVBORw0KGgoAAAANSUhEUgAAAIwAAACMCAIAAAAhotZpAAAFrUlEQVR42u2dMZIaMRBFOQzBBgQEhIQb7IE2IOOwBByAA+CpcrnKrC3zHz0M0vp1OcDFMNKq58/v/mpJq6vWva0cAp2k6SSdpOkkTSfpJK0XJ10ul+PxuNlsVtrTbL1eHw6HaagfcdL0s/1+7yAuY9vt9h9+ajppwpBjt6RNeMJO8i23/HsPO8lRW950kk7SdJJOYk6a4vLT6WSC+Zidz+f39/enO0kP1f30dCc5yjPIPDpJJ2En7XbTra7b7R+fr7vVdbW9fv2idc3N59+uabXV+qJ5z8b9b/oZ3DPpT3dOmn7x89/Xz7/+9+WL1jU3n3+7ptVW64vmPRv3v+lncM+kPyJJJMlJQ3NS8yluXd9CUvJE08YCaCeIv2m28duundTkg2bDDU5KuIE2FpBkwp03zTZ+K5JEkpz0/yaz8GltPZZRxEVRHqCqGcUF0d04ToLv/dYLPspdKF8G/NTMh4I8SSSJJDnp+3BSEOEkGTuNAKPAraEmJHJFhLxCaLusk4JcIdG+aC4VpUANXS4R/iIOKySJIkkkyUnDcVKk/rYiKKhGt9ptIibpJ40qW39X0LeXOSmaR2nlInBep9Vuk3uSftL8rPV3BX0TSSJJTvqW80lRBg6fXByhBdEdRUbW0ftRYhfzSZGWBTkA5zpBnkQ5JutokDuKJJEkJw2XJyWJdlIJdP+hzNSN4HrcbqCGJBHp6/KkRLJKauruv97Dd/3963G7ga6Y5HYiSSTJSd+Tk6CyEEVWsDonerqpyhBYf9rdTLXXUY4C69winqB6XYKS7rQ7kdQ/krTROCmoqonQlqgAQXQXRXQV1RyHuT1wUlCfFvFWoqcFeVKUG1Xmn3DCKJJEkpw08nwSVJ2pah6tbgiiwShipCsAC4h/Xd0dzYESbkjWCQV5VZR70bW0Je4USSJJRhktTwqioGSWlq44j2Zd4UoHvPqjgPg+6u4C/SriniC/mWvNEF5HVeFOkSSS5KTh8qQAGVRdxtU5sD/RDidwdnjI1edUW8P6GNbK4F5BsM5imH0cRJL7OMhJs6jgiSgMKz2T1RlUjMZKNkRYd4pDZd+5Sh0d1cpKc0KQq7rT7kSS2p2c9NTojs60JlWlVEGoKN/wTTDkzCyuWUjqs6kWV5lDgpza9z4OImlcJGkD5ElJiJMgLFm53ozEWrO0VCmHyEvQ3/X6pCgHSvIqulc3vU9wzwqPiiSRJCeNnSfN9dTPhdRkB/9E0aBVtAE6X+ekufhjLs5LzsJItEGqy0U1HSJJJMkoA+dJNBmv7MAVVe0U2sVRKOzEy/IkKmtV9rKL6t8K7eJ8DnZCJIkkOWk8ToLVqZWoLHq64fW0+hWrGF1wEqzzruQ3EU/A62kdOdYDu+AkkdQ/krTR5pPoDvVw9TmtfsVqAu1PYbevPvZxoHV38Ny8KMeiuhztT2HfPJEkkuSk8eaTCidNJjs70lNl8ImbyUkAUGRIot+X7eNQObuPXpNofZQ/aJ16TQ8USSJJRhmYk+jTSrP30iHNhRXtlZOi+95bKFlzCnWw0nHnhb0hKmeu9723kEjqCEnauJxUmYGlaKMVqThaK5ww0zUn0RwimteBmhue30rmqxI+7m1vIZE0ApK0seaT5toFhZ7QQk+pjHYQo2pIz0iidW50Hqi0/2mhfg/rij1zkkiSk+SkpZxEnz6KsLnUB4qkSn+6cxJ9j1OumkvHo5xU6Y9IEkly0tB5Eg7pgnSfquCValmMkoLa0t2Zfg9sUPrwfFKl7hzzTUW3FEkiSU76jnmSppN00t/sdDo5yhU7n89Pd9J+v5+acawf9tDHx8fTnaQ9z3SSTtJ0kk76u202G0dtSVuv19hJx+PRgVvSDocDdtLlctntdo7dMvb29jYNOHbSTz9NeJp+7yA+9S33+fn5Dw/dcZLWi4zkEOgkTSfpJE0naTpJJ2lL2g+9gfkKbk3H+wAAAABJRU5ErkJgggAACm5Nx/sAAAAASUU=";
                sChHHD = "iVBORw0KGgoAAAANSUhEUgAAAV4AAAFeCAIAAABCSeBNAAAWLElEQVR42u2dLXocyxJEDQS8EAMBw1mCgYEXYGAoqAWYG9ylGFx4gYCAlyUgMK/fNXjPkjx/Uaej2jrxmc3n6aqsnlB2ZHTmm70QQjzDG0MghJAahBBSgxBCahBCSA1CCKlBCCE1CCGkBiGE1CCEkBqEEFKDEEJqEEJIDUIIqUEIIaQGIYTUIISQGoQQUoMQQmoQQmySGh4fH+/v729vb3e73du3b98IIUhcX1/f3NwsP7rlpzcvNXz//v3du3eelhDrY/npLT/A6ajh4eHhy5cvHo8QXXz+/Hn5Mc5CDctSPn365KkIMQM+fPgwhB0GUIP5ghCz5Q59algebzwJIWZDrju8CesR6o5CTIjlhxnWLCJquL+/9wyEmBN3d3c1ari9vfUAhJgTNzc3NWrY7XYegBBz4vr6ukYNV1dXHoAQ06JGDYZeCKlBahBCapAahJAapAYhpAapQQipQWoQQmqQGoQQUoMQQrwqavj48eOPHz9G9aUR4g/A8nNYfhRD2iNtlRq+fv06vNelEH8Mvn379hqpYckX5AUhDiPMHTZJDUvK5MELcRjLz+TVUYP6ghCn6A6vjho8dSFm/pVJDUJIDVKDEFKD1CCE1CA1CCE1SA0h/vlnv9vt375dNrC/utq/f7//++//fbj/Z7ffvd2/fbN/c7W/er9///f+1E+PfPOhD6PrHv7mIBi9SB6+bBIr7HyhOEsNK/LCcvXn//49qOXOeOmzNz/vj8OfHvnmQx9G1z38zUEwepE8xguXxwo7Xy7OUsNaWKj7xVP6tzP38hfjxZvjen/80yPffOjD6LqHvzkIRi+Shy+bxAo7Xy7OUsNa+JnSPf+3JHnLh/9mks//Lbnl0U+PfPOhD6PrHv7mIBi9SB6+bBIr7Hy5OEsN66k6v/3333D89uOjnx755kMfRtc9/M1BMHqRPHLLBrHCzpeLs9Rg1mDWYNYgNag1qDWoNag1WKGwQmGFwgrFdnwNSzL3M6VbqPtZNX7JIX9mkstfjOd17999euSbD30YXffwNwfB6EXyBF/DhbHCzheKs9QghJAaYmqI/H8lR2OyJc6lh2dnF0WS21HLDSk1rLHo6Om6pBdwz+2ZYFDSdA4vGdtRS2uQGlZadKTJl6oMnNqflRlKlaDDS8Z21KpQSA0rLTqq5Je8CcmWuHo7iCCS3I5avgapYa1FJ96ykqMx2RLn0kPv6Isjye2o5YaUGswazBrMGqQGtQa1BrUGtQYrFFYorFBYoZh90fvQ/1dyNCZb4lx6LDtcGkluRy03pNSgG1IIqWGb1JD0WQQ9fC0XZpwWIJ5Ubllbi7PUsB4vXPwWI/iE3NI45lR8uGVtMM5Sw1rCedD7ANTVW5WROetE3LI2GGepYSUkHZPAanzLT5FEknOXcMvaYJylhrVEnaDPIujha7kwo9PHPKncsjYZZ6nBrMGswaxBalBrUGtQa5AarFBYobBCITVsxNdwWZ9F0MPXcmFmP0PKk8ota2txlhqEEFLDKYvm+vAl850xt1ytVyI2vzvqdsltCc6hhl9Wahj3IJs81SdKRDJbofUmIjYdI3qXtCWBTHlZqWGc/J3UApL6RTKRqdW/AJupFXWgaBVOprys1PAruI46yaRGrO5d63qETeKM+lZxW8LAXVZqePrVVB++ZL4z5par9UrE5ndH3S65LYFiIXfDSg1mDWYNZg1Sg1qDWoNag9RghcIKhRUKqWGsr4How5fMd8bccrVeidj87qjbJbclkh2Iy0oNQgipgXZDJt0BE/9f/DeH6LPI7ajl/kz6d3IOTujekBrGPbol794lT9elJ9VkzZE+UtJWkrdjOX2EuzekhnGCb/LGfqLJl/TtZM1RVaVUkUl6anBVFe7ekBp+BdYxKfI1YNV4rmMSt6OWjyPpxMV5Mbh7Q2p4+tVQn8XIDYl5+Lg+i9yOWu7PpH8n5+Ak7w2pwazBrMGsQWpQa1BrUGuQGqxQWKGwQiE1zOCGTLoDJv6/2NdA9FnkdtRyfyb9OzkHJ3RvSA1CCKkhdkNGnRS5ScolRyM4oZtbFed3THyWiaMxuWOlhiFaQ/SeIjenoKQXgPMvuFVxakKiYiR6QXLHSg2jKhRRdwNuulGpygBOzeJWxdUgktpHUmVI7lipYZSvIeqJxM1ELHkTwFmb3Ko450LimEi8CckdKzWMckNGnRS5ScolRyM4oZtbFed3THyWiaMxuWOlBrMGswazBrMGtQa1BrUGtQYrFFYorFBYoZjBDRl1UuQmKZccjeCEbm5VnN8x8VkmjsbkjpUadEMKoRsyWjQ4SflyS1vmpSt5NMH9cnPDMfcn53eERmVLDWc8e6O8QD2plhQQcL/cVA5MW+HUBG4QhdRwhmLPAdS3S3UTcL/cLC+sIsPVILjxVVLDGXV+DmBVvOS2APfLTQDFfBycc4Ebeik1PFkWNkn5yI4wL13Jownul5sbjrk/Ob8jOc1cajBrMGswa5Aa1BrUGtQapAYrFFYorFBIDUN9Dcgk5RNK14iXruTRBPfLzQ3H3J+c3xEalS01CCGkhlOyBq7PYsvvGKyZc0OCkeTOF+sMCvYclRrGaA3cW4wtNQF7usYecrNIcueLvXcLvtErNQyrUHC9D1o1CEyTx6TxLJLc+WLdOsA+IFLDMF8D1zGp5VzAKvlYQT2LJHe+WI8vsHuY1DDMDcn1WWz5HYM1c25IMJLc+WKdQcGeo1KDWYNZg1mDWYNag1qDWoNagxUKKxRWKKxQzONrQPostvyOwZo5NyQYSe58sc6gYM9RqUE3pBADITW8/PeK6CzY6g4IehYxZ2HS/ZGbZw3uqDVlW2pY4c3LaHpC8pjbUgSw5/bk3UpuWgS4o9YMC6lhnX4N0cylRBxv1REwtT/pyMDNmAJ31Jp8JTWs0+UpmtSYlNRb7gPMI5D0ceImU4I7as3LlBrW6Q0ZzXc+tuFKB8dkUdiGIq9k5DvkdtSasi01mDWYNZg1SA1qDWoNag1qDVYorFBYobBCsaavgegs2OoOCHoWMWdh0v2Rm2cN7qg1ZVtq0A0phNQAuiFBTxvm/4uclFyPxim7XXJo7ffiL5YaztELuCdG7Ok60im4NyCnfJcU5YXKfpPtSg3nVBk4nRnT5KPqBtc3YcoOFBxa+022KzWc403gqtNYJT/yRHDdlqbsW8Whtd9ku1LDk2V1nHac/y9yUnI9GqfsdglKeqX9Zo5VqcGswazBrEFqUGtQa1BrUGuwQmGFwgqFFYpV3JCgpw3z/0VOSq5H45TdLmlfw/r7vfiLpQYhhNRwyqKxidWRH46blcx5NLlYJX+9EzMk5hzlYqUbctCisXkQ0dMmN4mAU0C4WGW8cLnUgOkyXKzUGsYtGpsiFWnU3Pwirm7CxSqpFCQFCqyaw8XKCsW4RWOzJ6PKNjf1kHNbcLFK/AWJrQHzgHCx0tcwbtHYxOrID8fNSuY8mlysojsnMENizlEuVrohzRrMGswazBrUGtQa1BrUGqxQWKGwQmGFYiZfAzCxOvLDcbOSOY8mF6vY13ChGRJzjnKx0g2pG1KIkZAaRmKLs5K5vpK1OJd6Q4J9NBthlhpG3q+bm0TAvbVZi3PpzUvwLdVOmKWGcdji/CKu10MtzqV+DWBvi06YpYZx2OLUQ65DVC3OpS5PYEesTpilhpGh3N6sZK6vZC3Opd6QpCuxEmapwazBrMGsQWpQa1BrUGuQGqxQWKGwQiE1zORr2NasZK6vZC3Opd6QYB/NRpilBiGE1HBKR+mOwQ+cOg16B5P5zlic55x13ro57A05aA5F6bmOm+kAPpkn0xOwOM85SaR1c/jm5bjpVSU1mJsEBer5ycwlLM5zzh9r3Rz2axg387JUQ+bmR4IugGRSIxbnOaeWtm4OuzyNm5Rdc55RU6dB72Ay3xmL85yzzls3h70hzRrMGswazBrUGtQa1BrUGqxQWKGwQmGFok8N+5rBD5w6DXoHk/nOWJznnHXeujnsDakbUoix0rjUMPovP9EbsubRxCZWg6sKQtma7h116JQaJqcG7s3LmgKCzYMAVxWEsjU7I3r/VWqYnxq4fg21ugk2RQpcVRDK1sStqGuG1DA/NXBdnmpuC2z2JLiqIJStOZ1Rry2pYX5q4HpD1jya2MRqcFVBKFvTvaMOnVKDWYNZg1mDWYNag1qDWoNagxUKKxRWKKxQ/MHUsCd7Q9Y8mtjEanBVQShb072jDp1Sw/zUIMQfA6nh5b9ISGfBE/5uED0Lk+ty/j/OlQjOwsb6d07YZVNqOOM5llMEuDcCuafcSInAnvnBSRPY27FzvsMqNZyhfnN1BK6PAKeNR/ULrFIAzqfCemrM2flCavgFYI+gw9fFug8l1+Uq+Zy/AJxqiXXimrNfltTwZFlYZ8EjO6J6FibX5fx/nCsRnIWN9e+ctMum1GDWYNZg1iA1qDWoNag1SA1WKKxQWKGQGsb6GpDOgidUp4mehcl1Of8f50oEZ2Fj/Tsn7LIpNQghpIaYGji/Y8vRSI6sDnaU9GgsndERHy23I8axKjWs9bQ5pV5ADoQIdpS8AVk6oyMqFbcjTA+SGtbSqKesMpBjpIIdJX0TSmd0pLbF7QirIkkNa1W2p/QmkMMngx0l3ZZKZ3TEEcPtCPOeSA1nXZfyO7YcjaiZ7vIdJT0aS2d0xEfL7QjsWCk1mDWYNZg1SA1qDWoNag1qDVYorFBYobBCsaKvgfA7thyN5MjqYEdJj8bSGR3x0XI7YhyrUoMQQmqIe0NGf0QTt9wJf+sunMEdrKq15uibW2su9cLUDbnGm5chL1z+LBo8IR/5NFhVa83RN7fWXHrTVK1hpX4NkWCfKNiBrn7k02BVrTVH39xac6k/hRWKlbo8RWX+pO4dVOOPfBqsqrXm6Jtbay51tdLXsFJvyGzDgVvuSDSCGdzBqlprjr65teZSL0zdkGYNZg1mDWYNag1qDWoNag1WKKxQWKGwQjGRr4GYDR255U6ot184gztYVWvN0Te31lzqhakbUjekECMhNbz8t3396c9gZ8HWjGbM8Bj5DkvOUW7mOOT+lBrGaQ3Ym3nRe3utCQiYnBA91Zd0GU4R4LQVqWFchQJ7nz962781NwkrQkS1gFI1h6sjcBUZqWGcrwHrAhT1CGpNW8SsC5GDoOQB4dwHnI9DaniyrM70Z7CzYGtGM2Z4jHyHJeco6Vnk3J9Sg1mDWYNZg9Sg1qDWoNag1mCFwgqFFQorFDO4IbHegVFnwdaMZszwGPkOS85RbuY45P6UGoQQUkPshuT8cMmq5vQORnHGfJbcvPKW3xH6z1LDGVoD97TJKSCtJ/MozpiKwU0DaakJ3H+WGs6oUHAaNVc3aen5UZyx2gc3Q6xVg+D+s9Rwhq+Bq2xzbouWCyCKM+aY4CaPtpwL3H+WGp4sq+NZTFZ1LFYd72AUZ8xnyc0rb/kduf8sNZg1mDWYNUgNag1qDWoNag1WKKxQWKGwQrGSG5LzwyWrOqWwvb53MIoz5rPk5pW3/I7Qf5YahBBSQ0wNkVcS60p4yp8Nwg3JxSrqsslNrMYAzuC+9ASlhvN44XIlAnvnr6U1cLGK3mHl5kGQvEBNuAhOUGo4A1H9AusU0KpQcLGKOl9wU6QwgHOxghOUGs5A5HrA+gu1fA1crKJ+WdzsSQzgNM3gBKWGsxYdeCWxroTHYkW5IblYRV02uYnVoOCHzeCO7J1Sg1mDWYNZg9Sg1qDWoNag1mCFwgqFFQorFCv6Gi70SmJdCU+pmRNuSC5WUZdNbmI17GtAZnBfeoJSgxBCash7Q/5x7kBuv+DfWMyTynWd5M5Ialhj0dFz7Aafvbn9orwAKT7cO53cGUkNKy06Ur83qNhz+wX1fKxOxHWC4M5Ialhp0VHNfIN1fm6/oAsAc5dw/aO4M5IaVlp05LRLvrnkDuT2C96ymCeV6zrJnZHUYNZg1mDWYNag1qDWoNag1mCFwgqFFQorFJvxNVzotEu+ueQO5PZL+xoITyrXdZI7I6mhv2ghXg+khmd/kTC/Y3RdzoeXTPdOvIOYww8bdt1zYQaLtjfkIK0BUxOi63JPucnsjOTJHHt+xkZJ9DSOYNG+eTmuQoHVIKLrctp4MnEr0fMx1R0bQNWrjASLtl/DOF8D5lyIrstV1JM5nYkLAKvVY2Mre36KYNF2eRrnhsT8jtF1OR9eMt078Q5iDj9s2HXPhRks2t6QZg1mDWYNZg1qDWoNag1qDVYorFBYobBCMZGvgfA7RtflfHjJdO/EO4g5/LBh1z0XZrBoe0PqhhRiJKSGlykY6dKXuANb86yxCc7Rqkpr5nyWSTR0Q/a1hugJOXn2bk2LwOYjRKsqrZlTMSINS61hhgpFpKsnin1rxhQ2VSlaVWnNXO0jqnxZoZjB1xBV45M6f2syJTaLMVpVac2cYyLyy+hrWGfRYJe+xB3YmmeNTXCOVlVaM+ezTKKhG9KswazBrMGsQa1BrUGtQa3BCoUVCisUVig242tAuvQl7sDWPGtsgnO0qtKaOZ9lEg3dkP1FC/F6IDUMRdLBMZlJjfVonHCC84l/Yy90UiadMks7khqmp4bk/chk4gP2BuSc8xFAnSJ5D7W0I6lhC9SQdFVI5kRhfRPmnKoEVjeS7hWlHUkNW6CGpBdTMl0S67Y05yzGI8FIPBFJz6vSjqSGLVBD0sExmUmN9Wicc4LzsRsrcFImnTJLO5IazBrMGswazBrUGtQa1BrUGqxQWKGwQmGF4o+mhn3WwTGZSY31aJxwgvMpv6XLnZRJp8zSjqSGLVCDEH8KpIaX/wATrsTIhxesGZzvHCdYSJxbDk6s92clzlLDGY/tkdaQPOUmUgM3PYGSZUhNh3tux96sbcVZajhD7I8qFIk2nhQouJlLVDGHrARxaj/Wj6MVZ6nhF3D+gqiiHqwZnNQYAIxzy4uBdfFqxVlqePLNlCsx8uEFawbnO0cniMW55eDEen+24iw1mDWYNZg1SA1qDWoNag1qDVYorFBYobBCMcWk7Mh3iE3ZBuc7x/V2JM4tByfW+7MSZ6lBCCE1SA1CSA1SgxBSg9QghNQgNQghNUgNQkgN+KIfHh48dSEOY/mZvDpq+PHjhwcvxGEsP5NXRw0fP358fHz07IU4gE+fPr06aljw9etXz16I3+Gvv/4Kf2JbpYafucOSMqk7CPH/+sLyowjzhc1TgxCCg9QghJAahBBSgxBCahBCSA1CCKlBCCE1CCGkBiGE1PAEV1dXRl8IqeEpdrud0RdiTlxn4zMiari9vfUAhJgTNzc3NWq4v7/3AISYE3d3dzVqeHx8fPfunWcgxGxYfphhP5S0R+P37989BiFmw/LDDH/aA9q3fvnyxZMQYh58/vw5/10PoIaHh4chbSeEEDk+fPgwpDfSmKbvy1LMHYSYIV8Y1TNt5DyI5fFGVVKICpafXq4vUNTws2Zxf39/e3u72+30SgqxAiPc3Nzc3d0N78/uFCkhhNQghJAahBBSgxBCahBCSA1CCKlBCCE1CCGkBiGE1CCEkBqEEFKDEEJqEEJIDUIIITUIIaQGIYTUIISQGoQQUoMQQmoQQvTwH6a37q04G+HwAAAAAElFTkSuQmCCAAAAYwBhAG4AbgBlAA==   ";
                // Photo mode is the only one that fills imgBytes, which reaches the dialog as
                // Grafik; the Base64 text is also kept in ChaHHD.
                imgBytes = Convert.FromBase64String(sChHHD);

                sTitle = "Photo TAN Anzeige testen";
                imgBytes = Convert.FromBase64String(sChHHD);

                String strTemp = System.Text.Encoding.UTF8.GetString(imgBytes);
                String strParseTAN = strTemp.Substring(strTemp.Length - 40);
            }
            else if (modus == frmTAN.eModus.QR)
            {
                auftr.Kennung = "HKIDN";

                sChallenge = "Bitte die QR-Grafik einlesen und die TAN generieren. Alternativ können Sie auch ein Lesegerät für QR-TAN verwenden. Bitte beachten Sie die Anleitung des Lesegeräts.";
                // in Base64
                sChHHD = "SERSAAAAlgAAAJYBAAAAABR6TE8AAAFYSURBVHja1Za9jsQwCITd+ZXpoOOVXZzEzsDtj3RdJsUeRSJ/kUwMA3jVH/tZX89irV15lpkt50JkWZXhlRnmyYXKYid87AMPzsU9bMHsLhZ+dsLqDoZjF2H7esflKmNa8mkfebvK2hBSW4bkf+jqIuPWxxkAZAnBdZFh/3HBMNCLyOBhtyPEk2+ZHRYLNIQkQZRzDoUVkt0SinmoDAV4DMdnbcOfyvgCYMpRMniILDyMh8+pnP5nheH8gFQ3JYSPIqN6upYZ3OPHRRa7K7qbrD3PIbDkzkmlM/OnY6qwaazsNnDE+Iqsd4e8+ctOmYuMbRBxZTit+47IDvsC8841xF4iS4qS9dKDZf/OvOuMljMG4ACDVGRs++yu0yxgIusZdbxrBr6mJyqsZ2gXdcYrLhorNpvFS8PEQGVMOKsQQnr7vcpmxtfcGUpmzFFwqMwdzrbI/t8d+AFaEr2XAYSGnwAAAABJRU5ErkJgggAAHc62yP7fHfgBWhK9lwGEhp8AAAAASUVO";
                // The second assignment wins. QR mode leaves imgBytes null, so the dialog gets
                // only the Base64 text through ChaHHD.
                sChHHD = "iVBORw0KGgoAAAANSUhEUgAAASwAAAEsAQAAAABRBrPYAAAB+ElEQVR42u2ava3DMAyEZahI6RE8SkaLRvMoHiGlC8N85JGS4/wAKV6VkxoF0ueGEMkjmSTfrHvqWMc61rGOyZxsTbZdZEl6tqZ0FZymGyOGn5OIYfrRbh+JDMcdHab3wPI6Lmqp7XJXuw2bGZMY04eU9eRa9N7ojumFma/oOxplpsbgWbMHYjPfOspHB2TAIva63dr2KUT/PhZLg24WS0aDJ6MPSZwAmz3aalrePBnl1XM1HIwRs6Crq6jBkIzgZ7bJkhgxXcjHpeq3DT4liMRCiM3JwuyiWBYkI4u99rrSKJQYhFuq0daEG8wXoo4QQ3AZl2vNx3uWR3nLiOEFNdUCK5pcqTmJDbNQY5o+hFvZvUQeXpM4CWZlcK36xtol0JJH1qfszIO5eQqejmOTq7mz3VgwkbDb/hB7LTU9exYNVqBkxeWKXyD2nmtAHszTj5V7GzQ9klH0HR9DNA+G6kafjpzaJim+5cPQc629RfMlbCX8jBITL/4GO2ldgv3ZAWkwJCMLLsPRJfA1nj2LBWt9pJSPvkB6UwOyYG2etdeIgxbj4EMLRqzNs6Kjdkxxprdjr9/HYnwjEG7VwWKEwYu5wp+qXEHJc1Y1dNjuI+CojV9CDREWnhX6zbsEN3zEibV5FlRLdAli3HcjxPo/iDrWsY517H+wPyubGzmo9hVZAAAAAElFTkSuQmCCAAAAbQBpAG4AZwBcAA==";


                byte[] Barray = Convert.FromBase64String(sChHHD);

                string sStr = System.Text.Encoding.UTF8.GetString(Barray);

            }
            else if (modus == frmTAN.eModus.ChipUsb)
            {
                sChallenge = "Test des chipTAN USB-Verfahrens mit Test-Daten. Bitte folgen Sie den Anweisungen.";
                sChHHD = "0282608871093400812345678041,00";
                sTitle = "ChipTAN USB testen";
            }
            else if (modus == frmTAN.eModus.OpticToUSB)
            {
                sChallenge = "Sie haben eine 'Einzelüberweisung' erfasst: Überprüfen Sie die Richtigkeit der 'Kontonummer des Empfängers' und bestätigen Sie diese mit der Taste 'OK'. Überprüfen Sie die Richtigkeit des 'Betrags' und bestätigen Sie diesen mit der Taste  'OK'.";
                sChHHD = "0282608871093400812345678041,00";
                // The code string is appended after a NUL character to a leading text before the
                // conversion.
                sChHHD = "Text Text Test  \0" + "0418701109085822DE25530601800006226523040,01";
                sTitle = "Optic To USB Anzeige testen";
                // Converts the test string for chipTAN USB and returns; the dialog below is not
                // shown for this mode.
                clsTAN.ConvertOpticToChipTANUSB(sChHHD);
                return;
            }
            else if (modus == frmTAN.eModus.Decoupled)
            {
                sChallenge = "Bitte den Auftrag in der App freigeben";
            }
            #endregion


            Global.BankSend = new colBanken();
            clsBank bank  = Global.BankSend.Add();
            // A single bank with id 1 is placed in Global.BankSend, and Global.BankId is set to
            // match, before the dialog opens.
            bank.BankID = 1;
            Global.BankId = 1;

            var frmTan = new frmTAN(true);

            frmTan.AuftrDaten = auftr;
            frmTan.Challenge = sChallenge;
            frmTan.ChaHHD = sChHHD;
            frmTan.Modus = modus;
            frmTan.CardNr = "KN1234567890";
            frmTan.Title = sTitle;
            frmTan.Grafik = imgBytes;

            // Modal: returns when the dialog is closed, and TAN can be read after that.
            frmTan.ShowDialog();

            if (modus == frmTAN.eModus.ChipUsb)
            {
                // Nothing is shown when the dialog returned an empty TAN.
                if (frmTan.TAN != "")
                    MibelixOption.MsgBox("Folgende TAN wurde zurückgegeben: " + frmTan.TAN, "Teste chipTAN USB");
            }

            frmTan = null;
        }

        // ---------------------------------------------------------------------------
        #endregion //  Logik HbSend

        public bool IsSqlServer
        { // ----------------------------------------------------------------
            get
            {
                // Stored in Global, so every MibelixSend instance and every send run share the
                // value.
                return Global.IsSqlServer;
            }
            set
            {
                Global.IsSqlServer = value;
            }
        }

        public bool Is4Augen
        {
            get
            {
                // Kept in the static UserSave, next to the save data that Send sets at its start.
                return UserSave.Is4AugenPrinzip;
            }
            set
            {
                UserSave.Is4AugenPrinzip = value;
            }
        }
    }
}

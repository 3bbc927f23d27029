using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Option;
using Subsembly.EBICS;
using Subsembly.EBICS.Admin;

namespace Mibelix.Syleno.NetClient
{
    /// <summary>
    /// One instance passes itself to each connection window it creates, and that window's events
    /// are routed back through the private Conn_ handlers below.
    /// </summary>
    public class MibelixNet
    {
        /// <summary>
        /// Carries a single line of text describing the current action, passed on from the
        /// connection window's Aktion event.
        /// </summary>
        public delegate void ShowActionDel(string text);

        public delegate void StatusChangedDel(string text);

        /// <summary>
        /// The percent value comes from Conn_Progress as the number of processed orders scaled
        /// against the total order count of the batch.
        /// </summary>
        public delegate void ProgressDel(int percent, string text);

        public delegate void ProgressLastRowDel(string text);


        /// <summary>
        /// The four text and progress events are raised only by the Conn_ forwarders, so they fire
        /// only for windows created through InitConnWin while Progress has a subscriber.
        /// </summary>
        public event ShowActionDel ShowAction;

        public event StatusChangedDel StatusChanged;

        public event ProgressDel Progress;

        public event ProgressLastRowDel ProgressLastRow;

        /// <summary>
        /// Not raised by this class; it is handed unchanged to every frmConnection constructor so
        /// the window can report completion to the caller.
        /// </summary>
        public event SendFinishedEventHandler SendFinished;

        // -------------------------------------------------------------

        private bool mShowDebug = false;
        private clsBanken mBanken = null;

        public EbicsOrderDetails[] SignOrders { get; set; } //Membervariable für die Eingabeparameter wird als C# Eigenschaft definiert

        /// <summary>
        /// Clears the log and records the connection and configured paths in Global before anything
        /// else can run. The AppData and LogPath settings are joined to file names by plain
        /// concatenation, so they must already end with a directory separator.
        /// </summary>
        public MibelixNet(Connection db)
        {
            Log.Clear();

            Global.DbConn = db;
            Global.PathSyleNoRoot = MibelixOption.GetSetting(MibelixOption.mibelixSettings.RootPath);
                                                                         Log.Add("  SyleNoRoot=" + Global.PathSyleNoRoot);
            Global.PathAppData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.AppData);
            Log.Add("  AppData=" + Global.PathAppData);


            Log.Add("MIBELIX-SyleNo-Version: " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.Version));



            // Ist SendSim.ini vorhanden dann ohne EBICS senden
            if ( System.IO.File.Exists(Global.PathAppData + "SendSim.ini") )
            {
                Log.Add("  SendSim = true!!!");
                Global.SendSim = true;
            }

            // The option flag is read only while DebugLog is still false, so a value already set
            // elsewhere in Global is never overridden by this constructor.
            if (!Global.DebugLog)
            {
                // DebugLog: ist gesetzt wenn Global.ini aus AppData gelesen wird
                // dann wird jedes Modul schauen welchen Wert es haben will
                Global.DebugLog = MibelixOption.GetFlag(MibelixOption.mibelixFlags.DebugBanEBIS);
                if ( Global.DebugLog )
                {
                    // wenn nicht vorhanden wird von mibelixOption Default verwendet
                    Global.PathLog = MibelixOption.GetSetting(MibelixOption.mibelixSettings.LogPath) + "MibelixNet.Log";
                }
            }

            // Protokoll vorbereiten
            Log.Add("");
            Log.Add("___________________________");
            Log.Add("MibelixNet gestartet");
            System.Reflection.Assembly libAssembly = System.Reflection.Assembly.GetExecutingAssembly(); 
            // Logs the product version from the file that holds this library and the assembly
            // version of the EBICS library, so a log file shows which builds produced it.
            FileVersionInfo fi = FileVersionInfo.GetVersionInfo(libAssembly.Location);
            string LibVersion = fi.ProductVersion;
            Log.Add("DLL-Version: " + LibVersion);
            Log.Add("Sub-Version: " + typeof(EbicsVersion).Assembly.GetName().Version.ToString());

                Log.Add(" PathRoot=" + Global.PathSyleNoRoot);
        }

        ~MibelixNet()
        {
            try
            {
            }
            catch { }
        }

        /// <summary>
        /// Drops only the reference held in Global; the connection object is not closed here, so
        /// whoever created it remains its owner. Methods that call Global.Init afterwards depend on
        /// how that method handles a missing connection.
        /// </summary>
        public void Clear()
        {
            Log.Add("MibelixNet: Clear");
            if (Global.DbConn != null)
            {
                Log.Add("MibelixNet: Clear: DbConn = null");
                Global.DbConn = null;
            }
        }

        /// <summary>
        /// Clears the activation flag before sending so that an ordinary send never runs in
        /// activation mode, and it always uses the EBICS/PayPal path with bSendHbci false.
        /// </summary>
        public bool Send(int Status)
        {
            Mibelix.Syleno.NetClient.Classes.clsFreischalt.IsFreischalt = false;
            return Send(Status, false);
        }


        [Obsolete("Aktuell nicht verwendet.", false)]
        public bool SendFreischalt(int Status)
        {
            // The activation flag is set only for the duration of the call and reset afterwards,
            // and the result is true only if the send succeeded and clsFreischalt also reports
            // success.
            Mibelix.Syleno.NetClient.Classes.clsFreischalt.IsFreischalt = true;
            bool returnValue = Send(Status, false);
            Mibelix.Syleno.NetClient.Classes.clsFreischalt.IsFreischalt = false;
            return (returnValue && Mibelix.Syleno.NetClient.Classes.clsFreischalt.Success) ;
        }




        /// <summary>
        /// Stößt die Bankübermittlung an, es wird ein ConnentionWindow "frmConn"
        /// erstellt, das vorbereitet wird und dann Aktionen ausführt.
        /// </summary>
        /// <param name="Status"></param>
        /// <param name="bSendHbci"></param>
        /// <returns></returns>
        public bool Send(int Status, bool bSendHbci)
        {
            // bKontoErr stays true until at least one BankDaten row has been loaded successfully
            // for a bank account in the loop below.
            bool bKontoErr = true;
            bool bError = true;
            List<int> IDsToResend = null;

            Log.Add("  Send Status " + Status.ToString());

            if (!Global.Init())
            {
                Log.Add(" Init = False -> EXIT Send");
                return false;
            }

            Log.Add("Konten auslesen");
            clsKonten konten = new clsKonten(Global.DbConn, false, bSendHbci);
            clsBanken banken = new clsBanken();

            Log.Add("Konten-Schleife");

            // Each account returned by clsKonten is checked for pending orders with the requested
            // status, and accounts that have any are grouped by their BankID into clsBankDaten
            // entries.
            foreach (KontoDaten kontodaten in konten)
            {
                // GV-Rechte für dieses Konto setzen
                MibelixOption.Rechte.SetKontoID(kontodaten.KontoID, kontodaten.BLZ_Konto, kontodaten.KontoNummer, kontodaten.UnterKonto, false);

                IDsToResend = new List<int>();
                int requests = clsDb.CountRequests(kontodaten.KontoID, Status, IDsToResend);
                // The running total over all accounts becomes the denominator of the percentage
                // computed in Conn_Progress.
                banken.Requests += requests;
                Log.Add("Konto " + kontodaten.KontoNummer + " Aufträge: " + requests);

                if (requests > 0) // Konten mit 0 Aufträgen werden übergangen
                {
                    bool bFound = false;
                    // Linear search for an existing entry with the same BankID. For example,
                    // account A at bank 5 with 3 orders and account B at bank 5 with 2 orders
                    // produce a single bank entry with AnzAuftr 5 and both accounts in its Konten
                    // list.
                    foreach (clsBankDaten bank in banken)
                    {
                        if (bank.BankID == kontodaten.BankID)
                        {
                            bFound = true;
                            bank.AnzAuftr += requests;
                            bank.Konten.Add(kontodaten);
                            break;
                        }
                    }

                    if (!bFound)
                    {
                        clsBankDaten bank = new clsBankDaten();
                        bank.BankID = kontodaten.BankID;
                        bank.Konten.Add(kontodaten);
                        bank.AnzAuftr = requests;

                        // A BankID of 0 means there is no BankDaten row. Of those accounts only
                        // PayPal accounts get a mode and name; any other BankID-0 account keeps
                        // the default Modus, and AsyncSendBanken acts only on the PayPal and EBICS
                        // modes.
                        if (bank.BankID != 0)
                        {
                            RecordSet bankdaten = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + kontodaten.BankID, Global.DbConn);
                            // Name and security mode are taken from the row only when the
                            // recordset opened, and only then is bKontoErr cleared.
                            if (bankdaten.State() == RecordSet.adStateOpen)
                            {
                                bank.BankName = bankdaten.GetValue("BankName");
                                bank.Modus = (HbSecModus)bankdaten.GetLong("Sicherheitsmodus");
                                bKontoErr = false;
                            }
                        }
                        else if (kontodaten.KontoTyp == mibelixKontoTyp.PayPal)
                        {
                            bank.Modus = HbSecModus.HbPayPal;
                            bank.BankName = "PayPal";
                        }
                        banken.Add(bank);
                    }
                }

            } // foreach konten

            // No account had orders with this status. The warning box appears only for the
            // non-HBCI call, and the method returns false in both cases without opening a window.
            if (banken.Count == 0)
            {
                Log.Add("BanksToSend = 0");
                if ( !bSendHbci )
                {
                   MessageBox.Show("Es gibt keine EBICS- oder PayPal-Aufträge, die gesendet werden können.", "Mibelix-SyleNo Send", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return false;
            }

            // Show conection window
            Log.Add("Conn-Win anzeigen");
            if (bKontoErr)
                bError = MibelixOption.GetFlag(MibelixOption.mibelixFlags.SavePayPal);       // für PayPal abgespeichert

            // Erstelle das Connection-Window und führt die Funktionen ShowText und SendBanken aus
            ShowConnWin(banken, Status); // wartet bis es wieder zurück kommt
            return true;
        }



        /// <summary>
        /// Bankenübermittlung SystemII für UploadDialog.vb
        /// </summary>
        /// <param name="BankID"></param>
        /// <returns></returns>
        public bool SendHVU(int BankID)
        {
            if (!Global.Init())
                return false;

            Log.Add("VEU-Übersicht abrufen");

            // ShowConnWin without arguments opens the window with ShowDialog, so the lines below
            // run only after that modal window has been closed.
            ShowConnWin();
            Log.ShowAktion("VEU-Übersicht abrufen");
            return (clsEbicsSend.SendHVU(BankID));

        }


        // EBICS:


        public bool Einr()
        {
            // EBICS-Institut einrichten: kopiert von EbicsManage
            try
            {
                Log.Add("EBICS-Einrichtung starten");
                //Onlinebanking-Verbindung a) INI, b) HIA

                if (!Global.Init())
                    return false;

                // Turns extended logging on in Global for the rest of the process, not just for
                // this setup run.
                if (!Global.ExtendedLog)
                {
                    Log.Add("  Trace + ExtendedLog aktivieren");
                    Global.ExtendedLog = true;
                }

                int bankID = 0;
                EbicsWizard wizard;
                MibelixContactFolder conFolder = new MibelixContactFolder();
                EbicsContact contact;
                EbicsContact[] exContacts = null;
                

                // The wizard receives a fresh contact folder and no existing contacts, so it
                // always builds a completely new contact.
                wizard = new EbicsWizard(conFolder, exContacts, null);

                Log.Add("Wizard starten");
                // A null result means the user cancelled in one of the wizard pages; the wizard's
                // trace is logged in either case.
                contact = wizard.NewContact(null, null, "MIBELIX-SyleNo EBICS-Einrichtung");
                Log.Add(wizard.TraceText);

                if (contact == null)
                {
                    // Abbruch in einem der Frames
                    Log.Add("Einrichtung abgebrochen");
                    FinishLog();
                    return false;
                }

                // The contact is saved to a file first and then to the database. The database call
                // returns the bank ID, and 0 means the save failed.
                clsDb.EbicsSaveContactToFile(contact);

                bankID = clsDb.EbicsSaveContactToDB(contact);

                if (bankID != 0)
                {
                    // contact.BankAuthenticationPubKey direkt nach INI auf null
                    // gesetzt und damit ungeeignet. 
                    // Ermittele INI-Status:
                    if (contact.BankAuthenticationPubKey != null && contact.BankEncryptionPubKey != null)
                    {
                        // jetzt HKD senden
                        InitConnWin();
                        Global.frmConn.Show();

                        Log.ShowAktion("Konten abrufen");

                        clsBankDaten bank = new clsBankDaten();
                        bank.BankID = bankID;
                        bank.Modus = HbSecModus.EBICS;
                        // Key medium type A005 is treated as a disk file and every other type as a
                        // chip card.
                        if (contact.SecurityMediumType == EbicsSecurityMediumType.A005)
                            bank.Medium = clsBankDaten.eMedium.Disk;
                        else
                            bank.Medium = clsBankDaten.eMedium.Chip;
                        bank.BankName = contact.ContactName;

                        IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
                        if (secMedium == null)
                        {
                            Log.Add("  secMedium == null: EXIT");
                            FinishLog();
                            Global.frmConn.Close();
                            Global.frmConn = null;                            
                            return false;
                        }
                        // The HKD result decides the return value, so a setup whose account
                        // download fails returns false even though the contact has already been
                        // saved.
                        bool fOk = clsEbicsSend.EbicsSendHKD(bankID, contact, secMedium);
                        Log.Add("  Result = " + fOk);

                        FinishLog();
                        Global.frmConn.Close();
                        Global.frmConn = null;
                        return fOk;
                    }
                    else
                    {
                        // nur Teilerfolg -> INI or HIA fehlt noch
                        MessageBox.Show("Die Einrichtung des Zugangs war erfolgreich. Sobald dieser vom Institut freigeschaltet ist, können Sie den Zugang in MIBELIX-SyleNo über 'Verwalten > Konten > Zugänge/Medien' synchronisieren.", "MIBELIX-SyleNo");
                        FinishLog();
                        return true;
                    }
                }
                else
                {
                    Log.Add("  BankID = 0: EXIT");
                    FinishLog();
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged with its full text and turned into false, so callers
                // only ever see a boolean.
                Log.Add("  Einr: Fehler: " + ex.ToString());
                FinishLog();
                return false;
            }

        }

        /// <summary>
        /// Follows the same wizard flow as Einr but returns the new bank ID, or 0 on cancel or
        /// failure. It saves only to the database, not to a file, and sends no HKD afterwards.
        /// </summary>
        public int NeuesMedium()
        {
            // EBICS: neues Medium im Bestehenden Verzeichnis anlegen: kopiert von EbicsManage
            try
            {
                Log.Add("EBICS: neues Medium");

                if (!Global.Init())
                    return 0;

                if (!Global.ExtendedLog)
                {
                    Log.Add("  Trace + ExtendedLog aktivieren");
                    Global.ExtendedLog = true;
                }

                int bankID = 0;
                EbicsWizard wizard;
                MibelixContactFolder conFolder = new MibelixContactFolder();
                EbicsContact contact;
                EbicsContact[] exContacts = null;
                

                wizard = new EbicsWizard(conFolder, exContacts, null);

                Log.Add("Wizard starten");
                contact = wizard.NewContact(null, null, "MIBELIX-SyleNo EBICS-Einrichtung");
                if (contact == null)
                {
                    // Abbruch in einem der Frames
                    Log.Add("Einrichtung abgebrochen");
                    FinishLog();
                    return 0;
                }

                // 0 means the database save failed and is passed on to the caller unchanged.
                bankID = clsDb.EbicsSaveContactToDB(contact);

                if (bankID != 0)
                {
                    // contact.BankAuthenticationPubKey direkt nach INI auf null
                    // gesetzt und damit ungeeignet. 
                    // Ermittele INI-Status:
                    if (contact.BankAuthenticationPubKey != null && contact.BankEncryptionPubKey != null)
                    {
                        MessageBox.Show("Das Medium wurde erfolgreich angelegt.", "MIBELIX-SyleNo");
                    }
                    else
                    {
                        // nur Teilerfolg -> INI or HIA fehlt noch
                        MessageBox.Show("Das Medium wurde erfolgreich angelegt. Sobald dieser Zugang vom Institut freigeschaltet ist, können Sie das Medium synchronisieren und dann verwenden.", "MIBELIX-SyleNo");
                    }
                    FinishLog();
                    return bankID;
                }
                else
                {
                    Log.Add("  BankID = 0: EXIT");
                    FinishLog();
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // The log text starts with Einr because this catch block matches the one in Einr;
                // the method returns 0 here, just as on cancel.
                Log.Add("  Einr: Fehler: " + ex.ToString());
                FinishLog();
                return 0;
            }


        }




        /// <summary>
        /// Fetches the bank parameters (HPD) and then the accounts (HKD) for the bank of the
        /// account with the given KontoID. It returns false if no account with that ID exists or if
        /// the contact or medium cannot be loaded.
        /// </summary>
        public bool Params(int KontoID)
        {
            if (!Global.Init())
                return false;

            Log.Add("EBICS-Parameter abrufen");

            // The window is opened modally, so the contact lookup and both requests run only after
            // it has been closed.
            ShowConnWin();
            Log.ShowAktion("EBICS-Parameter abrufen");

            // clsKonten is built here with only the connection, unlike in Send, and is searched
            // linearly for the single matching KontoID.
            clsKonten konten = new clsKonten(Global.DbConn);
            clsBankDaten bank = new clsBankDaten();
            foreach (KontoDaten kontodaten in konten)
            {
                if (kontodaten.KontoID == KontoID)
                {
                    Log.Add("Kontakt lesen und setzen");
                    bank.BankID = kontodaten.BankID;
                    EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
                    if (contact == null)
                        return false;
                    IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
                    if (secMedium == null)
                    {
                        Log.Add("  secMedium == null: EXIT");
                        return false;
                    }
                    bool Success;
                    // HKD is sent only if HPD succeeded, so a failed parameter download also skips
                    // the account download.
                    Success = clsEbicsSend.EbicsSendHPD(kontodaten.BankID, contact, secMedium);
                    if (Success)
                        Success = clsEbicsSend.EbicsSendHKD(kontodaten.BankID, contact, secMedium);
                    FinishLog();
                    return Success;
                }
            }

            return false;
        }


        /// <summary>
        /// wegen Deadlock nicht asynchron, sondern synchron im Thread aufrufen
        /// SynchronizingObject = frmBankconn 
        /// </summary>
        /// <param name="BankID">BankID</param>
        /// <param name="VonDatum">TT.MM.JJJJ</param>
        /// <param name="BisDatum">TT.MM.JJJJ</param>
        /// <returns></returns>
        public bool Protokoll(int BankID, String VonDatum, String BisDatum)
        {
            try
            {
                Log.Add("EBICS-Protokoll abrufen");
                if (!Global.Init())
                    return false;

                Global.ProtokollVonDatum = VonDatum;
                Global.ProtokollBisDatum = BisDatum;
                clsEbicsSend.ProtokollSynchron(BankID);
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is shown here, without writing it to the log.
                MessageBox.Show(ex.Message, "EBICS.Protokoll");
                return false;
            }
        }

        /// <summary>
        /// Wird wegen DeadLock nicht verwendet
        /// </summary>
        /// <param name="BankID"></param>
        /// <param name="VonDatum"></param>
        /// <param name="BisDatum"></param>
        /// <returns></returns>
        private bool ProtokollAsync(int BankID, String VonDatum, String BisDatum)
        {
            try
            {
                Log.Add("EBICS-Protokoll abrufen");

                if (!Global.Init())
                    return false;

                Global.frmConn = new frmConnection(SendFinished, this, null, 0);

                Global.ProtokollVonDatum = VonDatum;
                Global.ProtokollBisDatum = BisDatum;
                Global.frmConn.DoProtokoll(this, BankID);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "EBICS.Protokoll");
                return false;
            }
        }

        /// <summary>
        /// Reads the stored contact and key medium for the bank and sends HKD to refresh the
        /// accounts. Global.Init is not called here, so Global must already have been prepared by
        /// an earlier entry point.
        /// </summary>
        public bool AsyncGetKonten(int BankID)
        {
            try
            {
                clsBankDaten bank = new clsBankDaten();
                bank.BankID = BankID;
                EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
                if (contact == null)
                {
                    Log.Add("  contact == null: EXIT");
                    return false;
                }
                IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
                if (secMedium == null)
                {
                    Log.Add("  secMedium == null: EXIT");
                    return false;
                }
                // The success message is shown only when HKD succeeded; failures leave reporting
                // to the log and to clsEbicsSend.
                bool Success = clsEbicsSend.EbicsSendHKD(bank.BankID, contact, secMedium);
                Log.Add("  Result = " + Success);

                if ( Success )
                {
                    MessageBox.Show("Aktualisierung des Zugangs erfolgreich", "MIBELIX-SyleNo");
                }

                return Success;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der Konten ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Starts the bank-key synchronisation in a new connection window and returns true once
        /// DoSyncBankKeys has returned. bExitEXE is passed through unchanged.
        /// </summary>
        public bool SyncBankKeys(int BankID, bool bExitEXE)
        {
            try
            {
                Log.Add("  SyncBankKeys: BankID = " + BankID);

                if (!Global.Init())
                    return false;

                Global.frmConn = new frmConnection(SendFinished, this, null, 0);
                Global.frmConn.DoSyncBankKeys(this, BankID, bExitEXE);
                return true;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der Konten ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// Like AsyncGetKonten but downloads and accepts the bank keys instead of the accounts,
        /// showing a message only on success.
        /// </summary>
        public bool AsyncGetBankKeys(int BankID)
        {
            try
            {
                clsBankDaten bank = new clsBankDaten();
                bank.BankID = BankID;
                EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
                if (contact == null)
                {
                    Log.Add("  contact == null: EXIT");
                    return false;
                }
                IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
                if (secMedium == null)
                {
                    Log.Add("  secMedium == null: EXIT");
                    return false;
                }
                if (EbicsGetBankKeys(BankID, contact, secMedium))
                {
                    MessageBox.Show("Abruf der Bankschlüssel erfolgreich", "MIBELIX-SyleNo");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der Bankschlüssel ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sends an HPB order, downloads the bank's public authentication and encryption keys,
        /// accepts them into the contact and saves the contact. It returns true only if the save
        /// maps back to the same bank ID.
        /// </summary>
        private bool EbicsGetBankKeys(Int32 BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            try
            {
                Log.ShowProgress("Öffentliche Bankschlüssel holen");
                Log.Add("  EbicsSendSyncBankKeys");

                // den EbicsOrder generieren + absetzen
                // wenn erfolgreich bzw. auth + enc != null ist INI+HIA vorhn
                // und die Keys wurden akzeptiert

                EbicsOrderHPB aHPB = new EbicsOrderHPB();
                Log.Add("    Send");

                EbicsTransportWin32 transport = new EbicsTransportWin32();
                // The order is sent first, and then DownloadBankKeys replaces aHPB with the order
                // object that holds the downloaded keys and return codes.
                contact.Send(aHPB, secMedium, transport);
                aHPB = contact.DownloadBankKeys(secMedium, transport);

                Log.Add("Trace:");
                Log.Add(aHPB.TransactionTraceText);
                if (aHPB != null) Log.Add("    aHPB.Success = " + aHPB.Success.ToString());
                // The keys are accepted only when the order succeeded and both key infos are
                // present; a missing key counts as failure even if Success is set.
                if (aHPB != null && aHPB.Success && aHPB.AuthenticationPubKeyInfo != null && aHPB.EncryptionPubKeyInfo != null )
                {
                    Log.Add("    AcceptBankKeys");
                    if (EbicsAdmin.AcceptBankKeys(contact, aHPB.AuthenticationPubKeyInfo, aHPB.EncryptionPubKeyInfo))
                    {
                        Log.ShowProgress("erfolgreich");
                        Log.Add("  SaveContactToDB");
                        int newBankID = clsDb.EbicsSaveContactToDB(contact);
                        // If saving the contact produces a different bank ID, the method returns
                        // false even though the keys were accepted.
                        if (BankID == newBankID)
                        {
                            Log.Add("  Result = success");
                            return true;
                        }
                        else
                        {
                            Log.Add("  Success, aber BankID neu: EXIT");
                            return false;
                        }
                    }
                    else
                    {
                        Log.Add("  BankKeys wurden nicht akzepiert");
                        return false;
                    }
                }
                else
                {
                    // The one technical return code compared here gets the message that the access
                    // has not been activated yet; any other failure gets the more general message.
                    // Both return codes are logged afterwards.
                    if (aHPB.TechnicalReturnCode.ReturnCode == "061001")
                    {
                        MessageBox.Show("Der Zugang ist vom Institut noch nicht freigeschaltet", "MIBELIX-SyleNo");
                    }
                    else
                    {
                        MessageBox.Show("Beim Abruf der Bankschlüssel trat ein Fehler auf. Eventuell ist der Zugang vom Institut noch nicht freigeschaltet.", "MIBELIX-SyleNo");
                    }
                    Log.Add("  TechnicalReturnCode: " + aHPB.TechnicalReturnCode);
                    Log.Add("  BusinessReturnCode: " + aHPB.BusinessReturnCode);
                    Log.Add("  BankKeys null: EXIT");
                    return false;
                }
                
               
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der Bankschlüssel ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Downloads and accepts the bank keys through EbicsGetBankKeys and, only if that succeeds,
        /// sends HKD to refresh the accounts. The HKD result becomes the return value.
        /// </summary>
        public bool AsyncGetKeysAndSync(int BankID)
        {
            // INI InMedium: 
            // MELDING_UEBERGABE_OK  INI erfolgreich gesendet und an secMedium übergeben

            try
            {
                
                Log.ShowStatus("Bankschlüssel holen");

                clsBankDaten bank = new clsBankDaten();
                bank.BankID = BankID;
                EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
                if (contact == null)
                {
                    Log.Add("  contact == null: EXIT");
                    return false;
                }
                IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
                if (secMedium == null)
                {
                    Log.Add("  secMedium == null: EXIT");
                    return false;
                }

                Log.Add("  EbicsSendSyncBankKeys");

                if (EbicsGetBankKeys(BankID, contact, secMedium))
                {
                    bool Success = clsEbicsSend.EbicsSendHKD(bank.BankID, contact, secMedium);
                    Log.Add("  Result = " + Success);

                    if ( Success )
                    {
                        MessageBox.Show("Synchronisierung des Zugangs erfolgreich");
                    }
                    return Success;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Bei der Synchronisierung des Zugangs ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Aufruf aus UploadDialog.vb für PTK wird gerade nicht im Asyn verwendet
        /// </summary>
        /// <param name="BankID"></param>
        /// <returns></returns>
        public bool AsyncProtokoll(int BankID)
        {
            try
            {
                Log.ShowAktion("EBICS-Protokoll abrufen");

                clsBankDaten bank = new clsBankDaten();
                bank.BankID = BankID;
                Log.Add("Kontakt lesen und setzen");
                EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
                if (contact == null)
                    return false;
                IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
                if (secMedium == null)
                {
                    Log.Add("  secMedium == null: EXIT");
                    return false;
                }
                bool Success;
                Success = clsEbicsSend.EbicsSendPTK(BankID, contact, secMedium);
                // PTK wird auch im UploadD verwendet und Ergebnis wird angezeigt EbicsCodeResult
                FinishLog();
                return Success;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Bei der Synchronisierung des Zugangs ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Runs the HKD account refresh inside a new connection window. The window is built
        /// directly instead of through InitConnWin, so its progress events are not passed on to
        /// this class's events.
        /// </summary>
        public bool Sync(int BankID)
        {
            if (!Global.Init())
                return false;

            Log.Add("HKD - Konten/Zugang aktualisieren");

            Global.frmConn = new frmConnection(SendFinished, this, null, 0);
            Global.frmConn.DoSync(this, BankID);

            return true;
        }

        /// <summary>
        /// Same pattern as Sync but runs the combined bank-key download and account refresh through
        /// DoBankKeysAndSync, returning true once that call returns.
        /// </summary>
        public bool BankKeysAndSync(int BankID)
        {
            if (!Global.Init())
                return false;

            Log.Add("BankKeys and Sync");

            Global.frmConn = new frmConnection(SendFinished, this, null, 0);
            Global.frmConn.DoBankKeysAndSync(this, BankID);

            return true;
        }

        /// <summary>
        /// Whatever window is currently stored in Global.frmConn is used as the owner of the
        /// password dialog, and the dialog's result is returned.
        /// </summary>
        public bool ChangePIN(int BankID)
        {
            if (!Global.Init())
                return false;

            Log.Add("ChangePIN");

            clsBankDaten bank = new clsBankDaten();
            bank.BankID = BankID;
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);

            return EbicsChangePasswordForm.ChangePassword(Global.frmConn, "PIN ändern", contact);
        }

        public void PrintIniBrief(int BankID)
        {
            if (!Global.Init())
                return;

            Log.Add("Print INI");

            clsBankDaten bank = new clsBankDaten();
            bank.BankID = BankID;
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
            // The key medium is adopted into the contact before the letter is generated, so the
            // letter is built from the keys held on that medium.
            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
            contact.AdoptSecurityMedium(secMedium);
            EbicsAdmin.GenerateUserKeysIniLetter(contact);
        }



        /// <summary>
        /// Lädt die Kontakt-Daten für BankID und erhöht die Schlüssellänge im Medium und beim Institut.
        /// </summary>
        /// <param name="BankID"></param>
        public void UpgradeKeys(int BankID)
        {
            // Sets the log title first so that everything logged during the upgrade appears under
            // this heading.
            Log.Titel = "EBICS Schlüsseländerung";
            Log.Add("Upgrade Keys");

            if (!Global.Init()) return;

            // Kontaktdaten aus dem Medium lesen und setzen
            clsBankDaten bank = new clsBankDaten();
            bank.BankID = BankID;
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
            contact.AdoptSecurityMedium(secMedium);

            Log.Add("UpgradeKeys - showForm");

            // This window has no completion handler and no banks. It is shown non-modally and
            // passed as the owner to the library's upgrade routine, then closed at the end.
            frmConnection connWin = new frmConnection(null, this, null, 0);
            connWin.Show();
            connWin.Text = "Schlüssel-Länge erhöhen";

            Log.Add("Upgrade Keys aufrufen");

            EbicsOrder order = EbicsAdmin.UpgradeKeys(connWin, contact);
            // A null order and an order without success lead to the same user message. Only the
            // unsuccessful order also shows detailed results, and only a successful one saves the
            // contact to the database.
            if (order == null)
            {
                Log.Add("UpgradeKeys nicht erfolgreich - order == null");
                MessageBox.Show("Schlüssel-Länge erhöhen war nicht erfolgreich." + Environment.NewLine +
                    "Bei generellen Problemen oder wenn Sie EBICS-Version 2.3 nutzen, müssen Sie den Zugang bei der Bank zurücksetzen lassen und neue Schlüssel einreichen.", "Schlüssel-Länge erhöhen");
            }
            else
            {
                if (order.Success)
                {

                    Log.Add("UpgradeKeys erfolgreich - Write Contact to DB");

                    clsDb.EbicsSaveContactToDB(contact);
                }
                else
                {
                    MessageBox.Show("Schlüssel-Länge erhöhen war nicht erfolgreich." + Environment.NewLine +
                        "Bei generellen Problemen oder wenn Sie EBICS-Version 2.3 nutzen, müssen Sie den Zugang bei der Bank zurücksetzen lassen und neue Schlüssel einreichen.", "Schlüssel-Länge erhöhen");
                    Log.Add("UpgradeKeys nicht erfolgreich");
                    clsResult.EbicsShowResults(order);
                }

                // The transaction trace is logged whenever an order object came back, whether it
                // succeeded or not.
                Log.AddEbics("UpgradeKeys", order.TransactionTraceText);
            }

            Log.Add("UpgradeKeys - hideForm");

            connWin.Close();
            connWin = null;
        }


        public bool GetAndShowSignOrders(int BankID)
        {
            if (!Global.Init())
                return false;

            clsBankDaten bank = new clsBankDaten();
            bank.BankID = BankID;
            Log.Add("Kontakt lesen und setzen");
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
            if (contact == null)
                return false;

            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
            if (secMedium == null)
            {
                Log.Add("  secMedium == null: EXIT");
                return false;
            }

            // The key medium is released after the signature order overview has been shown.
            clsEbicsSend.GetAndShowVEU(BankID, contact, secMedium);
            secMedium.Release();
            FinishLog();

            return true;
        }

        /// <summary>
        /// Only stores and returns the flag; nothing in this class reads it.
        /// </summary>
        public bool ShowDebug
        {
            set { mShowDebug = value; }
            get { return mShowDebug; }
        }


        public string GetLog()
        {
            return Log.GetLog();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="modus">send/sync/bankkeys/keysync/protokoll</param>
        /// <param name="Banken">auszuführendene Aufträge. null wenn sync od bankkeys</param>
        /// <param name="Status"></param>
        /// <param name="BankID"></param>
        /// <returns></returns>
        public bool SendAsync(String modus, clsBanken Banken, int Status, int BankID)
        {
            // modus: send, sync, bankkeys, keysync, protokoll

            bool Success = false;

            if (modus == "send")
            {
                Success = AsyncSendBanken(Banken, Status);
            }
            else if (modus == "paypal")
            {
            }
            else if (modus == "sync")
            {
                Success = AsyncGetKonten(BankID);
            }
            else if (modus == "bankkeys")
            {
                Success = AsyncGetBankKeys(BankID);
            }
            else if (modus == "keysync")
            {
                Success = AsyncGetKeysAndSync(BankID);
            }
            else if (modus == "protokoll")
            {
                Success = AsyncProtokoll(BankID);
            }

            Log.Add("Before FinishLog");
            FinishLog();

            return Success;
        }

        /// <summary>
        /// Sends the orders of each bank in the batch through PayPal or EBICS according to its
        /// Modus and returns the AND of all results. For example, PayPal true and EBICS false gives
        /// false, but the EBICS bank is still tried after the PayPal one.
        /// </summary>
        public bool AsyncSendBanken(clsBanken Banken, int Status)
        {
            try
            {
                bool Success = false;
                bool SuccessSum = true;

                // Resets the cancel flag, marks the batch as active and sets the progress counter
                // to zero before the loop; Conn_Progress reads that counter.
                Banken.CancelSend = false;
                Banken.SendActive = true;
                Banken.Progress = 0;

                if (Global.DebugLog)
                {
                    Log.ShowProgress("Achtung: es wird ein unverschlüsseltes Protokoll erstellt");
                    Log.ShowProgress(Global.PathLog);
                }

                // über alle Banken/Konten iterieren, Aufträge absetzen protokollieren und Status setzen
                // Send Transaktion aufrufen mit users-HBCIBank-objekt
                // Status für jeden Auftrag setzen
                Log.Add("SendBanken");
                foreach (clsBankDaten bank in Banken)
                {
                    // Cancellation is checked before each bank, so a cancel takes effect between
                    // banks, not inside a bank that is already sending.
                    if (Banken.CancelSend)
                    {
                        break;
                    }

                    if (bank.AnzAuftr > 0)
                    {
                        Log.Add("SendBank: " + bank.BankName + "  Modus=" + bank.Modus);

                        if (bank.Modus == HbSecModus.HbPayPal)
                        {
                            Success = clsPayPal.PayPalSend(bank, Status, Banken);
                        }
                        else if (bank.Modus == HbSecModus.EBICS)
                        {
                            Success = clsEbicsSend.EbicsSendOrders(bank, Status, Banken);
                        }
                        SuccessSum &= Success;
                    }
                }

                // Aufträge mit diesem Status löschen
                if (Status == 128)
                {
                    clsDb.LoescheAuftraege(Status);
                }

                return SuccessSum;
            }
            catch (Exception ex)
            {
                Log.Add("Fehler: " + ex.ToString());
                MessageBox.Show("Fehler: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Pads each field to two digits, for example 9:05:07 becomes "090507".
        /// </summary>
        private string ConvTime2Hbci(DateTime Zeit)
        {
            //HBCI-Zeit : "HHMMSS" = hh:mm:ss

            String Minute = Zeit.Minute.ToString().PadLeft(2, '0');
            String Sekunde = Zeit.Second.ToString().PadLeft(2, '0');
            return Zeit.Hour.ToString().PadLeft(2, '0') + Minute + Sekunde;
        }

        private void FinishLog()
        {
        }



        private void InitConnWin()
        {
            InitConnWin(null, 0);
        }

        /// <summary>
        /// Creates the window and stores it in Global.frmConn. All four window events are attached
        /// together, and only when this class's Progress event has a subscriber, so the other
        /// events are not passed on without one.
        /// </summary>
        private void InitConnWin(clsBanken Banken, int Status)
        {
            // [connection progress dialog]
            Global.frmConn = new frmConnection(SendFinished, this, Banken, Status);
            if (Progress != null)
            {
                Global.frmConn.Progress += new frmConnection.DelProgress(Conn_Progress);
                Global.frmConn.Aktion += new frmConnection.DelAktion(Conn_Aktion);
                Global.frmConn.Status += new frmConnection.DelStatus(Conn_Status);
                Global.frmConn.ProgressLastRow += new frmConnection.DelProgress(Conn_ProgressLastRow);
            }
        }

        private void Conn_ProgressLastRow(string text, clsBanken banken)
        {
            if (ProgressLastRow != null)
            {
                ProgressLastRow(text);
            }
        }

        private void Conn_Status(string text)
        {
            if (StatusChanged != null)
            {
                StatusChanged(text);
            }
        }

        private void Conn_Aktion(string text)
        {
            if (ShowAction != null)
            {
                ShowAction(text);
            }
        }

        /// <summary>
        /// Multiplies before dividing in integer arithmetic, for example 3 of 8 orders gives 300 /
        /// 8 = 37 percent. Send only builds batches whose Requests total is above zero, and a null
        /// batch raises nothing.
        /// </summary>
        private void Conn_Progress(string text, clsBanken Banken)
        {
            if (Progress != null)
            {
                if (Banken != null)
                {
                    Progress(100 * Banken.Progress / Banken.Requests, text);
                }
            }
        }

        /// <summary>
        /// ShowDialog blocks until the window is closed, so callers continue only afterwards.
        /// </summary>
        private void ShowConnWin()
        {
            InitConnWin();
            Global.frmConn.ShowDialog();
        }

        /// <summary>
        /// Uses DoSend instead of ShowDialog, so it is the window's DoSend method that carries out
        /// the batch for this status.
        /// </summary>
        private void ShowConnWin(clsBanken Banken, int Status)
        {
            InitConnWin(Banken, Status);
            Global.frmConn.DoSend();
        }

        /// <summary>
        /// Clears the global reference after closing so that no later call works with a closed
        /// window.
        /// </summary>
        private void CloseConnWin()
        {
            Global.frmConn.Close();
            Global.frmConn = null;
        }

    }
}

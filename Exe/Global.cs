/*
 * Holds application-wide state for the main executable and the startup, shutdown and help actions
 * built on it. Init must run after MainWin and Comm are assigned: it hands MainWin to several
 * libraries as dialog owner, reads paths from MibelixOption into the static path fields and
 * refreshes the bank code database copy. Programmende runs a fixed shutdown sequence in which the
 * open-orders prompt and the current page can each stop closing, and it runs the automatic exports
 * before the page is asked. Most remaining methods open a document or web page and show any
 * failure in a message box instead of throwing.
 */
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.DockControls;
using Mibelix.Syleno.Exe.Forms;
using Mibelix.Syleno.Exe.Pages;
using Mibelix.Syleno.Export;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Wizard;
using Mibelix.Syleno.Login;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Mibelix.Syleno.Db;
using Log = Mibelix.Syleno.Procs.Log;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Allgemeine Funktionen für MIBELIX-SyleNo
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Main window shared with the other libraries as dialog owner; Init copies this reference
        /// into them, so it has to be set before Init runs.
        /// </summary>
        public static MainWindow MainWin = null;
        /// <summary>
        /// Page currently shown in the main frame; Programmende stores its title as a setting and
        /// lets it stop closing, and clsForms.ShowKatWindow refreshes it when it is the
        /// transactions page.
        /// </summary>
        public static MibelixPageBase CurrentPage = null;
        public static pageAuswertung pageAusw = null;
        public static bool CancelUnload = false;
        /// <summary>
        /// Filled from the skin folder in Init and handed to DockControls by reference, so both
        /// sides use the same instance.
        /// </summary>
        public static MibelixImages Images = new MibelixImages();
        public static Connection Db_BLZ;

        /// <summary>
        /// The path fields are read from settings in Init and joined directly to file names, as in
        /// PathFixData + "blz.ai9", so a combined path is only correct when the stored setting ends
        /// with a path separator.
        /// </summary>
        public static string PathFixData;
        public static string PathAppData;
        public static string PathAllUser;
        public static string PathSkin;
        public static string ProgrammName;
        public static string PathSyleNo;

        /// <summary>
        /// Init sets Comm.Owner, so Comm must be assigned before Init; SetRowAutoHeight checks it
        /// for null and then keeps the default height.
        /// </summary>
        public static MibelixComm Comm;

        /// <summary>
        /// Globale Optionen und Pfade initialisieren
        /// </summary>
        /// <returns></returns>
        public static bool Init()
        {
            Log.Add("Global.Init");
            // The set is filled before the reference is shared on the next line, so DockControls
            // receives it already loaded.
            Images.Fill(MibelixOption.GetSetting(MibelixOption.mibelixSettings.SkinFolder));
            
            Mibelix.Syleno.DockControls.Global.Images = Images;
            Mibelix.Syleno.DockControls.Global.Owner = MainWin;

            Mibelix.Syleno.Grids.Global.Owner = MainWin;
            Mibelix.Syleno.Wizard.Global.Owner = MainWin;

            MibelixOption.Owner = MainWin;
            Mibelix.Syleno.Login.Global.Owner = MainWin;
            Comm.Owner = MainWin;
            Mibelix.Syleno.WpfControls.Global.Owner = MainWin;

            
            // Settings are read again on each Init call, so a later call picks up changed values.
            ProgrammName = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgrammName); 
            PathSyleNo = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathMibelixSyleno);
            PathFixData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathMibelixFixData);
            PathAppData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathMibelixAppData);
            PathAllUser = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathMibelixAllUser);
            PathSkin = MibelixOption.GetSetting(MibelixOption.mibelixSettings.SkinFolder);

            Log.Add("BLZ Datenbank prüfen");

            // The file under PathFixData is the source, and any copy under PathAllUser is replaced
            // on each Init. Deleting first is needed because File.Copy without the overwrite flag
            // throws when the target exists; if the delete fails, the copy below fails as well,
            // and both errors are only logged.
            if (File.Exists(PathFixData + "blz.ai9"))
            {
                if (File.Exists(PathAllUser + "blz.ai9"))
                {
                    try
                    {
                        Log.Add("BLZ Datenbank löschen");
                        File.Delete(PathAllUser + "blz.ai9");
                        Log.Add("Vorhandene BLZ Datenbank gelöscht");
                    }
                    catch (Exception ex)
                    {
                        Log.Add("Die Bankleitzahl - Datenbank kann nicht gelöscht oder kopiert werden.");
                        Log.Add(ex.Message);
                    }
                }
                try
                {
                    Log.Add("Copy BLZ Datenbank");
                    File.Copy(PathFixData + "blz.ai9", PathAllUser + "blz.ai9");
                }
                catch (Exception ex)
                {
                    Log.Add("Fehler beim Kopieren der Bankleitzahl - Datenbank");
                    Log.Add(ex.Message);
                }
            }
            else
            {
                Log.Add("BLZ Datenbank nicht gefunden");
                // A missing source only shows a message; startup is not stopped.
                MessageBox.Show("Bankleitzahl-Datenbank nicht gefunden:\n" + PathFixData + "blz.ai9", "Init");
            }


            // Init returns true on every path, including when the bank code database could not be
            // copied.
            return true;
        }

        /// <summary>
        /// Anwendung beenden
        /// </summary>
        public static bool Programmende(bool CloseSilently)
        {
            // Returns false to keep the application open and true once page, layout, login and
            // account data are released. CloseSilently skips the open-orders prompt and the chip
            // card reminder, but the exports below still run.
            Log.Add("EXIT: Programmende Start");

            // Offene Aufträge fragen!
            if (!OffeneAuftrFragen(CloseSilently))
            {
                Log.Add("EXIT: OffeneAuftrFragen = false");
                return false;
            }
            Log.Add("EXIT: CheckCardInserted");
            // Chipkarte
            if (!CloseSilently && MibelixOption.GetFlag(MibelixOption.mibelixFlags.CheckCardInserted))
            {
                // The card check is skipped when neither a reader nor a driver name is configured;
                // a card still in the reader only produces a message and does not stop shutdown.
                if (string.IsNullOrEmpty(MibelixOption.Serializer.AllUsers.Reader.StandardReader.Reader) && string.IsNullOrEmpty(MibelixOption.Serializer.AllUsers.Reader.StandardReader.Driver))
                {
                    Log.Add("EXIT: Kein Leser eingerichtet");
                }
                else
                {
                    Log.Add("EXIT: Reader = " + MibelixOption.Serializer.AllUsers.Reader.StandardReader.Reader);
                    Log.Add("EXIT: Driver = " + MibelixOption.Serializer.AllUsers.Reader.StandardReader.Driver);
                    Log.Add("EXIT: reader.IsCardInserted");
                    Mibelix.Syleno.Chipcard.MibelixCardReader reader = new Mibelix.Syleno.Chipcard.MibelixCardReader();
                    if (reader.IsCardInserted())
                    {
                        Log.Add("EXIT: CardIsInserted");
                        MibelixOption.MsgBox("Ihre Chipkarte befindet sich noch im Lesegerät.", "Chipkarte",
                            System.Windows.MessageBoxButton.OK, MibelixOption.mibelixFlags.CheckCardInserted);
                    }
                }

            }
            // Both exports run before the current page is asked whether it may close, so they have
            // already happened when PageClosing returns false below.
            Log.Add("EXIT: StartADOExport");
            // Automatischen Export starten
            StartADOExport();
            Log.Add("EXIT: StartAutoExport");
            // Automatischen Export starten
            StartAutoExport();

            if(CurrentPage != null)
            {
                // The title is stored before PageClosing is asked, so the setting is written even
                // when closing is then stopped.
                string Parameter = MibelixOption.GetPageTitle(CurrentPage.Page);
                MibelixOption.SetSetting(MibelixOption.mibelixSettings.CurrentPage, Parameter);
            }
            Log.Add("EXIT: LoescheFenster");

            // A page refusal returns false after the earlier steps have run; nothing done before
            // this point is undone.
            if (CurrentPage != null && !CurrentPage.PageClosing())
            {
                Log.Add("EXIT: PageClosing = false, Page = " + CurrentPage.Title);
                return false;
            }
            // The frame is emptied before the dock layout is saved and the user is logged out.
            MainWin.fraMain.Content = null;
            // Layout schreiben
            MainWin.mainDock.SaveLayout();

            // Logout runs before the account and category lists are cleared, and the PDF files are
            // deleted afterwards.
            User.Logout(true);
            clsAuszug.DeletePdfFiles();

            // After this, code reading these fields sees null instead of the closed page or the
            // released account data.
            CurrentPage = null;
            pageAusw = null;
            User.Konten = null;
            User.Kategorien = null;
            Log.Add("EXIT: Programmende End");
            return true;


        }

        /// <summary>
        /// Fragen nach offenen Aufträgen
        /// </summary>
        /// <param name="CloseSilently"></param>
        /// <returns></returns>
        private static bool OffeneAuftrFragen(bool CloseSilently)
        {
            // Returns true when shutdown may continue. The prompt is skipped entirely for silent
            // closing, for demo data or when the OffAuftrFragen flag is off.
            if (!CloseSilently && !User.IsDemoDaten && MibelixOption.Flag.OffAuftrFragen)
            {
                // es gibt offene Aufträge
                Mibelix.Syleno.Db.RecordSet rs = new Mibelix.Syleno.Db.RecordSet("SELECT * FROM Aufträge WHERE Typ = " + (int)AuftragsTypEnum.atOpen +
                    " AND Status = " + (int)AuftragsStatusEnum.tsTaken, User.Db);
                // Only open orders with taken status are selected; each row is then counted only
                // if its account is loaded and the user holds both sender rights for it.
                if (rs.RecordCount > 0)
                {
                    Log.Add("EXIT: OffeneAuftrFragen : Count = " + rs.RecordCount);
                    int c = 0;
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        // Example: three selected rows where one account is missing from
                        // User.Konten give c = 2, and the prompt reports 2 open orders.
                        int KtoId = rs.GetLong("KontoID");
                        if (User.Konten.Exists(KtoId) && MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.SenderState,KtoId) &&
                            MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.SenderHis, KtoId))
                                c ++;
                        rs.MoveNext();
                    }
                    rs.Close();
                    // wenn noch offene Aufträge vorhanden....
                    if (c > 0)
                    {
                        // Yes sends the orders and stops shutdown if sending fails, No continues
                        // without sending, and Cancel stops shutdown.
                        MessageBoxResult res = MibelixOption.MsgBox("Es gibt " + c + " offene Aufträge. Möchten Sie diese vor Beenden des Programms abschicken?",
                            "Offene Aufträge", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MibelixOption.mibelixFlags.OffAuftrFragen);
                        if (res == MessageBoxResult.Yes)
                        {
                            // Aufträge senden
                            if (!Mibelix.Syleno.Exe.clsSend.HbDoSend(false, false, false))
                            {
                                // Fehler beim Banking
                                return false;
                            }
                        }
                        else if (res == MessageBoxResult.Cancel)
                        {
                            return false;
                        }
                    }
                }
            }
            // Reached when no prompt was needed, no order was counted, the user chose No, or
            // sending succeeded.
            return true;
        }

        /// <summary>
        /// Runs the export selected by the ExAutoADO flag during shutdown. Any exception is shown
        /// in a message box and swallowed, so a failing export does not end Programmende early.
        /// </summary>
        private static void StartADOExport()
        {
            try
            {
                // prüfen, ob Autom. ADO nach Programmende eingetragen ist.
                if (MibelixOption.Flag.ExAutoADO)
                {
                    Log.Add("EXIT: AutoADO Flag gesetzt");
                    // The non-short-circuit & evaluates both right checks, with the same result as
                    // &&; the export needs both rights for every account.
                    bool r = MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.ListUmsatz) &
                        MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.ListSaldo);
                    if (r)
                    {
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.StartAutoADO, false))
                        {                           
                            Log.Add("EXIT: Start autoado");
                            // Only the constructor call is made here; the created object is not
                            // stored.
                            MibelixExport exp = new MibelixExport(eExportParams.AutoADO, User.Db);
                        }
                    }
                    else
                        MibelixOption.MsgBox("Um Daten zu exportieren, benötigen Sie das Recht, für alle Konten Umsätze und Salden zu sehen");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "StartADOExport");
            }
        }

        /// <summary>
        /// Same sequence as StartADOExport, but driven by the ExAutoPrgEnd flag, the ExAutoClose
        /// function check and the AutoEnd export parameter.
        /// </summary>
        private static void StartAutoExport()
        {
            try
            {
                // prüfen, ob Autom. Export bei Programmende eingetragen ist.
                if (MibelixOption.Flag.ExAutoPrgEnd)
                {
                    Log.Add("EXIT: AutoExport Flag gesetzt");
                    bool r = MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.ListUmsatz) &
                        MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.ListSaldo);
                    if (r)
                    {
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ExAutoClose, false))
                        {                           
                            Log.Add("EXIT: Start Export");
                            MibelixExport exp = new MibelixExport(eExportParams.AutoEnd, User.Db);
                        }
                    }
                    else
                        MibelixOption.MsgBox("Um Daten zu exportieren, benötigen Sie das Recht, für alle Konten Umsätze und Salden zu sehen");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "StartAutoExport");
            }
        }


        /// <summary>
        /// Datei starten
        /// </summary>
        /// <param name="path"></param>
        /// <param name="arguments"></param>
        public static bool StartProgram(string path, string arguments)
        {
            // Returns true once the process has been started and false after the error message;
            // the started process is not waited for.
            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = path;
                proc.StartInfo.Arguments = arguments;
                // Documents such as the manual's PDF open with the program Windows assigns to them.
                proc.StartInfo.UseShellExecute = true;
                proc.Start();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Start von\n" + path + "\n" + ex.Message, "StartProgram");
                return false;
            }
        }

        public static void ZeigeSupport()
        {
            try
            {
                // UseShellExecute must be true for a URL so the system's default handler opens it;
                // the other web methods below use the same pattern.
                Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.finanzsoftware.example/support.html") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Support-Seite\n" + ex.Message, "ZeigeSupport");
            }
        }

        public static void ZeigeAktuelleHinweise()
        {
            try
            {
                Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.finanzsoftware.example/aktuelles") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der aktuellen Hinweise\n" + ex.Message, "ZeigeAktuelleHinweise");
            }
        }

        public static void ZeigeHandbuch()
        {
            try
            {
                // StartProgram shows its own errors and its return value is ignored here, so this
                // catch only covers failures before that call.
                string filename = PathFixData + "MIBELIX-SyleNo9Handbuch.pdf";
                StartProgram(filename, "");

            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen des Handbuchs\n" + ex.Message, "ZeigeHandbuch");
            }
        }

        public static void ZeigeNeuerungen()
        {
            try
            {
                string filename = PathFixData + "MIBELIX-SyleNo9 Neuerungen.pdf";
                StartProgram(filename, "");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Neuerungen\n" + ex.Message, "ZeigeNeuerungen");
            }
        }

        public static void ZeigeUpdates()
        {
            try
            {
                Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.finanzsoftware.example/forum/viewforum.php?f=1") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Updates\n" + ex.Message, "ZeigeUpdates");
            }
        }

        /// <summary>
        /// MIBELIX-SyleNo Homepage anzeigen
        /// </summary>
        public static void ZeigeHP()
        {
            try
            {
                Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.finanzsoftware.example") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Internet-Seite\n" + ex.Message, "ZeigeHP");
            }
        }

        /// <summary>
        /// FAQ anzeigen
        /// </summary>
        public static void ZeigeFaq()
        {
            try
            {
                Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.finanzsoftware.example/faq") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der FAQ\n" + ex.Message, "ZeigeFaq");
            }
        }

        public static bool ZeigeWillkommen()
        {
            // Returns whether the welcome dialog was accepted; on acceptance the overview page
            // starts its customisation, but only if that page exists.
            Log.Add("pageUebersicht: Show Willkommen 9");
            frmWillkommen frm = new frmWillkommen();          
            frm.ShowDialog();
            if (frm.Result)
            {
                if (clsPages.pgUebersicht != null)
                {
                    clsPages.pgUebersicht.StartAnpassen();
                }
            }
            return frm.Result;
        }

        public static void ZeigeForum()
        {
            try
            {
                Process.Start(new System.Diagnostics.ProcessStartInfo("https://forum.finanzsoftware.example") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen des Forums\n" + ex.Message, "ZeigeForum");
            }
        }

        public static void ZeigeFestgeld()
        {
            try
            {
                Process.Start(new System.Diagnostics.ProcessStartInfo("https://festgeld.fmh.de/") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Festgeld-Seite\n" + ex.Message, "ZeigeFestgeld");
            }
        }

        public static void ZeigeTagesgeld()
        {
            try
            {
                Process.Start(new System.Diagnostics.ProcessStartInfo("https://tagesgeld.fmh.de/") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Tagesgeld-Seite\n" + ex.Message, "ZeigeTagesgeld");
            }
        }

        public static void ZeigeBaufi()
        {
            try
            {
                Process.Start(new System.Diagnostics.ProcessStartInfo("https://baufinanzierung.example/") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Support-Seite\n" + ex.Message, "ZeigeSupport");
            }
        }

        public static void SetRowAutoHeight()
        {
            // 26 is kept when Comm is null or the state matches neither case below.
            int h = 26;
            if(Comm!=null)
            {
                
                mibelixCommState c = Comm.User.State;
                // A state value below 10 is replaced by TestVer before the switch; for example, if
                // TestVer is Professional, the height becomes 22.
                if ((int)c < 10) c = Comm.User.TestVer;
               
                switch (c)
                {
                    case mibelixCommState.Professional:
                        h = 22;
                        break;
                    case mibelixCommState.License:
                        h = 24;
                        break;
                    default:
                        h = 26;
                        break;
                }
            }
            // The result is written to the shared option setting rather than returned.
            MibelixOption.Setting.RowMinHeightAuto = h;
        }
    }
}

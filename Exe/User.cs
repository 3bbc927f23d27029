/*
 * Holds the signed-in user's session as static state and runs its whole life cycle: login and user
 * switching, opening the database, loading what a session needs, and logout with balance saving,
 * options saving and file backups. Init, Change, Add, InitArchiv and StartDemoDaten each set the
 * user identity, database path and options file, then all lead into pInitUser, which opens Db and
 * fills Konten, Kategorien, the active account and the four-eyes flags in a fixed order. Other
 * code reads these static fields directly (Db, AktivKonto, AlleKonten, SaveBuch, SaveSend), so a
 * user switch calls Logout before the fields are overwritten. The account-list helpers and the
 * UserCanEdit/UserCanSend checks read this state but never open or close the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

using Mibelix.Syleno.DockControls;
using Mibelix.Syleno.Login;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Secure;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Exe.Classes;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Backup;
using Mibelix.Syleno.Exe.Forms;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Exe.Pages;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.WpfControls;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Auswertung;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Mibelix.Syleno.Exe.DemoDaten;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using Log = Mibelix.Syleno.Procs.Log;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// All members are static, so there is exactly one session per process and every init path
    /// overwrites the same fields.
    /// </summary>
    internal static class User
    {
        /// <summary>
        /// Read by Change to offer switching back to the previous user, and cleared there after a
        /// successful re-init; while it is set, Change also skips Logout.
        /// </summary>
        public static bool IsRechteTest = false;

        /// <summary>
        /// The instance is never replaced here; FillKonten calls Fill on it during each init, so
        /// code holding this reference sees the new user's accounts.
        /// </summary>
        public static MibelixKonten Konten = new MibelixKonten();

        //----- Benutzerrechte

        public static bool SaveBuch = false;

        /// <summary>
        /// Set together with SaveBuch by LoadUserSaveFlags: both become true under the four-eyes
        /// rule, otherwise both come from the tbDatenAB record.
        /// </summary>
        public static bool SaveSend = false;

        /// <summary>
        /// Backing field of Is4AugenPrinzip; LoadUserSaveFlags recomputes it on every init.
        /// </summary>
        private static bool mIs4Augen = false;

        /// <summary>
        /// Reserved user id of the demo database; IsDemoDaten compares against it, and Logout's
        /// backup prompt only runs for ids strictly between 0 and this value.
        /// </summary>
        private const int USERID_DEMO = 999;

        /// <summary>
        /// Rebuilt from Db in pInitUser; for demo data it is created once before the demo records
        /// are generated and again after the accounts are loaded.
        /// </summary>
        public static MibelixKategorien Kategorien = null;

        public static MibelixKostenstellen Kostenstellen = null;

        /// <summary>
        /// Path of the user's database; pInitUser opens it unless an archive is shown, and
        /// IsSqlServer decides from its extension.
        /// </summary>
        public static string DbPath;

        /// <summary>
        /// Shared connection for every query in this class, also handed to Comm.Database in
        /// pInitUser; Logout sets it to null after closing.
        /// </summary>
        public static Connection Db;

        /// <summary>
        /// Kept in step with AktivKonto by SetzeAktivesKonto and the fallbacks in FillKonten and
        /// pInitUser; choosing all accounts does not change it, so it keeps the last single
        /// account.
        /// </summary>
        public static int AktivKontoId = 0;

        public static KontoDaten AktivKonto = null;

        /// <summary>
        /// Loaded from Db in pInitUser right after the active account is chosen.
        /// </summary>
        public static clsGlaeubigerID GID;

        /// <summary>
        /// When true, pInitUser opens ArchivPfad instead of DbPath and skips the version check, the
        /// user-name write and demo handling; Logout then saves no balances and no options.
        /// </summary>
        public static bool Archiv;

        public static string ArchivPfad;

        /// <summary>
        /// Reset near the end of pInitUser; Logout makes an automatic file backup only when it is
        /// true and the data is not demo data.
        /// </summary>
        public static bool DataChanged;

        public static string AuszugRootPath;

        public static bool AuszugRelativ;

        public static string LetzterAbrufDatum;

        public static string LetzterAbrufText;

        public static DateTime LastUmsDatum;

        public static int LastUmsId;

        #region  Properties

        /// <summary>
        /// Set from the login dialogs; USERID_DEMO marks the demo database, and Logout treats ids 1
        /// to 998 as real users for the backup prompt.
        /// </summary>
        public static int UserId
        {
            get;
            set;
        }

        /// <summary>
        /// Written into the Optionen record, shown in the window title, used to load a restricted
        /// rights profile and compared with the user stored in an order signature by the four-eyes
        /// checks.
        /// </summary>
        public static string UserName
        {
            get;
            set;
        }

        /// <summary>
        ///  is DB open for all?
        /// </summary>
        public static bool IsDBOpenAllUser
        {
            get;
            set;
        }

        public static string OptPath
        {
            get;
            set;
        } 

        /// <summary>
        /// True while the all-accounts entry is selected; set by SetzeAktivesKonto for ids of 0 or
        /// less and by FillKontoListe, and cleared by every call of SetzeAktivesKonto(KontoDaten),
        /// even with a null account.
        /// </summary>
        public static bool AlleKonten
        {
            get;
            set;
        }
        #endregion Properties

        #region init, change, add, edit

        /// <summary>
        /// Startup without a dock: forwards null for dock and panel and a column width of 0.
        /// </summary>
        public static bool Init(MibelixRibbon ribbon)
        {

            return (Init(ribbon, null, null, 0));
        }

        /// <summary>
        /// Runs the login dialog and, on success, stores the user, decides whether other databases
        /// stay reachable, runs the update check, lays out dock and grid rows and hands over to
        /// StartDemoDaten or pInitUser. Returns false when login is cancelled, the update check
        /// returns true or initialisation fails.
        /// </summary>
        public static bool Init(MibelixRibbon ribbon, MibelixDock mainDock, StackPanel spDock, int colLeftWidth)
        {
            try
            {
                MibelixLogin login = new MibelixLogin();

                int userID = 0;
                string userName = "";
                Log.Add("User.Init.Login");
                // DbPath is a static field passed by reference, so the login dialog sets it
                // directly before anything else of the session exists.
                if (login.Login(ref userID, ref userName, ref DbPath))
                {
                    // UserId is stored before the demo test below because IsDemoDaten reads it.
                    UserId = userID;

                    //---- Login auf Einzeldatenbank ohne Rechte auf die andere Datenbanken  werden geblockt.
                    if (IsDemoDaten)
                    {
                        // Demo data never keeps other databases open for all users, whatever the
                        // login profile says.
                        IsDBOpenAllUser = false;
                    }
                    else
                    {
                        IsDBOpenAllUser = login.ActiveUser.IsAllDBUser;
                    }
                    StartProgress(10);
                    Log.Add("Login erfolgreich: " + userName);

                    //---- UPDATE-CHECK  ist als Dialog geschlossen                    
                    if (clsUpdate.UpdateCheck(false))
                    {
                        // A true result from UpdateCheck ends startup here without loading any
                        // session data.
                        Log.Add("User.Init: UpdateCheck - Return false");
                        return false;
                    }

                    //---------------------------

                    UserName = userName;
                    Log.Add("Init Dock");
                    Global.MainWin.mainDock.Init(Global.MainWin.spDock);
                    Global.MainWin.RefreshLayout(false);   // DOCK LAYOUT

                    Log.Add("Set Grid Height");
                    Global.SetRowAutoHeight();
                    // Both banner rows start hidden; pInitUser later shows the demo row at a
                    // height of 30 for demo data only, and hides the archive row again on every
                    // non-archive init.
                    Global.MainWin.rowDemoDaten.Height = new GridLength(0);
                    Global.MainWin.rowArchivClose.Height = new GridLength(0);
                    StartProgress(20);
                    if (IsDemoDaten)
                    {
                        // Login already set UserId to the demo id, so StartDemoDaten runs with
                        // byMenu false: it skips logout and identity change and only rebuilds the
                        // demo database.
                        return (StartDemoDaten(ribbon, false));
                    }
                    else
                    {
                        // Real data: no restart, automatic fetch enabled.
                        return (pInitUser(ribbon, false, true));
                    }
                }
                else
                {
                    Log.Add("Login = false");
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception during login or setup is shown in a message box and ends init with
                // false.
                MessageBox.Show(ex.Message, "User.Init");
                return false;
            }
        }


        /// <summary>
        /// Starts a session on ArchivPfad; pInitUser takes the archive branch only if Archiv is
        /// already true, so the caller sets Archiv and ArchivPfad first. Automatic fetch stays off,
        /// and errors are shown and turned into false.
        /// </summary>
        public static bool InitArchiv(MibelixRibbon ribbon)
        {
            try
            {
                Global.MainWin.rowDemoDaten.Height = new GridLength(0);
                return (pInitUser(ribbon, false, false));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "User.InitArchiv");
                return false;
            }
        }

        /// <summary>
        /// wird von benutzer-add/edit  und Login aufgerufen 
        /// </summary>
        /// <returns></returns>
        public static bool Change(MibelixRibbon ribbon)
        {
            // These locals hide the static UserId and UserName of the class; the statics are
            // written only after ChangeUser succeeds.
            int UserID = 0;
            string UserName = "";
            string UsrPath = "";
            string UsrOpt = "";
            // isDemo is passed on to ChangeUser; it starts as the current demo state and is forced
            // to true when leaving a rights test.
            bool isDemo = IsDemoDaten;

            MibelixLogin login = new MibelixLogin();

            if (User.IsRechteTest)
            {
                // Leaving a rights test needs confirmation; answering No keeps the tested profile
                // and returns false without any change.
                if (MessageBox.Show("Möchten Sie zu Ihrem bisherigen Benutzer zurückwechseln?",
                    "Rechte getestet",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    isDemo = true;
                }
                else
                {
                    return false;
                }
            }

            // The loop repeats when ChangeUser succeeds but pInitUser fails, so the user is asked
            // again. If the dialog is then cancelled, the previous session has already been logged
            // out, so the main window closes silently; a cancel on the first pass just returns
            // false.
            bool goNextTry = false;
            do
            {
                if (login.ChangeUser(ref UserID, ref UserName, ref UsrPath, ref UsrOpt, isDemo))
                {
                    // Logout runs only on the first pass and not during a rights test; on a retry
                    // the previous session was already logged out on the first pass.
                    if (!User.IsRechteTest && !goNextTry)
                    {
                        Logout(true);
                    }

                    User.UserId = UserID;
                    User.UserName = UserName;
                    User.DbPath = UsrPath;
                    // The chosen user's options file is set before pInitUser, which reads grid
                    // font size and ribbon settings from the current options.
                    MibelixOption.SettingsFile = UsrOpt;

                    // DoNotSave keeps the dock from writing its layout while the new session
                    // loads; it is reset only on success, so after a failed try it stays true
                    // until a later attempt succeeds.
                    Global.MainWin.mainDock.DoNotSave = true;
                    if (pInitUser(ribbon, false, true))
                    {
                        Global.MainWin.mainDock.ReLoadHeight();
                        Global.MainWin.mainDock.DoNotSave = false;
                        User.IsRechteTest = false;
                        // Progress is reset to 0 on success here and after a failed attempt below.
                        StartProgress(0);
                        return true;
                    }
                    StartProgress(0);
                    goNextTry = true;
                }
                else
                {
                    if (goNextTry)
                    {
                        Global.MainWin.CloseSilently = true;
                        Global.MainWin.Close();
                    }
                    return false;
                }
            } while (goNextTry);

            return false;
        }

        /// <summary>
        /// Unlike Logout, this closes the connection but leaves Db pointing at it, and it needs Db
        /// to be set.
        /// </summary>
        public static void CloseDb()
        {
            Db.Close();
        }

        /// <summary>
        /// Passes on the result of the login dialog's delete; the session fields of this class are
        /// left as they are.
        /// </summary>
        public static bool Delete()
        {
            MibelixLogin login = new MibelixLogin();

            if (login.DeleteUser())
            {
                return (true);
            }
            else
                return (false);
        }

        /// <summary>
        /// Restricted users edit only their own rights profile through frmRechte, keyed by the
        /// current UserName; admins get the full login edit, which can change UserId, UserName and
        /// DbPath. In both cases the title is refreshed on success.
        /// </summary>
        public static bool Edit()
        {
            if (IsEingeschr)
            {
                frmRechte dlg = new frmRechte();
                if (dlg.EditUser(User.UserName))
                {
                    SetMainWinTitle();
                    return (true);
                }
                else return (false);
            }
            else
            {

                MibelixLogin login = new MibelixLogin();
                int userID = 0;
                string userName = "";
                if (login.EditUser(ref userID, ref userName, ref DbPath))
                {
                    UserId = userID;
                    UserName = userName;
                    SetMainWinTitle();
                    return (true);
                }
                else return (false);
            }
        }

        /// <summary>
        /// Creates a user through the login dialog and switches to it at once: the old session is
        /// logged out, identity, path and options file of the new user are set, then pInitUser runs
        /// with automatic fetch enabled.
        /// </summary>
        public static bool Add(MibelixRibbon ribbon)
        {
            MibelixLogin login = new MibelixLogin();

            int userID = 0;
            string userName = "";
            string userPath = "";
            Log.Add("Benutzer neu");
            if (login.AddUser(ref userID, ref userName, ref userPath))
            {

                // ------ ADD einer Datenbank INKL. Einweisung und anlegen der 4-Augen Festschreibung
                // ------ wird von der AddUser-Funktion ausgelötest.
                // ------ problematik: wird hier NICHT mit Change umgeschalter wird beim logout ein Fehler geworfen
                Log.Add("Benutzer angelegt -> Benutzer wechseln");
                Log.Add(userName + " / " + userPath);
                Logout(true);
                UserId = userID;
                UserName = userName;
                DbPath = userPath;
                MibelixOption.SettingsFile = login.ActiveUser.IniFile;
                pInitUser(ribbon, false, true);
                StartProgress(0);
                return (true);
            }
            else return (false);
        }

        #endregion init, change, add, edit

        // stellt eine FUNKTION ZUR VERFÜGUNG HasPwasswort
        public static bool HasPassword
        {
            get
            {
                // Reads the first Optionen record of the open Db; an empty Passwort value counts
                // as no password.
                RecordSet rs = new RecordSet("SELECT * FROM Optionen", Db);
                bool b = !string.IsNullOrEmpty(rs.GetValue("Passwort"));
                rs.Close();
                rs = null;
                return b;
            }
        }

        /// <summary>
        /// Restricted means the loaded rights are not admin rights; it depends on
        /// MibelixOption.Rechte, which pInitUser loads after Db is open.
        /// </summary>
        public static bool IsEingeschr
        {
            get
            {
                return !MibelixOption.Rechte.IsAdmin;
            }
        }

        /// <summary>
        /// Demo data is recognised only by the reserved user id, not by the database path.
        /// </summary>
        public static bool IsDemoDaten
        {
            get
            {
                return UserId == USERID_DEMO;
            }
        }

        /// <summary>
        /// Decided only by the file extension of DbPath, so DbPath must be set before this is read.
        /// </summary>
        public static bool IsSqlServer
        {
            get
            {
                if (DbPath.EndsWith(".alfsql9")) return true;
                else return false;
            }
        }

        /// <summary>
        /// Ends the session in a fixed order: stop timer and auto import, save balances and the
        /// analysis session, close and clear Db, then the backup prompt, the automatic file backup
        /// and the options file. Passing false skips the balances and the analysis session.
        /// </summary>
        public static void Logout(bool SaveSalden = true)
        {
            Log.Add("Logout: Start");
            // Both background triggers are stopped before the connection is closed further down;
            // pInitUser starts them again as its last steps.
            clsTimer.Stop();
            clsAutoImport.Stop();

            // Balances and the analysis session are saved only on a regular logout of real data. A
            // silent logout or demo data skips both; an open archive gets no balances written.
            if (SaveSalden && !IsDemoDaten && !Archiv)
            {
                Log.Add("Logout: SaveSalden");
                clsDepotSaldo.SaveSalden();
            }

            Log.Add("Logout: Auswertung.SaveSitung");
            // The analysis session is saved on any non-demo logout with SaveSalden, archive view
            // included, unlike the balances above.
            if (Global.pageAusw != null && !IsDemoDaten && SaveSalden)
            { Global.pageAusw.SaveSitzung(); }

            // Clearing Db lets later code see that no database is open; MakeBackup below copies
            // the database file with the connection already closed.
            if (Db != null)
            {
                Log.Add("CloseDB");
                Db.Close();
                Db = null;
                Log.Add("Logout: DB Closed");
            }

            // Only real users with ids 1 to 998 reach the backup prompt; id 0 and the demo id skip
            // it.
            if (UserId > 0 && UserId < USERID_DEMO)
            {
                // While BackupAutoAsk is set, automatic backups are switched on, a missing or
                // nonexistent backup path is replaced by the user's folder plus Backup and
                // created, and the user may open the backup options; gMakeBackup is then set to
                // false.
                if (MibelixOption.Flag.BackupAutoAsk)
                {
                    MibelixOption.Flag.BackupAuto = true;
                    if (string.IsNullOrEmpty(MibelixOption.Setting.PathBackup) ||
                        !Directory.Exists(MibelixOption.Setting.PathBackup))
                    {
                        // The folder name is appended without a separator, so CurUser is expected
                        // to end with one.
                        MibelixOption.Setting.PathBackup = MibelixOption.Paths.CurUser + @"Backup";
                        if (!Directory.Exists(MibelixOption.Setting.PathBackup))
                        {
                            Directory.CreateDirectory(MibelixOption.Setting.PathBackup);
                        }
                    }
                    Log.Add("Logout: Backup Show MsgBox");
                    if (MibelixOption.MsgBox("Beim Beenden von MIBELIX-SyleNo werden von Ihrer Datenbank automatische Datensicherungen erstellt, wenn sich Daten geändert haben." +
                    "\n\nMöchten Sie die Einstellungen dieser Datensicherung jetzt ändern?" +
                    "\n\nSie können diese später über 'Extras > Optionen' in der Menüleiste bearbeiten.", "Automatische Datensicherung", MessageBoxButton.YesNo,
                    MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                    {
                        Log.Add("User.Logout ShowOptions Datensicherung");
                        MibelixOption.ShowOptions("Datensicherung");
                    }
                    MibelixOption.SetFlag(MibelixOption.mibelixFlags.gMakeBackup, false);
                }
            }
            // bei Demo-Daten keine Datensicherung
            if (DataChanged && !IsDemoDaten)
            {
                // An automatic backup needs both a change in this session (DataChanged) and the
                // gBackupAutom flag; demo data never gets one.
                if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.gBackupAutom))
                {
                    Log.Add("MakeBackup");
                    MakeBackup();
                }
            }
            // An archive view writes no options, so the settings file keeps the state of the
            // regular session.
            if (!Archiv)
            {
                Log.Add("Logout: OptionenSave");
                SaveOptionen();
            }

        }

        /// <summary>
        /// Copies the user's database file into the backup folder under a rotating slot number; SQL
        /// Server databases go to MakeSQLBackup instead. A missing folder is offered for creation,
        /// and declining or a failed creation ends without a backup. Any other exception closes the
        /// progress window and offers to open the backup options.
        /// </summary>
        private static void MakeBackup()
        {
            string sourceFile = "", destFile = "";
            MibelixProgress prog = new MibelixProgress();
            try
            {

                if (IsSqlServer)
                {
                    MakeSQLBackup();
                    return;
                }
                string path = MibelixOption.GetFullPath(MibelixOption.GetSetting(MibelixOption.mibelixSettings.gPathBackup));
                // cnt is the slot used for this backup and max the number of slots kept.
                int cnt = MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.gBackupNr));
                int max = MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.gBackupAnz));
                Log.Add("MakeBackup: Pfad = " + path);
                // The stored counter advances before the copy: with max 3 the slots run 0, 1, 2, 0
                // and so on, giving .BK0, .BK1, .BK2. With max 0 or 1 the test holds for any
                // non-negative cnt, so from then on every backup lands in .BK0. The counter also
                // advances when the path is empty and nothing is copied.
                if (cnt >= max - 1) MibelixOption.SetSetting(MibelixOption.mibelixSettings.gBackupNr, "0");
                else MibelixOption.SetSetting(MibelixOption.mibelixSettings.gBackupNr, (cnt + 1).ToString());
                // An empty backup path means no file backup.
                if (path != "")
                {
                    if (!Directory.Exists(path))
                    {
                        Log.Add("MakeBackup: Pfad existiert nicht");
                        if (MibelixOption.MsgBox("Der Pfad für die automatischen Datensicherungen existiert nicht:" +
                            Environment.NewLine + path + Environment.NewLine + Environment.NewLine + "Soll dieses Verzeichnis angelegt werden?",
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            try
                            {
                                Log.Add("MakeBackup: CreateDirectory");
                                Directory.CreateDirectory(path);
                            }
                            catch (Exception ex)
                            {
                                Log.Add("MakeBackup: Error = " + ex.Message);
                                MibelixOption.MsgBox("Fehler beim Erstellen des Verzeichnisses\n" + path + Environment.NewLine +
                                    Environment.NewLine + ex.Message + Environment.NewLine + "\nErstellen Sie dieses Verzeichnis bitte manuell.");
                                return;
                            }
                        }
                        else
                            return;
                    }
                    // Tested again because the folder may have just been created above.
                    if (Directory.Exists(path))
                    {
                        Log.Add("MakeBackup: Backup erstellen");
                        prog.Show("Backup", "Backup wird erstellt...", false);
                        // The source is the file clsDb names for this UserId, not DbPath; only its
                        // file name is kept and gets the slot suffix, e.g. a file X.alfdb9 with
                        // cnt 2 becomes X.alfdb9.BK2 in the backup folder.
                        sourceFile = clsDb.DatenbankName(UserId);
                        string fn = Path.GetFileName(sourceFile);
                        destFile = Path.Combine(path, fn + ".BK" + cnt.ToString());
                        // An older backup in the same slot is removed first, because File.Copy
                        // without the overwrite argument throws when the target exists.
                        if (File.Exists(destFile))
                        {
                            Log.Add("MakeBackup: Backup-Datei existiert - löschen");
                            File.Delete(destFile);
                        }
                        Log.Add("MakeBackup: Backup-Datei: " + destFile);
                        File.Copy(sourceFile, destFile);
                        prog.Close();
                    }
                }
                prog = null;
            }
            catch (Exception ex)
            {
                if (prog != null)
                {
                    prog.Close();
                    prog = null;
                }
                // On Yes the backup section of the options opens so the path can be corrected; no
                // new backup attempt follows.
                if (MessageBox.Show("Beim Versuch, eine Datensicherung zu erstellen, trat folgender Fehler auf:" +
                Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine +
                "Möchten Sie den Pfad für die Datensicherung prüfen?",
                        "Datensicherung erstellen", MessageBoxButton.YesNo)
                        == MessageBoxResult.Yes)
                {
                    if (MibelixOption.ShowOptions("Datensicherung"))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when a backup path and a positive number of backups are set; the backup object
        /// is then created in SQL mode and closed again.
        /// </summary>
        private static void MakeSQLBackup()
        {

            Log.Add("Make SQL Backup");

            string path = MibelixOption.Setting.PathBackup;
            int max = MibelixProcs.StringToInt(MibelixOption.Setting.BackupAnz);
            if (path != "" & max > 0)
            {
                MibelixBackup bu = new MibelixBackup(eModus.Sql);
                bu.Close();
            }
        }

        /// <summary>
        /// Opens DbPath through clsSecure and stores the connection in Db; pInitUser opens its own
        /// connection directly instead of calling this.
        /// </summary>
        public static void OpenDb()
        {
            Db = clsSecure.OpenConnection(DbPath);
        }

        /// <summary>
        /// Builds a fresh demo database from the empty template and starts a session on it. From
        /// the menu it returns false if demo data already runs, otherwise logs out the current user
        /// and switches to the demo id; from Init the identity is already set. Database and options
        /// from an earlier demo run are deleted, so demo changes never carry over. pInitUser then
        /// sees the demo id and generates the demo records.
        /// </summary>
        public static bool StartDemoDaten(MibelixRibbon ribbon, bool byMenu)
        {
            if (byMenu)
            {
                if (IsDemoDaten)
                {
                    return false;
                }
                Logout(true);
                // Load Demo Daten
                Db = null;
                UserId = USERID_DEMO;
                UserName = "(Demo-Daten)";
            }
            if (File.Exists(Global.PathAppData + @"HbDatDemo.alfdb9"))
            {
                Log.Add("Demo-Datenbank löschen");
                // The old copy is deleted first because File.Copy below does not overwrite.
                File.Delete(Global.PathAppData + @"HbDatDemo.alfdb9");
            }
            Log.Add("Demo-Datenbank kopieren");
            File.Copy(Global.PathFixData + @"HbLeer9.new", Global.PathAppData + @"HbDatDemo.alfdb9");
            DbPath = Global.PathAppData + @"HbDatDemo.alfdb9";
            string OptionPath = Global.PathAppData + @"DemoDaten.aop9";
            if (File.Exists(OptionPath))
            {
                Log.Add("DemoDaten Einstellungen löschen");
                File.Delete(OptionPath);
            }
            // The demo options file is set and loaded before pInitUser, which reads grid and
            // ribbon settings from the current options.
            MibelixOption.SettingsFile = OptionPath;
            MibelixOption.Serializer.LoginUser(OptionPath, MibelixOption.Paths.Layouts);
            // No automatic fetch for demo data.
            pInitUser(ribbon, false, false);
            StartProgress(0);
            return true;

        }

        /// <summary>
        /// Stores the title of the open page in gLastPage and writes the options through the
        /// serializer; as a private method it runs only from Logout outside an archive view.
        /// </summary>
        private static void SaveOptionen()
        {
            if (Global.CurrentPage != null)
            {
                MibelixOption.SetSetting(MibelixOption.mibelixSettings.gLastPage, Global.CurrentPage.Title);
            }

            MibelixOption.Serializer.Write();
        }

        /// <summary>
        /// Loads a complete session once identity, DbPath or ArchivPfad and the options file are
        /// set: it resets page objects, opens Db (archive, or user database with version check and
        /// demo generation), loads rights, accounts, categories, cost centres, active account,
        /// creditor id and colours, runs startup cleanups, reads the four-eyes flags, shows the
        /// first page, runs the due and fetch checks and starts the timer. Returns false when Db
        /// does not open, conversion is cancelled, the user refuses a newer database, SQL Server is
        /// not allowed or an exception occurs.
        /// </summary>
        private static bool pInitUser(MibelixRibbon ribbon, bool bRestart, bool bAutoAbruf)
        {

            try
            {
                Log.Add("pInitUser: Start");
                // The main window's device scale (M11 of TransformToDevice, e.g. 1.25 at 120 DPI
                // against the base 96) goes to the grids; the window must already be shown, since
                // FromVisual returns null for a visual without a presentation source.
                Mibelix.Syleno.Grids.Global.dpi = PresentationSource.FromVisual(Global.MainWin).CompositionTarget.TransformToDevice.M11;
                MibelixControlSettings.SetGridFontSize(MibelixOption.Serializer.CurUser.Option.Setting.GridFontSize);
                Log.Add("Grid.dpi = " + Mibelix.Syleno.Grids.Global.dpi.ToString());
                Log.Add("Ribbon LoadSettings");
                ribbon.LoadSettings();
                clsTimer.Init();
                StartProgress(30);
                SetMainWinTitle();
                Log.Add("InitUser: OpenDb");
                Log.Add("InitUser: Benutzer=" + UserName);

                //-----   init Seiten -------
                clsPages.Refresh(MibelixOption.mibelixPages.pgUmsaetze);
                clsPages.pgUebersicht = null;
                clsPages.pgUebersicht = new pageUebersicht(); // Uebersicht immer neu Laden wegen DP oben rechts

                // notwendig hier , da pgUmsntze eine Seiten-refreh macht, was AnzeigePgG verlangt ----
                //  -----neu: pgUms als neues Objekt einlesen. ggufs wäre nach einer Sture zu pageUms
                // wegen Columns
                if (clsPages.pgUmsaetze != null && clsPages.pgUmsaetze.grdUms != null)
                {
                    clsPages.pgUmsaetze.grdUms.ReloadColumns = true;
                }
                clsPages.pgUmsaetze = null;
                //------------------------------------------------------------------------------------------
                if (Archiv)
                {
                    // The archive branch only opens ArchivPfad: no version check, no user-name
                    // write and no demo handling.
                    Log.Add("InitUser: Archiv=" + ArchivPfad);
                    Db = null;
                    Db = clsSecure.OpenConnection(ArchivPfad);
                    // A State() other than 1 counts as not open and ends init with false.
                    if (Db == null || Db.State() != 1)
                    {
                        return (false);
                    }
                }
                else
                {
                    // Outside the archive the archive close row is hidden.
                    Global.MainWin.rowArchivClose.Height = new GridLength(0);
                    Log.Add("InitUser: DB=" + DbPath);

                    Db = null;
                    Db = clsSecure.OpenConnection(DbPath);
                    StartProgress(40);
                    if (Db == null || Db.State() != 1)
                    {
                        Log.Add("InitUser: Db == null or not open");
                        return false;
                    }

                    // The database version is read from Optionen in the same call that may write
                    // the user name.
                    int dbVersion = WriteUserNameToDb();

                    Log.Add("InitUser: DBVersion=" + dbVersion.ToString());
                    // An older database is converted; a cancelled conversion ends init.
                    if (dbVersion < clsDbConvert.DB_VERSION)
                    {
                        if (!clsDbConvert.Convert(dbVersion))
                        {
                            Log.Add("InitUser: Convert cancel");
                            return false;
                        }
                    }
                    else if (dbVersion > clsDbConvert.DB_VERSION)
                    {
                        Log.Add("DbVersoin aktueller als Programm");

                        string vg = dbVersion.ToString();

                        // The version number becomes dotted text: 123 gives 1.2.3, 1234 also gives
                        // 1.2.3 because only the first three digits are used, and one or two
                        // digits stay as they are.
                        if (vg.Length > 2)
                        {
                            vg = vg.Substring(0, 1) + "." + vg.Substring(1, 1) + "." + vg.Substring(2, 1);
                        }

                        // gGoTo is the same setting that opens the window title in
                        // SetMainWinTitle.
                        vg = "Bitte aktualisieren Sie " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.gGoTo) + " auf Version " + vg + " oder höher!";

                        if (MessageBox.Show("Die Datenbank-Version ist aktueller als Ihre Programm-Version. Dies kann zu Problemen führen." +
                            Environment.NewLine + Environment.NewLine + vg
                          + Environment.NewLine + Environment.NewLine + "Möchten Sie das Programm trotzdem starten?", "Programm nicht aktuell", MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                          == MessageBoxResult.No)
                        {
                            Log.Add("Start wegen DB-Version abbrechen");
                            return false;
                        }
                    }
                    
                    // ---- Function zum Erkennen, mibelix DemoDaten angelegt sind.
                    if (IsDemoDaten)
                    {
                        // Categories are created from Db before the standard rules and demo
                        // records are added, then FirstInit4Augen stores the marker that keeps
                        // four-eyes off for the demo data.
                        Log.Add("InitUser: Demo-Daten erzeugen");
                        Kategorien = new MibelixKategorien(Db);
                        clsRegeln.ImportRegelnStd(true);
                        DemoDaten.DemoDaten.ErzeugeDemoDaten();
                        FirstInit4Augen();
                        Global.MainWin.rowDemoDaten.Height = new GridLength(30);
                    }
                    else
                    {
                        Global.MainWin.rowDemoDaten.Height = new GridLength(0);
                    }
                }

                // -------------------------------------------------

                // The licence payment and the sending find the database here; a restricted profile
                // gets its rights from it.
                Comm.Database.Db = Db;
                MibelixOption.Rechte.Laden(Db, UserList.ActiveUser != null && UserList.ActiveUser.Eingeschr ? UserName : "");

                CheckManualBackup();

                if (Global.pageAusw != null)
                {
                    Log.Add("InitUser: Auswertung.Clear");
                    // Results of the previous session are cleared from the analysis page before
                    // the accounts are reloaded.
                    Global.pageAusw.Clear();
                }
                Log.Add("InitUser: Lade Konten");
                StartProgress(50);
                FillKonten();
                Log.Add("InitUser: Anzahl Konten: " + Konten.Count.ToString());
                Log.Add("InitUser: Lade Kategorien");
                Kategorien = new MibelixKategorien(Db);
                // Two or fewer categories count as none; standard categories and rules are
                // imported only when there are no accounts either, so a database with accounts but
                // few categories is left as it is.
                if (Kategorien.Items.Count <= 2)
                {
                    Log.Add("InitUser: Keine Kategorien vorhanden");
                    if (Konten.Count == 0)
                    {

                        Log.Add("InitUser: Standard-Kategorien und Regeln einlesen");
                        clsRegeln.ImportRegelnStd(true);
                        // ------ Erstmaliger Aufruf (Aber WICHTIG: STD-Kategorien müssen bereits vorhanden sein, da Fehler bei Konten ohne kategorie)
                        FirstInit4Augen();
                    }
                }
                // auch bei DemoDaten       
                Log.Add("InitUser: LadeKostenstellen");
                frmKostenstellen.LadeKostenstellen();

                // The analysis list starts empty for every session.
                clsAuswertung.gListAusw = new List<AuswData>();

                if (Konten.Count > 0)
                {
                    // The stored active account id is restored, and 0 or less selects all
                    // accounts. If the stored account no longer exists, AktivKonto stays as
                    // FillKonten set it, and the null test below falls back to the first account.
                    SetzeAktivesKonto(MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.gAktivKontoId)));
                    if (AktivKonto == null)
                    {
                        // ----Den AktivKto setzen wir für KontoAnzeige,  |KontoId setzen wir , weil das Konto vom gspeicherten Konto != aktiveKto ist -> etz aktiveKto Gleich AktivKontoId
                        AktivKonto = Konten.Items[0];
                        AktivKontoId = AktivKonto.KontoID;
                    }
                }
                Log.Add("InitUser: Lade GID");
                GID = new clsGlaeubigerID();
                GID.Load(Db);
                Log.Add("InitUser: FarbenLesen");
                frmFarben.LeseFarben();
                Log.Add("InitUser: CommSaveMail");
                clsComm.SaveMail();
                StartProgress(60);
                Log.Add("InitUser: NeueAuftraegeOK");
                clsGVs.NeueAuftraegeOK(true);
                Log.Add("InitUser: DeleteOldAuftr");
                // Old orders, old SEPA dates and empty collective orders are removed on every
                // start.
                clsDb.DeleteOldAuftraege();
                clsDb.DeleteOldSEPATermin();
                Log.Add("InitUser: DeleteLeerSammelauftraege");
                clsSammel.DeleteLeerSammelauftraege();
                // ---- ÄNDERUNGSFLAG ----
                DataChanged = false;
                // Whatever the startup deletions above did to DataChanged is discarded by the
                // reset just before this; from here on the flag covers only this session's changes
                // for Logout.
                Log.Add("InitUser: DatenLetzterAbrufLoad");
                clsDb.DatenLetzterAbrufLoad();
                Log.Add("InitUser: UserSaveFlagsLoad");
                // FirstInit4Augen has already run above for new and demo databases, so the
                // four-eyes record exists when these flags are read.
                LoadUserSaveFlags();
                clsDbConvert.CheckConvert4Augen();
                Log.Add("InitUser: UmsVorschau.LoadSettings");
                clsUmsVorschau.LoadSettings();
                Log.Add("InitUser: Zahlform.ClearOffene");
                clsOffeneZahlung.Clear();
                Log.Add("InitUser: UmsBelegRootLesen");
                clsUms.UmsBelegRootLesen();
                Log.Add("InitUser: AuszugRootLesen");
                clsAuszug.AuszugRootLesen();
                Log.Add("InitUser: RefreshMenu");
                Global.MainWin.mainMenu.RefreshMenu();
                StartProgress(70);
                // The first page is shown before the account check and the automatic fetch.
                Global.MainWin.FirstPage();

                Log.Add("InitUser: CheckKeinKonto");
                // PRÜFE OB Keine bzw. kein zweites Girkoonto vorhanden ist ( TRUE = DB ist leer) -> STARTE AUTOMATISCHE ANLAGE
                if (clsHbSubs.CheckKeinKonto())
                {
                    // When CheckKeinKonto returns true the automatic setup has started, so the
                    // due-plan check and the automatic fetch are skipped for this start.
                    Log.Add("InitUser: Automatische Einrichtung wurde gestartet");
                }
                else
                {
                    Log.Add("InitUser: CheckPlanFällig");
                    CheckPlanEingangFaellig();

                    if (bAutoAbruf)
                    {
                        Log.Add("InitUser: AutoAbruf");
                        clsSend.AutoAbruf();
                    }
                }
                    Log.Add("InitUser: Check IsSQLServer");
                    // A SQL Server database is counted and then needs the gSQLServer function;
                    // without it init returns false after the hint.
                    if (IsSqlServer)
                    {
                        clsCounter.AddFuncCount("SQS");
                        if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.gSQLServer, true))
                        {
                            MessageBox.Show("Sie können Ihre Datenbank über 'Verwalten > Benutzer > Ändern' bei Bedarf wieder auf eine Standard-Datenbank umstellen.");
                            return (false);
                        }
                    }

                // ------ Anzeige aufbauen -----
                Log.Add("InitUser: AktualisiereAnzeige");
                // The display is built only after all data and checks above.
                clsAnzeige.AktualisiereAnzeige(true);

                if (IsDemoDaten && Debugger.IsAttached && DateTime.Today == new DateTime(2023, 10, 31))
                {
                    frmUmsNeue f = new frmUmsNeue();
                    f.ShowDialog();
                }

                // Auto import check and timer start come last so they run only on a fully loaded
                // session; Logout stops both again.
                clsAutoImport.CheckAutoImportAtStart();

                clsTimer.Start();
                Log.Add("InitUser: Finished");
                Log.Add("");
                return true;
            }
            catch (System.Exception ex)
            {
                Log.Add("pInitUser: Exception: " + ex.ToString());
                MessageBox.Show(ex.Message, "User.InitUser");
                return (false);
            }
        }

        /// <summary>
        /// Returns the Version column of the Optionen record; for an admin on a database not open
        /// to all users it also stores UserName there, writing only when the stored name differs.
        /// </summary>
        private static int WriteUserNameToDb()
        {
            RecordSet rsOpt = new RecordSet("SELECT * FROM Optionen", Db);

            int retValue = rsOpt.GetLong("Version");

            if (!IsDBOpenAllUser && !IsEingeschr)
            {
                if (rsOpt.GetValue("Benutzer") != UserName)
                {
                    rsOpt.SetValue("Benutzer", UserName);
                    rsOpt.Update();
                }
            }
            rsOpt.Close();
            return retValue;
        }

        /// <summary>
        /// Looks for planned incoming items past their execution date and, if one is found, opens
        /// frmPlanEingang with them and the income bookings of the last 60 days. Skipped for demo
        /// data, without the gz_pl function, and unless the gNoEingangFaellig flag is set.
        /// </summary>
        private static void CheckPlanEingangFaellig()
        {
            bool faellig = false;
            bool oneLeft = false;
            if (IsDemoDaten) return; // keine Abfrage bei Demodaten
            if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.gz_pl, false)) return;
            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.gNoEingangFaellig))
            {
                // Only Bestand records of the pbtLSV type are scanned.
                RecordSet rsPlan = new RecordSet("SELECT * FROM Bestand WHERE Typ = " + ((int)clsPlanEingang.mibelixBestandTyp.pbtLSV).ToString(), Db);
                if (rsPlan.State() == 1)
                {
                    rsPlan.MoveFirst();
                    if (!rsPlan.EOF)
                    {
                        while (!rsPlan.EOF)
                        {
                            string datString = rsPlan.GetValue("AusfDatum");

                            DateTime ausf = MibelixProcs.ConvHbci2Date(datString);
                            // Overdue means a non-empty date before today and a status other than
                            // 4; an empty date string is excluded whatever date it converts to.
                            if (ausf < DateTime.Today && datString != "" && rsPlan.GetLong("Status") != 4) //falls nur der letzte Status 4 ist
                            {
                                if (oneLeft)
                                {
                                    if (rsPlan.GetLong("Flags") != 2) faellig = true;
                                }
                                else
                                {
                                    // The first overdue entry found here decides the result and
                                    // ends the scan.
                                    faellig = true;
                                    break;
                                }
                            }
                            rsPlan.MoveNext();
                        }
                        if (faellig)
                        {
                            // Example: on day D the query takes bookings after D minus 60 days
                            // with Einnahme = 1, sorted by account and booking id.
                            RecordSet rsUms = new RecordSet("SELECT * FROM Umsätze WHERE Buchungsdatum > '" + MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-60)) + "' AND Einnahme = 1 ORDER BY KontoID, BuchungsID", Db);
                            if (rsUms.State() == 1)
                            {
                                rsUms.MoveFirst();
                                frmPlanEingang frm = new frmPlanEingang();
                                frm.Owner = Global.MainWin;
                                // The dialog gets both open recordsets; its references are cleared
                                // after it closes, rsUms is closed in this block and rsPlan
                                // further below.
                                frm.rsUms = rsUms;
                                frm.rsPlan = rsPlan;
                                frm.Faellig = true;
                                frm.ShowDialog();
                                frm.rsUms = null;
                                frm.rsPlan = null;
                            }
                            rsUms.Close();
                            rsUms = null;
                        }
                    }
                    rsPlan.Close();
                    rsPlan = null;
                }
            }
        }

        /// <summary>
        /// Reminds the user when the last manual backup is older than the configured number of
        /// days. gBackupLastMan holds the day limit, where 0 or less turns the check off, and
        /// gBackupManLast the date of the last manual backup.
        /// </summary>
        private static void CheckManualBackup()
        {
            Log.Add("CheckManualBackup: Start");
            string setting = MibelixOption.GetSetting(MibelixOption.mibelixSettings.gBackupLastMan);
            Log.Add("CheckManualBackup: BackupWarn = " + setting);
            int x = MibelixProcs.StringToInt(setting);
            Log.Add("CheckManualBackup: x = " + x.ToString());
            if (x > 0)
            {
                setting = MibelixOption.GetSetting(MibelixOption.mibelixSettings.gBackupManLast);
                Log.Add("CheckManualBackup: BackupManLast = " + setting);
                // Only an eight-character date is used; anything else, such as no stored date yet,
                // stores today instead, so the reminder counts from now.
                if (setting.Length == 8)
                {
                    DateTime manLast = MibelixProcs.ConvHbci2Date(setting);
                    // The warning flag is switched on whenever a valid date exists, before the
                    // prompt that is tied to the same flag.
                    if (!MibelixOption.Flag.BackupWarn)
                    {
                        MibelixOption.Flag.BackupWarn = true;
                    }
                    // Example: limit 30 and last manual backup 31 days ago gives 31 > 30 and the
                    // prompt; at exactly 30 days no prompt appears.
                    if ((DateTime.Today - manLast).Days > x)
                    {
                        Log.Add("CheckManualBackup: ShowMsg Tage " + x.ToString());
                        if (MibelixOption.MsgBox("Sie haben für diese Datenbank seit über " + x.ToString() + " Tagen keine manuelle Datensicherung angelegt." + Environment.NewLine +
                            "Möchten Sie die manuelle Datensicherung jetzt starten?",
                            "Datensicherung",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MibelixOption.mibelixFlags.gBackupWarn)
                        == MessageBoxResult.Yes)  // Backup starten?
                        {
                            Log.Add("CheckManualBackup: DoBackup");
                            Global.MainWin.DoBackup(eModus.Manuell);
                        }
                        // MsgBox was given the gBackupWarn flag; if the flag is off afterwards,
                        // the day limit is set to 0 so later starts skip the check, and the user
                        // is told where to turn it back on.
                        if (!MibelixOption.GetFlag(MibelixOption.mibelixFlags.gBackupWarn))
                        {
                            Log.Add("CheckManualBackup: ClearFlag");
                            MibelixOption.SetSetting(MibelixOption.mibelixSettings.gBackupLastMan, "0");

                            MibelixOption.MsgBox("Sie können diese Warnung über\n'Extras' > 'Optionen' > 'Datensicherung'\n" +
                                "wieder aktivieren." + Environment.NewLine +
                                "Dort können Sie auch die Anzahl der Tage einstellen, nach denen jeweils eine Warnung erfolgt.", "Datensicherung");
                        }
                    }
                }
                else
                {
                    setting = MibelixProcs.TodayHbci();
                    Log.Add("CheckManualBackup: SetDate " + setting);
                    MibelixOption.SetSetting(MibelixOption.mibelixSettings.gBackupManLast, setting);
                }
            }
        }

        #region Aktives Konto

        /// <summary>
        /// An id of 0 or less selects all accounts and leaves AktivKonto and AktivKontoId
        /// unchanged; any other id is looked up in Konten.
        /// </summary>
        public static void SetzeAktivesKonto(int KontoID)
        {
            if (KontoID <= 0)
            {
                AlleKonten = true;
            }
            else
            {
                KontoDaten kto = Konten.ItemByID(KontoID);
                SetzeAktivesKonto(kto);
            }
        }

        /// <summary>
        /// Clears AlleKonten first, then stores the account in AktivKonto, AktivKontoId,
        /// Konten.AktivKontoID and the saved AktivKontoID setting; a null account only clears
        /// AlleKonten.
        /// </summary>
        public static void SetzeAktivesKonto(KontoDaten kto)
        {
            AlleKonten = false;
            if (kto != null)
            {
                AktivKonto = kto;
                AktivKontoId = kto.KontoID;
                Konten.AktivKontoID = kto.KontoID;
                MibelixOption.Setting.AktivKontoID = AktivKontoId.ToString();
            }
        }

        /// <summary>
        /// Uses the combo box's selected KontoDaten; no selection or an item of another type
        /// changes nothing, and an account id of 0 or less selects all accounts.
        /// </summary>
        public static void SetzeAktivesKonto(Controls.MibelixComboBox cbo)
        {
            KontoDaten kto = cbo.SelectedItem as KontoDaten;
            if (kto != null)
            {
                SetzeAktivesKonto(kto.KontoID);
            }
        }
        #endregion Aktives Konto

        #region  KONTEN
        public static string SaldoString
        {
            get
            {
                // Three results: "kein Saldo" without an active account or balance, an empty
                // string without the knSaldo right, else currency and formatted amount, with the
                // SaldoStand date when present, e.g. "Saldo vom <date> <currency> <amount>".
                if (AktivKonto == null || string.IsNullOrWhiteSpace(AktivKonto.Saldo))
                {
                    return "kein Saldo";
                }
                else if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.knSaldo, AktivKontoId))
                {
                    if (string.IsNullOrWhiteSpace(AktivKonto.SaldoStand))
                    {
                        return "Saldo " + AktivKonto.KontoWährung + " " + MibelixProcs.FormatBetragOut(AktivKonto.Saldo);
                    }
                    else
                    {
                        return "Saldo vom " + MibelixProcs.ConvHbci2DateString(AktivKonto.SaldoStand) + " " + AktivKonto.KontoWährung + " " + MibelixProcs.FormatBetragOut(AktivKonto.Saldo);
                    }
                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// fills the array/object with alle active accounts
        /// </summary>
        public static void FillKonten()
        {
            // With gFilterKontoName allowed, accounts of all types are filled with UserName passed
            // as the filter; otherwise the plain Fill(Db) overload is used.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.gFilterKontoName, false))
            {
                Konten.Fill(Db, Procs.mibelixKontoTyp.ktAlle, UserName);
            }
            else
            {
                Konten.Fill(Db);
            }
            // The previous AktivKontoId is kept if that account still exists, otherwise the first
            // account becomes active; with no accounts AktivKonto is null and AktivKontoId keeps
            // its old value.
            AktivKonto = Konten.ItemByID(AktivKontoId);
            if (AktivKonto == null)
            {
                if (Konten.Count > 0)
                {
                    AktivKonto = Konten.Items[0];
                    AktivKontoId = AktivKonto.KontoID;
                }
            }
            clsPages.Refresh(MibelixOption.mibelixPages.pgUmsaetze);
        }

        /// <summary>
        /// Rebuilds an account list control for a page. The page decides the account type mask,
        /// whether the all-accounts entry appears and which open items are counted per account;
        /// accounts with such items are shown bold with a count in brackets. Each account is added
        /// with a Filter flag from the mask and, for some pages, a right check, and the list
        /// finally selects all accounts or the active account.
        /// </summary>
        public static void FillKontoListe(MibelixKontoListe ktoListe, MibelixOption.mibelixPages page, bool SelectAlleKonten)
        {
            bool bold = false;
            // The start mask has all of the low 24 bits set, so pages not narrowed below keep
            // every account whose type has a bit in that range.
            mibelixKontoTyp ktTyp = (mibelixKontoTyp)(0xffffff);
            RecordSet rsSub = null;
            int cntIcon = 0;
            bool alleKontenButton = false;
            bool hasFinanz = false;

            // Without an open database the list is returned unchanged, not even cleared.
            if (Db == null) { return; }

            bool useIcon = MibelixOption.Flag.AnzKontenIcon;
            bool showBalance = MibelixOption.Flag.AnzKontenSaldo;

            ktoListe.Clear();

            //--------------- Besonderheiten pro Seite -------
            switch (page)
            {
                case Option.MibelixOption.mibelixPages.pgAusw:
                case Option.MibelixOption.mibelixPages.pgAuswBalance:
                case Option.MibelixOption.mibelixPages.pgAuswGraph:
                    // Analysis pages offer the all-accounts entry and count orders of the
                    // atUeberwVarNeu type per account.
                    alleKontenButton = true;
                    rsSub = new RecordSet("SELECT Typ, KontoID FROM Aufträge where Typ = " + ((int)KontoAnzeige.mibelixAuftragsTyp.atUeberwVarNeu).ToString(), Db);
                    if (rsSub.RecordCount > 0) bold = true;
                    break;
                case Option.MibelixOption.mibelixPages.pgUmsaetze:
                    // The Umsätze page counts bookings whose read status is not ulsKeine.
                    rsSub = new RecordSet("SELECT Lesestatus, KontoID FROM Umsätze where LeseStatus <> " + ((int)clsUms.mibelixUmsLeseStatus.ulsKeine).ToString(), Db);
                    if (rsSub.RecordCount > 0) bold = true;
                    break;
                case Option.MibelixOption.mibelixPages.pgUmsVorschau:
                case Option.MibelixOption.mibelixPages.pgUmsBeleg:
                    hasFinanz = true;
                    // Preview and receipt pages list booking accounts, offer the finance entry and
                    // count like the Umsätze page.
                    ktTyp = Procs.mibelixKontoTyp.ktUmsatzKonten;
                    rsSub = new RecordSet("SELECT Lesestatus, KontoID FROM Umsätze where LeseStatus <> " + ((int)clsUms.mibelixUmsLeseStatus.ulsKeine).ToString(), Db);
                    if (rsSub.RecordCount > 0) bold = true;
                    break;
                case Option.MibelixOption.mibelixPages.pgUmsVorschau2:
                    // For the second preview page the options decide between the all-accounts
                    // entry and the finance entry.
                    if (clsUmsVorschau.Settings.AlleKontenStandard)
                    {
                        alleKontenButton = true;
                    }
                    else
                    {
                        hasFinanz = true;
                    }
                    break;
                case Option.MibelixOption.mibelixPages.pgUeberw:
                    ktTyp = Procs.mibelixKontoTyp.ktAlleLsch;
                    break;
                case Option.MibelixOption.mibelixPages.pgAuftrage:
                    alleKontenButton = true;
                    ktTyp = Procs.mibelixKontoTyp.ktMedial;
                    break;
                case Option.MibelixOption.mibelixPages.pgAuszuege:
                    ktTyp = Procs.mibelixKontoTyp.ktKreditKarte;
                    // Statements count records with the afUnvolst flag; bold is set by the check
                    // after the switch.
                    rsSub = new RecordSet("SELECT Flags, KontoID FROM Auszüge where Flags = " + ((int)KontoAnzeige.mibelixAuszugFlag.afUnvolst).ToString(), Db);
                    break;
                case Option.MibelixOption.mibelixPages.pgDauerAuft:
                case Option.MibelixOption.mibelixPages.pgPlanEingang:
                case Option.MibelixOption.mibelixPages.pgPlanAusgang:
                    ktTyp = Procs.mibelixKontoTyp.ktSubscr;
                    break;
                default:
                    break;
                case Option.MibelixOption.mibelixPages.pgEmpfaenger:
                    ktTyp = Procs.mibelixKontoTyp.ktFinanzKonto;
                    break;
                case Option.MibelixOption.mibelixPages.pgAlleFelder:
                    ktTyp = Procs.mibelixKontoTyp.ktFinanzKonto;
                    break;
                case Option.MibelixOption.mibelixPages.pgFinanzierung:
                case Option.MibelixOption.mibelixPages.pgFinSimulation:
                case Option.MibelixOption.mibelixPages.pgFinSimExpert:
                    hasFinanz = true;
                    ktTyp = Procs.mibelixKontoTyp.ktFinanzierung;
                    break;
                case Option.MibelixOption.mibelixPages.pgMeineAuftr:
                    alleKontenButton = true;
                    ktTyp = mibelixKontoTyp.ktAlleLsch;
                    // Only collective orders with these Kennung values, the saVorh status and
                    // Turnus 0 are counted.
                    rsSub = new RecordSet("SELECT Kennung, Turnus, KontoID FROM Sammelaufträge where (Kennung = 'HKSUB' OR Kennung = 'HKCCM' or Kennung = 'HKCME' or Kennung = 'HKSLA' OR Kennung = 'HKDME' or Kennung = 'HKBME'  OR Kennung = 'HKDMC') AND Status = " + ((int)clsSammel.mibelixSammelStatus.saVorh).ToString() + " AND Turnus = 0", Db);
                    break;
                case MibelixOption.mibelixPages.pgBezahllauf:
                    ktTyp = mibelixKontoTyp.ktSubscr;
                    alleKontenButton = true;
                    break;
            }
            // This check also sets bold for the cases that only query without setting it, such as
            // statements and collective orders.
            if (rsSub != null)
            {
                if (rsSub.RecordCount > 0) bold = true;
            }

            // With one account the all-accounts flag is dropped; hasFinanz can still make Show
            // display the entry, but it is then not selected below.
            if (Konten.Count == 1) alleKontenButton = false;
            foreach (KontoDaten kto in Konten.Items)
            {
                ImageSource imgSource = null;
                // Icons are loaded for the first 500 accounts only; cntIcon counts every account,
                // so later ones get no icon.
                if (useIcon && cntIcon < 500)
                {
                    imgSource = Global.Images.KontoIconByName(kto.Icon).Image;
                }
                cntIcon++;
                string saldo = "";
                if (showBalance)
                {
                    // A balance is shown only with the option on, the knSaldo right for this
                    // account and a non-blank balance, as formatted amount followed by the
                    // currency.
                    if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.knSaldo, kto.KontoID))
                    {
                        if (!string.IsNullOrWhiteSpace(kto.Saldo))
                        {
                            saldo = MibelixProcs.FormatBetragOut(kto.Saldo) + " " + kto.KontoWährung;
                        }
                    }
                }
                bool kBold = false;
                string kName = kto.ToString();
                if (bold)
                {
                    // rsSub is filtered to this account, so RecordCount is its number of open
                    // items; e.g. 3 items turn "Giro" into "Giro (3)" in bold.
                    rsSub.Filter("KontoID = " + kto.KontoID.ToString());
                    int anz = rsSub.RecordCount;
                    if (anz > 0)
                    {
                        kName += " (" + anz.ToString() + ")";
                        kBold = true;
                    }
                }
                // Filter is true when the account type shares a bit with the page's mask; some
                // pages then narrow it by account kind and a right.
                bool Filter = (kto.KontoTyp & ktTyp) != 0;
                if (Filter)
                {
                    if (page == Option.MibelixOption.mibelixPages.pgUeberw)
                    {
                        // Transfers: bank accounts or payment accounts, each with the knAuftrNeu
                        // right.
                        Filter = ((kto.KontoTyp == mibelixKontoTyp.ktBankkonto) || kto.IsZahlKonto) && MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.knAuftrNeu, kto.KontoID);
                    }
                    else if (page == MibelixOption.mibelixPages.pgMeineAuftr)
                    {
                        Filter = (kto.IsSammelKonto || kto.KontoTyp == mibelixKontoTyp.ktBankkonto) && MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.knAuftrNeu, kto.KontoID);
                    }
                    else if (page == MibelixOption.mibelixPages.pgUmsVorschau || page == MibelixOption.mibelixPages.pgUmsBeleg ||
                        page == MibelixOption.mibelixPages.pgUmsVorschau2)
                    {
                        // Preview and receipt pages: once the type matches, only the knPlanLoes
                        // right decides.
                        Filter = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.knPlanLoes, kto.KontoID);
                    }
                }
                // Every account is added; Filter is passed to the list instead of being used to
                // skip accounts.
                ktoListe.Add(kName, saldo, kto.KontoID, imgSource, "", kto.IBAN, kBold, Filter);
            }
            ktoListe.Show(MibelixOption.Flag.AnzKontenNeuLink, alleKontenButton || hasFinanz, Global.Images.IconByName("alle_banken").Image);
            // With SelectAlleKonten on a page that offers the all-accounts entry, id 0 selects it
            // and AlleKonten is set; otherwise the list shows the active account.
            if (alleKontenButton && SelectAlleKonten)
            {
                ktoListe.KontoID = 0;
                AlleKonten = true;
            }
            else
            {
                ktoListe.KontoID = AktivKontoId;
            }
        }

        /// <summary>
        /// Updates names and bold state of an existing list with the same per-page queries as
        /// FillKontoListe, without rebuilding it; type filter, icons and balances stay as they are.
        /// Entries with an id of 0 or less are skipped.
        /// </summary>
        public static void RefreshKontoListe(MibelixKontoListe ktoListe, MibelixOption.mibelixPages page)
        {
            bool bold = false;
            RecordSet rsSub = null;
            if (Db == null) { return; }

            switch (page)
            {
                case Option.MibelixOption.mibelixPages.pgAusw:
                case Option.MibelixOption.mibelixPages.pgAuswBalance:
                case Option.MibelixOption.mibelixPages.pgAuswGraph:
                    rsSub = new RecordSet("SELECT Typ, KontoID FROM Aufträge where Typ = " + ((int)KontoAnzeige.mibelixAuftragsTyp.atUeberwVarNeu).ToString(), Db);
                    if (rsSub.RecordCount > 0) bold = true;
                    break;
                case Option.MibelixOption.mibelixPages.pgUmsaetze:
                    rsSub = new RecordSet("SELECT Lesestatus, KontoID FROM Umsätze where LeseStatus <> " + ((int)clsUms.mibelixUmsLeseStatus.ulsKeine).ToString(), Db);
                    if (rsSub.RecordCount > 0) bold = true;
                    break;
                case Option.MibelixOption.mibelixPages.pgUmsVorschau:
                case Option.MibelixOption.mibelixPages.pgUmsBeleg:
                    rsSub = new RecordSet("SELECT Lesestatus, KontoID FROM Umsätze where LeseStatus <> " + ((int)clsUms.mibelixUmsLeseStatus.ulsKeine).ToString(), Db);
                    if (rsSub.RecordCount > 0) bold = true;
                    break;
                case Option.MibelixOption.mibelixPages.pgUmsVorschau2:
                    break;
                case Option.MibelixOption.mibelixPages.pgUeberw:
                    break;
                case Option.MibelixOption.mibelixPages.pgAuftrage:
                    break;
                case Option.MibelixOption.mibelixPages.pgAuszuege:
                    rsSub = new RecordSet("SELECT Flags, KontoID FROM Auszüge where Flags = " + ((int)KontoAnzeige.mibelixAuszugFlag.afUnvolst).ToString(), Db);
                    break;
                case Option.MibelixOption.mibelixPages.pgDauerAuft:
                case Option.MibelixOption.mibelixPages.pgPlanEingang:
                case Option.MibelixOption.mibelixPages.pgPlanAusgang:
                    break;
                default:
                    break;
                case Option.MibelixOption.mibelixPages.pgEmpfaenger:
                    break;
                case Option.MibelixOption.mibelixPages.pgAlleFelder:
                    break;
                case Option.MibelixOption.mibelixPages.pgFinanzierung:
                case MibelixOption.mibelixPages.pgFinSimulation:
                case MibelixOption.mibelixPages.pgFinSimExpert:
                    break;
                case Option.MibelixOption.mibelixPages.pgMeineAuftr:
                    rsSub = new RecordSet("SELECT Kennung, Turnus, KontoID FROM Sammelaufträge where (Kennung = 'HKSUB' OR Kennung = 'HKCCM' or Kennung = 'HKCME' or Kennung = 'HKSLA' OR Kennung = 'HKDME' or Kennung = 'HKBME'  OR Kennung = 'HKDMC') AND Status = " + ((int)clsSammel.mibelixSammelStatus.saVorh).ToString() + " AND Turnus = 0", Db);
                    break;
                case Option.MibelixOption.mibelixPages.pgBezahllauf:
                    break;
            }
            if (rsSub != null)
            {
                if (rsSub.RecordCount > 0) bold = true;
            }

            foreach (MibelixKontoInfo item in ktoListe.Items)
            {
                if (item.KontoId > 0)
                {
                    bool kBold = false;
                    // The base name is taken from Konten each time, so a count that has dropped to
                    // zero loses its brackets.
                    string kName = Konten.ItemByID(item.KontoId).ToString();
                    if (bold)
                    {
                        rsSub.Filter("KontoID = " + item.KontoId.ToString());
                        int anz = rsSub.RecordCount;
                        if (anz > 0)
                        {
                            kBold = true;
                            kName += " (" + anz.ToString() + ")";
                        }
                    }
                    item.IsBold = kBold;
                    item.KontoName = kName;
                }
            }
        }
        #endregion  KONTEN

        #region USER 4-Augen Funktionen

        /// <summary>
        /// Sets the four-eyes state and the SaveBuch/SaveSend flags. When the comm user state is at
        /// least csUserErledigt but not csUserDialogClosed, all three are false. Otherwise a
        /// missing tbDaten4Augen record, or one whose decrypted data is not the KEIN4AUGEN marker,
        /// turns four-eyes on and both save flags with it; with four-eyes off both come from the
        /// tbDatenAB record text.
        /// </summary>
        private static void LoadUserSaveFlags()
        {
            if (Global.Comm.User.State >= mibelixCommState.csUserErledigt
                && Global.Comm.User.State != mibelixCommState.csUserDialogClosed)
            {
                SaveSend = false;
                SaveBuch = false;
                mIs4Augen = false;
            }
            else
            {
                mIs4Augen = false;
                RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)clsDb.mibelixTabelleID.tbDaten4Augen).ToString(), Db);
                if (rs.EOF)
                {
                    // No record counts as four-eyes on; FirstInit4Augen writes the marker for new
                    // and demo databases before this runs.
                    mIs4Augen = true;
                }
                else
                {
                    string x = Secure.clsSecure.SubDecrypt(rs.GetValue("Daten"));
                    if (x != "KEIN4AUGEN")
                    {
                        mIs4Augen = true;
                    }
                }
                rs.Close();
                if (mIs4Augen)
                {
                    SaveBuch = true;
                    SaveSend = true;
                    // The title is refreshed so it shows the four-eyes hint.
                    SetMainWinTitle();
                }
                else
                {
                    rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)clsDb.mibelixTabelleID.tbDatenAB).ToString(), Db);
                    SaveSend = false;
                    SaveBuch = false;
                    if (!rs.EOF)
                    {
                        string x = rs.GetValue("Daten");
                        // Substring tests: a Daten text containing both UserBuch and UserSend sets
                        // both flags, an empty record leaves both false.
                        if (x.IndexOf("UserBuch") >= 0) SaveBuch = true;
                        if (x.IndexOf("UserSend") >= 0) SaveSend = true;
                    }
                    rs.Close();
                }
            }
        }

        /// <summary>
        /// Builds the title from gGoTo and gVersion; an archive view adds an archive suffix,
        /// otherwise the user name, the four-eyes hint when active and today's short date are
        /// appended.
        /// </summary>
        public static void SetMainWinTitle()
        {
            string Title = MibelixOption.GetSetting(MibelixOption.mibelixSettings.gGoTo)
                + " " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.gVersion);
            if (User.Archiv)
            {
                Global.MainWin.Title = Title + " - ARCHIV ANZEIGEN";
            }
            else
            {
                if (Is4AugenPrinzip)
                {
                    Global.MainWin.Title = Title + " - " + User.UserName + " mit 4 Augen-Prinzip -  "
                        + DateTime.Today.ToShortDateString();
                }
                else
                {
                    Global.MainWin.Title = Title + " - " + User.UserName + "  -  " + DateTime.Today.ToShortDateString();
                }
            }
        }

        /// <summary>
        /// Forwards a percentage to the main window's progress display; the init steps report 10 to
        /// 70 and 0 when done.
        /// </summary>
        public static void StartProgress(int prozent)
        {
            Global.MainWin.Progress(prozent);
        }


        /// <summary>
        /// Other code can switch the rule for the running session through the setter;
        /// LoadUserSaveFlags overwrites it on the next init.
        /// </summary>
        public static bool Is4AugenPrinzip
        {
            get { return mIs4Augen; }
            set { mIs4Augen = value; }
        }

        /// <summary>
        /// returns TRUE, wenn user die Änderung abschließen kann = in DB-Signatur ist KEIN Benutzer vermerkt;
        /// Ergibt der vermerkte Benutzer == dem angemeldeten -> return FALSE -> Datensatz kann NICHT editiert oder neuangelegt werden
        /// </summary>
        /// <param name="SignaturAusDB"></param>
        /// <param name="ShowMsg"></param>
        /// <returns></returns>
        public static bool UserCanEdit(string SignaturAusDB, bool ShowMsg = false)
        {
            // Editing is refused only when four-eyes is on and the signature names another user;
            // an unsigned record or its creator may edit. Example: signed by A, user B gets false,
            // user A gets true.
            if (Is4AugenPrinzip)
            {
                //splittet SignaturAusDB und prüft, ob User eingetragen ist
                clsUserSave.AuftrGetSavedUser(SignaturAusDB, out string user, out string date);
                if (!string.IsNullOrEmpty(user))
                {
                    if (user != User.UserName)
                    {
                        if (ShowMsg)
                        {
                            Meldung4Augen("Dieser Auftrag wurde vom Benutzer " + user + " angelegt und darf nur von diesem bearbeitet werden.");
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// prüft ob User == aktuelll wählter user ist , wenn ja => TRUE , datensatz kann versendet werden
        /// </summary>
        /// <param name="SignaturAusDB"></param>
        /// <param name="ShowMsg"></param>
        /// <returns></returns>
        public static bool UserCanSend(string SignaturAusDB, bool ShowMsg = false)
        {
            // The mirror of UserCanEdit: with four-eyes on, the user named in the signature may
            // not send while everyone else may. Example: signed by A, user A gets false, user B
            // true; an unsigned record can be sent by anyone.
            if (Is4AugenPrinzip)
            {
                clsUserSave.AuftrGetSavedUser(SignaturAusDB, out string user, out string date);
                if (!string.IsNullOrEmpty(user))
                {
                    if (user == User.UserName)
                    {
                        if (ShowMsg)
                        {
                            Meldung4Augen("Dieser Auftrag wurde vom Benutzer " + user + " angelegt und darf von diesem nicht gesendet werden.");
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Shared message for both refusals, shown with the hand icon.
        /// </summary>
        private static void Meldung4Augen(string sText)
        {
            MessageBox.Show(sText, "4 Augen Prinzip aktiviert", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Writes the encrypted KEIN4AUGEN marker record only if none exists, so a new or demo
        /// database starts with four-eyes off and an existing record is never changed. Its ID is
        /// the value from FindLastID for Daten plus one.
        /// </summary>
        private static void FirstInit4Augen()
        {
            RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)clsDb.mibelixTabelleID.tbDaten4Augen).ToString(), Db);
            if (rs.EOF)
            {
                rs.AddNew();
                rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                rs.SetLong("Typ", (int)clsDb.mibelixTabelleID.tbDaten4Augen);
                rs.SetValue("Daten", clsSecure.SubEncrypt("KEIN4AUGEN"));
                rs.Update();
            }
            rs.Close();
        }

        #endregion USER 4-Augen Funktionen

    }
}

/*
 * Login dialog that also serves as user management when EditModus is set. It lists the profiles
 * from UserList with the active one preselected. Each selection checks the database file and its
 * password state, then shows or hides the password box, the hints and the auto-login option to
 * match. Login verifies the password when the box is shown, lets CheckIsOldDb settle the path,
 * stores the profile in User, marks it active and closes. A two-second timer can log in without a
 * click while the auto-login option is visible and ticked; the caller reads User and Cancel
 * afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Syleno.Option;
using System.Windows.Threading;
using System.IO;

namespace Mibelix.Syleno.Login
{
    /// <summary>
    /// Interaktionslogik für frmlogin.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Fires once: the tick handler stops it before doing anything.
        /// </summary>
        private DispatcherTimer mTimer = new DispatcherTimer();
        /// <summary>
        /// True while lblUser shows the Caps Lock warning, so the next key press can hide it.
        /// </summary>
        private bool mbCapsLockWarn = false;
        /// <summary>
        /// When set, a missing or defective database opens no DbNotFound dialog and leaves OK
        /// enabled.
        /// </summary>
        private bool mbFromBackup = false;

        /// <summary>
        /// The dialog is owned by Global.Owner, the main window set at the program's start;
        /// UserList.Fill has to run before this window is built.
        /// </summary>
        public LoginWindow(bool fromBackup)
        {
            InitializeComponent();
            this.Owner = Global.Owner;
            mbFromBackup = fromBackup;
            ShowUsers();
            Procs.CommRegState();
            lblHeader.Content = Procs.CommRegDaten;
            Cancel = false;
            mTimer.Tick += dispatcherTimer_Tick;
            // Started by Window_Loaded when the auto-login flag is set, or by ticking the option.
            mTimer.Interval = new TimeSpan(0, 0, 2);
        }

        public UserData User { get; set; }

        /// <summary>
        /// True only after the Cancel button, which also sets User to null.
        /// </summary>
        public bool Cancel;

        public bool EditModus { get; set; }

        private void ShowUsers()
        {
            try
            {
                cboUser.ItemsSource = null;
                cboUser.ItemsSource = UserList.Items;
                // If several profiles are active, the last one wins; with none, the first entry is
                // selected. Items is read twice and returns different collections, but both hold
                // the same objects, so sel is found in the combo box.
                UserData sel = null;
                foreach (UserData u in UserList.Items)
                {
                    if (u.Aktiv)
                    {
                        sel = u;
                    }
                }

                if (sel != null) cboUser.SelectedItem = sel;
                if (cboUser.SelectedIndex < 0) cboUser.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MibelixLogin.ShowUser");
            }
        }

        private void cboUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowSelectedUser();
            // Clearing the password and the auto-login tick on every selection keeps a password or
            // a pending auto-login from carrying over to another profile.
            txtPwd.Password = "";
            chkAutoLogin.IsChecked = false;
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            Log.DoLog("Login: Ok clicked");
            Login();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Log.DoLog("Login: Cancel clicked");
            Cancel = true;
            User = null;
            Close();
        }

        /// <summary>
        /// Sorts the selected database into one of three states: open error, password set, or no
        /// password, the last possibly flagged as an old or defective database. It sets
        /// usr.HasPassword and shows or hides the controls to match.
        /// </summary>
        private void PasswordExists(UserData usr, bool ADO)
        {
            bool lOldDb,
                lError;
            bool lHasPassword = Procs.PasswordExists(usr, mbFromBackup, out lOldDb, out lError);
            if (lError)
            {
                lblPwd.Visibility = Visibility.Hidden;
                txtPwd.Visibility = Visibility.Hidden;
                lblHinweis.Visibility = Visibility.Visible;
                lblHinweis.Text = "Fehler beim Öffnen der Datenbank";
                chkAutoLogin.Visibility = Visibility.Collapsed;
                lblUser.Visibility = Visibility.Collapsed;
                cmdOk.IsEnabled = false;
            }
            else if (lHasPassword)
            {
                lblPwd.Visibility = Visibility.Visible;
                txtPwd.Visibility = Visibility.Visible;
                txtPwd.IsEnabled = true;
                usr.HasPassword = true;
                lblPwdReset.Visibility = Visibility.Visible;
                chkAutoLogin.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblPwd.Visibility = Visibility.Hidden;
                txtPwd.Visibility = Visibility.Hidden;
                usr.HasPassword = false;
                lblPwdReset.Visibility = Visibility.Collapsed;
                if (!EditModus) chkAutoLogin.Visibility = Visibility.Visible;
                if (lOldDb)
                {
                    lblHinweis.Visibility = Visibility.Visible;
                    lblHinweis.Text = "Datenbank defekt:\n" + usr.DbPath;
                    chkAutoLogin.Visibility = Visibility.Collapsed;
                    lblUser.Visibility = Visibility.Collapsed;
                    // OK stays usable only when coming from a backup.
                    cmdOk.IsEnabled = mbFromBackup;
                    if (!mbFromBackup)
                    {
                        DbNotFound win1 = new DbNotFound(true);
                        win1.User = usr;
                        win1.ShowDialog();
                        // A repaired profile is shown again; a deleted one makes the combo box
                        // reload the list.
                        if (win1.Result)
                        {
                            ShowSelectedUser();
                        }
                        else if (win1.Deleted)
                        {
                            cboUser.ItemsSource = null;
                            cboUser.ItemsSource = UserList.Items;
                        }
                    }
                }
            }
        }

        private bool OpenDB(Db.Connection db, string path, string pwd1, string pwd2)
        {
            bool bRet = false;

            if (db != null) db.Close();

            db = new Db.Connection(path, pwd1);

            switch (db.State())
            {
                case Db.Connection.ConnectionStates.odbcNone: return false;
                case Db.Connection.ConnectionStates.odbcOpen: return true;
                case Db.Connection.ConnectionStates.odbcNeedLogon: break;
                default: return false;
            }

            return bRet;
        }

        private void ShowSelectedUser()
        {
            UserData u = (UserData)cboUser.SelectedItem;
            if (u == null) return;

            Log.DoLog("Select in Combobox : " + u.UserName);

            // Three cases: file present and SQLite, file present but not SQLite, or file missing;
            // only the first continues past the branches.
            if (System.IO.File.Exists(u.DbPath))
            {
                cmdOk.IsEnabled = true;
                lblHinweis.Visibility = Visibility.Hidden;
                if (Procs.IsSqliteDB(u.DbPath))
                {
                    PasswordExists(u, false);
                }
                else
                {
                    MessageBox.Show("Die Datei ist keine gültige Datenbank:" + Environment.NewLine + u.DbPath, "Datenbank");
                    lblPwd.Visibility = Visibility.Hidden;
                    txtPwd.Visibility = Visibility.Hidden;
                    lblHinweis.Visibility = Visibility.Visible;
                    lblHinweis.Text = u.DbPath;
                    chkAutoLogin.Visibility = Visibility.Collapsed;
                    lblUser.Visibility = Visibility.Collapsed;
                    cmdOk.IsEnabled = false;
                }
            }
            else
            {
                cmdOk.IsEnabled = mbFromBackup;
                lblPwd.Visibility = Visibility.Hidden;
                txtPwd.Visibility = Visibility.Hidden;
                lblHinweis.Visibility = Visibility.Visible;
                lblHinweis.Text = "Datenbank nicht gefunden:\n" + u.DbPath;
                chkAutoLogin.Visibility = Visibility.Collapsed;
                lblUser.Visibility = Visibility.Collapsed;
                if (!mbFromBackup)
                {
                    DbNotFound win1 = new DbNotFound(false);
                    win1.User = u;
                    win1.ShowDialog();
                    if (win1.Result)
                    {
                        // Runs again for the same selection, which now reflects the changes made
                        // in DbNotFound.
                        ShowSelectedUser();
                    }
                    else if (win1.Deleted)
                    {
                        cboUser.ItemsSource = null;
                        cboUser.ItemsSource = UserList.Items;
                    }
                }
                // Returns early, so the restricted-user label and the Caps Lock check below are
                // skipped.
                return;
            }
            // lblUser marks a restricted profile; CheckCapsLock may replace its text with the Caps
            // Lock warning.
            if (u.Eingeschr) lblUser.Visibility = Visibility.Visible;
            else lblUser.Visibility = Visibility.Hidden;
            CheckCapsLock();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads EditModus, so the caller sets it before showing the window; in that mode
            // auto-login is hidden and never started here.
            if (EditModus)
            {
                Title = "Benutzer-Verwaltung " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.Version);
                myTitel.Text = "Wählen Sie einen anderen Benutzer oder klicken Sie auf \"Daten ändern\", um "
                    + "die Daten des aktuell gewählten Benutzers zu ändern.";
                chkAutoLogin.Visibility = Visibility.Hidden;
            }
            else
            {
                if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.LoginAfter10Sec))
                {
                    chkAutoLogin.IsChecked = true;
                    mTimer.Start();
                }
                Title = "Benutzer-Anmeldung " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.Version);
            }
        }

        private void cmdNew_Click(object sender, RoutedEventArgs e)
        {
            chkAutoLogin.IsChecked = false;
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.WizzNeueDB, true))
            {
                Wizard win1 = new Wizard();
                win1.ShowDialog();
                if (win1.Result)
                {
                    // After the wizard succeeds, the list is reloaded from the file and the active
                    // profile, or else the first one, is selected.
                    UserList.Fill();
                    ShowUsers();
                    foreach (UserData u in UserList.Items)
                    {
                        if (u.Aktiv)
                        {
                            cboUser.SelectedItem = u;
                        }
                    }
                    if (cboUser.SelectedIndex < 0) cboUser.SelectedIndex = 0;
                }
            }
        }

        private void lnkPassword_Click(object sender, RoutedEventArgs e)
        {
            UserData u = (UserData)cboUser.SelectedItem;

            // Reset is offered when the profile allows it or has the ADO flag. With registration,
            // the database needs a DbId other than 0; without it, the reset dialog opens in its
            // unregistered mode.
            if (u.PwdResetAllowed || u.ADO)
            {
                if (Procs.CommRegOK)
                {
                    if (u.DbId == 0)
                    {
                        MessageBox.Show("Diese Datenbank muss mindestens einmal mit MIBELIX-SyleNo 9 geöffnet"
                            + " werden, um das Passwort zurücksetzen zu können.");
                    }
                    else
                    {
                        PwdReset win1 = new PwdReset();
                        win1.User = u;
                        win1.ShowDialog();
                    }
                }
                else
                {
                    PwdReset win1 = new PwdReset();
                    win1.User = u;
                    win1.NotRegistered = true;
                    win1.ShowDialog();
                }
            }
            else
            {
                MessageBox.Show("Für diese Datenbank wurde das Zurücksetzen des Passworts deaktiviert.", 
                    "Passwort vergessen", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the tick acts once. Login proceeds only if the option is still
            // visible and ticked, since a selection change or opening the list clears it.
            mTimer.Stop();
            if (chkAutoLogin.Visibility == Visibility.Visible && (bool)chkAutoLogin.IsChecked)
            {
                Login();
            }
        }

        private void Login()
        {
            UserData u = (UserData)cboUser.SelectedItem;

            // A visible password box demands a non-empty, correct password; a wrong password
            // clears the box, and either failure returns without closing.
            if (txtPwd.Visibility == Visibility.Visible)
            {
                if (txtPwd.Password.Length == 0)
                {
                    Log.DoLog("Passwort leer");
                    MessageBox.Show("Bitte geben Sie das Passwort ein", "Passwort");
                    txtPwd.Focus();
                    return;
                }
                if (!Procs.CheckPassword(ref u, txtPwd.Password))
                {
                    Log.DoLog("Passwort falsch");
                    MessageBox.Show("Das eingegebene Passwort ist falsch", "Passwort");
                    txtPwd.Password = "";
                    txtPwd.Focus();
                    return;
                }
            }
            else
            {
                // Without a password box, the password check is skipped and only CommRegDatum
                // runs.
                Procs.CommRegDatum(u);
            }

            string path = u.DbPath;
            // CheckIsOldDb may hand back a different path, which becomes the profile's DbPath; if
            // it fails, the dialog stays open.
            if (Procs.CheckIsOldDb(ref path, u.UserID))
            {
                u.DbPath = path;
                User = u;
                // Writing the file is skipped when the profile is already active.
                if (!User.Aktiv) UserList.SetAktiv(User);
                this.Close();
            }
        }

        private void chkAutoLogin_Click(object sender, RoutedEventArgs e)
        {
            // The choice is saved as the auto-login flag for later starts and also starts or stops
            // the timer.
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.LoginAfter10Sec, (bool)chkAutoLogin.IsChecked);
            if ((bool)chkAutoLogin.IsChecked)
            {
                mTimer.Start();
            }
            else
            {
                mTimer.Stop();
            }
        }

        private void cboUser_DropDownOpened(object sender, EventArgs e)
        {
            // Opening the list cancels a pending auto-login; the timer keeps running, but its tick
            // then does nothing.
            if (chkAutoLogin.Visibility == Visibility.Visible) chkAutoLogin.IsChecked = false;
        }

        private void lnkEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // mustEnter stays true only when the password box is visible and empty. A typed
                // password must pass CheckPassword first, and a hidden box clears the password.
                bool mustEnter = true;
                chkAutoLogin.IsChecked = false;
                UserData u = (UserData)cboUser.SelectedItem;
                if (txtPwd.IsVisible)
                {
                    if (!string.IsNullOrWhiteSpace(txtPwd.Password))
                    {
                        if (!Procs.CheckPassword(ref u, txtPwd.Password))
                        {
                            MessageBox.Show("Das eingegebene Passwort war falsch.", "Daten ändern");
                            return;
                        }
                        mustEnter = false;
                    }
                }
                else
                {
                    mustEnter = false;
                    txtPwd.Password = "";
                }

                string pwd = txtPwd.Password;
                // EditUser gets the password by reference and may hand back a changed one.
                Procs.EditUser(u, mustEnter, ref pwd);
                UserList.Fill();
                ShowUsers();
                // The password is put back after ShowUsers, because reselecting an item runs
                // cboUser_SelectionChanged, which empties the box.
                txtPwd.Password = pwd;
                ShowSelectedUser();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Daten ändern");
            }
        }

        private void CheckCapsLock()
        {
            // Warns only while the password box is shown and Caps Lock is on, and sets
            // mbCapsLockWarn so the next key hides the warning.
            if (txtPwd.Visibility == Visibility.Visible)
            {
                if (Keyboard.IsKeyToggled(Key.Capital))
                {
                    lblUser.Content = "Die Feststelltaste ist aktiviert.";
                    lblUser.Visibility = Visibility.Visible;
                    mbCapsLockWarn = true;
                }
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key hides a shown warning first; the Caps Lock key then checks the state again.
            if (mbCapsLockWarn)
            {
                lblUser.Visibility = Visibility.Hidden;
                mbCapsLockWarn = false;
            }
            if (e.Key == Key.Capital)
            {
                CheckCapsLock();
            }
        }
    }
}

/*
 * Dialog for viewing or editing one login profile. The User setter copies the profile into the
 * controls and uses ShowOnly and Pwd to decide which controls can be changed, so both must be set
 * before User. OK runs CheckDaten on the input, then EditUser writes the name and paths to the
 * user database and changes the database password if needed; only after that are the fields copied
 * back into the profile. Delete removes the profile through UserList and reports it to the caller
 * through UserDeleted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Option;
using System.IO;

namespace Mibelix.Syleno.Login
{
    /// <summary>
    /// Interaction logic for frmedit.xaml
    /// </summary>
    public partial class EditWindow : Window
    {
        /// <summary>
        /// Profile being edited; it receives the new values only after validation and saving have
        /// both succeeded.
        /// </summary>
        private UserData mUser;

        public EditWindow()
        {
            InitializeComponent();
            this.Owner = Global.Owner;
        }

        public UserData User
        {
            get { return mUser; }
            set
            {
                mUser = value;
                txtUser.Text = mUser.UserName;
                txtDb.Text = mUser.DbPath;
                txtIni.Text = mUser.IniFile;
                chkPwdReset.IsChecked = mUser.PwdResetAllowed;
                // Both boxes start with the known password, so an untouched pair passes the match
                // check in CheckDaten and EditUser sees no change.
                txtPwd.Password = Pwd;
                txtPwd2.Password = Pwd;
                if (ShowOnly)
                {
                    txtUser.IsEnabled = false;
                    txtPwd.IsEnabled = false;
                    txtPwd2.IsEnabled = false;
                    txtDb.IsEnabled = false;
                    cmdDbEdit.IsEnabled = false;
                    cmdIniEdit.IsEnabled = false;
                    chkPwdReset.IsEnabled = false;
                    cmdOk.IsEnabled = false;
                    txtIni.IsEnabled = false;
                }
                else
                {
                    // The password of a restricted profile cannot be edited, even when the dialog
                    // is editable.
                    if (mUser.Eingeschr)
                    {
                        txtPwd.IsEnabled = false;
                        txtPwd2.IsEnabled = false;
                    }
                }
                // Runs in both modes: a restricted profile for all databases keeps its options
                // file.
                if (mUser.IsAllDBUser && mUser.Eingeschr)
                {
                    txtIni.IsEnabled = false;
                    cmdIniEdit.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Password known when the dialog opened; EditUser compares the box against it to detect a
        /// change and stores the new one after changing it.
        /// </summary>
        public string Pwd { get; set; }

        public bool ShowOnly { get; set; }

        /// <summary>
        /// Set by cmdDelete_Click for the caller to read after the dialog closes.
        /// </summary>
        public bool UserDeleted { get; set; }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // If either step fails, the dialog stays open and the profile is unchanged.
            if (CheckDaten())
                if (EditUser())
                {
                    mUser.UserName = txtUser.Text;
                    mUser.DbPath = txtDb.Text;
                    mUser.IniFile = txtIni.Text;
                    mUser.PwdResetAllowed = chkPwdReset.IsChecked.Value;
                    Close();
                }
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void cmdDbEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Openen Dialog aufrufen
                Microsoft.Win32.OpenFileDialog dlg1 = new Microsoft.Win32.OpenFileDialog();

                // Standard Erweiterung auf Mibelix9 setzen
                dlg1.DefaultExt = ".alfdb9"; // Required file extension 

                // Dateifilter setzen Mibelix-Datenbanken (V9/V8/V7) und alle Dateien
                dlg1.Filter = "MIBELIX-SyleNo 9 Datenbank (.alfdb9)|*.alfdb9;*.alfsql9"
                    + "|MIBELIX-SyleNo 8 Datenbank (.alfdb8)|*.alfdb8;*.alfsql8"
                    + "|MIBELIX-SyleNo 7 Datenbank (.alfdb7)|*.alfdb7;*.alfsql7"
                    + "|Alle Dateien (*.*)|*.*";

                // Standard Verzeichnis auf Datenbank-Verzeichnis setzen
                dlg1.InitialDirectory = Path.GetDirectoryName(txtDb.Text);

                if ((bool)dlg1.ShowDialog())
                {
                    // A throwaway profile holding only the chosen path is used to ask whether that
                    // database has a password. If it does, the correct password must be entered;
                    // otherwise the selection is dropped and txtDb keeps its old value.
                    UserData u = new UserData();
                    u.DbPath = dlg1.FileName;
                    if (Procs.PasswordExists(u))
                    {
                        string p = "";
                        if (Procs.GetAndCheckPwd(ref u, ref p))
                        {
                            // The verified password goes into both boxes, so the confirmation
                            // check passes and EditUser changes the password only if it differs
                            // from Pwd.
                            txtPwd.Password = p;
                            txtPwd2.Password = p;
                        }
                        else return;
                    }

                    string si = dlg1.FileName;
                    txtDb.Text = si;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "DbEdit_Click");
            }
        }

        private bool EditUser()
        {
            try
            {
                string dbpath = txtDb.Text;
                if (!System.IO.File.Exists(dbpath))
                {
                    MessageBox.Show("Datenbank-Datei existiert nicht");
                    return false;
                }

                // CheckIsOldDb may replace the path; the result is put back into txtDb so
                // cmdOk_Click copies the final path into the profile.
                if (!Procs.CheckIsOldDb(ref dbpath, 0)) return false;

                txtDb.Text = dbpath;

                string sUserDB = MibelixOption.GetSetting(MibelixOption.mibelixSettings.UserDBPath) + "Userdat9.udb";
                Db.Connection udb = null;
                // FindUser opens the connection into udb. A null record set means there is no
                // record for this UserID, and then only the password step below runs.
                Db.RecordSet rs = Procs.FindUser(ref udb, mUser.UserID);
                string basePath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.Main);
                bool pwdRes = chkPwdReset.IsChecked.Value;

                if (rs != null)
                {
                    rs.SetValue("Name", txtUser.Text.Trim());
                    // Paths are saved relative to the Main setting.
                    rs.SetValue("Pfad", MibelixOption.GetRelativePath(dbpath, basePath));
                    rs.SetValue("IniDatei", MibelixOption.GetRelativePath(txtIni.Text, basePath));
                    rs.Update();
                    rs.Close();
                    udb.Close();
                }

                if (!mUser.Eingeschr && Procs.IsSqliteDB(dbpath))
                {
                    // Only for a non-restricted SQLite database, and only when the password or the
                    // reset flag differs from its value at opening. Example: Pwd is abc, the box
                    // still holds abc and the reset box was ticked, so ChangePassword runs with
                    // abc and the new flag.
                    if (Pwd != txtPwd.Password || pwdRes != mUser.PwdResetAllowed)
                    {
                        Pwd = (txtPwd.Password);
                        Procs.ChangePassword(dbpath, Pwd, pwdRes);

                        // An empty password leaves the profile marked as having none.
                        if (string.IsNullOrEmpty(Pwd)) mUser.HasPassword = false;
                        else mUser.HasPassword = true;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.DoLog("EditWin.EditUser: " + ex.ToString());
                MessageBox.Show(ex.Message, "MibelixLogin.EditWindow.EditUser");
                // Returning false keeps the dialog open.
                return false;
            }
        }

        private void cmdIniEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Openen Dialog aufrufen
                Microsoft.Win32.OpenFileDialog dlg1 = new Microsoft.Win32.OpenFileDialog();

                // Standard Erweiterung auf Optionendatei setzen
                dlg1.DefaultExt = ".aop9"; // Required file extension 

                // Dateifilter auf Optionendateien setzen
                dlg1.Filter = "MIBELIX-SyleNo 9 Optionendatei (.aop9)|*.aop9";

                // Standard Verzeichnis auf Optionen-Verzeichnis setzen
                dlg1.InitialDirectory = Path.GetDirectoryName(txtIni.Text);

                if ((bool)dlg1.ShowDialog())
                {
                    string si = dlg1.FileName;
                    txtIni.Text = si;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "IniEdit_Click");
            }
        }

        /// <summary>
        /// Prüft die eingegebenen Daten auf Richtigkeit
        /// </summary>
        /// <returns>Gibt true zurück wenn die Daten korrekt sind</returns>
        private bool CheckDaten()
        {
            // The checks run in order and stop at the first failure: name present, name unique if
            // changed, both passwords equal, blank-password warning, database file present.
            if (string.IsNullOrWhiteSpace(txtUser.Text))
            {
                MessageBox.Show("Bitte geben Sie einen Benutzernamen ein.", "Daten ändern");
                txtUser.Focus();
                return false;
            }
            else
            {
                // An unchanged name is not checked, so the profile does not clash with itself; the
                // comparison is case-sensitive.
                if (mUser.UserName != txtUser.Text)
                {
                    if (UserList.Exists(txtUser.Text))
                    {
                        MessageBox.Show("Ein Benutzer mit diesem Namen existiert bereits.", "Daten ändern");
                        txtUser.Focus();
                        return false;
                    }
                }
            }

            if (txtPwd.Password != txtPwd2.Password)
            {
                MessageBox.Show("Die eingegebenen Passwörter sind nicht identisch!", "Daten ändern");
                txtPwd.Focus();
                return false;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(txtPwd.Password))
                {
                    // Answering Yes returns to the password box; No accepts the empty password and
                    // goes on.
                    if (MessageBox.Show("ACHTUNG: Wenn Sie kein Passwort für Ihre Datenbank vergeben, dann kann diese "
                        + "Datenbank von jedem geöffnet werden, der Zugriff auf Ihren PC hat!\n"
                        + "Außerdem können Sie zu Ihrer eigenen Sicherheit in einer Datenbank ohne Passwort keine PIN oder TANs speichern.\n"
                        + "Möchten Sie jetzt ein Passwort vergeben?", "Sicherheits-Warnung", MessageBoxButton.YesNo,
                        MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        txtPwd.Focus();
                        return false;
                    }
                }
            }

            if (!System.IO.File.Exists(txtDb.Text))
            {
                MessageBox.Show("Die Datenbank-Datei existiert nicht.", "Daten ändern");
                txtDb.Focus();
                return false;
            }


            return true;
        }

        private void cmdDbOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the database folder in the shell; any error is ignored.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.GetDirectoryName(txtDb.Text)) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }

        private void cmdIniOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.GetDirectoryName(txtIni.Text)) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }

        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Möchten Sie diesen Benutzer wirklich löschen?", "Benutzer löschen",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // UserList.Delete removes the profile from the list and the file, or deletes the
                // separate file for a restricted profile.
                UserList.Delete(User.UserID);
                // A restricted profile's database is never offered for deletion.
                if (!User.Eingeschr)
                {
                    if (MessageBox.Show("Möchten Sie auch die zugehörige Datenbank\n" + User.DbPath + "\nmit allen Daten (Konten, Umsätze)"
                        + " dieses Benutzers löschen?", "Benutzer löschen", MessageBoxButton.YesNo, MessageBoxImage.Question)
                        == MessageBoxResult.Yes)
                    {
                        // The dialog still holds the profile after UserList.Delete, so its path is
                        // known here.
                        File.Delete(User.DbPath);
                    }
                }
                UserDeleted = true;
                Close();
            }
        }

        private void txtPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The reset option is shown only for a non-blank password.
            if (string.IsNullOrWhiteSpace(txtPwd.Password))
            {
                spPwdReset.Visibility = Visibility.Hidden;
            }
            else
            { spPwdReset.Visibility = Visibility.Visible; }
        }
    }
}

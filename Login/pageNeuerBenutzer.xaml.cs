/*
 * A wizard page that collects the name, the database path and password for a new user, and whether
 * the database is new or existing. The Wizard reads its properties once it finishes. Plausi checks
 * the input and may rewrite txtDb: it fills in a default path for a new database, or swaps an
 * older-version file for its converted copy.
 */
using System.IO;
using System.Windows;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Login
{
    /// <summary>
    /// Seite des Assistenten für einen neuen Benutzer: Name, neue oder vorhandene Datenbank und
    /// ihr Passwort. Plausi prüft die Eingaben.
    /// </summary>
    public partial class pageNeuerBenutzer : MibelixWizardPage
    {
        public pageNeuerBenutzer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The properties are read live from the controls, so they return what Plausi last wrote
        /// into txtDb.
        /// </summary>
        public string BenutzerName { get { return txtUser.Text.Trim(); } }
        public string DbPfad { get { return txtDb.Text.Trim(); } }
        public bool NeueDb { get { return rbNeu.IsChecked == true; } }
        public string Passwort { get { return txtPwd.Password; } }
        public bool PwdReset { get { return chkPwdReset.IsChecked == true; } }

        /// <summary>
        /// The confirmation field is needed only when a password is being set; Hidden keeps the
        /// page layout in place.
        /// </summary>
        private void rbDb_Click(object sender, RoutedEventArgs e)
        {
            // Bei einer vorhandenen Datenbank wird ihr Passwort nur einmal zur Prüfung eingegeben.
            lblPwd2.Visibility = NeueDb ? Visibility.Visible : Visibility.Hidden;
            txtPwd2.Visibility = lblPwd2.Visibility;
        }

        private void cmdDb_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.FileDialog dlg;
            // A new database needs a file name that doesn't exist yet, so it gets a save dialog.
            // An existing one gets an open dialog, which also accepts versions 7 and 8.
            if (NeueDb) dlg = new Microsoft.Win32.SaveFileDialog();
            else dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".alfdb9";
            dlg.Filter = "MIBELIX-SyleNo 9 Datenbank (.alfdb9)|*.alfdb9;*.alfsql9"
                + "|MIBELIX-SyleNo 8 Datenbank (.alfdb8)|*.alfdb8;*.alfsql8"
                + "|MIBELIX-SyleNo 7 Datenbank (.alfdb7)|*.alfdb7;*.alfsql7"
                + "|Alle Dateien (*.*)|*.*";
            if (dlg.ShowDialog() == true) txtDb.Text = dlg.FileName;
        }

        public override bool Plausi()
        {
            if (BenutzerName == "")
            {
                MessageBox.Show("Bitte geben Sie einen Benutzernamen ein.", "Neuer Benutzer");
                return false;
            }
            if (UserList.Exists(BenutzerName))
            {
                MessageBox.Show("Ein Benutzer mit diesem Namen existiert bereits.", "Neuer Benutzer");
                return false;
            }
            if (NeueDb)
            {
                // For example, the name "Kasse" gives CurUser + "Daten\Kasse.alfdb9";
                // NeuerBenutzer creates the folder.
                if (DbPfad == "") txtDb.Text = MibelixOption.Paths.CurUser + "Daten" + Path.DirectorySeparatorChar + BenutzerName + ".alfdb9";
                if (File.Exists(DbPfad))
                {
                    MessageBox.Show("Die Datei gibt es schon:\n" + DbPfad, "Neuer Benutzer");
                    return false;
                }
                // Two empty fields match, and that gives a database without a password.
                if (txtPwd.Password != txtPwd2.Password)
                {
                    MessageBox.Show("Die eingegebenen Passwörter sind nicht identisch!", "Neuer Benutzer");
                    return false;
                }
                return true;
            }

            if (!File.Exists(DbPfad))
            {
                MessageBox.Show("Die Datenbank-Datei existiert nicht.", "Neuer Benutzer");
                return false;
            }
            UserData u = new UserData();
            u.DbPath = DbPfad;
            // Only SQLite files are checked. If the file doesn't open, PasswordExists returns
            // false and the check is skipped.
            if (Procs.IsSqliteDB(DbPfad) && Procs.PasswordExists(u) && !Procs.CheckPassword(ref u, txtPwd.Password))
            {
                MessageBox.Show("Das eingegebene Passwort ist falsch.", "Neuer Benutzer");
                return false;
            }
            string sPfad = DbPfad;
            // With user ID 0, CheckIsOldDb converts a version 7 or 8 file to a copy ending in 9
            // but leaves the user list alone. The copy's path is written back so the new user gets
            // it.
            if (!Procs.CheckIsOldDb(ref sPfad, 0)) return false;
            txtDb.Text = sPfad;
            return true;
        }
    }
}

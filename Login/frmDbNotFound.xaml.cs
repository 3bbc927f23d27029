/*
 * A dialog shown when a user's database file is missing or defective, offering to pick another
 * file, delete the user or cancel. The caller must set User before the window loads, because the
 * Loaded handler reads its name and path. Picking a file checks that file's password if it has one
 * and runs the old-database check; on success the new path is written back to the user's record by
 * SaveUser. Deleting removes the user from UserList, and Result and Deleted tell the caller which
 * way the dialog ended.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;   // OpenFileDialog

namespace Mibelix.Syleno.Login
{
    /// <summary>
    /// Interaktionslogik für frmDbNotFound.xaml
    /// </summary>
    public partial class DbNotFound : System.Windows.Window
    {
        /// <summary>
        /// Chooses between the "defective" and the "not found" title wording; it is set only by the
        /// constructor.
        /// </summary>
        bool mbDbDefekt = false;
        public UserData User { get; set; }
        public bool Deleted { get; set; }
        public bool Result { get; set; }

        public DbNotFound(bool DbDefekt)
        {
            InitializeComponent();
            mbDbDefekt = DbDefekt;
        }

#region Events Buttons
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // A null User tells the caller nothing was chosen, and Result and Deleted stay false
            // because they are set only just before the other closing paths.
            User = null;
            // DialogResult wird auf false gesetzt
            this.Close();
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            if (mbDbDefekt)
                tbTitel.Text = "Für den Benutzer \"" + User.UserName + "\" ist die Datenbank\n\n" + User.DbPath + "\n\ndefekt oder ungültig. Bitte wählen Sie, was Sie tun möchten:";
            else
                tbTitel.Text = "Für den Benutzer \"" + User.UserName + "\" wurde die Datenbank\n\n" + User.DbPath + "\n\nnicht gefunden. Bitte wählen Sie, was Sie tun möchten:";

        }

        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            // Datenbank-Datei wählen
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.DefaultExt = ".alfdb9";
                dlg.Filter = "MIBELIX-SyleNo 9 Datenbank (.alfdb9)|*.alfdb9;*.alfsql9|MIBELIX-SyleNo 8 Datenbank (.alfdb8)|*.alfdb8;*.alfsql8|MIBELIX-SyleNo 7 Datenbank (.alfdb7)|*.alfdb7;*.alfsql7|Alle Dateien (*.*)|*.*";
                // The file dialog starts in the folder of the current path only while that folder
                // still exists.
                if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(User.DbPath)))
                    dlg.InitialDirectory = System.IO.Path.GetDirectoryName(User.DbPath);
                dlg.Title = "Datenbank wählen";

                if (dlg.ShowDialog() == true)
                {
                    // Passwort wird hier geprüft
                    UserData tempusr = new UserData();
                    tempusr.DbPath = dlg.FileName;
                    string tmpPwd = "";
                    if (Procs.PasswordExists(tempusr))
                    {
                        if (Procs.GetAndCheckPwd(ref tempusr, ref tmpPwd) == false)
                        {
                            System.Windows.MessageBox.Show("Das eingegebene Passwort ist falsch.");
                            return;
                        }
                    }
                    string sTmp = dlg.FileName;
                    // sTmp is passed by reference, so User.DbPath takes whatever path it holds
                    // afterwards; if the check returns false the dialog stays open with the old
                    // path.
                    if (Procs.CheckIsOldDb(ref sTmp, 0))  // updatet die Pfad-Eigenschaften in der User.udb
                    {   // Datenbankpfad ist aktualisiert
                        User.DbPath = sTmp;
                        this.Result = true;
                        SaveUser();
                        Close();
                        }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "DbEdit_Click");
            }
        }


        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            var res = System.Windows.MessageBox.Show("Möchten Sie diesen Benutzer wirklich löschen?", "Benutzer löschen",
                                                 System.Windows.MessageBoxButton.YesNo,
                                                 System.Windows.MessageBoxImage.Question,
                                                 System.Windows.MessageBoxResult.No);
            if (res == System.Windows.MessageBoxResult.Yes)
            {
                // The user leaves UserList and the caller learns of it through Deleted; the
                // database file itself is not touched here.
                UserList.Delete(User.UserID);
                Deleted = true;
                this.Result = false;
                Close();
            }


        }

        /// <summary>
        /// Stores User.DbPath in the record's Pfad field, relative to the Basispfad setting.
        /// Returns false without writing when the file is absent or an exception occurs; when
        /// FindUser finds no record nothing is written, yet the result is true.
        /// </summary>
        private bool SaveUser()
        {
            // die Einstellungen dieses Users in die User.udb speichern
            try
            { 
                if (!System.IO.File.Exists(User.DbPath))
                {
                   System.Windows.MessageBox.Show("Datenbank-Datei existiert nicht");
                   return false;
                }

                // User.udb setzen
                // ========================
                // - muss vorhandener Benutzer sein.
                string UserUDB = Option.MibelixOption.GetSetting(Option.MibelixOption.mibelixSettings.dbppath) + "Userdat9.udb";
                Db.Connection conn = null;
                // FindUser fills conn by reference, and conn is closed only when a record came
                // back.
                Db.RecordSet rs = Procs.FindUser(ref conn, User.UserID);

                string SylenoPath = Option.MibelixOption.GetSetting(Option.MibelixOption.mibelixSettings.Basispfad);
                if (rs != null)
                {
                    rs.SetValue("Pfad", Option.MibelixOption.GetRelativePath(User.DbPath, SylenoPath));
                    rs.Update();
                    rs.Close();
                    conn.Close();
                }
                return (true);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "DbNotFound.SaveUser");
                return (false);
            }

        }
    }
}

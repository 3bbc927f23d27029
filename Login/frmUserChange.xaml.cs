/*
 * A window for switching to, or deleting, another user of the program. The constructor fills the
 * combo box from UserList and preselects the active user. On Loaded and on every selection change,
 * ShowSelectedUser fits the password field, the hints and the OK button to the chosen user's
 * database. The public DeleteUser flag decides whether OK runs Login or Delete; both check the
 * password while the field is visible, Login sets User before closing, and Cancel leaves User
 * null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace Mibelix.Syleno.Login
{
	/// <summary>
	/// Interaktionslogik für frmUserChange.xaml
	/// </summary>
	public partial class UserChange : System.Windows.Window
	{
			public UserData User { get; set; }
			/// <summary>
			/// Must be set before the window is shown, because ShowSelectedUser reads it to decide
			/// whether a restricted user may be deleted without a password.
			/// </summary>
			public bool DeleteUser;

		public UserChange(bool fromDemo)
		{
			InitializeComponent();
            this.Owner = Global.Owner;

            ShowUsers(fromDemo);
            Procs.CommRegState();
            lblHeader.Content = Procs.CommRegDaten;
            // Running ShowSelectedUser again once the window has loaded refreshes the controls
            // after the caller has had the chance to set DeleteUser.
            this.Loaded += (s, e) => ShowSelectedUser();
				}

		private void ShowUsers(bool fromDemo)
		{
            try
            {
                // Ends as the last entry marked Aktiv, so if several are active the later one
                // wins; with none, the first entry is selected.
                UserData lastUser = null;
                UserList.FillWechselList();

                    // The source is then chosen: all users when coming from the demo, otherwise
                    // the switch list that FillWechselList has just rebuilt.
                    cboUser.ItemsSource = null;

                // der Wechsel der Datenbank zum Demo-Pfad ist erlaubt
                    if (fromDemo) cboUser.ItemsSource = UserList.Items as System.Collections.IEnumerable;
                    else cboUser.ItemsSource = UserList.WechselList as System.Collections.IEnumerable;


                foreach (UserData usrData in cboUser.ItemsSource)
                {
                    if (usrData.Aktiv)
                    {
                        // aktuellen Benutzer finden
                        lastUser = usrData;
                    }
                }

                // zuletzt aktiven Benutzer anzeigen
                if (lastUser != null)
                    cboUser.SelectedItem = lastUser;
                else
                    cboUser.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                    System.Windows.MessageBox.Show(ex.Message, "MibelixLogin.ShowUser");
            }
        }

		private void cboUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
			{
			ShowSelectedUser();
			// Clearing the password after the refresh keeps a password typed for one user from
			// being submitted for another.
			txtPwd.Password = "";
			}

		private void cmdOk_Click(object sender, RoutedEventArgs e)
			{
            if (DeleteUser)
                Delete();
            else
                Login();
        }
    
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
			{
            User = null;
            // DialogResult wird auf false gesetzt
            this.Close();
            }

		/// <summary>
		/// Shows the password field only when the user's database has a password, and records the
		/// answer in usr.HasPassword.
		/// </summary>
		private void PasswordExists(UserData usr, bool ADO)
			{
			// erfragt bei Bedarf und setzt auch UserData.HasPassword
			bool rtn = Procs.PasswordExists(usr);
			if (rtn)
				{
                        lblPwd.Visibility = System.Windows.Visibility.Visible;
                        txtPwd.Visibility = System.Windows.Visibility.Visible;
					txtPwd.IsEnabled = true;
					usr.HasPassword = true;		// Kopie der Eigenschaft in der Liste updaten
					}
				else
					{
                    lblPwd.Visibility = System.Windows.Visibility.Hidden;
                    txtPwd.Visibility = System.Windows.Visibility.Hidden;
					usr.HasPassword = false;
					}
			}

		private void ShowSelectedUser()
		{
			// With no selection the method returns and leaves every control as it was.
			UserData item = ((UserData)cboUser.SelectedItem);
			if (item == null) return;

			// OK is re-enabled on each call and is disabled again below only when the database is
			// missing and no deletion is intended.
			cmdOk.IsEnabled = true;

			if (System.IO.File.Exists(item.DbPath))
			{
				lblHinweis.Visibility = System.Windows.Visibility.Hidden;
				if (Procs.IsSqliteDB(item.DbPath))	
					PasswordExists(item, false);
				else 
					PasswordExists(item, true);

				// A restricted user may be deleted without a password only in delete mode, when an
				// unrestricted user is active and both share the same DbPath. Hiding the password
				// field then makes Delete skip the password check.
				if (item.Eingeschr)
				{
					// Eingeschränkter Benutzer darf Benutzer löschen:
					// - nur wenn die Datenbank des eingeschrBenutzers der Datenbank des aktiven Benutzers entspricht. 
					// - Achtung: Benutzer aus dem WechselPfadDemo können nie gelöscht werden
					if (DeleteUser && UserList.ActiveUser != null  && ! UserList.ActiveUser.Eingeschr && item.DbPath == UserList.ActiveUser.DbPath)
					{
						// die OK-Taste aktivieren damit der Benutzer gelöscht werden kann 
						lblHinweis.Visibility = System.Windows.Visibility.Visible;
						lblHinweis.Text = "Dieser Benutzer kann im Anmelde-Fenster ohne Passwort-Eingabe durch diesen Administrator gelöscht werden. Der Benutzer wird dadurch nicht in der Rechte-Verwaltung gelöscht.";
						lblPwd.Visibility = System.Windows.Visibility.Hidden;
						txtPwd.Visibility = System.Windows.Visibility.Hidden;
					}
					lblUser.Visibility = System.Windows.Visibility.Visible;
				}
				else
					lblUser.Visibility = System.Windows.Visibility.Hidden;

			}
			else
			{  // Datenbank nicht vorhanden
				// With the database missing, delete mode keeps OK enabled so the entry can still
				// be removed; otherwise OK is disabled.
				if (!DeleteUser)
				{  // Weder löschen noch weitermachen								
					cmdOk.IsEnabled = false;
				}

                     lblPwd.Visibility = System.Windows.Visibility.Hidden;
                    txtPwd.Visibility = System.Windows.Visibility.Hidden;
				lblHinweis.Visibility = System.Windows.Visibility.Visible;
				lblHinweis.Text = "Datenbank nicht gefunden:\n" + item.DbPath;
				lblUser.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		/// <summary>
		/// The password is checked only while its field is visible; an empty entry or a wrong
		/// password keeps the window open for another try.
		/// </summary>
		private void Login()
		{
			UserData usr = ((UserData)cboUser.SelectedItem);

			if (txtPwd.Visibility == System.Windows.Visibility.Visible)
			{  
				if (txtPwd.Password.Length == 0)
				{
					System.Windows.MessageBox.Show("Bitte geben Sie das Passwort ein", "Passwort");
					txtPwd.Focus();
					return; // nicht schließen
					}

				if (!Procs.CheckPassword(ref usr, txtPwd.Password))
				{
					System.Windows.MessageBox.Show("Das eingegebene Passwort ist falsch", "Passwort");
					txtPwd.Password = "";	// neuer Versuch
					txtPwd.Focus();
					return; // nicht schließen
				}

				// Passwort ist in Ordnung

			}

			// Only an inactive user is passed to SetAktiv, so choosing the current user again
			// leaves UserList unchanged.
			User = ((UserData)cboUser.SelectedItem);
            // setze Benutzer aktiv, aber nur wenn er nicht schon aktiv ist. Letzteres soll vermeiden, das mÖL kurz existiert ... 
            if(! User.Aktiv) 
			    UserList.SetAktiv(User);
			Close();
		}

		/// <summary>
		/// Refuses to delete the active user, checks the password as Login does but without
		/// clearing the field, and asks for confirmation before removing anything.
		/// </summary>
		private void Delete()
		{
				UserData usr = ((UserData)cboUser.SelectedItem);

			if (usr.Aktiv)
			{
				System.Windows.MessageBox.Show("Der aktuelle Benutzer kann hier nicht gelöscht werden.\nUm diesen zu löschen beenden Sie MIBELIX-SyleNo und starten Sie es neu. Wählen Sie dann im Anmelde-Fenster ...");
				return; // nicht schließen
			}

			if (txtPwd.Visibility == System.Windows.Visibility.Visible)
				{
				if (txtPwd.Password.Length == 0)
				{
					System.Windows.MessageBox.Show("Bitte geben Sie das Passwort ein", "Passwort");
					return; // nicht schließen
				}

				if (!Procs.CheckPassword(ref usr, txtPwd.Password))
				{
					System.Windows.MessageBox.Show("Das eingegebene Passwort ist falsch", "Passwort");
					return; // nicht schließen
				}

				// Passwort ist in Ordnung
			}

            User = ((UserData)cboUser.SelectedItem);

            var res = System.Windows.MessageBox.Show("Möchten Sie den Benutzer " + usr.UserName + " wirklich löschen?", "Benutzer löschen",
                                                 System.Windows.MessageBoxButton.YesNo, 
                                                 System.Windows.MessageBoxImage.Question, 
                                                 System.Windows.MessageBoxResult.No);
            if (res == System.Windows.MessageBoxResult.Yes)
            {

                // The user leaves the list first. The file is offered for deletion only for an
                // unrestricted user whose file exists: for SQL Server just the local control file,
                // otherwise the SQLite file with all its data.
                UserList.Delete(User.UserID);

                // Datenbank löschen wenn nur ein Benutzer in dieser Datenbank ist
                if (!User.Eingeschr && System.IO.File.Exists(User.DbPath))
                {
                    // SQL-Database von SQL-Server
                    if (Procs.IsSQLServer(User.DbPath))
                    {
                        res = System.Windows.MessageBox.Show("Möchten Sie auch die zugehörige SQL-Server-Steuerdatei löschen?\n\n" + User.DbPath + "\n\nDie Datenbank auf dem SQL-Server wird dadurch nicht gelöscht." , "Benutzer löschen",
                                     System.Windows.MessageBoxButton.YesNo,
                                     System.Windows.MessageBoxImage.Question);
                        if (res == System.Windows.MessageBoxResult.Yes)
                        {
                            System.IO.File.Delete(User.DbPath);

                        }
                    }

                    // SQLite
                    else
                    {
                        res = System.Windows.MessageBox.Show("Möchten Sie auch die zugehörige Datenbank\n" +
                                                 User.DbPath +
                                                 "\nmit allen Daten (Konten, Umsätze) dieses Benutzers löschen?", "Benutzer löschen",
                                                 System.Windows.MessageBoxButton.YesNo,
                                                 System.Windows.MessageBoxImage.Question);
                        if (res == System.Windows.MessageBoxResult.Yes)
                        {
                            System.IO.File.Delete(User.DbPath);

                        }

                    }

                }

                // The window closes only after Yes to the first confirmation; answering No leaves
                // it open with User already set.
                Close();
            }
		   }
		}
}

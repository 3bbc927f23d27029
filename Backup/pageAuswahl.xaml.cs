/*
 * Lets the user choose what to back up (the logged-in user's database, all databases, a full
 * backup or a move) and where to put it. Checking a radio button calls SetAuswahl, which refills
 * the target text, the button and the option checkboxes, and then asks Global.gfrmBackup to
 * rebuild its pages. Plausi checks the target and creates its folder. It then writes the choice
 * into the Global fields (gDateiname, gOption1/2, gbNameDT, gSaveAllData, gSaveAllUsers, gModus)
 * for the later steps.
 */
using System.IO;
using System.Windows;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Utility;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Backup
{
	/// <summary>
	/// Was gesichert wird und wohin: die Datenbank des angemeldeten Benutzers, die aller
	/// Benutzer, eine Komplettsicherung oder der Umzug; dazu die Optionen gOption1/gOption2
	/// (bei Datenbanken: komprimieren / Unkomprimiertes löschen; sonst: Datensicherungen /
	/// Archive mitsichern).
	/// </summary>
	public partial class pageAuswahl : MibelixWizardPage
	{
		/// <summary>
		/// The order matters: "&lt;= ALLE_DB" means a database backup to a file or server device,
		/// and "&gt; ALLE_DB" means a backup into a folder. Auswahl, SetAuswahl, btnDatei_Click and
		/// Plausi all rely on this.
		/// </summary>
		public const int DATENBANK = 0;
		public const int ALLE_DB = 1;
		public const int KOMPLETT = 2;
		public const int UMZUG = 3;

		/// <summary>
		/// Stays false during InitializeComponent and while SetModus sets a radio button, so
		/// rb_Checked ignores the Checked events raised then.
		/// </summary>
		private bool mInit = false;

		public pageAuswahl()
		{
			InitializeComponent();
			mInit = true;
		}

		public int Auswahl
		{
			get
			{
				if ( rbAlleDB.IsChecked == true )
					return ALLE_DB;
				if ( rbKomplett.IsChecked == true )
					return KOMPLETT;
				if ( rbUmzug.IsChecked == true )
					return UMZUG;
				// With no other radio button checked, the result is the user's own database.
				return DATENBANK;
			}
		}

		/// <summary>
		/// Umzug_Backup wählt den Umzug, Backup die Komplettsicherung vor.
		/// </summary>
		public void SetModus( eModus modus )
		{
			// Keeps rb_Checked from running during the preset; SetAuswahl then runs once
			// afterwards, but SetPages is not called. Other modes leave the current choice as it
			// is.
			mInit = false;
			if ( modus == eModus.Umzug_Backup )
				rbUmzug.IsChecked = true;
			else if ( modus == eModus.Backup )
				rbKomplett.IsChecked = true;
			mInit = true;
			SetAuswahl();
		}

		private void rb_Checked( object sender, RoutedEventArgs e )
		{
			if ( !mInit )
				return;
			SetAuswahl();
			Global.gfrmBackup.SetPages();
		}

		private void SetAuswahl()
		{
			bool bDB = Auswahl <= ALLE_DB;
			// The user's own database on SQL Server is backed up to a server backup device, so the
			// text holds a device name and not a local file.
			bool bServer = Auswahl == DATENBANK && !Global.gbIsSQLite;
			string sOrdner = MibelixOption.GetFullPath( MibelixOption.Setting.PathBackupMan );
			if ( string.IsNullOrEmpty( sOrdner ) )
				sOrdner = MibelixOption.Paths.CurUser + "Backup";

			if ( bServer )
			{
				tbDatei.Text = "Name der Sicherung auf dem SQL-Server:";
				// Spaces in the user name become underscores and dots are dropped; for example "a
				// b.c" gives "..._a_bc_" followed by the date and the time.
				txtDatei.Text = "SYLENO_BACKUP_MANUELL_" + Global.gUserName.Replace( " ", "_" ).Replace( ".", "" ) + "_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci();
			}
			else if ( Auswahl == DATENBANK )
			{
				tbDatei.Text = "Sicherungsdatei:";
				// The file takes the database file name without its extension, adds today's date
				// and uses ".ab9", for example "Daten.db" gives "Daten_<date>.ab9".
				txtDatei.Text = Path.Combine( sOrdner, Path.GetFileNameWithoutExtension( Global.gDBName ) + "_" + MibelixProcs.TodayHbci() + ".ab9" );
			}
			else if ( Auswahl == ALLE_DB )
			{
				tbDatei.Text = "Sicherungsdatei (je Benutzer ergänzt um _<Benutzer>):";
				txtDatei.Text = Path.Combine( sOrdner, "SyleNo_" + MibelixProcs.TodayHbci() + ".ab9" );
			}
			else
			{
				tbDatei.Text = "Ordner der Sicherung:";
				txtDatei.Text = MibelixOption.GetFullPath( MibelixOption.Setting.PathBackupKomplett );
				if ( txtDatei.Text == "" )
					txtDatei.Text = MibelixOption.Paths.CurUser + "Backup";
			}
			txtDatei.IsReadOnly = bServer;
			btnDatei.IsEnabled = !bServer;

			chkOption1.Content = bDB ? "Datensicherung komprimieren (ZIP)" : "Automatische und manuelle Datensicherungen mitsichern";
			chkOption2.Content = bDB ? "Die unkomprimierte Datei danach löschen" : "Archive mitsichern";
			// The option defaults are reset on every change of choice: Option1 is on, and Option2
			// is on only for a full backup or a move.
			chkOption1.IsChecked = true;
			chkOption2.IsChecked = !bDB;
			chkOption1.Visibility = bServer ? Visibility.Collapsed : Visibility.Visible;
			chkOption2.Visibility = bServer ? Visibility.Collapsed : Visibility.Visible;
			chkNameDT.Visibility = bDB ? Visibility.Collapsed : Visibility.Visible;
			chkAlleBenutzer.Visibility = Auswahl == KOMPLETT ? Visibility.Visible : Visibility.Collapsed;
		}

		private void btnDatei_Click( object sender, RoutedEventArgs e )
		{
			string sDatei = txtDatei.Text;
			// Database choices save to a file; a full backup or a move picks a folder.
			if ( Auswahl <= ALLE_DB )
			{
				if ( MibelixFileDialog.SaveFileDialog( sDatei, "", ".ab9", "Datensicherung (*.ab9)|*.ab9", MibelixOption.Paths.CurUser, ref sDatei ) )
					txtDatei.Text = sDatei;
			}
			else
			{
				Microsoft.Win32.OpenFolderDialog dlg = new Microsoft.Win32.OpenFolderDialog();
				if ( Directory.Exists( sDatei ) )
					dlg.InitialDirectory = sDatei;
				if ( dlg.ShowDialog() == true )
					txtDatei.Text = dlg.FolderName;
			}
		}

		public override bool Plausi()
		{
			string sDatei = txtDatei.Text.Trim();
			if ( sDatei == "" || ( Auswahl == DATENBANK && Global.gDBName == "" ) )
			{
				MessageBox.Show( sDatei == "" ? "Bitte geben Sie an, wohin gesichert werden soll." : "Es ist kein Benutzer angemeldet.", "Datensicherung", MessageBoxButton.OK, MessageBoxImage.Exclamation );
				return false;
			}
			try
			{
				// A server backup creates no local folder; a file backup creates the folder of the
				// file; a full backup or a move creates the target folder itself.
				if ( Auswahl <= ALLE_DB && !( Auswahl == DATENBANK && !Global.gbIsSQLite ) )
					Directory.CreateDirectory( Path.GetDirectoryName( Path.GetFullPath( sDatei ) ) );
				else if ( Auswahl > ALLE_DB )
					Directory.CreateDirectory( sDatei );
			}
			catch ( System.Exception ex )
			{
				MessageBox.Show( "Der Ordner kann nicht angelegt werden:\n" + ex.Message, "Datensicherung", MessageBoxButton.OK, MessageBoxImage.Exclamation );
				return false;
			}

			Global.gDateiname = sDatei;
			Global.gOption1 = chkOption1.IsChecked == true;
			Global.gOption2 = chkOption2.IsChecked == true;
			Global.gbNameDT = chkNameDT.IsChecked == true;
			Global.gSaveAllData = Auswahl > ALLE_DB;
			// A move always saves all users; a full backup does so only when chkAlleBenutzer is
			// checked.
			Global.gSaveAllUsers = Auswahl == UMZUG || chkAlleBenutzer.IsChecked == true;
			switch ( Auswahl )
			{
				case KOMPLETT:
					Global.gModus = eModus.Backup;
					break;
				case UMZUG:
					Global.gModus = eModus.Umzug_Backup;
					break;
				// Both database choices run as a manual backup.
				default:
					Global.gModus = eModus.Manuell;
					break;
			}
			return true;
		}
	}
}

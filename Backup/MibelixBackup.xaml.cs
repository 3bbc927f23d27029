using System;
using System.Windows;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Backup
{
	/// <summary>
	/// Das Fenster der Datensicherung. Manuell: ein Assistent mit der Auswahl (a), bei Komplett-
	/// sicherung und Umzug den Benutzern (b) und dem Fortschritt (f). Sql: sichert beim Abmelden
	/// die SQL-Server Datenbank des angemeldeten Benutzers auf dem Server und löscht alte
	/// automatische Sicherungen, ohne dass das Fenster gezeigt wird.
	/// </summary>
	public partial class MibelixBackup : Window
	{
		public pageAuswahl      a = new pageAuswahl();
		public pageBenutzer     b = new pageBenutzer();
		public pageFortschritt  f = new pageFortschritt();

		public MibelixBackup( eModus modus )
		{
			InitializeComponent();
			Owner = wiz.Owner;
			Global.gfrmBackup = this;
			Global.gModus = modus;
			Global.gResult = 0;
			Global.SetPaths();
			b.grdBenutzer.ItemsSource = Global.BenutzerLesen();

			wiz.BtnCloseClicked += ( s, e ) => Close();
			wiz.BtnFinishClicked += ( s, e ) => Close();

			if ( modus == eModus.Sql )
			{
				SqlAutoBackup();
				return;
			}
			wiz.AddPage( "Auswahl", a, "" );
			a.SetModus( modus );
			SetPages();
		}

		public int Result
		{
			get { return Global.gResult; }
		}

		/// <summary>
		/// Die Seiten nach der Auswahl: bei Komplettsicherung und Umzug die Benutzer, dann der
		/// Fortschritt.
		/// </summary>
		public void SetPages()
		{
			wiz.RemoveAllButFirstPage();
			if ( a.Auswahl >= pageAuswahl.KOMPLETT )
			{
				wiz.ChangeNextName( 0, "" );
				wiz.AddPage( "Benutzer", b, "Starten" );
			}
			else
				wiz.ChangeNextName( 0, "Starten" );
			wiz.AddPage( "Datensicherung", f, "" );
		}

		public void EnableButtons( bool bEnable )
		{
			wiz.EnableButton( Wizard.MibelixWizardPage.Button.Zurueck, false );
			wiz.EnableButton( Wizard.MibelixWizardPage.Button.Fertig, bEnable );
			wiz.EnableButton( Wizard.MibelixWizardPage.Button.Schliessen, bEnable );
		}

		/// <summary>
		/// Führt die auf der Auswahl gewählte Sicherung aus.
		/// </summary>
		public void DoBackup()
		{
			Global.gResult = 0;
			switch ( a.Auswahl )
			{
				case pageAuswahl.DATENBANK:
					Backup.BackupSingleDB();
					break;
				case pageAuswahl.ALLE_DB:
					Backup.BackupAllDBs();
					break;
				default:
					Backup.BackupAllUsers();
					break;
			}
		}

		/// <summary>
		/// Automatische Sicherung der SQL-Server Datenbank beim Abmelden: Gerät
		/// SYLENO_BACKUP_AUTO_&lt;Benutzer&gt;_&lt;Datum&gt;_&lt;Uhrzeit&gt;; danach bleiben die neuesten
		/// (KeepAutoBackupsSQLServer) Sicherungen des Benutzers.
		/// </summary>
		private void SqlAutoBackup()
		{
			if ( Global.gbIsSQLite || Global.gDBName == "" )
				return;
			Global.gModus = eModus.Backup_Auto;
			Global.gDateiname = "SYLENO_BACKUP_AUTO_" + Global.gUserName.Replace( " ", "_" ).Replace( ".", "" ) + "_";
			Backup.BackupSQLServer( Global.gDBName, Global.gDateiname + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci(), false );
			if ( Global.gResult == 1 )
				Backup.DeleteOldSQLServerAutoBackups( Global.gDBName );
		}

		private void Window_Closed( object sender, EventArgs e )
		{
			a.Close();
			b.Close();
			f.Close();
			Global.gfrmBackup = null;
		}
	}
}

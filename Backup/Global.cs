using System;
using System.Collections.Generic;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Login;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Secure;

namespace Mibelix.Syleno.Backup
{
	/// <summary>
	/// Wie die Datensicherung aufgerufen wird: Manuell aus dem Menü, Sql beim Abmelden von einer
	/// SQL-Server Datenbank (läuft ohne Fenster als Backup_Auto), Backup als Komplettsicherung,
	/// Umzug_Backup für den Umzug auf einen neuen PC.
	/// </summary>
	public enum eModus
	{
		Backup,
		Backup_Auto,
		Backup_Decrypt,
		Manuell,
		Umzug_Backup,
		Sql
	}

	/// <summary>
	/// Der Zustand der Datensicherung: das Fenster MibelixBackup füllt ihn, Backup arbeitet damit.
	/// </summary>
	public static class Global
	{
		/// <summary>
		/// Daten-Typ des Eintrags mit dem Stammordner der Kontoauszüge ("root" = Standardordner).
		/// </summary>
		public const int DATEN_TYP_AUSZUGROOT = 42;

		public static MibelixBackup     gfrmBackup;
		public static MibelixProgress   gProgress;

		public static eModus        gModus = eModus.Manuell;
		public static string        gDBName             = "";
		public static string        gDateiname          = "";
		public static int           gUserID;
		public static string        gUserName           = "";
		public static bool          gbIsSQLite          = true;
		public static bool          gOption1;
		public static bool          gOption2;
		public static bool          gSaveAllData;
		public static bool          gSaveAllUsers;
		public static bool          gbNameDT;
		public static int           gResult;
		public static string        gsInfo              = "";
		public static string        gsPathAppData       = "";
		public static string        gsPathCommonData    = "";
		public static string        gsRootPath          = "";
		public static bool          bOpenDB;

		public static Connection    Db;
		public static Connection    gUserDB;
		public static Connection    gDBSQLServer;

		public static string        AuszugRootPath      = "";
		public static string        AuszugPathInfo      = "";

		/// <summary>
		/// Die Ordner des Programms: Userdat9.udb und die Einstellungen des Windows-Benutzers,
		/// die Einstellungen aller Benutzer, der Programmordner mit FixData.
		/// </summary>
		public static void SetPaths()
		{
			gsPathAppData = MibelixOption.Paths.CurUser;
			gsPathCommonData = MibelixOption.Paths.AllUser;
			gsRootPath = MibelixOption.Paths.Root;
		}

		/// <summary>
		/// Die Benutzer aus Userdat9.udb; der angemeldete (UserList.ActiveUser) gibt gUserID,
		/// gUserName, gDBName und gbIsSQLite.
		/// </summary>
		public static List<clsBenutzer> BenutzerLesen()
		{
			List<clsBenutzer> lBenutzer = new List<clsBenutzer>();
			UserData akt = UserList.ActiveUser;
			gDBName = akt == null ? "" : GetFullPath( akt.DbPath );
			gUserID = akt == null ? 0 : akt.UserID;
			gUserName = akt == null ? "" : akt.UserName;
			gbIsSQLite = gDBName.IndexOf( ".alfsql" ) < 0;
			OpenUserDB( gsPathAppData + "Userdat9.udb" );
			if ( gUserDB == null )
				return lBenutzer;
			using ( RecordSet rs = new RecordSet( "SELECT * FROM UserDaten ORDER BY UserId", gUserDB ) )
			{
				while ( !rs.EOF )
				{
					clsBenutzer cls = new clsBenutzer();
					cls.ID = rs.GetLong( "UserId" );
					cls.Benutzer = rs.GetValue( "Name" );
					cls.Path = rs.GetValue( "Pfad" );
					cls.INIFile = rs.GetValue( "INIDatei" );
					lBenutzer.Add( cls );
					rs.MoveNext();
				}
			}
			gUserDB.Close();
			gUserDB = null;
			return lBenutzer;
		}

		/// <summary>
		/// Ein relativer Pfad der Benutzerliste gilt ab dem Programmordner.
		/// </summary>
		public static string GetFullPath( string sPath )
		{
			return MibelixOption.GetFullPath( sPath );
		}

		/// <summary>
		/// Öffnet die Benutzerliste sFile als gUserDB; null, wenn sie nicht aufgeht.
		/// </summary>
		public static void OpenUserDB( string sFile )
		{
			if ( gUserDB != null )
				gUserDB.Close();
			gUserDB = clsSecure.OpenUserDb( sFile );
			if ( gUserDB.State() != Connection.ConnectionStates.odbcOpen )
				gUserDB = null;
		}

		/// <summary>
		/// Liest den Stammordner der Kontoauszüge der Datenbank Db nach AuszugRootPath: der
		/// Eintrag in Daten, sonst der Standardordner.
		/// </summary>
		public static void AuszugRootLesen()
		{
			AuszugRootPath = "";
			using ( RecordSet rs = new RecordSet( "SELECT * FROM Daten WHERE Typ = @p0", Db, DATEN_TYP_AUSZUGROOT ) )
			{
				if ( !rs.EOF )
					AuszugRootPath = rs.GetValue( "Daten" );
			}
			if ( AuszugRootPath == "" || AuszugRootPath == "root" )
				AuszugRootPath = MibelixOption.GetSetting( MibelixOption.mibelixSettings.waRootPfad );
			else
				AuszugRootPath = GetFullPath( AuszugRootPath );
		}

		public static void SetProgress( double dPcnt, string sText )
		{
			if ( gProgress == null )
				return;
			gProgress.Progress = dPcnt;
			gProgress.Text = sText + ( ( int )dPcnt ).ToString() + " %";
		}
	}
}

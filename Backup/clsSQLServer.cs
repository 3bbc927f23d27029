using System;
using System.Collections.Generic;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Backup
{
	/// <summary>
	/// Befehle an den SQL-Server der Datenbank, die Global.gDBSQLServer geöffnet hat: offene
	/// Verbindungen, Sicherungsordner des Servers, BACKUP-Befehl, die Sicherungs-Geräte
	/// (sp_addumpdevice) einer Datenbank und ihr Löschen.
	/// </summary>
	public static class clsSQLServer
	{
		/// <summary>
		/// True, wenn außer dieser noch andere Verbindungen zur Datenbank offen sind.
		/// </summary>
		public static bool CheckOpenConnections()
		{
			using ( RecordSet rs = new RecordSet( "SELECT COUNT(*) AS Anzahl FROM sys.sysprocesses WHERE dbid = DB_ID(@p0) AND spid <> @@SPID", Global.gDBSQLServer, Global.gDBSQLServer.SQLDBName() ) )
			{
				return rs.GetLong( "Anzahl" ) > 0;
			}
		}

		/// <summary>
		/// Der Ordner, in den der Server seine Sicherungen schreibt, mit "\" am Ende: die
		/// Server-Einstellung InstanceDefaultBackupPath, sonst BackupDirectory aus seiner Registry.
		/// </summary>
		public static string GetBackupPath()
		{
			string sPath = "";
			using ( RecordSet rs = new RecordSet( "SELECT CAST(SERVERPROPERTY('InstanceDefaultBackupPath') AS nvarchar(4000)) AS Pfad", Global.gDBSQLServer ) )
			{
				if ( !rs.EOF )
					sPath = rs.GetValue( "Pfad" );
			}
			if ( sPath == "" )
			{
				using ( RecordSet rs = new RecordSet( "EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\\Microsoft\\MSSQLServer\\MSSQLServer', N'BackupDirectory'", Global.gDBSQLServer ) )
				{
					if ( !rs.EOF )
						sPath = rs.GetValue( "Data" );
				}
			}
			if ( sPath != "" && !sPath.EndsWith( "\\" ) )
				sPath += "\\";
			return sPath;
		}

		/// <summary>
		/// BACKUP der Datenbank sName auf das Gerät sDevice; STATS = 10 meldet alle 10 Prozent
		/// (InfoMessage "10 percent processed."). "" ohne Datenbankname.
		/// </summary>
		public static string GetBackupCommand( string sName, string sDevice )
		{
			if ( string.IsNullOrEmpty( sName ) || string.IsNullOrEmpty( sDevice ) )
				return "";
			return "BACKUP DATABASE [" + sName.Replace( "]", "]]" ) + "] TO [" + sDevice.Replace( "]", "]]" ) + "] WITH INIT, STATS = 10";
		}

		/// <summary>
		/// Die Sicherungs-Geräte, deren Name mit sName beginnt, das neueste zuerst (die Namen
		/// enden auf Datum_Uhrzeit).
		/// </summary>
		public static List<string> GetSQLServerBackups( string sName )
		{
			List<string> lBackups = new List<string>();
			using ( RecordSet rs = new RecordSet( "SELECT name FROM sys.backup_devices WHERE name LIKE @p0 ORDER BY name DESC", Global.gDBSQLServer, sName.Replace( "[", "[[]" ).Replace( "_", "[_]" ).Replace( "%", "[%]" ) + "%" ) )
			{
				while ( !rs.EOF )
				{
					lBackups.Add( rs.GetValue( "name" ) );
					rs.MoveNext();
				}
			}
			return lBackups;
		}

		/// <summary>
		/// Entfernt das Sicherungs-Gerät sDevice mit seiner Datei.
		/// </summary>
		public static void DeleteSQLServerBackup( string sDevice )
		{
			Global.gDBSQLServer.Execute( "EXEC sp_dropdevice @p0, 'delfile'", sDevice );
		}
	}
}

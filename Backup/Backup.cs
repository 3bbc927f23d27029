/*
 * Backs up application data in three ways. It copies (and optionally zips) a single database file,
 * runs SQL Server BACKUP commands through a dump device, or gathers settings, databases,
 * statements, key files, backups and archives of the listed users into a staging folder that is
 * then zipped. The public entry points read their inputs from Global (mode, target name, option
 * flags) and report through WriteProgress. WriteProgress updates the form and appends to the
 * static log writer sw while one is open. The counters mAKt and mGanz drive the progress bar, and
 * mAnz accumulates across recursive CopyDirectoryFiles calls, so callers zero mAnz before each
 * count. Global.Db and Global.gUserDB are closed and reopened along the way, so the order of those
 * calls in BackupAllUsers matters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.Backup
{
	/// <summary>
	/// All state is static, so the log writer, counters and the subfolder flag are shared by every
	/// call; overlapping backups would mix them.
	/// </summary>
	public static class Backup
	{
		/// <summary>
		/// Log writer for Sich_Info.txt, opened only in BackupAllUsers and null otherwise; most
		/// writers check for null first, but CheckKeyFiles writes to it directly and so relies on
		/// being called while BackupAllUsers has it open.
		/// </summary>
		private static StreamWriter sw;
		/// <summary>
		/// Writer for one user's AuszugPaths.txt; opened and closed within the handling of that
		/// user.
		/// </summary>
		private static StreamWriter swAuszug;
		/// <summary>
		/// Current progress step; WriteProgress reads it and then increments it when bPrg is true,
		/// and BackupAllUsers advances it by hand when a section is skipped.
		/// </summary>
		private static int mAKt;
		/// <summary>
		/// Total number of progress steps, used as the divisor in WriteProgress.
		/// </summary>
		private static int mGanz;
		/// <summary>
		/// Running file count that CopyDirectoryFiles increments and returns, including files from
		/// recursive calls, so it is a total since the last reset rather than a per-call count.
		/// </summary>
		private static int mAnz;
		/// <summary>
		/// When true, CopyDirectoryFiles copies only the top folder; BackupAllUsers sets it for the
		/// archive section and clears it again for each user.
		/// </summary>
		private static bool bIgnoreSubDirs;
		// **************************************

		public static bool BackupSingleDB()
		{
			bool bCmp = false;

			// Only this combination uses a server-side backup; SQLite, other modes, and
			// save-all-data runs all fall through to a plain file copy.
			if (!Global.gbIsSQLite && ( Global.gModus == eModus.Backup || Global.gModus == eModus.Manuell ) && ! Global.gSaveAllData )
				return BackupSQLServer( Global.gDBName, Global.gDateiname );

			try
			{
				WriteProgress( "Datenbank wird kopiert", false );

				WriteProgress( "Kopieren " + Global.gDBName, false );
				WriteProgress( "nach " + Global.gDateiname, false );

				// 20250907 only close db when still open
				if (Global.Db != null)
				{
					// Closing releases the database file before File.Copy reads it; bOpenDB is set
					// to record that a connection was closed here.
					Global.Db.Close();
					Global.bOpenDB = true;
					WriteProgress("BackupSingleDB: Datenbank schließen", false);
				}

				// The third argument allows overwriting an existing backup with the same name.
				File.Copy( Global.gDBName, Global.gDateiname, true );

				// With gOption1 the copy is zipped to the same name plus ".zip", e.g. Daten.ab9
				// becomes Daten.ab9.zip. Zip2 is tried first and CompressFile is the fallback,
				// both when Zip2 reports failure and when it throws.
				if ( Global.gOption1 )
				{
					WriteProgress( "Datenbank wird komprimiert", false );
					try
					{
						bCmp = Zippen.Zip2( Global.gDateiname + ".zip", Global.gDateiname );
						if ( sw != null )
							sw.WriteLine( Global.gsInfo );

						if ( ! bCmp )
						{
							WriteProgress( "Datenbank wird komprimiert (CompressFile)", false );
							bCmp = Zippen.CompressFile( Global.gDateiname + ".zip", Global.gDateiname );
						}
					}
					catch ( Exception ex )
					{
						WriteProgress( "Catch: Datenbank wird komprimiert (CompressFile)", false );
						bCmp = Zippen.CompressFile( Global.gDateiname + ".zip", Global.gDateiname );
						if ( ! bCmp )
							WriteProgress( "Ein Fehler ist aufgetreten" + Environment.NewLine + ex.ToString(), false );
					}
					if ( bCmp )
					{
						WriteProgress( "Komprimieren erfolgreich", false, false );
						// The uncompressed copy is removed only after compression succeeded; a
						// failed delete is ignored and leaves both files.
						if (Global.gOption2)
						{
							WriteProgress("Unkomprimiertes Backup entfernen", false);
							try
							{
								File.Delete(Global.gDateiname);
							}
							catch { }
						}
					}
					else
						WriteProgress( Global.gsInfo, false );
				}
				WriteProgress( "Fertig", false );
				// Records today's date and the target folder as the last manual backup.
				MibelixOption.Setting.BackupManLast = MibelixProcs.TodayHbci();
				MibelixOption.Setting.PathBackupMan = System.IO.Path.GetDirectoryName( Global.gDateiname );
				MibelixOption.GetSetting( MibelixOption.mibelixSettings.BackupManLast );
				Global.gResult = 1;
			}
			catch ( Exception ex )
			{
				// Exceptions are only logged; the method still returns true and gResult stays
				// unchanged.
				WriteProgress(ex.InnerException + Environment.NewLine + ex.ToString(), false);
			}
			return true;
		}

		// **************************************
		public static bool BackupSQLServer( string sDBName, string sDBSichern, bool  bClosePrg = true )
		{
			try
			{
				// Any earlier server connection is closed before the global is replaced.
				if ( Global.gDBSQLServer != null )
					Global.gDBSQLServer.Close();

				Global.gDBSQLServer = new Connection();
				Global.gDBSQLServer = new Connection(  sDBName, "" );

				//20250111: 
				Global.gDBSQLServer.conserver.FireInfoMessageEventOnUserErrors = true;
				Global.gDBSQLServer.conserver.InfoMessage += OnInfoMessage;

				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				// In automatic and decrypt modes most step texts are suppressed, while the SQL
				// texts are still logged.
				if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)
					WriteProgress("Prüfe offene Verbindungen zu Datenbank", false);


				// Other open connections stop the backup before anything is created on the server;
				// the cursor is reset first so the message box is usable.
				if (clsSQLServer.CheckOpenConnections())
				{
					System.Windows.Input.Mouse.OverrideCursor = null;
					MessageBox.Show
					(
						"Die Datensicherung kann nicht durgeführt werden, da andere offene Verbindungen zu der Datenbank bestehen.\nBitte schließen Sie alle MIBELIX-SyleNo Instanzen und versuchen Sie die Datensicherung erneut.",
						"BackupSQLServer",
						MessageBoxButton.OK,
						MessageBoxImage.Asterisk
					);
					Global.gDBSQLServer.Close();
					return false;
				}


				if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)
					WriteProgress("Ermitteln SQL-Server Datensicherungs-Verzeichnis", false);

				string backupPath = clsSQLServer.GetBackupPath();

				WriteProgress("Backup Verzeichnis: " + backupPath, false);


				if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)
					WriteProgress("Device erstellen", false);

				// Single quotes are doubled so names containing an apostrophe stay inside the SQL
				// literals. The physical file is the server backup path joined directly with the
				// name plus ".bak", e.g. D:\Bak\ and X give D:\Bak\X.bak.
				string sSql = "EXEC sp_addumpdevice 'disk', '" + ( sDBSichern ?? "" ).Replace( "'", "''" ) + "', '" + ( backupPath + sDBSichern ).Replace( "'", "''" ) + ".bak'";
				WriteProgress("Backup SQL: " + sSql, false);
				Global.gDBSQLServer.Execute( sSql );

				if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)
					WriteProgress("BACKUP Befehl ermitteln", false);

				// The BACKUP command uses the database name reported by the server connection, not
				// the sDBName argument.
				string sName = Global.gDBSQLServer.SQLDBName();

				sSql = clsSQLServer.GetBackupCommand( sName, sDBSichern );
				WriteProgress("Backup Befehl: " + sSql, false);
				if (Global.gModus != eModus.Backup_Auto)
					WriteProgress(sSql, false);

				// An empty command means clsSQLServer could not build one; the connection is
				// closed and false is returned.
				if ( sSql == "" )
				{
					System.Windows.Input.Mouse.OverrideCursor = null;
					MessageBox.Show
					(
						"Konnte 'BACKUP DATABASE' Befehl nicht erstellen.\r\nDB: " + sName,
						"SQLServer Datenbank sichern",
						MessageBoxButton.OK,
						MessageBoxImage.Asterisk
					);
					Global.gDBSQLServer.Close();
					return false;
				}
				if ( bClosePrg )
				{
					Global.gProgress = new MibelixProgress( "Datensicherung", "Fortschritt" );
					Global.gProgress.MinWidth = Global.gfrmBackup.Width - 200;
					Global.gProgress.Show();
				}
				if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)
					WriteProgress("Datenbank sichern, bitte warten Sie.", false);
				// This call blocks until the backup finishes; meanwhile percentage messages reach
				// OnInfoMessage.
				Global.gDBSQLServer.Execute( sSql );

				if ( bClosePrg )
				{
					Global.gProgress.Close();
					Global.gProgress = null;
				}

				if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)
					WriteProgress("Datenbank sichern erfolgreich", false);

				Global.gfrmBackup.f.lv.ScrollIntoView( Global.gfrmBackup.f.lv.Items[Global.gfrmBackup.f.lv.Items.Count - 1] );

				Global.gDBSQLServer.Close();
				System.Windows.Input.Mouse.OverrideCursor = null;

				// gResult marks success for the caller; the return value is true on success and on
				// error alike.
				Global.gResult = 1;
				MibelixOption.Setting.BackupManLast = MibelixProcs.TodayHbci();
			}
			catch ( Exception ex )
			{
				Global.gDBSQLServer.Close();
				System.Windows.Input.Mouse.OverrideCursor = null;
				// Interactive modes write the error to the progress log. Automatic and decrypt
				// modes show a message box that explains which server role is needed.
				if ( Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt )
				{
					WriteProgress( "Ein Fehler ist aufgetreten", false );
					WriteProgress( ex.InnerException + Environment.NewLine + ex.ToString(), false );
				}
				else
				{
					//20240325: Mehr Informationen für den Benutzer
					string sMsg = "Es ist ein Fehler bei der automatischen Datensicherung der SQL-Server Datenbank aufgetreten!\r\n";
					sMsg += ex.Message + "\r\n";
					sMsg += "Dies liegt eventuell an fehlenden Rechten.\r\n\r\n";
					sMsg += "Um Datensicherungen auf dem SQL-Server zu erstellen, müssen verschiedene SQL Befehle ausgeführt werden. Die Fehlermeldung bedeutet, dass einer dieser Befehle nicht ausgeführt werden konnte.\r\n\r\n";
					sMsg += "Der verwendete Benutzer hat vermutlich nicht die nötigen Rechte am SQL-Server um einen für die Datensicherung nötigen Befehl auszuführen.\r\n\r\n";
					sMsg += "Versuchen Sie bitte folgendes:\r\n";
					sMsg += "- starten Sie das SQL-Server Management-Studio\r\n";
					sMsg += "- bei 'Sicherheit > Anmeldungen' wählen Sie den für MIBELIX-SyleNo eingerichteten Benutzer, klicken Sie die rechte Maus-Taste und wählen Sie 'Eigenschaften'\r\n'";
					sMsg += "- Im neuen Dialog bei 'Serverrollen' aktivieren Sie 'sysadmin' und speichern Sie die Änderung mit 'OK'.";
					MessageBox.Show( sMsg, "SQLServer Datenbank sichern", MessageBoxButton.OK, MessageBoxImage.Hand );
				}
			}
			return true;
		}

		//20250111: SQLServer InfoMessage für Progress
		private static void OnInfoMessage( object sender, SqlInfoMessageEventArgs e )
		{
			foreach ( SqlError error in e.Errors )
			{
				if ( error.Class > 10 )
				{ }
				else
				{
					if ( error.Message.Length > 3 )
					{
						double dVal = 0;
						string s = error.Message.Substring( 0, 3 );
						if ( double.TryParse( s, out dVal ) )
						{
							switch ( dVal )
							{
								case 10:
								case 20:
								case 30:
								case 40:
								case 50:
								case 60:
								case 70:
								case 80:
								case 90:
								case 100:
									// 20250508: SetProgress
									Global.SetProgress( dVal, "Fortschritt: " );
									break;
								default:
									Global.gfrmBackup.f.ShowProgress( error.Message );
									break;
							}
						}
						else
							Global.gfrmBackup.f.ShowProgress( error.Message );
					}
				}
			}
		}

		// **************************************
		public static bool BackupAllDBs()
		{
			bool bCmp = false, bErr = false;
			string Path, Name;

			try
			{
				Global.OpenUserDB( Global.gsPathAppData + "Userdat9.udb" );
				if ( Global.gUserDB != null )
				{
					Path = "";
					Name = "";
					// Example: gDateiname D:\Sich\Daten.ab9 and user "Team A" give
					// D:\Sich\Daten_TeamA.ab9 as the copy's name.
					string pureFileName = System.IO.Path.GetDirectoryName( Global.gDateiname ) + "\\" + System.IO.Path.GetFileNameWithoutExtension( Global.gDateiname ) + "_";

					string Extention = System.IO.Path.GetExtension( Global.gDateiname );
					string DBNewName = "";

					MibelixSerializer ser = new MibelixSerializer();
					Global.gProgress = new MibelixProgress( "Datensicherung", "Fortschritt" );
					Global.gProgress.MinWidth = Global.gfrmBackup.Width - 200;
					Global.gProgress.Show();
					RecordSet rs = new RecordSet( "SELECT * FROM UserDaten ORDER BY UserId", Global.gUserDB );
					rs.MoveFirst();
					mAKt = 1;
					// One step per user record; WriteProgress is called with bPrg true once per
					// user whose file exists.
					mGanz = rs.RecordCount;
					while ( !rs.EOF )
					{
						Path = Global.GetFullPath( rs.GetValue( "Pfad" ) );
						Name = rs.GetValue( "Name" );
						// A missing database file is logged and skipped without setting bErr.
						if ( System.IO.File.Exists( Path ) )
						{
							try
							{
								ser = new MibelixSerializer( rs.GetValue( "INIDatei" ), eSerializeModus.ReadFile );
								DBNewName = pureFileName + Name.Replace( " ", "" ) + Extention;
								WriteProgress( "Benutzer: " + Name, true );
								WriteProgress( "Datenbank wird kopiert", false, false );
								WriteProgress( "Kopieren " + Path, false, false );
								WriteProgress( "nach " + DBNewName, false, false );

								// Overwrite is false here, so an existing copy throws, sets bErr
								// and skips this user's remaining steps.
								System.IO.File.Copy( Path, DBNewName, false );

								// Example for the SQL backup name: user "Team A." becomes Team_A,
								// giving SYLENO_BACKUP_MANUELL_Team_A_ followed by date and time,
								// with no own progress window.
								if ( Path.IndexOf( ".alfsql" ) > 0 )
								{
									//20190110: SQL Backup
									Name = Name.Replace( " ", "_" );
									Name = Name.Replace( ".", "" );
									BackupSQLServer( Path, "SYLENO_BACKUP_MANUELL_" + Name.Replace( " ", "_" ).Replace( ".", "" )
										+ "_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci(), false );
								}
								else
								{
									if ( Global.gOption1 )
									{
										WriteProgress( "Datenbank wird komprimiert", false, false );
										try
										{
											// Order of attempts here: AddFileToZip, then Zip2 when
											// it reports failure, and CompressFile only when one
											// of them throws.
											bCmp = Zippen.AddFileToZip( DBNewName + ".zip", DBNewName );
											if ( ! bCmp )
											{
												WriteProgress( "Datenbank wird komprimiert 2", false, false );
												bCmp = Zippen.Zip2( DBNewName + ".zip", DBNewName );
											}
										}
										catch
										{
											bCmp = Zippen.CompressFile( DBNewName + ".zip", DBNewName );
										}
										if ( bCmp )
										{
											WriteProgress( "Komprimieren erfolgreich", false, false );
											if ( Global.gOption2)
											{
												WriteProgress( "Unkomprimiertes Backup entfernen", false, false );
												// Unlike BackupSingleDB this delete is not guarded,
												// so a failure lands in the per-user catch and sets
												// bErr.
												File.Delete(DBNewName);
											}
										}
										else
											WriteProgress( Global.gsInfo, false );
									}
								}
								WriteProgress( "", false );
								// The date is written into the user's own option file through the
								// serializer read from INIDatei.
								ser.CurUser.Option.Setting.BackupManLast = MibelixProcs.TodayHbci();
								ser.Write();
							}
							catch
							{
								bErr = true;
							}
						}
						else
						{
							WriteProgress( "Benutzer: " + Name, false );
							WriteProgress( "Konnte Datenbankdatei '" + Path + "' nicht finden", false );
							WriteProgress( "", false );
						}

						rs.MoveNext();
					}
					Global.gUserDB.Close();
				}

				WriteProgress( "Fertig", false );
				// The global last-backup date and folder change only if every user succeeded.
				if (!bErr)
				{
					MibelixOption.Setting.BackupManLast = MibelixProcs.TodayHbci();
					MibelixOption.Setting.PathBackupMan = System.IO.Path.GetDirectoryName( Global.gDateiname );
				}
				Global.gResult = 1;
			}
			catch ( Exception ex )
			{
				WriteProgress( ex.InnerException + Environment.NewLine + ex.ToString(), true );
			}
			// The progress window is closed on every path, including after an exception.
			if ( Global.gProgress != null )
				Global.gProgress.Close();
			Global.gProgress = null;

			return true;
		}

		// **************************************
		/**
		 ** Alle Benutzer sichern
		 **/
		public static bool BackupAllUsers()
		{
			string  sDBSicher = "";
			string  sSicherPath = "";
			bIgnoreSubDirs = false;
			try
			{
				string sCurBenutzerPath, sQuelle = "", Benutzer, pfad;
				int iAnz;
				MibelixSerializer ser = new MibelixSerializer();

				// Pfade setzen
				string sSichPath = System.IO.Path.GetFullPath( Global.gDateiname );
				// Example: D:\Sich becomes D:\Sich\, giving staging folder
				// D:\Sich\SyleNoSicherung\ and archive D:\Sich\SyleNoSicherung.zip.
				if ( sSichPath.Substring( sSichPath.Length - 1 ) != "\\" )
					sSichPath = sSichPath + "\\";

				if ( Global.gModus == eModus.Umzug_Backup  )
				{
					sSicherPath = sSichPath + "SyleNoUmzug\\";
					sDBSicher = sSichPath + "SyleNoUmzug.zip";
					// Benutzer holds only the base name, used as the search text for the date/time
					// replacement below.
					Benutzer = "SyleNoUmzug\\".Replace( "\\", "" );
				}
				else
				{
					sSicherPath = sSichPath + "SyleNoSicherung\\";
					sDBSicher = sSichPath + "SyleNoSicherung.zip";
					Benutzer = "SyleNoSicherung\\".Replace( "\\", "" );
				}
				// Backup als eigenes Verzeichnis?
				if ( Global.gbNameDT )
				{
					string sBack = Benutzer + "_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci();
					// When date/time naming is on, the base name in both the folder and the zip
					// path is replaced. For example, SyleNoSicherung becomes
					// SyleNoSicherung_<date>_<time>.
					sSicherPath = sSicherPath.Replace( Benutzer, sBack );
					sDBSicher = sDBSicher.Replace( Benutzer, sBack );
				}

				// CheckBackupPath may change sSicherPath to a timestamped sibling, so everything
				// below uses the returned value.
				if ( !CheckBackupPath( ref sSicherPath ) )
					return false;


				mAKt = 1;
				mGanz = 12;

				Global.gProgress = new MibelixProgress( "Datensicherung", "Fortschritt" );
				Global.gProgress.MinWidth = Global.gfrmBackup.Width - 200;

				Global.gProgress.Show();

				// When only the current user is saved, 12 steps are used; otherwise 10 per listed
				// user plus 2, e.g. 3 users give 32.
				if ( !Global.gSaveAllUsers && Global.gSaveAllData )
					mGanz = 12;
				else
					mGanz = Global.gfrmBackup.b.grdBenutzer.Items.Count * 10 + 2;

				//Info für Sicherung
				sw = new StreamWriter( sSicherPath + "Sich_Info.txt" );
				sw.WriteLine( "Verzeichnis: " + sSicherPath );
				sw.WriteLine( "Sicherung Stand: " + string.Format( "{0:dd.MM.yyyy HH:mm:ss}", System.DateTime.Now ) );

				WriteProgress( "Allgemeine Einstellungen", true );

				// Allgemeine Einstellungen sichern
				CopyDirectoryFiles( Global.gsPathCommonData, sSicherPath + "Allgemein\\", "*.*", "exe|alfdb7|alfdb8|alfdb9|zip|sta|pdf|aba8|bk|png|jpg" );

				// Both settings folders are copied recursively; the ignore list names extensions
				// without the dot, so database, zip, statement, PDF, key and image files stay out.
				WriteProgress("Einstellungen des aktuellen Windows Benutzers", true);
				CopyDirectoryFiles( Global.gsPathAppData, sSicherPath + "Aktuell\\", "*.*", "exe|alfdb7|alfdb8|alfdb9|zip|sta|pdf|aba8|bk|png|jpg");

				if ( File.Exists( "C:\\ProgramData\\MIBELIXSyleNo9\\Paths.ini" ) )
				{
					File.Copy( "C:\\ProgramData\\MIBELIXSyleNo9\\Paths.ini", sSicherPath + "Paths.ini", true );
					WriteProgress(" - Paths.ini", false);
				}

				// Userdatein sichern!
				File.Delete( sSicherPath + "Aktuell\\Userdat9.udb" );
				// The shipped template replaces the user database, and opening it makes
				// Global.gUserDB the target of InsertUserToUserDB; it is closed again before
				// zipping.
				File.Copy( Global.gsRootPath + "FixData\\Userdat9.new", sSicherPath + "Aktuell\\Userdat9.udb", true );

				Global.OpenUserDB( sSicherPath + "Aktuell\\Userdat9.udb" );

				MibelixPaths rec = new MibelixPaths();

				foreach ( clsBenutzer cls in Global.gfrmBackup.b.grdBenutzer.Items )
				{
					// In save-all-data mode without all users, only the row of the current user is
					// processed.
					if ( !Global.gSaveAllUsers && Global.gSaveAllData && cls.ID != Global.gUserID )
					{ }
					else
					{
						// Reset per user, because the archive section of the previous user left it
						// true.
						bIgnoreSubDirs = false;
						Global.AuszugPathInfo = "";
						// Called before cls.INIFile and cls.Path are resolved with GetFullPath, so
						// the new row keeps the values as listed.
						InsertUserToUserDB( sSicherPath, cls );
						cls.INIFile = Global.GetFullPath( cls.INIFile );
						ser = new MibelixSerializer( cls.INIFile, eSerializeModus.ReadFile );
						WriteProgress( Environment.NewLine + "Daten des Benutzers '" + cls.Benutzer + "'", true );
						// Spaces in the user name become "~" in the folder name, e.g. "Team A"
						// gives Team~A\.
						sCurBenutzerPath = sSicherPath + cls.Benutzer.Replace( " ", "~" ) + "\\";
						Directory.CreateDirectory( sCurBenutzerPath );

						pfad = sCurBenutzerPath + "Option\\";
						if ( !Directory.Exists( pfad ) )
							Directory.CreateDirectory( pfad );

						//INI
						if ( File.Exists( cls.INIFile ) )
						{
							File.Copy( cls.INIFile, pfad + Path.GetFileName( cls.INIFile ), true );
							WriteProgress( " - Die Optionendatei " + cls.INIFile, true );
						}
						else
							sw.WriteLine( "Die Datei >" + cls.INIFile + "< existiert nicht" );

						//PDF-Pfad
						bool bExtern = false;
						// Statement files from the PDF path are counted separately for .sta and
						// .pdf, with mAnz zeroed before each count.
						sQuelle = Global.GetFullPath( ser.CurUser.Option.Setting.PdfPath );
						if ( !string.IsNullOrEmpty( sQuelle ) )
						{
							pfad = sCurBenutzerPath + "Auszug\\";
							if ( !Directory.Exists( pfad ) )
								Directory.CreateDirectory( pfad );

							mAnz = 0;
							iAnz = CopyDirectoryFiles( sQuelle, pfad, "*.sta", "" );
							WriteProgress( " - " + iAnz + " Kontoauszüge in MT940 Format", true );
							bExtern = iAnz > 0;

							mAnz = 0;
							iAnz = CopyDirectoryFiles( sQuelle, pfad, "*.pdf", "" );
							WriteProgress( " - " + iAnz + " Kontoauszüge in PDF Format", true );

							if ( bExtern || iAnz > 0 )
							{
								// AuszugPathInfo collects one line per source folder that gave
								// files; it is written to AuszugPaths.txt below.
								Global.AuszugPathInfo = Global.AuszugPathInfo + sQuelle + "\r\n";
							}


						}
						else
						{
							sw.WriteLine( "Keine Auszugpfad gefunden" );
						}

						//Datenbank
						cls.Path = Global.GetFullPath( cls.Path );
						// Only .alfdb9 databases are opened to find more statements; the database
						// file itself is still copied further down whatever its extension.
						if (System.IO.Path.GetExtension( cls.Path ).IndexOf( ".alfdb9" ) < 0 )
							WriteProgress( "Datenbank nicht in MIBELIX-SyleNo 8/9 Format", true );
						else
						{
							// Any open database is closed before this user's database is opened
							// into Global.Db.
							if ( Global.Db != null )
							{
								Global.Db.Close();
								Global.bOpenDB = true;
							}
							if ( File.Exists( cls.Path ) )
							{
								Global.Db = clsSecure.OpenConnection( cls.Path );
								Global.AuszugRootLesen();
								// If the statement root differs from the PDF path, the statement
								// root is copied as well. CopyAuszugFromDB then copies
								// folders referenced by statements stored outside the database.
								if ( Global.AuszugRootPath != sQuelle )
								{
									bExtern = false;
									mAnz = 0;
									iAnz = CopyDirectoryFiles( Global.AuszugRootPath, pfad, "*.sta", "" );
									WriteProgress( " - " + iAnz + " weiterer Kontoauszüge in MT940 Format", true );

									mAnz = 0;
									iAnz = CopyDirectoryFiles( Global.AuszugRootPath, pfad, "*.pdf", "" );
									WriteProgress( " - " + iAnz + " weiterer Kontoauszüge in PDF Format", true );

									if ( bExtern || iAnz > 0 )
									{
										Global.AuszugPathInfo = Global.AuszugPathInfo + Global.AuszugRootPath + "\r\n";
									}
								}
								// CopyAuszugFromDB reads Global.Db, so it must run before the
								// connection is closed here.
								iAnz = CopyAuszugFromDB( sQuelle, pfad );
								Global.Db.Close();
								Global.Db = null;

								WriteProgress( " - " + iAnz + " weiterer Kontoauszüge", true );

							}
							else
								WriteProgress( " - Kontoauszüge kopieren: " + cls.Path + " konnte nicht gefunden werden!", true );
						}

						//Pfadstring nach Datenbank im Auszug-Verzeichnis ablegen
						try
						{
							// AuszugPaths.txt is written only when some source folder actually
							// gave statement files.
							if ( !string.IsNullOrEmpty( Global.AuszugPathInfo ) )
							{
								pfad = sCurBenutzerPath + "Auszug\\";
								if ( !Directory.Exists( pfad ) )
									Directory.CreateDirectory( pfad );

								WriteProgress( " - Kontoauszüge kopieren: Schreibe AuszugPaths.txt", true );
								swAuszug = new StreamWriter( sCurBenutzerPath + "Auszug\\AuszugPaths.txt" );
								swAuszug.WriteLine( Global.AuszugPathInfo );
								swAuszug.Close();
							}
						}
						catch
						{
							WriteProgress( " - Kontoauszüge kopieren: Catch : Schreibe AuszugPaths.txt", true );
						}

						pfad = sCurBenutzerPath + "DB\\";
						if ( !Directory.Exists( pfad ) )
							Directory.CreateDirectory( pfad );
						if ( File.Exists( cls.Path ) )
						{
							File.Copy( cls.Path, pfad + Path.GetFileName( cls.Path ), true );
							WriteProgress( " - Die Datenbank: " + pfad + Path.GetFileName( cls.Path ), true );
							//Key-Datei (falls im Unterverzeichnis) sichern!
							pfad = sCurBenutzerPath + "Keys\\";
							// CheckKeyFiles opens the database at cls.Path itself and closes it
							// again.
							CheckKeyFiles( cls.Path, pfad );
						}
						else
						{
							WriteProgress( " - ACHTUNG: Die Datenbank " + cls.Path + " kann nicht gefunden werden!", true );
						}

						//Backup - Dateien
						// Auto-Backup
						if (Global.gOption1)
						{
							// Example: C:\Daten\Firma.alfdb9 gives the pattern *Firma.alfdb9.bk*,
							// matching automatic backups of that database only.
							string sInclude = "*" + Path.GetFileName(cls.Path) + ".bk*";
							sQuelle = Global.GetFullPath( ser.CurUser.Option.Setting.PathBackup );
							sw.WriteLine("Datensicherung sichern: " + sInclude + ", Backuppfad: " + sQuelle );
							if ( !string.IsNullOrEmpty( sQuelle ) )
							{
								pfad = sCurBenutzerPath + "DatenSich\\";
								sw.WriteLine("Datensicherung sichern: Create Directory" + pfad );
								if ( !Directory.Exists( pfad ) )
									Directory.CreateDirectory( pfad );

								mAnz = 0;
								sw.WriteLine( "Datensicherung sichern: CopyDirectoryFiles" );
								iAnz = CopyDirectoryFiles( sQuelle, pfad, sInclude, "" );

								WriteProgress( " - " + iAnz + " automatische Datensicherung(en)", true );
							}
							else
							{
								sw.WriteLine("Keine Datensicherungspfad gefunden");
							}

							// Manuel Backup
							sQuelle = Global.GetFullPath( ser.CurUser.Option.Setting.PathBackupMan );
							sw.WriteLine( "Datensicherung sichern: Manuel " + sQuelle );
							if (!string.IsNullOrEmpty(sQuelle))
							{
								pfad = sCurBenutzerPath + "DatenSich\\";
								mAnz = 0;
								sw.WriteLine("Datensicherung sichern: Manuel " + pfad );
								iAnz = CopyDirectoryFiles(sQuelle, pfad, "*.ab9", "");

								WriteProgress(" - " + iAnz + " manuelle Datensicherung(en)", true);

								pfad = sCurBenutzerPath + "DatenSich\\";
								mAnz = 0;
								sw.WriteLine("Datensicherung sichern: Manuel 2 " + pfad );
								iAnz = CopyDirectoryFiles(sQuelle, pfad, "**.ab9.zip", "");

								WriteProgress(" - " + iAnz + " komprimierte manuelle Datensicherung(en)", true);
							}
							else
							{
								sw.WriteLine("Keine manuelle Datensicherungspfad gefunden");
							}
						}
						else
							mAKt += 3;

						//Archiv
						if ( Global.gOption2)
						{
							// Archives are copied from the top folder only, because bIgnoreSubDirs
							// stops CopyDirectoryFiles from recursing.
							bIgnoreSubDirs = true;
							sQuelle = Global.GetFullPath( ser.CurUser.Option.Setting.ExPathArchiv );
							sw.WriteLine( "Archiv sichern: " + sQuelle );
							if ( !string.IsNullOrEmpty( sQuelle ) )
							{
								pfad = sCurBenutzerPath + "Archiv\\";
								sw.WriteLine( "Archiv sichern: Create Directory" + pfad );
								if ( !Directory.Exists( pfad ) )
									Directory.CreateDirectory( pfad );
								mAnz = 0;
								sw.WriteLine( "Archiv sichern: CopyDirectoryFiles" );
								// mAnz is not reset between these four calls, so the value left
								// after the last call counts the files of all four patterns.
								iAnz = CopyDirectoryFiles( sQuelle, pfad, "*.aba", "" );
								iAnz = CopyDirectoryFiles( sQuelle, pfad, "*.aba7", "" );
								iAnz = CopyDirectoryFiles( sQuelle, pfad, "*.aba8", "" );
								iAnz = CopyDirectoryFiles( sQuelle, pfad, "*.aba9", "" );
								WriteProgress( " - " + iAnz + " Archiv(e)", true );
							}
							else
							{
								sw.WriteLine("Keine Archivpfad gefunden");
							}
						}
						else
							mAKt++;


						// Each saved user's option file gets today's date as the last manual
						// backup.
						ser.CurUser.Option.Setting.BackupManLast = MibelixProcs.TodayHbci();
						ser.Write();

					}
				}
				MibelixOption.Setting.BackupManLast = MibelixProcs.TodayHbci();


				try
				{
					// The copied user database is closed before zipping so it can be read into the
					// archive.
					if ( Global.gUserDB != null )
						Global.gUserDB.Close();
					Global.gUserDB = null;
					sw.WriteLine( "UserDB Closed"  );
				}
				catch
				{
					sw.WriteLine( "Fehler beim Close UserDB" );
				}

				WriteProgress( Environment.NewLine + "Datensicherung wird komprimiert.", false, false );
				Global.gProgress.Close();
				Global.gProgress = null;
				bool bRet = false;
				// The log is closed before zipping, so Sich_Info.txt goes into the zip complete
				// and does not hold the staging folder open; later log writes are skipped by the
				// null checks.
				sw.Close();
				sw = null;
				try
				{
					// Only after Zip succeeds is the staging folder deleted; after the
					// CompressDirectory fallback it is left in place.
					bRet = Zippen.Zip( sDBSicher, sSicherPath, true );

					if ( bRet )
					{
						Directory.Delete( sSicherPath, true );
						WriteProgress( Environment.NewLine + "Datensicherung komprimiert.", false, false );
						WriteProgress( Environment.NewLine + "Datensicherung fertig.", false, false );
					}
					else
					{
						if (sw != null)
							sw.WriteLine( Global.gsInfo );

						bRet = Zippen.CompressDirectory( sDBSicher, sSicherPath );

						if ( !bRet )
						{
							WriteProgress( Environment.NewLine + "Datensicherung konnte nicht komprimiert werden." + "\r\n" + Global.gsInfo, false, false );
							if ( sw != null )
								sw.WriteLine( Global.gsInfo );
						}
						else
						{
							WriteProgress( Environment.NewLine + "Datensicherung komprimiert.", false, false );
							WriteProgress( Environment.NewLine + "Datensicherung fertig.", false, false );
						}
					}
				}
				catch (Exception ex)
				{
					// If Zip threw, CompressDirectory is tried once more; only a failure there
					// shows the error and returns false.
					if ( !bRet )
					{
						if ( !Zippen.CompressDirectory( sDBSicher, sSicherPath ) )
						{
							MessageBox.Show( "Ein Fehler ist aufgetreten (Zippen):" + Environment.NewLine + ex.ToString(), "BackupAllUsers", MessageBoxButton.OK, MessageBoxImage.Hand );
							if ( sw != null )
								sw.WriteLine( Global.gsInfo );
							return false;
						}
					}
				}
				// The parent folder, not the staging folder, is stored as the backup path setting.
				MibelixOption.SetSetting( MibelixOption.mibelixSettings.AutoBackupOnlyPath, sSichPath );
				Global.gResult = 1;

				try
				{
					if ( sw != null )
					{
						sw.Close();
						sw = null;
					}
				}
				catch
				{ }
			}
			catch ( Exception ex )
			{
				// Any other error closes the log with the exception text, shows it, and closes the
				// progress window and user database; the method still returns true.
				if ( sw != null )
				{
					sw.WriteLine( "Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.ToString() );
					sw.Close();
					sw = null;
				}

				MessageBox.Show( "Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.ToString(), "BackupAllUsers", MessageBoxButton.OK, MessageBoxImage.Hand );


				if ( Global.gProgress != null )
				{

					Global.gProgress.Close();
					Global.gProgress = null;
				}
				if ( Global.gUserDB != null )
					Global.gUserDB.Close();

			}
			return true;
		}

		/// <summary>
		/// Deletes entries of the list returned by GetSQLServerBackups from index iKeep onward,
		/// where iKeep is the KeepAutoBackupsSQLServer setting minus one. Example: setting 5 gives
		/// iKeep 4, so of 7 entries indices 4 to 6 are deleted and 4 remain. A setting that fails
		/// to convert, or 0, gives 9. Always returns true.
		/// </summary>
		public static bool DeleteOldSQLServerAutoBackups( string sDBName )
		{
			try
			{
				Global.gDBSQLServer = new Connection();
				Global.gDBSQLServer = new Connection( sDBName, "" );

				Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				// gDateiname is passed as the filter for which server backups are listed.
				var lBackups = clsSQLServer.GetSQLServerBackups( Global.gDateiname );

				string s = MibelixOption.GetSetting( MibelixOption.mibelixSettings.KeepAutoBackupsSQLServer );

				int iKeep;

				try
				{
					// Convert.ToInt16 throws for empty, non-numeric or out-of-range text, which
					// falls back to 9.
					iKeep = Convert.ToInt16(s) - 1;
				}
				catch
				{
					iKeep = 9;
				}

				if (iKeep < 0)
					iKeep = 9;

				if (lBackups.Count > iKeep)
				{
					for (int i = iKeep; i < lBackups.Count; i++)
					{
						clsSQLServer.DeleteSQLServerBackup(lBackups[i]);
					}
				}

				Global.gDBSQLServer.Close();
				Mouse.OverrideCursor = null;

			}
			catch ( Exception ex )
			{
				Global.gDBSQLServer.Close();
				Mouse.OverrideCursor = null;
				if ( Global.gModus != eModus.Backup_Auto )
				{
					WriteProgress( "Ein Fehler ist aufgetreten", false );
					WriteProgress( ex.ToString(), false );
				}
				else
				{
					MessageBox.Show( "Ein Fehler ist aufgetreten:\n" + ex.ToString(), "SQLServer Datenbank sichern", MessageBoxButton.OK, MessageBoxImage.Hand );
				}
			}

			return true;
		}

		/**
		* Prüft ob der Backup-Pfad existiert; falls ja
		* wird dieser gelöscht und neu erstellt
		* @param Backupverzeichnis
		* @return true, wenn das Verzeichnis gelöscht/erstellt werden konnte,
		* @return false, wenn ein Fehler aufgetreten ist.
		*/
		private static bool CheckBackupPath( ref string sBackupDir )
		{
			try
			{
				// A missing folder is simply created. An existing one prompts: Yes wipes and
				// recreates it, No creates a timestamped sibling returned through ref, and Cancel
				// returns false.
				if ( !System.IO.Directory.Exists( sBackupDir ) )
					System.IO.Directory.CreateDirectory( sBackupDir );
				else
				{
					MessageBoxResult mr = MessageBox.Show
					(
						"Der Sicherungs-Pfad " + sBackupDir + " existiert bereits!" + Environment.NewLine + " Soll dieses Verzeichnis bereinigt werden?",
						"Daten sichern",
						MessageBoxButton.YesNoCancel,
						MessageBoxImage.Question
					);

					if ( mr == MessageBoxResult.Yes )
					{
						System.IO.Directory.Delete( sBackupDir, true );
						System.IO.Directory.CreateDirectory( sBackupDir );
					}
					else if (mr == MessageBoxResult.No)
					{
						// Answering No keeps the existing folder and builds a sibling name from
						// the trailing-backslash-stripped path plus a timestamp. The "HH" in the
						// format is a 12-hour clock, so morning and evening times can give the
						// same name.
						sBackupDir = sBackupDir.Substring( 0, sBackupDir.Length - 1 ) + string.Format( "{0:yyyyMMdd_HHmmss}", DateTime.Now ) + "\\";
						System.IO.Directory.CreateDirectory( sBackupDir );
					}
					else
						return false;
				}
			}
			catch ( Exception ex )
			{
				WriteProgress( "CheckBackupPath: Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.ToString(), false );
				MessageBox.Show( "Ein Fehler ist aufgetreten" + Environment.NewLine + ex.ToString(), "CheckBackupPath", MessageBoxButton.OK, MessageBoxImage.Hand );
				return false;
			}

			return true;
		}

		/// <summary>
		/// CopyDirectoryFiles kopiert alle Dateien welche in sFrom bags vs Pattern 
		/// in das Verzeichnis sTo. Ebenfalls werden alle Dateien geleichen Typs
		/// der Subdirectories geleichen Namens angelegt.
		/// Achtung: Funktion rekursiv!
		/// </summary>
		/// <param name="sFrom">Verzeichnis (FileSystem) mit Quell-Dateien</param>
		/// <param name="sTo">Verzeichnis (Filesystem) wohin die Dateien kopiert werden.</param>
		/// <param name="sPattern">Typ der zu kopierenden Dateien.</param>
		/// <returns>Anzahl der kopierten Dateien.</returns>
		private static int CopyDirectoryFiles( string sFrom, string sTo, string sPattern = "*.*", string sPatternIgnore = "" )
		{
			// A missing source gives 0 without touching mAnz; a target folder that cannot be
			// created is logged and also gives 0.
			if ( !Directory.Exists( sFrom ) )
				return 0;

			try
			{
				if ( !Directory.Exists( sTo ) )
					Directory.CreateDirectory( sTo );
			}
			catch
			{
				WriteProgress( " - CopyDirectoryFiles : Konnte Verzeichnis >" + sTo + "< nicht erstellen!", true );
				return 0;
			}
			string Datei = "";

			List<string> lIgnore;
			// Ignore entries are compared exactly with the extension minus its dot, so "pdf" does
			// not exclude a file ending in ".PDF".
			if ( sPatternIgnore == "" )
				lIgnore = new List<string>();
			else
				lIgnore = sPatternIgnore.Split( '|' ).ToList();

			//Dateien im aktuellen Verzeichnis kopieren
			foreach ( string s in Directory.GetFiles( sFrom, sPattern ) )
			{
				try
				{
					// Files whose path contains webview2 after its first character are skipped; in
					// the subfolder loop any folder path containing webview is skipped.
					if (s.IndexOf("webview2") > 0)
					{
						//20250212: avoid unauthorized access, read only
						continue;
					}

					Datei = Path.GetExtension( s ).Replace( ".", "" );
					if ( lIgnore.IndexOf( Datei ) > -1 )
					{
						continue;
					}

					Datei = "\\" + Path.GetFileName( s );
					File.Copy( sFrom + Datei, sTo + Datei, true );
					Datei = Datei.TrimStart( '\\' );
					WriteProgress( " - " + Datei, false );
					// mAnz grows only after a successful copy; a failed copy is logged and the
					// loop goes on.
					mAnz++;

				}
				catch
				{
					WriteProgress( " - Konnte >" + s + "< nicht sichern!", true );
				}
			}

			//wenn Verzeichnis Archiv kommt bIgnoreSubDirs = true, Archive liegen immer OHNE Unterverzeichnisse vor.
			if ( ! bIgnoreSubDirs )
			{
				//Unterverzeichnisse behandeln
				foreach ( string d in Directory.GetDirectories( sFrom ) )
				{
					if (d.IndexOf("webview") > -1)
					{
						//20250212: avoid unauthorized access, read only
						continue;
					}
					Datei = sTo + Path.GetFileName( d ) + "\\";
					// Subfolders whose path contains "SyleNoSicherung" or "SyleNoUmzug" are skipped.
					// Without this, a backup target inside a source tree would be copied into
					// itself recursively. The Substring calls just drop the trailing backslash (14
					// and 10 characters).
					if (d.IndexOf( "SyleNoSicherung\\".Substring( 0, 14 ) ) < 0 && d.IndexOf( "SyleNoUmzug\\".Substring( 0, 10 ) ) < 0)
						CopyDirectoryFiles( d, Datei, sPattern, sPatternIgnore );
				}
			}
			// Recursive calls add to mAnz directly, so their return values are ignored. Example:
			// with mAnz at 0, two files here and three in a subfolder return 5.
			return mAnz;
		}

		/// <summary>
		/// Adds one Userdaten row for the user to Global.gUserDB. It does nothing when no user
		/// database is open, and errors are only written to the log.
		/// </summary>
		private static void InsertUserToUserDB( string sBackupDir, clsBenutzer cls )
		{
			try
			{
				if ( Global.gUserDB != null )
				{
					RecordSet rs = new RecordSet( "Select * from Userdaten", Global.gUserDB );
					rs.AddNew();
					rs.SetLong( "UserID", cls.ID );
					rs.SetValue( "Name", cls.Benutzer );
					rs.SetValue( "Pfad", cls.Path );
					rs.SetValue( "INIDatei", cls.INIFile );
					rs.Update();
				}
			}
			catch (Exception ex)
			{
				if ( sw != null )
					sw.WriteLine( "InsertUserToUserDB: " + ex.ToString() );
			}
		}

		/// <summary>
		/// Walks the Auszüge rows ordered by Auszug and copies .sta and .pdf files from each
		/// statement's folder. It skips rows with no file name or InDb = 1, the sPath folder, and a
		/// folder equal to the previous row's. Rows in folders A, A, B, A therefore copy A, B and
		/// then A again. Returns the summed count, or 0 after logging an error.
		/// </summary>
		private static int CopyAuszugFromDB( string sPath, string sTo )
		{
			try
			{

				int iAnz = 0;
				int iAnz1 = 0;
				string sDir = "", sDirBefore = "";

				RecordSet rs = new RecordSet( "select * from Auszüge order by Auszug", Global.Db );
				rs.MoveFirst();
				mAnz = 0;
				while ( !rs.EOF )
				{
					// Here sDir holds only the file name and serves as the emptiness test; it is
					// replaced by the folder below.
					sDir = System.IO.Path.GetFileName( rs.GetValue( "Auszugname" ) );
					if ( string.IsNullOrEmpty( sDir ) || rs.GetLong( "InDb" ) == 1 )
					{ }
					else
					{
						// The stored Auszug value is resolved against Global.AuszugRootPath before
						// its folder is taken.
						sDir = System.IO.Path.GetDirectoryName( MibelixOption.GetFullPath( Global.AuszugRootPath, rs.GetValue( "Auszug" ) ) );
						if ( sDir != sPath && sDir != sDirBefore )
						{
							// CopyDirectoryFiles returns the running total mAnz, so it is reset
							// before each call.
							mAnz = 0;
							iAnz1 = CopyDirectoryFiles( sDir, sTo, "*.sta", "" );
							mAnz = 0;
							iAnz1 += CopyDirectoryFiles( sDir, sTo, "*.pdf", "" );
							iAnz += iAnz1;
							sDirBefore = sDir;
							if ( iAnz1 > 0 )
							{
								Global.AuszugPathInfo = Global.AuszugPathInfo + sDir + "\r\n";
							}
						}
					}
					rs.MoveNext();
				}


				return iAnz;
			}
			catch (Exception ex)
			{
				if ( sw != null )
					sw.WriteLine( "CopyAuszugFromDB: " + ex.ToString() );
				return 0;
			}
		}

		/// <summary>
		/// sichert die Key-Files
		/// falls migration eindeutig in Verzeichnis kopieren
		/// ansonsten local
		/// </summary>
		/// <param name="DBPath"></param>
		/// <param name="sTo"></param>
		/// <returns></returns>
		private static bool CheckKeyFiles( string DBPath, string sTo )
		{
			WriteProgress( " - CheckKeyFiles: " + DBPath, true );
			try
			{
				if ( Global.Db != null )
					Global.Db.Close();
			}
			catch
			{
				WriteProgress( " - CheckKeyFiles: DB.Close", true );
			}
			Global.Db = clsSecure.OpenConnection( DBPath );

			if (Global.Db == null)
			{
				WriteProgress(" - CheckKeyFiles: DB = NULL", true);
				return false;
			}

			bool bMig = false;

			using ( RecordSet rs = new RecordSet( "Select * from BankDaten", Global.Db ) )
			{
				string sFile = "";
				rs.MoveFirst();
				while ( !rs.EOF )
				{
					HbSecModus lSecMode = ( HbSecModus )rs.GetLong( "SicherheitsModus" );
					HbMedium lMedium = ( HbMedium )rs.GetLong( "Sicherheitsmedium" );

					if ( lSecMode != HbSecModus.PinTan && ( lMedium == HbMedium.DateiSicherung || lSecMode == HbSecModus.BcsVerfahren30 ) )
					{
						if ( !Directory.Exists( sTo ) )
						{
							WriteProgress( " - CheckKeyFiles: CreateDirectory >" + sTo + "<", true );
							Directory.CreateDirectory( sTo );
						}
						sFile = rs.GetValue( "SicherheitsDatei" );
						sFile = MibelixOption.GetFullPath( sFile );
						WriteProgress( " - CheckKeyFiles: Sicherheitsdatei >" + sFile + "<", true );
						if ( File.Exists( sFile ) )
						{
							// A file of the same name already in sTo is kept, so two banks whose
							// key files share a name save only the first one.
							if ( !File.Exists( sTo + Path.GetFileName( sFile ) ) )
							{
								WriteProgress( " - Die Sicherheitsdatei " + sFile, true );
								File.Copy( sFile, sTo + Path.GetFileName( sFile ), true );
								bMig = true;
							}
							else
								sw.WriteLine( "Die Sicherheitsdatei >" + sFile + "< wurde bereits gesichert" );
						}
						else
							sw.WriteLine( "Die Sicherheitsdatei >" + sFile + "< existiert nicht" );
					}
					rs.MoveNext();
				}
			}
			Global.Db.Close();
			Global.Db = null;
			return bMig;
		}

		// ************************************
		public static void WriteProgress( string stext, bool bPrg, bool bStream = true )
		{
			try
			{
				if ( bStream && sw != null )
					sw.WriteLine( stext );

				Global.gfrmBackup.f.ShowProgress( stext );
				if ( bPrg && Global.gProgress != null )
					Global.SetProgress( mAKt++ * 100 / mGanz, "Fortschritt: " );
			}
			catch
			{ }
		}
	}
}

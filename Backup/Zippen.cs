using System;
using System.IO;
using System.IO.Compression;

namespace Mibelix.Syleno.Backup
{
	/// <summary>
	/// Packt Datensicherungen als ZIP-Archiv (System.IO.Compression). Jede Methode gibt true bei
	/// Erfolg; Global.gsInfo sagt, was gepackt wurde, oder den Fehler.
	/// </summary>
	public static class Zippen
	{
		/// <summary>
		/// Ein neues Archiv sZip mit der Datei sFile; ein vorhandenes wird ersetzt.
		/// </summary>
		public static bool Zip2( string sZip, string sFile )
		{
			try
			{
				if ( File.Exists( sZip ) )
					File.Delete( sZip );
				using ( ZipArchive zip = ZipFile.Open( sZip, ZipArchiveMode.Create ) )
				{
					zip.CreateEntryFromFile( sFile, Path.GetFileName( sFile ), CompressionLevel.Optimal );
				}
				return Erfolg( sZip, sFile );
			}
			catch ( Exception ex )
			{
				return Fehler( "Zip2", sZip, ex );
			}
		}

		/// <summary>
		/// Wie Zip2, liest sFile aber auch, wenn ein anderes Programm sie offen hält.
		/// </summary>
		public static bool CompressFile( string sZip, string sFile )
		{
			try
			{
				using ( FileStream fsZip = new FileStream( sZip, FileMode.Create, FileAccess.Write ) )
				using ( ZipArchive zip = new ZipArchive( fsZip, ZipArchiveMode.Create ) )
				using ( FileStream fsQuelle = new FileStream( sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete ) )
				{
					ZipArchiveEntry entry = zip.CreateEntry( Path.GetFileName( sFile ), CompressionLevel.Optimal );
					entry.LastWriteTime = File.GetLastWriteTime( sFile );
					using ( Stream s = entry.Open() )
					{
						fsQuelle.CopyTo( s );
					}
				}
				return Erfolg( sZip, sFile );
			}
			catch ( Exception ex )
			{
				return Fehler( "CompressFile", sZip, ex );
			}
		}

		/// <summary>
		/// Fügt sFile dem Archiv sZip hinzu (legt es an, wenn es fehlt); ein Eintrag gleichen
		/// Namens wird ersetzt.
		/// </summary>
		public static bool AddFileToZip( string sZip, string sFile )
		{
			try
			{
				using ( ZipArchive zip = ZipFile.Open( sZip, File.Exists( sZip ) ? ZipArchiveMode.Update : ZipArchiveMode.Create ) )
				{
					string sName = Path.GetFileName( sFile );
					if ( zip.Mode == ZipArchiveMode.Update )
					{
						ZipArchiveEntry alt = zip.GetEntry( sName );
						if ( alt != null )
							alt.Delete();
					}
					zip.CreateEntryFromFile( sFile, sName, CompressionLevel.Optimal );
				}
				return Erfolg( sZip, sFile );
			}
			catch ( Exception ex )
			{
				return Fehler( "AddFileToZip", sZip, ex );
			}
		}

		/// <summary>
		/// Packt die Dateien des Ordners sDir nach sZip, mit bUnterordner auch die der
		/// Unterordner (mit ihrem Pfad ab sDir); ein vorhandenes Archiv wird ersetzt.
		/// </summary>
		public static bool Zip( string sZip, string sDir, bool bUnterordner )
		{
			try
			{
				if ( File.Exists( sZip ) )
					File.Delete( sZip );
				using ( ZipArchive zip = ZipFile.Open( sZip, ZipArchiveMode.Create ) )
				{
					foreach ( string s in Directory.GetFiles( sDir, "*", bUnterordner ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly ) )
					{
						zip.CreateEntryFromFile( s, Path.GetRelativePath( sDir, s ).Replace( '\\', '/' ), CompressionLevel.Optimal );
					}
				}
				return Erfolg( sZip, sDir );
			}
			catch ( Exception ex )
			{
				return Fehler( "Zip", sZip, ex );
			}
		}

		/// <summary>
		/// Packt den Ordner sDir mit allen Unterordnern nach sZip (ZipFile.CreateFromDirectory).
		/// </summary>
		public static bool CompressDirectory( string sZip, string sDir )
		{
			try
			{
				if ( File.Exists( sZip ) )
					File.Delete( sZip );
				ZipFile.CreateFromDirectory( sDir, sZip, CompressionLevel.Optimal, false );
				return Erfolg( sZip, sDir );
			}
			catch ( Exception ex )
			{
				return Fehler( "CompressDirectory", sZip, ex );
			}
		}

		private static bool Erfolg( string sZip, string sQuelle )
		{
			Global.gsInfo = sQuelle + " komprimiert nach " + sZip;
			return true;
		}

		private static bool Fehler( string sMethode, string sZip, Exception ex )
		{
			Global.gsInfo = "Komprimieren fehlgeschlagen (" + sMethode + "): " + sZip + Environment.NewLine + ex.Message;
			return false;
		}
	}
}

namespace Mibelix.Syleno.Backup
{
	/// <summary>
	/// Ein Benutzer der Benutzerliste (UserDaten), wie ihn die Komplettsicherung sichert: seine
	/// Datenbank (Path) und seine Optionendatei (INIFile).
	/// </summary>
	public class clsBenutzer
	{
		public int ID { get; set; }
		public string Benutzer { get; set; } = "";
		public string Path { get; set; } = "";
		public string INIFile { get; set; } = "";
	}
}

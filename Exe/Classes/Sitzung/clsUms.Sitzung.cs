using System.IO;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Exe.Classes
{
    public static partial class clsUms
    {
        /// <summary>
        /// Liest den Stammordner der Belege der geöffneten Datenbank (Daten-Eintrag
        /// tbDatenBelegRoot, relativ ab dem Programmordner) nach UmsBelegRootPath; ohne Eintrag
        /// der Ordner Belege des Benutzers.
        /// </summary>
        public static void UmsBelegRootLesen()
        {
            string sRoot = "";
            using (RecordSet rs = new RecordSet("SELECT Daten FROM Daten WHERE Typ = @p0", User.Db, (int)clsDb.mibelixTabelleID.tbDatenBelegRoot))
            {
                if (!rs.EOF) sRoot = rs.GetValue("Daten").Trim();
            }
            UmsBelegRootPath = sRoot == ""
                ? MibelixOption.Paths.CurUser + "Belege" + Path.DirectorySeparatorChar
                : MibelixPaths.MitTrenner(MibelixOption.GetFullPath(sRoot));
        }
    }
}

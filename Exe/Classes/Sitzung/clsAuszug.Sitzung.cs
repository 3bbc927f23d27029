using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Exe
{
    public static partial class clsAuszug
    {
        /// <summary>
        /// Liest den Stammordner der Kontoauszüge der geöffneten Datenbank (Daten-Eintrag
        /// tbDatenAuszugRoot) nach User.AuszugRootPath: leer oder "root" ist der Standardordner.
        /// User.AuszugRelativ: der Ordner gilt ab dem Programmordner (Standard oder relativ
        /// angegeben).
        /// </summary>
        public static void AuszugRootLesen()
        {
            string sRoot = "";
            using (RecordSet rs = new RecordSet("SELECT Daten FROM Daten WHERE Typ = @p0", User.Db, (int)clsDb.mibelixTabelleID.tbDatenAuszugRoot))
            {
                if (!rs.EOF) sRoot = rs.GetValue("Daten").Trim();
            }
            if (sRoot == "" || sRoot == "root")
            {
                User.AuszugRelativ = true;
                User.AuszugRootPath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.waRootPfad);
            }
            else
            {
                User.AuszugRelativ = !System.IO.Path.IsPathRooted(sRoot);
                User.AuszugRootPath = MibelixPaths.MitTrenner(MibelixOption.GetFullPath(sRoot));
            }
        }
    }
}

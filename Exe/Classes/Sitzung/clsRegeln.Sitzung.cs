using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Classes
{
    public static partial class clsRegeln
    {
        /// <summary>
        /// Standard-Kategorien (mit bKategorien) und -Regeln in User.Db; danach sind
        /// User.Kategorien neu gelesen.
        /// </summary>
        public static void ImportRegelnStd(bool bKategorien)
        {
            ImportRegelnStd(User.Db, bKategorien);
            User.Kategorien = new MibelixKategorien(User.Db);
        }
    }
}

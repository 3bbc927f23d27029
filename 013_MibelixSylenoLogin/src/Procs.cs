using System.IO;
using System.Text;

namespace Mibelix.Syleno.Login
{
    /// <summary>
    /// Hilfen der Anmeldung.
    /// </summary>
    public static partial class Procs
    {
        /// <summary>
        /// Wahr, wenn die Datei eine SQLite-Datenbank ist (Dateikopf "SQLite format 3").
        /// </summary>
        public static bool IsSqliteDB(string sPath)
        {
            if (!File.Exists(sPath)) return false;
            byte[] b = new byte[16];
            using (FileStream fs = new FileStream(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (fs.Read(b, 0, b.Length) < b.Length) return false;
            }
            return Encoding.ASCII.GetString(b) == "SQLite format 3\0";
        }
    }
}

using System;
using System.IO;

namespace Mibelix.Syleno.Option
{
    /// <summary>
    /// Die Ordner des Programms. Root ist der Programmordner, oder der Ordner, den die
    /// Umgebungsvariable MIBELIX_SYLENO_ROOT nennt. Die Ordner für alle Benutzer und für den
    /// aktuellen Benutzer stehen in Paths.ini [Paths] AllUser/CurUser: liegt Paths.ini im
    /// Root, ist es die USB-Version (relative Pfade gelten ab Root), sonst gilt
    /// ProgramData\MIBELIXSyleNo9\Paths.ini.
    /// </summary>
    public class MibelixPaths
    {
        public const string ROOT_VARIABLE = "MIBELIX_SYLENO_ROOT";
        private const string PROGRAMM_ORDNER = "MIBELIXSyleNo9";

        public string Root { get; private set; }
        public string AllUser { get; private set; }
        public string CurUser { get; private set; }
        public string IniFile { get; private set; }
        public bool IsUSB { get; private set; }

        public string FixData { get { return Root + "FixData" + Path.DirectorySeparatorChar; } }
        public string Skin { get { return Root + "Skin" + Path.DirectorySeparatorChar; } }
        public string Layouts { get { return AllUser + "Layouts" + Path.DirectorySeparatorChar; } }
        public string Log { get { return CurUser + "Log" + Path.DirectorySeparatorChar; } }

        public MibelixPaths()
        {
            string root = Environment.GetEnvironmentVariable(ROOT_VARIABLE);
            Root = MitTrenner(String.IsNullOrEmpty(root) ? AppContext.BaseDirectory : Path.GetFullPath(root));
            IsUSB = File.Exists(Root + "Paths.ini");
            IniFile = IsUSB ? Root + "Paths.ini"
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PROGRAMM_ORDNER, "Paths.ini");
            AllUser = Ordner(clsINIFile.ReadIniValue(IniFile, "Paths", "AllUser"), Environment.SpecialFolder.CommonApplicationData);
            CurUser = Ordner(clsINIFile.ReadIniValue(IniFile, "Paths", "CurUser"), Environment.SpecialFolder.ApplicationData);
        }

        /// <summary>
        /// Schreibt die beiden Ordner in die Paths.ini und übernimmt sie. In der USB-Version
        /// steht ein Ordner im Root relativ dazu, so startet der Stick auch unter einem anderen
        /// Laufwerk.
        /// </summary>
        public void SetPaths(string sAllUser, string sCurUser)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(IniFile));
            clsINIFile.WriteIniValue(IniFile, "Paths", "AllUser", IsUSB ? MibelixOption.GetRelativePath(sAllUser, Root) : sAllUser);
            clsINIFile.WriteIniValue(IniFile, "Paths", "CurUser", IsUSB ? MibelixOption.GetRelativePath(sCurUser, Root) : sCurUser);
            AllUser = Ordner(sAllUser, Environment.SpecialFolder.CommonApplicationData);
            CurUser = Ordner(sCurUser, Environment.SpecialFolder.ApplicationData);
        }

        private string Ordner(string sPfad, Environment.SpecialFolder standard)
        {
            string s = String.IsNullOrEmpty(sPfad)
                ? Path.Combine(Environment.GetFolderPath(standard), PROGRAMM_ORDNER)
                : Path.GetFullPath(sPfad, Root);
            Directory.CreateDirectory(s);
            return MitTrenner(s);
        }

        internal static string MitTrenner(string s)
        {
            return s.EndsWith(Path.DirectorySeparatorChar.ToString()) ? s : s + Path.DirectorySeparatorChar;
        }
    }
}

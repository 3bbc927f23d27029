using System;
using System.IO;
using Microsoft.Win32;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Support
{
    /// <summary>
    /// Die Ordner, die der Prüfbericht nennt und durchsucht, aus den Ordnern des Programms
    /// (MibelixOption.Paths) und den Datensicherungs-Pfaden des angemeldeten Benutzers.
    /// </summary>
    public static class clsPaths
    {
        private const string REG_PFAD = "SOFTWARE\\MIBELIX AG\\MIBELIX-SyleNo9\\";

        /// <summary>
        /// Programmordner, bei der USB-Version "USB".
        /// </summary>
        public static string msRootPath = "";
        /// <summary>
        /// Programmordner (mit FixData).
        /// </summary>
        public static string msHbPath = "";
        public static bool msHbPathEmpty;
        /// <summary>
        /// Ordner, aus dem das Programm läuft (bei der USB-Version kann der Programmordner ein
        /// anderer sein).
        /// </summary>
        public static string msLocalPath = "";
        public static string msPathAllUsers = "";
        public static string msPathCurUser = "";
        /// <summary>
        /// Der Standardordner aller Benutzer, in dem Paths.ini liegt, wenn es keine USB-Version ist.
        /// </summary>
        public static string msPathAllUsersStandard = "";
        public static string msBackupPath = "";
        public static string msBackupPathManuel = "";
        public static string msBackupPathKomplett = "";
        /// <summary>
        /// Der Fehler, wenn GetPaths scheitert.
        /// </summary>
        public static string msException = "";

        /// <summary>
        /// Liest die Ordner; false (msException sagt warum), wenn sie nicht zu ermitteln sind oder
        /// der Programmordner fehlt.
        /// </summary>
        public static bool GetPaths()
        {
            msException = "";
            try
            {
                MibelixPaths paths = MibelixOption.Paths;
                msHbPath = paths.Root;
                msHbPathEmpty = msHbPath == "";
                msRootPath = paths.IsUSB ? "USB" : paths.Root;
                msLocalPath = AppContext.BaseDirectory;
                msPathAllUsers = paths.AllUser;
                msPathCurUser = paths.CurUser;
                msPathAllUsersStandard = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MIBELIXSyleNo9") + Path.DirectorySeparatorChar;

                msBackupPath = MibelixOption.Setting.PathBackup;
                msBackupPathManuel = MibelixOption.Setting.PathBackupMan;
                msBackupPathKomplett = MibelixOption.Setting.PathBackupKomplett;

                if (!Directory.Exists(msHbPath))
                {
                    msException = "Der Programmordner " + msHbPath + " existiert nicht.";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msException = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Der Wert aus der INI-Datei sFile, sDefault wenn er fehlt.
        /// </summary>
        public static string ReadIniValue(string sFile, string sSection, string sKey, string sDefault)
        {
            string s = clsINIFile.ReadIniValue(sFile, sSection, sKey);
            return string.IsNullOrEmpty(s) ? sDefault : s;
        }

        /// <summary>
        /// Der Wert sKey im Schlüssel sSection des Programms unter HKLM; "" wenn es ihn (oder die
        /// Registry) nicht gibt.
        /// </summary>
        public static string ReadRegistry(string sSection, string sKey)
        {
            try
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(REG_PFAD + sSection))
                {
                    if (rk == null) return "";
                    return Convert.ToString(rk.GetValue(sKey, ""));
                }
            }
            catch
            {
                return "";
            }
        }
    }
}

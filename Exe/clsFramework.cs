using System;
using System.Windows;
using Microsoft.Win32;
using Log = Mibelix.Syleno.Procs.Log;

namespace Mibelix.Syleno.Exe
{
    internal class clsFramework
    {
        public static void Check()
        {
            // Any exception while reading the registry is only logged, and no warning is shown.
            try
            {
                Version v = GetVersionFromRegistry();
                Log.Add("Environment Net Version = " + Environment.Version?.ToString());
                Log.Add("Registry Net Version = " + v?.ToString());
                // Examples: 4.6.2 gives Major 4 and Minor 6 and warns; 4.7 and 4.8 pass; 0.0 from
                // a missing key warns through the first test.
                if (v.Major < 4 || (v.Major < 5 && v.Minor < 7))
                {
                    MessageBox.Show("Auf Ihrem System ist nur das Microsoft .Net Framework " + v.Major + "." + v.Minor + " installiert." + Environment.NewLine
                        + "Damit Sie alle Funktionen von MIBELIX-SyleNo nutzen können, wird mindestens Version 4.7 benötigt. Bitte führen Sie ein Windows-Update durch", "Microsoft Framework");
                }            
            }
            catch (Exception ex)
            {
               Log.Add("Exception bei Check Framework: " + ex.Message); 
            }
        }

        private static Version GetVersionFromRegistry()
        {
            // .Net 4.5 or later - https://msdn.microsoft.com/de-de/library/hh232473(v=vs.110).aspx
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).
                                OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                // Without a Release value the framework counts as older than 4.5.
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    Log.Add(".NET Framework Version 4.5 oder höher gefunden");
                    string t = ndpKey.GetValue("Version").ToString();
                    Log.Add(" Version = " + t);
                    return CheckFor45PlusVersion((int)ndpKey.GetValue("Release"));
                }
                else
                {
                    Log.Add(".NET Framework Version 4.5 oder höher nicht gefunden");
                    return new Version(0, 0, 0, 0);
                }
            }
        }

        // Checking the version using >= enables forward compatibility.
        internal static Version CheckFor45PlusVersion(int releaseKey)
        {
            // Thresholds are checked from highest to lowest, so the first match wins: releaseKey
            // 461808 returns 4.7.2, any value at or above 528040 returns 4.8, and values below
            // 378389 fall through to 4.0.
            if (releaseKey >= 528040)
                return new Version(4, 8, 0, 0);
            if (releaseKey >= 461808)
                return new Version(4, 7, 2, 0);
            if (releaseKey >= 461308)
                return new Version(4, 7, 1, 0);
            if (releaseKey >= 460798)
                return new Version(4, 7, 0, 0);
            if (releaseKey >= 394802)
                return new Version(4, 6, 2, 0);
            if (releaseKey >= 394254)
                return new Version(4, 6, 1, 0);
            if (releaseKey >= 393295)
                return new Version(4, 6, 0, 0);
            if (releaseKey >= 379893)
                return new Version(4, 5, 2, 0);
            if (releaseKey >= 378675)
                return new Version(4, 5, 1, 0);
            if (releaseKey >= 378389)
                return new Version(4, 5, 0, 0);

            return new Version(4, 0, 0, 0); // unknown
        }
    }
}

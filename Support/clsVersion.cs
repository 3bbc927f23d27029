/*
 * Reports the operating system's name, service pack and version string. Name prefers the
 * ProductName value from the Windows registry.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Mibelix.Syleno.Support
{
    /// <summary>
    /// Das Betriebssystem für den Prüfbericht: Produktname (Windows: aus der Registry), Service
    /// Pack und Versionsnummer.
    /// </summary>
    public static class clsVersion
    {
        public static string Name
        {
            get
            {
                try
                {
                    using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
                    {
                        if (rk != null && rk.GetValue("ProductName") != null)
                            return Convert.ToString(rk.GetValue("ProductName"));
                    }
                }
                catch
                {
                    // keine Registry
                }
                // Used when the key or value is missing or the registry cannot be read, as on
                // other platforms.
                return RuntimeInformation.OSDescription;
            }
        }

        public static string ServicePack
        {
            get { return Environment.OSVersion.ServicePack; }
        }

        public static string VersionString
        {
            get { return Environment.OSVersion.VersionString; }
        }
    }
}

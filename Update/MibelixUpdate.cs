using System;
using System.Threading;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Sockets;

namespace Mibelix.Syleno.Update
{
    /// <summary>
    /// Was die Update-INI des Update-Servers anbietet: Version ist das Update der laufenden
    /// Version ([Update]), NewVersion und Upgrade die nächste Version ([Upgrade]).
    /// </summary>
    public class UpdateDaten
    {
        public string Version = "";
        public string NewVersion = "";
        public MibelixUpgrade Upgrade = new MibelixUpgrade();
    }

    /// <summary>
    /// Sucht auf dem Update-Server nach einem Update und einem Upgrade und zeigt den Assistenten,
    /// der es lädt, die Signatur prüft und das Installationsprogramm startet.
    /// </summary>
    public class MibelixUpdate
    {
        private const string SERVER_STANDARD = "http://127.0.0.1:8088/";
        private const string INI_DATEI = "Update9.ini";

        /// <summary>
        /// Das Update, wie der Assistent es zeigt und lädt.
        /// </summary>
        private MibelixUpgrade mUpdateDaten = new MibelixUpgrade();

        public UpdateDaten Update = new UpdateDaten();
        public bool UpdateExists = false;
        public bool AutoUpdateExists = false;
        public bool UpgradeExists = false;

        /// <summary>
        /// Adresse des Update-Servers aus SyleNoAll.ini [Update] URL, ohne sie der Stand-in auf
        /// 127.0.0.1.
        /// </summary>
        public static string ServerUrl
        {
            get
            {
                string s = MibelixOption.ReadIni("Update", "URL", true);
                if (String.IsNullOrEmpty(s)) s = SERVER_STANDARD;
                return s.EndsWith("/") ? s : s + "/";
            }
        }

        /// <summary>
        /// Die Prüfung beim Programmstart: AutoUpdateExists, wenn der Server ein Update anbietet.
        /// </summary>
        public void AutoUpdate(string blz)
        {
            AutoUpdateExists = Pruefe(blz) && UpdateExists;
            Log.Add("AutoUpdate: Update " + UpdateExists.ToString() + ", Upgrade " + UpgradeExists.ToString());
        }

        /// <summary>
        /// Die Suche von Hand; true, wenn das Installationsprogramm gestartet wurde.
        /// </summary>
        public bool StartWizard(string blz)
        {
            if (!Pruefe(blz))
            {
                MibelixOption.MsgBox("Der Update-Server ist nicht erreichbar.", "Update");
                return false;
            }
            if (!UpdateExists)
            {
                MibelixOption.MsgBox("Sie nutzen die aktuelle Version " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.Version) + ".", "Update");
                return false;
            }
            return mUpdateDaten.StartWizard();
        }

        /// <summary>
        /// Lädt die Update-INI und liest Update und Upgrade (dieses nur für die Bankleitzahl);
        /// false, wenn sie nicht geladen werden konnte.
        /// </summary>
        private bool Pruefe(string blz)
        {
            string ini = MibelixOption.GetSetting(MibelixOption.mibelixSettings.IOPath) + INI_DATEI;
            try
            {
                MibelixSocket.Lade(ServerUrl + INI_DATEI, ini, CancellationToken.None, null);
            }
            catch (Exception ex)
            {
                Log.Add("Update-INI nicht geladen: " + ex.Message);
                return false;
            }

            string sect = "Update";
            Update.Version = clsINIFile.ReadIniValue(ini, sect, "Version");
            UpdateExists = IstNeuer(Update.Version);
            mUpdateDaten.NewVersion = Update.Version;
            mUpdateDaten.Datum = clsINIFile.ReadIniValue(ini, sect, "Date");
            mUpdateDaten.InfoTitel = clsINIFile.ReadIniValue(ini, sect, "InfoTitel");
            mUpdateDaten.Info = clsINIFile.ReadIniValue(ini, sect, "Info");
            mUpdateDaten.InfoUrl = clsINIFile.ReadIniValue(ini, sect, "InfoURL");
            mUpdateDaten.File = clsINIFile.ReadIniValue(ini, sect, "File");
            mUpdateDaten.File_USB = clsINIFile.ReadIniValue(ini, sect, "File_USB");
            mUpdateDaten.Url = clsINIFile.ReadIniValue(ini, sect, "URL");
            mUpdateDaten.Url_USB = clsINIFile.ReadIniValue(ini, sect, "URL_USB");
            mUpdateDaten.Changes.Clear();
            mUpdateDaten.Changes.AddRange(clsINIFile.ReadIniValue(ini, sect, "Changes").Split('\\'));

            UpgradeExists = Update.Upgrade.ReadIni(ini, blz) && IstNeuer(Update.Upgrade.NewVersion);
            Update.NewVersion = Update.Upgrade.NewVersion;
            return true;
        }

        /// <summary>
        /// Ob sVersion (z.B. "9.0.1" oder "10") neuer ist als die laufende Version.
        /// </summary>
        private static bool IstNeuer(string sVersion)
        {
            if (String.IsNullOrEmpty(sVersion)) return false;
            if (!sVersion.Contains('.')) sVersion += ".0";
            System.Version neu, alt;
            return System.Version.TryParse(sVersion, out neu)
                && System.Version.TryParse(MibelixOption.GetSetting(MibelixOption.mibelixSettings.Version), out alt)
                && neu > alt;
        }
    }
}

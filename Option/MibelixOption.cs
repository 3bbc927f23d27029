/*
 * Static access point to the program's settings. Paths supplies the folders. Serializer is built
 * on first use with the shared options. Setting SettingsFile then loads the logged-in user's
 * options into it. GetSetting and SetSetting map the many enum aliases to folders, file names or
 * stored string values. GetFlag and SetFlag do the same for the stored switches. IsAllowed checks
 * licensed functions, and the two INI helpers pick the shared or the per-user INI file.
 * SetSettingPaths changes the folders and drops the serializer, so later accesses read from the
 * new place.
 */
using System;
using System.IO;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.Option
{
    /// <summary>
    /// Zugang zu den Einstellungen: Ordner des Programms, die Optionen des angemeldeten Benutzers
    /// (*.aop9) und aller Benutzer (AllUsers.au9) über den MibelixSerializer, und die
    /// gemeinsame INI-Datei SyleNoAll.ini.
    /// </summary>
    public static partial class MibelixOption
    {
        /// <summary>
        /// Returned by GetSetting for every program-name alias, and used as the window title by the
        /// MsgBox overloads that take no title.
        /// </summary>
        public const string PROGRAMMNAME = "MIBELIX-SyleNo 9";

        /// <summary>
        /// Created on first access through Paths. This class never replaces it, so SetSettingPaths
        /// changes the existing object.
        /// </summary>
        private static MibelixPaths mPaths;
        /// <summary>
        /// Built lazily by Serializer. SetSettingPaths sets it back to null, so the next access
        /// builds a new one from the changed folders.
        /// </summary>
        private static MibelixSerializer mSerializer;
        private static string mSettingsFile = "";

        public static MibelixPaths Paths
        {
            get
            {
                if (mPaths == null) mPaths = new MibelixPaths();
                return mPaths;
            }
        }

        /// <summary>
        /// Beim ersten Zugriff mit den gemeinsamen Optionen; die des Benutzers lädt die Anmeldung
        /// mit LoginUser.
        /// </summary>
        public static MibelixSerializer Serializer
        {
            get
            {
                // The file name is appended directly to AllUser and FixData, so these folder
                // strings need a trailing separator.
                if (mSerializer == null) mSerializer = new MibelixSerializer(Paths.AllUser + "AllUsers.au9", Paths.FixData + "AllUsers.au9");
                return mSerializer;
            }
        }

        /// <summary>
        /// Die Optionendatei des angemeldeten Benutzers; gesetzt, werden seine Optionen gelesen.
        /// Eine beschädigte Datei wird aus der Vorlage FixData\Options.aop9 ersetzt.
        /// </summary>
        public static string SettingsFile
        {
            get { return mSettingsFile; }
            set
            {
                // The template path is set before LoginUser, so loading can already fall back to
                // it when the user's file is damaged.
                mSettingsFile = value;
                Serializer.FixData = Paths.FixData + "Options.aop9";
                Serializer.LoginUser(value, Paths.Layouts);
            }
        }

        /// <summary>
        /// Each access goes through Serializer. After SetSettingPaths the new serializer has only
        /// the shared options until SettingsFile is set again and calls LoginUser.
        /// </summary>
        public static Settings Setting { get { return Serializer.CurUser.Option.Setting; } }
        public static Flags Flag { get { return Serializer.CurUser.Option.Flag; } }
        public static AllUsers SettAllUser { get { return Serializer.AllUsers; } }

        public static bool IsUSBVersion { get { return Paths.IsUSB; } }

        public static void SetSettingPaths(string sAllUser, string sCurUser)
        {
            Paths.SetPaths(sAllUser, sCurUser);
            // mSettingsFile is kept as it was, so re-setting SettingsFile with the same value logs
            // the user in again on the new serializer.
            mSerializer = null;
        }

        /// <summary>
        /// Ein relativer Pfad gilt ab dem Programmordner.
        /// </summary>
        public static string GetFullPath(string sPath)
        {
            return GetFullPath(Paths.Root, sPath);
        }

        public static string GetFullPath(string sRoot, string sPath)
        {
            // A null or empty path gives "" and no exception.
            if (String.IsNullOrEmpty(sPath)) return "";
            // A relative path is resolved against the root, an absolute one is only normalised.
            // For example, root "C:\Prog\" with "Daten\a.db" gives "C:\Prog\Daten\a.db", while
            // "D:\a.db" stays "D:\a.db". With an empty root, the path is resolved against the
            // current working directory.
            return String.IsNullOrEmpty(sRoot) ? Path.GetFullPath(sPath) : Path.GetFullPath(sPath, Path.GetFullPath(sRoot));
        }

        /// <summary>
        /// Ein Pfad unterhalb des Programmordners wird relativ dazu gespeichert, alle anderen
        /// bleiben, wie sie sind.
        /// </summary>
        public static string GetRelativePath(string sPath)
        {
            return GetRelativePath(sPath, Paths.Root);
        }

        public static string GetRelativePath(string sPath, string sRoot)
        {
            // Null or empty input is returned unchanged.
            if (String.IsNullOrEmpty(sPath) || String.IsNullOrEmpty(sRoot)) return sPath;
            // The prefix is compared ignoring case. With root "C:\Prog\", the path
            // "c:\prog\Daten\a.db" becomes "Daten\a.db", and GetFullPath turns it back into the
            // full path.
            if (sPath.StartsWith(sRoot, StringComparison.OrdinalIgnoreCase)) return sPath.Substring(sRoot.Length);
            return sPath;
        }

        public static string ReadIni(string sSection, string sKey, bool bAllUser)
        {
            return clsINIFile.ReadIniValue(IniDatei(bAllUser), sSection, sKey);
        }

        public static void WriteIni(string sSection, string sKey, string sValue, bool bAllUser)
        {
            clsINIFile.WriteIniValue(IniDatei(bAllUser), sSection, sKey, sValue);
        }

        private static string IniDatei(bool bAllUser)
        {
            // bAllUser selects the shared SyleNoAll.ini in the AllUser folder. Otherwise the
            // user's SyleNo.ini in CurUser is used.
            return bAllUser ? Paths.AllUser + "SyleNoAll.ini" : Paths.CurUser + "SyleNo.ini";
        }

        public static string GetSetting(mibelixSettings setting)
        {
            // Many members are aliases that return the same value. Every enum member has a case,
            // so the exception at the end is only reached by values cast from numbers.
            switch (setting)
            {
                case mibelixSettings.ProgrammName:
                case mibelixSettings.MibelixSettingProgram:
                case mibelixSettings.AppName:
                case mibelixSettings.Ident:
                case mibelixSettings.gGoTo:
                case mibelixSettings.mibelix9Name:
                    return PROGRAMMNAME;
                case mibelixSettings.Version:
                case mibelixSettings.gVersion:
                case mibelixSettings.SyleNoRev:
                    return typeof(MibelixOption).Assembly.GetName().Version.ToString(3);

                case mibelixSettings.PathMibelixSyleno:
                case mibelixSettings.RootPath:
                case mibelixSettings.AppPath:
                case mibelixSettings.Basispfad:
                case mibelixSettings.Main:
                case mibelixSettings.mibelix9Installpath:
                case mibelixSettings.MibelixSettingLokalDir:
                    return Paths.Root;
                case mibelixSettings.PathMibelixFixData:
                case mibelixSettings.MibelixSettingFixDataDir:
                case mibelixSettings.mibelixSetInstallDirectory:
                    return Paths.FixData;
                case mibelixSettings.PathMibelixAllUser:
                case mibelixSettings.MibelixSettingAllDir:
                case mibelixSettings.COMMON_WRITE_DIR:
                case mibelixSettings.mibelixSetAppSettingDir:
                case mibelixSettings.AS_BPDPfad:
                case mibelixSettings.HBCIPath:
                case mibelixSettings.mibelixHbciDataPath:
                    return Paths.AllUser;
                case mibelixSettings.PathMibelixAppData:
                case mibelixSettings.MibelixSettingCurDir:
                case mibelixSettings.AppData:
                case mibelixSettings.mibelixSetBackupPath:
                case mibelixSettings.USER_DB_PATH:
                case mibelixSettings.UserDBPath:
                case mibelixSettings.dbppath:
                case mibelixSettings.IOPath:
                case mibelixSettings.waWorkPfad:
                    return Paths.CurUser;
                case mibelixSettings.LogPath:
                    // CreateDirectory does nothing when the folder exists, so callers can write
                    // into the returned log folder right away.
                    Directory.CreateDirectory(Paths.Log);
                    return Paths.Log;
                case mibelixSettings.Userdat:
                    return Paths.CurUser + "Userdat9.udb";
                case mibelixSettings.Optionen:
                    return Paths.CurUser + "Standard.aop9";
                case mibelixSettings.Eingeschraenkt:
                    return Paths.AllUser + "Eingeschraenkt.xml";
                case mibelixSettings.SkinFolder:
                    return Paths.Skin;
                case mibelixSettings.asImageDir:
                    return Paths.Skin + "KontoNeu.png";
                case mibelixSettings.BackgroundForm:
                case mibelixSettings.MibelixSettingBackgroundImage:
                    return Paths.Skin + "Hintergrund.png";
                case mibelixSettings.waRootPfad:
                    return Paths.CurUser + "Auszuege" + Path.DirectorySeparatorChar;
                case mibelixSettings.waAuszugPfad:
                    // With an empty PdfPath this falls back to CurUser + "Auszuege" plus a
                    // separator. Otherwise a relative PdfPath such as "Pdf" is resolved against
                    // Root and given a trailing separator, giving for example "C:\Prog\Pdf\".
                    return String.IsNullOrEmpty(Setting.PdfPath) ? GetSetting(mibelixSettings.waRootPfad) : MibelixPaths.MitTrenner(GetFullPath(Setting.PdfPath));

                case mibelixSettings.CurrentPage:
                case mibelixSettings.gLastPage:
                    // Values stored for the user are returned exactly as kept in Setting, as
                    // strings. Callers parse any numbers themselves.
                    return Setting.LastPage;
                case mibelixSettings.gAktivKontoId:
                    return Setting.AktivKontoID;
                case mibelixSettings.gPathBackup:
                    return Setting.PathBackup;
                case mibelixSettings.gBackupAnz:
                case mibelixSettings.KeepAutoBackupsSQLServer:
                    return Setting.BackupAnz;
                case mibelixSettings.gBackupNr:
                    return Setting.BackupNr;
                case mibelixSettings.gBackupLastMan:
                    // gBackupLastMan reads the BackupWarn field and not BackupManLast.
                    return Setting.BackupWarn;
                case mibelixSettings.gBackupManLast:
                case mibelixSettings.BackupManLast:
                    return Setting.BackupManLast;
                case mibelixSettings.AutoBackupOnlyPath:
                    return Setting.PathBackupKomplett;
                case mibelixSettings.ProtFileSaveDays:
                    return Setting.LogZeitraum;
                case mibelixSettings.ImCSVFile:
                    return Setting.ImCSVFile;
                case mibelixSettings.ImQIFFile:
                    return Setting.ImQIFFile;
                case mibelixSettings.ImMT940File:
                    return Setting.ImMT940File;
                case mibelixSettings.ImCAMTFile:
                    return Setting.ImCAMTFile;
                case mibelixSettings.ImXMLFile:
                    return Setting.ImXMLFile;
            }
            throw new ArgumentException("Unbekannte Einstellung " + setting.ToString());
        }

        /// <summary>
        /// Nur die gespeicherten Werte des Benutzers lassen sich setzen; Write schreibt sie.
        /// </summary>
        public static void SetSetting(mibelixSettings setting, string sValue)
        {
            // Each alias writes the same field that GetSetting reads for it, so a value that is
            // set reads back unchanged. Nothing is saved here; writing the options is done
            // elsewhere.
            switch (setting)
            {
                case mibelixSettings.CurrentPage:
                case mibelixSettings.gLastPage:
                    Setting.LastPage = sValue; break;
                case mibelixSettings.gAktivKontoId:
                    Setting.AktivKontoID = sValue; break;
                case mibelixSettings.gPathBackup:
                    Setting.PathBackup = sValue; break;
                case mibelixSettings.gBackupAnz:
                case mibelixSettings.KeepAutoBackupsSQLServer:
                    Setting.BackupAnz = sValue; break;
                case mibelixSettings.gBackupNr:
                    Setting.BackupNr = sValue; break;
                case mibelixSettings.gBackupLastMan:
                    Setting.BackupWarn = sValue; break;
                case mibelixSettings.gBackupManLast:
                case mibelixSettings.BackupManLast:
                    Setting.BackupManLast = sValue; break;
                case mibelixSettings.AutoBackupOnlyPath:
                    Setting.PathBackupKomplett = sValue; break;
                case mibelixSettings.ProtFileSaveDays:
                    Setting.LogZeitraum = sValue; break;
                case mibelixSettings.ImCSVFile:
                    Setting.ImCSVFile = sValue; break;
                case mibelixSettings.ImQIFFile:
                    Setting.ImQIFFile = sValue; break;
                case mibelixSettings.ImMT940File:
                    Setting.ImMT940File = sValue; break;
                case mibelixSettings.ImCAMTFile:
                    Setting.ImCAMTFile = sValue; break;
                case mibelixSettings.ImXMLFile:
                    Setting.ImXMLFile = sValue; break;
                // Names and paths are computed from Paths and cannot be set, so every such member
                // ends here.
                default:
                    throw new ArgumentException("Die Einstellung " + setting.ToString() + " kann nicht gesetzt werden");
            }
        }

        public static bool GetFlag(mibelixFlags flag)
        {
            // The MB_ and mibelixFlag display values have no case here and throw below.
            switch (flag)
            {
                case mibelixFlags.CheckCardInserted: return Flag.CheckCardInserted;
                case mibelixFlags.OffAuftrFragen: return Flag.OffAuftrFragen;
                case mibelixFlags.BACKUP_AUTO:
                case mibelixFlags.gBackupAutom: return Flag.BackupAuto;
                case mibelixFlags.gBackupWarn: return Flag.BackupWarn;
                case mibelixFlags.gMakeBackup: return Flag.BackupAutoAsk;
                case mibelixFlags.gNoEingangFaellig: return Flag.PlanStartShow;
                case mibelixFlags.af_KontonrAsDir: return Flag.AuszgUseSubDir;
                case mibelixFlags.autoSalden: return Flag.SendAutoSdo;
                case mibelixFlags.autoUmsaetze: return Flag.SendAutoUms;
                case mibelixFlags.DebugBanEBIS: return Flag.EbicsTrace;
                case mibelixFlags.SavePayPal: return Flag.SavePayPal;
                // The only switch kept in the options shared by all users; the others belong to
                // the logged-in user.
                case mibelixFlags.LoginAfter10Sec: return SettAllUser.Flag.LoginAfter10Sec;
            }
            throw new ArgumentException("Unbekannter Schalter " + flag.ToString());
        }

        public static void SetFlag(mibelixFlags flag, bool bValue)
        {
            switch (flag)
            {
                case mibelixFlags.CheckCardInserted: Flag.CheckCardInserted = bValue; break;
                case mibelixFlags.OffAuftrFragen: Flag.OffAuftrFragen = bValue; break;
                case mibelixFlags.BACKUP_AUTO:
                case mibelixFlags.gBackupAutom: Flag.BackupAuto = bValue; break;
                case mibelixFlags.gBackupWarn: Flag.BackupWarn = bValue; break;
                case mibelixFlags.gMakeBackup: Flag.BackupAutoAsk = bValue; break;
                case mibelixFlags.gNoEingangFaellig: Flag.PlanStartShow = bValue; break;
                case mibelixFlags.af_KontonrAsDir: Flag.AuszgUseSubDir = bValue; break;
                case mibelixFlags.autoSalden: Flag.SendAutoSdo = bValue; break;
                case mibelixFlags.autoUmsaetze: Flag.SendAutoUms = bValue; break;
                case mibelixFlags.DebugBanEBIS: Flag.EbicsTrace = bValue; break;
                case mibelixFlags.SavePayPal: Flag.SavePayPal = bValue; break;
                case mibelixFlags.LoginAfter10Sec: SettAllUser.Flag.LoginAfter10Sec = bValue; break;
                default: throw new ArgumentException("Unbekannter Schalter " + flag.ToString());
            }
        }

        /// <summary>
        /// Ob ein Schalter gespeichert wird (und ein Meldungsfenster ihn abfragen kann).
        /// </summary>
        internal static bool IstGespeichert(mibelixFlags flag)
        {
            // Stored switches start at CheckCardInserted = 0x1000000 and rise by one
            // (OffAuftrFragen = 0x1000001, and so on), while all display values lie below that.
            // For example, MB_SYSTEMMODAL (0x1000) gives false.
            return flag >= mibelixFlags.CheckCardInserted;
        }

        /// <summary>
        /// Ob die Funktion in der aktiven Version (im Test: der gewählten Test-Version) enthalten
        /// ist. Mit bShow zeigt sonst der Freischaltungs-Assistent, ab welcher Version sie es
        /// ist, und erlaubt die Wahl einer höheren Test-Version oder die Freischaltung.
        /// mibelixCommAccount liest die Lizenz neu.
        /// </summary>
        public static bool IsAllowed(mibelixFunctions funct, bool bShow = true)
        {
            // This member is handled before any license check. It sets Comm.Global.Lizenz to null
            // and always returns true.
            if (funct == mibelixFunctions.mibelixCommAccount)
            {
                Comm.Global.Lizenz = null;
                return true;
            }
            if (Comm.Global.IsAllowed(funct)) return true;
            if (!bShow) return false;
            // The wizard is shown modally, so the check after it already sees an unlock or test
            // version chosen there.
            ZeigeFreischaltung(funct);
            // Returns false if the user closes the wizard without changing the license.
            return Comm.Global.IsAllowed(funct);
        }

        private static void ZeigeFreischaltung(mibelixFunctions funct)
        {
            new Comm.Wizard(Comm.Global.Lizenz, funct).ShowDialog();
        }

        public static string GetPageTitle(mibelixPages page)
        {
            switch (page)
            {
                case mibelixPages.START: return "Übersicht";
                case mibelixPages.ZAHLUNG: return "Zahlungsverkehr";
                case mibelixPages.AUFTRAG: return "Aufträge";
                case mibelixPages.pgUmsaetze: return "Umsätze";
                case mibelixPages.pgUmsVorschau: return "Vorgemerkte Umsätze";
                case mibelixPages.pgUmsVorschau2: return "Umsatzvorschau";
                case mibelixPages.pgUmsBeleg: return "Belege";
                case mibelixPages.pgAuszuege: return "Kontoauszüge";
                case mibelixPages.pgAusw: return "Auswertungen";
                case mibelixPages.pgAuswBalance: return "Bilanz";
                case mibelixPages.pgAuswGraph: return "Grafik";
                case mibelixPages.pgUeberw: return "Überweisungen";
                case mibelixPages.pgAuftrage: return "Offene Aufträge";
                case mibelixPages.pgDauerAuft: return "Daueraufträge";
                case mibelixPages.pgPlanEingang: return "Geplante Eingänge";
                case mibelixPages.pgPlanAusgang: return "Geplante Ausgänge";
                case mibelixPages.pgEmpfaenger: return "Empfänger";
                case mibelixPages.pgAlleFelder: return "Alle Felder";
                case mibelixPages.pgFinanzierung: return "Finanzierung";
                case mibelixPages.pgFinSimulation: return "Finanzsimulation";
                case mibelixPages.pgFinSimExpert: return "Finanzsimulation Experte";
                case mibelixPages.pgMeineAuftr: return "Meine Aufträge";
                case mibelixPages.pgBezahllauf: return "Bezahllauf";
            }
            // NICHTS, UNBEKANNT and numbers outside the enum get an empty title.
            return "";
        }
    }
}

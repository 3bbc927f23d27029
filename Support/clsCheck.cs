/*
 * Builds a plain-text diagnostic report about the installation and its environment, kept in memory
 * in sCheckText through WriteText, which only appends lines. The second constructor drives
 * everything: it shows a progress window, resolves the program paths and then runs either DoCheck,
 * the full report, or DoPartialCheck, a shorter report used when path resolution fails. Most
 * section writers catch their own exceptions and write the message into the report, so one failing
 * section does not stop the rest. Sections share state through fields: WriteDatenbankInfo fills
 * mDBPath before CheckVirtualStore and CheckDBPathFiles read it, anzFiles caps each directory
 * listing, and AddChipcardLog sets bLastBytes and mLength for AddLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Db;
using System.Runtime.InteropServices;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Secure;
using System.Globalization;
using System.Management;
using System.Xml;

using System.Runtime.InteropServices.ComTypes;

namespace Mibelix.Syleno.Support
{
    public class clsCheck
    {
        /// <summary>
        /// Report text; WriteText appends each line plus a newline, and CheckText exposes the
        /// result.
        /// </summary>
        string sCheckText = "";
        /// <summary>
        /// Path for the report file, set by DoCheck or GetPaths; this class only computes it and
        /// exposes it through CheckFile.
        /// </summary>
        string sCheckFile = "";
        string msVersion = "";
        string msVersionBeta = "";
        string msSkinPath = "";
        string mDBPath = "";
        /// <summary>
        /// When false, DoCheck leaves RegelUpdate.log out of the report.
        /// </summary>
        bool bRegeln = true;
        
        /// <summary>
        /// Set only by AddChipcardLog: when true, AddLog starts reading at mLength minus
        /// Show_Log_Bytes, so only the tail of a large log is copied.
        /// </summary>
        bool bLastBytes = false;
        long mLength = 0;

        /// <summary>
        /// Running count of files listed by DirSearch; each caller resets it to zero before a
        /// listing, so each section gets its own MAX_FILES limit.
        /// </summary>
        int anzFiles;

        const long Show_Log_Bytes     = 500000;
        /// <summary>
        /// Values of the BenutzerTyp column as read in WriteDatenbankInfo; users of type 2 have
        /// their own database, whose users ReadUsersFromDB lists.
        /// </summary>
        const int BENUTZERTYP_ADMIN = 0;
        const int BENUTZERTYP_EINGESCHR = 1;
        const int BENUTZERTYP_OPEN_DB = 2;
        const int MAX_FILES = 500;

        /// <summary>
        /// Appended to a directory path with no separator in between, so its leading backslash
        /// supplies the separator.
        /// </summary>
        string CHECK_FILE = "\\MibelixCheck.txt";
        string USERDB9 = "Userdat9.udb";

        /// <summary>
        /// Options file path of every user row read in WriteDatenbankInfo, in table order.
        /// </summary>
        IList<string> lOptFiles = new List<string>();

        Option.MibelixProgress prg;

        /// <summary>
        /// Window used only to read the DPI scale; null when the parameterless constructor is used.
        /// </summary>
        Window _MainWin = null;

        /// <summary>
        /// Creates an empty report without running any check; CheckText stays empty.
        /// </summary>
        public clsCheck()
        {
            sCheckText = "";

        }

        /// <summary>
        /// Runs the whole check synchronously inside the constructor, so CheckText is complete when
        /// construction returns.
        /// </summary>
        public clsCheck(bool bReg, Window mainWin)
        {
            sCheckText = "";
            _MainWin = mainWin;

            // The progress window is optional; if it cannot be created, prg stays null and
            // ShowProgress does nothing.
            try
            {
                prg = new Option.MibelixProgress("MibelixCheck", "Protokoll erstellen");
                prg.MinWidth = 400;
                prg.Show();
            }
            catch
            {
                //Kein Fortschrittsanzeige
            }

            // On failure GetPaths has already written a partial report and closed the progress
            // window, so the constructor just returns.
            if (!GetPaths())
                return;

            msSkinPath = clsPaths.msHbPath + "Skins\\";

            msVersion = clsPaths.ReadIniValue(clsPaths.msHbPath + "FixData\\Version.ini", "Version", "Version", "");
            // Defaults to "keine" when the key is missing, so WriteHeader writes a beta line
            // unless the value is present but blank.
            msVersionBeta = clsPaths.ReadIniValue(clsPaths.msHbPath + "FixData\\Version.ini", "Version", "BetaVer", "keine");
            bRegeln = bReg;
            DoCheck();
            if (prg != null)
                prg.Close();
        }

        public string CheckText
        {
            get { return sCheckText; }
        }

        public string CheckFile
        {
            get { return sCheckFile; }
        }

        /// <summary>
        /// Resolves the program paths through clsPaths. When that fails, the current user folder is
        /// unknown, so the report file path is placed under the local application data folder,
        /// creating the folder if needed. The partial report is then written with
        /// clsPaths.msException as its reason.
        /// </summary>
        bool GetPaths()
        {
            if(!clsPaths.GetPaths())
            {
                string sPath = "gsHbRootPfad: " + clsPaths.msRootPath + Environment.NewLine;
                sPath += "gsHbPfad:" + clsPaths.msHbPath + Environment.NewLine;
                sPath += "gsCommonWriteDirAllUsers: " + clsPaths.msPathAllUsers + Environment.NewLine;
                sPath += "gsCommonWriteDir: " + clsPaths.msPathCurUser + Environment.NewLine;
                sPath += "Checkdatei: " + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                            + "\\MibelixSyleNo9";
                sCheckFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MibelixSyleNo9";
                if (!Directory.Exists(sCheckFile))
                    Directory.CreateDirectory(sCheckFile);
                sCheckFile += CHECK_FILE;

                DoPartialCheck(clsPaths.msException);
                
                if (prg != null)
                    prg.Close();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Shorter report for when paths could not be resolved: header, licence, computer, .NET,
        /// database and file listings, plus the Paths.ini and Remind.dat files. Progress moves in
        /// steps of 20, so the five calls reach 20, 40, 60, 80 and 100. Any exception here shows a
        /// message box instead of being written to the report.
        /// </summary>
        private void DoPartialCheck(string sError)
        {
            try
            {
                int iDef = 1;
                Log("Start Partial Check");

                WriteText("Partial Check:\r\n\r\n" + sError + Environment.NewLine);

                WriteHeader();
                WriteLizenzDaten();
                ShowProgress(iDef++ * 20);

                WriteComputerInfo();
                ShowProgress(iDef++ * 20);

                WriteDotNetInfo();
                ShowProgress(iDef++ * 20);

                WriteDatenbankInfo();
                ShowProgress(iDef++ * 20);

                CheckSyleNoFiles();
                ShowProgress(iDef++ * 20);

                CheckSystemFiles();

                AddLog("Paths.ini", clsPaths.msHbPath);
                AddLog("Paths.ini", clsPaths.msPathAllUsersStandard);
                AddLog("Remind.dat", clsPaths.msPathCurUser);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "DoPartialCheck", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Full report. Order matters: WriteDatenbankInfo sets mDBPath, which CheckVirtualStore and
        /// CheckDBPathFiles read afterwards. There are twenty ShowProgress calls at 5 percent each,
        /// so the last one reaches 100.
        /// </summary>
        private void DoCheck()
        {
            try
            {
                int iDef = 1;
                // Any trailing backslash is trimmed because CHECK_FILE already starts with one; a
                // folder ending in "\" therefore gets exactly one separator before the file name.
                sCheckFile = clsPaths.msPathCurUser.TrimEnd(new char[] { '\\' }) + CHECK_FILE;
                ShowProgress(iDef++ * 5);

                Log("Start Check");
                WriteHeader();
                ShowProgress(iDef++ * 5);

                WriteLizenzDaten();

                WriteComputerInfo();
                ShowProgress(iDef++ * 5);

                WriteDotNetInfo();

                WriteRegionInfo();
                ShowProgress(iDef++ * 5);

                WriteDatenbankInfo();
                ShowProgress(iDef++ * 5);

                AddLog("SyleNo.log", clsPaths.msPathCurUser);
                ShowProgress(iDef++ * 5);

                CheckSyleNoFiles();
                ShowProgress(iDef++ * 5);

                CheckSystemFiles();
                CheckVirtualStore();
                ShowProgress(iDef++ * 5);

                CheckDBPathFiles();

                CheckCurrentUserFiles();
                ShowProgress(iDef++ * 5);

                CheckAllUserFiles();
                ShowProgress(iDef++ * 5);

                // The third argument 1 reads the file as UTF-8; calls without it use the system
                // default encoding.
                AddLog("Version.ini", clsPaths.msHbPath + "FixData\\", 1);
                AddLog("USBStart.log", clsPaths.msHbPath, 1);
                ShowProgress(iDef++ * 5);

                AddLog("USB.ini", clsPaths.msHbPath);
                AddLog("Login.log", clsPaths.msPathCurUser, 1);
                ShowProgress(iDef++ * 5);

                AddLog("AllUsers.au9", clsPaths.msPathAllUsers, 1);
                AddLog("SyleNoAll.ini", clsPaths.msPathAllUsers, 1);
                AddLog("Comm.log", clsPaths.msPathAllUsers, 1);
                ShowProgress(iDef++ * 5);
                
                AddLog("Paths.ini", clsPaths.msHbPath);
                AddLog("Paths.ini", clsPaths.msPathAllUsersStandard);
                AddLog("Update.ini", clsPaths.msPathAllUsers + "Update", 1);
                AddLog("Update.log", clsPaths.msPathCurUser, 1);
                AddLog("Sammellauf.log", clsPaths.msPathCurUser, 1);
                ShowProgress(iDef++ * 5);

                AddReminderLogs();
                ShowProgress(iDef++ * 5);


                AddLog("Key.ini", clsPaths.msPathCurUser);
                ShowProgress(iDef++ * 5);

                AddChipcardLog();
                ShowProgress(iDef++ * 5);

                AddLog("CTInst.log", clsPaths.msPathAllUsers);
                ShowProgress(iDef++ * 5);

                AddLog("Ticker.log", clsPaths.msPathCurUser, 1);
                ShowProgress(iDef++ * 5);
                AddLog("Convert.log", clsPaths.msPathCurUser, 1);
                AddLog("DBConvert.log", clsPaths.msPathCurUser);
                AddLog("MibelixDLLregister.log", clsPaths.msHbPath, 1);
                AddLog("registerconfig.xml", clsPaths.msHbPath, 1);

                if (bRegeln)
                    AddLog("RegelUpdate.log", clsPaths.msPathCurUser, 1);
                ShowProgress(iDef++ * 5);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "DoCheck", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Writes the header lines, each prefixed with "; ": version, creation time, program and
        /// user paths, and the three backup folders. The automatic backup line also states whether
        /// the BACKUP_AUTO flag is set.
        /// </summary>
        private void WriteHeader()
        {
            try
            {
                Log("WriteHeader");
                WriteText("; MIBELIX-SyleNo " + msVersion);
                WriteText("; Erstellt am " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
                if (!String.IsNullOrWhiteSpace(msVersionBeta))
                    WriteText("; MIBELIX-SyleNo_Beta " + msVersionBeta);
                WriteText("; " + clsPaths.msHbPath);
                WriteRegData();

                WriteText("; Current User " + clsPaths.msPathCurUser);
                WriteText("; All Users " + clsPaths.msPathAllUsers);
                if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.BACKUP_AUTO))
                    WriteText("; Backup Pfad - auto" + clsPaths.msBackupPath + " : aktiviert");
                else
                    WriteText("; Backup Pfad - auto" + clsPaths.msBackupPath + " : nicht aktiviert");
                WriteText("; Backup Pfad - manuell" + clsPaths.msBackupPathManuel);
                WriteText("; Backup Pfad - komplett" + clsPaths.msBackupPathKomplett);

            }
            catch (Exception ex)
            {
                WriteText("Write Header Fehler: " + ex.Message);
            }
        }
        
        /// <summary>
        /// In USB mode msRootPath holds the literal "USB", and the USB and local paths are written
        /// separately; otherwise only the program path is written as the root.
        /// </summary>
        private void WriteRegData()
        {
            try
            {
                if (clsPaths.msRootPath == "USB")
                {
                    WriteText("; REG: Root:       " + clsPaths.msRootPath);
                    if (clsPaths.msHbPathEmpty)
                        WriteText("; REG: USB Leer:       ");
                    WriteText("; REG: USB:        " + clsPaths.msHbPath);
                    WriteText("; REG: Local:      " + clsPaths.msLocalPath);
                }
                else
                    WriteText("; REG: Root:       " + clsPaths.msHbPath);
                
                string s;   
                // An empty result means no Remind path entry exists, and the report says so.
                s = clsPaths.ReadRegistry("Path", "Remind");
                if (s == "")
                    s = "nicht vorhanden";
                WriteText("; REG: Remind:     " + s);

            }
            catch (Exception ex)
            {
                WriteText("WriteRegData Fehler: " + ex.Message);
            }
       }

        /// <summary>
        /// Returns the string value of key under HKEY_LOCAL_MACHINE\path. Returns "" when the key
        /// does not open or anything throws, including a value that is not a string.
        /// </summary>
        private string HKLM_GetString(string path, string key)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(path);

                if (rk == null) return "";

                return (string)rk.GetValue(key);
            }
            catch { return ""; }
        }

        /// <summary>
        /// Writes the licence file, status text and the registered user's name and address from a
        /// new comm object. Each user value is wrapped in &gt; and &lt; so leading or trailing
        /// spaces are visible. Error code 999 ends the section after one line. There is no try
        /// block here, so exceptions reach the caller's handler.
        /// </summary>
        private void WriteLizenzDaten()
        {
            WriteText("\r");
            MibelixComm aComm = new MibelixComm();
            if ((int)aComm.Error.Code == 999)
            {
                WriteText("; Version: Konnte nicht ermitteln");
                return;
            }

            WriteText("; Lizenzdatei: " + aComm.LicenseFile);
            WriteText("; Version: " + aComm.StatusText);
            UserDaten Nutzer = aComm.User;
            if (Nutzer != null)
            {
                WriteText("; Vorname : >" + Nutzer.Vorname + "<");
                WriteText("; Nachname : >" + Nutzer.Nachname + "<");
                WriteText("; E-Mail : >" + Nutzer.EMail + "<");
                WriteText("; Strasse : >" + Nutzer.Strasse + "<");
                WriteText("; PLZ : >" + Nutzer.PLZ + "<");
                WriteText("; Ort : >" + Nutzer.Ort + "<");
            }
            else
                WriteText("; User: Null");

        }

        /// <summary>
        /// Writes one line with the OS name, service pack and version, a line with the bitness,
        /// then the DPI scale factor.
        /// </summary>
        private void WriteComputerInfo()
        {
            try
            {
                string sText = "\r\n; ";

                sText += clsVersion.Name + " ";
                sText += clsVersion.ServicePack + ", ";
                sText += "Version: " + clsVersion.VersionString;
                if (Environment.Is64BitOperatingSystem)
                    sText += "\r\n; 64 Bit Betriebssystem\r\n";
                else
                    sText += "\r\n; 32 Bit Betriebssystem\r\n";

                // M11 of TransformToDevice is the horizontal device scale: 1 at 96 DPI and 1.5 at
                // 144 DPI. Without a window, or before one is shown, FromVisual fails and the
                // catch writes the message instead.
                sText += ";DPI: " + PresentationSource.FromVisual(_MainWin).CompositionTarget.TransformToDevice.M11.ToString();
                
                WriteText(sText);

            }
            catch (Exception ex)
            {
                WriteText("WriteComputerInfo: " + ex.Message);
            }
        }

        private void WriteSysInfo()
        {
            string volSerialNumber = "\r; Volume Serialnumber:  ";
            try
            {
                string sPath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.COMMON_WRITE_DIR);
                string vol = System.IO.Path.GetPathRoot(sPath);

                uint serNr, MaxCompLength, FlagsSeial;
                int r = 0;
                StringBuilder VolLabel = new StringBuilder(256);
                StringBuilder FylSysName = new StringBuilder(256);

                if (GetVolumeInformation(vol, VolLabel, 256, out serNr, out MaxCompLength, out FlagsSeial, FylSysName, 256))
                {
                    if (serNr > 0x7FFFFFFF)
                    {
                        r = (int)serNr;
                        volSerialNumber += " Dezimal: " + r.ToString();
                    }
                    else
                        volSerialNumber += " Dezimal: " + serNr.ToString();

                }

                if (serNr > 0x7FFFFFFF)
                {
                    string hd = Math.Abs(r).ToString("X");

                    volSerialNumber += " HEX: " + hd + "\r\n";
                }
                else
                {
                    if (vol.EndsWith(":\\"))
                        vol = vol.Substring(0, 1);

                    ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + vol + ":\"");
                    disk.Get();

                    volSerialNumber += " HEX: " + disk["VolumeSerialNumber"].ToString() + "\r\n";
                }
                WriteText(volSerialNumber);
            }
            catch (Exception ex)
            {
                WriteText(volSerialNumber);
                WriteText("WriteSysInfo: " + ex.Message);
            }
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = false)]
        static extern int GetPrivateProfileString(string Section, string Key, string Default, System.Text.StringBuilder RetVal, int Size, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = false)]
        static extern bool GetProductInfo(long dwOSMajorVersion, long dwOSMinorVersion, long dwSpMajorVersion, long dwSpMinorVersion, long pdwReturnedProductType);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern bool GetVolumeInformation(string Volume, StringBuilder VolumeName, uint VolumeNameSize,
        out uint SerialNumber, out uint SerialNumberLength, out uint flags, StringBuilder fs, uint fs_size);


        /// <summary>
        /// Probes the .NET Framework setup keys from newest to oldest; each probe writes one line
        /// whether or not the version is found.
        /// </summary>
        private void WriteDotNetInfo()
        {
            try
            {
                CheckDotNetVersion("DotNet 4.5 Full", "v4\\Full", "Install", "Version");
                CheckDotNetVersion("DotNet 4.5 Client", "v4\\Client", "Install", "Version");

                CheckDotNetVersion("DotNet 4.0 Full", "v4.0\\Full", "Install", "Version");
                CheckDotNetVersion("DotNet 4.0 Client", "v4.0\\Client", "Install", "Version");

                CheckDotNetVersion("DotNet 3.5", "v3.5", "Install", "Version");
                CheckDotNetVersion("DotNet 3.0", "v3.0", "Install", "Version");
                CheckDotNetVersion("DotNet 2.0", "v2.0.50727", "Install", "Version");
            }
            catch (Exception ex)
            {
                WriteText("WriteDotNetInfo Fehler: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the Install value under NDP\sNet first, and reads the Version value only if
        /// Install exists. This gives three outcomes: found with a version, key present without a
        /// version, or not installed. Registry.GetValue returns null when the key or value is
        /// missing.
        /// </summary>
        private void CheckDotNetVersion(string sInfo, string sNet, string sInstall, string sVersion)
        {
            string s = "";

            object dotNet45Version = Registry.GetValue(
            "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\" + sNet, sInstall, null);

            if (dotNet45Version != null)
            {
                // The cast assumes Version is stored as a string value.
                s = (string)Registry.GetValue(
                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\" + sNet, sVersion, null);
                if (s != null && s.Trim() != "")
                    WriteText(sInfo + " gefunden: Version " + s);
                else
                    WriteText("Kein " + sInfo + " gefunden");
            }
            else
                WriteText(sInfo + " nicht installiert");
        }

        /// <summary>
        /// Writes the current culture name, number separators and date patterns. Today's date is
        /// shown in long and short form next to the patterns, so their effect can be seen.
        /// </summary>
        private void WriteRegionInfo()
        { 
            try
            {
                Log("Write Regioninfo");
                // "\r\n" padded to 110 characters gives a line break followed by 108 dashes; this
                // separator is used between all sections.
                WriteText("\r\n".PadRight(110, '-'));
                WriteText(";---Ländereinstellungen---");

                string s = CultureInfo.CurrentCulture.ToString();
                WriteText("Land: " + s);
                s = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                WriteText("Dezimal Trennzeichen: " + s);
                s = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
                WriteText("Tausender Trennzeichen: " + s);
                s = CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                WriteText("\r\nFullDateTimePattern: " + s + " ( " + DateTime.Now.ToLongDateString() + " )");
                s = CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern;
                WriteText("LongDatePattern: " + s);
                s = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                WriteText("ShortDatePattern: " + s + " ( " + DateTime.Now.ToShortDateString() + " )");
                s = CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern;
                WriteText("MonthDayPattern: " + s);
                s = CultureInfo.CurrentCulture.DateTimeFormat.YearMonthPattern;
                WriteText("YearMonthPattern: " + s);
      
            }
            catch (Exception ex)
            {
                WriteText("Ländereinstellungen Fehler: " + ex.Message);
            }
        }


        /// <summary>
        /// Lists every file under the program folder recursively, up to the MAX_FILES limit.
        /// </summary>
        private void CheckSyleNoFiles()
        {
            try
            {
                anzFiles = 0;
                Log("Check SyleNoFiles");
                WriteText("\r\n".PadRight(110, '-'));
                if (clsPaths.msHbPath != "")
                    DirSearch(clsPaths.msHbPath, true);
            }
            catch (Exception ex)
            {
                WriteText("CheckSyleNoFiles Fehler: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one info line per file, with files sorted by path. When bFiles is true, the files
        /// directly in sDir are listed first. Each subdirectory is then listed here and recursed
        /// with bFiles false, because its own files have already been written.
        /// </summary>
        private void DirSearch(string sDir, bool bFiles = false)
        {
            try
            {
                if (bFiles)
                {
                    WriteText(Environment.NewLine + sDir);

                    var files = Directory.GetFiles(sDir)
                                         .OrderBy(f => f);

                    foreach (var f in files)
                    {
                        WriteFileInfo(f);
                        anzFiles++;
                    }
                }

                // The limit is checked only after a whole directory's files have been written. The
                // total can therefore exceed MAX_FILES by up to one directory per recursion level
                // before listing stops.
                if (anzFiles > MAX_FILES)
                    return;
                var directories = Directory.GetDirectories(sDir)
                                            .OrderBy(d => d);

                foreach (var d in directories)
                {
                    WriteText(Environment.NewLine + d);
                    var files = Directory.GetFiles(d)
                                         .OrderBy(f => f);
                    foreach (var f in files)
                    {
                        WriteFileInfo(f);
                        anzFiles++;
                    }
                    if (anzFiles > MAX_FILES)
                    {
                        break;
                    }
                    // The recursion shares the anzFiles counter, so the limit covers the whole
                    // tree.
                    DirSearch(d, false);
                }
            }
            catch (Exception ex)
            {
                // An error, such as a folder that cannot be read, ends the listing at this level
                // only; enclosing levels continue with their next directory.
                WriteText("DirSearch Fehler: " + ex.Message);
            }
        }

        /// <summary>
        /// Looks up a fixed list of libraries and controls in the 32-bit system folder and writes
        /// each one's file info or a not-found line.
        /// </summary>
        private void CheckSystemFiles()
        {
            try
            {
                Log("Check SystemFiles");
                WriteText("\r\n".PadRight(110, '-'));
                string sDir = GetSystemDirectory();
                if (sDir == "")
                {
                    WriteText("System-Pfad nicht gefunden");
                    return;
                }
                // CheckSysFile joins folder and name directly, so the separator is added here.
                sDir += "\\";
                WriteText("System-Pfad: " + sDir);
                CheckSysFile(sDir, "CmDlgDE.dll");
                CheckSysFile(sDir, "comctl32.dll");
                CheckSysFile(sDir, "comdlg32.ocx");
                CheckSysFile(sDir, "Libeay32.dll");
                CheckSysFile(sDir, "mfc42.dll");
                CheckSysFile(sDir, "MSCHRT20.ocx");
                CheckSysFile(sDir, "mscomct2.ocx");
                CheckSysFile(sDir, "mscomctl.ocx");
                CheckSysFile(sDir, "msvcrt.dll");
                CheckSysFile(sDir, "RICHED32.DLL");
                CheckSysFile(sDir, "rsct_ot.ocx");
                CheckSysFile(sDir, "ssleay32.dll");
            }
            catch (Exception ex)
            {
                WriteText("CheckSystemFiles Fehler: " + ex.Message);
            }
        }

        private void CheckSysFile(string sPath, string sFile)
        {
            if (File.Exists(sPath + sFile))
                WriteFileInfo(sPath + sFile);
            else
                WriteText(sFile.PadRight(50) + " nicht gefunden");
        }

        /// <summary>
        /// Looks for files that Windows file virtualization redirected into VirtualStore under
        /// local application data, for both the program root and the database folder. A path with a
        /// drive letter loses the letter, colon and backslash: "C:\Programs\App" maps to
        /// VirtualStore\Programs\App.
        /// </summary>
        private void CheckVirtualStore()
        {
            try
            {
                Log("Check VirtualStore");
                WriteText("\r\n".PadRight(110, '-'));
                string sDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // A root without a colon, such as the literal "USB", is appended unchanged.
                int iPos = clsPaths.msRootPath.IndexOf(':');
                if (iPos > -1)
                    sDir = sDir + "\\VirtualStore\\" + clsPaths.msRootPath.Substring(iPos + 2);
                else
                    sDir = sDir + "\\VirtualStore\\" + clsPaths.msRootPath;

                if (!Directory.Exists(sDir))
                    WriteText("; VirtualStore-Pfad: " + sDir + " nicht gefunden");
                else
                {
                    anzFiles = 0;
                    WriteText("; VirtualStore-Pfad: " + sDir);
                    DirSearch(sDir, true);
                    WriteText("; End VirtualStore");
                }

                sDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // mDBPath comes from WriteDatenbankInfo; if it is still empty, the path ends at
                // the VirtualStore folder itself.
                iPos = mDBPath.IndexOf(':');
                if (iPos > -1)
                    sDir = sDir + "\\VirtualStore\\" + mDBPath.Substring(iPos + 2);
                else
                    sDir = sDir + "\\VirtualStore\\" + mDBPath;

                if (!Directory.Exists(sDir))
                    WriteText("; VirtualStore-DB-Pfad: " + sDir + " nicht gefunden");
                else
                {
                    anzFiles = 0;
                    WriteText("; VirtualStore-DB-Pfad: " + sDir);
                    DirSearch(sDir, true);
                    WriteText("; End VirtualStore");
                }
            }
            catch (Exception ex)
            {
                WriteText("CheckVirtualStore Fehler: " + ex.Message);
            }
        }

        /// <summary>
        /// Full recursive listing of the current user's data folder, with its own file limit.
        /// </summary>
        private void CheckCurrentUserFiles()
        {
            try
            {
                anzFiles = 0;
                Log("Check CurrentUserFiles");
                WriteText("\r\n".PadRight(110, '-'));
                WriteText("; Current User " + clsPaths.msPathCurUser);
                WriteText("");
                DirSearch(clsPaths.msPathCurUser, true);
            }
            catch (Exception ex)
            {
                WriteText("CheckCurrentUserFiles Fehler: " + ex.Message);
            }
        }
        /// <summary>
        /// DirSearch is called with bFiles false, so files directly in mDBPath are not written,
        /// only those in its subdirectories. If mDBPath is empty, GetDirectories throws and
        /// DirSearch writes its error line.
        /// </summary>
        private void CheckDBPathFiles()
        {
            try
            {
                anzFiles = 0;
                Log("Check DBPathFiles");
                WriteText("\r\n".PadRight(110, '-'));
                WriteText("; DB-Pfad " + mDBPath);
                WriteText("");
                DirSearch(mDBPath);
            }
            catch (Exception ex)
            {
                WriteText("CheckDBPathFiles Fehler: " + ex.Message);
            }
        }

        /// <summary>
        /// Full recursive listing of the all-users folder, with its own file limit.
        /// </summary>
        private void CheckAllUserFiles()
        {
            try
            {
                anzFiles = 0;
                Log("Check AllUserFiles");
                WriteText("\r\n".PadRight(110, '-'));
                WriteText("; Allgemeine Einstellungen " + clsPaths.msPathAllUsers);
                WriteText("");
                DirSearch(clsPaths.msPathAllUsers, true);

            }
            catch (Exception ex)
            {
                WriteText("CheckAllUserFiles Fehler: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the user database and writes one block per user row with the user type, database
        /// and options file. The first row's database folder is kept in mDBPath for later sections.
        /// </summary>
        private void WriteDatenbankInfo()
        {
            string sFile = "";
            bool bOption = false;   //nur die DB Option, nicht von den Einzelnen Usern 
            try
            {
                Log("Write Benutzerinfo");
                WriteText("\r\n".PadRight(110, '-'));
                WriteText(";---Datenbankinfo---");

                Connection conn = new Connection();
                sFile = MibelixOption.GetSetting(MibelixOption.mibelixSettings.USER_DB_PATH);

                // The USER_DB_PATH setting is used directly as a prefix for the file name, so it
                // must end with a separator.
                if (OpenUserDB(ref conn, sFile + USERDB9))
                {
                    RecordSet rs = new RecordSet("SELECT * FROM UserDaten ORDER BY UserId",conn);
                    if (rs.State() != RecordSet.adStateOpen)
                    {
                        WriteText("Konnte Benutzerdaten nicht öffnen: " + sFile + USERDB9);
                        return;
                    }
                    // EOF right after the query means the table is empty, and the section ends
                    // there.
                    if (!rs.EOF)
                    {
                        //Benutzer gefunden
                        WriteText("UserDaten geöffnet und gelesen: ");
                        rs.MoveFirst();
                    }
                    else
                    {
                        WriteText("Keine Benutzerdaten gefunden: " + sFile + USERDB9);
                        return;
                    }
                    string sUser = "";
                    string sPath = "";
                    string sOption = "";

                    int iUserID = 0;
                    int iLen = 0;

                    // UserDB geöffnet und eingelesen
                    while (!rs.EOF)
                    {
                        // This first pass only measures the longest Pfad value, so the database
                        // column can be aligned in the second pass.
                        sPath = rs.GetValue("Pfad");
                        if (sPath.Length > iLen)
                            iLen = sPath.Length;
                        rs.MoveNext();
                    }

                    rs.MoveFirst();
                    // Five extra spaces separate the longest path from its file info; if the
                    // longest path has 40 characters, every path is padded to 45.
                    iLen += 5;
                    while (!rs.EOF)
                    {
                        bOption = false;
                        // Tabs are removed from the name so they do not shift the columns.
                        sUser = rs.GetValue("Name").Replace("\t","");
                        sPath = rs.GetValue("Pfad");
                        sOption = rs.GetValue("INIDatei");
                        iUserID = rs.GetLong("UserID");
                        // Unknown type values are written with their number rather than skipped.
                        switch (rs.GetLong("BenutzerTyp"))
                        {
                            case BENUTZERTYP_ADMIN:
                                WriteText("Benutzer: " + sUser + " ( " + iUserID.ToString() + " ) Admin");
                                break;
                            case BENUTZERTYP_EINGESCHR:
                                WriteText("Benutzer: " + sUser + " ( " + iUserID.ToString() + " )  eingeschränkt ");
                                break;
                            case BENUTZERTYP_OPEN_DB:
                                WriteText("Benutzer: " + sUser + " ( " + iUserID.ToString() + " ) OPEN_DB ");
                                bOption = true;
                                break;
                            default:
                                WriteText("Benutzer: " + sUser + " ( " + iUserID.ToString() + " ) Unbekannte Typ: " + rs.GetLong("BenutzerTyp").ToString());
                                break;
                        }

                        WriteText("- Datenbank: " + sPath.PadRight(iLen) + GetDBInfo(sPath));
                        // A path containing ".alfsql" after its first character is parsed by
                        // GetSQLServerInfo as an XML server description, and the server details
                        // are written below it.
                        if (sPath.IndexOf(".alfsql") > 0)
                            WriteText(GetSQLServerInfo(sPath));
                        WriteText("- Optionen-Datei: " + sOption.PadRight(70) + GetDBInfo(sOption, false));
                        lOptFiles.Add(sOption);
                        
                        // Rows are ordered by UserId and only an empty mDBPath is filled, so the
                        // lowest UserId's database folder is the one listed later.
                        if (mDBPath == "")
                            mDBPath = Path.GetDirectoryName(sPath);

                        // For OPEN_DB users, the users stored inside that user's own database are
                        // listed as well.
                        if (bOption)
                            ReadUsersFromDB(rs , clsPaths.msHbPath);

                        rs.MoveNext();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteText("WriteDatenbankInfo: " + sFile + USERDB9);
                WriteText("WriteDatenbankInfo Fehler: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the current row of rs without moving it, then opens that row's own database. The
        /// admin name comes from the first row of Optionen. Each row of Benutzer gives a user whose
        /// options file is named after the user with extension .aop9, in the folder of the row's
        /// IniDatei. A user counts as active only when the row's Aktiv is set and the name equals
        /// the trimmed Name of the row.
        /// </summary>
        private void ReadUsersFromDB(RecordSet rs , string root)
        {
            Log("ReadUsersFromDB");
            int iuid = rs.GetLong("UserID");
            string sName = rs.GetValue("Name").Trim();
            string sPath = MibelixOption.GetFullPath(root, rs.GetValue("Pfad"));
            bool bAktiv = rs.GetBool("Aktiv");
            string sIni = MibelixOption.GetFullPath(root, rs.GetValue("IniDatei"));

            Connection connection = clsSecure.OpenConnection(sPath);
            // If the database cannot be opened, nothing is written for its users.
            if (connection != null)
            {
                bool bAct;

                using (var recordSet = new RecordSet("SELECT * FROM Optionen", connection))
                {
                    string sAdmin = recordSet.GetValue("Benutzer");
                    bAct = bAktiv && (sAdmin == sName);
                    WriteText("\tAdminname: " + sAdmin + (bAct ? " - Aktiv" : " - nicht Aktiv"));
                }

                using (var recordSet = new RecordSet("SELECT * FROM Benutzer", connection))
                    while (recordSet.EOF == false)
                    {
                        string sUserName = recordSet.GetValue("Name");
                        WriteText("\tBenutzername: " + sUserName);
                        bAct = bAktiv && (sUserName == sName);
                    
                        string sIniFile = Path.GetDirectoryName(sIni) + "\\" + sUserName + ".aop9";
                        WriteText("\t- Optionendatei " + sIniFile);
                        WriteText("\t- Aktiv: " + bAct.ToString());

                        recordSet.MoveNext();
                    }
            }
        }

        /// <summary>
        /// Returns the size in whole kB (bytes divided by 1000, so 2,345,678 bytes gives "2345
        /// kB"), the last write time in German format, and the attributes, separated by padding.
        /// bDB only changes the wording when the file is missing.
        /// </summary>
        private string GetDBInfo(string sDB , bool bDB = true)
        {
            if (File.Exists(sDB))
            {
                FileInfo fi = new FileInfo(sDB);
                string s = (fi.Length / 1000).ToString() + " kB";
                s = s.PadRight(20);
                s += fi.LastWriteTime.ToString(CultureInfo.CreateSpecificCulture("de-DE"));
                s += "".PadLeft(20);
                s += GetAttributeAsString(sDB);
                return s.Trim();
            }
            else 
            {
                if(bDB)
                    return "Datenbank existiert nicht";
                return "Datei existiert nicht";
            }
        }

        /// <summary>
        /// Parses the server description file. The root must be named dbserverproperties in any
        /// letter case, and the first child of its first child holds the Server, Database and
        /// IntegratedSecurity elements. Any IntegratedSecurity text other than "0" means Windows
        /// authentication. Returns three lines for the report.
        /// </summary>
        private string GetSQLServerInfo(string sDB)
        {
            if (File.Exists(sDB))
            {
                string sInfo = "";
                string s1 = "";
                string Server = "";
                string Database = "";
                bool isIntegratedSecurity = false;

                XmlDocument xdoc = new XmlDocument();
                // With no resolver, external resources referenced in the file are not loaded
                // during parsing.
                xdoc.XmlResolver = null;
                xdoc.Load(sDB);
                XmlNode NodeRoot = xdoc.DocumentElement;
                if (NodeRoot.Name.ToLower() != "dbserverproperties")
                    return "Die Datei >" + sDB + "< ist keine gültige MIBELIX-SyleNo-Datei";

                XmlNode NodeCon = NodeRoot.ChildNodes[0];
                NodeCon = NodeCon.ChildNodes[0];
                string sConn = NodeCon.Attributes.Item(0).Value;

                foreach (XmlNode DataNode in NodeCon.ChildNodes)
                {
                    switch (DataNode.LocalName)
                    {
                        case "Server":
                            Server = DataNode.InnerText.Trim();
                            s1 = Server;
                            if (!(Server.IndexOf(",") == -1))
                                s1 = Server.Substring(0, Server.IndexOf(","));
                            break;
                        case "Database":
                            Database = DataNode.InnerText.Trim();
                            break;
                        case "IntegratedSecurity":
                            isIntegratedSecurity = DataNode.InnerText.Trim() != "0";
                            break;
                        default:
                            break;
                    }
                }


                sInfo =  "   - SQL-Server: " + Server + Environment.NewLine;
                sInfo += "   - Datenbank: " + Database + Environment.NewLine;
                sInfo += isIntegratedSecurity ? "   - Windows Authentifizierung" : "   - SQL-Server Authentifizierung";
                return sInfo;
            }
            else
                return "Datenbank existiert nicht";
        }

        private void CheckOptionen()
        {
            try
            {
                WriteText("\r\n".PadRight(110, '-'));
                WriteText(";---Optionen-Datei.ini---");

                foreach (string s in lOptFiles)
                {
                    AddLog(Path.GetFileName(s), Path.GetDirectoryName(s)+ "\\",0);
                }
            }
            catch (Exception ex)
            {
                WriteText("CheckOptionen Fehler: " + ex.Message);
            }
        }


        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        public static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner,
                                          [System.Runtime.InteropServices.Out]StringBuilder lpszPath,
                                          int nFolder, bool fCreate);




        /// <summary>
        /// Fills a MAX_PATH buffer with the 32-bit system folder path; CheckSystemFiles treats an
        /// empty result as not found.
        /// </summary>
        string GetSystemDirectory()
        {
            StringBuilder systemFolder = new StringBuilder(260);  //MAX_PATH
            SHGetSpecialFolderPath(IntPtr.Zero, systemFolder, 0x0029, false); //CSIDL_SYSTEMX86

            return systemFolder.ToString();
        }

        /// <summary>
        /// Writes one line per file: name padded to 50, last write time in German format, size in
        /// bytes right-aligned to 10, product version right-aligned to 20 when the file has one,
        /// then attributes. Trim only removes outer whitespace.
        /// </summary>
        private void WriteFileInfo(string sFile)
        {
            FileInfo fi = new FileInfo(sFile);
            string s = fi.Name.PadRight(50);
            s+= fi.LastWriteTime.ToString(CultureInfo.CreateSpecificCulture("de-DE"));
            s += fi.Length.ToString().PadLeft(10);

            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(sFile);
            if (fileVersion.ProductVersion != null)
                s += fileVersion.ProductVersion.PadLeft(20);
            
            s += "".PadLeft(20);
            s += GetAttributeAsString(sFile);

            WriteText(s.Trim());
        }

        private string GetAttribute(string sFile)
        {
            //result should match the values returned by CMD attrib
            var attributes = File.GetAttributes(Path.GetDirectoryName(sFile));

            return attributes.ToString();
        }

        /// <summary>
        /// Builds a list of the set attributes, each followed by a comma except Temporary; ReadOnly
        /// plus Hidden gives "Schreibgeschützt,Versteckt,". No set flags give an empty string.
        /// </summary>
        private string GetAttributeAsString(string sFile)
        {
            var attributes = File.GetAttributes(sFile);
            string retVal = "";

            if ((attributes & FileAttributes.Normal) == FileAttributes.Normal )
                retVal = "Normal,";

            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                retVal += "Schreibgeschützt,";

            if ((attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                retVal += "Versteckt,";

            if ((attributes & FileAttributes.System) == FileAttributes.System)
                retVal += "Systemdatei,";

            if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                retVal += "Verzeichnis,";

            if ((attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                retVal += "Compressed,";

            if ((attributes & FileAttributes.Device) == FileAttributes.Device)
                retVal += "Device,";

            if ((attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted)
                retVal += "Encrypted,";

            if ((attributes & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed)
                retVal += "NotContentIndexed,";

            if ((attributes & FileAttributes.Offline) == FileAttributes.Offline)
                retVal += "Offline,";

            if ((attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                retVal += "ReparsePoint,";

            if ((attributes & FileAttributes.SparseFile) == FileAttributes.SparseFile)
                retVal += "SparseFile,";

            if ((attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
                retVal += "Temporary";

            return retVal;
        }

        /// <summary>
        /// Closes any open connection passed in, then replaces conn with one from
        /// clsSecure.OpenUserDb; ref lets the caller receive the new connection. Returns true only
        /// if the file exists and the new connection's state is above zero. Errors go into the
        /// report and return false.
        /// </summary>
        private bool OpenUserDB(ref Connection conn, string dbFile)
        {
            try
            {
                // Errors while closing are ignored because the connection is replaced anyway.
                if (conn.State() > 0)
                    conn.Close();
            }
            catch
            {
                //No Error needed
            }

            Log("OpenUserDb: " + dbFile);
            WriteText("OpenUserDb: " + dbFile);
            if (!File.Exists(dbFile))
            {
                WriteText("Datei exitiert nicht.");
                return false;
            }

            try
            {
                conn = clsSecure.OpenUserDb(dbFile);

                if (conn.State() > 0)
                {
                    WriteText("UserDB offen");
                    return true;
                }

                WriteText("Konnte UserDB nicht öffen");
                return false;
            }
            catch (Exception ex)
            {
                WriteText("OpenUserDb: Fehler: " + ex.Message);
                Log("OpenUserDb: Fehler: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds the reminder files from the current user folder, then the same three files again
        /// from the folder in the Remind registry value, if one exists.
        /// </summary>
        private void AddReminderLogs()
        {
            AddLog("Remind.dat", clsPaths.msPathCurUser,1);
            AddLog("Remind.log", clsPaths.msPathCurUser, 1);
            AddLog("Remind.ini", clsPaths.msPathCurUser, 1);

            string sPath = HKLM_GetString(@"\SOFTWARE\MIBELIX AG\MIBELIX-SyleNo9\Path", "Remind");
            if (sPath != "")
            {
                AddLog("Remind.dat", sPath, 1);
                AddLog("Remind.ini", sPath, 1);
                AddLog("Remind.log", sPath, 1);
            }
            else
            {
                WriteText("\r\n".PadRight(110, '-'));
                WriteText(Environment.NewLine + "Reminder Registry-Eintrag nicht gefunden");
            }
        }

        /// <summary>
        /// Appends a separator, the full path and the whole content of the file to the report, or a
        /// not-found line. An iEnc of 0 reads with the system default encoding; any other value
        /// reads as UTF-8. A missing trailing backslash is added to sPath first; an empty sPath
        /// makes Substring throw, and the catch writes the path and message instead.
        /// </summary>
        private void AddLog(string sFile, string sPath, int iEnc = 0)
        {
            // Set before the try so the catch can name the file even if path normalization fails.
            string sTemp = sPath + sFile;
            try
            {
                if (sPath.Substring(sPath.Length - 1) != "\\")
                    sPath += "\\";
                sTemp = sPath + sFile;

                Log("Add " + sTemp);
                WriteText("\r\n".PadRight(110, '-'));
                if (File.Exists(sTemp))
                {
                    StreamReader sReader;
                    if (iEnc == 0)
                        sReader = new StreamReader(sTemp, Encoding.Default);
                    else
                        sReader = new StreamReader(sTemp, Encoding.UTF8);

                    if (sReader != null)
                    using (sReader)
                    {
                        WriteText(Environment.NewLine + sTemp);

                        // mLength and bLastBytes come from AddChipcardLog. For a file of 800000
                        // bytes, reading starts at byte 300000, so the last 500000 bytes are
                        // written. DiscardBufferedData drops anything the reader buffered before
                        // the jump.
                        if (bLastBytes)
                        {
                            sReader.DiscardBufferedData();
                            sReader.BaseStream.Seek(mLength - (int)Show_Log_Bytes, SeekOrigin.Begin);
                            sReader.BaseStream.Position = mLength - (int)Show_Log_Bytes;
                        }
                        
                        WriteText(sReader.ReadToEnd());
                    }
                    else
                        WriteText(Environment.NewLine + sTemp + " nicht gefunden");
                }
                else
                    WriteText(Environment.NewLine + sTemp + " nicht gefunden");
            }
            catch (Exception ex)
            {
                WriteText("\r\n".PadRight(110, '-'));
                WriteText(Environment.NewLine + "AddLog: " + sTemp + " Catch");
                WriteText(Environment.NewLine + ex.Message);
            }

        }

        /// <summary>
        /// Adds CTAPI.log and Chipcard.log from the current user folder if they exist. Before each
        /// file, its length is stored and bLastBytes is set when that length exceeds
        /// Show_Log_Bytes, so AddLog copies only the tail. Both files are read with the system
        /// default encoding.
        /// </summary>
        private void AddChipcardLog()
        {
            string sFile = clsPaths.msPathCurUser;
            if (sFile.Substring(sFile.Length - 1) != "\\")
                sFile += "\\";
            string sTemp = sFile + "CTAPI.log";
            if (File.Exists(sTemp))
            {
                FileInfo fi = new FileInfo(sTemp);
                mLength = fi.Length;
                bLastBytes = mLength > Show_Log_Bytes;
                AddLog("CTAPI.log", clsPaths.msPathCurUser, 0);
            }

            sTemp = sFile + "Chipcard.log";
            if (File.Exists(sTemp))
            {
                FileInfo fi = new FileInfo(sTemp);
                mLength = fi.Length;
                bLastBytes = mLength > Show_Log_Bytes;
                AddLog("Chipcard.log", clsPaths.msPathCurUser,0);
            }
            // Reset so later AddLog calls read whole files again.
            bLastBytes = false;
        }

        private void Log(string sText)
        {
        }

        /// <summary>
        /// Every report line passes through here. Each call adds exactly one newline, so a text
        /// that already ends in a newline produces an empty line.
        /// </summary>
        private void WriteText(string sText)
        {
            sCheckText = sCheckText + sText + Environment.NewLine;
        }

        /// <summary>
        /// pcnt is a percentage from 0 to 100; with no progress window it is ignored.
        /// </summary>
        void ShowProgress(double pcnt)
        {
            if (prg != null)
                prg.Progress = pcnt;
        }
    }
}

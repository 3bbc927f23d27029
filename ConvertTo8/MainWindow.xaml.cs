/*
 * Converts the user data of an older installation (version 7 or 8, found in the registry or picked
 * as a USB folder) into the folders of the running version 9. The constructor probes installations
 * with GetSyleNoPaths, which fills SyleNo9 as the target and the combo box with sources, and then
 * sets the working directory to the version-9 root. cmdStart_Click picks a source and hands it to
 * DoConvert. DoConvert rebuilds the version-9 user database from a template, copies each user's
 * database and options file, and then copies rates, bank parameters, keys, licence and layout
 * files. Options files older than version 8 are translated key by key through ConvertIniDatei and
 * its helpers. Progress goes to txtOut and the log through Out.
 */
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;
using Mibelix.Syleno.Serialize;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ConvertTo8
{
   public partial class MainWindow : Window
   {
      /// <summary>
      /// File names of the rates database in an AllUser folder; ConvertKurse copies whichever
      /// matches the source version to Kurse.ai9.
      /// </summary>
      const string KURSE_DB_7 = "Kurse.ai7";
      const string KURSE_DB_8 = "Kurse.ai8";

      /// <summary>
      /// Target installation. It is a struct, so it is filled through ref parameters, and
      /// cmdPfade_Click can change its user paths before DoConvert reads them.
      /// </summary>
      private SyleNoTyp SyleNo9;

      /// <summary>
      /// Only the exact string "USBLokal" selects FromLocal mode; any other value, null included,
      /// runs the normal registry probe.
      /// </summary>
      public MainWindow(string param)
      {
         // Exceptions raised later on this window's dispatcher are shown by
         // OnDispatcherUnhandledException and marked handled, so they do not end the application.
         this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;
         InitializeComponent();
         // The log is cleared on every start, so it holds only the current run.
         Log.ClearLog();
         Log.DoLog("CurrentDir: " + Directory.GetCurrentDirectory());
         if (param == "USBLokal")
         {
            Modus = eMode.FromLocal;
            Log.DoLog("USB FromLocal");
            // In FromLocal mode the first call fills SyleNo9 from the settings of this running
            // version 9, and the second reads the registry "Local" path of a USB-rooted
            // installation 9 and adds it to the version list as the source.
            GetSyleNoPaths(9, false);
            // With USBFromLocal set, the version-9 branch in GetSyleNoPaths is skipped, so the
            // single combo entry has Version 9. DoConvert then copies its options file unchanged,
            // and ConvertLicenseFile copies its licence.
            GetSyleNoPaths(9, true);
         }
         else
         {
            // Versions are probed from 9 down to 5; the first call (9) only fills SyleNo9 and never
            // adds to the list, so the combo box lists older installations newest first and
            // SelectedIndex 0 is the newest one found.
            for (int i = 9; i > 4; i--)
            {
               // GetSyleNoPaths catches its own errors, so a failing version shows a message and
               // the loop still probes the remaining ones.
               GetSyleNoPaths(i, false);
            }
         }
         // SyleNo9 is a struct assigned only inside GetSyleNoPaths for version 9 without
         // USBFromLocal; both branches above make that call, so RootPath is set here unless
         // GetSettings9 threw.
         Log.DoLog("SyleNo9.RootPath: " + SyleNo9.RootPath);
         // Any relative file path used after this point resolves against the version-9 root
         // instead of the start folder.
         Directory.SetCurrentDirectory(SyleNo9.RootPath);
         Log.DoLog("CurrentDir: " + Directory.GetCurrentDirectory());
         // If no older installation was found, only the USB route is left: the combo box and the
         // standard option are disabled and USB is preselected, so Start always opens the folder
         // dialog.
         if (cboVersion.Items.Count > 0)
         {
            cboVersion.SelectedIndex = 0;
            optStandard.IsChecked = true;
         }
         else
         {
            cboVersion.IsEnabled = false;
            optStandard.IsEnabled = false;
            optUSB.IsChecked = true;
         }
         Log.DoLog("Load Image");
         BitmapImage Image = new BitmapImage();
         Image.BeginInit();
         // The background image URI is read from the program settings.
         Image.UriSource = new Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.MibelixSettingBackgroundImage));
         Image.EndInit();
         imgBack.Source = Image;
         imgBack.Stretch = System.Windows.Media.Stretch.Fill;
         Log.DoLog("Image loaded");
         lblTitel.Text = "Herzlich Willkommen zu " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.MibelixSettingProgram);
         tbPfade.Text = "Bei Bedarf können Sie die Pfade, in denen die Einstellungen von Version " + 9.ToString() + " gespeichert werden, vor der Konvertierung anpassen:";
         // USB builds and FromLocal mode keep the settings on the stick in SyleNo9.CurUser, so the
         // path dialog button is hidden.
         if (MibelixOption.IsUSBVersion || Modus == eMode.FromLocal)
         {
            Log.DoLog("Is USB");
            tbPfade.Text = "Die Einstellungen werden auf dem Stick in folgendem Verzeichnis gespeichert:\n" + SyleNo9.CurUser;
            cmdPfade.Visibility = Visibility.Hidden;
            if (Modus == eMode.FromLocal)
            {
               optStandard.Content = "Die Daten werden aus der lokal installierten Version übernommen";
               cboVersion.IsEnabled = false;
            }
         }
      }

      /// <summary>
      /// Normal unless the constructor received "USBLokal"; it only changes labels and enabled
      /// states in the constructor.
      /// </summary>
      private eMode Modus = eMode.Normal;

      /// <summary>
      /// Runs the chosen conversion. Any exception thrown here, including those from the USB
      /// version checks, ends as a plain message box.
      /// </summary>
      private void cmdStart_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            Log.DoLog("Start Click");
            if (optStandard.IsChecked.Value)
            {
               Log.DoLog("Standard-Version");
               var v = (SyleNoTyp)cboVersion.SelectedItem;
               // Registry entries carry versions 5 to 9. Versions 5 and 6 only get the instruction
               // text, while 7 and later go on to DoConvert.
               if (v.Version > 1)
               {
                  if (v.Version < 7)
                  {
                     MessageBox.Show("Eine Konvertierung aus Version " + v.Version.ToString()
                        + " ist leider nicht direkt möglich." + Environment.NewLine + Environment.NewLine
                        + "Bitte installieren Sie MIBELIX-SyleNo 7 und starten Sie diese Version als kostenlose Test-Version." + Environment.NewLine
                        + "Sollte der Testzeitraum durch frühere Tests bereits abgelaufen sein, wenden Sie sich bitte an den Support." + Environment.NewLine + Environment.NewLine
                        + "Version 7 bitte komplett starten - inklusive Login in die Datenbank. Dann wird die Datenbank konvertiert." + Environment.NewLine + Environment.NewLine
                        + "Starten Sie dann bitte nochmal die Konvertierung und übernehmen Sie die Daten aus Version 7.", "Konvertierung");
                     return;
                  }
                  // The window closes only when DoConvert returns true. After a refusal, a cancel
                  // or a failure it stays open.
                  if (DoConvert(v))
                     Close();
               }
            }
            else
            {
               Log.DoLog("USB-Version");
               // A fresh struct that GetPathUSB fills through ref. A value copy would lose the
               // paths it sets.
               SyleNoTyp v = new SyleNoTyp();
               // Returns false when the dialog is cancelled, the folder is missing, or neither
               // version check recognises it.
               if (GetPathUSB(ref v))
               {
                  if (DoConvert(v))
                     Close();
               }
            }
         }
         catch (Exception ex)
         {
            MessageBox.Show(ex.Message);
         }
      }

      /// <summary>
      /// Returns true only after every step has run and the success message was shown. Any
      /// exception is logged with its full trace and returns false, and files already written stay
      /// in place. Order matters: target setting paths first, then the new user database, the
      /// per-user loop, closing both databases, and only then the shared files.
      /// </summary>
      private bool DoConvert(SyleNoTyp Old)
      {
         try
         {
            // A source older than version 7 (a USB folder is not checked before) is refused
            // before anything of version 9 is changed.
            if (Old.Version < 7)
            {
               return false;
            }
            // Default target folder for copied user databases, below the version-9 user folder.
            string userdb = SyleNo9.CurUser + "Daten\\";
            // The input panel is swapped for the progress panel before the work starts. Nothing
            // here switches it back when the method returns false.
            cmdStart.IsEnabled = false;
            spMain.Visibility = Visibility.Collapsed;
            spProgress.Visibility = Visibility.Visible;
            Out("-------------------------");
            Out("Konvertierung starten");
            Out("Daten konvertieren aus Version " + Old.Version.ToString());
            Out("Alte Daten  CurUser = " + Old.CurUser);
            Out("Alte Daten  AllUser = " + Old.AllUser);
            Out("Neue Daten  CurUser = " + SyleNo9.CurUser);
            Out("Neue Daten  AllUser = " + SyleNo9.AllUser);

            // Setting paths must point at the version-9 folders before the user database and
            // option files are written, since later MibelixOption calls resolve against them.
            MibelixOption.SetSettingPaths(SyleNo9.AllUser, SyleNo9.CurUser);
            // An existing version-9 user database means an earlier conversion or start. Answering
            // No stops before any file is touched.
            if (File.Exists(SyleNo9.UserDat))
            {
               Out("UserDat existiert");
               if (MessageBox.Show("Die Benutzer-Datenbank\n" +
                  "" + SyleNo9.UserDat + "\n" +
                  "existiert bereits.\n\n" +
                  "Vermutlich haben Sie bereits konvertiert oder " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.MibelixSettingProgram) + " gestartet.\n\n" +
                  "Soll die Datei überschrieben und die Konvertierung fortgesetzt werden?",
                  "Konvertierung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                  return false;
               // Deleted first because File.Copy without the overwrite flag throws when the target
               // exists.
               File.Delete(SyleNo9.UserDat);
               Out("  neu konvertieren");
            }
            Out("UserDat kopieren: " + SyleNo9.UserDat);
            // The new user database always starts as a copy of the template Userdat9.new from the
            // version-9 fixed-data folder, and the old users are then appended to it.
            File.Copy(SyleNo9.FixDaten + "Userdat9.new", SyleNo9.UserDat);
            Out("Neue UserDat öffnen: " + SyleNo9.UserDat);
            Connection newdb = clsSecure.OpenUserDb(SyleNo9.UserDat);
            RecordSet newuser = new RecordSet("SELECT * FROM UserDaten", newdb);

            Out("Alte UserDat öffnen: " + Old.UserDat);
            Connection olddb = clsSecure.OpenUserDb(Old.UserDat);
            RecordSet olduser = new RecordSet("SELECT * FROM UserDaten", olddb);
            // The cursor starts at the first old user; every pass ends with MoveNext, so each old
            // record produces exactly one new record.
            olduser.MoveFirst();
            Out("Konvertiere Datenbanken");
            if (!Directory.Exists(userdb))
            {
               Out("Erzeuge DB-Pfad " + userdb);
               Directory.CreateDirectory(userdb);
            }
            Out("  Pfad für Datenbanken: " + userdb);
            int cnt = 0;
            while (!olduser.EOF)
            {
               cnt++;
               Out("  Benutzer # " + cnt.ToString());
               // The user id is carried over unchanged into the new record.
               int userId = olduser.GetLong("UserId");
               string name = "";
               bool restricted = false;
               if (Old.Version < 7)
               {
                  name = abCrypt.DeCrypt(olduser.GetValue("Name"), true);
                  if (name.StartsWith("\t"))
                  {
                     restricted = true;
                     name = name.Remove(0, 1);
                  }
               }
               else
               {
                  // From version 7 on, the name is stored in plain text, and Benutzertyp 1 marks a
                  // restricted user. The new record gets 1 or 0 from that flag.
                  name = olduser.GetValue("Name");
                  if (olduser.GetLong("Benutzertyp") == 1)
                  {
                     restricted = true;
                  }
               }
               if (restricted)
               {
                  Out("  Eingeschränkter Benutzer " + name);
               }
               else
               {
                  Out("  Benutzer " + name);
               }
               string dbOld = "";
               if (Old.Version < 7)
                  dbOld = abCrypt.DeCrypt(olduser.GetValue("Pfad"), true);
               else
                  dbOld = olduser.GetValue("Pfad");
               // A stored relative database path is resolved against the old installation root.
               dbOld = MibelixOption.GetFullPath(Old.RootPath, dbOld);
               Out("    DbOld=" + dbOld);
               string dbNew = "";
               // Only a database that exists is copied. A missing one is logged, and the record
               // keeps pointing at the old path.
               if (File.Exists(dbOld))
               {
                  // Only the extension is renamed. For example "Meier.alfdb8" becomes
                  // "Meier.alfdb9" and "Meier.alfsql7" becomes "Meier.alfsql9"; any other
                  // extension keeps the file name as it is. The checks are case-sensitive.
                  string dbNewFile = Path.GetFileName(dbOld);
                  if (dbNewFile.EndsWith(".alfdb7"))
                  {
                     dbNewFile = Path.GetFileNameWithoutExtension(dbNewFile) + ".alfdb9";
                  }
                  else if (dbNewFile.EndsWith(".alfsql7"))
                  {
                     dbNewFile = Path.GetFileNameWithoutExtension(dbNewFile) + ".alfsql9";
                  }
                  else if (dbNewFile.EndsWith(".alfdb8"))
                  {
                     dbNewFile = Path.GetFileNameWithoutExtension(dbNewFile) + ".alfdb9";
                  }
                  else if (dbNewFile.EndsWith(".alfsql8"))
                  {
                     dbNewFile = Path.GetFileNameWithoutExtension(dbNewFile) + ".alfsql9";
                  }
                  string root = Directory.GetDirectoryRoot(dbOld);
                  Out("    Old DB Root = " + root);
                  // A database stays in its own folder only outside USB builds, when its drive
                  // differs from the old installation's drive and is not C:. Example: old root
                  // D:\Prog\ and database E:\Data\a.alfdb7 give E:\Data\a.alfdb9. A database on C:
                  // or on the installation's drive goes into userdb.
                  if (!MibelixOption.IsUSBVersion && root != Directory.GetDirectoryRoot(Old.RootPath) && root.ToUpper() != "C:\\")
                  {
                     Out("     war spezieller Pfad");
                     dbNew = Path.Combine(Path.GetDirectoryName(dbOld), dbNewFile);
                  }
                  else
                  {
                     dbNew = userdb + dbNewFile;
                  }
                  Out("    DbNew=" + dbNew);
                  // When the new name equals the old one nothing is copied, since File.Copy onto
                  // itself would fail.
                  if (dbNew == dbOld)
                  {
                     Out("   DbNew == DbOld - nicht kopieren");
                  }
                  else
                  {
                     // Datenbank kopieren
                     if (File.Exists(dbNew))
                     {
                        // An existing target is never replaced for a restricted user. Other users
                        // are asked, and answering No keeps the existing file while the record
                        // still points at dbNew.
                        if (restricted)
                        {
                           Out("    Datenbank existiert - nicht kopieren");
                        }
                        else
                        {
                           Out("    Datenbank existiert");
                           if (MessageBox.Show("Die Datenbank für Benutzer " + name + " existiert bereits:\n" + "" + dbNew + "\n" + "Möchten Sie die Datei überschreiben?",
                              "Konvertierung", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                           {
                              File.Delete(dbNew);
                              File.Copy(dbOld, dbNew);
                           }
                        }
                     }
                     else
                     {
                        Out("    Datenbank kopieren");
                        File.Copy(dbOld, dbNew);
                     }
                  }
               }
               else
               {
                  Out("    Datenbank für Benutzer " + name + " nicht gefunden: ");
                  Out(dbOld);
                  // The record keeps the old path, so the missing database stays referenced.
                  dbNew = dbOld;
               }
               // Ini-Datei
               string iniOld = olduser.GetValue("INIDatei");
               if (!Path.IsPathRooted(iniOld))
               {
                  iniOld = Path.Combine(Old.RootPath, iniOld);
                  iniOld = Path.GetFullPath(iniOld);
               }
               Out("    Alte Optionen-Datei: " + iniOld);
               // The new options file takes the old base name with the .aop9 extension in the
               // version-9 user folder. For example "User1.ini" becomes CurUser + "User1.aop9".
               string iniNew = SyleNo9.CurUser + Path.GetFileNameWithoutExtension(iniOld) + ".aop9";
               Out("    Neue Optionen-Datei: " + iniNew);
               // Before version 8 the INI file is translated setting by setting. Versions 8 and 9
               // are copied byte for byte after any existing target is removed.
               if (Old.Version < 8)
               {
                  ConvertIniDatei(Old, iniOld, iniNew);
               }
               else
               {
                  if (File.Exists(iniNew))
                  {
                     Out("    Neu Optionen-Datei existierte - löschen");
                     File.Delete(iniNew);
                  }
                  if (File.Exists(iniOld))
                  {
                     Out("    Optionen-Datei kopieren");
                     File.Copy(iniOld, iniNew);
                  }
                  else
                  {
                     Out("    Alte Optionen-Datei existiert nicht");
                  }
               }
               // INIDatei is saved relative to the version-9 root, while Pfad below receives the
               // full dbNew path.
               string SaveiniNew = MibelixOption.GetRelativePath(iniNew, SyleNo9.RootPath);
               string dbSave = MibelixOption.GetRelativePath(dbNew, SyleNo9.RootPath);
               newuser.AddNew();
               newuser.SetLong("UserId", userId);
               newuser.SetValue("Name", name);
               newuser.SetValue("Pfad", dbNew);
               newuser.SetValue("INIDatei", SaveiniNew);
               // The active flag is copied from the old record.
               newuser.SetBool("Aktiv", olduser.GetBool("Aktiv"));
               if (restricted) newuser.SetLong("Benutzertyp", 1);
               else newuser.SetLong("Benutzertyp", 0);
               newuser.Update();
               olduser.MoveNext();
               Out("  ");
            }
            newdb.Close();
            olddb.Close();
            Out("--------------");
            // ConvertKurse catches its own errors, so a failed rates copy does not stop the
            // remaining copies or the success result.
            ConvertKurse(Old);

            Out("Bankparameter kopieren");
            // Bank parameter files get the prefix "BPD_", so "x.bpd" becomes "BPD_x.bpd". Key
            // files keep their names. CopyFiles overwrites existing targets.
            CopyFiles(Old.CurUser, SyleNo9.CurUser, "*.bpd", "BPD_");
            Out("Seccos-Dateien kopieren: ");
            CopyFiles(Old.CurUser, SyleNo9.CurUser, "*.key", "");
            // Remind.dat
            if (File.Exists(Old.CurUser + "Remind.dat"))
            {
               // An existing version-9 Remind.dat is replaced by the old one.
               if (File.Exists(SyleNo9.CurUser + "Remind.dat"))
               {
                  Out("Remind.dat existiert bereits");
                  File.Delete(SyleNo9.CurUser + "Remind.dat");
               }
               File.Copy(Old.CurUser + "Remind.dat", SyleNo9.CurUser + "Remind.dat");
               Out("Remind.dat kopiert");
            }
            // AllUser-Files
            if (File.Exists(Old.AllUser + "SyleNoAll.ini"))
            {
               Out("SyleNoAll.ini kopieren");
               if (File.Exists(SyleNo9.AllUser + "SyleNoAll.ini"))
               {
                  File.Delete(SyleNo9.AllUser + "SyleNoAll.ini");
               }
               File.Copy(Old.AllUser + "SyleNoAll.ini", SyleNo9.AllUser + "SyleNoAll.ini");
            }
            // Only a version-8 source has AllUsers.au8; it is copied under the version-9 name and
            // replaces an existing AllUsers.au9.
            if (Old.Version == 8)
            {
               if (File.Exists(Old.AllUser + "AllUsers.au8"))
               {
                  Out("AllUsers.au8 kopieren");
                  if (File.Exists(SyleNo9.AllUser + "AllUsers.au9"))
                  {
                     File.Delete(SyleNo9.AllUser + "AllUsers.au9");
                  }
                  File.Copy(Old.AllUser + "AllUsers.au8", SyleNo9.AllUser + "AllUsers.au9");
               }
            }
            if (File.Exists(Old.CurUser + "Key.ini"))
            {
               Out("Key.ini kopieren");
               if (File.Exists(SyleNo9.CurUser + "Key.ini"))
               {
                  File.Delete(SyleNo9.CurUser + "Key.ini");
               }
               File.Copy(Old.CurUser + "Key.ini", SyleNo9.CurUser + "Key.ini");
            }
            Out("Alte Lizenzdatei: " + Old.LizFile);
            if (File.Exists(Old.LizFile))
            {
               Out("Alte Lizenzdatei existiert");
               // The licence is converted when version 9 has none yet, or always for a version-7
               // source. A version-8 or version-9 source with an existing target is skipped,
               // because the plain copy in ConvertLicenseFile would throw.
               if (!File.Exists(SyleNo9.LizFile) || Old.Version == 7)
               {
                  Out("Datei konvertieren: " + Old.LizFile);
                  ConvertLicenseFile(Old, Old.LizFile, SyleNo9.LizFile);
                  Out("  nach : " + SyleNo9.LizFile);
               }
            }
            // The version-8 layout file is copied only when no version-9 layout exists, so an
            // existing one is never overwritten.
            if (Old.Version == 8 && File.Exists(Old.CurUser + "EigenesLayout.ac8"))
            {
               Out("EigenesLayout existiert");
               if (!File.Exists(SyleNo9.CurUser + "EigenesLayout.ac9"))
               {
                  Out("EigenesLayout kopieren");
                  File.Copy(Old.CurUser + "EigenesLayout.ac8", SyleNo9.CurUser + "EigenesLayout.ac9");
               }
            }
            // Reached only after all steps above; the true result makes cmdStart_Click close the
            // window.
            MessageBox.Show("Die Konvertierung wurde erfolgreich durchgeführt.", "Konvertierung");
            return true;
         }
         catch (Exception ex)
         {
            // The full exception text goes to the progress box and the log, while the message box
            // shows only the short message.
            Out("Exception: " + ex.ToString());
            MessageBox.Show(ex.Message, "Fehler bei der Konvertierung");
            return false;
         }
      }

      /// <summary>
      /// For version 9 (not USBFromLocal) fills SyleNo9 from this program's own settings and
      /// returns. For every other call reads the installation root from HKLM and, when the folder
      /// exists, adds a SyleNoTyp for that version to the combo box. A missing key, empty root or
      /// missing folder adds nothing.
      /// </summary>
      private void GetSyleNoPaths(int Version, bool USBFromLocal)
      {
         try
         {
            Log.DoLog("GetSyleNoPaths : " + Version.ToString());
            if (Version == 9 && !USBFromLocal)
            {
               SyleNo9 = new SyleNoTyp();
               GetSettings9(ref SyleNo9);
               SyleNo9.UserDat = SyleNo9.CurUser + "Userdat9.udb";
               SyleNo9.LizFile = SyleNo9.AllUser + "SyleNo" + Version.ToString() + ".dat";
               return;
            }
            // Each version has its own key under HKEY_LOCAL_MACHINE. A missing key means that
            // version was not installed and adds nothing.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\MIBELIX AG\MIBELIX-SyleNo" + Version.ToString() + @"\Path");
            if (regKey == null)
            {
               Log.DoLog("  regKey = null");
               return;
            }
            // A Root value that is not a string makes the cast throw, and the catch below reports
            // it.
            string SyleNoPath = (string)regKey.GetValue("Root");
            if (string.IsNullOrEmpty(SyleNoPath))
            {
               Log.DoLog("  Root = null or empty");
               return;
            }
            // The "Local" value replaces the "USB" marker only in FromLocal mode.
            if (SyleNoPath == "USB" & USBFromLocal)
            {
               Log.DoLog("Root=USB");
               SyleNoPath = (string)regKey.GetValue("Local");
            }
            // A trailing backslash is added so that file names can be appended directly to the
            // path.
            if (!SyleNoPath.EndsWith(@"\"))
            {
               SyleNoPath += @"\";
            }
            Log.DoLog("  Root = " + SyleNoPath);
            if (Directory.Exists(SyleNoPath))
            {
               Log.DoLog("    exists");
               SyleNoTyp syleNo = new SyleNoTyp();
               syleNo.Version = Version;
               syleNo.RootPath = SyleNoPath;
               GetSettings(ref syleNo);
               // Versions before 7 use a .dat user database, later ones .udb. For example, version
               // 8 gives CurUser + "UserDat8.udb".
               if (Version < 7) syleNo.UserDat = syleNo.CurUser + @"UserDat" + Version.ToString() + ".dat";
               else syleNo.UserDat = syleNo.CurUser + @"UserDat" + Version.ToString() + ".udb";
               syleNo.FixDaten = syleNo.RootPath + "Daten" + "\\";
               syleNo.LizFile = syleNo.AllUser + "SyleNo" + Version.ToString() + ".dat";
               // The struct is boxed into the combo box, and its ToString supplies the text shown.
               // Later changes to the local syleNo do not reach the stored item.
               cboVersion.Items.Add(syleNo);
            }
         }
         catch (Exception ex)
         {
            Log.DoLog("Exception bei GetSyleNoPaths " + Version.ToString());
            Log.DoLog(ex.ToString());
            // The error is shown and logged, but the caller carries on with the next version.
            MessageBox.Show("Fehler bei GetSyleNoPaths " + Version.ToString() + "\n\n" + ex.ToString(), "Konvertierung");
         }
      }

      /// <summary>
      /// Fills AllUser and CurUser of the given installation from its paths.ini and falls back to
      /// the per-machine and per-user application-data folders named MIBELIXSyleNo plus the version.
      /// Both paths always end with a backslash afterwards so callers can append file names
      /// directly.
      /// </summary>
      private void GetSettings(ref SyleNoTyp SyleNo)
      {
         try
         {
            Log.DoLog("  GetSettings " + SyleNo.Version.ToString());
            string pfad;
            // Before version 7 paths.ini lies in the installation root; from version 7 on it lies
            // in the per-machine application-data folder of that version.
            if (SyleNo.Version < 7)
            {
               pfad = SyleNo.RootPath + "paths.ini";
            }
            else
            {
               pfad = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MIBELIXSyleNo" + SyleNo.Version.ToString() + "\\paths.ini";
            }
            Log.DoLog("  paths.ini = " + pfad);
            if (File.Exists(pfad))
            {
               Log.DoLog("    exists");
               string all = clsINIFile.ReadIniValue(pfad, "Paths", "AllUser");
               string cur = clsINIFile.ReadIniValue(pfad, "Paths", "CurUser");
               // Both entries are resolved against the installation root by
               // MibelixOption.GetFullPath before their folders are checked.
               SyleNo.AllUser = MibelixOption.GetFullPath(SyleNo.RootPath, all);
               SyleNo.CurUser = MibelixOption.GetFullPath(SyleNo.RootPath, cur);
               if (string.IsNullOrWhiteSpace(all) || !Directory.Exists(SyleNo.AllUser))
               {
                  SyleNo.AllUser = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MIBELIXSyleNo" + SyleNo.Version.ToString();
               }
               if (string.IsNullOrWhiteSpace(cur) || !Directory.Exists(SyleNo.CurUser))
               {
                  SyleNo.CurUser = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MIBELIXSyleNo" + SyleNo.Version.ToString();
               }
            }
            else
            {
               SyleNo.AllUser = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MIBELIXSyleNo" + SyleNo.Version.ToString();
               SyleNo.CurUser = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MIBELIXSyleNo" + SyleNo.Version.ToString();
            }
            if (!SyleNo.CurUser.EndsWith("\\")) SyleNo.CurUser = SyleNo.CurUser + "\\";
            if (!SyleNo.AllUser.EndsWith("\\")) SyleNo.AllUser = SyleNo.AllUser + "\\";
            Log.DoLog("  AllUser = " + SyleNo.AllUser);
            Log.DoLog("  CurUser = " + SyleNo.CurUser);
         }
         catch (Exception ex)
         {
            // On an exception only a message is shown. AllUser and CurUser keep whatever they had,
            // and the caller goes on with them.
            MessageBox.Show("Fehler beim Auslesen der Einstellungen von MIBELIX-SyleNo " + SyleNo.Version.ToString() +
               "\n\n" + ex.ToString(), "Konvertierung");
         }
      }

      /// <summary>
      /// Takes all four target folders from the running version-9 settings. UserDat and LizFile are
      /// derived afterwards by GetSyleNoPaths, and Version is not set here.
      /// </summary>
      private void GetSettings9(ref SyleNoTyp SyleNo)
      {
         SyleNo.CurUser = MibelixOption.GetSetting(MibelixOption.mibelixSettings.MibelixSettingCurDir);
         SyleNo.AllUser = MibelixOption.GetSetting(MibelixOption.mibelixSettings.MibelixSettingAllDir);
         SyleNo.RootPath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.MibelixSettingLokalDir);
         SyleNo.FixDaten = MibelixOption.GetSetting(MibelixOption.mibelixSettings.MibelixSettingFixDataDir);
      }

      /// <summary>
      /// Writes a progress line to txtOut and the log. The empty catch keeps any output or logging
      /// error from interrupting a conversion.
      /// </summary>
      private void Out(string Text)
      {
         try
         {
            // Invoke at Render priority on the UI thread waits in a nested dispatcher loop until
            // the append has run, which lets queued layout and render work run, so lines appear
            // while DoConvert is still busy.
            txtOut.Dispatcher.Invoke(() =>
            {
               txtOut.AppendText(Text + "\n");
               // Focus, caret and scroll keep the newest line in view.
               txtOut.Focus();
               txtOut.CaretIndex = txtOut.Text.Length;
               txtOut.ScrollToEnd();
            }, DispatcherPriority.Render);
            Log.DoLog(Text);
         }
         catch
         {
         }
      }

      /// <summary>
      /// Lets the user change the target user and all-user folders before converting. Nothing
      /// changes unless the dialog reports Result true.
      /// </summary>
      private void cmdPfade_Click(object sender, RoutedEventArgs e)
      {
         frmPfade dlg = new frmPfade();
         dlg.CurUser = SyleNo9.CurUser;
         dlg.AllUser = SyleNo9.AllUser;
         dlg.ShowDialog();
         if (dlg.Result)
         {
            SyleNo9.CurUser = dlg.CurUser;
            SyleNo9.AllUser = dlg.AllUser;
            // UserDat is rebuilt from the new user folder so the user database is created there.
            // RootPath, FixDaten and LizFile stay as they were.
            SyleNo9.UserDat = dlg.CurUser + "Userdat9.udb";
         }
      }

      /// <summary>
      /// Only sources of version 7 or 8 have a rates file copied; any other version copies nothing.
      /// </summary>
      private void ConvertKurse(SyleNoTyp Old)
      {
         try
         {
            Out("Kurse konvertieren");
            // bei Version 7: einfach kopieren
            if (Old.Version == 7)
            {
               if (File.Exists(Old.AllUser + KURSE_DB_7))
               {
                  Log.DoLog("   Kurse.ai7 existiert");
                  // File.Copy without overwrite throws when Kurse.ai9 already exists. The catch
                  // shows the message and the conversion continues.
                  File.Copy(Old.AllUser + KURSE_DB_7, SyleNo9.AllUser + "Kurse.ai9");
                  Log.DoLog("   nach Kurse.ai9 kopiert");
               }
               else
               {
                  Log.DoLog("   Kurse.ai7 existiert nicht");
               }
            }
            // bei Version 8: einfach kopieren
            else if (Old.Version == 8)
            {
               if (File.Exists(Old.AllUser + KURSE_DB_8))
               {
                  Log.DoLog("   Kurse.ai8 existiert");
                  File.Copy(Old.AllUser + KURSE_DB_8, SyleNo9.AllUser + "Kurse.ai9");
                  Log.DoLog("   nach Kurse.ai9 kopiert");
               }
               else
               {
                  Log.DoLog("   Kurse.ai7 existiert nicht");
               }
            }
         }
         catch (Exception ex)
         {
            Out(ex.Message);
            MessageBox.Show(ex.Message, "Fehler bei Konvertierung");
            return;
         }
      }

      /// <summary>
      /// Builds a version-9 options file from an old INI file, starting from the template
      /// Options.aop9 in the version-9 fixed-data folder. If the old INI is missing, no new file is
      /// written. Errors are only logged, never shown in a message box, and never reach DoConvert.
      /// </summary>
      private void ConvertIniDatei(SyleNoTyp Old, string IniOld, string aopNew)
      {
         try
         {
            Out("Einstellungen konvertieren");
            Out("    Ini-Datei: " + IniOld);
            Out("    Aop-Datei: " + aopNew);
            if (File.Exists(IniOld))
            {
               Out("   IniOld existiert");
               if (File.Exists(aopNew))
               {
                  Out("   Aop löschen");
                  File.Delete(aopNew);
               }
               File.Copy(SyleNo9.FixDaten + "Options.aop9", aopNew);
               // The serializer loads the template copy. The values set below go into its
               // current-user options, and ser.Write at the end saves them.
               MibelixSerializer ser = new MibelixSerializer(aopNew);
               Mibelix.Syleno.Serialize.Settings set = ser.CurUser.Option.Setting;
               Flags flags = ser.CurUser.Option.Flag;

               set.AktivKontoID = clsINIFile.ReadIniValue(IniOld, "Homebanking", "AktivKontoID");
               // Path settings go through GetPath so that relative folders of the old installation
               // are mapped to the version-9 root.
               set.PdfPath = GetPath(Old, IniOld, "Homebanking", "PdfPath");
               set.StartSeite = clsINIFile.ReadIniValue(IniOld, "Homebanking", "StartSeite");
               set.UmsVorZeitraum = clsINIFile.ReadIniValue(IniOld, "Homebanking", "UmsVorZeitraum");
               set.Skonto = clsINIFile.ReadIniValue(IniOld, "Homebanking", "Skonto");
               set.MenuFavs = clsINIFile.ReadIniValue(IniOld, "Menu", "Favs");
               // Only old font sizes from 10 to 15 are taken over, raised by 2, so 12 becomes 14.
               // Any other value keeps the template's size.
               int i = MibelixProcs.StringToInt(clsINIFile.ReadIniValue(IniOld, "Homebanking", "GridFontSize"));
               if (i > 9 && i < 16)
               {
                  set.GridFontSize = i + 2;
               }
               set.UmsZahlVWZHinzu = clsINIFile.ReadIniValue(IniOld, "Umsaetze", "ZahlVWZHinzu");
               set.UmsZahlBetragAb = clsINIFile.ReadIniValue(IniOld, "Umsaetze", "ZahlungBetrag");
               set.UmsRegelAnwAuf = clsINIFile.ReadIniValue(IniOld, "Umsaetze", "RegelAnwendenAuf");
               set.DruckBereich = clsINIFile.ReadIniValue(IniOld, "Druck", "Bereich");
               set.DruckDarstellung = clsINIFile.ReadIniValue(IniOld, "Druck", "Darstellung");
               set.DruckLayout = clsINIFile.ReadIniValue(IniOld, "Druck", "Layout");
               set.LogZeitraum = clsINIFile.ReadIniValue(IniOld, "Online", "LogZeitraum");
               set.PathBackup = GetPath(Old, IniOld, "Backup", "Path");
               set.BackupAnz = clsINIFile.ReadIniValue(IniOld, "Backup", "Anzahl");
               set.BackupWarn = clsINIFile.ReadIniValue(IniOld, "Homebanking", "WarnTage");
               set.PathBackupMan = GetPath(Old, IniOld, "Homebanking", "PathManuell");
               set.ExADOPath = GetPath(Old, IniOld, "Export", "ADOPath");
               set.ExCSVPath = GetPath(Old, IniOld, "Export", "CSVPath");
               set.ExMT940Path = GetPath(Old, IniOld, "Export", "MT940Path");
               set.ExQIFPath = GetPath(Old, IniOld, "Export", "QIFPath");
               set.ExDepotPath = GetPath(Old, IniOld, "Export", "DepotPath");
               set.ExADOAutoPath = GetPath(Old, IniOld, "Export", "ADOAutoPath");
               set.ExPathArchiv = GetPath(Old, IniOld, "Export", "ArchivPath");
               set.ExOFXPath = GetPath(Old, IniOld, "Export", "OFXPath");
               set.ExDATEVPath = GetPath(Old, IniOld, "Export", "DATEVPath");
               set.ExXMLPath = GetPath(Old, IniOld, "Export", "XMLPath");
               set.ExCSVTrennz = clsINIFile.ReadIniValue(IniOld, "Export", "CSVTrennz");
               set.ExCSVFile = clsINIFile.ReadIniValue(IniOld, "Export", "CsvFile");
               set.ExMT940File = clsINIFile.ReadIniValue(IniOld, "Export", "MT940File");
               set.ExQIFFile = clsINIFile.ReadIniValue(IniOld, "Export", "QifFile");
               set.ExDATEVFile = clsINIFile.ReadIniValue(IniOld, "Export", "DatevFile");
               set.ExCamtFile = clsINIFile.ReadIniValue(IniOld, "Export", "CamtFile");
               set.ExExcelFile = clsINIFile.ReadIniValue(IniOld, "Export", "ExcelFile");
               set.ExExcelPath = GetPath(Old, IniOld, "Export", "ExcelPath");

               set.ImXMLFile = clsINIFile.ReadIniValue(IniOld, "Import", "XmlFile");
               set.ImQIFFile = clsINIFile.ReadIniValue(IniOld, "Import", "QifFile");
               set.ImMT940File = clsINIFile.ReadIniValue(IniOld, "Import", "MT940File");
               set.ImCSVFile = clsINIFile.ReadIniValue(IniOld, "Import", "CsvFile");
               set.ImCAMTFile = clsINIFile.ReadIniValue(IniOld, "Import", "CamtFile");
               set.ImXMLCopyPath = clsINIFile.ReadIniValue(IniOld, "Import", "XmlCopyPath");
               set.AutoAbrufArt = clsINIFile.ReadIniValue(IniOld, "Sonstiges", "AutoAbrufArt");
               set.AutoAbrufTurnus = clsINIFile.ReadIniValue(IniOld, "Sonstiges", "AutoAbrufTurnus");
               set.EbicsMT940Pfad = clsINIFile.ReadIniValue(IniOld, "EBICS", "MT940Pfad");
               set.EbicsMT940Format = clsINIFile.ReadIniValue(IniOld, "EBICS", "MT940Format");

               // Old grid names are turned into numeric enum values stored as text. An unknown
               // name gives an empty string.
               set.StartGrid1 = GetStartGrid(clsINIFile.ReadIniValue(IniOld, "StartSeite", "GridDaten1"));
               set.StartGrid2 = GetStartGrid(clsINIFile.ReadIniValue(IniOld, "StartSeite", "GridDaten2"));
               set.StartKonto1 = MibelixProcs.StringToInt(clsINIFile.ReadIniValue(IniOld, "StartSeite", "GridKonto1"));
               set.StartKonto2 = MibelixProcs.StringToInt(clsINIFile.ReadIniValue(IniOld, "StartSeite", "GridKonto2"));

               // The true passed here is the value used when the INI has no usable "1" or "0" for
               // the key.
               flags.OffAuftrFragen = GetFlag(IniOld, "Homebanking", "OffAuftrFragen", true);
               flags.ShowAuftragNeu = GetFlag(IniOld, "Homebanking", "ShowAuftragNeu");
               flags.SaldoAbrufDatum = GetFlag(IniOld, "Homebanking", "ShowSaldoAbrufDatum");
               flags.CheckCardInserted = GetFlag(IniOld, "Homebanking", "CheckCardInserted", true);
               flags.DruckBeleg = GetFlag(IniOld, "Homebanking", "BelegDruck", true);
               flags.DruckBelegLast = GetFlag(IniOld, "Homebanking", "BelegDruckLast", true);
               flags.BelegSammelDetails = GetFlag(IniOld, "Homebanking", "BelegSammelDetails", true);
               flags.DruckUmsKatFull = GetFlag(IniOld, "Homebanking", "DruckUmsKatFull");
               flags.UmsNeuShow = GetFlag(IniOld, "Homebanking", "UmsNeuShow", true);
               flags.DruckSdoUmsDetails = GetFlag(IniOld, "Homebanking", "DruckSdoUmsDetails", true);
               flags.UmsNeuRead = GetFlag(IniOld, "Homebanking", "UmsNeuRead");
               flags.UmsNeuIfExist = GetFlag(IniOld, "Homebanking", "UmsNeuShowIfExist");
               flags.AuszgAbrufEKP = GetFlag(IniOld, "Homebanking", "AuszugAbrufEKP");
               flags.AuszgKundenInfos = GetFlag(IniOld, "Homebanking", "AuszugDruckKundenInfos", true);
               flags.AuszgUseSubDir = GetFlag(IniOld, "Homebanking", "AuszugUseSubDir");
               flags.AuszugInDB = GetFlag(IniOld, "Homebanking", "AuszugInDB");

               flags.ZahlAutoComplete = GetFlag(IniOld, "Zahlung", "AutoComplete", true);
               flags.ZahlSaveEmpf = GetFlag(IniOld, "Zahlung", "SaveEmpf", true);
               flags.ZahlEmpfBetrag = GetFlag(IniOld, "Zahlung", "EmpfBetrag", true);
               flags.ZahlShowCtrlWin = GetFlag(IniOld, "Zahlung", "ShowCtrlWin");
               flags.ZahlUseDefaultKonto = GetFlag(IniOld, "Zahlung", "UseDefaultKonto", true);
               flags.ZahlNeuStop = GetFlag(IniOld, "Zahlung", "NeuStop");
               flags.ZahlAutoEPay = GetFlag(IniOld, "Zahlung", "AutoEPay", true);
               flags.ZahlSaveAllEmpfZahl = GetFlag(IniOld, "Zahlung", "SaveAllEmpfZahlungen");
               flags.ZahlShowOfflineWin = GetFlag(IniOld, "Zahlung", "ShowOfflineWin", true);
               flags.ZahlSkontoInVwz = GetFlag(IniOld, "Zahlung", "SkontoInVwz");
               flags.ZahlShowSendCtlWin = GetFlag(IniOld, "Zahlung", "SendShowCtrlWin");
               flags.ZahlEmpfVwz = GetFlag(IniOld, "Zahlung", "EmpfVwz", true);

               flags.OnlShowConnWin = GetFlag(IniOld, "Online", "ShowConnWin", true);
               flags.SendAskReq = GetFlag(IniOld, "Online", "AskBeforeSend");
               flags.ShowInsertMedium = GetFlag(IniOld, "Online", "ShowInsertMedium", true);
               flags.OnlAbrufSofortSnd = GetFlag(IniOld, "Online", "AbrufSofortSenden", true);
               flags.SendAutoSdo = GetFlag(IniOld, "Online", "AutoSaldo", true);
               flags.SendAutoUms = GetFlag(IniOld, "Online", "AutoUmsatz", true);
               flags.SaldoCheck = GetFlag(IniOld, "Online", "SaldoCheck", true);
               flags.ShowTan = GetFlag(IniOld, "Online", "ShowTan");
               flags.OnlAbrufMaxTage = GetFlag(IniOld, "Online", "AbrufMaxTage");

               flags.UmsDruckEndToEndId = GetFlag(IniOld, "Umsaetze", "DruckEndToEndId");
               flags.UmsReadManual = GetFlag(IniOld, "Umsaetze", "NeuReadManual");
               flags.UmsCheckLas = GetFlag(IniOld, "Umsaetze", "CheckLast", true);
               flags.UmsShowMT942 = GetFlag(IniOld, "Umsaetze", "ShowMT942", true);
               flags.UmsShowOffen = GetFlag(IniOld, "Umsaetze", "ShowOffen");
               flags.UmsPayPalShowAll = GetFlag(IniOld, "Umsaetze", "PayPalShowAll");
               flags.UmsRegelAssAuto = GetFlag(IniOld, "Umsaetze", "RegelAssAuto", true);
               flags.UmsBelegRelativ = GetFlag(IniOld, "Umsaetze", "BelegRelativ");
               flags.UmsDruckSaldo = GetFlag(IniOld, "Umsaetze", "DruckSaldo", true);

               flags.ExAutoADO = GetFlag(IniOld, "Export", "AutoADO");
               flags.ExAutoPrgEnd = GetFlag(IniOld, "Export", "AutoExportPrgEnd");
               flags.ExMT940Warnung = GetFlag(IniOld, "Export", "MT940Warnung", true);

               flags.ImVariant = GetFlag(IniOld, "Import", "Variant");
               flags.ImFormat = GetFlag(IniOld, "Import", "Format");
               flags.ImKonto = GetFlag(IniOld, "Import", "Konto");
               flags.ImXMLPassThrough = GetFlag(IniOld, "Import", "XmlPassThrough");
               flags.ImXMLDeleteAfterImport = GetFlag(IniOld, "Import", "XmlDelete");
               flags.ImXMLCopyAfterImport = GetFlag(IniOld, "Import", "XmlCopy");
               flags.ImXMLOneSammel = GetFlag(IniOld, "Import", "XmlOneSammel");
               flags.ImZahlEinzel = GetFlag(IniOld, "Import", "ZahlEinzel");
               flags.ImZahlSammel = GetFlag(IniOld, "Import", "ZahlSammel");
               flags.ImZahlSent = GetFlag(IniOld, "Import", "ZahlSent");
               flags.ImZahlMultiPay = GetFlag(IniOld, "Import", "ZahlMultiPay");
               flags.ImZahlSaveEmpf = GetFlag(IniOld, "Import", "ZahlSaveEmpf");
               flags.ImSaveProfile = GetFlag(IniOld, "Import", "SaveProfile");

               flags.AnzOptExpert = GetFlag(IniOld, "Anzeige", "OptExpert");

               flags.BackupAuto = GetFlag(IniOld, "Backup", "Auto", true);
               flags.BackupWarn = GetFlag(IniOld, "Backup", "Warnung", true);
               flags.BackupAutoAsk = GetFlag(IniOld, "Backup", "AutoAsk", true);

               flags.SammelEinzelbuchung = GetFlag(IniOld, "Sammel", "Einzelbuchung");
               flags.SammelCheckDoppel = GetFlag(IniOld, "Sammel", "CheckDoppel", true);

               flags.AutoAbrufShow = GetFlag(IniOld, "AutoAbruf", "ShowForm");
               flags.AutoAbrufFirstShown = GetFlag(IniOld, "AutoAbruf", "FirstShown");
               flags.AutoAbrufAskSend = GetFlag(IniOld, "AutoAbruf", "AskSend");

               flags.EbicsAbrufZugang = GetFlag(IniOld, "EBICS", "AbrufZugang");
               flags.EbicsMT940Save = GetFlag(IniOld, "EBICS", "MT940Save");
               flags.EbicsMT940Replace = GetFlag(IniOld, "EBICS", "MT940ReplaceFields");
               flags.EbicsVmk = GetFlag(IniOld, "EBICS", "Vmk");
               flags.EbicsUmlauteErsetzen = GetFlag(IniOld, "EBICS", "UmlauteErsetzen");
               flags.MenuMinimized = GetFlag(IniOld, "Menu", "Minimized");

               // Dock layout is applied after the flags and before Write, so it is saved in the
               // same file.
               ConvertStartseite(IniOld, ser);

               Out("   Schreibe neue Einstellungen");
               ser.Write();
            }
         }
         catch (Exception rxe)
         {
            Out("Fehler bei Konvertierung der Ini-Datei:");
            Out(rxe.ToString());
         }

      }

      /// <summary>
      /// Maps an old start-page grid name to the number of its eStartGrid value, as text. For
      /// example "UmsNeu" gives the number of gridNeueUmsätze. Empty, unknown or differently cased
      /// names give "".
      /// </summary>
      string GetStartGrid(string key)
      {
         switch (key)
         {
            case "Aufträge": return ((int)eStartGrid.gridAufträge).ToString();
            case "Lastschrift": return ((int)eStartGrid.gridLastschrift).ToString();
            case "UmsNeu": return ((int)eStartGrid.gridNeueUmsätze).ToString();
            case "UmsVor": return ((int)eStartGrid.gridVorgemerkteUmsätze).ToString();
            case "Ums": return ((int)eStartGrid.gridUmsätze).ToString();
            case "UmsMonate": return ((int)eStartGrid.gridUmsätzeNMonate).ToString();
         }
         return "";
      }

      /// <summary>
      /// Applies the old start-page dock entries to the six dock bars of the "Uebersicht" page in
      /// the serializer. A missing page list skips everything, and a missing bar is skipped by
      /// GetDockElement.
      /// </summary>
      private void ConvertStartseite(string IniOld, MibelixSerializer ser)
      {
         try
         {
            Out("   Startseite konvertieren");
            List<DockBar> list = ser.DockBars("Uebersicht");
            if (list == null)
            {
               Log.DoLog("  Dockbars = null");
               return;
            }
            GetDockElement(DockByKey(list, "Konten"), "Start5Konten", IniOld);
            GetDockElement(DockByKey(list, "Grafik"), "Start5Auswertung", IniOld);
            GetDockElement(DockByKey(list, "Zahlung"), "Start5Zahl", IniOld);
            GetDockElement(DockByKey(list, "Daten1"), "Start5Grid", IniOld);
            GetDockElement(DockByKey(list, "Daten2"), "Start5Grid2", IniOld);
            GetDockElement(DockByKey(list, "Hinweise"), "Start5Hinweise", IniOld);
            Out("   Startseite konvertiert");
         }
         catch (Exception rxe)
         {
            Out("Fehler bei Konvertierung der Ini-Datei:");
            Out(rxe.ToString());
         }
      }

      /// <summary>
      /// Returns the first dock bar with the given key, or null when none matches.
      /// </summary>
      public DockBar DockByKey(List<DockBar> dbs, string key)
      {
         return dbs.Where(it => it.Key == key).FirstOrDefault();
      }

      /// <summary>
      /// Only the exact strings "1" and "0" count. An empty value, "true" or " 1" returns the
      /// standard.
      /// </summary>
      private bool GetFlag(string iniFile, string section, string key, bool standard = false)
      {
         string s = clsINIFile.ReadIniValue(iniFile, section, key);
         if (s == "1")
         {
            return true;
         }
         else if (s == "0")
         {
            return false;
         }
         else
         {
            return standard;
         }
      }

      /// <summary>
      /// Converts an old path setting. Empty stays "" and a rooted path is kept as it is. A
      /// relative path whose folder exists under the old root is re-expressed relative to the
      /// version-9 root; if that result is blank or starts with a backslash, the version-9 user
      /// folder is used. A relative path whose folder is missing keeps its old text.
      /// </summary>
      private string GetPath(SyleNoTyp old, string iniFile, string section, string key)
      {
         string s = clsINIFile.ReadIniValue(iniFile, section, key);
         if (string.IsNullOrEmpty(s))
         {
            return "";
         }
         else if (Path.IsPathRooted(s))
         {
            return s;
         }
         else
         {
            string t = MibelixOption.GetFullPath(old.RootPath, s);
            if (Directory.Exists(t))
            {
               s = MibelixOption.GetRelativePath(t, SyleNo9.RootPath);
               if (string.IsNullOrWhiteSpace(s) || s.StartsWith("\\"))
               {
                  return SyleNo9.CurUser;
               }
               else return s;
            }
            else
            {
               return s;
            }
         }
      }

      /// <summary>
      /// Reads "pos:align:state:height" with at least four colon-separated parts. Pos must be 1 to
      /// 6; align goes from 1..3 to 0..2; state 0 and 1 are swapped and 2 is kept; heights over 300
      /// are divided by 30. Example "2:1:0:600" gives Pos 2, Align 0, State 1, Height 20. An
      /// out-of-range part leaves the template value.
      /// </summary>
      private void GetDockElement(DockBar dock, string key, string iniFile)
      {
         if (dock != null)
         {
            string s = clsINIFile.ReadIniValue(iniFile, "DockBar", key);
            if (!string.IsNullOrEmpty(s))
            {
               string[] t = s.Split(':');
               if (t.Length > 3)
               {
                  int pos = MibelixProcs.StringToInt(t[0]);
                  if (pos > 0 && pos < 7)
                  {
                     dock.Pos = pos;
                  }
                  int align = MibelixProcs.StringToInt(t[1]) - 1;
                  if (align >= 0 && align < 3)
                  {
                     dock.Align = align;
                  }
                  int state = MibelixProcs.StringToInt(t[2]);
                  if (state >= 0 && state < 3)
                  {
                     if (state == 0) dock.State = 1;
                     else if (state == 1) dock.State = 0;
                     else dock.State = 2;
                  }
                  int height = MibelixProcs.StringToInt(t[3]);
                  if (height > 300)
                  {
                     dock.Height = height / 30;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Logs the full exception, shows it, and marks it handled so the window keeps running.
      /// </summary>
      private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
      {
         Log.DoLog("Unhandled Exception: " + e.Exception.ToString());
         string s = "Ein Fehler ist aufgetreten:\n"
            + e.Exception.ToString();

         MessageBox.Show(s, "Fehler - Convert", MessageBoxButton.OK, MessageBoxImage.Hand);
         e.Handled = true;
      }

      private void cmdCancel_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }

      /// <summary>
      /// Asks for the old USB folder and fills syleno from it. Any dialog result other than Cancel
      /// continues with SelectedPath.
      /// </summary>
      private bool GetPathUSB(ref SyleNoTyp syleno)
      {
         Log.DoLog("GetPathUSB: Start");
         var dlg = new System.Windows.Forms.FolderBrowserDialog();
         dlg.Description = "Bitte wählen Sie den Pfad der alten USB-Version, aus der die Daten übernommen werden sollen";
         if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
         {
            Log.DoLog("GetPathUSB: Cancel");
            return false;
         }
         syleno.RootPath = dlg.SelectedPath;
         Log.DoLog("GetPathUSB: RootPath =" + syleno.RootPath);
         // A trailing backslash is added so that the version checks can append folder and file
         // names.
         if (!syleno.RootPath.EndsWith("\\")) syleno.RootPath += "\\";
         if (Directory.Exists(syleno.RootPath))
         {
            // Version 8 is checked first because its FixData\Version.ini identifies it; version 7
            // is recognised by Daten\SyleNoAll.ini.
            if (CheckUSB8(ref syleno)) return true;
            if (CheckUSB7(ref syleno)) return true;
            MessageBox.Show("Im gewählten Verzeichnis konnte keine gültige USB-Version gefunden werden", "USB-Version"
               , MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
         }
         else
         {
            MessageBox.Show("Das gewählte Verzeichnis existiert nicht");
            return false;
         }
      }

      /// <summary>
      /// Recognises a version-7 USB folder by Daten\SyleNoAll.ini. GetSettings runs while Version
      /// is still 0, so it takes the branch that reads paths.ini from the selected root.
      /// </summary>
      private bool CheckUSB7(ref SyleNoTyp syleno)
      {
         Log.DoLog("Check USB-Version 7");
         syleno.FixDaten = syleno.RootPath + "Daten" + "\\";
         GetSettings(ref syleno);
         if (File.Exists(syleno.FixDaten + "SyleNoAll.ini"))
         {
            Log.DoLog("GetPathUSB: SyleNoAll.ini existiert");
            string ds = clsINIFile.ReadIniValue(syleno.FixDaten + "SyleNoAll.ini", "Update", "Version");
            Log.DoLog("GetPathUSB: version=" + ds);
            // The version is the first character of a string longer than 4 characters, so "7.1.20"
            // gives 7. A first digit below 2 counts as 7. A non-digit makes int.Parse throw, which
            // ends in cmdStart_Click's message box.
            if (ds.Length > 4)
            {
               syleno.Version = int.Parse(ds.Substring(0, 1));
               if (syleno.Version < 2) syleno.Version = 7;
               // A parsed version below 7 gets the old .dat name, but DoConvert later refuses such
               // a source.
               if (syleno.Version < 7) syleno.UserDat = syleno.CurUser + @"UserDat" + syleno.Version.ToString() + ".dat";
               else syleno.UserDat = syleno.CurUser + @"UserDat" + syleno.Version.ToString() + ".udb";
               Log.DoLog("GetPathUSB: UserDat=" + syleno.UserDat);
               syleno.LizFile = syleno.AllUser + "SyleNo" + syleno.Version.ToString() + ".dat";
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Recognises a version-8 USB folder by FixData\Version.ini. Like CheckUSB7, it calls
      /// GetSettings with Version still 0.
      /// </summary>
      private bool CheckUSB8(ref SyleNoTyp syleno)
      {
         Log.DoLog("Check USB-Version 8");
         syleno.FixDaten = syleno.RootPath + "FixData\\";
         GetSettings(ref syleno);
         if (File.Exists(syleno.FixDaten + "Version.ini"))
         {
            Log.DoLog("GetPathUSB: Version.ini existiert");
            var s = clsINIFile.ReadIniValue(syleno.FixDaten + "Version.ini", "Version", "Version");
            Log.DoLog("CheckUSB8: version=" + s);
            if (s.Length > 4)
            {
               // Same rule as for version 7: the first character of a string longer than 4
               // characters is the version, and a value below 2 becomes 8.
               syleno.Version = int.Parse(s.Substring(0, 1));
               if (syleno.Version < 2) syleno.Version = 8;
               syleno.UserDat = syleno.CurUser + @"UserDat" + syleno.Version.ToString() + ".udb";
               Log.DoLog("CheckUSB8: UserDat=" + syleno.UserDat);
               syleno.LizFile = syleno.AllUser + "SyleNo" + syleno.Version.ToString() + ".dat";
               return true;
            }
         }
         return false;
      }

      #region Daten kopieren
      /// <summary>
      /// Copies the matching files from the top level of fromDir into toDir, each name prefixed
      /// with AddToFileName, overwriting existing files. The first error shows a message, and the
      /// files after it are not copied.
      /// </summary>
      private void CopyFiles(string fromDir, string toDir, string wildcard, string AddToFileName = "")
      {
         try
         {
            string[] Dateien = Directory.GetFiles(fromDir, wildcard);
            foreach (var pfad in Dateien)
            {
               var file = Path.GetFileName(pfad);
               File.Copy(Path.Combine(fromDir, file), Path.Combine(toDir, AddToFileName + file), true);
            }
         }
         catch (Exception ex)
         {
            MessageBox.Show(ex.ToString(), "CopyFiles");
            Out("Fehler: " + ex.ToString());
         }
      }
      #endregion Daten kopieren

      #region ConvertOldData
      /// <summary>
      /// Version 8 licenses are copied unchanged and File.Copy throws if NewFile exists; version 7
      /// licenses go through ConvertEbics and then MibelixComm.ConvertFile, and an empty result writes
      /// nothing.
      /// </summary>
      private void ConvertLicenseFile(SyleNoTyp old, string OldFile, string NewFile)
      {
         #region - Convert V8 to V9
         // A version 8 licence, and the version 9 licence of a local installation (USBLokal),
         // is copied as it is.
         if (old.Version == 8 || old.Version == 9)
         {
            File.Copy(OldFile, NewFile);
            return;
         }
         #endregion - Convert V8 to V9

         #region Convert V7 to V9
         // A version-7 licence is copied only when both file names are given. The string returned
         // by ConvertEbics is passed with the target name to MibelixComm.ConvertFile.
         if (!string.IsNullOrEmpty(OldFile) && !string.IsNullOrEmpty(NewFile))
         {
            MibelixConvert9.MibelixConvert convert = new MibelixConvert9.MibelixConvert();
            var i = convert.ConvertEbics(18, ref OldFile, false);
            if (string.IsNullOrEmpty(i))
            {
               return;
            }
            var mibeLixComm = new MibelixComm();
            mibeLixComm.ConvertFile(i, NewFile);
         }
            #endregion Convert V7 to V9
      }

      #endregion ConvertOldData

      #region Datenstruktur

      /// <summary>
      /// Paths and version of one installation. Each folder path ends with a backslash so that file
      /// names can be appended. As a value type it is copied on assignment, which is why the
      /// filling methods take it by ref.
      /// </summary>
      private struct SyleNoTyp
      {
         public int Version;
         public string RootPath;
         public string UserDat;
         public string CurUser;
         public string AllUser;
         public string FixDaten;
         public string LizFile;

         /// <summary>
         /// Display text for the combo box: a fixed prefix followed by the version number.
         /// </summary>
         public override string ToString()
         {
            return "MIBELIX-SyleNo " + Version.ToString();
         }
      }

      /// <summary>
      /// Start mode of the window, chosen from the constructor parameter.
      /// </summary>
      private enum eMode
      {
         Normal = 0,
         FromOld = 1,
         FromLocal = 2,
      }
      #endregion Datenstruktur
   }
}

/*
 * Loads and saves the program's option files as XML via XmlSerializer: a per-user options document
 * (CurrentUser), a shared options document (AllUsers) and a colour layout (MibelixColors, stored
 * as .ac9 files). A constructor or LoginUser sets the mode and file paths, then reads the files
 * into the three fields. The public properties hand out those live objects for callers to change,
 * and Write or WriteColors stores them again. A fix-data file serves as a template: it replaces an
 * options file that fails to deserialize, and it supplies dock bars the user's document lacks.
 * Card-reader settings in the shared options are mirrored to and from an INI through
 * MibelixOption.ReadIni and WriteIni.
 */
using System;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using Mibelix.Syleno.Option;
using System.Linq;

namespace Mibelix.Syleno.Serialize
{
    public class MibelixSerializer
    {
        public const int VERSION_NR = 900;
        /// <summary>
        /// Decides what Write stores: AllUsers writes only the shared file; any other value writes
        /// the user file and, when a shared path is known, the shared file as well.
        /// </summary>
        private eSerializeModus Modus;
        /// <summary>
        /// An empty path means no file: ReadCurrentUser and ReadAllUsers return at once and keep
        /// the default object.
        /// </summary>
        String mCurUserFile = "";
        String mAllUsersFile = "";
        String mColorsFile = ""; 
        /// <summary>
        /// mColorsDirectory is where the current layout is read from, which for EigenesLayout is
        /// the user's folder; mLayoutDirectory is only set from the shared layout folder, so
        /// SetLayout can switch back to a standard layout from there.
        /// </summary>
        String mColorsDirectory = "";
        String mLayoutDirectory = "";
        String mFixDataFile = "";
        
        /// <summary>
        /// These start as default objects, so the properties and lookups have an object to work on
        /// when no file was read or the file did not exist.
        /// </summary>
        CurrentUser mibelixCurUser = new CurrentUser();
        AllUsers mibelixAllUsers = new AllUsers();
        MibelixColors mibelixColors = new MibelixColors();
        
        /// <summary>
        /// Leaves every path empty; the caller sets AppData and FixData or calls LoginUser before
        /// reading or writing.
        /// </summary>
        public MibelixSerializer()
        {
        }

        /// <summary>
        /// Shared-options mode. The fix-data path is stored before ReadAllUsers because a damaged
        /// shared file is replaced by copying that file.
        /// </summary>
        public MibelixSerializer(string sAllUsersFile,string sFixDatallUsersFile)
        {
            mFixDataFile = sFixDatallUsersFile;
            mAllUsersFile = sAllUsersFile;
            Modus = eSerializeModus.AllUsers;
            mibelixAllUsers = new AllUsers();
            ReadAllUsers();
        }

        /// <summary>
        /// User-options mode: reads the file into CurUser but loads no layout and no shared file,
        /// so Colors keeps its default and Write stores only the user file.
        /// </summary>
        public MibelixSerializer(string sOptFile)
        {
            mCurUserFile = sOptFile;
            Modus = eSerializeModus.CurUser;
            mibelixCurUser = new CurrentUser();
            ReadCurrentUser();
            CheckVersion();
        }

        /// <summary>
        /// Only the path for the chosen mode is set; the other file name stays empty, so Write in
        /// CurUser mode then skips the shared options. ReadFile reads another user's options file
        /// the same way as CurUser.
        /// </summary>
        public MibelixSerializer(string sOptFile, eSerializeModus eMod)
        {
            Modus = eMod;
            if (Modus != eSerializeModus.AllUsers)
            {
                mCurUserFile = sOptFile;
                mibelixCurUser = new CurrentUser();
                ReadCurrentUser();
            }
            else
            {
                mAllUsersFile = sOptFile;
                mibelixAllUsers = new AllUsers();
                ReadAllUsers();
            }
            CheckVersion();

        }

        /// <summary>
        /// Rereads the shared file, takes card-reader settings from the INI when the file names no
        /// reader, and writes it back with false, so the INI is not rewritten from values that were
        /// just read from it.
        /// </summary>
        public void ConvertAllUsers(string sAllUsersFile)
        {
            mAllUsersFile = sAllUsersFile;
            ReadAllUsers();
            // ReadAllUsers returns before its own INI check when the file is missing, so this call
            // still fills the default object from the INI in that case.
            CheckSyleNoAllini();
            WriteAllUsers(false);
        }

        /// <summary>
        /// Switches to user mode, reads the user's options, and then loads the layout named in
        /// those options.
        /// </summary>
        public void LoginUser(string sOptFile, string sLayoutDirectory, string UserLayoutPath)
        {
            mCurUserFile = sOptFile;
            Modus = eSerializeModus.CurUser;
            mibelixCurUser = new CurrentUser();
            ReadCurrentUser();
            // For the EigenesLayout value the layout is read from UserLayoutPath, and
            // mLayoutDirectory keeps whatever it held before.
            if (mibelixCurUser.Option.Setting.Layout == "EigenesLayout")
            {
                mColorsDirectory = UserLayoutPath;
            }
            else
            {
                mColorsDirectory = sLayoutDirectory;
                mLayoutDirectory = sLayoutDirectory;
            }
            // Paths are joined directly, so the directory must end with a separator; for example
            // directory "C:\L\" and layout "Blau" give "C:\L\Blau.ac9".
            mColorsFile = mColorsDirectory + mibelixCurUser.Option.Setting.Layout + ".ac9";
            ReadColors();
            CheckVersion();
        }

        /// <summary>
        /// As the three-argument overload, with the user's own layout beside the options file,
        /// where SetLayout and the layout wizard keep it.
        /// </summary>
        public void LoginUser(string sOptFile, string sLayoutDirectory)
        {
            mCurUserFile = sOptFile;
            Modus = eSerializeModus.CurUser;
            mibelixCurUser = new CurrentUser();
            ReadCurrentUser();
            mColorsDirectory = sLayoutDirectory;
            mLayoutDirectory = sLayoutDirectory;
            // GetDirectoryName drops the trailing separator, so one is appended before the layout
            // name is added.
            if (mibelixCurUser.Option.Setting.Layout == "EigenesLayout") mColorsDirectory = Path.GetDirectoryName(mCurUserFile) + Path.DirectorySeparatorChar;
            mColorsFile = mColorsDirectory + mibelixCurUser.Option.Setting.Layout + ".ac9";
            ReadColors();
            CheckVersion();
        }

        /// <summary>
        /// Reloads Colors for the chosen layout. For EigenesLayout the file is EigenesLayout.ac9
        /// beside the options file, and Setting.Layout is not changed. Any other name is stored in
        /// Setting.Layout and looked up in mLayoutDirectory.
        /// </summary>
        public void SetLayout(string layout)
        {
            if (layout == "EigenesLayout")
            {
                // GetDirectoryName returns the folder without a trailing separator, so the file
                // name below is added with a backslash.
                mColorsDirectory = Path.GetDirectoryName(mCurUserFile);
                mColorsFile = mColorsDirectory + "\\EigenesLayout.ac9";
            }
            else
            {
                mibelixCurUser.Option.Setting.Layout = layout;
                mColorsFile = mLayoutDirectory + "\\" + mibelixCurUser.Option.Setting.Layout + ".ac9";
            }
            ReadColors();
        }

        /// <summary>
        /// Path of the template options file that replaces damaged option files and supplies
        /// missing dock bars.
        /// </summary>
        public string FixData
        {
            get { return mFixDataFile; }
            set { mFixDataFile = value; }
        }

        /// <summary>
        /// Path of the per-user options file; setting it does not reread the file.
        /// </summary>
        public string AppData
        {
            get { return mCurUserFile; }
            set { mCurUserFile = value; }
        }

        /// <summary>
        /// Keeps the current object when the path is empty or the file is missing. If deserializing
        /// fails, the user is warned, the damaged file is renamed to .defekt, and a copy of the
        /// fix-data file is put in its place and read. A failure in that second read is not caught
        /// and reaches the caller.
        /// </summary>
        private void ReadCurrentUser()
        {
            if (mCurUserFile == "") return;
            if (!System.IO.File.Exists(mCurUserFile))
            {
                return;
            }
            System.IO.StreamReader read = new StreamReader(mCurUserFile, System.Text.Encoding.UTF8);
            try
            {
                XmlSerializer deserial = new XmlSerializer(typeof(CurrentUser));
                mibelixCurUser = (CurrentUser)deserial.Deserialize(read);
                read.Close();
            }
            catch (Exception Ex)
            {
                // The reader must be closed before the rename, because an open stream keeps the
                // file locked and File.Move would fail.
                read.Close();
                MibelixOption.Warnung("Die Optionendatei '" + mCurUserFile + "' ist beschädigt!" +
                    "\r\n\r\n" + Ex.ToString() + "\r\n\r\nDie Datei wird umbenannt. Dadurch gehen keine wichtigen Daten verloren.", "MIBELIX-SyleNo 9");
                // File.Move throws when the target exists, so a .defekt copy from an earlier
                // failure is removed first; File.Delete does not throw for a missing file.
                File.Delete(mCurUserFile + ".defekt");
                File.Move(mCurUserFile, mCurUserFile + ".defekt");
                File.Copy(mFixDataFile, mCurUserFile);
                read = new StreamReader(mCurUserFile, System.Text.Encoding.UTF8);
                XmlSerializer deserial = new XmlSerializer(typeof(CurrentUser));
                mibelixCurUser = (CurrentUser)deserial.Deserialize(read);
                read.Close();
            }
        }

        /// <summary>
        /// Same recovery steps as ReadCurrentUser, for the shared file. After each successful read,
        /// CheckSyleNoAllini fills in reader settings from the INI.
        /// </summary>
        private void ReadAllUsers()
        {
            if (mAllUsersFile == "") return;
            if (!System.IO.File.Exists(mAllUsersFile))
            {
                return;
            }
            System.IO.StreamReader read = new StreamReader(mAllUsersFile, System.Text.Encoding.UTF8);
            try
            {
                XmlSerializer deserial = new XmlSerializer(typeof(AllUsers));
                mibelixAllUsers = (AllUsers)deserial.Deserialize(read);
                read.Close();
                CheckSyleNoAllini();
            }
            catch (Exception Ex)
            {
                read.Close();
                MibelixOption.Warnung("Die Optionendatei '" + mAllUsersFile + "' ist beschädigt!" +
                    "\r\n\r\n" + Ex.ToString() + "\r\n\r\nDie Datei wird umbenannt.", "MIBELIX-SyleNo 9");
                File.Delete(mAllUsersFile + ".defekt");
                File.Move(mAllUsersFile, mAllUsersFile + ".defekt");
                File.Copy(mFixDataFile, mAllUsersFile);
                read = new StreamReader(mAllUsersFile, System.Text.Encoding.UTF8);
                XmlSerializer deserial = new XmlSerializer(typeof(AllUsers));
                mibelixAllUsers = (AllUsers)deserial.Deserialize(read);
                read.Close();
                CheckSyleNoAllini();
            }
        }

        /// <summary>
        /// Unlike the options readers, a failure here only shows a warning naming the layout, and
        /// Colors keeps its previous content; no file is renamed or replaced.
        /// </summary>
        private void ReadColors()
        {
            try
            {
                if (mColorsFile == "") return;

                // When the layout file is missing, Standard.ac9 in the same directory is tried. If
                // that is missing too, Colors stays as it was, and mColorsFile keeps the fallback
                // path.
                if (!System.IO.File.Exists(mColorsFile))
                {
                    mColorsFile = mColorsDirectory + "\\Standard.ac9";
                    if (!System.IO.File.Exists(mColorsFile)) { return; }
                }
                System.IO.StreamReader read = new StreamReader(mColorsFile, System.Text.Encoding.UTF8);
                XmlSerializer deserial = new XmlSerializer(typeof(MibelixColors));
                mibelixColors = (MibelixColors)deserial.Deserialize(read);
                read.Close();
            }
            catch(Exception ex)
            {
                MibelixOption.Warnung("Das Layout '" + mibelixCurUser.Option.Setting.Layout + "' kann nicht geladen werden:\n" + ex.Message, "ReadColors");
            }
        }

        private void CheckVersion()
        {
        }


        /// <summary>
        /// Writing the shared file also pushes the reader settings to the INI. In user mode the
        /// shared file is written only once a shared path is known, for example after
        /// ConvertAllUsers.
        /// </summary>
        public void Write()
        {
            if (Modus == eSerializeModus.AllUsers)
                WriteAllUsers();
            else
            {
                WriteCurrentUser();
                if (!String.IsNullOrEmpty(mAllUsersFile)) WriteAllUsers();
            }
        }

        /// <summary>
        /// Saves Colors under the current Setting.Layout name in LayoutPath, which must end with a
        /// separator. An existing file is overwritten, and mColorsFile then points to the new file.
        /// </summary>
        public void WriteColors(string LayoutPath)
        {
            XmlSerializer serial = new XmlSerializer(typeof(MibelixColors));
            mColorsFile = LayoutPath + mibelixCurUser.Option.Setting.Layout + ".ac9";
            using (TextWriter textWriter = new StreamWriter(mColorsFile, false, Encoding.UTF8))
            {
                serial.Serialize(textWriter, mibelixColors);
            }
        }

        /// <summary>
        /// Replaces the whole file with CurUser serialized in UTF-8; the using block closes the
        /// writer on both return paths.
        /// </summary>
        private void WriteCurrentUser()
        {
            XmlSerializer serial = new XmlSerializer(typeof(CurrentUser));
            using (TextWriter textWriter = new StreamWriter(mCurUserFile, false, Encoding.UTF8))
            {
                if (mibelixCurUser == null)
                {
                    MibelixOption.Warnung("Ein Fehler ist aufgetreten", "Fehler beim Schreiben der Einstellungsdatei: Einstellungen sind leer");
                    return;
                }
                serial.Serialize(textWriter, mibelixCurUser);
            }
        }

        /// <summary>
        /// Only ConvertAllUsers passes false; the other call here uses the default, so the reader
        /// settings also go to the INI.
        /// </summary>
        private void WriteAllUsers(bool bAllIni = true)
        {
            XmlSerializer serial = new XmlSerializer(typeof(AllUsers));
            using (TextWriter textWriter = new StreamWriter(mAllUsersFile, false, Encoding.UTF8))
            {
                serial.Serialize(textWriter, mibelixAllUsers);
            }
            if (bAllIni) WriteSyleNoAllini();
        }

        /// <summary>
        /// Writes only when a driver or reader name is set, so an empty configuration leaves the
        /// INI section untouched. Bools become "1" or "0", Port is always "1", HasSecurePIN and
        /// HasPCSCSecurePIN both come from SPE, Cardreader and usePCSCReader both get Reader, and
        /// LogActive comes from the shared Setting.ChipcardLog.
        /// </summary>
        private void WriteSyleNoAllini()
        {
            if (!String.IsNullOrEmpty(mibelixAllUsers.Reader.StandardReader.Driver) ||
                !String.IsNullOrEmpty(mibelixAllUsers.Reader.StandardReader.Reader))
            {
                MibelixOption.WriteIni("CT-StandardReader", "Driver", mibelixAllUsers.Reader.StandardReader.Driver, true);
                MibelixOption.WriteIni("CT-StandardReader", "Port", "1", true);
                MibelixOption.WriteIni("CT-StandardReader", "UseSecurePIN", mibelixAllUsers.Reader.StandardReader.UseSPE ? "1" : "0", true);
                MibelixOption.WriteIni("CT-StandardReader", "HasSecurePIN", mibelixAllUsers.Reader.StandardReader.SPE ? "1" : "0", true);
                MibelixOption.WriteIni("CT-StandardReader", "HasPCSCSecurePIN", mibelixAllUsers.Reader.StandardReader.SPE ? "1" : "0", true);
                MibelixOption.WriteIni("CT-StandardReader", "usePCSC", mibelixAllUsers.Reader.StandardReader.UsePCSC ? "1" : "0", true);
                MibelixOption.WriteIni("CT-StandardReader", "Cardreader", mibelixAllUsers.Reader.StandardReader.Reader, true);
                MibelixOption.WriteIni("CT-StandardReader", "usePCSCReader", mibelixAllUsers.Reader.StandardReader.Reader, true);
                MibelixOption.WriteIni("CT-StandardReader", "Timeout1", mibelixAllUsers.Reader.StandardReader.Timeout1.ToString(), true);
                MibelixOption.WriteIni("CT-StandardReader", "Timeout2", mibelixAllUsers.Reader.StandardReader.Timeout2.ToString(), true);
                MibelixOption.WriteIni("CT-StandardReader", "IsSecoder", mibelixAllUsers.Reader.StandardReader.IsSecoder ? "1" : "0", true);
                MibelixOption.WriteIni("CT-StandardReader", "Manufacturer", mibelixAllUsers.Reader.StandardReader.Manufacturer, true);
                MibelixOption.WriteIni("CT-StandardReader", "LogActive", mibelixAllUsers.Setting.ChipcardLog ? "1" : "0", true);
            }
        }

        /// <summary>
        /// Imports the INI values only when the shared options have no reader name but the INI has
        /// a driver. PCSCSPE is set from SPE, matching how WriteSyleNoAllini writes both INI keys
        /// from SPE. Any exception is swallowed so reading continues, and fields set before the
        /// failure keep their new values.
        /// </summary>
        private void CheckSyleNoAllini()
        {
            try
            {
                string sReader = mibelixAllUsers.Reader.StandardReader.Reader;
                string sDriver = MibelixOption.ReadIni("CT-StandardReader", "Driver", true);
                if (String.IsNullOrEmpty(sReader) && !String.IsNullOrEmpty(sDriver))
                {
                    mibelixAllUsers.Reader.StandardReader.Driver = MibelixOption.ReadIni("CT-StandardReader", "Driver", true);
                    mibelixAllUsers.Reader.StandardReader.Port = 1;
                    // Only the exact string "1" counts as true; anything else, including an empty
                    // value, gives false.
                    mibelixAllUsers.Reader.StandardReader.SPE = MibelixOption.ReadIni("CT-StandardReader", "HasSecurePIN", true) == "1" ? true : false;
                    mibelixAllUsers.Reader.StandardReader.PCSCSPE = mibelixAllUsers.Reader.StandardReader.SPE;
                    mibelixAllUsers.Reader.StandardReader.UseSPE = MibelixOption.ReadIni("CT-StandardReader", "UseSecurePIN", true) == "1" ? true : false;
                    mibelixAllUsers.Reader.StandardReader.UsePCSC = MibelixOption.ReadIni("CT-StandardReader", "usePCSC", true) == "1" ? true : false;
                    mibelixAllUsers.Reader.StandardReader.Reader = MibelixOption.ReadIni("CT-StandardReader", "Cardreader", true);
                    // TryParse sets i to 0 when it fails, so a missing or non-numeric timeout
                    // becomes 0; for example "abc" gives Timeout1 = 0, and "30" gives 30.
                    int i = 0;
                    Int32.TryParse(MibelixOption.ReadIni("CT-StandardReader", "Timeout1", true), out i);
                    mibelixAllUsers.Reader.StandardReader.Timeout1 = i;
                    Int32.TryParse(MibelixOption.ReadIni("CT-StandardReader", "Timeout2", true), out i);
                    mibelixAllUsers.Reader.StandardReader.Timeout2 = i;
                    mibelixAllUsers.Reader.StandardReader.Manufacturer = MibelixOption.ReadIni("CT-StandardReader", "Manufacturer", true);
                }
            }
            catch { }
        }

        /// <summary>
        /// These properties return the live objects, so changes made through them are what the next
        /// Write or WriteColors stores.
        /// </summary>
        public AllUsers AllUsers
        {
            get { return mibelixAllUsers; }
            set { mibelixAllUsers = value; }
        }

        public CurrentUser CurUser
        {
            get { return mibelixCurUser; }
            set { mibelixCurUser = value; }
        }

        public MibelixColors Colors
        {
            get { return mibelixColors; }
            set { mibelixColors = value; }
        }

        /// <summary>
        /// Returns the user's dock bar when one exists. On a miss the fix-data file is read again,
        /// and if its page holds the bar, that whole template page is added to the user's DockBars.
        /// Returns null when the fix-data path is empty or missing or the bar is not found; read
        /// errors are rethrown with a GetDockBar prefix.
        /// </summary>
        public DockBar DockBar(string sDockBarPage, string sDockBar)
        {
            DockBar db = mibelixCurUser.DockBar(sDockBarPage, sDockBar);
            if (db == null)
            {
                CurrentUser curFix = new CurrentUser();
                try
                {
                    if (mFixDataFile == "") return null;
                    if (!System.IO.File.Exists(mFixDataFile))
                    {
                        return null;
                    }
                    System.IO.StreamReader read = new StreamReader(mFixDataFile, System.Text.Encoding.UTF8);
                    XmlSerializer deserial = new XmlSerializer(typeof(CurrentUser));
                    curFix = (CurrentUser)deserial.Deserialize(read);
                    read.Close();
                }
                catch (Exception Ex)
                {
                    throw new Exception("GetDockBar:\n" + Ex.ToString(), Ex);
                }
                DockBar db2 = null;
                DockPage p = curFix.GetDockPage(sDockBarPage);
                if (p != null)
                {
                    db2 = p.GetDockBar(sDockBarPage, sDockBar);
                    // The page is added only when it really contains the bar, so an unknown bar
                    // name adds nothing to the user's options.
                    if (db2 != null) mibelixCurUser.DockBars.Add(p);
                }
                return db2;
            }
            else
                return db;
        }

        /// <summary>
        /// Uses the template when the user's page has no bars or the lookup throws. The template
        /// list is put on the user's existing page, or on a new page keyed by sDockBarPage, and
        /// that page is added to the user's DockBars.
        /// </summary>
        public List<DockBar> DockBars(string sDockBarPage)
        {
            List<DockBar> db = new List<DockBar>();
            try
            {
                db = mibelixCurUser.PageDockBars(sDockBarPage);
            }
            catch
            {}
            // A null from PageDockBars is treated like an empty list, so the template lookup still
            // runs.
            if (db == null) db = new List<DockBar>();
            if (db.Count < 1)
            {
                DockPage p = mibelixCurUser.GetDockPage(sDockBarPage);
                CurrentUser curFix = new CurrentUser();
                try
                {
                    // Here null is returned instead of a list, so callers must check for null as
                    // well as for an empty list.
                    if (mFixDataFile == "") return null;
                    if (!System.IO.File.Exists(mFixDataFile))
                    {
                        return null;
                    }
                    System.IO.StreamReader read = new StreamReader(mFixDataFile, System.Text.Encoding.UTF8);
                    XmlSerializer deserial = new XmlSerializer(typeof(CurrentUser));
                    curFix = (CurrentUser)deserial.Deserialize(read);
                    read.Close();
                }
                catch (Exception Ex)
                {
                    throw new Exception("GetDockBar:\n" + Ex.ToString(), Ex);
                }
                // This can be null when the template has no such page; then nothing is added, and
                // null is returned.
                db = curFix.PageDockBars(sDockBarPage);
                if (db != null)
                {
                    if (p == null)
                    {
                        p = new DockPage();
                        p.Key = sDockBarPage;
                    }
                    p.PageDockBars = db;
                    mibelixCurUser.DockBars.Add(p);
                }
                return db;
            }
            else
                return db;
        }

        /// <summary>
        /// Looks up a stored grid layout by key; returns null when no user options are loaded.
        /// </summary>
        public GridTable Grid(string sGrid)
        {
            if (mibelixCurUser == null) return null;
            return mibelixCurUser.Grid.Table(sGrid);
        }

        /// <summary>
        /// Removes the first table whose Key matches gt.Key, which need not be gt itself. The loop
        /// stops right after Remove, because the standard .NET collections throw when enumeration
        /// continues after a change.
        /// </summary>
        public void RemoveGrid(GridTable gt)
        {
            if (mibelixCurUser == null) return;
            foreach (GridTable g in mibelixCurUser.Grid.Tables)
            {
                if (g.Key == gt.Key)
                {
                    mibelixCurUser.Grid.Tables.Remove(g);
                    break;
                }
            }
        }

        /// <summary>
        /// Appends the table as given; no check against existing keys is made here.
        /// </summary>
        public void AddGrid(GridTable gt)
        {
            if (mibelixCurUser == null) return;
            mibelixCurUser.Grid.Tables.Add(gt);
        }

        /// <summary>
        /// Returns a new default Form when no user options are loaded, so callers get an object
        /// rather than null; otherwise it returns the stored entry for Key.
        /// </summary>
        public Form WPFWindow(string Key)
        {
            if (mibelixCurUser == null) return new Form(); return mibelixCurUser.GetWindow(Key);
        }

        /// <summary>
        /// Returns the rate of the first entry whose Währung equals the argument exactly, using
        /// ordinal, case-sensitive string ==. Returns 0 when no shared options are loaded or
        /// nothing matches, so 0 stands for an unknown rate; for example "usd" will not match
        /// "USD".
        /// </summary>
        public double Kurs(string Währung)
        {
            if (mibelixAllUsers == null) return 0;
            foreach(MibelixUmKurs akurs in mibelixAllUsers.UmrechnungKurse.Kurs)
            {
                if (akurs.Währung == Währung) return akurs.Kurs;
            }
            return 0;
        }
    }


    /// <summary>
    /// Both parts start as new objects, so XML that lacks these elements still deserializes with
    /// non-null Flag and Setting.
    /// </summary>
    public class Options
    {
        public Flags Flag = new Flags();
        public Settings Setting = new Settings();
    }

    /// <summary>
    /// Boolean options that XmlSerializer stores as public read/write properties. Each is false
    /// unless the XML sets it, except for the few backed by fields with a true initializer.
    /// </summary>
    public class Flags
    {
        public bool DruckBeleg { get; set; }
        public bool DruckSdoUmsDetails { get; set; }
        public bool OffAuftrFragen { get; set; }
        public bool SendIfOnline { get; set; }
        public bool UmsNeuShow { get; set; }
        public bool UmsNeuRead { get; set; }
        public bool UmsNeuIfExist { get; set; }
        public bool ShowAuftragNeu { get; set; }
        public bool AuszgKundenInfos { get; set; }
        public bool SaldoAbrufDatum { get; set; }
        public bool DruckBetrFarbig { get; set; }
        public bool DruckUmsKatFull { get; set; }
        public bool CheckCardInserted { get; set; }
        public bool AuszugInDB { get; set; }
        public bool BelegSammelDetails { get; set; }
        public bool DruckBelegLast { get; set; }
        public bool AuszgAbrufEKP { get; set; }

        // Auswertung
        public bool AuswShowNulls { get; set; }
        public bool AuswVwzDetails { get; set; }
        public bool AuswBuchDetailNotiz { get; set; }
        public bool AuswBuchDetailSaldo { get; set; }
        public bool AuswParentKat { get; set; }
        public bool AuswSitzungSave { get; set; }
        public bool AuswHidePcntCol { get; set; }
        public bool AuswHideSummeCol { get; set; }
        public bool AuswInaktivKonto { get; set; }

        // Umsätze
        public bool UmsShowOffen { get; set; }
        public bool UmsNeueOben { get; set; }
        public bool UmsMehrzeilig { get; set; }
        public bool UmsAutoResize { get; set; }
        public bool UmsReadManual { get; set; }
        public bool UmsReadColor { get; set; }
        public bool UmsDoFilter { get; set; }
        public bool UmsShowMT942 { get; set; }
        public bool UmsCheckLas { get; set; }
        public bool UmsShowVorIfExist { get; set; }
        /// <summary>
        /// XmlSerializer only sets properties whose elements appear in the file, so an older file
        /// without this element keeps the initializer value true.
        /// </summary>
        private bool _UmsShowDetailsInGrid = true;
        public bool UmsShowDetailsInGrid { 
            get{return _UmsShowDetailsInGrid;}
            set { _UmsShowDetailsInGrid = value; }
        }
        public bool UmsShowDetailsPopup { get; set; }
        public bool UmsShowDetailsExtended { get; set; }
        public bool UmsVwzJoin { get; set; }
        public bool UmsZahlVWZHinzu { get; set; }
        public bool UmsZahlBetragAb { get; set; }
        public bool UmsDruckSaldo { get; set; }
        public bool UmsTooltip { get; set; }
        public bool UmsVwzKurz { get; set; }
        public bool UmsNameKurz { get; set; }
        public bool UmsBelegRelativ { get; set; }
        public bool UmsPayPalShowAll { get; set; }
        public bool PayPalDetailsAbruf { get; set; }
        public bool UmsRegelAssAuto { get; set; }
        public bool UmsVorKalenderMonat { get; set; }
        public bool UmsRegelAnwenden { get; set; }
        public bool UmsDruckAbsteigend { get; set; }
        public bool UmsDruckEndToEndId { get; set; }
        public bool UmsKatNurEinAusZeigen { get; set; }

        // Exportoptionen
        public bool AnzOptExpert { get; set; }
        public bool ExpNameDT { get; set; }
        public bool ExpUmsValuta { get; set; }

        // Abrufoptionen
        public bool AutoClose { get; set; }
        public bool ShowInsertMedium { get; set; }


        public bool SaldoCheck { get; set; }
        public bool ShowTan { get; set; }
        public bool UsePinPad { get; set; }
        public bool SendAutoSdo { get; set; }
        public bool SendAutoUms { get; set; }
        public bool SendAskReq { get; set; }
        public bool ShowKIM { get; set; }

        // Onlinebanking
        public bool OnlUseSoftPad { get; set; }
        public bool OnlWarnCapsLock { get; set; }
        public bool ParserLog { get; set; }
        public bool OnlPinPadShift { get; set; }
        public bool OnlPinPadNumbers { get; set; }
        public bool OnlAbrufSofortSnd { get; set; }
        public bool OnlShowConnWin { get; set; }
        public bool OnlNetLog { get; set; }
        public bool OnlAbrufAlleKonten { get; set; }
        public bool OnlShowMultiMedien { get; set; }
        public bool ReminderInTray { get; set; }

        public bool BudgetUmsWarnung { get; set; }
        public bool BudgetSummeJahr { get; set; }

        public bool SammelAssistent { get; set; }

        // Sammelüberweisung
        public bool SammelEinzelbuchung { get; set; }
        public bool SammelWiederkFaellig { get; set; }
        public bool SammelCheckDoppel { get; set; }

        public bool AutoAbrufShow { get; set; }
        public bool AutoAbrufFirstShown { get; set; }
        public bool AutoAbrufAskSend { get; set; }
        public bool EbicsMT940Save { get; set; }
        public bool EbicsMT940Replace { get; set; }
        public bool EbicsTrace { get; set; }
        public bool EbicsVmk { get; set; }
        public bool EbicsAbrufZugang { get; set; }
        public bool SSCExtendedLog { get; set; }
        public bool SSCShowBrowser { get; set; }
        public bool SSCSingleStep { get; set; }
        public bool ZahlAutoComplete { get; set; }
        public bool ZahlSaveEmpf { get; set; }
        public bool ZahlEmpfBetrag { get; set; }
        public bool ZahlShowCtrlWin { get; set; }
        public bool ZahlUseDefaultKonto { get; set; }
        public bool ZahlNeuStop { get; set; }
        public bool ZahlAutoEPay { get; set; }
        public bool ZahlSaveAllEmpfZahl { get; set; }
        public bool ZahlFocusHighlight { get; set; }
        public bool ZahlShowOfflineWin { get; set; }
        public bool ZahlSkontoInVwz { get; set; }
        public bool RechSkontoInVwz { get; set; }
        public bool RechAusgefuehrtNachSend { get; set; }
        public bool ZahlShowNurEmpf { get; set; }
        public bool ZahlFavRechts { get; set; }
        public bool ZahlShowSendCtlWin { get; set; }
        public bool ZahlEmpfVwz { get; set; }
        public bool ExAutoADO { get; set; }
        public bool ExAutoPrgEnd { get; set; }
        public bool ExMT940Warnung { get; set; }
        public bool ImVariant { get; set; }
        public bool ImFormat { get; set; }
        public bool ImKonto { get; set; }
        public bool ImXMLPassThrough { get; set; }
        public bool ImXMLDeleteAfterImport { get; set; }
        public bool ImXMLCopyAfterImport { get; set; }
        public bool ImXMLOneSammel { get; set; }
        public bool ImZahlSammel { get; set; }
        public bool ImZahlEinzel { get; set; }
        public bool ImZahlSent { get; set; }
        public bool ImZahlMultiPay { get; set; }
        public bool ImZahlSaveEmpf { get; set; }
        public bool ImSaveProfile { get; set; }

        // Import
        public bool ImRegelAbgleich { get; set; }
        public bool ImUTF8 { get; set; }
        public bool ExUTF8 { get; set; }
        public bool ImNoDelUmsTag { get; set; }
        public bool BackupAuto { get; set; }
        public bool BackupWarn { get; set; }
        public bool BackupZip { get; set; }
        public bool BackupUnzipDel { get; set; }
        public bool BackupAutoAsk { get; set; }
        public bool BackupNameDT { get; set; }
        public bool PlanStartShow { get; set; }
        public bool PlanAbrufShow { get; set; }
        public bool MenuAutoShow { get; set; }
        public bool MenuMinimized { get; set; }
        public bool DruckQuerformat { get; set; }
        public bool DruckEinzeilig { get; set; }
        public bool KontoAutoSort { get; set; }
        public bool AnzKontenSaldo { get; set; }
        public bool AnzKontenIcon { get; set; }
        public bool AuszgUseSubDir { get; set; }
        public bool EbicsUmlauteErsetzen { get; set; }
        public bool AnzKontenNeuLink { get; set; }
        public bool PlanungEinmaligDelete { get; set; }
        public bool AnzPageSammel { get; set; }
        public bool AnzPageZahlVerkehr { get; set; }
        public bool AnzPageZusatz { get; set; }
        public bool AnzPagePlanung { get; set; }
        public bool AnzPageDepot { get; set; }
        public bool WiederkehrendLast { get; set; }
        public bool KontenGruppieren { get; set; }
        public bool KontenGruppiertDrucken { get; set; }
        public bool MenuAnimation { get; set; }
        public bool ProxyUseProxy { get; set; }
        public bool ProxyNeedAuth { get; set; }
        public bool ShowMsgKorrekturbuchung { get; set; }
        public bool ExpMultiDatei { get; set; }
        public bool ExpBuchungstag { get; set; }
        public bool UseChipTANHHD14 { get; set; }
        /// <summary>
        /// An explicit false is the same as the auto-property default, so a missing element reads
        /// as false.
        /// </summary>
        private bool _OnlAbrufMaxTage = false;
        public bool OnlAbrufMaxTage
        {
            get { return _OnlAbrufMaxTage; }
            set { _OnlAbrufMaxTage = value; } 
        }
        public bool SSCUseIng { get; set; }
        public bool OnlTanGrafikLinks { get; set; }
        public bool OnlListeAbrufLoeschen { get; set; }
        public bool TANGrafikLinks { get; set; }
        /// <summary>
        /// Defaults to true when the element is missing from the XML, as with UmsShowDetailsInGrid.
        /// </summary>
        private bool _AnzKontenSaldoRot = true;
        public bool AnzKontenSaldoRot
        {
            get { return _AnzKontenSaldoRot; }
            set { _AnzKontenSaldoRot = value; } 
        }
        public bool DecoupledManuell { get; set; }
        public bool UmsSortKonto { get; set; }
        /// <summary>
        /// Defaults to true when the element is missing from the XML.
        /// </summary>
        private bool _UmsNotizComplete = true;
        public bool UmsNotizComplete
        {
            get { return _UmsNotizComplete; }
            set { _UmsNotizComplete = value; }
        }
        public bool ExDoGespExport { get; set; }
        public bool Willkommen9Shown { get; set; }

        /// <summary>
        /// Defaults to true when the element is missing from the XML.
        /// </summary>
        private bool _SendDeleteAbrufByCancel = true;
        public bool SendDeleteAbrufByCancel
        {
            get { return _SendDeleteAbrufByCancel; }
            set { _SendDeleteAbrufByCancel = value; }
        }
        public bool TANGrossbuchstaben { get; set; }
        public bool RechAlsEchtzeitSenden { get; set; }
        public bool SavePayPal { get; set; }
    }


}

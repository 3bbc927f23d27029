/*
 * Keeps an in-memory list of login profiles that mirrors the records of the user XML file, plus
 * one optional restricted profile that comes from a separate file and sits at index 0. Fill
 * rebuilds the list from disk, while SetAktiv, Add and Delete change the list and the file
 * together, shifting indexes by one while the restricted profile is present. XML_Path is resolved
 * on first use, and FillWechselList derives the switch list from the profiles and ActiveUser.
 * Failures are logged and shown as warnings, never passed on to callers.
 */
using Mibelix.Syleno.Option;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Mibelix.Syleno.XmlDB;

namespace Mibelix.Syleno.Login
{
    public static class UserList
    {
        public static string XML_Path;

        /// <summary>
        /// Order matters: list index i is XML record i, or record i-1 when a restricted profile
        /// sits at index 0.
        /// </summary>
        private static List<UserData> mvarUserList = new List<UserData>();

        public static ObservableCollection<UserData> Items
        {
            set
            {
                mvarUserList.Clear();
                foreach (var i in value)
                {
                    mvarUserList.Add(i);
                }
            }
            // Each read returns a new collection holding the same UserData objects, so adding or
            // removing items on it does not touch the list, while property changes on the items
            // do.
            get { return new ObservableCollection<UserData>(mvarUserList); }
        }

        public static void Fill()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(XML_Path)) CheckPath();

                if (!string.IsNullOrWhiteSpace(XML_Path))
                {
                    XmlDbDocument xDoc = new XmlDbDocument(XML_Path);

                    // Cleared only after the document opened, so a file that fails to load leaves
                    // the previous list in place.
                    mvarUserList.Clear();

                    for (int i = 0; i < xDoc.RecordCount; i++)
                    {
                        var n = new UserData();
                        // A non-numeric ID throws, which ends the loop and leaves only the records
                        // read so far.
                        n.UserID = Convert.ToInt32(xDoc.GetValue("ID", i));
                        n.UserName = xDoc.GetValue("Name", i);
                        n.DbPath = MibelixOption.GetFullPath(xDoc.GetValue("Pfad", i));
                        n.IniFile = MibelixOption.GetFullPath(xDoc.GetValue("IniDatei", i));
                        n.PwdResetAllowed = Convert.ToBoolean(xDoc.GetValue("PwdReset", i));
                        // Only the exact text 1 counts as active; SetAktiv and Add write 1 and 0.
                        n.Aktiv = xDoc.GetValue("Aktiv", i) == "1";
                        // An empty IniDatei falls back to the Optionen setting, replacing the
                        // GetFullPath result set above.
                        if (string.IsNullOrEmpty(xDoc.GetValue("IniDatei", i)))
                            n.IniFile = MibelixOption.GetSetting(MibelixOption.mibelixSettings.Optionen);
                        mvarUserList.Add(n);
                    }

                    string iniPath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.Eingeschraenkt);
                    if (System.IO.File.Exists(iniPath))
                    {
                        xDoc = new XmlDbDocument(iniPath);
                        // Only a file whose root tag is USER, in any letter case, yields a
                        // restricted profile.
                        if (xDoc.Tag.ToUpper() == "USER")
                        {
                            var n = new UserData();
                            n.UserID = 0;
                            n.UserName = xDoc.GetValue("Name");
                            n.DbPath = MibelixOption.GetFullPath(xDoc.GetValue("Pfad"));
                            n.IniFile = MibelixOption.GetFullPath(xDoc.GetValue("IniDatei"));
                            if (string.IsNullOrEmpty(xDoc.GetValue("IniDatei")))
                                n.IniFile = MibelixOption.GetSetting(MibelixOption.mibelixSettings.Optionen);
                            n.Eingeschr = true;
                            // UserID 0 and Eingeschr mark the entry that has no record in the user
                            // file.
                            mvarUserList.Insert(0, n);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.DoLog("{0}: {1}", "fillItems", ex.ToString());
                MibelixOption.Warnung(ex.Message, "MibelixLogin.FillUserList");
            }
        }

        public static void SetAktiv(UserData user)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(XML_Path)) CheckPath();

                XmlDbDocument xDoc = new XmlDbDocument(XML_Path);

                // The restricted profile at index 0 has no record in the file, so the records
                // start one index later while it is there.
                int iErster = mvarUserList.Count > 0 && mvarUserList[0].Eingeschr ? 1 : 0;
                // Profiles are matched by DbPath, not by ID, so all profiles sharing the chosen
                // path become active. Example: list [restricted, A, B], user B: iErster is 1, so A
                // at index 1 writes 0 to record 0 and B at index 2 writes 1 to record 1, while the
                // restricted entry changes only in memory.
                for (int i = 0; i < mvarUserList.Count; i++)
                {
                    UserData u = mvarUserList[i];
                    if (u.DbPath == user.DbPath)
                    {
                        mvarUserList[i].Aktiv = true;
                        if (!u.Eingeschr) xDoc.SetValue("Aktiv", "1", i - iErster);
                    }
                    else
                    {
                        mvarUserList[i].Aktiv = false;
                        if (!u.Eingeschr) xDoc.SetValue("Aktiv", "0", i - iErster);
                    }
                }
                xDoc.Save();
            }
            catch (Exception ex)
            {
                Log.DoLog("{0}: {1}", "SetAktiv", ex.ToString());
                MibelixOption.Warnung(ex.Message, "MibelixLogin.SetAktiv");
            }
        }

        public static void Add(ref UserData newUser)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(XML_Path)) CheckPath();

                XmlDbDocument xDoc = new XmlDbDocument(XML_Path);

                // The next ID is one above the file's OldId, which is raised as well; the value is
                // written into newUser so the caller sees it.
                newUser.UserID = ++xDoc.OldId;
                mvarUserList.Add(newUser);

                xDoc.Add();
                xDoc.SetValue("ID", newUser.UserID.ToString());
                xDoc.SetValue("Name", newUser.UserName);
                // Paths are stored relative, and Fill turns them back into full paths with
                // GetFullPath.
                xDoc.SetValue("Pfad", MibelixOption.GetRelativePath(newUser.DbPath));
                xDoc.SetValue("IniDatei", MibelixOption.GetRelativePath(newUser.IniFile));
                xDoc.SetValue("PwdReset", newUser.PwdResetAllowed.ToString());
                xDoc.SetValue("Aktiv", "0");
                xDoc.Save();
            }
            catch (Exception ex)
            {
                Log.DoLog("{0}: {1}", "AddNewUser", ex.ToString());
                MibelixOption.Warnung(ex.Message, "MibelixLogin.AddNewUser");
            }
        }

        public static void Delete(int id)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(XML_Path)) CheckPath();

                // With one profile or none, nothing is deleted, so the last profile always stays.
                if (mvarUserList.Count > 1)
                {
                    XmlDbDocument xDoc = new XmlDbDocument(XML_Path);

                    for (int i = 0; i < mvarUserList.Count; i++)
                    {
                        UserData u = mvarUserList[i];
                        if (u.UserID == id)
                        {
                            // The same index rule as in SetAktiv; the restricted profile is its
                            // own file.
                            if (u.Eingeschr) System.IO.File.Delete(MibelixOption.GetSetting(MibelixOption.mibelixSettings.Eingeschraenkt));
                            else xDoc.Delete(mvarUserList[0].Eingeschr ? i - 1 : i);
                            // Example: list [restricted, A with ID 5], Delete(5): i is 1, so
                            // record 0 is removed from the file before A leaves the list. An ID
                            // that matches no profile removes nothing, but the file is still
                            // saved.
                            mvarUserList.RemoveAt(i);
                            break;
                        }
                    }

                    xDoc.Save();
                }
            }
            catch (Exception ex)
            {
                Log.DoLog("{0}: {1}", "Userliste löschen", ex.ToString());
                MibelixOption.Warnung(ex.Message, "MibelixLogin.DeleteUser");
            }
        }

        private static void CheckPath()
        {
            if (string.IsNullOrWhiteSpace(XML_Path))
            {
                XML_Path = MibelixOption.GetSetting(MibelixOption.mibelixSettings.Userdat);

                if (string.IsNullOrWhiteSpace(XML_Path))
                {
                    XML_Path = Guard.ERROR_ON_ACCESS;
                    Guard.ERROR_ON_ACCESS = "fillItems";
                }
            }
        }

        public static bool Exists(UserData user)
        {
            return Exists(user.UserName);
        }

        /// <summary>
        /// Exact, case-sensitive comparison over the in-memory list, so it reflects the file only
        /// as of the last Fill.
        /// </summary>
        public static bool Exists(string username)
        {
            foreach (var u in mvarUserList)
            {
                if (u.UserName == username) return true;
            }
            return false;
        }

        /// <summary>
        /// Der angemeldete Benutzer; MibelixLogin setzt ihn nach Anmeldung, Wechsel und Neuanlage.
        /// </summary>
        public static UserData ActiveUser { get; set; }

        private static List<UserData> mvarWechselList = new List<UserData>();

        /// <summary>
        /// Die Benutzer, zu denen in einer Sitzung gewechselt werden kann: alle außer dem
        /// angemeldeten (FillWechselList).
        /// </summary>
        public static ObservableCollection<UserData> WechselList
        {
            get { return new ObservableCollection<UserData>(mvarWechselList); }
        }

        /// <summary>
        /// Liest die Benutzer neu (Fill) und stellt daraus die WechselList zusammen.
        /// </summary>
        public static void FillWechselList()
        {
            // Fill runs first so the switch list reflects the file. Profiles are compared by
            // UserID: with no ActiveUser every profile is listed, and an active restricted profile
            // excludes every entry with ID 0.
            Fill();
            mvarWechselList.Clear();
            foreach (var u in mvarUserList)
            {
                if (ActiveUser == null || u.UserID != ActiveUser.UserID) mvarWechselList.Add(u);
            }
        }
    }
}

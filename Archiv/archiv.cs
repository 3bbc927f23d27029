/*
 * Copies old banking data from the open source database into an archive database file, either
 * building a fresh archive from a template file or appending to an existing one. The static Global
 * class holds the wizard's shared state: connections, selected bank and account IDs, cutoff date,
 * mode flags and the progress window. Each archive run copies bank rows, then accounts, then
 * date-limited tables through CopyData, which can also delete the copied rows from the source.
 * Each run ends by writing an info row of type 99 into the archive's Daten table.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;
using System.IO;

namespace Mibelix.Syleno.Archiv
{

    public static class Global
    {
        /// <summary>
        /// Progress window shared by the run; null when no progress is showing.
        /// </summary>
        public static MibelixProgress   prg;

        public static eModus        gModus;
        public static string        gDBName             = "";
        public static string        gsBackupPfad        = "";
        public static string        gsPathAppData       = "";
        public static string        gsPathCommonData    = "";
        public static string        gsPathFixData       = "";
        public static string        gDateiname          = "";
        public static string        gDefaultExtension   = "";
        public static string        gFilter             = "";
        public static Connection    gDB;
        public static MibelixArchiv     gfrm;
        public static string        gPassword = "";
        public static int           gUsePassword;
        public static MibelixKonten     gKonten;
        public static List<int>     gBankIDs;
        public static List<int>     gKontoIDs;
        public static List<int>     gUmsCount;
        public static DateTime      gDatumBis;
        public static bool          gEntfern = false;
        /// <summary>
        /// Set by CopyData once it has deleted rows from the source database; reset in the window's
        /// Init.
        /// </summary>
        public static bool          gEntfernt = false;  // der Lauf hat Daten aus der Datenbank entfernt
        public static bool          gSichern = true;
        public static bool          IsSQLServer = false;
        public static string        gsInfo = "";
        public static string        gResult = "";

        public enum eModus
        {
            Mod_None,
            Mod_NewArchive,
            Mod_OldArchive,
            Mod_LoadArchive
        }

        public static void NewProgress(string sTitel, string sText, bool bCancel)
        {
            prg = new MibelixProgress(sTitel, sText, bCancel) { MinWidth = 400 };
            prg.Show();
        }

        public static void CloseProgress()
        {
            if (prg == null) return;

            prg.Close();
            prg = null;
        }

        /// <summary>
        /// Needs NewProgress to have run first and CloseProgress not yet: prg is used without a
        /// null check.
        /// </summary>
        public static void SetProgress(double dPcnt, string sText = "Fortschritt: ")
        {
            prg.Progress = dPcnt;
            prg.Text = sText;
        }

        /// <summary>
        /// Highest value of sKey in sTabelle of the source database, plus one when bPlus is set;
        /// for example a maximum of 17 gives 18 with bPlus.
        /// </summary>
        public static int GetMax(string sKey, string sTabelle, bool bPlus)
        {
            RecordSet rs = new RecordSet();
            int iRes = rs.GetMax(sKey, sTabelle, gDB);

            if (bPlus) iRes++;
            return iRes;
        }
    }

    public static class Archiv
    {
        /// <summary>
        /// Builds a new archive file from the template and fills it from the source database,
        /// returning false on a version mismatch, a failed open or any exception.
        /// </summary>
        public static bool NewArchive()
        {
            Connection db = new Connection();
            try
            {
                int i = 0;
                // Datum konvertieren (HBCI)
                string sDatum = MibelixProcs.ConvDate2Hbci(Global.gDatumBis);

                if (Global.gSichern)
                    File.Copy(Global.gDBName, System.IO.Path.GetDirectoryName(Global.gDBName) + "\\" + System.IO.Path.GetFileName(Global.gDBName) + ".aba9", true);

                // Kopiere bestehende leere Datei in die neue DB-Datei
                File.Copy(Global.gsPathFixData + "HbLeer9.new", Global.gDateiname, true);
                db = clsSecure.OpenConnection(Global.gDateiname);
                if (db == null) return false;

                RecordSet rsOld     = new RecordSet("SELECT * FROM Optionen", Global.gDB);
                RecordSet rsNew     = new RecordSet("SELECT * FROM Optionen", db);
                rsNew.MoveFirst();
                rsOld.MoveFirst();
                // The template and the source must carry the same Version in Optionen, or nothing
                // is copied.
                if (rsOld.GetValue("Version") != rsNew.GetValue("Version"))
                {
                    MessageBox.Show(
                        "Die Datenbank ist in einer alten Version. Bitte konvertieren Sie die Datenbank zuvor in das neueste Format oder führen Sie ein Online-Update aus!",
                        "Daten archivieren", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                // Source password kept for password mode 2 further down.
                string    sPass = rsOld.GetValue("Passwort");
                Global.NewProgress("Daten archivieren", "Bankdaten kopieren", true);
                rsOld = new RecordSet("SELECT * FROM BankDaten", Global.gDB);
                RecordSet rsOldKto  = new RecordSet("SELECT * FROM Konten", Global.gDB);
                rsNew = new RecordSet("SELECT * FROM BankDaten", db);
                db.BeginTrans();
                rsOld.MoveFirst();

                i = 0;
                // Only positive bank IDs are looked up; IDs not found in the source are skipped.
                // All rows go in one transaction and one Update.
                foreach (int LogIn in Global.gBankIDs)
                {
                    if (LogIn > 0)
                    {
                        rsOld.Filter("ID = " + LogIn.ToString());
                        rsOld.MoveFirst();
                        if (!rsOld.EOF)
                        {
                            rsNew.AddNew();
                            CopyRecordset(rsOld, rsNew);
                            i++;
                        }
                    }
                }
                rsNew.Update();
                db.CommitTrans();
                Global.gfrm.v.ShowProgress("Es wurde(n) " + i.ToString() + " Zugang(änge) archiviert");

                Global.SetProgress(10, "Konto-Daten kopieren");
                i = 0;
                // kopiere alle Konten die zu den BankIDs gehören
                int iMax = Global.GetMax("Nr", "Konten", false);
                bool bMoved = false;
                rsNew = new RecordSet("SELECT * FROM Konten", db);
                db.BeginTrans();
                foreach (int Kto in Global.gKontoIDs)
                {
                    rsOldKto.Filter("ID = " + Kto.ToString());
                    rsOldKto.MoveFirst();
                    if (!rsOldKto.EOF)
                    {
                        bMoved = false;
                        // A negative Nr is replaced only for the copy. Afterwards the source row
                        // gets its own Nr back.
                        int iNr = rsOldKto.GetLong("Nr");
                        // Example: with a source maximum Nr of 5, the first two accounts with a
                        // negative Nr are archived as 6 and 7.
                        if (rsOldKto.GetLong("Nr") < 0)
                        {
                            iMax++;
                            rsOldKto.SetLong("Nr", iMax);
                            bMoved = true;
                        }
                        rsNew.AddNew();
                        CopyRecordset(rsOldKto, rsNew);
                        i++;
                        if (bMoved)
                        {
                            rsOldKto.SetLong("Nr", iNr);
                        }
                    }
                }
                // Writes the source account rows back after their Nr was set and restored in the
                // loop above.
                rsOldKto.Update();
                rsNew.Update();
                db.CommitTrans();
                Global.gfrm.v.ShowProgress("Es wurde(n) " + i.ToString() + " Konto(en) archiviert");

                Global.SetProgress(20, "Umsätze kopieren");
                // The HBCI date strings are compared as text, so only rows strictly before the
                // cutoff are copied; with gEntfern set, CopyData also deletes them from the
                // source.
                i = CopyData(db, "SELECT * FROM Umsätze", "Umsätze", " where Buchungsdatum < '" + sDatum + "'", true);
                Global.SetProgress(40, "Umsätze Zusatz kopieren");
                i = CopyData(db, "SELECT * FROM UmsZusatz", "UmsZusatz", " where Buchungsdatum < '" + sDatum + "'", true);

                Global.SetProgress(60, "Offene Umsätze kopieren");
                i = CopyData(db, "SELECT * FROM OffeneUmsätze", "OffeneUmsätze", " where Buchungsdatum < '" + sDatum + "'", true);
                Global.SetProgress(70, "gesendete Aufträge kopieren");
                i = CopyData(db, "SELECT * FROM Aufträge", "Aufträge", " where status = 4 and Datum < '" + sDatum + "'", true);
                Global.SetProgress(80, "Sammel-Aufträge kopieren");
                // Each batch order's single entries are copied while this header query is still
                // open; the headers themselves follow afterwards.
                rsOld = new RecordSet("SELECT * FROM SammelAufträge WHERE (Status = 1 OR Status = 4) AND Datum < '" + sDatum + "'", Global.gDB);
                rsOld.MoveFirst();
                while (!rsOld.EOF)
                {
                    i = CopyData(db, "SELECT * FROM SammelEinzel", "SammelEinzel", " WHERE SammelID = " + rsOld.GetLong("ID").ToString(), true);
                    rsOld.MoveNext();
                }
                i = CopyData(db, "SELECT * FROM SammelAufträge", "SammelAufträge", " WHERE (Status = 1 OR Status = 4) AND Datum < '" + sDatum + "'", true);

                // From here on nothing is deleted from the source, not even the Daten rows below,
                // although that call passes bClean as true.
                Global.gEntfern = false;
                Global.SetProgress(90, "Kategorien kopieren");
                i = CopyData(db, "SELECT * FROM Kategorien", "Kategorien", "", false);
                Global.SetProgress(95, "Empfänger kopieren");
                i = CopyData(db, "SELECT * FROM Empfänger", "Empfänger", "", false);

                i = CopyData(db, "SELECT * FROM Daten", "Daten", " WHERE Datum < '" + sDatum + "'", true);
                // Source maximum ID plus one; the copied Daten rows come from the source, so their
                // IDs stay at or below the maximum and cannot clash with the info row.
                int iDataMax = Global.GetMax("ID", "Daten", true);

                rsNew = new RecordSet("SELECT * FROM Daten", db);
                db.BeginTrans();
                // The info row describes the archive: data older than the cutoff and the creation
                // time.
                Global.gsInfo = "Alle Daten älter als " + MibelixProcs.ConvHbci2DateString(sDatum) + " erstellt am " + System.DateTime.Now.ToShortDateString() + " um " + System.DateTime.Now.ToShortTimeString();
                rsNew.AddNew();
                rsNew.SetLong("ID", iDataMax);
                rsNew.SetValue("Daten", Global.gsInfo);
                rsNew.SetLong("Flag", 1);
                rsNew.SetLong("Typ", 99);
                rsNew.SetValue("Datum", MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()));
                rsNew.Update();
                db.CommitTrans();
                rsNew = new RecordSet("SELECT * FROM Optionen", db);
                Global.gsInfo = "Passwort setzen";
                // Mode 1 clears the archive password, 2 keeps the source password, 3 uses the
                // password entered in the wizard; any other value leaves the template's value.
                switch (Global.gUsePassword)
                {
                    case 1: rsNew.SetValue("Passwort", "");
                        break;
                    case 2: rsNew.SetValue("Passwort", sPass);
                        break;
                    case 3: rsNew.SetValue("Passwort", Global.gPassword);
                        break;
                }
                rsNew.Update();
                Global.CloseProgress();
                rsOld.Close();
                rsOldKto.Close();
                db.Close();
            }
            catch (Exception ex)
            {
                // Only the archive connection is rolled back; source rows that CopyData already
                // deleted stay deleted.
                Global.CloseProgress();
                db.RollbackTrans();
                MessageBox.Show(ex.Message, "Daten archivieren", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends data to an existing archive file, copying only rows newer than the archive's
        /// latest booking date and older than the cutoff.
        /// </summary>
        public static bool AddToArchive()
        {
            Connection db = new Connection();
            try
            {
                int i = 0;
                // Datum konvertieren (HBCI)
                string sDatum = MibelixProcs.ConvDateString2Hbci(Global.gDatumBis.ToShortDateString());

                if (Global.gSichern)
                    // Named like NewArchive's copy (<file name>.aba9), so it cannot replace an
                    // archive <name>.aba9 beside the database.
                    File.Copy(Global.gDBName, Path.GetDirectoryName(Global.gDBName) + "\\" + Path.GetFileName(Global.gDBName) + ".aba9", true);

                // Unlike NewArchive, the target file is opened as it is, without copying the
                // template.
                RecordSet rsWork = new RecordSet("SELECT * FROM Optionen", Global.gDB);
                rsWork.MoveFirst();
                db = clsSecure.OpenConnection(Global.gDateiname);
                if (db == null) return false;
                RecordSet rsTo = new RecordSet("SELECT * FROM Optionen", db);
                rsTo.MoveFirst();
                if (rsWork.GetValue("Version") != rsTo.GetValue("Version"))
                {
                    MessageBox.Show(
                        "Die Datenbank ist in einer alten Version. Bitte konvertieren Sie die Datenbank zuvor in das neueste Format oder führen Sie ein Online-Update aus!",
                        "Daten archivieren", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                Global.gsInfo = "Alle Daten älter als " + MibelixProcs.ConvHbci2DateString(sDatum) + " erstellt am " + System.DateTime.Now.ToShortDateString() + " um " + System.DateTime.Now.ToShortTimeString();
                Global.NewProgress("Daten archivieren", "Bankdaten kopieren", true);
                RecordSet rsBnk = new RecordSet("SELECT * FROM BankDaten", Global.gDB);
                RecordSet rsKto = new RecordSet("SELECT * FROM Konten", Global.gDB);
                RecordSet rsSam = new RecordSet("SELECT * FROM SammelAufträge WHERE (Status = 1 OR Status = 4)", Global.gDB);
                rsTo = new RecordSet("SELECT * FROM BankDaten", db);
                RecordSet rsKtoArchiv = new RecordSet("SELECT * FROM Konten", db);
                RecordSet rsIx = new RecordSet();
                int iMaxKto = rsIx.GetMax("Nr", "Konten", db);
                rsIx = new RecordSet();
                int iMaxData = rsIx.GetMax("ID", "Daten", db);
                db.BeginTrans();

                // A bank row is added only when its ID is not yet in the archive.
                foreach (int LogIn in Global.gBankIDs)
                {
                    if (LogIn > 0)
                    {
                        rsTo.Filter("ID = " + LogIn.ToString());
                        if (rsTo.EOF)
                        {
                            rsBnk.Filter("ID = " + LogIn.ToString());
                            rsBnk.MoveFirst();
                            rsTo.AddNew();
                            CopyRecordset(rsBnk, rsTo);
                        }
                    }
                }
                rsTo.Update();

                Global.SetProgress(10, "Konto-Daten kopieren");
                // Accounts missing from the archive are added with Nr numbered on from the
                // archive's maximum: with a maximum of 8, new accounts get 9, 10 and so on.
                foreach (int Kto in Global.gKontoIDs)
                {
                    rsKtoArchiv.Filter("ID = " + Kto.ToString());
                    rsKtoArchiv.MoveFirst();
                    if (rsKtoArchiv.EOF)
                    {
                        rsKto.Filter("ID = " + Kto.ToString());
                        rsKto.MoveFirst();
                        rsKtoArchiv.AddNew();
                        CopyRecordset(rsKto, rsKtoArchiv);
                        rsKtoArchiv.SetLong("Nr", ++iMaxKto);
                    }
                }

                rsKtoArchiv.Update();
                db.CommitTrans();
                rsTo = new RecordSet();
                // Latest booking date already archived; both bounds below are strict, so rows
                // dated exactly on this day are not copied again.
                string sMindatum = rsTo.GetMax("Buchungsdatum", "Umsätze", db).ToString();

                Global.SetProgress(20, "Umsätze kopieren");
                i = CopyData(db, "SELECT * FROM Umsätze", "Umsätze", " where Buchungsdatum < '" + sDatum + "' and Buchungsdatum > '" + sMindatum + "'", true);
                Global.SetProgress(40, "Umsätze Zusatz kopieren");
                i = CopyData(db, "SELECT * FROM UmsZusatz", "UmsZusatz", " where Buchungsdatum < '" + sDatum + "' and Buchungsdatum > '" + sMindatum + "'", true);

                Global.SetProgress(60, "Offene Umsätze kopieren");
                i = CopyData(db, "SELECT * FROM OffeneUmsätze", "OffeneUmsätze", " where Buchungsdatum < '" + sDatum + "' and Buchungsdatum > '" + sMindatum + "'", true);
                Global.SetProgress(70, "gesendete Aufträge kopieren");
                i = CopyData(db, "SELECT * FROM Aufträge", "Aufträge", " where status = 4 and Datum < '" + sDatum + "' and Datum > '" + sMindatum + "'", true);
                Global.SetProgress(80, "Sammel-Aufträge kopieren");
                // The batch orders read earlier are narrowed to the same date window before their
                // single entries are copied.
                rsSam.Filter("Datum < '" + sDatum + "' and Datum > '" + sMindatum + "'");
                rsSam.MoveFirst();
                while (!rsSam.EOF)
                {
                    i = CopyData(db, "SELECT * FROM SammelEinzel", "SammelEinzel", " WHERE SammelID = " + rsSam.GetLong("ID").ToString(), true);
                    rsSam.MoveNext();
                }
                i = CopyData(db, "SELECT * FROM SammelAufträge", "SammelAufträge", " WHERE (Status = 1 OR Status = 4) AND Datum < '" + sDatum + "' and Datum > '" + sMindatum + "'", true);

                Global.SetProgress(90, "Kategorien kopieren");
                // Categories and payees are not merged: the archive's rows are deleted and
                // replaced by the full current source tables, never deleting from the source.
                db.Execute("delete from Kategorien");
                i = CopyData(db, "SELECT * FROM Kategorien", "Kategorien", "", false);
                Global.SetProgress(95, "Empfänger kopieren");
                db.Execute("delete from Empfänger");
                i = CopyData(db, "SELECT * FROM Empfänger", "Empfänger", "", false);

                rsTo = new RecordSet("SELECT * FROM Daten", db);
                db.BeginTrans();
                Global.gsInfo = "Alle Daten zwischen " + MibelixProcs.ConvHbci2DateString(sMindatum) + " und " + MibelixProcs.ConvHbci2DateString(sDatum) + " erstellt am " + System.DateTime.Now.ToShortDateString() + " um " + System.DateTime.Now.ToShortTimeString();
                rsTo.AddNew();
                // New info row takes the archive's highest Daten ID plus one and records the
                // appended date range.
                rsTo.SetLong("ID", iMaxData + 1);
                rsTo.SetValue("Daten", Global.gsInfo);
                rsTo.SetLong("Flag", 1);
                rsTo.SetLong("Typ", 99);
                rsTo.SetValue("Datum", MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()));
                rsTo.Update();
                db.CommitTrans();
                Global.CloseProgress();
                rsSam.Close();
                rsKto.Close();
                rsKtoArchiv.Close();
                rsBnk.Close();
                rsTo.Close();
                db.Close();

                // Vacuum runs on the source connection after the archive is closed, following any
                // deletions made during the run.
                Global.gDB.Vacuum();
            }
            catch (Exception ex)
            {
                Global.CloseProgress();
                db.RollbackTrans();
                MessageBox.Show(ex.Message, "Daten archivieren", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens a database with the given password; when the connection asks for a logon, it
        /// prompts for a password and retries recursively until it opens, the dialog is cancelled
        /// or another state comes back.
        /// </summary>
        private static Connection OpenDB(string sDB, string sPass)
        {
            Connection db = new Connection(sDB, sPass);
            switch (db.State())
            {
                case Connection.ConnectionStates.odbcNone:
                    return null;

                case Connection.ConnectionStates.odbcOpen:
                    return db;

                case Connection.ConnectionStates.odbcNeedLogon:
                    InputBox iBox = new InputBox
                    {
                        MinWidth = 200,
                        MinHeight = 100,
                        Password = true,
                    };

                    iBox.Title = "Archiv Passwort eigeben";
                    iBox.ShowDialog();
                    if (iBox.DialogResult == true)
                    {
                        sPass = iBox.Result;
                        db = OpenDB(sDB, sPass);
                        return db;
                    }
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Copies every source row matching sql + where into the same table of the archive in one
        /// transaction and returns how many rows were added. sql must begin with exactly "SELECT *
        /// FROM", since the delete statement is built from it.
        /// </summary>
        private static int CopyData(Connection db, string sql, string sTable, string where, bool bClean)
        {
            int i = 0;
            int iCount = 0;
            try
            {
                RecordSet rsp = new RecordSet(sql + where, Global.gDB);
                // The target query has no filter; it is used only to add rows.
                RecordSet rsn = new RecordSet(sql, db);
                db.BeginTrans();
                iCount = rsp.RecordCount;
                rsp.MoveFirst();
                while (!rsp.EOF)
                {
                    rsn.AddNew();
                    CopyRecordset(rsp, rsn);
                    rsp.MoveNext();
                    i++;
                }
                rsn.Update();
                db.CommitTrans();
                if (Global.gEntfern & bClean)
                {
                    // Example: "SELECT * FROM Umsätze where Buchungsdatum < 'x'" becomes "Delete
                    // From Umsätze where Buchungsdatum < 'x'", the same rows that were just
                    // copied.
                    string sql2 = (sql + where).Replace("SELECT * FROM", "Delete From");
                    // The delete runs on the source connection, after the archive commit.
                    Global.gDB.Execute(sql2);
                    Global.gEntfernt = true;
                }
                Global.gfrm.v.ShowProgress("Es wurden " + i.ToString() + " " + sTable + " archiviert");
            }
            catch (Exception ex)
            {
                // On failure the archive rows of this call are rolled back and no delete reaches
                // the source, since the delete comes after the commit; the partial count i is
                // still returned.
                db.RollbackTrans();
                Global.gsInfo = "Es wurden nur " + i.ToString() + " von insgesammt " + iCount.ToString() + " Einträgen archiviert!" + Environment.NewLine
                                + "Es werden keine Änderungen an der Benutzer-Datenbank vorgenommen." + Environment.NewLine
                                + "FEHLER: " + ex.Message;
                MessageBox.Show(Global.gsInfo, "Daten archivieren", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return i;
        }
        /// <summary>
        /// Copies the current row column by column by position, so both tables need the same column
        /// order and the target at least as many columns; the caller must have called AddNew on
        /// rsTo.
        /// </summary>
        private static void CopyRecordset(RecordSet rsFrom, RecordSet rsTo)
        {
            for (int i = 0; i < rsFrom.ColumnCount; i++)
            {
                rsTo.SetField(i, rsFrom.GetField(i));
            }
        }
    }
}

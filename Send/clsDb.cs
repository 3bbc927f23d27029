/*
 * Reads and writes the bank database behind the online-banking sender. It loads a BankDaten row
 * into the shared Global.Hb.User before a session, marks sent orders, clears order flags, stores
 * fetched standing and collective order lists, keeps the session journal and rewrites a bank's
 * address. Every query runs on the shared Global.Db connection, so that connection must be set
 * before any method here is called. SucheBankByID and SucheKontoByID open a caller-supplied
 * RecordSet on the matching row, and HbSetUserByID, CheckDatei and DbWriteNewUrl then read and
 * update that row. The Bestand writers take their entries from Global.Hb.Bestand, which is indexed
 * from 1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Parser;
using System.IO;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Exe;

namespace Mibelix.Syleno.Send
{
    static class clsDb
    {
        #region HBCI
        /// <summary>
        /// Copies one BankDaten row into Global.Hb.User, field by field. Pos names the step in
        /// progress, so an exception's log entry and message box say which field failed, for
        /// example "bei URL". Returns false when Global.Hb is null, the bank ID is 0 or not found,
        /// the security file check fails, or any step throws.
        /// </summary>
        public static bool HbSetUserByID(clsBank Bank)
        {
            string Pos = "start";
            try
            {
                // rsBank is opened by SucheBankByID and stays on the bank row for all reads and
                // for the address update below.
                RecordSet rsBank = new RecordSet();

                if (Global.Hb != null)
                {
                    Pos = "SucheBank";
                    if (SucheBankByID(Bank.BankID, rsBank))
                    {
                        // Global.BankId and Global.BankFlags are set as soon as the row is found,
                        // before any later step can fail.
                        Global.BankId = Bank.BankID;
                        Global.BankFlags = rsBank.GetLong("Flags");

                        Pos = "BLZ";
                        Global.Hb.User.BLZOnline = rsBank.GetValue("Bankleitzahl");

                        Pos = "BankName";
                        Global.Hb.User.BankName = rsBank.GetValue("BankName");

                        Pos = "ListeSendeKonten";
                        // The account list comes from clsSend.ListeSendeKonten for the passed
                        // bank, not from this row.
                        Global.Hb.User.Konten = clsSend.ListeSendeKonten(Bank, false);

                        Pos = "PIN";
                        Global.Hb.User.PIN = rsBank.GetValue("PIN");
                        Global.Hb.User.LogFileName = Global.LogFileName;

                        Pos = "Benutzer";
                        Global.Hb.User.Benutzer = rsBank.GetValue("Benutzerkennung");


                        Pos = "KundenID";
                        // A customer ID on the passed bank object takes precedence; the stored
                        // KundenID is used only when that one is null or empty.
                        if (string.IsNullOrEmpty(Bank.KundenID))
                        {
                            Global.Hb.User.KundenId = rsBank.GetValue("KundenID");
                        }
                        else
                        {
                            Global.Hb.User.KundenId = Bank.KundenID;
                        }
                        Pos = "URL";
                        string sURL = rsBank.GetValue("Kommunikationsadresse");
                        // 1. Schrägstrich bei URL entfernen
                        if (sURL.StartsWith("/"))
                            sURL = sURL.Substring(1);
                        // The stripped address is written back to the bank row, so the change is
                        // stored, not just used for this session. Only one leading slash goes:
                        // "//x" becomes "/x".
                        rsBank.SetValue("Kommunikationsadresse", sURL);
                        rsBank.Update();
                        Global.Hb.User.IPAddress = sURL;

                        Pos = "Port";
                        Global.Hb.User.Port = rsBank.GetLong("Port");

                        Pos = "HBCIVersion";
                        Global.Hb.User.HbciVersion = rsBank.GetLong("HBCIVersion");

                        Pos = "Medium";
                        // Medium and SecModus must be set before the file branch below, which
                        // tests both.
                        Global.Hb.User.Medium = (TorroTo.HbMedium)rsBank.GetLong("Sicherheitsmedium");
                        Global.Hb.User.SecModus = (TorroTo.HbSecModus)rsBank.GetLong("Sicherheitsmodus");
                        Pos = "Datei";
                        // For a disk medium the stored name is made a full path and, except in
                        // PIN/TAN mode, checked by CheckDatei, which may also switch SecModus.
                        // While clsFirstInit.IsInit is set this block is skipped and DiskFileName
                        // keeps its earlier value. Other media take the stored name unchanged.
                        if (Global.Hb.User.Medium == TorroTo.HbMedium.HB_DISK)
                        {
                            if (!clsFirstInit.IsInit)
                            {
                                Global.Hb.User.DiskFileName = MibelixOption.GetFullPath(rsBank.GetValue("SicherheitsDatei"));
                                if (Global.Hb.User.SecModus != TorroTo.HbSecModus.HB_HBCI_PIN_TAN)
                                {
                                    if (!CheckDatei(Global.Hb.User.SecModus, Global.Hb.User.DiskFileName, rsBank))
                                    {
                                        Log.Add("SetUserByID: CheckDatei = false");
                                        return false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            Global.Hb.User.DiskFileName = rsBank.GetValue("SicherheitsDatei");
                        }

                        // BPDVersion is reset to 0 here while the BPD text itself is loaded from
                        // the row further down.
                        Global.Hb.User.BPDVersion = 0;
                        Global.Hb.User.UPDVersion = rsBank.GetLong("UPDVersion");

                        Global.Hb.User.TANVerfahren = "";
                        Global.Hb.User.TANVerfErlaubt = "";
                        Global.Hb.User.TANVerfahren = rsBank.GetValue("TANVerfahren");
                        Global.Hb.User.TANVerfErlaubt = rsBank.GetValue("TANVerfErlaubt");
                        Global.Hb.User.TANMediumBez = rsBank.GetValue("TANMediumBez");

                        Global.Hb.User.BPD = rsBank.GetValue("BPD");

                        Global.Hb.User.Flags = rsBank.GetLong("Flags");

                        rsBank.Close();
                        rsBank = null;
                        return true;
                    }
                    MessageBox.Show("Bank nicht gefunden", "HbSend.HbSetUser");
                    return false;
                }
                MessageBox.Show("Online-Funktionen nicht verfügbar: Global.Hb = null", "MibelixHbSend.dll: HbSetUser");
                return false;
            }
            catch (Exception ex)
            {
                Log.Add("HbSetUserByID Exception at " + Pos);
                Log.Add(ex.ToString());
                MessageBox.Show("Fehler beim Lesen der BankDaten bei " + Pos + ":\n\n" + ex.Message, "Send.SetUserByID");
                return false;
            }
        }

        /// <summary>
        /// Opens rsBank on the BankDaten row with this ID and reports whether one exists. An ID of
        /// 0 returns false without opening the record set. The caller owns rsBank, which is left on
        /// the found row for reading and updating.
        /// </summary>
        public static bool SucheBankByID(int BankID, RecordSet rsBank)
        {
            if (BankID != 0)
            {
                string strSQL = "SELECT * FROM BankDaten WHERE ID = " + BankID.ToString();
                rsBank.Open(strSQL, Global.Db);
                rsBank.MoveFirst();
                if (!rsBank.EOF)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same lookup on the Konten table, but without the zero check, so ID 0 is queried like any
        /// other value.
        /// </summary>
        public static bool SucheKontoByID(int KontoID, RecordSet rsKonto)
        {
            string strSQL = "SELECT * FROM Konten WHERE ID = " + KontoID.ToString();
            rsKonto.Open(strSQL, Global.Db);
            rsKonto.MoveFirst();
            if (!rsKonto.EOF)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns the current row of rsAuftr into a sent order: type, date and time stamps, and the
        /// purpose text with its text blocks expanded. No Update is issued here, so the caller must
        /// save the row. Errors are shown in a message box and not rethrown.
        /// </summary>
        public static void SetAuftragAsSent(RecordSet rsAuftr)
        {
            string s;
            string name;
            bool HasName = false;
            try
            {
                rsAuftr.SetLong("Typ", (int)DbDataType.AuftragSent);
                rsAuftr.SetValue("Datum", MibelixProcs.TodayHbci());
                rsAuftr.SetValue("Zeit", MibelixProcs.NowHbci());

                // Textbausteine in VWZ eintragen
                rsAuftr.SetValue("VWZ", AutoText.Get(rsAuftr.GetValue("VWZ")));

                // A new signature is built only when sent orders are saved per user and the order
                // has a non-empty Betrag.
                if (UserSave.SaveSend)
                {
                    string betrag = rsAuftr.GetValue("Betrag");
                    if (betrag != "")
                    {
                        s = rsAuftr.GetValue("Signatur");
                        Log.Add("Signatur = " + s);
                        // The stored Signatur is split into its saved-user part; the parsed name
                        // is then replaced by the current UserSave.Name, and HasName is set when
                        // the parsed part is non-empty.
                        clsUserSave.AuftrGetSavedUser(s, out s, out name);
                        name = UserSave.Name;
                        if (!string.IsNullOrEmpty(s))
                        {
                            HasName = true;
                        }
                        string ns = clsUserSave.AuftrSetSavedUser(s, name, HasName, UserSave.SaveSend);
                        Log.Add("Signatur neu = " + ns);
                        rsAuftr.SetValue("Signatur", ns);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "HbDoneRequest");
            }
        }

        /// <summary>
        /// Clears bit 0 of Flags for every plain order whose flags are non-zero. The mask 65534
        /// keeps bits 1 to 15 and drops bit 0 and any bit above 15: Flags 5 becomes 4, while Flags
        /// 4 is left untouched because bit 0 is not set.
        /// </summary>
        public static void HbAuftraegeFlagsOK()
        {
            RecordSet rsAuftrag = new RecordSet("SELECT * FROM Aufträge WHERE Flags <> 0 AND Typ = " + ((int)DbDataType.Auftrag).ToString(), Global.Db);
            rsAuftrag.MoveFirst();
            while (!rsAuftrag.EOF)
            {
                if ((rsAuftrag.GetLong("Flags") & 1) == 1)
                {
                    rsAuftrag.SetLong("Flags", (rsAuftrag.GetLong("Flags") & 65534));
                    rsAuftrag.Update();
                }
                rsAuftrag.MoveNext();
            }
            rsAuftrag.Close();
        }
        
        public static void LöscheNeueAufträge()
        {
            // Deletes every order row whose Status equals the AuftragNew value, in one statement.
            Global.Db.Execute("DELETE FROM Aufträge WHERE Status = " + ((int)DbDataType.AuftragNew).ToString());
        }

        /// <summary>
        /// Appends the current log as one journal row in Daten, then deletes journal rows older
        /// than the retention period. Returns at once when Global.Db is null, so callers that clear
        /// Global.Db must call this first.
        /// </summary>
        public static void WriteLogToDb()
        {
            if (Global.Db == null)
                return;
            string zStr = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProtFileSaveDays);
            if (string.IsNullOrEmpty(zStr))
            {
                zStr = "14";
            }
            // Retention days come from the ProtFileSaveDays setting; empty gives 14, and anything
            // outside 0 to 90 also falls back to 14, so "120" becomes 14 while "30" stays 30.
            int iSaveDays = MibelixProcs.StringToInt(zStr);
            if (iSaveDays < 0 || iSaveDays > 90)
            {
                iSaveDays = 14;
            }
            // With 0 days no journal row is written, but the delete below still runs with today's
            // date and removes every journal row dated before today.
            if (iSaveDays > 0)
            {
                RecordSet rsDaten = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)DbDataType.Journal).ToString(), Global.Db);
                rsDaten.AddNew();
                // The new ID is the table's current maximum plus 1, read right before the insert.
                rsDaten.SetLong("ID", FindLastID("Daten") + 1);
                rsDaten.SetLong("Typ", (int)DbDataType.Journal);
                rsDaten.SetValue("Datum", MibelixProcs.TodayHbci());
                rsDaten.SetValue("Zeit", MibelixProcs.NowHbci());
                rsDaten.SetValue("Daten", Log.GetLog());
                rsDaten.SetValue("Titel", Log.Titel);
                rsDaten.Update();
                rsDaten.Close();
            }
            // alte Logs löschen:
            Global.Db.Execute("DELETE FROM Daten WHERE Typ = " + ((int)DbDataType.Journal).ToString() + " AND Datum < " + MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-iSaveDays)));
        }

        /// <summary>
        /// Returns the pos-th tab-separated field, counting from 1: for "a\tb", pos 2 gives "b" and
        /// pos 3 gives an empty string. pos is expected to be 1 or more.
        /// </summary>
        public static string DbSplitWert(string s, int pos=1)
        {
            string[] teile = s.Split('\t');
            if (teile.Length >= pos)
                return teile[pos-1];
            else
                return "";
        }

        /// <summary>
        /// Prepares text for the quoted SQL literals built in this class by doubling each single
        /// quote, so O'Neil becomes O''Neil; null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null)
                return "";
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Replaces the stored order list of one kind for one account with the list now in
        /// Global.Hb.Bestand. Kennung selects the kind: HICDB also removes HIDAB rows, HICSB also
        /// HITUB rows, HIDBS only its own. Categories the user assigned are carried over by
        /// AuftragsID. Any exception is logged with the step in Pos and not rethrown.
        /// </summary>
        public static void WriteBestandToDb(string Kennung, int KtoID)
        {
            string Pos = "";
            try
            {
                string s = "";
                int Typ = 0;

                // Kategorien der bisherigen Aufträge vor dem Löschen sichern:
                Dictionary<string, int> dKat = new Dictionary<string, int>();
                // First pass: remember the category of each existing row not yet marked deleted,
                // keyed by AuftragsID. A duplicate ID makes Add throw, which is swallowed, so the
                // first category seen for an ID wins.
                RecordSet rs = new RecordSet("SELECT * FROM Bestand WHERE Kennung = '" + SqlText(Kennung) + "' AND KontoID = " + KtoID.ToString(), Global.Db);
                while (!rs.EOF)
                {
                    if (rs.GetLong("Status") < (int)BestandStatus.Geloescht)
                    {
                        try
                        {
                            dKat.Add(rs.GetValue("AuftragsID"), rs.GetLong("Kategorie"));
                        }
                        catch (Exception)
                        {
                        }
                    }
                    rs.MoveNext();
                }
                rs.Close();
                rs = null;

                switch (Kennung)
                {
                    case "HICDB":
                        s = "(Kennung = '" + SqlText(Kennung) + "' OR Kennung = 'HIDAB')";
                        Typ = (int)AuftragsTyp.Lastschriftabruf;
                        break;
                    case "HICSB":
                        s = "(Kennung = '" + SqlText(Kennung) + "' OR Kennung = 'HITUB')";
                        Typ = (int)AuftragsTyp.Ueberweisung;
                        break;
                    case "HIDBS":
                        s = "Kennung = '" + SqlText(Kennung) + "'";
                        Typ = (int)AuftragsTyp.Dauerauftrag;
                        break;
                }
                // All rows of the selected kinds for this account are removed before the new list
                // is inserted, which is why their categories were saved first.
                Global.Db.Execute("DELETE FROM Bestand WHERE " + s + " AND KontoID = " + KtoID.ToString());

                // für aktuelle Sparte ist die Anzahl der neuen Aufträge in Hb.Bestand.Count

                int MaxId = FindLastID("Bestand");

                if (Global.Hb.Bestand.Count > 0)
                {
                    // The ID = 0 query opens the table for AddNew. IDs continue from the table
                    // maximum: with a maximum of 41 and three entries the new rows get 42, 43 and
                    // 44.
                    RecordSet rsBestand = new RecordSet("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
                    // Global.Hb.Bestand is indexed from 1 to Count inclusive.
                    for (int i = 1; i <= Global.Hb.Bestand.Count; i++)
                    {
                        rsBestand.AddNew();
                        MaxId++;
                        rsBestand.SetLong("ID", MaxId);
                        rsBestand.SetValue("Kennung", Kennung);
                        rsBestand.SetLong("Typ", Typ);
                        rsBestand.SetLong("KontoID", KtoID);
                        // The counterparty's IBAN and BIC go into the EmpfKonto and EmpfBLZ
                        // columns.
                        rsBestand.SetValue("EmpfKonto", Global.Hb.Bestand[i].GegenKonto.IBAN);
                        rsBestand.SetValue("EmpfBLZ", Global.Hb.Bestand[i].GegenKonto.BIC);
                        Pos = "Name";
                        rsBestand.SetValue("Name", Global.Hb.Bestand[i].Name.get_Item());
                        Pos = "Betrag";
                        rsBestand.SetValue("Betrag", MibelixProcs.FormatBetrag( Global.Hb.Bestand[i].Betrag.get_Wert()));
                        Pos = "Whr";
                        rsBestand.SetValue("Währung", Global.Hb.Bestand[i].Betrag.get_Währung());
                        Pos = "Textschl";
                        rsBestand.SetValue("TextSchl", Global.Hb.Bestand[i].TextSchlStr);
                        rsBestand.SetValue("VWZ", Global.Hb.Bestand[i].Vwz.get_Item());
                        Pos = "AusfDatum";
                        rsBestand.SetValue("AusfDatum", Global.Hb.Bestand[i].AusfDatum);
                        rsBestand.SetValue("Erstmals", Global.Hb.Bestand[i].ErstmalsAusf);
                        rsBestand.SetValue("AuftragsID", Global.Hb.Bestand[i].AuftragsId);
                        Pos = "ZeitEinh";
                        rsBestand.SetValue("ZeitEinheit", Global.Hb.Bestand[i].ZeitEinheit);
                        // Turnus and AusfTag arrive as strings and are stored as numbers through
                        // StringToInt.
                        rsBestand.SetLong("Turnus", MibelixProcs.StringToInt(Global.Hb.Bestand[i].Turnus));
                        rsBestand.SetLong("AusfTag", MibelixProcs.StringToInt(Global.Hb.Bestand[i].AusfTag));
                        Pos = "Letztmals";
                        rsBestand.SetValue("Letztmals", Global.Hb.Bestand[i].LetztmalsAusf);
                        // A failure writing EndToEndId is only logged, so the remaining fields of
                        // the row are still filled.
                        try
                        {
                            rsBestand.SetValue("EndToEndId", Global.Hb.Bestand[i].EndToEndId);
                        }
                        catch (Exception ex)
                        {
                            Log.Add("WriteBestandToDb: Exception bei EndToEndID");
                            Log.Add(ex.ToString());
                        }
                        rsBestand.SetBool("Aenderbar", Global.Hb.Bestand[i].Aenderbar);
                        rsBestand.SetBool("Loeschbar", Global.Hb.Bestand[i].Loeschbar);
                        // Restauriere Kategorie eines gelöschten Auftrags
                        for(int kk=0;kk<dKat.Count;kk++)
                        {
                            // If the order ID is in the saved map, its earlier category is copied
                            // to the new row; otherwise Kategorie keeps the new row's default.
                            if (dKat.ContainsKey(rsBestand.GetValue("AuftragsID")))
                            {
                                rsBestand.SetLong("Kategorie", dKat[rsBestand.GetValue("AuftragsID")]);
                                break;
                            }
                        }
                    }
                    Pos = "Update";
                    rsBestand.Update();
                    rsBestand.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Add("WriteBestandToDb: Exception at Pos = " + Pos);
                Log.Add(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the highest ID in sTable through RecordSet.GetMax on Global.Db; callers add 1
        /// for each new row.
        /// </summary>
        public static int FindLastID(string sTable)
        {
            RecordSet rsAuftrag = new RecordSet();
            
            int MaxId = rsAuftrag.GetMax("ID", sTable, Global.Db);

            rsAuftrag = null;
            return MaxId;
        }

        /// <summary>
        /// Checks the security file of a disk medium against the bank's security mode. Returns
        /// false with a message when the file is missing or has one of the rejected formats. The
        /// known Mibelix formats map to RDH-1, RDH-2, RDH-10 or RAH-10; any other format maps to
        /// HB_BTX_PIN_TAN, named "unbekannt". A matching mode returns true; otherwise the user is
        /// asked whether to switch.
        /// </summary>
        private static bool CheckDatei(TorroTo.HbSecModus Modus, string Datei, RecordSet rsBank)
        {
            if (!File.Exists(Datei))
            {
                Log.Add("CheckDatei: Datei nicht gefunden: " + Datei);
                MibelixOption.MsgBox("Sicherheitsdatei nicht gefunden:" + Environment.NewLine + Datei + Environment.NewLine + Environment.NewLine
                    + "Bitte überprüfen Sie, ob die Datei vorhanden ist und ändern Sie ggf. den Pfad zur Datei ab über 'Verwalten > Konten verwalten' > 'Ändern' > 'Zugänge / Medien'.");
                return false;
            }
            string pfad = Datei;
            // DiskFormat takes its path by ref, so the separate local pfad is passed and Datei
            // keeps its value.
            TorroTo.mibelixDiskFormat DateiFormat = Global.Hb.DiskFormat(ref pfad);
            switch (DateiFormat)
            {
                case TorroTo.mibelixDiskFormat.HbDFormatDataDesign:
                case TorroTo.mibelixDiskFormat.HbDFormatSIZ:
                case TorroTo.mibelixDiskFormat.HbDFormatSIZ_RDH_10:
                case TorroTo.mibelixDiskFormat.HbDFormatSIZ_RDH_2:
                case TorroTo.mibelixDiskFormat.HbDFormatUnknown:
                    Log.Add("CheckDatei: Ungültiges Format: " + Datei);
                    MibelixOption.MsgBox("Dies ist keine Sicherheitsdatei von " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.Ident));
                    return false;
            }
            TorroTo.HbSecModus DateiModus;
            string ModusName;
            if (DateiFormat == TorroTo.mibelixDiskFormat.HbDFormatMibelix)
            {
                DateiModus = TorroTo.HbSecModus.HB_RDH;
                ModusName = "RDH-1";
            }
            else if (DateiFormat == TorroTo.mibelixDiskFormat.HbDFormatMibelix_RDH_2)
            {
                DateiModus = TorroTo.HbSecModus.HB_RDH_2;
                ModusName = "RDH-2";
            }
            else if (DateiFormat == TorroTo.mibelixDiskFormat.HbDFormatMibelix_RDH_10)
            {
                DateiModus = TorroTo.HbSecModus.HB_RDH_10;
                ModusName = "RDH-10";
            }
            else if (DateiFormat == TorroTo.mibelixDiskFormat.HbDFormatMibelix_RAH_10)
            {
                DateiModus = TorroTo.HbSecModus.HB_RAH_10;
                ModusName = "RAH-10";
            }
            else
            {
                DateiModus = TorroTo.HbSecModus.HB_BTX_PIN_TAN;
                ModusName = "unbekannt";
            }
            Log.Add("CheckDatei: DateiModus = " + DateiModus.ToString());
            if (DateiModus == Modus)
            {
                return true;
            }
            // No is the default button, and choosing it returns false so HbSetUserByID stops.
            if (MibelixOption.MsgBox("Diese Sicherheitsdatei ist eine Datei für den Sicherheitsmodus " + ModusName + Environment.NewLine +
                  "Ihr Zugang ist aktuell mit anderem Sicherheitsmodus eingerichtet." + Environment.NewLine +
                  "Möchten Sie die Datei verwenden und den Modus umstellen?",
                  "Datei-Modus", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // The bank row and Global.Hb.User.SecModus are both updated, so the current
                // session uses the new mode as well.
                Modus = DateiModus;
                Global.Hb.User.SecModus = Modus;
                rsBank.SetLong("Sicherheitsmodus", (int)Modus);
                rsBank.Update();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the stored collective-order status rows for one Kennung and account with the
        /// entries in Global.Hb.Bestand. Existing rows are deleted first and new IDs continue from
        /// the table maximum. Entry fields are reused: ErstmalsAusf goes into Datum and Turnus,
        /// parsed as a number, into Anzahl. Betrag is stored as returned by get_Wert, without
        /// FormatBetrag.
        /// </summary>
        public static void WriteSammelBestandToDb(string Kennung, int KtoID)
        {
            Global.Db.Execute("DELETE FROM Sammelaufträge WHERE Typ = " + ((int)DbDataType.AuftragStatSam).ToString() + " AND Kennung = '" + SqlText(Kennung) + "' AND KontoID = " + KtoID.ToString());

            int MaxId = FindLastID("Sammelaufträge");

            if (Global.Hb.Bestand.Count > 0)
            {
                RecordSet rsSammel = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = 0", Global.Db);
                for (int i = 1; i <= Global.Hb.Bestand.Count; i++)
                {
                    rsSammel.AddNew();
                    rsSammel.SetValue("Kennung", Kennung);
                    MaxId++;
                    rsSammel.SetLong("ID", MaxId);
                    rsSammel.SetLong("Typ", (int)AuftragsTyp.SammelStatus);
                    rsSammel.SetLong("KontoID", KtoID);
                    rsSammel.SetValue("AusfDatum", Global.Hb.Bestand[i].AusfDatum);
                    rsSammel.SetValue("Datum", Global.Hb.Bestand[i].ErstmalsAusf);
                    rsSammel.SetValue("AuftragsID", Global.Hb.Bestand[i].AuftragsId);
                    rsSammel.SetLong("Anzahl", MibelixProcs.StringToInt(Global.Hb.Bestand[i].Turnus));
                    rsSammel.SetValue("Betrag", Global.Hb.Bestand[i].Betrag.get_Wert());
                }
                rsSammel.Update();
                rsSammel.Close();
            }
        }

        /// <summary>
        /// Stores a new address and HBCI version in the bank row, tells the user, then starts a
        /// sync for that bank through Global.SyncByURL. Global.Hb.User is not changed here, unlike
        /// the two-argument overload. Nothing happens if the bank is not found.
        /// </summary>
        public static void DbWriteNewUrl(int BankID, string url, int hbciVersion)
        {
            RecordSet rsBank = new RecordSet();
            if (SucheBankByID(BankID, rsBank))
            {
                rsBank.SetValue("Kommunikationsadresse", url);
                rsBank.SetLong("HBCIVersion", hbciVersion);
                rsBank.Update();
                MessageBox.Show("Die Zugangs-Daten wurden geändert. Es wird jetzt eine Synchronisierung durchgeführt." + System.Environment.NewLine + "Danach können Sie die Aufträge erneut versenden.", 
                    "Daten aktualisiert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                rsBank.Close();
                rsBank = null;

                Global.SyncByURL(BankID, url);
            }
        }
        /// <summary>
        /// Stores only the new address and also sets Global.Hb.User.IPAddress, so the running
        /// session uses it, then syncs. The record set is closed before the sync starts.
        /// </summary>
        public static void DbWriteNewUrl(int BankID, string url)
        {
            RecordSet rsBank = new RecordSet();
            if (SucheBankByID(BankID, rsBank))
            {
                Log.Add("DbWriteNewUrl: " + url );
                rsBank.SetValue("Kommunikationsadresse", url);
                rsBank.Update();
                Global.Hb.User.IPAddress = url;
                MessageBox.Show("Die URL wurde erfolgreich geändert. Es wird jetzt eine Synchronisierung durchgeführt.",
                    "URL aktualisiert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                rsBank.Close();
                rsBank = null;

                Global.SyncByURL(BankID, url);
            }
        }
        #endregion

    }
}

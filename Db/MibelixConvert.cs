/*
 * Brings the column definitions of a SQL Server database to a fixed set of nvarchar types by
 * running hard-coded ALTER TABLE statements, one string array per table. AlterColunmns first
 * rejects a missing connection or one that is not SQL Server. It then removes certain default
 * constraints, because SQL Server will not alter a column that a default constraint depends on,
 * and afterwards runs every array in a fixed table order. While it works it shows a progress
 * window held in the static field prg; NewProgress must run before SetProgress, and CloseProgress
 * runs on both the success and the error path. An exception stops the run and is reported through
 * sError and an optional message box, while the statements already executed stay in place.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;

namespace Mibelix.Syleno.Db
{
    /// <summary>
    /// Statische Klasse zum Anpassen von SQL-Server Datenbanken für MibelixSyleno.
    /// </summary>
    public static class MibelixConvert
    {
        /// <summary>
        /// Progress window of the running conversion. NewProgress sets it, SetProgress dereferences
        /// it without a null check, and CloseProgress closes it and resets it to null. Being
        /// static, it holds one window at a time, so a second NewProgress before CloseProgress
        /// replaces the reference to the first window.
        /// </summary>
        private static Option.MibelixProgress prg;


        /// <summary>
        /// Ändert die Spaltendefinitionen einer SQL-Server Datenbank für MibelixSyleno auf einen einheitlichen Standard. 
        /// </summary>
        /// <param name="Db">Anbindung an die SQL-Server Datenbank</param>
        /// <param name="sError">Ausgabe des Fehlers beim Ändern der Spaltendefinitionen</param>
        /// <param name="bVerbose">Mit Anzeige der Meldungsfenster</param>
        public static bool AlterColunmns(Connection Db, out string sError, bool bVerbose = false)
        {
            // The out parameter must be assigned on every path. It stays empty on the two early
            // returns below, so only an exception caught during execution fills it; a caller
            // cannot tell those two cases apart by sError alone.
            sError = "";
            // Null is checked first, before Db.DBType is read, so the else-if below never
            // dereferences a null connection.
            if (Db == null) {
                if (bVerbose) MessageBox.Show("Die Datenbank ist nicht geöffnet!", "SQL-Server: Spaltendefinitionen aktualisieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            else if (Db.DBType != eDBType.SQL_Server) {
                // Reached only for a connection whose DBType is not SQL_Server. The statements
                // below use SQL Server syntax such as sys.default_constraints, nvarchar(max) and
                // EXECUTE of dynamic SQL.
                if (bVerbose) MessageBox.Show("Die Spaltendefinitionen können nur mit die SQL-Server Lösung geändert werden!", "SQL-Server: Spaltendefinitionen aktualisieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Pg counts the tables whose name could be read from their first statement and drives
            // the percentage shown. It starts at 0 and is only ever incremented.
            int Pg = 0;
            int Pg_Max = 26;
            // sTbl, pos0 and pos1 are scratch values for cutting the table name out of each
            // array's first statement.
            string sTbl = "";
            int pos0 = 0;
            int pos1 = 0;

            try {

                // Opened inside the try so that the catch can close the window again if any later
                // step throws.
                NewProgress("SQL-Server Datenbank: Spaltendefinitionen aktualisieren", "Start", false);


                // The order of this list is the order in which tables are altered and the order of
                // the progress steps. Twenty-six arrays are added, and the percentage formula
                // below divides by 25, so the last table shows 100.
                List<string[]> ls = new List<string[]>();
                ls.Add(Aufträge);
                ls.Add(Auszüge);
                ls.Add(BankDaten);
                ls.Add(Benutzer);
                ls.Add(Bestand);
                ls.Add(Daten);
                ls.Add(Depot);
                ls.Add(DepotOrder);
                ls.Add(DepotVerlauf);
                ls.Add(Empfänger);
                ls.Add(Farben);
                ls.Add(Gruppen);
                ls.Add(Kategorien);
                ls.Add(Konten);
                ls.Add(Kostenstellen); 
                ls.Add(OffeneUmsätze);
                ls.Add(Optionen);
                ls.Add(Planung);
                ls.Add(Rechnungen);
                ls.Add(Regeln);
                ls.Add(Sammelaufträge);
                ls.Add(SammelEinzel);
                ls.Add(Umsätze);
                ls.Add(UmsZusatz);
                ls.Add(Zahlungen);
                ls.Add(Zahlungsverkehr);

                // Drop Constraint
                for (int i = 0; i < 15; i++) {
                    // Each execution assigns one matching constraint name to @var0, so each run
                    // removes at most one default constraint. The pattern is not tied to a column,
                    // hence it is repeated 15 times to remove up to 15 such constraints on
                    // Zahlungsverkehr before its columns are altered. Once none is left, @var0
                    // stays NULL and the IF turns the remaining runs into no-ops.
                    Db.Execute(Drop_Constraint_ZV[0]);
                }
                // Removes the default constraints on Umsätze.Name, Umsätze.Vwz, Zahlungen.MwSt and
                // Zahlungen.Zuletzt before the table loop. ALTER COLUMN on those columns would
                // fail while a default constraint still depends on them.
                foreach (string s in Drop_Constraint) {
                    Db.Execute(s);
                }
                
                




                // Each array stands for one table. Its first statement is also parsed for the
                // table name shown in the progress window, and this happens before any of the
                // table's statements run.
                foreach (string[] sl in ls) {
                    if (Pg >= 0) {
                        // Worked example for "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN ...":
                        // "[dbo]" starts at 11, plus 5 for "[dbo]" and 2 for ".[" gives 18, the
                        // first letter of the table name. "ALTER COLUMN" starts at 28; minus 2 for
                        // "] " gives 26, the closing bracket. So Substring(18, 8) yields
                        // "Aufträge".
                        pos0 = sl[0].IndexOf("[dbo]") + 7;
                        // The minus 2 assumes exactly one space between the closing bracket and
                        // ALTER COLUMN in the first statement of each array. With two spaces, the
                        // cut would keep the closing bracket in the shown name.
                        pos1 = sl[0].IndexOf("ALTER COLUMN") - 2;
                        // If the markers are missing, IndexOf returns -1, so pos0 becomes 6 and
                        // pos1 becomes -3. The name is then skipped and Pg is not advanced, but
                        // the table's statements still run.
                        if (pos1 > pos0) {
                            sTbl = sl[0].Substring(pos0, pos1 - pos0);
                            // Pg++ uses the old value, and integer division truncates before the
                            // result is passed as a double. The first table shows 0. The
                            // fourteenth, Konten with Pg 13, shows 1300 / 25 = 52. The
                            // twenty-sixth shows 2500 / 25 = 100.
                            SetProgress((Pg++ * 100 / 25), sTbl);
                        }
                    }

                    // Statements run one at a time in array order, and this method opens no
                    // transaction. If Execute throws, the remaining statements and tables are
                    // skipped, while those already executed stay applied. SQL Server rejects an
                    // ALTER COLUMN whose new length is shorter than data already stored, which
                    // ends the run here.
                    for (int i = 0; i < sl.Length; i++) {
                        Db.Execute(sl[i]);
                    }
                }

                // Closed before the success message. Because CloseProgress resets prg to null, the
                // second call in the catch does nothing if the message box itself throws.
                CloseProgress();

                if (bVerbose) MessageBox.Show("Die Spaltendefinitionen wurde erfoglreich aktuaslisiert.", "SQL-Server: Spaltendefinitionen aktualisieren", MessageBoxButton.OK, MessageBoxImage.Information);

            }
            catch (Exception ex) {
                // Closes the window on the failure path too. Without this, the window opened by
                // NewProgress would stay open after the method returns.
                CloseProgress();
                if (bVerbose) MessageBox.Show($"Ein Fehler ist aufgetreten!\r\nBitte versuchen Sie es erneut\r\n\r\n{ex.ToString()}",
                    "SQL-Server: Spaltendefinitionen aktualisieren", MessageBoxButton.OK, MessageBoxImage.Error);
                // ex.ToString() carries the exception type, message and stack trace, not only the
                // message, both in the box and in sError.
                sError = ex.ToString();
                // False after an exception means the schema may be partly converted, because every
                // statement before the failing one has already been executed.
                return false;
            }

            // True only when every drop and alter statement ran without throwing.
            return true;
        }

        /// <summary>
        /// Creates the progress window, stores it in prg and shows it. It must run before
        /// SetProgress, which uses prg without checking it.
        /// </summary>
        private static void NewProgress(string sTitel, string sText, bool bCancel)
        {
            prg = new Option.MibelixProgress(sTitel, sText, bCancel);
            prg.MinWidth = 400;
            prg.Show();
        }

        /// <summary>
        /// Closes the current progress window if there is one. The null check makes repeated calls,
        /// and calls before NewProgress, do nothing. After it runs, SetProgress would throw on the
        /// null field until NewProgress runs again.
        /// </summary>
        private static void CloseProgress()
        {
            if (prg == null) return;
            prg.Close();
            prg = null;
        }

        /// <summary>
        /// Sets the bar value and the label of the window opened by NewProgress. AlterColunmns
        /// always passes a value from 0 to 100 and the table name, so the default text is not used
        /// on that path.
        /// </summary>
        private static void SetProgress(double dPcnt, string sText = "Fortschritt: ")
        {
            prg.Progress = dPcnt;
            prg.Text = sText;
        }



        /// <summary>
        /// Definitionen der Felder für die Tabelle
        /// </summary>
        private static string[] Aufträge = new string[] {
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Kennung][nvarchar](16) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [EmpfKonto] [nvarchar] (72) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [EmpfBLZ] [nvarchar] (72) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [BankLand] [nvarchar] (12) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Betrag] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Währung] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Name] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Vwz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [AusfDatum] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [DatumVon] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [DatumBis] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [TextSchl] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Zeiteinheit] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [AuftragsID] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Memo] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [TAN] [nvarchar] (28) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [ErrText] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Datum] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Zeit] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Signatur] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [GläubigerID] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Mandatsref] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [EndToEndId] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Notiz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Zusatz] [nvarchar] (max) "
            };

        /// <summary>
        /// Only the first entry is parsed for the progress name, and it follows the same "] ALTER
        /// COLUMN" layout as Aufträge. The double spaces in later entries only matter to SQL
        /// Server, which ignores them.
        /// </summary>
        private static string[] Auszüge = new string[] { 
                "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [Jahr][nvarchar](4) ",
                "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [Erstellart]  [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [Datum]  [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [DatumVon]  [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [DatumBis]  [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [Auszug]  [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [InfoRechnung]  [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [InfoKunde]  [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [AuszugName] [nvarchar] (max) "
            };

        /// <summary>
        /// BankDaten gets 22 statements. Columns such as Benutzerkennung (64) and Bankleitzahl (24)
        /// get bounded lengths, and they fail if stored values are longer. The text-like ones, such
        /// as Zusatz and the BankKey columns, become nvarchar(max).
        /// </summary>
        private static string[] BankDaten = new string[] {
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Benutzerkennung][nvarchar](64) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [MediumName]  [nvarchar] (max) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [KundenID] [nvarchar] (64) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Bankleitzahl] [nvarchar] (24) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [BankName][nvarchar] (255) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Kommunikationsadresse]  [nvarchar] (252) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Zusatz]  [nvarchar] (max) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [SicherheitsDatei] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [PIN][nvarchar] (80) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Versionen] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [INIBriefDatum] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [INIBriefUhrzeit]  [nvarchar] (16) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [GVs][nvarchar] (max) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TAN][nvarchar] (max) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TANVerfahren][nvarchar] (4) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TANVerfErlaubt]  [nvarchar] (max) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TANMediumBez][nvarchar] (max) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [FreistellBetrag]  [nvarchar] (16) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TANMedien][nvarchar] (max) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [BankKey1]  [nvarchar] (max) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [BankKey2]  [nvarchar] (max) ",
                "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [EbicsVersion]  [nvarchar] (8) "
            };

        /// <summary>
        /// The first entry has no space between COLUMN and the column name, which SQL Server
        /// accepts. The table name is still cut correctly because the parser only looks at the text
        /// before ALTER COLUMN.
        /// </summary>
        private static string[] Benutzer = new string[] {"ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Name][nvarchar](80) ",
                "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Pwd] [nvarchar] (104) ",
                "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Rechte] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Medien] [nvarchar] (max) ","ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Zusatz] [nvarchar] (max)" };

        /// <summary>
        /// Bestand shares many column names with Aufträge, but not all lengths. Kennung is 8 here
        /// and 16 there, and EmpfBLZ is 24 here and 72 there, so each table keeps its own array.
        /// </summary>
        private static string[] Bestand = new string[] {
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Kennung][nvarchar](8) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [EmpfKonto] [nvarchar] (72) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [EmpfBLZ] [nvarchar] (24) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Name] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Währung] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Betrag] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Textschl] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Vwz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Notiz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [AusfDatum] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [AuftragsID] [nvarchar] (100) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Erstmals] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Zeiteinheit] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Letztmals] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Memo] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [EndToEndId] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Zusatz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Abgleich] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [BuchungsID] [nvarchar] (12) "
            };

        /// <summary>
        /// The table and one of its columns are both named Daten. The parser reads only what stands
        /// between "[dbo].[" and the first ALTER COLUMN, so the column name does not interfere.
        /// Brackets around Key let a T-SQL reserved word serve as a column name.
        /// </summary>
        private static string[] Daten = new string[] {"ALTER TABLE[dbo].[Daten] ALTER COLUMN [Datum][nvarchar](255) ",
                "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Zeit] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Titel] [nvarchar] (100) ",
                "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Daten] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Daten] ALTER COLUMN [SQL] [nvarchar] (max) ","ALTER TABLE[dbo].[Daten] ALTER COLUMN [Key] [nvarchar] (max)" };

        /// <summary>
        /// Twenty statements for Depot. Values such as Saldo, KursPreis and xchgKurs become bounded
        /// nvarchar columns; for example, Saldo becomes 64 here.
        /// </summary>
        private static string[] Depot = new string[] {
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Anzahl][nvarchar](16) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Saldo] [nvarchar] (64) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Waehrung] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [WKN] [nvarchar] (52) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [ISIN] [nvarchar] (52) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [WPName] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [WPArt] [nvarchar] (20) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursPreis] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursWaehrung] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursDatum] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursZeit] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursBoerse] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KaufPreis] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KaufDatum] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Qualifier] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Saldo_Code] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [xchgWaehrung1] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [xchgWaehrung2] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [xchgKurs] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Gebuehren] [nvarchar] (16) "
            };

        /// <summary>
        /// WPName is limited to 128 here, while Depot.WPName becomes nvarchar(max). The same column
        /// name therefore has a different length in the two tables.
        /// </summary>
        private static string[] DepotOrder = new string[] {
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [AuftragsID][nvarchar](100) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Ordernummer] [nvarchar] (100) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [WKN] [nvarchar] (52) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [ISIN] [nvarchar] (52) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [WPName] [nvarchar] (128) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Boerse] [nvarchar] (52) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Menge] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Kaufpreis] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Einheit] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Waehrung] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [LimitMenge] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [LimitArt] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [LimitStatus] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Gueltigkeit] [nvarchar] (52) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [GueltDatum] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Sonder] [nvarchar] (52) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Zusatz] [nvarchar] (52) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Fon] [nvarchar] (52) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [OrderID] [nvarchar] (52) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Datum] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Zeit] [nvarchar] (16) "
            };

        /// <summary>
        /// Four columns. Saldo is 32 here, while Depot.Saldo is 64.
        /// </summary>
        private static string[] DepotVerlauf = new string[] {
                "ALTER TABLE[dbo].[DepotVerlauf] ALTER COLUMN [Anzahl][nvarchar](16) ",
                "ALTER TABLE[dbo].[DepotVerlauf] ALTER COLUMN [Saldo] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[DepotVerlauf] ALTER COLUMN [KursPreis] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[DepotVerlauf] ALTER COLUMN [Datum] [nvarchar] (16) "
            };

        /// <summary>
        /// KontoNummer gets 72, the same length used for account columns such as EmpfKonto in
        /// Aufträge and Bestand.
        /// </summary>
        private static string[] Empfänger = new string[] {
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Name][nvarchar](255) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [KontoNummer] [nvarchar] (72) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Bankleitzahl] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [BankName] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [BankOrt] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Strasse] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Ort] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Telefon] [nvarchar] (52) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Notiz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Datum] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Skonto] [nvarchar] (12) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Memo] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Betrag] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [VWZ] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Mandatsref] [nvarchar] (max) "
            };

        /// <summary>
        /// This and the following short arrays use verbatim strings with a space after TABLE. The
        /// parser still works because it searches for "[dbo]" rather than relying on a fixed
        /// offset.
        /// </summary>
        private static string[] Farben = new string[] {  @"ALTER TABLE [dbo].[Farben] ALTER COLUMN [Name] [nvarchar](64) " };

        /// <summary>
        /// Starts with "Alter TABLE" in mixed case, which SQL keywords allow. The parser only needs
        /// the uppercase "ALTER COLUMN", which is present, so the name Gruppen is still read.
        /// </summary>
        private static string[] Gruppen = new string[] {  @"Alter TABLE [dbo].[Gruppen] ALTER COLUMN [Name] [nvarchar](64)" };

        /// <summary>
        /// Two statements with no space before the length, for example "[nvarchar](128)". SQL
        /// Server accepts both spellings.
        /// </summary>
        private static string[] Kategorien = new string[] { @"ALTER TABLE [dbo].[Kategorien] ALTER COLUMN [Kategorie] [nvarchar](128)",
                                                            @"ALTER TABLE [dbo].[Kategorien] ALTER COLUMN [Zusatz] [nvarchar](max)"
                                                        };

        /// <summary>
        /// The largest array, with 43 statements. While these run, the progress shows 52 because
        /// Konten is the fourteenth entry in the list. PIN gets 80 here, as in BankDaten.
        /// </summary>
        private static string[] Konten = new string[] {
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoNummer][nvarchar](max) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoName] [nvarchar] (200) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [BLZ_Konto] [nvarchar] (24) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [UnterKonto] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KundenID] [nvarchar] (64) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [IBAN] [nvarchar] (72) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [BIC] [nvarchar] (24) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Name] [nvarchar] (200) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Strasse] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Ort] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Kontowährung] [nvarchar] (12) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Kontoproduktbezeichnung] [nvarchar] (52) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontolimitArt] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontolimitBetrag] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontolimitWährung] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Saldo] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoVorgemerkt] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Kreditlinie] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [BetragVerfügbar] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [GVs] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [UmsStand] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [DAStand] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [TUStand] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoStand] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoDatum] [nvarchar] (12) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoZeit] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoAbruf] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoMax] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoMin] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [AuszugDatum] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [AuszugNext] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [AnlageGrenze] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Icon] [nvarchar] (20) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Medien] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Notiz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Sollzins] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Habenzins] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Ueberziehungszins] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoInfos] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [EbicsOrders] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [BenutzerMedien] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [AuszugPfad] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Konten] ALTER COLUMN [PIN] [nvarchar] (80) "
            };

        /// <summary>
        /// A tab separates COLUMN from [Name]. SQL Server treats it as whitespace, and the parser
        /// is unaffected because the tab comes after ALTER COLUMN.
        /// </summary>
        private static string[] Kostenstellen = new string[] { 
                @"ALTER TABLE [dbo].[Kostenstellen] ALTER COLUMN	[Name] [nvarchar](255)"
        };

        /// <summary>
        /// Ten statements. The date columns Buchungsdatum and Wertstellungsdatum get 8 characters,
        /// and the currency columns get 4.
        /// </summary>
        private static string[] OffeneUmsätze = new string[] {
                "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Buchungsdatum][nvarchar](8) ",
                "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Wertstellungsdatum] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [KontoNummer] [nvarchar] (72) ",
                "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [KontoWährung] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [BLZ_Konto] [nvarchar] (72) ",
                "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [UnterKonto] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Name] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Währung] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Betrag] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Vwz] [nvarchar] (max) "
            };

        /// <summary>
        /// All three columns of Optionen become nvarchar(max), so this array never shortens a
        /// column.
        /// </summary>
        private static string[] Optionen = new string[] { 
                "ALTER TABLE[dbo].[Optionen] ALTER COLUMN [Passwort][nvarchar](max) ",
                "ALTER TABLE[dbo].[Optionen] ALTER COLUMN [Benutzer] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Optionen] ALTER COLUMN [Zusatz] [nvarchar] (max) "
            };

        /// <summary>
        /// Ten statements. Erstmals and Letztmals get 8 and Zeiteinheit gets 4, the same lengths as
        /// in Bestand.
        /// </summary>
        private static string[] Planung = new string[] { 
                "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Betrag][nvarchar](32) ",
                "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Notiz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Erstmals] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Zeiteinheit] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Letztmals] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Individuell] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Anpassung] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Planung] ALTER COLUMN [AutoZeit] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Zusatz1] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Zusatz2] [nvarchar] (max) "
            };

        /// <summary>
        /// Five statements. AuftragDatum gets 255, while the other date-like columns get 8.
        /// </summary>
        private static string[] Rechnungen = new string[] {
                "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [Skonto][nvarchar](8) ",
                "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [SkontoDatum] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [Faellig] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [Notiz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [AuftragDatum] [nvarchar] (255) "
            };

        /// <summary>
        /// All three columns become nvarchar(max).
        /// </summary>
        private static string[] Regeln = new string[] {
                "ALTER TABLE[dbo].[Regeln] ALTER COLUMN [Regel][nvarchar](max) ",
                "ALTER TABLE[dbo].[Regeln] ALTER COLUMN [Daten] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Regeln] ALTER COLUMN [Zusatz] [nvarchar] (max) "
            };

               
        /// <summary>
        /// Fourteen statements. Xml and the identifier columns become nvarchar(max), while Kennung
        /// stays at 8 and Sequenz at 4.
        /// </summary>
        private static string[] Sammelaufträge = new string[] {
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Kennung][nvarchar](8) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [NextTermin] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Name] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Währung] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Betrag] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [AusfDatum] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [RefNr] [nvarchar] (64) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Datum] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Zeit] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [AuftragsID] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [GläubigerID] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Sequenz] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Xml] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Zusatz] [nvarchar] (max) "
            };

        /// <summary>
        /// The first two entries are verbatim strings with a space after TABLE, and the rest are
        /// not. Some later entries have two spaces before ALTER COLUMN, which does not matter
        /// because only the first entry, with a single space, is parsed for the name.
        /// </summary>
        private static string[] SammelEinzel = new string[] { 
                @"ALTER TABLE [dbo].[SammelEinzel] ALTER COLUMN  [Kennung] [nvarchar](8) ",
                @"ALTER TABLE [dbo].[SammelEinzel] ALTER COLUMN  [BLZ_Empf] [nvarchar](24) ",
                "ALTER TABLE[dbo].[SammelEinzel] ALTER COLUMN  [Konto_Empf] [nvarchar] (72) ",
                "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [Name] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[SammelEinzel] ALTER COLUMN  [Währung] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [Betrag] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[SammelEinzel] ALTER COLUMN  [Vwz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [TextSchl] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [NextTermin] [nvarchar] (255) ",
                "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [Zusatz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [Mandatsref] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [EndToEndId] [nvarchar] (max) "
            };

        /// <summary>
        /// All 28 columns of Umsätze become nvarchar(max). Name and Vwz can only be altered because
        /// Drop_Constraint removed their default constraints before the loop.
        /// </summary>
        private static string[] Umsätze = new string[] {
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [KontoNummer] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [KontoWährung] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [BLZ_Konto] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Name] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Währung] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Betrag] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [SaldoVor] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [SaldoNach] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Vwz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Notiz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Wertstellungsdatum] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [AuswDatum] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Buchungstext] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [BuchungsSchlüssel] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Primanota] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Referenz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Bankreferenz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Datei] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Regeln] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Netto] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Gebuehr] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [EndToEndId] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Zusatz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [MandatsRef] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [GläubigerID] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [SEPA] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Name_Original] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Vwz_Original] [nvarchar] (max) "
            };

        /// <summary>
        /// Twelve statements. BuchungsID gets 12, as in Bestand, and the account and balance
        /// columns get the same bounded lengths used in other tables.
        /// </summary>
        private static string[] UmsZusatz = new string[] {
                "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [BuchungsID][nvarchar](12) ",
                "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [KontoNummer] [nvarchar] (72) ",
                "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [BLZ_Konto] [nvarchar] (24) ",
                "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Betrag] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [SaldoVor] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [SaldoNach] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Name] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Vwz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Wertstellungsdatum] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Buchungsdatum] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [AuswDatum] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Notiz] [nvarchar] (max) "
            };

        private static string[] Zahlungen = new string[] {
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Kennung][nvarchar](8) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Währung] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Betrag] [nvarchar] (32) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Vwz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [TextSchl] [nvarchar] (4) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Erstmals] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [NextTermin] [nvarchar] (16) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Letztmals] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Datum] [nvarchar] (8) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Notiz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Daten] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Zusatz] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [EndToEndId] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Mandatsref] [nvarchar] (max) ",
                "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungen') AND name like '%Zahlungen__MwSt%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungen] DROP CONSTRAINT [' + @var0 + ']')",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [MwSt] [nvarchar] (32)  NULL",
                "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungen') AND name like '%Zahlungen__Zulet%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungen] DROP CONSTRAINT [' + @var0 + ']')",
                "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Zuletzt] [nvarchar] (max) NULL"

            };

        /// <summary>
        /// Altered last, after the 15 runs at the start have removed the matching default
        /// constraints. All ten columns become nvarchar(max). With Pg at 25, the progress shows 100
        /// while these statements run.
        /// </summary>
        private static string[] Zahlungsverkehr = new string[] { 
                "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [Betrag][nvarchar](max) ",
                "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [AuftragsId] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [GutLast] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [AusführungsDatum] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [ErstellDatum] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [Einreichername] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [ZusatzInfo] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [DateiId] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [HashWert] [nvarchar] (max) ",
                "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [Zusatz] [nvarchar] (max) "
            };

        private static string[] Drop_Constraint = new string[] { "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Umsätze') AND name like '%Umsätze__Name%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Umsätze] DROP CONSTRAINT [' + @var0 + ']')",
                        "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Umsätze') AND name like '%Umsätze__Vwz%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Umsätze] DROP CONSTRAINT [' + @var0 + ']')",
                        "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungen') AND name like '%Zahlungen__MwSt%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungen] DROP CONSTRAINT [' + @var0 + ']')",
                        "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungen') AND name like '%Zahlungen__Zulet%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungen] DROP CONSTRAINT [' + @var0 + ']')" };

        /// <summary>
        /// Holds a single entry, used only through index 0. Its pattern '%Zahlungsv%' matches any
        /// default constraint on Zahlungsverkehr whose name contains that text, whatever column it
        /// belongs to.
        /// </summary>
        private static string[] Drop_Constraint_ZV = new string[] { "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungsverkehr') AND name like '%Zahlungsv%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungsverkehr] DROP CONSTRAINT [' + @var0 + ']')"  };



    }
}

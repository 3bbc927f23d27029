using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Export
{
    /// <summary>
    /// Die automatischen Exporte beim Beenden: AutoADO (Schalter ExAutoADO), AutoEnd (ExAutoPrgEnd).
    /// </summary>
    public enum eExportParams
    {
        AutoADO,
        AutoEnd
    }

    /// <summary>
    /// Exportiert Konten und Umsätze der Datenbank. AutoADO schreibt eine Datenbankdatei
    /// (SQLite, Tabellen Konten und Umsaetze) für andere Programme in den Ordner ExADOAutoPath
    /// (ohne ihn ExADOPath); AutoEnd schreibt die Umsätze als CSV-Datei ExCSVFile
    /// (Standard Umsaetze.csv) in den Ordner ExCSVPath, getrennt durch ExCSVTrennz (Standard ";"),
    /// mit ExUTF8 in UTF-8, sonst ANSI. Ohne Ordner gilt der Ordner Export des Benutzers. Der
    /// Export läuft im Konstruktor; ein Fehler wirft.
    /// </summary>
    public class MibelixExport
    {
        public const string ADO_DATEI = "SyleNoExport.db";
        public const string CSV_DATEI = "Umsaetze.csv";

        private readonly Connection mDb;
        private readonly MibelixKategorien mKategorien;

        /// <summary>
        /// Runs before the first export, so GetEncoding(1252) in ExportCSV finds the code page.
        /// </summary>
        static MibelixExport()
        {
            // ANSI ist Codepage 1252 (mit €), die .NET erst nach Anmeldung der Codepages kennt.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public MibelixExport(eExportParams Modus, Connection db)
        {
            mDb = db;
            mKategorien = new MibelixKategorien(db);
            switch (Modus)
            {
                case eExportParams.AutoADO:
                    string sADO = MibelixOption.Setting.ExADOAutoPath;
                    // An empty auto path falls back to ExADOPath, and if that is empty too, Ordner
                    // uses the user's Export folder.
                    if (string.IsNullOrEmpty(sADO)) sADO = MibelixOption.Setting.ExADOPath;
                    ExportADO(Path.Combine(Ordner(sADO), ADO_DATEI));
                    break;
                case eExportParams.AutoEnd:
                    string sDatei = MibelixOption.Setting.ExCSVFile;
                    if (string.IsNullOrEmpty(sDatei)) sDatei = CSV_DATEI;
                    ExportCSV(Path.Combine(Ordner(MibelixOption.Setting.ExCSVPath), sDatei));
                    break;
            }
        }

        private static string Ordner(string sPfad)
        {
            // CurUser is joined with "Export" without a separator, so it must end with one.
            string sOrdner = string.IsNullOrEmpty(sPfad) ? MibelixOption.Paths.CurUser + "Export" : MibelixOption.GetFullPath(sPfad);
            // Does nothing when the folder exists and also creates missing parent folders.
            Directory.CreateDirectory(sOrdner);
            return sOrdner;
        }

        private void ExportADO(string sDatei)
        {
            Log.Add("MibelixExport: ADO " + sDatei);
            // Each export is a full new file; with the old file in place, CREATE TABLE would fail
            // on the existing tables.
            if (File.Exists(sDatei)) File.Delete(sDatei);
            SqliteConnectionStringBuilder sb = new SqliteConnectionStringBuilder
            {
                DataSource = sDatei,
                Mode = SqliteOpenMode.ReadWriteCreate,
                Pooling = false
            };
            using (SqliteConnection con = new SqliteConnection(sb.ToString()))
            {
                con.Open();
                // Tables and rows are written in one transaction; if anything throws, nothing is
                // committed and the file stays without tables.
                using (SqliteTransaction trans = con.BeginTransaction())
                {
                    // The column order must match the positional VALUES of the INSERTs below.
                    Befehl(con, trans, "CREATE TABLE Konten (ID INTEGER PRIMARY KEY, Konto TEXT, KontoNummer TEXT, BLZ TEXT, IBAN TEXT, BIC TEXT, "
                        + "Waehrung TEXT, Saldo REAL, SaldoDatum TEXT)");
                    Befehl(con, trans, "CREATE TABLE Umsaetze (ID INTEGER PRIMARY KEY, KontoID INTEGER, Buchungsdatum TEXT, Wertstellungsdatum TEXT, "
                        + "Name TEXT, Verwendungszweck TEXT, Buchungstext TEXT, Betrag REAL, Waehrung TEXT, Kategorie TEXT)");
                    using (RecordSet rs = new RecordSet("SELECT * FROM Konten ORDER BY Nr, ID", mDb))
                    {
                        while (!rs.EOF)
                        {
                            // Balance is stored as a number and the balance date as ISO text, so
                            // other programs can sort and compute.
                            Befehl(con, trans, "INSERT INTO Konten VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                                rs.GetLong("ID"), rs.GetValue("KontoName"), rs.GetValue("KontoNummer"), rs.GetValue("BLZ_Konto"),
                                rs.GetValue("IBAN"), rs.GetValue("BIC"), rs.GetValue("KontoWährung"),
                                MibelixProcs.BetragWert(rs.GetValue("Saldo")), IsoDatum(rs.GetValue("SaldoDatum")));
                            rs.MoveNext();
                        }
                    }
                    using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze ORDER BY KontoID, Buchungsdatum, ID", mDb))
                    {
                        while (!rs.EOF)
                        {
                            Befehl(con, trans, "INSERT INTO Umsaetze VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                                rs.GetLong("ID"), rs.GetLong("KontoID"), IsoDatum(rs.GetValue("Buchungsdatum")),
                                IsoDatum(rs.GetValue("Wertstellungsdatum")), rs.GetValue("Name"), rs.GetValue("Vwz"),
                                rs.GetValue("Buchungstext"), MibelixProcs.BetragWert(rs.GetValue("Betrag")), rs.GetValue("Währung"),
                                mKategorien.FullName(rs.GetLong("Kategorie")));
                            rs.MoveNext();
                        }
                    }
                    // The commit comes only after both tables are filled.
                    trans.Commit();
                }
            }
        }

        private static void Befehl(SqliteConnection con, SqliteTransaction trans, string sSql, params object[] aParams)
        {
            using (SqliteCommand cmd = con.CreateCommand())
            {
                cmd.Transaction = trans;
                cmd.CommandText = sSql;
                for (int i = 0; i < aParams.Length; i++)
                {
                    // Parameters are named @p0, @p1 … in argument order; null is stored as SQL
                    // NULL.
                    cmd.Parameters.AddWithValue("@p" + i.ToString(), aParams[i] ?? DBNull.Value);
                }
                cmd.ExecuteNonQuery();
            }
        }

        private static string IsoDatum(string sHbci)
        {
            DateTime d = MibelixProcs.ConvHbci2Date(sHbci);
            // An empty or unreadable date gives an empty string; yyyy-MM-dd sorts correctly as
            // text.
            return d == DateTime.MinValue ? "" : d.ToString("yyyy-MM-dd");
        }

        private void ExportCSV(string sDatei)
        {
            Log.Add("MibelixExport: CSV " + sDatei);
            string sTrenn = MibelixOption.Setting.ExCSVTrennz;
            // An empty separator setting falls back to ";".
            if (string.IsNullOrEmpty(sTrenn)) sTrenn = ";";
            Dictionary<int, string> dKonten = new Dictionary<int, string>();
            using (RecordSet rs = new RecordSet("SELECT ID, KontoName, KontoNummer FROM Konten", mDb))
            {
                while (!rs.EOF)
                {
                    string sName = rs.GetValue("KontoName");
                    // Accounts without a name are shown by account number.
                    dKonten[rs.GetLong("ID")] = sName != "" ? sName : rs.GetValue("KontoNummer");
                    rs.MoveNext();
                }
            }
            // UTF8Encoding(true) writes a byte order mark so spreadsheet programs detect UTF-8.
            Encoding enc = MibelixOption.Flag.ExUTF8 ? new UTF8Encoding(true) : Encoding.GetEncoding(1252);
            // false overwrites an existing file.
            using (StreamWriter w = new StreamWriter(sDatei, false, enc))
            {
                w.WriteLine(string.Join(sTrenn, "Konto", "Buchungsdatum", "Wertstellung", "Name", "Verwendungszweck", "Buchungstext",
                    "Betrag", "Währung", "Kategorie"));
                using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze ORDER BY KontoID, Buchungsdatum, ID", mDb))
                {
                    while (!rs.EOF)
                    {
                        // A transaction whose account is missing gets an empty account column.
                        dKonten.TryGetValue(rs.GetLong("KontoID"), out string sKonto);
                        string[] aFelder =
                        {
                            sKonto ?? "", MibelixProcs.ConvHbci2DateString(rs.GetValue("Buchungsdatum")),
                            MibelixProcs.ConvHbci2DateString(rs.GetValue("Wertstellungsdatum")), rs.GetValue("Name"), rs.GetValue("Vwz"),
                            rs.GetValue("Buchungstext"), MibelixProcs.FormatBetrag(rs.GetValue("Betrag")), rs.GetValue("Währung"),
                            mKategorien.FullName(rs.GetLong("Kategorie"))
                        };
                        // Quoting is applied per field after formatting, so separators inside
                        // amounts or texts don't split columns.
                        for (int i = 0; i < aFelder.Length; i++) aFelder[i] = Feld(aFelder[i], sTrenn);
                        w.WriteLine(string.Join(sTrenn, aFelder));
                        rs.MoveNext();
                    }
                }
            }
        }

        /// <summary>
        /// Ein Feld mit Trennzeichen, Anführungszeichen oder Zeilenumbruch steht in
        /// Anführungszeichen, innere werden verdoppelt.
        /// </summary>
        private static string Feld(string s, string sTrenn)
        {
            // Example: a"b becomes "a""b". A multi-character separator is matched as a whole.
            if (s.Contains(sTrenn) || s.Contains("\"") || s.Contains("\n") || s.Contains("\r"))
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }
    }
}

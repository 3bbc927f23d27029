/*
 * Upgrades a user database by comparing it with a SQLite template. The template's tables are read
 * in creation order; each table missing in db is created from the template's column list, and each
 * missing non-key column of an existing table is added. Konvertiere drives the run and uses
 * Spalten for the template's columns, Namen for the names already in db, and Definition to write
 * each column for SQLite or SQL Server. All changes and the version number share one transaction
 * on db, while the template connection is opened and closed within the call.
 */
using System;
using System.Collections.Generic;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Bringt eine Benutzerdatenbank einer älteren Version (Optionen.Version unter 900) auf den
    /// Stand 900: die leere Datenbank FixData/HbLeer9.new ist die Vorlage; was ihr gegenüber fehlt
    /// (Tabellen, Spalten), wird angelegt, vorhandene Daten bleiben. Die Abfrage beim Benutzer und
    /// das 4-Augen-Prinzip danach stehen in Sitzung/clsDbConvert.Sitzung.cs.
    /// </summary>
    public static partial class clsDbConvert
    {
        /// <summary>
        /// Die Version der Datenbank, die das Programm erwartet (Optionen.Version).
        /// </summary>
        public const int DB_VERSION = 900;

        private class Spalte
        {
            public string Name;
            public string Typ;
            public string Standard;
            public bool Schluessel;
        }

        /// <summary>
        /// Legt in db die Tabellen und Spalten der Vorlage sVorlage an, die fehlen, und setzt
        /// Optionen.Version auf 900; alles in einer Transaktion, ein Fehler wirft und lässt db wie
        /// vorher.
        /// </summary>
        public static void Konvertiere(Connection db, string sVorlage)
        {
            Connection vorlage = new Connection(sVorlage, "");
            if (vorlage.State() != Connection.ConnectionStates.odbcOpen)
                throw new InvalidOperationException("Die Vorlage " + sVorlage + " lässt sich nicht öffnen.");
            try
            {
                // Table names already in db, read before the transaction starts; the set ignores
                // case, so a template table "Konten" matches "KONTEN" in db.
                HashSet<string> hTabellen = Namen(db, db.DBType == eDBType.SQL_Server
                    ? "SELECT TABLE_NAME AS name FROM INFORMATION_SCHEMA.TABLES"
                    : "SELECT name FROM sqlite_master WHERE type = 'table'");
                List<string> lTabellen = new List<string>();
                // ORDER BY rowid keeps the template's creation order, and names beginning with
                // sqlite are the engine's own tables, which are skipped.
                using (RecordSet rs = new RecordSet("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' ORDER BY rowid", vorlage))
                {
                    while (!rs.EOF)
                    {
                        lTabellen.Add(rs.GetValue("name"));
                        rs.MoveNext();
                    }
                }

                db.BeginTrans();
                foreach (string sTabelle in lTabellen)
                {
                    List<Spalte> lSpalten = Spalten(vorlage, sTabelle);
                    // A missing table is created with every template column, key included, so it
                    // needs no column pass and the loop continues with the next table.
                    if (!hTabellen.Contains(sTabelle))
                    {
                        Log.Add("clsDbConvert: Tabelle anlegen " + sTabelle);
                        List<string> lDef = new List<string>();
                        foreach (Spalte sp in lSpalten)
                        {
                            lDef.Add(Definition(db, sp) + (sp.Schluessel ? " PRIMARY KEY" : ""));
                        }
                        db.Execute("CREATE TABLE [" + sTabelle + "] (" + string.Join(", ", lDef) + ")");
                        continue;
                    }
                    HashSet<string> hVorhanden = Namen(db, db.DBType == eDBType.SQL_Server
                        ? "SELECT COLUMN_NAME AS name FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @p0"
                        : "SELECT name FROM pragma_table_info(@p0)", sTabelle);
                    foreach (Spalte sp in lSpalten)
                    {
                        // Key columns are only set up when a table is created; an existing table
                        // keeps the key it already has.
                        if (hVorhanden.Contains(sp.Name) || sp.Schluessel) continue;
                        Log.Add("clsDbConvert: Spalte anlegen " + sTabelle + "." + sp.Name);
                        // SQL Server's syntax has no COLUMN keyword here, and WITH VALUES makes it
                        // write the default into rows already present, e.g. a new column with
                        // DEFAULT 0 gets 0 in every old row instead of NULL.
                        db.Execute("ALTER TABLE [" + sTabelle + "] ADD " + (db.DBType == eDBType.SQL_Server ? "" : "COLUMN ")
                            + Definition(db, sp) + (db.DBType == eDBType.SQL_Server && sp.Standard != null ? " WITH VALUES" : ""));
                    }
                }
                // The version is written last, so it is only raised together with all the
                // structure changes before it.
                db.Execute("UPDATE Optionen SET Version = @p0", DB_VERSION);
                db.CommitTrans();
            }
            catch (Exception)
            {
                db.RollbackTrans();
                throw;
            }
            finally
            {
                vorlage.Close();
            }
        }

        /// <summary>
        /// "[Name] Typ DEFAULT Wert"; auf dem SQL-Server werden aus INTEGER int und aus TEXT
        /// nvarchar(max).
        /// </summary>
        private static string Definition(Connection db, Spalte sp)
        {
            string sTyp = sp.Typ;
            if (db.DBType == eDBType.SQL_Server)
            {
                // Only INTEGER keeps a number type; every other template type, e.g. REAL, becomes
                // nvarchar(max).
                sTyp = sTyp.ToUpperInvariant() == "INTEGER" ? "int" : "nvarchar(max)";
            }
            return "[" + sp.Name + "] " + sTyp + (sp.Standard != null ? " DEFAULT " + sp.Standard : "");
        }

        private static List<Spalte> Spalten(Connection vorlage, string sTabelle)
        {
            List<Spalte> lSpalten = new List<Spalte>();
            using (RecordSet rs = new RecordSet("SELECT name, type, dflt_value, pk FROM pragma_table_info(@p0) ORDER BY cid", vorlage, sTabelle))
            {
                while (!rs.EOF)
                {
                    // dflt_value is the default as SQL text, quotes included, so Definition puts
                    // it after DEFAULT unchanged; a null field 2 means no default.
                    lSpalten.Add(new Spalte
                    {
                        Name = rs.GetValue("name"),
                        Typ = rs.GetValue("type"),
                        Standard = rs.GetField(2) == null ? null : rs.GetValue("dflt_value"),
                        Schluessel = rs.GetLong("pk") > 0
                    });
                    rs.MoveNext();
                }
            }
            return lSpalten;
        }

        /// <summary>
        /// Collects the name column of each row; both catalog queries alias their column to name,
        /// so one reader serves tables and columns alike.
        /// </summary>
        private static HashSet<string> Namen(Connection db, string sSql, params object[] aParams)
        {
            HashSet<string> hNamen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (RecordSet rs = new RecordSet(sSql, db, aParams))
            {
                while (!rs.EOF)
                {
                    hNamen.Add(rs.GetValue("name"));
                    rs.MoveNext();
                }
            }
            return hNamen;
        }
    }
}

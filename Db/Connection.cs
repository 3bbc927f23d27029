using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using Microsoft.Data.Sqlite;

// The program uses System.Data.SqlClient (003 names it too), which is marked obsolete.
#pragma warning disable CS0618

namespace Mibelix.Syleno.Db
{
    /// <summary>
    /// Verbindung zu einer Datenbank: eine SQLite-Datei (*.alfdb9, *.udb, *.ai9) oder die
    /// SQL-Server Datenbank, die eine Steuerdatei (*.alfsql9) nennt. Alle Befehle laufen in der
    /// offenen Transaktion (BeginTrans), sofern es eine gibt.
    /// </summary>
    public class Connection
    {
        /// <summary>
        /// Werte von State(): nicht offen, offen, Passwort fehlt oder ist falsch.
        /// </summary>
        public static class ConnectionStates
        {
            public const int odbcNone = 0;
            public const int odbcOpen = 1;
            public const int odbcNeedLogon = 2;
        }

        private DbConnection mCon;
        private DbTransaction mTrans;
        private int mState = ConnectionStates.odbcNone;

        /// <summary>
        /// SQLite oder SQL-Server.
        /// </summary>
        public eDBType DBType { get; private set; }

        /// <summary>
        /// Die SQL-Server Verbindung (null bei SQLite).
        /// </summary>
        public SqlConnection conserver
        {
            get { return mCon as SqlConnection; }
        }

        /// <summary>
        /// Eine noch nicht geöffnete Verbindung (State() = odbcNone).
        /// </summary>
        public Connection()
        {
        }

        /// <summary>
        /// Öffnet die Datenbank sDBName. Hat eine SQLite-Datenbank in Optionen.Passwort ein
        /// Passwort und ist sPasswort ein anderes, bleibt sie zu: State() = odbcNeedLogon. Lässt
        /// sie sich nicht öffnen, ist State() = odbcNone.
        /// </summary>
        public Connection(string sDBName, string sPasswort)
        {
            Open(sDBName, sPasswort, true);
        }

        /// <summary>
        /// Öffnet die Datenbank; bCheckPasswort false öffnet ohne Passwort (clsSecure).
        /// </summary>
        internal void Open(string sDBName, string sPasswort, bool bCheckPasswort)
        {
            try
            {
                if (Path.GetExtension(sDBName).StartsWith(".alfsql", StringComparison.OrdinalIgnoreCase))
                {
                    DBType = eDBType.SQL_Server;
                    mCon = new SqlConnection(SqlServerVerbindung(sDBName));
                    mCon.Open();
                }
                else
                {
                    DBType = eDBType.SQLite;
                    // ReadWrite legt keine fehlende Datei an; ohne Pooling ist die Datei nach
                    // Close frei zum Kopieren oder Löschen.
                    SqliteConnectionStringBuilder sb = new SqliteConnectionStringBuilder
                    {
                        DataSource = sDBName,
                        Mode = SqliteOpenMode.ReadWrite,
                        Pooling = false
                    };
                    mCon = new SqliteConnection(sb.ToString());
                    mCon.Open();
                    // Eine Datei, die keine SQLite-Datenbank ist, scheitert hier.
                    bool bOptionen = RecordSet.ToInt(ExecuteScalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @p0", "Optionen")) > 0;
                    if (bCheckPasswort && bOptionen)
                    {
                        string sGespeichert = Convert.ToString(ExecuteScalar("SELECT Passwort FROM Optionen"));
                        if (sGespeichert != "" && sGespeichert != (sPasswort ?? ""))
                        {
                            Close();
                            mState = ConnectionStates.odbcNeedLogon;
                            return;
                        }
                    }
                }
                mState = ConnectionStates.odbcOpen;
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Liest die Steuerdatei einer SQL-Server Datenbank: Wurzel DbServerProperties, darin
        /// ein Verbindungsknoten mit Server, Database, IntegratedSecurity (0 = SQL-Anmeldung mit
        /// UserID und Password).
        /// </summary>
        private static string SqlServerVerbindung(string sDatei)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.Load(sDatei);
            XmlNode NodeRoot = xdoc.DocumentElement;
            if (NodeRoot.Name.ToLower() != "dbserverproperties")
                throw new InvalidDataException("Die Datei " + sDatei + " ist keine SQL-Server Steuerdatei");

            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            foreach (XmlNode DataNode in NodeRoot.ChildNodes[0].ChildNodes[0].ChildNodes)
            {
                string s = DataNode.InnerText.Trim();
                switch (DataNode.LocalName)
                {
                    case "Server": sb.DataSource = s; break;
                    case "Database": sb.InitialCatalog = s; break;
                    case "IntegratedSecurity": sb.IntegratedSecurity = s != "0"; break;
                    case "UserID": sb.UserID = s; break;
                    case "Password": sb.Password = s; break;
                }
            }
            return sb.ConnectionString;
        }

        /// <summary>
        /// odbcNone (0), odbcOpen (1) oder odbcNeedLogon (2).
        /// </summary>
        public int State()
        {
            return mState;
        }

        /// <summary>
        /// Führt einen SQL-Befehl aus; Werte stehen als @p0, @p1 … im Text und folgen in aParams.
        /// Gibt die Zahl der betroffenen Zeilen zurück; ein Fehler wirft eine Ausnahme.
        /// </summary>
        public int Execute(string sSql, params object[] aParams)
        {
            using (DbCommand cmd = CreateCommand(sSql, aParams))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        internal object ExecuteScalar(string sSql, params object[] aParams)
        {
            using (DbCommand cmd = CreateCommand(sSql, aParams))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Ein Befehl auf dieser Verbindung, in der offenen Transaktion, mit den Werten als
        /// Parameter @p0, @p1 ….
        /// </summary>
        internal DbCommand CreateCommand(string sSql, object[] aParams)
        {
            if (mCon == null) throw new InvalidOperationException("Die Datenbank ist nicht geöffnet");
            DbCommand cmd = mCon.CreateCommand();
            cmd.CommandText = sSql;
            cmd.Transaction = mTrans;
            // Eine Datensicherung auf dem SQL-Server läuft, bis sie fertig ist.
            if (DBType == eDBType.SQL_Server) cmd.CommandTimeout = 0;
            for (int i = 0; aParams != null && i < aParams.Length; i++)
            {
                AddParameter(cmd, "@p" + i.ToString(), aParams[i]);
            }
            return cmd;
        }

        internal static void AddParameter(DbCommand cmd, string sName, object oWert)
        {
            DbParameter p = cmd.CreateParameter();
            p.ParameterName = sName;
            p.Value = oWert ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        /// <summary>
        /// Beginnt eine Transaktion; false, wenn die Datenbank zu ist oder schon eine läuft.
        /// </summary>
        public bool BeginTrans()
        {
            if (mCon == null || mTrans != null) return false;
            mTrans = mCon.BeginTransaction();
            return true;
        }

        /// <summary>
        /// Schreibt die laufende Transaktion fest; ohne Transaktion geschieht nichts.
        /// </summary>
        public void CommitTrans()
        {
            if (mTrans == null) return;
            mTrans.Commit();
            mTrans.Dispose();
            mTrans = null;
        }

        /// <summary>
        /// Verwirft die laufende Transaktion; ohne Transaktion geschieht nichts.
        /// </summary>
        public void RollbackTrans()
        {
            if (mTrans == null) return;
            mTrans.Rollback();
            mTrans.Dispose();
            mTrans = null;
        }

        /// <summary>
        /// Schließt die Verbindung; eine offene Transaktion wird verworfen.
        /// </summary>
        public void Close()
        {
            if (mTrans != null)
            {
                mTrans.Dispose();
                mTrans = null;
            }
            if (mCon != null)
            {
                mCon.Dispose();
                mCon = null;
            }
            mState = ConnectionStates.odbcNone;
        }

        /// <summary>
        /// Der höchste Wert der Spalte sKey in der Tabelle sTabelle als Zahl, 0 bei leerer Tabelle.
        /// </summary>
        public int GetMax(string sKey, string sTabelle)
        {
            return RecordSet.ToInt(ExecuteScalar("SELECT MAX([" + sKey + "]) FROM [" + sTabelle + "]"));
        }

        /// <summary>
        /// Gibt den Platz gelöschter Zeilen frei (SQLite VACUUM, SQL-Server SHRINKDATABASE).
        /// </summary>
        public void Vacuum()
        {
            if (DBType == eDBType.SQL_Server) Execute("DBCC SHRINKDATABASE(0)");
            else Execute("VACUUM");
        }

        /// <summary>
        /// Der Name der Datenbank auf dem SQL-Server.
        /// </summary>
        public string SQLDBName()
        {
            return mCon == null ? "" : mCon.Database;
        }
    }
}

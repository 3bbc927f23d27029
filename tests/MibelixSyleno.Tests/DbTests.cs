/*
 * Exercises Connection and RecordSet on a fresh SQLite copy of the shipped empty database, which
 * the constructor creates and Dispose removes for each test. Rows are written with Execute or
 * through a RecordSet cursor (AddNew, SetValue, Update) and read by moving with MoveNext until
 * EOF, often through a second RecordSet to see what reached the file. Further tests cover
 * transactions, the password in Optionen, file detection and SubEncrypt with SubDecrypt.
 */
using System;
using System.IO;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Login;
using Mibelix.Syleno.Secure;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Each test works on its own copy of the shipped empty database FixData/HbLeer9.new.
    /// </summary>
    public class DbTests : IDisposable
    {
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "DbTests_" + Guid.NewGuid().ToString("N"));
        private readonly string mDb;

        public DbTests()
        {
            Directory.CreateDirectory(mDir);
            mDb = Path.Combine(mDir, "Test.alfdb9");
            // The template is copied so that no test changes it.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FixData", "HbLeer9.new"), mDb);
        }

        public void Dispose()
        {
            Directory.Delete(mDir, true);
        }

        [Fact]
        public void RecordSet_liest_geschriebene_Zeilen_und_speichert_Aenderung()
        {
            Connection db = clsSecure.OpenConnection(mDb);
            db.Execute("INSERT INTO Kategorien (ID, Kategorie, Einnahmen) VALUES (@p0, @p1, @p2)", 1, "Miete", 0);
            db.Execute("INSERT INTO Kategorien (ID, Kategorie, Einnahmen) VALUES (@p0, @p1, @p2)", 2, "Gehalt", 1);

            RecordSet rs = new RecordSet("SELECT * FROM Kategorien ORDER BY ID", db);
            Assert.Equal(2, rs.RecordCount);
            // Column names are found regardless of case: kategorie finds Kategorie.
            Assert.Equal("Miete", rs.GetValue("kategorie"));
            Assert.False(rs.GetBool("Einnahmen"));
            rs.MoveNext();
            Assert.Equal(2, rs.GetLong("ID"));
            Assert.True(rs.GetBool("Einnahmen"));
            rs.SetValue("Kategorie", "Lohn");
            // Update writes the current row's change; reopening below shows ID 2 renamed and ID 1
            // untouched.
            rs.Update();
            rs.MoveNext();
            Assert.True(rs.EOF);
            rs.Close();

            rs = new RecordSet("SELECT * FROM Kategorien ORDER BY ID", db);
            Assert.Equal("Miete", rs.GetValue("Kategorie"));
            rs.MoveNext();
            Assert.Equal("Lohn", rs.GetValue("Kategorie"));
            db.Close();
        }

        [Fact]
        public void AddNew_Update_Filter_Find_und_Delete()
        {
            Connection db = clsSecure.OpenConnection(mDb);
            RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE ID = 0", db);
            // A query matching nothing gives an empty cursor with BOF and EOF both set, used here
            // only to insert.
            Assert.True(rs.BOF && rs.EOF);
            // As the archive does: several AddNew, one Update.
            for (int i = 1; i <= 3; i++)
            {
                rs.AddNew();
                rs.SetLong("ID", i);
                rs.SetLong("Typ", 20);
                rs.SetValue("Datum", "2024010" + i.ToString());
            }
            // One Update after three AddNew writes all three rows, so the highest ID is 3.
            rs.Update();
            Assert.Equal(3, db.GetMax("ID", "Daten"));

            rs = new RecordSet("SELECT * FROM Daten", db);
            // Datum compares as text: of 20240101 to 20240103 only the last two lie above
            // 20240101.
            rs.Filter("Typ = 20 and Datum > '20240101'");
            Assert.Equal(2, rs.RecordCount);
            rs.Find("ID", "3");
            Assert.Equal("20240103", rs.GetValue("Datum"));
            // Deletes the found row; the cursor then stands at EOF.
            rs.Delete(true);
            Assert.True(rs.EOF);

            rs = new RecordSet("SELECT * FROM Daten", db);
            Assert.Equal(2, rs.RecordCount);
            // An insert that sets no ID gets the next one from the database.
            rs.AddNew();
            rs.SetValue("Titel", "ohne ID");
            rs.Update();
            // IDs 1 and 2 remain after the delete, so the new row gets 3.
            Assert.Equal(3, rs.GetLong("ID"));
            db.Close();
        }

        [Fact]
        public void Rollback_verwirft_geschriebene_Zeilen()
        {
            Connection db = clsSecure.OpenConnection(mDb);
            Assert.True(db.BeginTrans());
            // A second BeginTrans while one is open returns false; transactions do not nest.
            Assert.False(db.BeginTrans());
            RecordSet rs = new RecordSet("SELECT * FROM Konten", db);
            rs.AddNew();
            rs.SetLong("ID", 7);
            rs.Update();
            db.RollbackTrans();
            // The template holds no accounts, so a count of 0 shows the inserted row was
            // discarded.
            Assert.Equal(0, new RecordSet("SELECT * FROM Konten", db).RecordCount);
            db.Close();
        }

        [Fact]
        public void Passwort_gesetzt_und_geprueft()
        {
            Connection db = clsSecure.OpenConnection(mDb);
            RecordSet rs = new RecordSet("SELECT * FROM Optionen", db);
            rs.SetValue("Passwort", "geheim");
            rs.Update();
            db.Close();

            // A wrong password leaves the connection waiting for logon rather than open.
            Assert.Equal(Connection.ConnectionStates.odbcNeedLogon, new Connection(mDb, "falsch").State());
            Connection ok = new Connection(mDb, "geheim");
            Assert.Equal(Connection.ConnectionStates.odbcOpen, ok.State());
            Assert.Equal(900, new RecordSet("SELECT * FROM Optionen", ok).GetLong("Version"));
            ok.Close();
        }

        [Fact]
        public void IsSqliteDB_nur_fuer_SQLite_Dateien()
        {
            string sText = Path.Combine(mDir, "Text.alfdb9");
            File.WriteAllText(sText, "keine Datenbank, nur Text");

            Assert.True(Procs.IsSqliteDB(mDb));
            // Detection goes by content: a text file with the database extension is rejected, and
            // OpenConnection returns null for it.
            Assert.False(Procs.IsSqliteDB(sText));
            Assert.Null(clsSecure.OpenConnection(sText));
            // A file that does not exist gives the state odbcNone.
            Assert.Equal(Connection.ConnectionStates.odbcNone, new Connection(Path.Combine(mDir, "fehlt.alfdb9"), "").State());
        }

        [Fact]
        public void Verschluesselter_Text_kommt_zurueck()
        {
            string s = clsSecure.SubEncrypt("KEIN4AUGEN");
            Assert.NotEqual("KEIN4AUGEN", s);
            Assert.Equal("KEIN4AUGEN", clsSecure.SubDecrypt(s));
            // Text that did not come from SubEncrypt decrypts to the empty string.
            Assert.Equal("", clsSecure.SubDecrypt("KEIN4AUGEN"));
        }
    }
}

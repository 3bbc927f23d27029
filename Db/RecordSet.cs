using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Mibelix.Syleno.Db
{
    /// <summary>
    /// Die Zeilen einer SELECT-Abfrage, im Speicher gehalten. Nach dem Öffnen steht die erste
    /// Zeile an; Felder werden über den Spaltennamen (Groß-/Kleinschreibung egal) gelesen und
    /// gesetzt. Geänderte, neue (AddNew) und gelöschte Zeilen schreibt Update gesammelt in die
    /// Tabelle der Abfrage zurück, über ihren Primärschlüssel.
    /// </summary>
    public partial class RecordSet : IDisposable
    {
        /// <summary>
        /// Wert von State() für ein offenes RecordSet.
        /// </summary>
        public const int adStateOpen = 1;

        private class Zeile
        {
            public object[] Werte;
            public object[] Original;
            public bool[] Geaendert;
            public bool Neu;
        }

        private Connection mDB;
        private string mTabelle;
        private string[] mSpalten = new string[0];
        private List<Zeile> mZeilen = new List<Zeile>();
        private List<Zeile> mAnsicht = new List<Zeile>();
        private List<Zeile> mGeloescht = new List<Zeile>();
        private int mPos;
        private bool mOffen;

        /// <summary>
        /// Ein leeres, geschlossenes RecordSet; Open füllt es.
        /// </summary>
        public RecordSet()
        {
        }

        /// <summary>
        /// Öffnet das RecordSet mit der Abfrage sSql auf db (siehe Open).
        /// </summary>
        public RecordSet(string sSql, Connection db, params object[] aParams)
        {
            Open(sSql, db, aParams);
        }

        /// <summary>
        /// Liest alle Zeilen der Abfrage sSql; Werte stehen als @p0, @p1 … im Text und folgen in
        /// aParams. Ein Fehler der Abfrage wirft eine Ausnahme.
        /// </summary>
        public void Open(string sSql, Connection db, params object[] aParams)
        {
            Close();
            mDB = db;
            Match m = Regex.Match(sSql, @"\bFROM\s+(\[[^\]]+\]|\w+)", RegexOptions.IgnoreCase);
            mTabelle = m.Success ? m.Groups[1].Value.Trim('[', ']') : null;
            using (DbCommand cmd = db.CreateCommand(sSql, aParams))
            using (DbDataReader rd = cmd.ExecuteReader())
            {
                mSpalten = new string[rd.FieldCount];
                for (int i = 0; i < rd.FieldCount; i++) mSpalten[i] = rd.GetName(i);
                while (rd.Read())
                {
                    Zeile z = NeueZeile();
                    for (int i = 0; i < mSpalten.Length; i++)
                    {
                        z.Werte[i] = rd.IsDBNull(i) ? null : rd.GetValue(i);
                    }
                    z.Original = (object[])z.Werte.Clone();
                    mZeilen.Add(z);
                }
            }
            mAnsicht = new List<Zeile>(mZeilen);
            mPos = 0;
            mOffen = true;
        }

        private Zeile NeueZeile()
        {
            return new Zeile
            {
                Werte = new object[mSpalten.Length],
                Original = new object[mSpalten.Length],
                Geaendert = new bool[mSpalten.Length]
            };
        }

        /// <summary>
        /// adStateOpen (1) nach Open, sonst 0.
        /// </summary>
        public int State()
        {
            return mOffen ? adStateOpen : 0;
        }

        /// <summary>
        /// Hinter der letzten Zeile (oder keine Zeile).
        /// </summary>
        public bool EOF
        {
            get { return mPos >= mAnsicht.Count; }
        }

        /// <summary>
        /// Vor der ersten Zeile; bei keiner Zeile sind BOF und EOF wahr.
        /// </summary>
        public bool BOF
        {
            get { return mAnsicht.Count == 0 || mPos < 0; }
        }

        /// <summary>
        /// Anzahl der Zeilen (nach Filter).
        /// </summary>
        public int RecordCount
        {
            get { return mAnsicht.Count; }
        }

        /// <summary>
        /// Anzahl der Spalten der Abfrage.
        /// </summary>
        public int ColumnCount
        {
            get { return mSpalten.Length; }
        }

        public void MoveFirst()
        {
            mPos = 0;
        }

        public void MoveNext()
        {
            if (mPos < mAnsicht.Count) mPos++;
        }

        private Zeile Aktuell
        {
            get
            {
                if (EOF) throw new InvalidOperationException("Kein aktueller Datensatz (EOF)");
                return mAnsicht[mPos];
            }
        }

        private int Spalte(string sFeld)
        {
            for (int i = 0; i < mSpalten.Length; i++)
            {
                if (string.Equals(mSpalten[i], sFeld, StringComparison.OrdinalIgnoreCase)) return i;
            }
            throw new ArgumentException("Spalte " + sFeld + " ist nicht in der Abfrage (" + mTabelle + ")");
        }

        /// <summary>
        /// Der Wert der Spalte Nr. i der aktuellen Zeile (null bei NULL).
        /// </summary>
        public object GetField(int i)
        {
            return Aktuell.Werte[i];
        }

        /// <summary>
        /// Setzt die Spalte Nr. i der aktuellen Zeile; Update schreibt sie.
        /// </summary>
        public void SetField(int i, object oWert)
        {
            Zeile z = Aktuell;
            z.Werte[i] = oWert;
            z.Geaendert[i] = true;
        }

        /// <summary>
        /// Der Wert als Text; NULL gibt "".
        /// </summary>
        public string GetValue(string sFeld)
        {
            return Convert.ToString(GetField(Spalte(sFeld)), CultureInfo.CurrentCulture) ?? "";
        }

        public void SetValue(string sFeld, object oWert)
        {
            SetField(Spalte(sFeld), oWert);
        }

        /// <summary>
        /// Der Wert als Zahl; NULL oder kein Zahlentext gibt 0.
        /// </summary>
        public int GetLong(string sFeld)
        {
            return ToInt(GetField(Spalte(sFeld)));
        }

        public void SetLong(string sFeld, long lWert)
        {
            SetField(Spalte(sFeld), lWert);
        }

        /// <summary>
        /// Wahr bei einer Zahl ungleich 0 oder "True".
        /// </summary>
        public bool GetBool(string sFeld)
        {
            object o = GetField(Spalte(sFeld));
            if (o is bool b) return b;
            if (o is string s && bool.TryParse(s.Trim(), out bool bs)) return bs;
            return ToInt(o) != 0;
        }

        public void SetBool(string sFeld, bool bWert)
        {
            SetField(Spalte(sFeld), bWert);
        }

        internal static int ToInt(object o)
        {
            switch (o)
            {
                case null: return 0;
                case DBNull _: return 0;
                case bool b: return b ? 1 : 0;
                case string s: return int.TryParse(s.Trim(), out int i) ? i : 0;
                case byte[] _: return 0;
                default: return Convert.ToInt32(o, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Zeigt nur die Zeilen, auf die sFilter zutrifft ("Spalte = Wert", mit and verknüpft;
        /// Vergleiche =, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;=; Texte in '…'), und steht auf der
        /// ersten von ihnen. Jeder Filter gilt für alle Zeilen des RecordSets.
        /// </summary>
        public void Filter(string sFilter)
        {
            List<Func<Zeile, bool>> lBed = new List<Func<Zeile, bool>>();
            foreach (string sTeil in Regex.Split(sFilter, @"\s+and\s+(?=(?:[^']*'[^']*')*[^']*$)", RegexOptions.IgnoreCase))
            {
                Match m = Regex.Match(sTeil.Trim(), @"^\[?(\w+)\]?\s*(<>|<=|>=|=|<|>)\s*(.*)$");
                if (!m.Success) throw new ArgumentException("Filter nicht lesbar: " + sTeil);
                int iSp = Spalte(m.Groups[1].Value);
                string sOp = m.Groups[2].Value;
                string sWert = m.Groups[3].Value.Trim();
                bool bText = sWert.StartsWith("'");
                if (bText) sWert = sWert.Substring(1, sWert.Length - 2).Replace("''", "'");
                lBed.Add(z => Vergleiche(z.Werte[iSp], sWert, bText, sOp));
            }
            mAnsicht = mZeilen.FindAll(z => lBed.TrueForAll(b => b(z)));
            mPos = 0;
        }

        private static bool Vergleiche(object oFeld, string sWert, bool bText, string sOp)
        {
            int c;
            if (!bText && double.TryParse(sWert, NumberStyles.Float, CultureInfo.InvariantCulture, out double dWert))
            {
                double dFeld;
                if (!double.TryParse(Convert.ToString(oFeld, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out dFeld)) return sOp == "<>";
                c = dFeld.CompareTo(dWert);
            }
            else
            {
                c = string.CompareOrdinal(Convert.ToString(oFeld, CultureInfo.InvariantCulture) ?? "", sWert);
            }
            switch (sOp)
            {
                case "=": return c == 0;
                case "<>": return c != 0;
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                default: return c >= 0;
            }
        }

        /// <summary>
        /// Sucht ab der aktuellen Zeile die erste, deren Spalte sFeld den Wert sWert hat; ohne
        /// Treffer steht das RecordSet auf EOF.
        /// </summary>
        public void Find(string sFeld, string sWert)
        {
            int iSp = Spalte(sFeld);
            while (!EOF && Convert.ToString(mAnsicht[mPos].Werte[iSp], CultureInfo.InvariantCulture) != sWert) mPos++;
        }

        /// <summary>
        /// Hängt eine leere Zeile an und stellt sich auf sie; Update schreibt sie in die Tabelle.
        /// </summary>
        public void AddNew()
        {
            Zeile z = NeueZeile();
            z.Neu = true;
            mZeilen.Add(z);
            mAnsicht.Add(z);
            mPos = mAnsicht.Count - 1;
        }

        /// <summary>
        /// Entfernt die aktuelle Zeile; danach steht die folgende an. Mit bUpdate wird sie sofort
        /// in der Tabelle gelöscht, sonst beim nächsten Update.
        /// </summary>
        public void Delete(bool bUpdate)
        {
            Zeile z = Aktuell;
            mZeilen.Remove(z);
            mAnsicht.RemoveAt(mPos);
            if (z.Neu) return;
            if (bUpdate) Loesche(z);
            else mGeloescht.Add(z);
        }

        /// <summary>
        /// Schreibt alle neuen, geänderten und gelöschten Zeilen in die Tabelle der Abfrage.
        /// </summary>
        public void Update()
        {
            foreach (Zeile z in mZeilen)
            {
                if (z.Neu) Einfuegen(z);
                else if (Array.IndexOf(z.Geaendert, true) >= 0) Aendern(z);
            }
            foreach (Zeile z in mGeloescht) Loesche(z);
            mGeloescht.Clear();
        }

        private void Einfuegen(Zeile z)
        {
            List<string> lSp = new List<string>();
            List<object> lWerte = new List<object>();
            for (int i = 0; i < mSpalten.Length; i++)
            {
                if (!z.Geaendert[i]) continue;
                lSp.Add("[" + mSpalten[i] + "]");
                lWerte.Add(z.Werte[i]);
            }
            string sSql = lSp.Count == 0
                ? "INSERT INTO [" + mTabelle + "] DEFAULT VALUES"
                : "INSERT INTO [" + mTabelle + "] (" + string.Join(", ", lSp) + ") VALUES (" + Platzhalter(0, lWerte.Count) + ")";
            mDB.Execute(sSql, lWerte.ToArray());

            // Eine Zeile ohne gesetzten Schlüssel bekommt ihn von der Datenbank.
            List<int> lKey = Schluessel();
            if (lKey.Count == 1 && z.Werte[lKey[0]] == null)
            {
                z.Werte[lKey[0]] = mDB.DBType == eDBType.SQL_Server
                    ? mDB.ExecuteScalar("SELECT @@IDENTITY")
                    : mDB.ExecuteScalar("SELECT last_insert_rowid()");
            }
            Gespeichert(z);
        }

        private void Aendern(Zeile z)
        {
            List<string> lSet = new List<string>();
            List<object> lWerte = new List<object>();
            for (int i = 0; i < mSpalten.Length; i++)
            {
                if (!z.Geaendert[i]) continue;
                lSet.Add("[" + mSpalten[i] + "] = @p" + lWerte.Count.ToString());
                lWerte.Add(z.Werte[i]);
            }
            mDB.Execute("UPDATE [" + mTabelle + "] SET " + string.Join(", ", lSet) + Wo(z, lWerte), lWerte.ToArray());
            Gespeichert(z);
        }

        private void Loesche(Zeile z)
        {
            List<object> lWerte = new List<object>();
            mDB.Execute("DELETE FROM [" + mTabelle + "]" + Wo(z, lWerte), lWerte.ToArray());
        }

        private static void Gespeichert(Zeile z)
        {
            z.Neu = false;
            z.Original = (object[])z.Werte.Clone();
            Array.Clear(z.Geaendert, 0, z.Geaendert.Length);
        }

        private static string Platzhalter(int iAb, int iAnzahl)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < iAnzahl; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append("@p" + (iAb + i).ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Die WHERE-Bedingung für die Zeile: ihr Primärschlüssel, oder ohne Schlüssel in der
        /// Abfrage alle ursprünglichen Werte. Die Werte kommen an lWerte.
        /// </summary>
        private string Wo(Zeile z, List<object> lWerte)
        {
            List<int> lKey = Schluessel();
            if (lKey.Count == 0)
            {
                for (int i = 0; i < mSpalten.Length; i++) lKey.Add(i);
            }
            List<string> lBed = new List<string>();
            foreach (int i in lKey)
            {
                if (z.Original[i] == null)
                {
                    lBed.Add("[" + mSpalten[i] + "] IS NULL");
                }
                else
                {
                    lBed.Add("[" + mSpalten[i] + "] = @p" + lWerte.Count.ToString());
                    lWerte.Add(z.Original[i]);
                }
            }
            return " WHERE " + string.Join(" AND ", lBed);
        }

        private List<int> mSchluessel;

        /// <summary>
        /// Die Spalten der Abfrage, die den Primärschlüssel der Tabelle bilden; leer, wenn die
        /// Tabelle keinen hat oder die Abfrage ihn nicht ganz enthält.
        /// </summary>
        private List<int> Schluessel()
        {
            if (mTabelle == null) throw new InvalidOperationException("Die Abfrage nennt keine Tabelle zum Schreiben");
            if (mSchluessel != null) return new List<int>(mSchluessel);

            string sSql = mDB.DBType == eDBType.SQL_Server
                ? "SELECT k.COLUMN_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS t JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE k "
                  + "ON k.CONSTRAINT_NAME = t.CONSTRAINT_NAME AND k.TABLE_NAME = t.TABLE_NAME "
                  + "WHERE t.CONSTRAINT_TYPE = 'PRIMARY KEY' AND t.TABLE_NAME = @p0"
                : "SELECT name FROM pragma_table_info(@p0) WHERE pk > 0";
            List<int> lKey = new List<int>();
            bool bVoll = true;
            using (DbCommand cmd = mDB.CreateCommand(sSql, new object[] { mTabelle }))
            using (DbDataReader rd = cmd.ExecuteReader())
            {
                while (rd.Read())
                {
                    int i = Array.FindIndex(mSpalten, s => string.Equals(s, rd.GetString(0), StringComparison.OrdinalIgnoreCase));
                    if (i < 0) bVoll = false;
                    else lKey.Add(i);
                }
            }
            mSchluessel = bVoll ? lKey : new List<int>();
            return new List<int>(mSchluessel);
        }

        /// <summary>
        /// Der höchste Wert der Spalte sKey in sTabelle auf db, 0 bei leerer Tabelle.
        /// </summary>
        public int GetMax(string sKey, string sTabelle, Connection db)
        {
            return db.GetMax(sKey, sTabelle);
        }

        /// <summary>
        /// Schließt das RecordSet; nicht gespeicherte Änderungen gehen verloren.
        /// </summary>
        public void Close()
        {
            mZeilen.Clear();
            mAnsicht.Clear();
            mGeloescht.Clear();
            mSchluessel = null;
            mPos = 0;
            mOffen = false;
        }

        public void Dispose()
        {
            Close();
        }
    }
}

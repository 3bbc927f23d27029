using System;
using System.Data;

namespace Mibelix.Syleno.Db
{
    public partial class RecordSet
    {
        /// <summary>
        /// Die Datenbank, aus der das RecordSet gelesen wurde.
        /// </summary>
        public Connection Conn
        {
            get { return mDB; }
        }

        /// <summary>
        /// Die Zeilen (nach Filter) als DataTable, z.B. als Quelle einer Tabelle. Eine Spalte hat
        /// den Typ ihres ersten Werts (Zahl, Text), ohne Werte Text.
        /// </summary>
        public DataTable DataSource()
        {
            DataTable dt = new DataTable(mTabelle ?? "");
            for (int i = 0; i < mSpalten.Length; i++)
            {
                Type t = typeof(string);
                foreach (Zeile z in mAnsicht)
                {
                    if (z.Werte[i] != null)
                    {
                        t = z.Werte[i].GetType();
                        break;
                    }
                }
                dt.Columns.Add(mSpalten[i], t == typeof(byte[]) ? typeof(byte[]) : t);
            }
            foreach (Zeile z in mAnsicht)
            {
                DataRow r = dt.NewRow();
                for (int i = 0; i < mSpalten.Length; i++)
                {
                    object o = z.Werte[i];
                    if (o == null) r[i] = DBNull.Value;
                    else if (dt.Columns[i].DataType.IsInstanceOfType(o)) r[i] = o;
                    else r[i] = Convert.ChangeType(o, dt.Columns[i].DataType, System.Globalization.CultureInfo.InvariantCulture);
                }
                dt.Rows.Add(r);
            }
            return dt;
        }
    }
}

using System.Collections.Generic;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Option
{
    public static partial class MibelixOption
    {
        private static clsFarben mFarben;

        /// <summary>
        /// Die Farben des Benutzers (Markierungen der Umsätze); ohne geladene Datenbank die
        /// Standardfarben.
        /// </summary>
        public static clsFarben Farben
        {
            get
            {
                if (mFarben == null) mFarben = new clsFarben();
                return mFarben;
            }
            set { mFarben = value; }
        }
    }

    /// <summary>
    /// Eine Farbe: Ref ist der Wert in Umsätze.Flags, Color der Farbwert 0xBBGGRR.
    /// </summary>
    public class clsFarbe
    {
        public int ID { get; set; }
        public int Ref { get; set; }
        public string Name { get; set; } = "";
        public int Color { get; set; }
    }

    /// <summary>
    /// Die Farben einer Art.
    /// </summary>
    public class clsFarbTyp
    {
        private readonly List<clsFarbe> mFarben = new List<clsFarbe>();

        public int Count
        {
            get { return mFarben.Count; }
        }

        public clsFarbe Farbe(int i)
        {
            return mFarben[i];
        }

        /// <summary>Die Farbe mit dem Wert Ref, oder null.</summary>
        public clsFarbe FarbeByRef(int Ref)
        {
            return mFarben.Find(f => f.Ref == Ref);
        }

        internal void Add(clsFarbe f)
        {
            mFarben.Add(f);
        }
    }

    /// <summary>
    /// Die Farben der Benutzerdatenbank (Tabelle Farben: Typ, Ref, Name, Farbe). Ohne eigene
    /// Markierungsfarben gelten die Standardfarben Lastschrift (1), rot (4), grün (5), gelb (6).
    /// </summary>
    public class clsFarben
    {
        public enum eFarbTyp
        {
            enMarkieren = 1
        }

        private readonly Dictionary<int, clsFarbTyp> mTypen = new Dictionary<int, clsFarbTyp>();

        public clsFarben()
        {
            Standard();
        }

        /// <summary>
        /// Liest die Farben aus db.
        /// </summary>
        public clsFarben(Connection db)
        {
            mTypen.Clear();
            using (RecordSet rs = new RecordSet("SELECT * FROM Farben ORDER BY Typ, Ref", db))
            {
                while (!rs.EOF)
                {
                    Typ(rs.GetLong("Typ")).Add(new clsFarbe
                    {
                        ID = rs.GetLong("ID"),
                        Ref = rs.GetLong("Ref"),
                        Name = rs.GetValue("Name"),
                        Color = rs.GetLong("Farbe")
                    });
                    rs.MoveNext();
                }
            }
            if (Typ(eFarbTyp.enMarkieren).Count == 0) Standard();
        }

        private void Standard()
        {
            clsFarbTyp t = Typ(eFarbTyp.enMarkieren);
            t.Add(new clsFarbe { Ref = 1, Name = "Lastschrift", Color = 0x563412 });
            t.Add(new clsFarbe { Ref = 4, Name = "rote Markierung", Color = 0x3030FF });
            t.Add(new clsFarbe { Ref = 5, Name = "grüne Markierung", Color = 0x24D424 });
            t.Add(new clsFarbe { Ref = 6, Name = "gelbe Markierung", Color = 0x40E5FE });
        }

        public clsFarbTyp Typ(eFarbTyp typ)
        {
            return Typ((int)typ);
        }

        public clsFarbTyp Typ(int typ)
        {
            clsFarbTyp t;
            if (!mTypen.TryGetValue(typ, out t))
            {
                t = new clsFarbTyp();
                mTypen[typ] = t;
            }
            return t;
        }
    }
}

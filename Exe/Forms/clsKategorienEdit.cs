using System.Collections.Generic;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Ändert die Tabelle Kategorien für frmKategorien. Eine Unterkategorie steht als Pfad
    /// "Haupt:Unter" in Kategorien.Kategorie; umbenennen oder verschieben ändert daher auch die
    /// Pfade der Unterkategorien.
    /// </summary>
    public static class clsKategorienEdit
    {
        public const char TRENNER = ':';

        /// <summary>
        /// Der Pfad der Kategorie, "" wenn es sie nicht gibt (oder bei 0).
        /// </summary>
        public static string Pfad(Connection db, int iID)
        {
            using (RecordSet rs = new RecordSet("SELECT Kategorie FROM Kategorien WHERE ID = @p0", db, iID))
            {
                return rs.EOF ? "" : rs.GetValue("Kategorie");
            }
        }

        private static string NeuerPfad(Connection db, string sName, int iParentID)
        {
            string sParent = iParentID == 0 ? "" : Pfad(db, iParentID);
            return sParent.Length == 0 ? sName.Trim() : sParent + TRENNER + sName.Trim();
        }

        private static bool Existiert(Connection db, string sPfad, int iOhneID)
        {
            using (RecordSet rs = new RecordSet("SELECT ID FROM Kategorien WHERE Kategorie = @p0 AND ID <> @p1", db, sPfad, iOhneID))
            {
                return !rs.EOF;
            }
        }

        /// <summary>
        /// Legt die Kategorie an (iParentID 0: Hauptkategorie); gibt ihre ID zurück, 0 wenn es
        /// den Pfad schon gibt.
        /// </summary>
        public static int Neu(Connection db, string sName, int iParentID, bool bEinnahme)
        {
            string sPfad = NeuerPfad(db, sName, iParentID);
            if (Existiert(db, sPfad, 0)) return 0;
            int iID = db.GetMax("ID", "Kategorien") + 1;
            db.Execute("INSERT INTO Kategorien (ID, Kategorie, Einnahmen) VALUES (@p0, @p1, @p2)", iID, sPfad, bEinnahme ? 1 : 0);
            return iID;
        }

        /// <summary>
        /// Benennt die Kategorie um bzw. hängt sie unter iParentID; falsch, wenn es den neuen Pfad
        /// schon gibt.
        /// </summary>
        public static bool Aendern(Connection db, int iID, string sName, int iParentID, bool bEinnahme)
        {
            string sAlt = Pfad(db, iID);
            string sNeu = NeuerPfad(db, sName, iParentID);
            if (Existiert(db, sNeu, iID)) return false;
            using (RecordSet rs = new RecordSet("SELECT * FROM Kategorien", db))
            {
                while (!rs.EOF)
                {
                    string s = rs.GetValue("Kategorie");
                    if (rs.GetLong("ID") == iID)
                    {
                        rs.SetValue("Kategorie", sNeu);
                        rs.SetLong("Einnahmen", bEinnahme ? 1 : 0);
                    }
                    else if (s.StartsWith(sAlt + TRENNER))
                    {
                        rs.SetValue("Kategorie", sNeu + s.Substring(sAlt.Length));
                    }
                    rs.MoveNext();
                }
                rs.Update();
            }
            return true;
        }

        /// <summary>
        /// Löscht die Kategorie mit ihren Unterkategorien; ihre Umsätze sind danach ohne Kategorie
        /// (0, bei Ausgaben -1).
        /// </summary>
        public static void Loeschen(Connection db, int iID)
        {
            string sPfad = Pfad(db, iID);
            List<int> lIDs = new List<int>();
            using (RecordSet rs = new RecordSet("SELECT ID, Kategorie FROM Kategorien", db))
            {
                while (!rs.EOF)
                {
                    if (rs.GetLong("ID") == iID || (sPfad.Length > 0 && rs.GetValue("Kategorie").StartsWith(sPfad + TRENNER))) lIDs.Add(rs.GetLong("ID"));
                    rs.MoveNext();
                }
            }
            foreach (int id in lIDs)
            {
                db.Execute("UPDATE Umsätze SET Kategorie = CASE WHEN Einnahme = 1 THEN 0 ELSE -1 END WHERE Kategorie = @p0", id);
                db.Execute("UPDATE UmsZusatz SET Kategorie = 0 WHERE Kategorie = @p0", id);
                db.Execute("DELETE FROM Kategorien WHERE ID = @p0", id);
            }
        }
    }
}

using System.Collections.Generic;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Procs
{
    /// <summary>
    /// Eine Kategorie. Unterkategorien stehen in Kategorien.Kategorie als Pfad "Haupt:Unter";
    /// Name ist der letzte Teil, ParentID die ID der Hauptkategorie (0 ohne).
    /// </summary>
    public class KategorieDaten
    {
        public int ID { get; set; }
        public int ParentID { get; set; }
        public string Name { get; set; } = "";
        /// <summary>Zusatztext der Kategorie (Kategorien.Zusatz).</summary>
        public string SubText { get; set; } = "";
        public bool Einnahme { get; set; }
        public bool Aktiv { get; set; }
    }

    /// <summary>
    /// Die Kategorien der Benutzerdatenbank, vorne die festen Einträge "(keine)" (ID 0; gespeichert
    /// wird bei Ausgaben -1) und "(Umbuchung)" (ID -2).
    /// </summary>
    public class MibelixKategorien
    {
        private const char TRENNER = ':';

        private List<KategorieDaten> mItems = new List<KategorieDaten>();

        public MibelixKategorien()
        {
        }

        public MibelixKategorien(Connection db) : this(db, true, true)
        {
        }

        /// <summary>
        /// Liest die Kategorien aus db; bKeine und bUmbuchung nehmen die festen Einträge auf.
        /// </summary>
        public MibelixKategorien(Connection db, bool bKeine, bool bUmbuchung)
        {
            if (bKeine) Add(new KategorieDaten { ID = 0, Name = "(keine)", Einnahme = true, Aktiv = true });
            if (bUmbuchung) Add(new KategorieDaten { ID = -2, Name = "(Umbuchung)", Aktiv = true });

            // Nach dem Pfad sortiert steht jede Hauptkategorie vor ihren Unterkategorien.
            Dictionary<string, int> dPfade = new Dictionary<string, int>();
            using (RecordSet rs = new RecordSet("SELECT * FROM Kategorien ORDER BY Kategorie", db))
            {
                while (!rs.EOF)
                {
                    string sPfad = rs.GetValue("Kategorie");
                    int i = sPfad.LastIndexOf(TRENNER);
                    KategorieDaten k = new KategorieDaten();
                    k.ID = rs.GetLong("ID");
                    k.Name = i < 0 ? sPfad : sPfad.Substring(i + 1);
                    if (i > 0 && dPfade.TryGetValue(sPfad.Substring(0, i), out int iParent)) k.ParentID = iParent;
                    k.SubText = rs.GetValue("Zusatz");
                    k.Einnahme = rs.GetBool("Einnahmen");
                    k.Aktiv = true;
                    dPfade[sPfad] = k.ID;
                    Add(k);
                    rs.MoveNext();
                }
            }
        }

        public List<KategorieDaten> Items
        {
            get { return mItems; }
        }

        public void Add(KategorieDaten kat)
        {
            mItems.Add(kat);
        }

        /// <summary>
        /// Die Kategorie mit der ID, sonst null; -1 ist "(keine)" wie 0.
        /// </summary>
        public KategorieDaten ItemById(int ID)
        {
            if (ID == -1) ID = 0;
            return mItems.Find(k => k.ID == ID);
        }

        public string NameByID(int ID)
        {
            KategorieDaten k = ItemById(ID);
            return k == null ? "" : k.Name;
        }

        /// <summary>
        /// Der Name der Hauptkategorie, "" ohne.
        /// </summary>
        public string ParentName(int ID)
        {
            KategorieDaten k = ItemById(ID);
            return k == null || k.ParentID == 0 ? "" : NameByID(k.ParentID);
        }

        /// <summary>
        /// Der ganze Pfad, z.B. "Auto:Benzin".
        /// </summary>
        public string FullName(int ID)
        {
            KategorieDaten k = ItemById(ID);
            if (k == null) return "";
            if (k.ParentID == 0) return k.Name;
            return FullName(k.ParentID) + TRENNER + k.Name;
        }
    }
}

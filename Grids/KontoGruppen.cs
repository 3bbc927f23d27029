using System.Collections.Generic;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Die Kontengruppen (Tabelle Gruppen, Typ 1), nach Nr geordnet.
    /// </summary>
    public static class KontoGruppen
    {
        public const int TYP_KONTO = 1;

        public static List<clsGruppe> Items { get; private set; } = new List<clsGruppe>();

        /// <summary>
        /// Liest die Gruppen; mit bKeine steht vorne der Eintrag "(keine Gruppe)" mit Nr 0.
        /// </summary>
        public static void Fill(Connection db, bool bKeine)
        {
            List<clsGruppe> list = new List<clsGruppe>();
            if (bKeine) list.Add(new clsGruppe { ID = 0, Nr = 0, Name = "(keine Gruppe)" });
            if (db != null)
            {
                using (RecordSet rs = new RecordSet("SELECT * FROM Gruppen WHERE Typ = @p0 ORDER BY Nr", db, TYP_KONTO))
                {
                    while (!rs.EOF)
                    {
                        list.Add(new clsGruppe { ID = rs.GetLong("ID"), Nr = rs.GetLong("Nr"), Name = rs.GetValue("Name") });
                        rs.MoveNext();
                    }
                }
            }
            Items = list;
        }

        public static clsGruppe ItemByNr(int Nr)
        {
            return Items.Find(g => g.Nr == Nr);
        }
    }
}
